// Stand-in for Microsoft SQL Server: runs the T-SQL forms the project sends on SQLite.
// Handled: batches of SELECT/INSERT/UPDATE/DELETE, CREATE/DROP TABLE and INDEX, IF [NOT] EXISTS
// ... ELSE, BEGIN ... END, DECLARE, SET @v, SELECT @v = ..., CREATE/DROP PROCEDURE and FUNCTION
// (kept as text; procedures are run from that text when called), TOP n, [brackets], N'..',
// dbo./catalog prefixes, IDENTITY, SCOPE_IDENTITY(), @@IDENTITY, @@TRANCOUNT, OBJECT_ID,
// sys.objects, sysobjects, INFORMATION_SCHEMA.TABLES/ROUTINES, the list of databases,
// SET FMTONLY and the bulk copy statements (insert bulk, sp_tablecollations_100).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    public class SqlError : Exception
    {
        public int Number;
        public byte Class;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    public class Column
    {
        public string Name;
        public TdsType Type;
        public bool Identity;
    }

    public class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>One statement's outcome: a result set, or a row count (-1: none).</summary>
    public class Outcome
    {
        public ResultSet Result;
        public int Count = -1;
        public ushort CurCmd;
    }

    enum K { Word, Ident, Str, Num, Var, SysVar, Op, LParen, RParen, Comma, Semi, Dot }

    class Tok
    {
        public K Kind;
        public string Text;
        public int Pos;
        public bool Is(string word) { return Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public string Name { get { return Kind == K.Ident ? Text.Substring(1, Text.Length - 2) : Text; } }
        public override string ToString() { return Text; }
    }

    class Stmt
    {
        public List<Tok> Toks;            // simple statement
        public List<Tok> Cond;            // IF condition
        public List<Stmt> Then, Else;     // IF branches or BEGIN...END block
        public string Routine;            // CREATE PROCEDURE/FUNCTION source text
    }

    class Routine
    {
        public string Name;
        public List<Tuple<string, bool>> Params = new List<Tuple<string, bool>>();
        public List<Stmt> Body;
    }

    public class Engine : IDisposable
    {
        readonly string dataDir;
        readonly string database;
        SQLiteConnection db;
        SQLiteTransaction tx;
        bool fmtOnly;
        string pendingBulkTable;  // table named by "insert bulk", whose rows come next

        public Engine(string dataDir, string database)
        {
            this.dataDir = dataDir;
            this.database = database;
            db = new SQLiteConnection("Data Source=" + Path.Combine(dataDir, database + ".db"));
            db.Open();
            Run("PRAGMA busy_timeout = 30000");
            Run("CREATE TABLE IF NOT EXISTS __routines (name TEXT COLLATE NOCASE PRIMARY KEY, type TEXT, body TEXT)");
        }

        public bool InTransaction { get { return tx != null; } }

        public void Dispose()
        {
            Reset();
            db.Dispose();
        }

        public void Reset()
        {
            if (tx != null)
            {
                try { tx.Rollback(); } catch { }
                tx = null;
            }
            fmtOnly = false;
            pendingBulkTable = null;
        }

        public void Begin()
        {
            // Unlike SQL Server, where each BEGIN TRANSACTION adds one to @@TRANCOUNT, a second
            // Begin while a transaction is open does nothing, so the count never goes above one.
            if (tx == null)
                tx = db.BeginTransaction();
        }

        public void Commit()
        {
            if (tx == null)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            // In SQL Server a COMMIT inside nested transactions only lowers @@TRANCOUNT by one.
            // Here it always commits everything at once.
            tx.Commit();
            tx = null;
        }

        public void Rollback()
        {
            if (tx == null)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            tx.Rollback();
            tx = null;
        }

        void Run(string sql)
        {
            using (SQLiteCommand c = new SQLiteCommand(sql, db, tx))
                c.ExecuteNonQuery();
        }

        #region entry points
        public void ExecuteBatch(string sql, Dictionary<string, object> vars, List<Outcome> outcomes)
        {
            List<Tok> toks = Tokenize(sql);
            int pos = 0;
            List<Stmt> stmts = ParseBlock(toks, ref pos, sql, false);
            ExecBlock(stmts, vars, outcomes);
        }

        public void CallProcedure(string name, List<RpcParam> args, List<Outcome> outcomes)
        {
            Routine r = LoadRoutine(LastPart(name));
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Tuple<string, bool> p in r.Params)
                vars[p.Item1] = null;
            foreach (RpcParam a in args)
            {
                // Names are matched as SQL Server compares names: trailing blanks do not count.
                string n = a.Name.Trim();
                if (!n.StartsWith("@")) n = "@" + n;
                if (!vars.ContainsKey(n))
                    throw new SqlError(8145, n + " is not a parameter for procedure " + r.Name + ".");
                vars[n] = a.Value;
            }
            ExecBlock(r.Body, vars, outcomes);
            foreach (RpcParam a in args)
            {
                string n = a.Name.Trim();
                if (!n.StartsWith("@")) n = "@" + n;
                if (a.Output)
                    a.Value = vars[n];
            }
        }

        public int BulkInsert(List<string> columns, List<object[]> rows)
        {
            if (pendingBulkTable == null)
                throw new SqlError(4022, "Bulk load data was expected but not sent.");
            string sql = "INSERT INTO [" + pendingBulkTable + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]")) + ") VALUES (" +
                string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            pendingBulkTable = null;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db, tx))
            {
                foreach (object[] row in rows)
                {
                    cmd.Parameters.Clear();
                    for (int i = 0; i < row.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, ToSqlite(row[i]));
                    Exec(() => cmd.ExecuteNonQuery());
                }
            }
            return rows.Count;
        }
        #endregion

        #region tokenizer and parser
        static List<Tok> Tokenize(string s)
        {
            List<Tok> list = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
                K kind;
                if (c == '[')
                {
                    i = s.IndexOf(']', i) + 1; kind = K.Ident;
                    if (i == 0) throw new SqlError(105, "Unclosed quotation mark after the character string '" + s.Substring(start) + "'.");
                }
                else if (c == '"') { i = s.IndexOf('"', i + 1) + 1; kind = K.Ident; }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new SqlError(105, "Unclosed quotation mark after the character string '" + s.Substring(start) + "'.");
                        if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { i += 2; continue; } i++; break; }
                        i++;
                    }
                    kind = K.Str;
                }
                else if (c == '@')
                {
                    i++;
                    if (i < s.Length && s[i] == '@') i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                    kind = s.Substring(start, i - start).StartsWith("@@") ? K.SysVar : K.Var;
                }
                else if (char.IsDigit(c)) { while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++; kind = K.Num; }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$')) i++;
                    kind = K.Word;
                }
                else if (c == '(') { i++; kind = K.LParen; }
                else if (c == ')') { i++; kind = K.RParen; }
                else if (c == ',') { i++; kind = K.Comma; }
                else if (c == ';') { i++; kind = K.Semi; }
                else if (c == '.') { i++; kind = K.Dot; }
                else
                {
                    i++;
                    if (i < s.Length && ("<>".IndexOf(c) >= 0 || c == '!') && (s[i] == '=' || s[i] == '>')) i++;
                    kind = K.Op;
                }
                list.Add(new Tok { Kind = kind, Text = s.Substring(start, i - start), Pos = start });
            }
            return list;
        }

        static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "IF", "ELSE", "BEGIN", "END", "DECLARE", "EXEC", "EXECUTE",
            "CREATE", "DROP", "RETURN", "PRINT", "TRUNCATE", "ALTER", "WHILE"
        };

        static List<Stmt> ParseBlock(List<Tok> t, ref int pos, string src, bool untilEnd)
        {
            List<Stmt> list = new List<Stmt>();
            while (pos < t.Count)
            {
                if (t[pos].Kind == K.Semi) { pos++; continue; }
                if (untilEnd && t[pos].Is("END")) { pos++; return list; }
                list.Add(ParseStatement(t, ref pos, src));
            }
            if (untilEnd)
                throw new SqlError(102, "Incorrect syntax near the end of the batch: END expected.");
            return list;
        }

        static Stmt ParseStatement(List<Tok> t, ref int pos, string src)
        {
            while (pos < t.Count && t[pos].Kind == K.Semi) pos++;
            if (pos >= t.Count)
                throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            Tok first = t[pos];
            if (first.Is("IF"))
            {
                pos++;
                Stmt s = new Stmt { Cond = Collect(t, ref pos, null) };
                s.Then = new List<Stmt> { ParseStatement(t, ref pos, src) };
                while (pos < t.Count && t[pos].Kind == K.Semi) pos++;
                if (pos < t.Count && t[pos].Is("ELSE"))
                {
                    pos++;
                    s.Else = new List<Stmt> { ParseStatement(t, ref pos, src) };
                }
                return s;
            }
            if (first.Is("BEGIN") && !(pos + 1 < t.Count && (t[pos + 1].Is("TRAN") || t[pos + 1].Is("TRANSACTION"))))
            {
                pos++;
                return new Stmt { Then = ParseBlock(t, ref pos, src, true) };
            }
            if (first.Is("CREATE") && pos + 1 < t.Count && (t[pos + 1].Is("PROCEDURE") || t[pos + 1].Is("PROC") || t[pos + 1].Is("FUNCTION")))
            {
                // CREATE PROCEDURE/FUNCTION takes the rest of the batch.
                Stmt s = new Stmt { Routine = src.Substring(first.Pos), Toks = t.GetRange(pos, t.Count - pos) };
                pos = t.Count;
                return s;
            }
            return new Stmt { Toks = Collect(t, ref pos, first) };
        }

        /// <summary>Takes tokens up to the start of the next statement.</summary>
        static List<Tok> Collect(List<Tok> t, ref int pos, Tok first)
        {
            List<Tok> list = new List<Tok>();
            int depth = 0, caseDepth = 0;
            bool isInsert = first != null && first.Is("INSERT");
            bool isUpdate = first != null && first.Is("UPDATE");
            while (pos < t.Count)
            {
                Tok k = t[pos];
                if (depth == 0 && list.Count > 0)
                {
                    if (k.Kind == K.Semi) break;
                    if (k.Kind == K.Word && StmtStart.Contains(k.Text))
                    {
                        Tok prev = list[list.Count - 1];
                        bool cont = (k.Is("SELECT") && (isInsert || prev.Is("UNION") || prev.Is("ALL")))
                            || (k.Is("SET") && isUpdate)
                            || (k.Is("END") && caseDepth > 0)
                            || (k.Is("IF") && prev.Is("DROP") ) ;
                        if (!cont) break;
                    }
                }
                if (k.Kind == K.LParen) depth++;
                if (k.Kind == K.RParen) depth--;
                if (k.Is("CASE")) caseDepth++;
                if (k.Is("END") && caseDepth > 0) caseDepth--;
                list.Add(k);
                pos++;
            }
            return list;
        }
        #endregion

        #region execution
        void ExecBlock(List<Stmt> stmts, Dictionary<string, object> vars, List<Outcome> outcomes)
        {
            foreach (Stmt s in stmts)
            {
                if (s.Cond != null)
                {
                    object v = Scalar(s.Cond, vars, true);
                    if (Convert.ToInt64(v ?? 0L) != 0)
                        ExecBlock(s.Then, vars, outcomes);
                    else if (s.Else != null)
                        ExecBlock(s.Else, vars, outcomes);
                }
                else if (s.Routine != null)
                {
                    CreateRoutine(s, outcomes);
                }
                else if (s.Toks == null)
                {
                    ExecBlock(s.Then, vars, outcomes);
                }
                else
                {
                    ExecSimple(s.Toks, vars, outcomes);
                }
            }
        }

        void ExecSimple(List<Tok> t, Dictionary<string, object> vars, List<Outcome> outcomes)
        {
            Tok f = t[0];
            string kw = f.Kind == K.Word ? f.Text.ToUpperInvariant() : "";
            switch (kw)
            {
                case "DECLARE":
                    foreach (Tok k in t)
                        if (k.Kind == K.Var && !vars.ContainsKey(k.Text))
                            vars[k.Text] = null;
                    return;
                // PRINT sends no message to the client here, while SQL Server returns the text as
                // an informational message.
                case "PRINT":
                    return;
                case "SET":
                    if (t.Count > 2 && t[1].Kind == K.Var)
                    {
                        vars[t[1].Text] = Scalar(t.Skip(3).ToList(), vars, false);
                        return;
                    }
                    if (t.Count > 2 && t[1].Is("FMTONLY"))
                        fmtOnly = t[2].Is("ON");
                    return;
                case "EXEC":
                case "EXECUTE":
                    Execute(t, vars, outcomes);
                    return;
                case "DROP":
                    if (t.Count > 1 && (t[1].Is("PROCEDURE") || t[1].Is("PROC") || t[1].Is("FUNCTION")))
                    {
                        string name = LastName(t, 2);
                        using (SQLiteCommand c = new SQLiteCommand("DELETE FROM __routines WHERE name = @n", db, tx))
                        {
                            c.Parameters.AddWithValue("@n", name);
                            if (c.ExecuteNonQuery() == 0)
                                throw new SqlError(3701, "Cannot drop the " + t[1].Text.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.", 11);
                        }
                        outcomes.Add(new Outcome());
                        return;
                    }
                    break;
                case "INSERT":
                    if (t.Count > 2 && t[1].Is("BULK"))
                    {
                        // insert bulk TABLE ([col] Type, ...): the rows follow in a bulk load message.
                        pendingBulkTable = LastName(t, 2);
                        outcomes.Add(new Outcome());
                        return;
                    }
                    break;
                case "SELECT":
                    if (t.Count > 2 && t[1].Kind == K.Var && t[2].Text == "=")
                    {
                        AssignSelect(t, vars);
                        return;
                    }
                    break;
            }
            if (kw == "CREATE" && t.Count > 1 && t[1].Is("TABLE"))
                t = RewriteCreateTable(t);
            Query(t, vars, outcomes, kw);
        }

        void Query(List<Tok> t, Dictionary<string, object> vars, List<Outcome> outcomes, string kw)
        {
            List<string> used;
            string sql = Rewrite(t, vars, out used);
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db, tx))
            {
                foreach (string v in used)
                    cmd.Parameters.AddWithValue(v, ToSqlite(vars[v]));
                if (kw == "SELECT")
                {
                    ResultSet rs = Exec(() => Read(cmd));
                    if (fmtOnly)
                        rs.Rows.Clear();
                    outcomes.Add(new Outcome { Result = rs });
                }
                else if (kw == "INSERT" || kw == "UPDATE" || kw == "DELETE")
                {
                    int n = Exec(() => cmd.ExecuteNonQuery());
                    outcomes.Add(new Outcome { Count = n, CurCmd = (ushort)(kw == "INSERT" ? 0xC3 : kw == "UPDATE" ? 0xC5 : 0xC4) });
                }
                else
                {
                    Exec(() => cmd.ExecuteNonQuery());
                    outcomes.Add(new Outcome());
                }
            }
        }

        void AssignSelect(List<Tok> t, Dictionary<string, object> vars)
        {
            // SELECT @a = expr, @b = expr FROM ...: the values of the last row are kept.
            List<Tok> q = new List<Tok> { t[0] };
            List<string> targets = new List<string>();
            int depth = 0;
            for (int i = 1; i < t.Count; i++)
            {
                if (depth == 0 && (i == 1 || t[i - 1].Kind == K.Comma) && t[i].Kind == K.Var && i + 1 < t.Count && t[i + 1].Text == "=")
                {
                    targets.Add(t[i].Text);
                    i++;
                    continue;
                }
                if (t[i].Kind == K.LParen) depth++;
                if (t[i].Kind == K.RParen) depth--;
                q.Add(t[i]);
            }
            List<string> used;
            string sql = Rewrite(q, vars, out used);
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db, tx))
            {
                foreach (string v in used)
                    cmd.Parameters.AddWithValue(v, ToSqlite(vars[v]));
                ResultSet rs = Exec(() => Read(cmd));
                if (rs.Rows.Count > 0)
                {
                    object[] last = rs.Rows[rs.Rows.Count - 1];
                    for (int i = 0; i < targets.Count; i++)
                        vars[targets[i]] = last[i];
                }
            }
        }

        object Scalar(List<Tok> expr, Dictionary<string, object> vars, bool condition)
        {
            List<Tok> q = Tokenize(condition ? "SELECT CASE WHEN" : "SELECT");
            q.AddRange(expr);
            if (condition)
                q.AddRange(Tokenize("THEN 1 ELSE 0 END"));
            List<string> used;
            string sql = Rewrite(q, vars, out used);
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db, tx))
            {
                foreach (string v in used)
                    cmd.Parameters.AddWithValue(v, ToSqlite(vars[v]));
                object o = Exec(() => cmd.ExecuteScalar());
                return o is DBNull ? null : o;
            }
        }

        void Execute(List<Tok> t, Dictionary<string, object> vars, List<Outcome> outcomes)
        {
            int i = 1;
            while (i < t.Count && (t[i].Kind == K.Dot || ((t[i].Kind == K.Word || t[i].Kind == K.Ident) && i + 1 < t.Count && t[i + 1].Kind == K.Dot)))
                i++;
            string name = t[i].Name;
            i++;
            if (name.Equals("sp_tablecollations_100", StringComparison.OrdinalIgnoreCase) || name.Equals("sp_tablecollations_90", StringComparison.OrdinalIgnoreCase))
            {
                string table = ObjectName(Literal(t[i]));
                ResultSet rs = new ResultSet();
                rs.Columns.Add(new Column { Name = "colid", Type = TdsType.Int(4) });
                rs.Columns.Add(new Column { Name = "name", Type = TdsType.NVarChar(128) });
                rs.Columns.Add(new Column { Name = "tds_collation_100", Type = new TdsType { Type = TdsType.VARBINARY, MaxLen = 5 } });
                rs.Columns.Add(new Column { Name = "collation_name", Type = TdsType.NVarChar(128) });
                using (SQLiteCommand c = new SQLiteCommand("PRAGMA table_info([" + table + "])", db, tx))
                using (SQLiteDataReader r = c.ExecuteReader())
                    while (r.Read())
                        rs.Rows.Add(new object[] { Convert.ToInt32(r["cid"]) + 1, Convert.ToString(r["name"]), null, null });
                outcomes.Add(new Outcome { Result = rs });
                return;
            }
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // EXEC sp_executesql N'stmt', N'@p type, ...', @p = value, ...
                string stmt = Convert.ToString(Literal(t[i]));
                Dictionary<string, object> inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (i += 1; i < t.Count; i++)
                {
                    if (t[i].Kind == K.Var && i + 2 < t.Count && t[i + 1].Text == "=")
                    {
                        Tok v = t[i + 2];
                        inner[t[i].Text] = v.Kind == K.Var ? vars[v.Text] : Literal(v);
                        i += 2;
                    }
                }
                ExecuteBatch(stmt, inner, outcomes);
                return;
            }
            // EXEC proc @p = value, ... or positional values
            Routine routine = LoadRoutine(name);
            Dictionary<string, object> pv = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Tuple<string, bool> p in routine.Params) pv[p.Item1] = null;
            int n = 0;
            List<Tuple<string, string>> outs = new List<Tuple<string, string>>();
            while (i < t.Count)
            {
                string target = n < routine.Params.Count ? routine.Params[n].Item1 : null;
                if (t[i].Kind == K.Var && i + 1 < t.Count && t[i + 1].Text == "=") { target = t[i].Text; i += 2; }
                Tok v = t[i++];
                object val = v.Kind == K.Var ? vars[v.Text] : Literal(v);
                if (target == null || !pv.ContainsKey(target))
                    throw new SqlError(8144, "Procedure or function " + routine.Name + " has too many arguments specified.");
                pv[target] = val;
                if (i < t.Count && (t[i].Is("OUTPUT") || t[i].Is("OUT"))) { if (v.Kind == K.Var) outs.Add(Tuple.Create(target, v.Text)); i++; }
                if (i < t.Count && t[i].Kind == K.Comma) i++;
                n++;
            }
            ExecBlock(routine.Body, pv, outcomes);
            foreach (Tuple<string, string> o in outs) vars[o.Item2] = pv[o.Item1];
        }

        static object Literal(Tok t)
        {
            if (t.Kind == K.Str)
            {
                string s = t.Text.StartsWith("'") ? t.Text : t.Text.Substring(1);
                return s.Substring(1, s.Length - 2).Replace("''", "'");
            }
            if (t.Kind == K.Num)
                return t.Text.Contains(".") ? (object)double.Parse(t.Text, CultureInfo.InvariantCulture) : long.Parse(t.Text);
            if (t.Is("NULL")) return null;
            return t.Name;
        }

        static string ObjectName(object v)
        {
            // '[dbo].[csvtbl]', 'db..Users', '.[user_domain]' -> the last part, unbracketed.
            string s = Convert.ToString(v);
            int dot = s.LastIndexOf('.');
            if (dot >= 0) s = s.Substring(dot + 1);
            return s.Trim().TrimStart('[').TrimEnd(']');
        }

        static string LastName(List<Tok> t, int i)
        {
            string name = null;
            for (; i < t.Count; i++)
            {
                if (t[i].Kind == K.Word || t[i].Kind == K.Ident)
                {
                    if (t[i].Kind == K.Word && (t[i].Is("IF") || t[i].Is("EXISTS")) && name == null) continue;
                    name = t[i].Name;
                }
                else if (t[i].Kind != K.Dot)
                    break;
            }
            return name;
        }

        static string LastPart(string name)
        {
            return ObjectName(name);
        }

        void CreateRoutine(Stmt s, List<Outcome> outcomes)
        {
            string type = s.Toks[1].Is("FUNCTION") ? "FUNCTION" : "PROCEDURE";
            string name = LastName(s.Toks, 2);
            using (SQLiteCommand c = new SQLiteCommand("INSERT INTO __routines (name, type, body) VALUES (@n, @t, @b)", db, tx))
            {
                c.Parameters.AddWithValue("@n", name);
                c.Parameters.AddWithValue("@t", type);
                c.Parameters.AddWithValue("@b", s.Routine);
                try { c.ExecuteNonQuery(); }
                catch (SQLiteException)
                {
                    throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                }
            }
            outcomes.Add(new Outcome());
        }

        Routine LoadRoutine(string name)
        {
            string body = null;
            // Only rows of type PROCEDURE are loaded. A stored FUNCTION cannot be run this way,
            // and EXEC of one fails with error 2812. SQL Server can execute a scalar function by
            // EXEC.
            using (SQLiteCommand c = new SQLiteCommand("SELECT body FROM __routines WHERE name = @n AND type = 'PROCEDURE'", db, tx))
            {
                c.Parameters.AddWithValue("@n", name);
                body = c.ExecuteScalar() as string;
            }
            if (body == null)
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            List<Tok> t = Tokenize(body);
            Routine r = new Routine { Name = name };
            int i = 2;
            while (i < t.Count && (t[i].Kind == K.Word || t[i].Kind == K.Ident || t[i].Kind == K.Dot) && !t[i].Is("AS"))
                i++;
            if (i < t.Count && t[i].Kind == K.LParen) i++;
            // @name type [(n)] [= default] [OUTPUT], ... AS
            while (i < t.Count && !t[i].Is("AS"))
            {
                if (t[i].Kind == K.Var)
                {
                    string pname = t[i].Text;
                    bool output = false;
                    int depth = 0;
                    i++;
                    while (i < t.Count && !(depth == 0 && (t[i].Kind == K.Comma || t[i].Is("AS"))))
                    {
                        if (t[i].Kind == K.LParen) depth++;
                        if (t[i].Kind == K.RParen) depth--;
                        if (t[i].Is("OUTPUT") || t[i].Is("OUT")) output = true;
                        i++;
                    }
                    r.Params.Add(Tuple.Create(pname, output));
                }
                else i++;
            }
            i++;
            r.Body = ParseBlock(t, ref i, body, false);
            return r;
        }
        #endregion

        #region rewriting T-SQL for SQLite
        string Rewrite(List<Tok> t, Dictionary<string, object> vars, out List<string> used)
        {
            used = new List<string>();
            StringBuilder sb = new StringBuilder();
            string limit = null;
            for (int i = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                // TOP n / TOP (n) right after SELECT [DISTINCT] -> LIMIT n at the end.
                if (k.Is("TOP") && i > 0 && (t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT")) && limit == null && i == 1 + (t[1].Is("DISTINCT") ? 1 : 0))
                {
                    if (t[i + 1].Kind == K.LParen) { limit = t[i + 2].Text; i += 3; }
                    else { limit = t[i + 1].Text; i += 1; }
                    continue;
                }
                // dbo.x, [dbo].[x], catalog..x, catalog.dbo.x -> x
                if ((k.Kind == K.Word || k.Kind == K.Ident) && i + 1 < t.Count && t[i + 1].Kind == K.Dot)
                {
                    string n = k.Name;
                    if (n.Equals("dbo", StringComparison.OrdinalIgnoreCase) || (i + 2 < t.Count && t[i + 2].Kind == K.Dot)
                        || ((n.Equals("master", StringComparison.OrdinalIgnoreCase) || n.Equals(database, StringComparison.OrdinalIgnoreCase)) && i + 3 < t.Count && t[i + 3].Kind == K.Dot))
                    {
                        i++;
                        while (i + 1 < t.Count && t[i + 1].Kind == K.Dot) i++;
                        continue;
                    }
                    if (i + 2 < t.Count)
                    {
                        string q = (n + "." + t[i + 2].Name).ToLowerInvariant();
                        string view = CatalogView(q);
                        if (view != null) { sb.Append(view).Append(' '); i += 2; continue; }
                    }
                }
                if (k.Kind == K.Word)
                {
                    string u = k.Text.ToUpperInvariant();
                    if (u == "SYSOBJECTS" || u == "SYSDATABASES")
                    {
                        sb.Append(CatalogView("sys." + k.Text.ToLowerInvariant())).Append(' ');
                        continue;
                    }
                    if ((u == "SCOPE_IDENTITY" || u == "GETDATE") && i + 2 < t.Count && t[i + 1].Kind == K.LParen)
                    {
                        // SCOPE_IDENTITY() becomes last_insert_rowid(). For a table with no
                        // IDENTITY column this gives the SQLite rowid, where SQL Server gives
                        // NULL.
                        sb.Append(u == "GETDATE" ? "datetime('now','localtime') " : "last_insert_rowid() ");
                        i += 2;
                        continue;
                    }
                    if (u == "OBJECT_ID" && i + 1 < t.Count && t[i + 1].Kind == K.LParen)
                    {
                        int j = i + 2;
                        object arg = t[j].Kind == K.Var ? vars[t[j].Text] : Literal(t[j]);
                        while (t[j].Kind != K.RParen) j++;
                        string name = ObjectName(arg);
                        // OBJECT_ID yields the lower-cased name as a string, or NULL. SQL Server
                        // returns an integer object id. The string matches the object_id column of
                        // the sys.objects rewrite below, so comparisons between the two still line
                        // up.
                        sb.Append(ObjectExists(name) ? "'" + name.ToLowerInvariant().Replace("'", "''") + "' " : "NULL ");
                        i = j;
                        continue;
                    }
                    if (u == "ISNULL") { sb.Append("ifnull "); continue; }
                    // SQL Server's LEN does not count trailing blanks. SQLite's length counts
                    // them, so 'ab  ' gives 4 here, not 2.
                    if (u == "LEN") { sb.Append("length "); continue; }
                    if (u == "CLUSTERED" || u == "NONCLUSTERED") continue;
                }
                if (k.Kind == K.SysVar)
                {
                    string u = k.Text.ToUpperInvariant();
                    if (u == "@@TRANCOUNT") sb.Append(tx != null ? "1 " : "0 ");
                    else if (u == "@@IDENTITY") sb.Append("last_insert_rowid() ");
                    else if (u == "@@ROWCOUNT") sb.Append("changes() ");
                    else if (u == "@@VERSION") sb.Append("'Microsoft SQL Server stand-in on SQLite' ");
                    else throw new SqlError(137, "Must declare the scalar variable \"" + k.Text + "\".", 15);
                    continue;
                }
                if (k.Kind == K.Var)
                {
                    if (!vars.ContainsKey(k.Text))
                        throw new SqlError(137, "Must declare the scalar variable \"" + k.Text + "\".", 15);
                    if (!used.Contains(k.Text)) used.Add(k.Text);
                    sb.Append(k.Text).Append(' ');
                    continue;
                }
                if (k.Kind == K.Str && !k.Text.StartsWith("'"))
                {
                    sb.Append(k.Text.Substring(1)).Append(' ');
                    continue;
                }
                sb.Append(k.Text).Append(' ');
            }
            if (limit != null)
                sb.Append("LIMIT ").Append(limit);
            return sb.ToString();
        }

        string CatalogView(string q)
        {
            string dbq = "'" + database.Replace("'", "''") + "'";
            switch (q)
            {
                case "sys.objects":
                case "sys.sysobjects":
                case "sys.tables":
                    return "(SELECT lower(name) AS object_id, lower(name) AS id, name, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS xtype " +
                        "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name <> '__routines' " +
                        "UNION ALL SELECT lower(name), lower(name), name, CASE type WHEN 'FUNCTION' THEN 'FN' ELSE 'P' END, CASE type WHEN 'FUNCTION' THEN 'FN' ELSE 'P' END FROM __routines)";
                case "information_schema.tables":
                    return "(SELECT " + dbq + " AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE " +
                        "FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name <> '__routines')";
                case "information_schema.routines":
                    return "(SELECT " + dbq + " AS SPECIFIC_CATALOG, 'dbo' AS SPECIFIC_SCHEMA, name AS SPECIFIC_NAME, " + dbq + " AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, type AS ROUTINE_TYPE FROM __routines)";
                case "sys.databases":
                case "sys.sysdatabases":
                    {
                        // Only master is listed among the system databases, with id 1. SQL Server
                        // also has tempdb, model and msdb, numbered 2 to 4. Every other .db file
                        // in the data folder becomes a database here, numbered from 5 in name
                        // order, and master.db is skipped.
                        List<string> parts = new List<string> { "SELECT 'master' AS name, 1 AS dbid, '2000-01-01 00:00:00' AS crdate, '2000-01-01 00:00:00' AS create_date, 1 AS database_id" };
                        int id = 5;
                        foreach (string f in Directory.GetFiles(dataDir, "*.db").OrderBy(x => x))
                        {
                            string n = Path.GetFileNameWithoutExtension(f);
                            if (n.Equals("master", StringComparison.OrdinalIgnoreCase)) continue;
                            string created = "'" + File.GetCreationTime(f).ToString("yyyy-MM-dd HH:mm:ss") + "'";
                            parts.Add("SELECT '" + n.Replace("'", "''") + "', " + id + ", " + created + ", " + created + ", " + id);
                            id++;
                        }
                        return "(" + string.Join(" UNION ALL ", parts) + ")";
                    }
            }
            return null;
        }

        bool ObjectExists(string name)
        {
            using (SQLiteCommand c = new SQLiteCommand("SELECT (SELECT count(*) FROM sqlite_master WHERE name = @n COLLATE NOCASE) + (SELECT count(*) FROM __routines WHERE name = @n)", db, tx))
            {
                c.Parameters.AddWithValue("@n", name);
                return Convert.ToInt64(c.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// CREATE TABLE: a "col type IDENTITY(s,i) ..." column becomes SQLite's autoincrement key, a
        /// separate PRIMARY KEY on it is dropped, and text columns compare case-insensitively as
        /// under SQL Server's default collation.
        /// </summary>
        static List<Tok> RewriteCreateTable(List<Tok> t)
        {
            int open = t.FindIndex(x => x.Kind == K.LParen);
            if (open < 0) return t;
            List<Tok> head = t.GetRange(0, open + 1);
            List<List<Tok>> defs = new List<List<Tok>>();
            List<Tok> cur = new List<Tok>();
            int depth = 0, end = t.Count - 1;
            for (int i = open + 1; i < t.Count; i++)
            {
                if (t[i].Kind == K.LParen) depth++;
                if (t[i].Kind == K.RParen) { if (depth == 0) { end = i; break; } depth--; }
                if (t[i].Kind == K.Comma && depth == 0) { defs.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[i]);
            }
            defs.Add(cur);
            string identity = null;
            foreach (List<Tok> d in defs)
            {
                int id = d.FindIndex(x => x.Is("IDENTITY"));
                if (id >= 0)
                {
                    identity = d[0].Name;
                    d.RemoveRange(1, d.Count - 1);
                    // The seed and increment in IDENTITY(s,i) are dropped. SQLite AUTOINCREMENT
                    // always starts at 1 and steps by 1, so IDENTITY(100,10) still gives 1, 2, 3.
                    d.AddRange(Tokenize("INTEGER PRIMARY KEY AUTOINCREMENT"));
                }
            }
            List<Tok> res = new List<Tok>(head);
            bool firstDef = true;
            foreach (List<Tok> d in defs)
            {
                if (d.Count == 0) continue;
                bool isConstraint = d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY");
                if (isConstraint && identity != null && d.Any(x => x.Is("PRIMARY")) && d.Any(x => x.Name.Equals(identity, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (!isConstraint && d.Count > 1 && !d[1].Is("INTEGER"))
                {
                    string type = d[1].Name.ToLowerInvariant();
                    if (type.Contains("char") || type.Contains("text"))
                    {
                        // after the type and its (n)
                        int j = 2;
                        if (j < d.Count && d[j].Kind == K.LParen) { while (d[j].Kind != K.RParen) j++; j++; }
                        // SQLite's NOCASE folds only ASCII letters. A case-insensitive SQL Server
                        // collation also treats accented and other non-ASCII letters alike, so 'É'
                        // = 'é' is false here.
                        d.InsertRange(j, Tokenize("COLLATE NOCASE"));
                    }
                }
                if (!firstDef) res.Add(new Tok { Kind = K.Comma, Text = "," });
                res.AddRange(d);
                firstDef = false;
            }
            res.AddRange(t.GetRange(end, t.Count - end));
            return res;
        }
        #endregion

        #region results
        ResultSet Read(SQLiteCommand cmd)
        {
            ResultSet rs = new ResultSet();
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                int n = r.FieldCount;
                string[] decl = new string[n];
                for (int i = 0; i < n; i++)
                {
                    decl[i] = (r.GetDataTypeName(i) ?? "").ToLowerInvariant();
                    rs.Columns.Add(new Column { Name = r.GetName(i) });
                }
                while (r.Read())
                {
                    object[] row = new object[n];
                    for (int i = 0; i < n; i++)
                    {
                        object v = r.GetValue(i);
                        row[i] = v is DBNull ? null : v;
                    }
                    rs.Rows.Add(row);
                }
                for (int i = 0; i < n; i++)
                    TypeColumn(rs, i, decl[i]);
            }
            return rs;
        }

        /// <summary>The SQL Server type of a column: from its declared type, else from its values.</summary>
        static void TypeColumn(ResultSet rs, int i, string decl)
        {
            Column c = rs.Columns[i];
            string baseType = decl.Split('(')[0].Trim();
            int size = 0;
            if (decl.Contains("("))
                int.TryParse(decl.Split('(')[1].TrimEnd(')').Split(',')[0], out size);
            switch (baseType)
            {
                case "integer": c.Type = TdsType.Int(8); c.Identity = true; return;
                case "bigint": c.Type = TdsType.Int(8); return;
                case "int": c.Type = TdsType.Int(4); return;
                case "smallint": c.Type = TdsType.Int(2); return;
                case "tinyint": c.Type = TdsType.Int(1); return;
                case "bit": c.Type = new TdsType { Type = TdsType.BITN, MaxLen = 1 }; return;
                case "real": c.Type = TdsType.Float(4); return;
                // decimal, numeric and money columns are reported as 8-byte float. SQL Server
                // returns them as exact types, so large or very precise values may come back
                // rounded.
                case "float": case "double": case "decimal": case "numeric": case "money": c.Type = TdsType.Float(8); return;
                case "datetime": case "smalldatetime": case "date": c.Type = new TdsType { Type = TdsType.DATETIMN, MaxLen = 8 }; return;
                case "varbinary": case "binary": case "image": case "blob": c.Type = new TdsType { Type = TdsType.VARBINARY, MaxLen = 8000 }; return;
                case "nvarchar": case "varchar": case "nchar": case "char": case "text": case "ntext":
                    c.Type = TdsType.NVarChar(size > 0 && size <= 4000 ? size : 4000); return;
            }
            // An expression: typed by its values (count(*) gives int, as in SQL Server).
            bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, big = false;
            foreach (object[] row in rs.Rows)
            {
                object v = row[i];
                if (v == null) continue;
                if (v is long || v is int) { anyInt = true; long l = Convert.ToInt64(v); if (l > int.MaxValue || l < int.MinValue) big = true; }
                else if (v is double || v is float || v is decimal) anyReal = true;
                else if (v is byte[]) anyBlob = true;
                else anyText = true;
            }
            if (anyText) c.Type = TdsType.NVarChar(4000);
            else if (anyBlob) c.Type = new TdsType { Type = TdsType.VARBINARY, MaxLen = 8000 };
            else if (anyReal) c.Type = TdsType.Float(8);
            else c.Type = TdsType.Int(big ? 8 : 4);
            if (anyText)
                for (int k = 0; k < rs.Rows.Count; k++)
                    if (rs.Rows[k][i] != null) rs.Rows[k][i] = Convert.ToString(rs.Rows[k][i], CultureInfo.InvariantCulture);
        }

        static object ToSqlite(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (v is bool) return (bool)v ? 1L : 0L;
            // A decimal parameter is stored as a double, so digits beyond double precision are
            // lost. SQL Server keeps the exact value.
            if (v is decimal) return (double)(decimal)v;
            if (v is byte || v is short || v is int) return Convert.ToInt64(v);
            if (v is float) return (double)(float)v;
            return v;
        }

        /// <summary>Runs a SQLite call and reports its errors as SQL Server errors.</summary>
        static T Exec<T>(Func<T> f)
        {
            try { return f(); }
            catch (SQLiteException e)
            {
                string m = e.Message;
                if (m.Contains("no such table"))
                    throw new SqlError(208, "Invalid object name '" + m.Substring(m.IndexOf("no such table") + 15).Trim() + "'.");
                if (m.Contains("no such column"))
                    throw new SqlError(207, "Invalid column name '" + m.Substring(m.IndexOf("no such column") + 16).Trim() + "'.");
                if (m.Contains("already exists"))
                    throw new SqlError(2714, "There is already an object named " + m + " in the database.");
                // Every SQLite constraint failure becomes error 2627. SQL Server uses 2627 only
                // for PRIMARY KEY and UNIQUE violations, and reports NOT NULL, foreign key and
                // CHECK failures with other numbers (515 and 547).
                if (m.Contains("constraint"))
                    throw new SqlError(2627, "Violation of constraint: " + m, 14);
                // Any other SQLite error is reported as error 102, a syntax error, even when the
                // cause is not syntax.
                throw new SqlError(102, m, 15);
            }
        }
        #endregion
    }
}
