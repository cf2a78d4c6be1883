// Stand-in for SQL Server: runs T-SQL batches, procedures and scalar functions on a SQLite connection.
// Statements are translated one at a time (Translator); variables, IF/ELSE, WHILE, EXEC and RETURN are run here.
// Values are kept as SQLite holds them (datetime as 'yyyy-MM-dd HH:mm:ss') and given back typed as SQL Server's client types them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInException : DbException
    {
        public StandInException(string message) : base(message) { }
    }

    [SqliteFunction(Name = "tsql", Arguments = -1, FuncType = FunctionType.Scalar)]
    public class TsqlFunction : SqliteFunction
    {
        public override object Invoke(object[] args) { return Engine.Builtin(args); }
    }

    public class Variable
    {
        public string Type;
        public object Value = DBNull.Value;
    }

    public class Arg
    {
        public string Name;
        public object Value = DBNull.Value;
    }

    public class Module
    {
        public class Param { public string Name, Type; public bool Output; }

        static readonly Dictionary<string, Module> parsed = new Dictionary<string, Module>();
        public string Name, Kind, Returns, Text;
        public List<Token> Tokens;
        public int Body;
        public readonly List<Param> Params = new List<Param>();

        public static Module Parse(string definition)
        {
            lock (parsed)
            {
                Module m;
                if (parsed.TryGetValue(definition, out m)) return m;
                m = new Module { Text = definition, Tokens = Lexer.Read(definition) };
                var tr = new Translator(m.Tokens, null, v => "");
                tr.Expect("CREATE");
                if (tr.Accept("FUNCTION")) m.Kind = "FUNCTION";
                else if (tr.Accept("PROC") || tr.Accept("PROCEDURE")) m.Kind = "PROCEDURE";
                else throw tr.Syntax();
                m.Name = tr.TableName();
                bool paren = tr.AcceptOp("(");
                while (tr.T.Kind == 'v')
                {
                    var p = new Param { Name = tr.T.Text };
                    tr.Pos++;
                    tr.Accept("AS");
                    p.Type = tr.TypeName();
                    p.Output = tr.Accept("OUTPUT") || tr.Accept("OUT");
                    m.Params.Add(p);
                    if (!tr.AcceptOp(",")) break;
                }
                if (paren) tr.ExpectOp(")");
                if (m.Kind == "FUNCTION") { tr.Expect("RETURNS"); m.Returns = tr.TypeName(); }
                tr.Accept("AS");
                m.Body = tr.Pos;
                parsed[definition] = m;
                return m;
            }
        }
    }

    public class Engine
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Zero = new DateTime(1900, 1, 1);
        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyyMMdd", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "d/MMM/yyyy", "d-MMM-yyyy", "d MMM yyyy", "d-MMM-yyyy HH:mm:ss",
            "MMM d yyyy", "MMM d yyyy h:mmtt", "MMM d, yyyy", "M/d/yyyy", "M/d/yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt", "M-d-yyyy",
            "HH:mm", "HH:mm:ss", "h:mmtt"
        };
        [ThreadStatic] static Engine current;

        readonly SqliteConnection connection;
        readonly SqliteTransaction transaction;
        internal readonly Schema Schema;
        public readonly List<DataTable> Results = new List<DataTable>();
        public int RowsAffected = -1;

        static Engine() { SqliteFunction.RegisterFunction(typeof(TsqlFunction)); }

        // Binds tsql(...) to every SQLite connection opened after it.
        public static void Register() { }

        public Engine(SqliteConnection connection, SqliteTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
            Schema = Schema.Get(connection, transaction);
        }

        public void Execute(string text, CommandType type, DbParameterCollection parameters)
        {
            Engine saved = current;
            current = this;
            try
            {
                if (type == CommandType.StoredProcedure)
                {
                    var args = parameters.Cast<DbParameter>().Where(p => p.Direction != ParameterDirection.ReturnValue)
                        .Select(p => new Arg { Name = At(p.ParameterName), Value = p.Value ?? DBNull.Value }).ToList();
                    Dictionary<string, Variable> frame;
                    object result = CallProcedure(text.Trim(), args, out frame);
                    foreach (DbParameter p in parameters)
                    {
                        Variable v;
                        if (p.Direction == ParameterDirection.ReturnValue) p.Value = result;
                        else if (p.Direction != ParameterDirection.Input && frame.TryGetValue(At(p.ParameterName), out v)) p.Value = ToClr(v.Value, v.Type);
                    }
                }
                else
                {
                    var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
                    foreach (DbParameter p in parameters)
                    {
                        string t = TypeOf(p.DbType);
                        vars[At(p.ParameterName)] = new Variable { Type = t, Value = Coerce(p.Value, t, null, "") };
                    }
                    new Unit(this, text, Lexer.Read(text), 0, vars).Run();
                }
            }
            finally { current = saved; }
        }

        static string At(string name) { return name.StartsWith("@") ? name : "@" + name; }

        static string TypeOf(DbType type)
        {
            switch (type)
            {
                case DbType.Int16: case DbType.Int32: case DbType.Byte: return "int";
                case DbType.Int64: return "bigint";
                case DbType.Boolean: return "bit";
                case DbType.Decimal: case DbType.Currency: return "decimal";
                case DbType.Double: case DbType.Single: return "float";
                case DbType.Date: case DbType.DateTime: case DbType.DateTime2: return "datetime";
                default: return "nvarchar";
            }
        }

        public static DbType DbTypeOf(string type)
        {
            switch (Schema.Normalize(type))
            {
                case "int": return DbType.Int32;
                case "bigint": return DbType.Int64;
                case "bit": return DbType.Boolean;
                case "decimal": return DbType.Decimal;
                case "float": return DbType.Double;
                case "datetime": return DbType.DateTime;
                default: return type.StartsWith("n") ? DbType.String : DbType.AnsiString;
            }
        }

        public Module LoadModule(string name, string kind)
        {
            string[] module;
            if (!Schema.Modules.TryGetValue(name, out module) || module[0] != kind)
                throw new StandInException(kind == "PROCEDURE" ? "Could not find stored procedure '" + name + "'." : "Cannot find the function '" + name + "'.");
            return Module.Parse(module[2]);
        }

        Dictionary<string, Variable> Bind(Module m, List<Arg> args)
        {
            var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            int position = 0;
            foreach (Arg a in args)
            {
                Module.Param p = a.Name == null
                    ? (position < m.Params.Count ? m.Params[position++] : null)
                    : m.Params.FirstOrDefault(x => x.Name.Equals(a.Name, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                    throw new StandInException(a.Name == null ? "Procedure or function " + m.Name + " has too many arguments specified."
                        : a.Name + " is not a parameter for procedure " + m.Name + ".");
                vars[p.Name] = new Variable { Type = p.Type, Value = Coerce(a.Value, p.Type, null, "") };
            }
            Module.Param missing = m.Params.FirstOrDefault(p => !vars.ContainsKey(p.Name));
            if (missing != null)
                throw new StandInException("Procedure or function '" + m.Name + "' expects parameter '" + missing.Name + "', which was not supplied.");
            return vars;
        }

        public object CallProcedure(string name, List<Arg> args, out Dictionary<string, Variable> frame)
        {
            Module m = LoadModule(name, "PROCEDURE");
            frame = Bind(m, args);
            var unit = new Unit(this, m.Text, m.Tokens, m.Body, frame);
            unit.Run();
            return unit.ReturnValue is DBNull || unit.ReturnValue == null ? 0 : Convert.ToInt32(unit.ReturnValue);
        }

        object CallFunction(string name, IEnumerable<object> values)
        {
            Module m = LoadModule(name, "FUNCTION");
            var unit = new Unit(this, m.Text, m.Tokens, m.Body, Bind(m, values.Select(v => new Arg { Value = v ?? DBNull.Value }).ToList()));
            unit.Run();
            return Coerce(unit.ReturnValue, m.Returns, null, unit.ReturnType);
        }

        SqliteCommand Command(string sql, Dictionary<string, Variable> vars)
        {
            var command = new SqliteCommand(sql, connection, transaction) { CommandTimeout = 30 };
            if (vars != null)
                foreach (var v in vars) command.Parameters.Add(new SqliteParameter("@" + v.Key.Substring(1).ToLowerInvariant(), v.Value.Value ?? DBNull.Value));
            return command;
        }

        public object Scalar(string expression, Dictionary<string, Variable> vars)
        {
            using (SqliteCommand command = Command("SELECT " + expression, vars))
                return command.ExecuteScalar() ?? DBNull.Value;
        }

        public bool Truth(string condition, Dictionary<string, Variable> vars)
        {
            return Convert.ToInt64(Scalar("CASE WHEN " + condition + " THEN 1 ELSE 0 END", vars)) == 1;
        }

        public void NonQuery(string sql, Dictionary<string, Variable> vars)
        {
            using (SqliteCommand command = Command(sql, vars))
                RowsAffected = Math.Max(RowsAffected, 0) + command.ExecuteNonQuery();
        }

        // Schema statements, which affect no rows.
        void Ddl(string sql)
        {
            using (SqliteCommand command = Command(sql, null))
                command.ExecuteNonQuery();
        }

        public void Query(string sql, List<string> types, Dictionary<string, Variable> vars)
        {
            using (SqliteCommand command = Command(sql, vars))
            using (SqliteDataReader reader = command.ExecuteReader())
                Results.Add(Materialize(reader, types));
        }

        public void Assign(string sql, List<string> names, List<string> types, Dictionary<string, Variable> vars)
        {
            using (SqliteCommand command = Command(sql, vars))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        Variable v = vars[names[i]];
                        v.Value = Coerce(reader.GetValue(i), v.Type, null, types[i]);
                    }
                }
            }
        }

        public void CreateModule(string definition)
        {
            Module m = Module.Parse(definition);
            if (Schema.Modules.ContainsKey(m.Name) || Schema.HasTable(m.Name))
                throw new StandInException("There is already an object named '" + m.Name + "' in the database.");
            Ddl("CREATE VIEW " + Translator.Q(Schema.ModulePrefix + m.Name) + " AS SELECT " + Translator.Quote(m.Kind) + " AS kind, "
                + Translator.Quote(m.Returns ?? "") + " AS returns, " + Translator.Quote(definition) + " AS definition");
        }

        public void CreateTable(string sql, string table, string identity)
        {
            Ddl(sql);
            if (identity != null)
            {
                // The last value given, kept apart from the rows, so that a deleted row's value is not given again.
                string t = Translator.Q(table), c = Translator.Q(identity), name = Translator.Quote(table);
                Ddl("CREATE TABLE IF NOT EXISTS tsql_identity (name TEXT PRIMARY KEY, seq INTEGER NOT NULL)");
                Ddl("CREATE TRIGGER " + Translator.Q("identity:" + table + ":" + identity) + " AFTER INSERT ON " + t + " WHEN NEW." + c
                    + " IS NULL BEGIN INSERT OR IGNORE INTO tsql_identity VALUES (" + name + ", 0); UPDATE tsql_identity SET seq = max(seq, (SELECT IFNULL(MAX("
                    + c + "), 0) FROM " + t + ")) + 1 WHERE name = " + name + "; UPDATE " + t + " SET " + c
                    + " = (SELECT seq FROM tsql_identity WHERE name = " + name + ") WHERE rowid = NEW.rowid; END");
            }
        }

        // A result set as SQL Server's client gives it: each column typed by its declared type, else by the expression's type.
        static DataTable Materialize(SqliteDataReader reader, List<string> inferred)
        {
            int n = reader.FieldCount;
            var types = new string[n];
            for (int i = 0; i < n; i++)
            {
                types[i] = reader.GetDataTypeName(i);
                if (Schema.Normalize(types[i]) == "" && inferred != null && i < inferred.Count && inferred[i] != "null") types[i] = inferred[i];
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[n];
                for (int i = 0; i < n; i++) values[i] = reader.GetValue(i);
                rows.Add(values);
            }
            var table = new DataTable();
            for (int i = 0; i < n; i++)
            {
                if (Schema.Normalize(types[i]) == "")
                {
                    object first = rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull));
                    types[i] = first is long ? "int" : first is double ? "float" : first is DateTime ? "datetime" : "string";
                }
                string name = reader.GetName(i);
                if (string.IsNullOrEmpty(name)) name = "Column" + (i + 1);
                string unique = name;
                for (int k = 1; table.Columns.Contains(unique); k++) unique = name + k;
                table.Columns.Add(unique, ClrType(Schema.Normalize(types[i])));
            }
            foreach (object[] values in rows)
                table.Rows.Add(values.Select((v, i) => ToClr(v, types[i])).ToArray());
            return table;
        }

        static Type ClrType(string type)
        {
            switch (type)
            {
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "bit": return typeof(bool);
                case "decimal": return typeof(decimal);
                case "float": return typeof(double);
                case "datetime": return typeof(DateTime);
                default: return typeof(string);
            }
        }

        public static object ToClr(object v, string type)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            switch (Schema.Normalize(type))
            {
                case "int": return Convert.ToInt32(v is string ? Coerce(v, "int", null, "") : v, Inv);
                case "bigint": return Convert.ToInt64(v is string ? Coerce(v, "bigint", null, "") : v, Inv);
                case "bit": return Convert.ToInt64(Coerce(v, "bit", null, ""), Inv) != 0;
                case "decimal":
                    decimal d = Convert.ToDecimal(v is string ? Coerce(v, "float", null, "") : v, Inv);
                    int comma = type.IndexOf(','), scale;
                    return comma > 0 && int.TryParse(type.Substring(comma + 1).TrimEnd(')'), out scale)
                        ? decimal.Parse(Math.Round(d, scale, MidpointRounding.AwayFromZero).ToString("F" + scale, Inv), Inv) : d;
                case "float": return Convert.ToDouble(v is string ? Coerce(v, "float", null, "") : v, Inv);
                case "datetime": return v is DateTime ? v : ParseDate(v);
                case "string": return v is DateTime ? Coerce(v, "varchar", null, "") : Convert.ToString(v, Inv);
                default: return v;
            }
        }

        static StandInException ConversionFailed(object v, string type)
        {
            return new StandInException("Conversion failed when converting the value '" + v + "' to data type " + type + ".");
        }

        /// <summary>
        /// Dates are written without fractions of a second, so GETDATE and every converted datetime
        /// are whole seconds, where SQL Server's datetime keeps them to about 3 ms; 10:15:30.5
        /// becomes 10:15:30.
        /// </summary>
        public static string Date(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss", Inv); }

        public static DateTime ParseDate(object v)
        {
            if (v is DateTime) return (DateTime)v;
            string s = Convert.ToString(v, Inv).Trim();
            if (s == "") return Zero;
            DateTime d;
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d)
                || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d))
                return d.Year == 1 ? Zero.Add(d.TimeOfDay) : d;
            throw new StandInException("Conversion failed when converting date and/or time from character string.");
        }

        // A value converted to a declared type as SQL Server converts it, in the form SQLite keeps it.
        public static object Coerce(object v, string type, object style, string source)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            string kind = Schema.Normalize(type);
            string s = v as string;
            switch (kind)
            {
                // int and bigint share one path with no range check, so converting 3000000000 to
                // int succeeds here, where SQL Server raises an arithmetic overflow.
                case "int":
                case "bigint":
                    if (v is bool) return (bool)v ? 1L : 0L;
                    if (v is DateTime) return (long)((DateTime)v - Zero).TotalDays;
                    if (s != null)
                    {
                        long l;
                        if (s.Trim() == "") return 0L;
                        if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out l)) return l;
                        throw ConversionFailed(v, type);
                    }
                    return (long)Math.Truncate(Convert.ToDouble(v, Inv));
                case "bit":
                    if (v is bool) return (bool)v ? 1L : 0L;
                    if (s != null)
                    {
                        string b = s.Trim().ToLowerInvariant();
                        if (b == "true") return 1L;
                        if (b == "false") return 0L;
                        double d;
                        if (double.TryParse(b, NumberStyles.Float, Inv, out d)) return d != 0 ? 1L : 0L;
                        throw ConversionFailed(v, type);
                    }
                    return Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                // Both kinds are held as double, so a decimal loses digits past about 15
                // significant places, where SQL Server's decimal is exact. A bare decimal with no
                // scale is not rounded here, where SQL Server's default scale of 0 turns 2.5 into
                // 3.
                case "decimal":
                case "float":
                    double value;
                    if (v is bool) value = (bool)v ? 1 : 0;
                    else if (s == null) value = Convert.ToDouble(v, Inv);
                    else if (!double.TryParse(s.Trim(), NumberStyles.Float, Inv, out value)) throw ConversionFailed(v, type);
                    string[] precision = type.Contains(",") ? type.TrimEnd(')').Split(',') : null;
                    return precision != null ? Math.Round(value, int.Parse(precision[1], Inv), MidpointRounding.AwayFromZero) : value;
                case "datetime":
                    if (s != null || v is DateTime) return Date(ParseDate(v));
                    return Date(Zero.AddDays(Convert.ToDouble(v, Inv)));
                case "string":
                    string text;
                    if (v is DateTime || (source == "datetime" && s != null)) text = FormatDate(ParseDate(v), style);
                    else if (v is bool) text = (bool)v ? "1" : "0";
                    else if (Schema.Normalize(source) == "decimal" && source.Contains(","))
                        text = Convert.ToString(ToClr(v, source), Inv);
                    else text = Convert.ToString(v, Inv);
                    // With no length in the type, text is never cut here, where SQL Server gives a
                    // variable declared varchar 1 character and CONVERT(varchar, ...) 30. An int
                    // too long for its length is cut: 123 to varchar(2) gives '12', where SQL
                    // Server gives '*' for varchar and an error for nvarchar.
                    int open = type.IndexOf('('), length;
                    if (open > 0 && int.TryParse(type.Substring(open + 1).TrimEnd(')'), out length))
                    {
                        if (text.Length > length) text = text.Substring(0, length);
                        if (type.StartsWith("char") || type.StartsWith("nchar")) text = text.PadRight(length);
                    }
                    return text;
                default:
                    if (v is DateTime) return Date((DateTime)v);
                    if (v is bool) return (bool)v ? 1L : 0L;
                    if (v is decimal) return Convert.ToDouble(v, Inv);
                    return v;
            }
        }

        /// <summary>
        /// Only styles 103, 106 and 120 have their own form here. Any other, such as 101 or 112,
        /// falls to the default 'mon dd yyyy hh:miAM', where SQL Server gives that style's own
        /// layout (mm/dd/yyyy, yyyymmdd).
        /// </summary>
        static string FormatDate(DateTime d, object style)
        {
            switch (style == null || style is DBNull ? 0 : Convert.ToInt32(style, Inv))
            {
                case 103: return d.ToString("dd/MM/yyyy", Inv);
                case 106: return d.ToString("dd MMM yyyy", Inv);
                case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                default:
                    int hour = d.Hour % 12 == 0 ? 12 : d.Hour % 12;
                    return d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.Year + " "
                        + hour.ToString(Inv).PadLeft(2) + ":" + d.ToString("mm", Inv) + (d.Hour < 12 ? "AM" : "PM");
            }
        }

        // DATENAME and YEAR/MONTH: the datepart's name, as SQL Server spells it or abbreviates it.
        static string DateName(object part, DateTime d)
        {
            switch (Convert.ToString(part, Inv).ToLowerInvariant())
            {
                case "dw": case "w": case "weekday": return d.DayOfWeek.ToString();
                case "mm": case "m": case "month": return d.ToString("MMMM", Inv);
                case "yy": case "yyyy": case "year": return d.Year.ToString(Inv);
                // Only the weekday, month and year dateparts are known. Others that SQL Server
                // accepts, such as day, quarter or dayofyear, raise this error here.
                default: throw new StandInException("'" + part + "' is not a recognized datepart option.");
            }
        }

        // tsql(op, ...): what SQLite lacks of SQL Server's functions and operators.
        public static object Builtin(object[] a)
        {
            string op = (string)a[0];
            if (op == "getdate") return Date(DateTime.Now);
            if (op == "call") return current.CallFunction((string)a[1], a.Skip(2));
            if (op == "convert") return Coerce(a[2], (string)a[1], a[3], Schema.Normalize((string)a[4]) == "datetime" ? "datetime" : (string)a[4]);
            if (a.Skip(1).Any(v => v == null || v is DBNull)) return DBNull.Value;
            switch (op)
            {
                case "dt": return Coerce(a[1], "datetime", null, "");
                case "length":
                    if (Convert.ToDouble(a[1], Inv) < 0) throw new StandInException("Invalid length parameter passed to the LEFT or SUBSTRING function.");
                    return a[1];
                case "datepart": return a[1].Equals("year") ? ParseDate(a[2]).Year : ParseDate(a[2]).Month;
                case "datename": return DateName(a[1], ParseDate(a[2]));
                case "adddays": return Date(ParseDate(a[2]).AddDays(Convert.ToDouble(a[1], Inv)));
                case "add":
                    if (a[1] is string && a[2] is string) return (string)a[1] + (string)a[2];
                    if (a[1] is long && a[2] is long) return (long)a[1] + (long)a[2];
                    double x, y;
                    // A string that is not a whole number is added as a double here, so '1.5' + 1
                    // gives 2.5 where SQL Server fails converting '1.5' to int. Likewise '5' + 1
                    // gives the double 6 rather than an int.
                    if (!double.TryParse(Convert.ToString(a[1], Inv), NumberStyles.Float, Inv, out x)) throw ConversionFailed(a[1], "int");
                    if (!double.TryParse(Convert.ToString(a[2], Inv), NumberStyles.Float, Inv, out y)) throw ConversionFailed(a[2], "int");
                    return x + y;
                default: throw new StandInException("'" + op + "' is not a recognized built-in function name.");
            }
        }
    }
}
