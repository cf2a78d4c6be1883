// Stand-in for SQL Server: what the SQLite file holds, read back as SQL Server's catalog: the tables with their
// declared types, the IDENTITY columns, and the procedures and functions (each kept as a view named tsql_module_NAME).
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Schema
    {
        public const string ModulePrefix = "tsql_module_";
        static readonly Dictionary<string, Schema> cache = new Dictionary<string, Schema>();

        long version;
        readonly Dictionary<string, List<KeyValuePair<string, string>>> tables = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> identities = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string[]> Modules = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public static Schema Get(SqliteConnection connection, SqliteTransaction transaction)
        {
            long version = Convert.ToInt64(Rows(connection, transaction, "PRAGMA schema_version")[0][0]);
            lock (cache)
            {
                Schema schema;
                if (cache.TryGetValue(connection.DataSource ?? "", out schema) && schema.version == version) return schema;
                schema = new Schema { version = version };
                foreach (object[] row in Rows(connection, transaction, "SELECT type, name FROM sqlite_master WHERE type IN ('table','view','trigger')"))
                {
                    string type = (string)row[0], name = (string)row[1];
                    if (type == "table" && !name.StartsWith("tsql_"))
                        schema.tables[name] = Rows(connection, transaction, "PRAGMA table_info(" + Translator.Q(name) + ")")
                            .Select(c => new KeyValuePair<string, string>((string)c[1], Convert.ToString(c[2]))).ToList();
                    else if (type == "trigger" && name.StartsWith("identity:"))
                        schema.identities[name.Split(':')[1]] = name.Split(':')[2];
                    else if (type == "view" && name.StartsWith(ModulePrefix))
                        schema.Modules[name.Substring(ModulePrefix.Length)] = Rows(connection, transaction, "SELECT kind, returns, definition FROM " + Translator.Q(name))[0]
                            .Select(v => Convert.ToString(v)).ToArray();
                }
                cache[connection.DataSource ?? ""] = schema;
                return schema;
            }
        }

        static List<object[]> Rows(SqliteConnection connection, SqliteTransaction transaction, string sql)
        {
            var rows = new List<object[]>();
            using (var command = new SqliteCommand(sql, connection, transaction))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            return rows;
        }

        // SQL Server's type names, reduced to the kinds of value they hold.
        public static string Normalize(string declared)
        {
            // SQL Server types outside these lists, such as uniqueidentifier, varbinary or time,
            // fall to the empty kind here, so the translator applies none of SQL Server's implicit
            // conversions to them.
            string t = (declared ?? "").ToLowerInvariant();
            int paren = t.IndexOf('(');
            if (paren >= 0) t = t.Substring(0, paren);
            switch (t.Trim())
            {
                case "int": case "smallint": case "tinyint": case "integer": return "int";
                case "bigint": return "bigint";
                case "bit": return "bit";
                case "decimal": case "numeric": case "money": case "smallmoney": return "decimal";
                case "float": case "real": return "float";
                // date and datetime2 share one kind with datetime, though SQL Server's date holds
                // no time of day.
                case "datetime": case "date": case "smalldatetime": case "datetime2": return "datetime";
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "string": return "string";
                default: return "";
            }
        }

        public bool HasTable(string table) { return tables.ContainsKey(table); }

        public IEnumerable<string> Columns(string table)
        {
            List<KeyValuePair<string, string>> columns;
            if (!tables.TryGetValue(table, out columns)) throw new StandInException("Invalid object name '" + table + "'.");
            return columns.Select(c => c.Key);
        }

        // A column's kind, or the type that its table declares.
        public string Type(string table, string column, bool declared = false)
        {
            List<KeyValuePair<string, string>> columns;
            if (table == null || !tables.TryGetValue(table, out columns)) return null;
            return columns.Where(c => c.Key.Equals(column, StringComparison.OrdinalIgnoreCase)).Select(c => declared ? c.Value : Normalize(c.Value)).FirstOrDefault();
        }

        // The type that any table declares for a column of that name.
        public string AnyType(string column)
        {
            // A column not found in the statement's known tables takes the type that any table
            // declares for that name, where SQL Server resolves it only from the query's own
            // tables or reports an invalid column name.
            return tables.Keys.Select(t => Type(t, column, true)).FirstOrDefault(t => t != null);
        }

        public string Identity(string table)
        {
            string column;
            return identities.TryGetValue(table, out column) ? column : null;
        }

        public string FunctionType(string name)
        {
            string[] module;
            return Modules.TryGetValue(name, out module) && module[0] == "FUNCTION" ? Normalize(module[1]) : null;
        }
    }
}
