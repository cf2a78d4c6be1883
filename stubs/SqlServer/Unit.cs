// Stand-in for SQL Server: runs the statements of a batch, a procedure or a function body, one at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    public class Unit
    {
        static readonly string[] StatementWords =
            { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "EXEC", "EXECUTE", "WHILE", "CREATE" };

        readonly Engine engine;
        readonly string text;
        readonly List<Token> toks;
        readonly Translator tr;
        readonly Dictionary<string, Variable> vars;
        bool returned;
        public object ReturnValue;
        public string ReturnType = "";

        public Unit(Engine engine, string text, List<Token> toks, int start, Dictionary<string, Variable> vars)
        {
            this.engine = engine;
            this.text = text;
            this.toks = toks;
            this.vars = vars;
            tr = new Translator(toks, engine.Schema, name =>
            {
                Variable v;
                return vars.TryGetValue(name, out v) ? v.Type : null;
            });
            tr.Pos = start;
        }

        Token T { get { return tr.T; } }

        bool AtStatementEnd()
        {
            return T.Kind == 'e' || T.IsOp(";") || StatementWords.Any(w => T.Is(w));
        }

        public void Run()
        {
            while (T.Kind != 'e' && !returned) Statement(true);
        }

        void Statement(bool run)
        {
            run = run && !returned;
            tr.BeginStatement();
            Token t = T;
            string type;
            if (tr.AcceptOp(";")) return;
            if (tr.Accept("BEGIN"))
            {
                while (!T.Is("END"))
                {
                    if (T.Kind == 'e') throw tr.Syntax();
                    Statement(run);
                }
                tr.Pos++;
                return;
            }
            if (tr.Accept("IF"))
            {
                string condition = tr.Expr(out type);
                bool yes = run && engine.Truth(condition, vars);
                Statement(yes);
                if (tr.Accept("ELSE")) Statement(run && !yes);
                return;
            }
            // Only the condition ends this loop. BREAK and CONTINUE get no handling in this stub,
            // unlike SQL Server, which supports both inside WHILE.
            if (tr.Accept("WHILE"))
            {
                int start = tr.Pos;
                while (true)
                {
                    tr.Pos = start;
                    string condition = tr.Expr(out type);
                    bool yes = run && !returned && engine.Truth(condition, vars);
                    Statement(yes);
                    if (!yes) return;
                }
            }
            if (tr.Accept("DECLARE"))
            {
                do
                {
                    if (T.Kind != 'v') throw tr.Syntax();
                    string name = T.Text;
                    tr.Pos++;
                    tr.Accept("AS");
                    var v = new Variable { Type = tr.TypeName() };
                    vars[name] = v;
                    if (tr.AcceptOp("="))
                    {
                        string value = tr.Expr(out type);
                        if (run) v.Value = Engine.Coerce(engine.Scalar(value, vars), v.Type, null, type);
                    }
                } while (tr.AcceptOp(","));
                return;
            }
            if (tr.Accept("SET"))
            {
                string name = T.Text;
                Variable v;
                if (!vars.TryGetValue(name, out v)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
                tr.Pos++;
                tr.ExpectOp("=");
                string value = tr.Expr(out type);
                if (run) v.Value = Engine.Coerce(engine.Scalar(value, vars), v.Type, null, type);
                return;
            }
            if (t.Is("SELECT"))
            {
                var types = new List<string>();
                var assigns = new List<string>();
                string sql = tr.Select(null, types, assigns);
                if (!run) return;
                if (assigns.Count > 0) engine.Assign(sql, assigns, types, vars);
                else engine.Query(sql, types, vars);
                return;
            }
            if (t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE"))
            {
                string sql = t.Is("INSERT") ? tr.Insert(engine.Schema.Identity) : t.Is("UPDATE") ? tr.Update() : tr.Delete();
                if (run) engine.NonQuery(sql, vars);
                return;
            }
            if (tr.Accept("RETURN"))
            {
                if (!AtStatementEnd() || T.Is("SELECT"))
                {
                    string value = tr.Expr(out type);
                    if (run) { ReturnValue = engine.Scalar(value, vars); ReturnType = type; }
                }
                returned = returned || run;
                return;
            }
            if (t.Is("CREATE"))
            {
                Token what = tr.Peek(1);
                if (what.Is("PROCEDURE") || what.Is("PROC") || what.Is("FUNCTION"))
                {
                    // The module text runs from CREATE to the end of the batch, and parsing then
                    // jumps to the last token. Statements before it in the same batch still run.
                    // SQL Server instead rejects a CREATE PROCEDURE or CREATE FUNCTION that is not
                    // the first statement of its batch.
                    if (run) engine.CreateModule(text.Substring(t.Start).Trim());
                    tr.Pos = toks.Count - 1;
                    return;
                }
                string table, identity;
                string sql = tr.CreateTable(out table, out identity);
                if (run) engine.CreateTable(sql, table, identity);
                return;
            }
            // A bare procedure name is run as a call wherever it stands in this stub. SQL Server
            // treats a name without EXEC as a call only when it is the first statement of the
            // batch.
            if (tr.Accept("EXEC") || tr.Accept("EXECUTE") || (t.Kind == 'i' && !t.Quoted && !StatementWords.Any(w => t.Is(w))))
            {
                Exec(run);
                return;
            }
            throw tr.Syntax();
        }

        // EXEC name [value, ...] or EXEC (string); a batch may also name a procedure without EXEC.
        void Exec(bool run)
        {
            string type;
            if (T.IsOp("("))
            {
                string dynamic = tr.Expr(out type);
                if (!run) return;
                string batch = Convert.ToString(engine.Scalar(dynamic, vars));
                new Unit(engine, batch, Lexer.Read(batch), 0, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase)).Run();
                return;
            }
            string name = tr.TableName();
            var args = new List<Arg>();
            if (!AtStatementEnd())
                do
                {
                    string value = tr.Expr(out type);
                    args.Add(new Arg { Value = run ? engine.Scalar(value, vars) : DBNull.Value });
                } while (tr.AcceptOp(","));
            Dictionary<string, Variable> frame;
            if (run) engine.CallProcedure(name, args, out frame);
        }
    }
}
