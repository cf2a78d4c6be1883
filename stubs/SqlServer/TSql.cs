// Stand-in for SQL Server: reads T-SQL and writes the SQLite SQL that gives SQL Server's result.
// Identifiers are quoted, variables become bound parameters (@name in lower case), and what SQLite does
// otherwise (string +, TOP, GETDATE, CONVERT, date comparisons, dbo.functions) goes through tsql(...),
// the function that Engine registers on every connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public class Token
    {
        public char Kind;      // i identifier, v variable, n number, s string, o operator, e end
        public string Text;    // identifier without brackets, string without quotes, variable with its @
        public bool Quoted;
        public int Start;

        public bool Is(string word)
        {
            return Kind == 'i' && !Quoted && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return Kind == 'o' && Text == op;
        }
    }

    public static class Lexer
    {
        public static List<Token> Read(string sql)
        {
            var list = new List<Token>();
            int i = 0, n = sql.Length;
            while (true)
            {
                while (i < n)
                {
                    if (char.IsWhiteSpace(sql[i])) i++;
                    else if (sql[i] == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; }
                    else if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; }
                    else break;
                }
                var t = new Token { Start = i, Kind = 'o' };
                list.Add(t);
                if (i >= n) { t.Kind = 'e'; t.Text = ""; return list; }
                char c = sql[i];
                if (c == '[' || c == '"')
                {
                    int e = sql.IndexOf(c == '[' ? ']' : '"', i + 1);
                    if (e < 0) throw new StandInException("Unclosed quotation mark before the character string '" + sql.Substring(i) + "'.");
                    t.Kind = 'i'; t.Quoted = true; t.Text = sql.Substring(i + 1, e - i - 1); i = e + 1;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    var sb = new StringBuilder();
                    i += c == '\'' ? 1 : 2;
                    while (true)
                    {
                        if (i >= n) throw new StandInException("Unclosed quotation mark after the character string '" + sb + "'.");
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++; break;
                        }
                        sb.Append(sql[i++]);
                    }
                    t.Kind = 's'; t.Text = sb.ToString();
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    // Only digits and points are read, so 1e5 or 0x1F split into a number and an
                    // identifier, where SQL Server reads a float or a binary literal.
                    int s = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    t.Kind = 'n'; t.Text = sql.Substring(s, i - s);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int s = i;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    t.Kind = c == '@' ? 'v' : 'i'; t.Text = sql.Substring(s, i - s);
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    // Compound assignments such as += come out as separate single-character
                    // operators, where SQL Server reads them as one.
                    t.Text = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" ? two : c.ToString();
                    i += t.Text.Length;
                }
            }
        }
    }

    public class Translator
    {
        static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "INTO", "ON", "JOIN", "INNER", "LEFT",
            "RIGHT", "FULL", "CROSS", "OUTER", "AS", "AND", "OR", "NOT", "SELECT", "SET", "INSERT", "UPDATE", "DELETE", "DECLARE",
            "IF", "ELSE", "BEGIN", "END", "RETURN", "EXEC", "EXECUTE", "WHILE", "PRINT", "CREATE", "DROP", "WHEN", "THEN", "CASE",
            "IS", "IN", "LIKE", "BETWEEN", "NULL", "VALUES", "GO", "WITH", "OPTION", "FOR", "OVER", "BY", "ASC", "DESC", "TOP",
            "DISTINCT", "ALL", "OUTPUT", "OUT", "DEFAULT"
        };
        static readonly HashSet<string> Comparisons = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=", "!<", "!>" };

        readonly List<Token> toks;
        readonly Schema schema;
        readonly Func<string, string> varType;
        readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> tables = new List<string>();
        public int Pos;

        public Translator(List<Token> toks, Schema schema, Func<string, string> varType)
        {
            this.toks = toks;
            this.schema = schema;
            this.varType = varType;
        }

        public Token T { get { return toks[Pos]; } }
        public Token Peek(int k) { return toks[Math.Min(Pos + k, toks.Count - 1)]; }

        public bool Accept(string word)
        {
            if (!T.Is(word)) return false;
            Pos++;
            return true;
        }

        public bool AcceptOp(string op)
        {
            if (!T.IsOp(op)) return false;
            Pos++;
            return true;
        }

        public void Expect(string word)
        {
            if (!Accept(word)) throw Syntax();
        }

        public void ExpectOp(string op)
        {
            if (!AcceptOp(op)) throw Syntax();
        }

        public StandInException Syntax()
        {
            return new StandInException("Incorrect syntax near '" + (T.Kind == 'e' ? "end of batch" : T.Text) + "'.");
        }

        public static string Quote(string s) { return "'" + s.Replace("'", "''") + "'"; }
        public static string Q(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
        public static bool IsNumeric(string type) { return type == "int" || type == "bigint" || type == "bit" || type == "decimal" || type == "float"; }

        // The table names and aliases of the statement that starts here, for the types of its columns.
        public void BeginStatement()
        {
            aliases.Clear();
            tables.Clear();
            int depth = 0;
            for (int i = Pos; i < toks.Count - 1; i++)
            {
                Token t = toks[i];
                if (t.IsOp("(")) depth++;
                else if (t.IsOp(")")) depth--;
                else if (i > Pos && depth == 0 && (t.IsOp(";") || t.Is("DECLARE") || t.Is("IF") || t.Is("ELSE") || t.Is("RETURN") ||
                         t.Is("EXEC") || t.Is("EXECUTE") || t.Is("WHILE") || t.Is("BEGIN"))) return;
                if (!(t.Is("FROM") || t.Is("JOIN") || t.Is("UPDATE") || t.Is("INTO"))) continue;
                int j = i + 1;
                while (j < toks.Count && toks[j].Kind == 'i' && (toks[j].Quoted || !Reserved.Contains(toks[j].Text)))
                {
                    string table = toks[j].Text;
                    while (toks[j + 1].IsOp(".") && toks[j + 2].Kind == 'i') { j += 2; table = toks[j].Text; }
                    j++;
                    if (toks[j].Is("AS")) j++;
                    string alias = table;
                    if (toks[j].Kind == 'i' && (toks[j].Quoted || !Reserved.Contains(toks[j].Text))) alias = toks[j++].Text;
                    if (schema.HasTable(table) && !aliases.ContainsKey(alias)) { tables.Add(table); aliases[alias] = table; }
                    if (!toks[j].IsOp(",")) break;
                    j++;
                }
            }
        }

        // The type that the column's table declares.
        string ColumnType(string qualifier, string column)
        {
            string table;
            if (qualifier != null) return schema.Type(aliases.TryGetValue(qualifier, out table) ? table : qualifier, column, true) ?? schema.AnyType(column) ?? "";
            foreach (string t in tables)
            {
                string type = schema.Type(t, column, true);
                if (type != null) return type;
            }
            return schema.AnyType(column) ?? "";
        }

        public string TableName()
        {
            if (T.Kind != 'i') throw Syntax();
            string name = T.Text;
            Pos++;
            while (T.IsOp(".") && Peek(1).Kind == 'i') { Pos++; name = T.Text; Pos++; }
            return name;
        }

        // A type name as written, in lower case: int, varchar(50), decimal(5,2), nvarchar(max).
        public string TypeName()
        {
            if (T.Kind != 'i') throw Syntax();
            string name = T.Text.ToLowerInvariant();
            Pos++;
            if (AcceptOp("("))
            {
                var parts = new List<string>();
                do { parts.Add(T.Text.ToLowerInvariant()); Pos++; } while (AcceptOp(","));
                ExpectOp(")");
                name += "(" + string.Join(",", parts) + ")";
            }
            return name;
        }

        // Assignment and comparison: a string compared with a datetime or a number is converted to it, as SQL Server does.
        public static string Convert(string sql, string from, string to)
        {
            if (to == "datetime" && from == "string") return "tsql('dt'," + sql + ")";
            if (IsNumeric(to) && from == "string") return "CAST(" + sql + " AS NUMERIC)";
            return sql;
        }

        public string Expr(out string type)
        {
            string sql = And(out type);
            while (Accept("OR")) { string t; sql += " OR " + And(out t); type = "bit"; }
            return sql;
        }

        string And(out string type)
        {
            string sql = Not(out type);
            while (Accept("AND")) { string t; sql += " AND " + Not(out t); type = "bit"; }
            return sql;
        }

        string Not(out string type)
        {
            if (Accept("NOT")) return "NOT " + Not(out type);
            return Predicate(out type);
        }

        string Predicate(out string type)
        {
            string a = Add(out type), tb;
            // Only comparisons, BETWEEN, IN and IS [NOT] NULL are read after an operand; LIKE and
            // the NOT BETWEEN and NOT IN forms that SQL Server accepts are not.
            if (T.Kind == 'o' && Comparisons.Contains(T.Text))
            {
                string op = T.Text == "!<" ? ">=" : T.Text == "!>" ? "<=" : T.Text;
                Pos++;
                string b = Add(out tb);
                a = Convert(a, type, tb);
                b = Convert(b, tb, type);
                type = "bit";
                return a + " " + op + " " + b;
            }
            if (Accept("BETWEEN"))
            {
                string lo = Add(out tb);
                lo = Convert(lo, tb, type);
                Expect("AND");
                string hi = Add(out tb);
                hi = Convert(hi, tb, type);
                type = "bit";
                return a + " BETWEEN " + lo + " AND " + hi;
            }
            if (Accept("IN"))
            {
                ExpectOp("(");
                string list;
                if (T.Is("SELECT")) list = Select(null, null, null);
                else
                {
                    var items = new List<string>();
                    do { items.Add(Convert(Expr(out tb), tb, type)); } while (AcceptOp(","));
                    list = string.Join(", ", items);
                }
                ExpectOp(")");
                type = "bit";
                return a + " IN (" + list + ")";
            }
            if (Accept("IS"))
            {
                bool isNot = Accept("NOT");
                Expect("NULL");
                type = "bit";
                return a + (isNot ? " IS NOT NULL" : " IS NULL");
            }
            return a;
        }

        string Add(out string type)
        {
            string a = Multiply(out type);
            while (T.IsOp("+") || T.IsOp("-"))
            {
                string op = T.Text, tb;
                Pos++;
                string b = Multiply(out tb);
                if (type == "datetime" && IsNumeric(tb))
                    a = "tsql('adddays'," + (op == "-" ? "-(" + b + ")" : b) + "," + a + ")";
                else if (op == "+" && type == "string" && tb == "string")
                    a = "(" + a + " || " + b + ")";
                else if (op == "+" && !(IsNumeric(type) && IsNumeric(tb)))
                {
                    a = "tsql('add'," + a + "," + b + ")";
                    type = "";
                }
                else
                {
                    a = "(" + a + " " + op + " " + b + ")";
                    type = Wider(type, tb);
                }
            }
            return a;
        }

        static string Wider(string a, string b)
        {
            string[] order = { "bit", "int", "bigint", "decimal", "float" };
            int i = Array.IndexOf(order, a), j = Array.IndexOf(order, b);
            return i < 0 || j < 0 ? "" : order[Math.Max(i, j)];
        }

        string Multiply(out string type)
        {
            string a = Unary(out type);
            while (T.IsOp("*") || T.IsOp("/") || T.IsOp("%"))
            {
                string op = T.Text, tb;
                Pos++;
                a = "(" + a + " " + op + " " + Unary(out tb) + ")";
                type = Wider(type, tb);
            }
            return a;
        }

        string Unary(out string type)
        {
            if (AcceptOp("-")) return "-" + Unary(out type);
            if (AcceptOp("+")) return Unary(out type);
            return Primary(out type);
        }

        // The declared type of the last variable, column or literal read, and the tokens it spans: a lone decimal cast to a string keeps its scale.
        string declared;
        int declaredFrom = -1, declaredTo = -1;

        void Declare(int from, string type) { declared = type; declaredFrom = from; declaredTo = Pos; }

        string Primary(out string type)
        {
            Token t = T;
            int from = Pos;
            string tb;
            if (t.Kind == 'n')
            {
                Pos++;
                type = t.Text.Contains(".") ? "decimal" : "int";
                // The scale counts the digits after the point, so 12.50 gives decimal(38,2), where
                // SQL Server types that literal as numeric(4,2).
                Declare(from, type == "int" ? type : "decimal(38," + (t.Text.Length - t.Text.IndexOf('.') - 1) + ")");
                return t.Text;
            }
            if (t.Kind == 's') { Pos++; type = "string"; return Quote(t.Text); }
            if (t.Kind == 'v')
            {
                Pos++;
                string raw = varType(t.Text);
                if (raw == null) throw new StandInException("Must declare the scalar variable \"" + t.Text + "\".");
                type = Schema.Normalize(raw);
                Declare(from, raw);
                return "@" + t.Text.Substring(1).ToLowerInvariant();
            }
            if (AcceptOp("("))
            {
                string sql;
                if (T.Is("SELECT"))
                {
                    var types = new List<string>();
                    sql = Select(null, types, null);
                    type = types.Count > 0 ? types[0] : "";
                }
                else sql = Expr(out type);
                ExpectOp(")");
                return "(" + sql + ")";
            }
            if (Accept("NULL")) { type = "null"; return "NULL"; }
            if (Accept("EXISTS"))
            {
                ExpectOp("(");
                string sql = Select(null, null, null);
                ExpectOp(")");
                type = "bit";
                return "EXISTS (" + sql + ")";
            }
            if (Accept("CASE"))
            {
                var sb = new StringBuilder("CASE");
                type = "";
                if (!T.Is("WHEN")) sb.Append(" " + Expr(out tb));
                while (Accept("WHEN"))
                {
                    sb.Append(" WHEN " + Expr(out tb));
                    Expect("THEN");
                    sb.Append(" THEN " + Expr(out tb));
                    // The CASE takes the kind of its first branch that is not NULL, where SQL
                    // Server gives it the highest-precedence type over all its branches.
                    if (type == "" || type == "null") type = tb;
                }
                if (Accept("ELSE")) { sb.Append(" ELSE " + Expr(out tb)); if (type == "" || type == "null") type = tb; }
                Expect("END");
                return sb.Append(" END").ToString();
            }
            if (t.Is("CAST") && Peek(1).IsOp("("))
            {
                Pos += 2;
                int start = Pos;
                string value = Expr(out tb), source = SourceType(start, tb);
                Expect("AS");
                string target = TypeName();
                ExpectOp(")");
                type = Schema.Normalize(target);
                return "tsql('convert'," + Quote(target) + "," + value + ",NULL," + Quote(source) + ")";
            }
            if (t.Is("CONVERT") && Peek(1).IsOp("("))
            {
                Pos += 2;
                string target = TypeName();
                ExpectOp(",");
                int start = Pos;
                string value = Expr(out tb), source = SourceType(start, tb), st;
                string style = AcceptOp(",") ? Expr(out st) : "NULL";
                ExpectOp(")");
                type = Schema.Normalize(target);
                return "tsql('convert'," + Quote(target) + "," + value + "," + style + "," + Quote(source) + ")";
            }
            if (t.Kind != 'i' || (!t.Quoted && Reserved.Contains(t.Text) && !Peek(1).IsOp("("))) throw Syntax();
            var parts = new List<string> { t.Text };
            Pos++;
            while (T.IsOp(".") && (Peek(1).Kind == 'i' || Peek(1).IsOp("*"))) { parts.Add(Peek(1).Text); Pos += 2; }
            // A call whose first name part is bracketed, as in [dbo].[f](1), is not taken as a
            // call here, though SQL Server calls the function.
            if (T.IsOp("(") && !t.Quoted) return Function(parts, out type);
            string column = parts[parts.Count - 1];
            string qualifier = parts.Count > 1 ? parts[parts.Count - 2] : null;
            string declaredType = column == "*" ? "" : ColumnType(qualifier, column);
            type = Schema.Normalize(declaredType);
            Declare(from, declaredType);
            return (qualifier != null ? Q(qualifier) + "." : "") + (column == "*" ? "*" : Q(column));
        }

        // An expression's declared type where it is a lone variable, column or literal; else its kind.
        string SourceType(int start, string type) { return start == declaredFrom && Pos == declaredTo ? declared : type; }

        string Function(List<string> parts, out string type)
        {
            string name = parts[parts.Count - 1].ToUpperInvariant();
            ExpectOp("(");
            var args = new List<string>();
            var types = new List<string>();
            string tb;
            if (parts.Count == 1 && name == "DATENAME")
            {
                args.Add(Quote(T.Text.ToLowerInvariant()));
                types.Add("string");
                Pos++;
                ExpectOp(",");
            }
            if (name == "COUNT" && AcceptOp("*")) { args.Add("*"); types.Add(""); }
            else if (!T.IsOp(")"))
                do { args.Add(Expr(out tb)); types.Add(tb); } while (AcceptOp(","));
            ExpectOp(")");
            string first = types.Count > 0 ? types[0] : "";
            string sql;
            // Any schema prefix is dropped and the function is looked up by its last name part
            // only, where SQL Server resolves it within the named schema.
            if (parts.Count > 1 || !IsBuiltin(name))
            {
                type = schema.FunctionType(name);
                if (type == null) throw new StandInException("Cannot find either column \"dbo\" or the user-defined function or aggregate \"dbo." + name + "\", or the name is ambiguous.");
                return "tsql('call'," + Quote(name) + (args.Count > 0 ? "," + string.Join(",", args) : "") + ")";
            }
            switch (name)
            {
                case "GETDATE": type = "datetime"; sql = "tsql('getdate')"; break;
                case "YEAR": case "MONTH":
                    type = "int"; sql = "tsql('datepart','" + name.ToLowerInvariant() + "'," + args[0] + ")"; break;
                case "DATENAME": type = "string"; sql = "tsql('datename'," + string.Join(",", args) + ")"; break;
                case "ISNULL": type = first; sql = "ifnull(" + args[0] + "," + Convert(args[1], types[1], first) + ")"; break;
                case "COUNT": type = "int"; sql = "count(" + args[0] + ")"; break;
                case "SUBSTRING": type = "string"; sql = "substr(" + args[0] + "," + args[1] + ",tsql('length'," + args[2] + "))"; break;
                case "LEFT": type = "string"; sql = "substr(" + args[0] + ",1,tsql('length'," + args[1] + "))"; break;
                // A third argument, SQL Server's start position, is dropped.
                case "CHARINDEX": type = "int"; sql = "instr(" + args[1] + "," + args[0] + ")"; break;
                case "UPPER": type = "string"; sql = "upper(" + args[0] + ")"; break;
                // Only OVER (ORDER BY ...) is read; SQL Server also accepts PARTITION BY before
                // the ORDER BY.
                case "ROW_NUMBER":
                    type = "bigint";
                    Expect("OVER");
                    ExpectOp("(");
                    Expect("ORDER");
                    Expect("BY");
                    sql = "row_number() OVER (ORDER BY " + OrderList() + ")";
                    ExpectOp(")");
                    break;
                default: type = first; sql = name.ToLowerInvariant() + "(" + string.Join(",", args) + ")"; break;
            }
            return sql;
        }

        static bool IsBuiltin(string name)
        {
            // Any other name, such as LEN or DATEADD, is looked up as a user function, where SQL
            // Server has it built in.
            return new[] { "GETDATE", "YEAR", "MONTH", "DATENAME", "ISNULL", "COUNT", "SUBSTRING", "LEFT", "CHARINDEX", "UPPER", "ROW_NUMBER",
                "SUM", "MIN", "MAX" }.Contains(name);
        }

        string OrderList()
        {
            var items = new List<string>();
            string t;
            do
            {
                string item = Expr(out t);
                if (Accept("DESC")) item += " DESC";
                else Accept("ASC");
                items.Add(item);
            } while (AcceptOp(","));
            return string.Join(", ", items);
        }

        bool IsAlias(Token t)
        {
            return (t.Kind == 'i' && (t.Quoted || !Reserved.Contains(t.Text))) || t.Kind == 's';
        }

        // SELECT; targetTypes converts each item to the column it fills (INSERT ... SELECT), outTypes receives the
        // items' types (empty for *), assigns the variables of SELECT @v = ... in their order.
        public string Select(List<string> targetTypes, List<string> outTypes, List<string> assigns)
        {
            Expect("SELECT");
            var sb = new StringBuilder("SELECT ");
            if (Accept("DISTINCT")) sb.Append("DISTINCT ");
            string limit = null, t;
            // TOP n PERCENT and WITH TIES are not read; the limit becomes SQLite's LIMIT.
            if (Accept("TOP"))
            {
                bool paren = AcceptOp("(");
                limit = Expr(out t);
                if (paren) ExpectOp(")");
            }
            var items = new List<string>();
            bool star = false;
            do
            {
                string item;
                if (AcceptOp("*")) { item = "*"; star = true; t = ""; }
                else if (T.Kind == 'v' && Peek(1).IsOp("=") && assigns != null)
                {
                    assigns.Add(T.Text);
                    Pos += 2;
                    item = Expr(out t);
                }
                else
                {
                    // SQL Server's column_alias = expression form is read here as an equality
                    // comparison, not as a named column.
                    item = Expr(out t);
                    int n = items.Count;
                    if (targetTypes != null && n < targetTypes.Count) item = Convert(item, t, targetTypes[n]);
                    if (Accept("AS") || IsAlias(T)) { item += " AS " + Q(T.Text); Pos++; }
                    else if (item.EndsWith(".*")) star = true;
                    else
                    {
                        // A column comes back under the name the query wrote; an expression without a name, under none.
                        var column = System.Text.RegularExpressions.Regex.Match(item, "^(?:\"[^\"]*\"\\.)?(\"[^\"]*\")$");
                        item += " AS " + (column.Success ? column.Groups[1].Value : "\"\"");
                    }
                }
                items.Add(item);
                if (outTypes != null) outTypes.Add(t);
            } while (AcceptOp(","));
            if (star && outTypes != null) outTypes.Clear();
            sb.Append(string.Join(", ", items));
            // GROUP BY, HAVING, EXCEPT and INTERSECT are not read after the FROM, though SQL
            // Server accepts them.
            if (Accept("FROM")) sb.Append(" FROM " + FromClause(FromList()));
            if (Accept("WHERE")) sb.Append(" WHERE " + Expr(out t));
            if (Accept("ORDER")) { Expect("BY"); sb.Append(" ORDER BY " + OrderList()); }
            if (limit != null) sb.Append(" LIMIT " + limit);
            if (Accept("UNION")) sb.Append(" UNION " + (Accept("ALL") ? "ALL " : "") + Select(targetTypes, null, null));
            return sb.ToString();
        }

        public class Source
        {
            public string Sql, Table, Alias, Join, On;
        }

        List<Source> FromList()
        {
            var list = new List<Source>();
            string join = null, t;
            while (true)
            {
                var src = new Source { Join = join };
                if (AcceptOp("("))
                {
                    src.Sql = "(" + Select(null, null, null) + ")";
                    ExpectOp(")");
                }
                else
                {
                    src.Table = TableName();
                    src.Sql = Q(src.Table);
                }
                Accept("AS");
                if (T.Kind == 'i' && (T.Quoted || !Reserved.Contains(T.Text))) { src.Alias = T.Text; Pos++; src.Sql += " AS " + Q(src.Alias); }
                if (join != null && join != ",") { Expect("ON"); src.On = Expr(out t); }
                list.Add(src);
                // Only comma, [INNER] JOIN and LEFT [OUTER] JOIN are read; RIGHT, FULL and CROSS
                // joins and table hints such as WITH (NOLOCK) are not.
                if (AcceptOp(",")) join = ",";
                else if (Accept("JOIN")) join = "INNER JOIN";
                else if (Accept("INNER")) { Expect("JOIN"); join = "INNER JOIN"; }
                else if (Accept("LEFT")) { Accept("OUTER"); Expect("JOIN"); join = "LEFT JOIN"; }
                else return list;
            }
        }

        static string FromClause(List<Source> list)
        {
            var sb = new StringBuilder();
            foreach (Source s in list)
            {
                if (s.Join == ",") sb.Append(", ");
                else if (s.Join != null) sb.Append(" " + s.Join + " ");
                sb.Append(s.Sql);
                if (s.On != null) sb.Append(" ON " + s.On);
            }
            return sb.ToString();
        }

        public string Insert(Func<string, string> identityColumn)
        {
            Expect("INSERT");
            Accept("INTO");
            string table = TableName();
            List<string> columns;
            // An explicit column list may name the IDENTITY column without any IDENTITY_INSERT
            // check, where SQL Server requires that setting to be ON.
            if (AcceptOp("("))
            {
                columns = new List<string>();
                do { columns.Add(T.Text); Pos++; } while (AcceptOp(","));
                ExpectOp(")");
            }
            else columns = schema.Columns(table).Where(c => !c.Equals(identityColumn(table), StringComparison.OrdinalIgnoreCase)).ToList();
            var types = columns.Select(c => schema.Type(table, c) ?? "").ToList();
            var sb = new StringBuilder("INSERT INTO " + Q(table) + " (" + string.Join(", ", columns.Select(Q)) + ") ");
            if (T.Is("SELECT")) return sb.Append(Select(types, null, null)).ToString();
            // INSERT ... DEFAULT VALUES and OUTPUT clauses are not read, though SQL Server accepts
            // them.
            Expect("VALUES");
            var rows = new List<string>();
            do
            {
                ExpectOp("(");
                var values = new List<string>();
                string t;
                do { values.Add(Convert(Expr(out t), t, values.Count < types.Count ? types[values.Count] : "")); } while (AcceptOp(","));
                ExpectOp(")");
                rows.Add("(" + string.Join(", ", values) + ")");
            } while (AcceptOp(","));
            return sb.Append("VALUES " + string.Join(", ", rows)).ToString();
        }

        // UPDATE target SET ... [FROM sources] [WHERE ...]: SQLite names the target table once, apart from the other sources.
        public string Update()
        {
            Expect("UPDATE");
            string target = TableName(), t;
            Expect("SET");
            string table;
            if (!aliases.TryGetValue(target, out table)) table = target;
            string targetSql = Q(table);
            var sets = new List<string>();
            do
            {
                if (Peek(1).IsOp(".")) Pos += 2;
                string column = T.Text;
                Pos++;
                ExpectOp("=");
                sets.Add(Q(column) + " = " + Convert(Expr(out t), t, schema.Type(table, column) ?? ""));
            } while (AcceptOp(","));
            string from = "", where = null;
            if (Accept("FROM"))
            {
                List<Source> sources = FromList();
                Source own = sources.FirstOrDefault(s => string.Equals(s.Alias ?? s.Table, target, StringComparison.OrdinalIgnoreCase));
                var conditions = sources.Where(s => s.On != null).Select(s => "(" + s.On + ")").ToList();
                if (own != null) sources.Remove(own);
                foreach (Source s in sources)
                {
                    s.Join = s == sources[0] ? null : ",";
                    s.On = null;
                }
                if (sources.Count > 0) from = " FROM " + FromClause(sources);
                if (conditions.Count > 0) where = string.Join(" AND ", conditions);
                if (own != null && own.Alias != null) targetSql = Q(table) + " AS " + Q(own.Alias);
            }
            if (Accept("WHERE")) where = where == null ? Expr(out t) : where + " AND (" + Expr(out t) + ")";
            return "UPDATE " + targetSql + " SET " + string.Join(", ", sets) + from + (where != null ? " WHERE " + where : "");
        }

        public string Delete()
        {
            Expect("DELETE");
            Accept("FROM");
            string table = TableName(), t;
            // Only DELETE [FROM] table [WHERE ...] is read; SQL Server's TOP, OUTPUT and a second
            // FROM with joins are not.
            return "DELETE FROM " + Q(table) + (Accept("WHERE") ? " WHERE " + Expr(out t) : "");
        }

        // CREATE TABLE: SQL Server's types are kept as the declared types; an IDENTITY column is filled by a trigger.
        public string CreateTable(out string table, out string identity)
        {
            Expect("CREATE");
            Expect("TABLE");
            table = TableName();
            identity = null;
            ExpectOp("(");
            var defs = new List<string>();
            do
            {
                string column = T.Text;
                Pos++;
                // Declared lengths such as varchar(50) are kept as text only; SQLite does not
                // enforce them, where SQL Server rejects longer values.
                string type = TypeName().Replace("(max)", "");
                var sb = new StringBuilder(Q(column) + " " + type + (Schema.Normalize(type) == "string" ? " COLLATE NOCASE" : ""));
                bool isIdentity = Accept("IDENTITY");
                if (isIdentity)
                {
                    identity = column;
                    // The seed and increment are skipped, where SQL Server starts and steps the
                    // column by them.
                    if (AcceptOp("(")) { while (!T.IsOp(")")) Pos++; Pos++; }
                }
                while (!(T.IsOp(",") || T.IsOp(")")))
                {
                    if (T.Kind == 'e') throw Syntax();
                    if (isIdentity && T.Is("NOT") && Peek(1).Is("NULL")) { Pos += 2; continue; }
                    if (Accept("DEFAULT"))
                    {
                        string t;
                        sb.Append(" DEFAULT (" + Expr(out t) + ")");
                        continue;
                    }
                    sb.Append(" " + (T.Kind == 's' ? Quote(T.Text) : T.Kind == 'i' && T.Quoted ? Q(T.Text) : T.Text));
                    Pos++;
                }
                defs.Add(sb.ToString().Trim());
            } while (AcceptOp(","));
            ExpectOp(")");
            return "CREATE TABLE " + Q(table) + " (" + string.Join(", ", defs) + ")";
        }
    }
}
