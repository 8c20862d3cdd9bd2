// Stand-in for Microsoft SQL Server: T-SQL tokens and their translation to SQLite SQL (only the forms this project sends).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Word, Ident, Str, Num, Param, Op, Raw }

    class Tok
    {
        public TK K;
        public string T;        // word / identifier (unquoted) / string value / number / operator / raw SQLite text
        public Tok(TK k, string t) { K = k; T = t; }
        public bool Is(string w) { return (K == TK.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase)) || (K == TK.Op && T == w); }
        public bool IsName { get { return K == TK.Word || K == TK.Ident; } }
        public string U { get { return T.ToUpperInvariant(); } }
        public override string ToString() { return T; }
        public static Tok Raw(string s) { return new Tok(TK.Raw, s); }
    }

    static class TSql
    {
        // ------------------------------------------------------------ lexer
        static bool WordStart(char c) { return char.IsLetter(c) || c == '_' || c == '#' || (c > 0x7f && !char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !char.IsSymbol(c)) || c == '＃'; }
        static bool WordPart(char c) { return WordStart(c) || char.IsDigit(c) || c == '$' || c == '@' || (c > 0x7f && !char.IsWhiteSpace(c) && "（）［］，．＝＜＞＋－＊／、。".IndexOf(c) < 0); }

        public static List<Tok> Lex(string s)
        {
            List<Tok> r = new List<Tok>();
            int i = 0, n = s.Length;
            while(i < n)
            {
                char c = s[i];
                if(char.IsWhiteSpace(c)) { i++; continue; }
                if(c == '-' && i + 1 < n && s[i + 1] == '-') { while(i < n && s[i] != '\n') i++; continue; }
                if(c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int depth = 0;
                    while(i < n)
                    {
                        if(s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if(s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if(depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                if((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
                // Double-quoted text always lexes as an identifier, as in SQL Server with
                // QUOTED_IDENTIFIER ON. With that option OFF, SQL Server reads it as a string
                // literal instead.
                if(c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    StringBuilder b = new StringBuilder();
                    i++;
                    while(true)
                    {
                        if(i >= n) throw new TSqlError(105, "Unclosed quotation mark after the character string '" + b + "'.");
                        if(s[i] == close)
                        {
                            if(i + 1 < n && s[i + 1] == close) { b.Append(close); i += 2; continue; }
                            i++; break;
                        }
                        b.Append(s[i++]);
                    }
                    r.Add(new Tok(c == '\'' ? TK.Str : TK.Ident, b.ToString()));
                    continue;
                }
                if(char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int st = i;
                    if(c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                    {
                        i += 2;
                        while(i < n && Uri.IsHexDigit(s[i])) i++;
                        string hex = s.Substring(st + 2, i - st - 2);
                        r.Add(Tok.Raw("X'" + (hex.Length % 2 == 1 ? "0" : "") + hex + "'"));
                        continue;
                    }
                    while(i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if(i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while(i < n && char.IsDigit(s[i])) i++;
                    }
                    r.Add(new Tok(TK.Num, s.Substring(st, i - st)));
                    continue;
                }
                if(c == '@')
                {
                    int st = i++;
                    while(i < n && (WordPart(s[i]) || s[i] == '@')) i++;
                    r.Add(new Tok(TK.Param, s.Substring(st, i - st)));
                    continue;
                }
                if(WordStart(c))
                {
                    int st = i++;
                    while(i < n && WordPart(s[i])) i++;
                    r.Add(new Tok(TK.Word, s.Substring(st, i - st)));
                    continue;
                }
                if(i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if(two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "||")
                    {
                        r.Add(new Tok(TK.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                        i += 2;
                        continue;
                    }
                }
                r.Add(new Tok(TK.Op, c.ToString()));
                i++;
            }
            return r;
        }

        // ------------------------------------------------------------ render
        static readonly HashSet<string> keywords = new HashSet<string>(@"
SELECT FROM WHERE AND OR NOT NULL IS IN ON JOIN LEFT RIGHT INNER OUTER CROSS FULL AS ORDER BY GROUP HAVING UNION ALL DISTINCT
CASE WHEN THEN ELSE END LIKE ESCAPE BETWEEN EXISTS INSERT INTO VALUES UPDATE SET DELETE WITH OVER PARTITION ASC DESC CREATE DROP
TABLE VIEW INDEX UNIQUE PRIMARY KEY CONSTRAINT DEFAULT CHECK COLLATE EXCEPT INTERSECT CAST IF BEGIN COMMIT ROLLBACK TRANSACTION
ROWS RANGE UNBOUNDED PRECEDING FOLLOWING CURRENT ROW ADD COLUMN ALTER
".Split((char[])null, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> functions = new HashSet<string>(@"
count sum min max avg total abs round upper lower ltrim rtrim trim replace substr length ifnull coalesce nullif iif strftime date time
datetime julianday printf instr hex quote random typeof cast row_number rank dense_rank ntile lag lead first_value last_value
group_concat char unicode exists sign
".Split((char[])null, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

        public static string Quote(string ident) { return "\"" + Values.Ident(ident).Replace("\"", "\"\"") + "\""; }
        public static string Lit(string s) { return "'" + s.Replace("'", "''") + "'"; }

        public static string Render(List<Tok> t, int from = 0, int to = -1)
        {
            if(to < 0) to = t.Count;
            StringBuilder b = new StringBuilder();
            for(int i = from; i < to; i++)
            {
                Tok k = t[i];
                string s;
                switch(k.K)
                {
                    case TK.Word:
                        if(keywords.Contains(k.T) || k.T.StartsWith("tsql_", StringComparison.Ordinal)) s = k.T;
                        else if(i + 1 < to && t[i + 1].Is("(") && functions.Contains(k.T)) s = k.T;
                        else s = Quote(k.T);
                        break;
                    case TK.Ident: s = Quote(k.T); break;
                    case TK.Str: s = Lit(k.T); break;
                    default: s = k.T; break;
                }
                if(b.Length > 0 && !(k.Is(".") || (i > from && t[i - 1].Is(".")))) b.Append(' ');
                b.Append(s);
            }
            return b.ToString();
        }

        // ------------------------------------------------------------ helpers
        /// <summary>Index of the parenthesis closing the one at i.</summary>
        public static int Close(List<Tok> t, int i)
        {
            int d = 0;
            for(int j = i; j < t.Count; j++)
            {
                if(t[j].Is("(")) d++;
                else if(t[j].Is(")")) { d--; if(d == 0) return j; }
            }
            throw new TSqlError(102, "Incorrect syntax near '" + t[t.Count - 1] + "'.");
        }

        /// <summary>Index of the first top-level (depth 0 from start) token matching one of the words, or -1.</summary>
        public static int Find(List<Tok> t, int start, params string[] words)
        {
            int d = 0;
            for(int j = start; j < t.Count; j++)
            {
                if(t[j].Is("(")) d++;
                else if(t[j].Is(")")) { d--; if(d < 0) return -1; }
                else if(d == 0) foreach(string w in words) if(t[j].Is(w)) return j;
            }
            return -1;
        }

        public static List<List<Tok>> SplitTop(List<Tok> t, int from, int to, string sep = ",")
        {
            List<List<Tok>> r = new List<List<Tok>>();
            List<Tok> cur = new List<Tok>();
            int d = 0;
            for(int j = from; j < to; j++)
            {
                if(t[j].Is("(")) d++;
                else if(t[j].Is(")")) d--;
                if(d == 0 && t[j].Is(sep)) { r.Add(cur); cur = new List<Tok>(); continue; }
                cur.Add(t[j]);
            }
            if(cur.Count > 0) r.Add(cur);
            return r;
        }

        /// <summary>Reads a possibly qualified object name at i ([db].[dbo].[x], dbo.x, x): returns the last part.</summary>
        public static string ObjectName(List<Tok> t, ref int i)
        {
            string name = t[i].T;
            i++;
            while(i + 1 < t.Count && t[i].Is(".") && (t[i + 1].IsName || t[i + 1].Is(".")))
            {
                i++;
                if(t[i].Is(".")) continue;
                name = t[i].T;
                i++;
            }
            return name;
        }

        /// <summary>Strips [brackets] and schema prefixes from a name given as text (object_id('[dbo].[x]')).</summary>
        public static string PlainName(string s)
        {
            List<Tok> t = Lex(s);
            if(t.Count == 0) return s;
            int i = 0;
            return ObjectName(t, ref i);
        }

        // ------------------------------------------------------------ statements
        static readonly HashSet<string> setOptions = new HashSet<string>(@"
FMTONLY NO_BROWSETABLE IDENTITY_INSERT NOCOUNT ANSI_NULLS ANSI_PADDING ANSI_WARNINGS QUOTED_IDENTIFIER ARITHABORT
CONCAT_NULL_YIELDS_NULL NUMERIC_ROUNDABORT XACT_ABORT TEXTSIZE LOCK_TIMEOUT DATEFORMAT LANGUAGE TRANSACTION IMPLICIT_TRANSACTIONS
ANSI_NULL_DFLT_ON ANSI_NULL_DFLT_OFF CURSOR_CLOSE_ON_COMMIT DEADLOCK_PRIORITY STATISTICS SHOWPLAN_ALL SHOWPLAN_TEXT SHOWPLAN_XML
ROWCOUNT DATEFIRST ANSI_DEFAULTS NOEXEC PARSEONLY FORCEPLAN CONTEXT_INFO
".Split((char[])null, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> starters = new HashSet<string>(@"
CREATE DROP ALTER TRUNCATE USE EXEC EXECUTE BACKUP RESTORE DBCC DECLARE PRINT BEGIN COMMIT ROLLBACK IF
".Split((char[])null, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);

        /// <summary>Splits a batch into statements: at ';' and where a new statement evidently starts (T-SQL needs no ';').</summary>
        public static List<List<Tok>> Statements(List<Tok> t)
        {
            List<List<Tok>> r = new List<List<Tok>>();
            List<Tok> cur = new List<Tok>();
            int d = 0;
            Action flush = () => { if(cur.Count > 0) r.Add(cur); cur = new List<Tok>(); };
            for(int j = 0; j < t.Count; j++)
            {
                Tok k = t[j];
                if(k.Is("(")) d++;
                else if(k.Is(")")) d--;
                if(d == 0)
                {
                    if(k.Is(";")) { flush(); continue; }
                    if(cur.Count > 0 && !IfHeaderOpen(cur) && StartsHere(cur, t, j)) flush();
                }
                cur.Add(k);
            }
            flush();
            return r;
        }

        // does token j begin a new statement after the tokens in cur?
        static bool StartsHere(List<Tok> cur, List<Tok> t, int j)
        {
            Tok k = t[j], prev = cur[cur.Count - 1];
            if(cur[0].Is("SET") && cur.Count >= 2 && setOptions.Contains(cur[1].T))
            {
                if(prev.Is("ON") || prev.Is("OFF")) return true;
                if(cur[1].Is("TRANSACTION")) return prev.Is("UNCOMMITTED") || prev.Is("COMMITTED") || prev.Is("SNAPSHOT") || prev.Is("SERIALIZABLE") || (prev.Is("READ") && cur[cur.Count - 2].Is("REPEATABLE"));
                if(!cur[1].Is("IDENTITY_INSERT") && cur.Count >= 3 && !prev.Is(",") && !k.Is(",")) return true;
                return false;
            }
            if(k.Is("SET")) return j + 1 < t.Count && setOptions.Contains(t[j + 1].T) && !cur[0].Is("ALTER") && !cur[0].Is("UPDATE");
            if(k.K != TK.Word || !starters.Contains(k.T) || prev.Is("WITH")) return false;
            if(k.Is("BEGIN")) return j + 1 < t.Count && (t[j + 1].Is("TRAN") || t[j + 1].Is("TRANSACTION"));
            if(k.Is("IF")) return !prev.Is("ELSE") && !prev.Is("TABLE") && !prev.Is("VIEW") && !prev.Is("INDEX") && !prev.Is("PROCEDURE");
            if(cur[0].Is("ALTER") && (k.Is("DROP") || k.Is("ALTER"))) return false;
            return true;
        }

        // "IF [NOT] EXISTS (...)" or "IF cond IS [NOT] NULL" not yet followed by its statement
        static bool IfHeaderOpen(List<Tok> cur)
        {
            if(!cur[0].Is("IF")) return false;
            int i = 1;
            if(i < cur.Count && cur[i].Is("NOT")) i++;
            if(i < cur.Count && cur[i].Is("EXISTS"))
            {
                if(i + 1 >= cur.Count) return true;
                int c;
                try { c = Close(cur, i + 1); } catch(TSqlError) { return true; }
                return c == cur.Count - 1;
            }
            return !cur[cur.Count - 1].Is("NULL") || CondEnd(cur) < 0;
        }

        /// <summary>For "IF ... IS [NOT] NULL stmt": index after NULL.</summary>
        public static int CondEnd(List<Tok> t)
        {
            for(int j = 1; j + 1 < t.Count; j++)
                if(t[j].Is("IS") && (t[j + 1].Is("NULL") || (t[j + 1].Is("NOT") && j + 2 < t.Count && t[j + 2].Is("NULL"))))
                    return t[j + 1].Is("NULL") ? j + 2 : j + 3;
            return -1;
        }

        // ------------------------------------------------------------ expression translation
        public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        public const string UtcNow = "strftime('%Y-%m-%d %H:%M:%f','now')";

        static readonly Dictionary<string, string> rename = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"isnull","ifnull"}, {"substring","substr"}, {"len","tsql_len"}, {"datalength","tsql_datalength"}, {"charindex","tsql_charindex"},
            {"left","tsql_left"}, {"right","tsql_right"}, {"newid","tsql_newid"}, {"year","tsql_year"}, {"month","tsql_month"}, {"day","tsql_day"},
            {"object_id","tsql_object_id"}, {"object_name","tsql_object_name"}, {"db_name","tsql_db_name"}, {"isnumeric","tsql_isnumeric"},
            {"space","tsql_space"}, {"replicate","tsql_replicate"}, {"count_big","count"}, {"scope_identity","last_insert_rowid"},
            {"str","tsql_str"}, {"user_name","tsql_user_name"}, {"suser_sname","tsql_user_name"}, {"host_name","tsql_host_name"},
        };

        static readonly Dictionary<string, string> globals = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"@@SPID", "tsql_spid()"}, {"@@ROWCOUNT", "changes()"}, {"@@IDENTITY", "last_insert_rowid()"}, {"@@VERSION", "tsql_version()"},
            {"@@SERVERNAME", "tsql_servername()"}, {"@@TRANCOUNT", "tsql_trancount()"}, {"@@ERROR", "0"},
        };

        static readonly HashSet<string> hints = new HashSet<string>("NOLOCK READUNCOMMITTED ROWLOCK UPDLOCK HOLDLOCK TABLOCK TABLOCKX PAGLOCK READPAST XLOCK NOWAIT SERIALIZABLE READCOMMITTED REPEATABLEREAD INDEX".Split(' '), StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> catalogs = new HashSet<string>(
            "sys_objects sys_tables sys_views sys_columns sys_types sys_indexes sys_index_columns sys_key_constraints sys_schemas sys_extended_properties sys_triggers sys_sql_modules sys_procedures sys_all_objects sys_all_columns sys_databases sysobjects syscolumns systypes sysindexes sysdatabases information_schema_tables information_schema_columns information_schema_views information_schema_table_constraints information_schema_key_column_usage sys_dm_exec_requests sys_dm_exec_sql_text".Split(' '),
            StringComparer.OrdinalIgnoreCase);

        /// <summary>Translates a T-SQL expression / query token list in place; adds the catalog views it reads to "needs".</summary>
        public static List<Tok> Translate(List<Tok> src, HashSet<string> needs, Func<string, bool> isTextColumn)
        {
            List<Tok> t = new List<Tok>();
            // pass 1: names, hints, N'' and functions
            for(int i = 0; i < src.Count; i++)
            {
                Tok k = src[i];
                if(k.IsName && i + 2 < src.Count && src[i + 1].Is(".") && (src[i + 2].IsName || src[i + 2].Is(".") || src[i + 2].Is("*")))
                {
                    // db.dbo.x / dbo.x / sys.x / INFORMATION_SCHEMA.X
                    string a = k.T.ToLowerInvariant();
                    if(a == "sys" || a == "information_schema")
                    {
                        string cat = a + "_" + src[i + 2].T.ToLowerInvariant();
                        needs.Add(cat);
                        t.Add(new Tok(TK.Ident, cat));
                        i += 2;
                        continue;
                    }
                    if(a == "dbo") { i++; continue; }
                    if(src[i + 2].Is(".") || (i + 4 < src.Count && src[i + 2].IsName && src[i + 3].Is(".") && src[i + 4].IsName && !src[i + 4].Is("*")))
                    {
                        // database qualifier: db..x or db.schema.x
                        if(src[i + 2].Is(".")) { i += 2; continue; }
                        i += 3;
                        continue;
                    }
                }
                if(k.IsName && catalogs.Contains(k.T)) needs.Add(k.T.ToLowerInvariant());
                if(k.K == TK.Param && k.T.StartsWith("@@"))
                {
                    string g;
                    if(!globals.TryGetValue(k.T, out g)) throw new TSqlError(137, "Must declare the scalar variable \"" + k.T + "\".", 2, 15);
                    t.Add(Tok.Raw(g));
                    continue;
                }
                if((k.Is("CROSS") || k.Is("OUTER")) && i + 1 < src.Count && src[i + 1].Is("APPLY"))
                {
                    // CROSS/OUTER APPLY sys.dm_exec_sql_text(handle) alias: a join on the handle
                    int f = i + 2;
                    string fn = TSql.ObjectName(src, ref f).ToLowerInvariant();
                    // SQL Server accepts CROSS and OUTER APPLY with any table-valued function or
                    // derived table. Here every other form is refused with error 50000.
                    if(fn != "dm_exec_sql_text" || !src[f].Is("(")) throw new TSqlError(50000, "APPLY is supported by the SQL Server stand-in only with sys.dm_exec_sql_text.");
                    int c = Close(src, f);
                    int al = c + 1;
                    if(al < src.Count && src[al].Is("AS")) al++;
                    string alias = src[al].T;
                    needs.Add("sys_dm_exec_sql_text");
                    t.Add(Tok.Raw(k.Is("CROSS") ? "JOIN" : "LEFT JOIN"));
                    t.Add(new Tok(TK.Ident, "sys_dm_exec_sql_text"));
                    t.Add(new Tok(TK.Ident, alias));
                    t.Add(new Tok(TK.Word, "ON"));
                    t.Add(new Tok(TK.Ident, alias)); t.Add(new Tok(TK.Op, ".")); t.Add(new Tok(TK.Ident, "sql_handle")); t.Add(new Tok(TK.Op, "="));
                    t.Add(new Tok(TK.Op, "("));
                    t.AddRange(Translate(src.GetRange(f + 1, c - f - 1), needs, isTextColumn));
                    t.Add(new Tok(TK.Op, ")"));
                    i = al;
                    continue;
                }
                // A WITH (hint) clause after a table is removed. NOLOCK, UPDLOCK, HOLDLOCK and the
                // others therefore change no locking or isolation, unlike in SQL Server.
                if(k.Is("WITH") && i + 2 < src.Count && src[i + 1].Is("(") && hints.Contains(src[i + 2].T))
                {
                    i = Close(src, i + 1);
                    continue;
                }
                if(k.Is("(") && i + 1 < src.Count && hints.Contains(src[i + 1].T) && src[i + 1].K == TK.Word && i > 0 && src[i - 1].IsName && !functions.Contains(src[i - 1].T) && !rename.ContainsKey(src[i - 1].T))
                {
                    i = Close(src, i);
                    continue;
                }
                if(k.K == TK.Word)
                {
                    string u = k.U;
                    bool call = i + 1 < src.Count && src[i + 1].Is("(");
                    // GETDATE, SYSDATETIME and CURRENT_TIMESTAMP all give the same local time
                    // text, to the millisecond. SQL Server rounds GETDATE to its datetime
                    // precision and gives SYSDATETIME as a datetime2 with 100-nanosecond
                    // precision.
                    if(u == "CURRENT_TIMESTAMP" || (call && (u == "GETDATE" || u == "SYSDATETIME")))
                    {
                        t.Add(Tok.Raw(Now));
                        if(call) i = Close(src, i + 1);
                        continue;
                    }
                    if(call && (u == "GETUTCDATE" || u == "SYSUTCDATETIME")) { t.Add(Tok.Raw(UtcNow)); i = Close(src, i + 1); continue; }
                    if(call && (u == "OBJECT_ID" || u == "OBJECT_NAME")) needs.Add("sys_objects");
                    if(call && (u == "DATEADD" || u == "DATEDIFF" || u == "DATEPART" || u == "DATENAME"))
                    {
                        t.Add(Tok.Raw("tsql_" + u.ToLowerInvariant()));
                        t.Add(src[i + 1]);
                        t.Add(new Tok(TK.Str, src[i + 2].T));
                        i += 2;
                        continue;
                    }
                    if(call && (u == "CONVERT" || u == "CAST" || u == "TRY_CONVERT" || u == "TRY_CAST"))
                    {
                        int c = Close(src, i + 1);
                        List<Tok> type, expr, style = null;
                        if(u.EndsWith("CONVERT"))
                        {
                            List<List<Tok>> args = SplitTop(src, i + 2, c);
                            type = args[0]; expr = args.Count > 1 ? args[1] : new List<Tok>(); style = args.Count > 2 ? args[2] : null;
                        }
                        else
                        {
                            int a = Find(src, i + 2, "AS");
                            expr = src.GetRange(i + 2, a - i - 2); type = src.GetRange(a + 1, c - a - 1);
                        }
                        string typeText = string.Join("", type.Select(x => x.T)).ToLowerInvariant();
                        t.Add(Tok.Raw("tsql_convert"));
                        t.Add(new Tok(TK.Op, "("));
                        t.Add(new Tok(TK.Str, typeText));
                        t.Add(new Tok(TK.Op, ","));
                        t.AddRange(Translate(expr, needs, isTextColumn));
                        t.Add(new Tok(TK.Op, ","));
                        if(style != null) t.AddRange(Translate(style, needs, isTextColumn)); else t.Add(Tok.Raw("NULL"));
                        t.Add(new Tok(TK.Op, ")"));
                        i = c;
                        continue;
                    }
                    string to;
                    if(call && rename.TryGetValue(k.T, out to)) { t.Add(Tok.Raw(to)); continue; }
                }
                t.Add(k);
            }

            // pass 2: TOP n -> LIMIT n, "alias = expr" in select lists
            for(int i = 0; i < t.Count; i++)
            {
                if(!t[i].Is("SELECT")) continue;
                int j = i + 1;
                if(j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
                string limit = null;
                if(j < t.Count && t[j].Is("TOP"))
                {
                    int e;
                    if(t[j + 1].Is("(")) { e = Close(t, j + 1); limit = Render(t, j + 2, e); }
                    else { e = j + 1; limit = t[e].T; }
                    e++;
                    // For any n, not only 100, the limit is dropped, so every row comes back. SQL
                    // Server instead returns that share of the rows.
                    if(e < t.Count && t[e].Is("PERCENT")) { limit = null; e++; }  // TOP n PERCENT: views' "TOP 100 PERCENT"
                    // WITH TIES is skipped, so only n rows are kept. SQL Server also returns the
                    // further rows that tie with the last one in the ORDER BY.
                    if(e + 1 < t.Count && t[e].Is("WITH") && t[e + 1].Is("TIES")) e += 2;
                    t.RemoveRange(j, e - j);
                }
                // end of this select: the ')' closing an enclosing paren, or the end
                int end = t.Count, d = 0;
                for(int q = j; q < t.Count; q++)
                {
                    if(t[q].Is("(")) d++;
                    else if(t[q].Is(")")) { if(d == 0) { end = q; break; } d--; }
                    else if(d == 0 && (t[q].Is("UNION") || t[q].Is("EXCEPT") || t[q].Is("INTERSECT"))) { end = q; break; }
                }
                int listEnd = Find(t, j, "FROM", "WHERE", "INTO", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT");
                if(listEnd < 0 || listEnd > end) listEnd = end;
                // alias = expr
                int itemStart = j, dd = 0;
                for(int q = j; q <= listEnd; q++)
                {
                    if(q < listEnd && t[q].Is("(")) { dd++; continue; }
                    if(q < listEnd && t[q].Is(")")) { dd--; continue; }
                    if(q == listEnd || (dd == 0 && t[q].Is(",")))
                    {
                        if(q - itemStart >= 3 && (t[itemStart].IsName || t[itemStart].K == TK.Str) && t[itemStart + 1].Is("="))
                        {
                            Tok alias = t[itemStart];
                            t.RemoveRange(itemStart, 2);
                            q -= 2; listEnd -= 2; end -= 2;
                            t.Insert(q, new Tok(TK.Word, "AS")); t.Insert(q + 1, new Tok(TK.Ident, alias.T));
                            q += 2; listEnd += 2; end += 2;
                        }
                        itemStart = q + 1;
                    }
                }
                if(limit != null) t.Insert(end, Tok.Raw("LIMIT " + limit));
            }

            // pass 3: '+' between strings is concatenation
            for(int i = 1; i + 1 < t.Count; i++)
                if(t[i].Is("+") && (Texty(t, i - 1, false, isTextColumn) || Texty(t, i + 1, true, isTextColumn)))
                    t[i] = new Tok(TK.Op, "||");
            return t;
        }

        static readonly HashSet<string> textFunctions = new HashSet<string>("rtrim ltrim trim replace substr upper lower tsql_left tsql_right tsql_space tsql_replicate tsql_str tsql_newid tsql_db_name tsql_object_name tsql_user_name tsql_host_name tsql_datename tsql_servername tsql_version".Split(' '), StringComparer.OrdinalIgnoreCase);

        public static bool IsTextFunction(string f) { return textFunctions.Contains(f); }

        // is the operand at i (looking forward from a '+' or backward) a string?
        static bool Texty(List<Tok> t, int i, bool forward, Func<string, bool> isTextColumn)
        {
            // Only a few operands count as strings: literals, the listed text functions, CONVERT
            // or CAST to a text type, ISNULL whose first argument is text, and columns the
            // callback names. Parameters, variables and other expressions do not count. So '+'
            // between two string parameters stays numeric addition in SQLite, whereas SQL Server
            // decides between concatenation and addition from the operands' data types.
            Tok k = t[i];
            if(k.K == TK.Str) return true;
            if(k.Is("(") && forward) return Texty(t, i + 1, true, isTextColumn);
            if(forward && k.K == TK.Raw && i + 1 < t.Count && t[i + 1].Is("("))
                return textFunctions.Contains(k.T) || (k.T == "tsql_convert" && i + 2 < t.Count && t[i + 2].K == TK.Str && IsTextType(t[i + 2].T)) || (k.T == "ifnull" && Texty(t, i + 2, true, isTextColumn));
            if(forward && k.K == TK.Word && i + 1 < t.Count && t[i + 1].Is("(")) return textFunctions.Contains(k.T);
            if(!forward && k.Is(")"))
            {
                int d = 0, j = i;
                for(; j >= 0; j--)
                {
                    if(t[j].Is(")")) d++;
                    else if(t[j].Is("(")) { d--; if(d == 0) break; }
                }
                if(j > 0 && (t[j - 1].K == TK.Raw || t[j - 1].K == TK.Word) && !keywords.Contains(t[j - 1].T))
                    return Texty(t, j - 1, true, isTextColumn);
                return j >= 0 && j + 1 < i && Texty(t, j + 1, true, isTextColumn);
            }
            if(k.IsName && isTextColumn != null)
            {
                // a column name: look at the last part of a dotted name
                if(forward) { int j = i; while(j + 2 < t.Count && t[j + 1].Is(".") && t[j + 2].IsName) j += 2; k = t[j]; }
                return !keywords.Contains(k.T) && isTextColumn(k.T);
            }
            return false;
        }

        public static bool IsTextType(string type)
        {
            type = type.ToLowerInvariant();
            return type.StartsWith("nvarchar") || type.StartsWith("varchar") || type.StartsWith("nchar") || type.StartsWith("char") || type.StartsWith("ntext") || type.StartsWith("text") || type.StartsWith("sysname");
        }
    }

    /// <summary>A SQL Server error (number, state, class) as sent in an ERROR token.</summary>
    class TSqlError : Exception
    {
        public int Number, State = 1, Class = 16;
        public TSqlError(int number, string message, int state = 1, int cls = 16) : base(message) { Number = number; State = state; Class = cls; }
    }
}
