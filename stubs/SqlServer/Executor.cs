// Stand-in for Microsoft SQL Server: runs T-SQL statements of one connection on its current SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>Receives what the statements of a batch produce.</summary>
    interface ISink
    {
        void Result(List<ResultColumn> cols, List<object[]> rows, bool browse);
        void Done(int curCmd, long count);          // count < 0: no row count
        void Info(int number, string text);
        void EnvDatabase(string newDb, string oldDb);
        void EnvTran(int type);                     // 8 begin, 9 commit, 10 rollback
    }

    class NullSink : ISink
    {
        public void Result(List<ResultColumn> cols, List<object[]> rows, bool browse) { }
        public void Done(int curCmd, long count) { }
        public void Info(int number, string text) { }
        public void EnvDatabase(string newDb, string oldDb) { }
        public void EnvTran(int type) { }
    }

    class Executor : IDisposable
    {
        public const int CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdNone = 0;

        readonly Server server;
        public SqliteDb Db;
        public string Database;
        public bool FmtOnly, Browse;
        Catalog cat;

        public readonly int Spid;

        public Executor(Server s, string database) { server = s; Database = database; Spid = s.NextSpid(); }

        /// <summary>An executor on a database being created (its schema script runs through it).</summary>
        public Executor(Server s, string database, SqliteDb db) { server = s; Database = database; Db = db; Register(db); }

        // ------------------------------------------------------------ connection
        /// <summary>Opens the current database if it is not open.</summary>
        public void Open()
        {
            if(Db != null) return;
            Db = server.Open(Database);
            Register(Db);
        }

        /// <summary>Closes the database between batches unless a transaction holds it.</summary>
        public void Release()
        {
            if(Db != null && !Db.InTransaction) { server.Close(Database, Db); Db = null; }
        }

        public void Dispose()
        {
            if(Db != null)
            {
                if(Db.InTransaction) try { Db.Exec("ROLLBACK"); } catch(SqliteException) { }
                server.Close(Database, Db);
                Db = null;
            }
        }

        void Register(SqliteDb db)
        {
            db.Function("tsql_len", 1, a => a[0] == null ? null : (object)(long)Str(a[0]).TrimEnd(' ').Length);
            // Any value that is neither binary nor text counts as 8 bytes here. An int therefore
            // gives 8, where SQL Server's DATALENGTH gives 4.
            db.Function("tsql_datalength", 1, a => a[0] == null ? null : a[0] is byte[] ? (long)((byte[])a[0]).Length : a[0] is string ? (long)((string)a[0]).Length * 2 : (object)8L);
            db.Function("tsql_charindex", -1, a =>
            {
                if(a[0] == null || a[1] == null) return null;
                int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)Convert.ToInt64(a[2])) : 1;
                string s = Str(a[1]);
                if(start > s.Length) return 0L;
                return (long)(CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, Str(a[0]), start - 1, CompareOptions.IgnoreCase | CompareOptions.IgnoreWidth | CompareOptions.IgnoreKanaType) + 1);
            });
            // A negative length is clamped to 0 here, so LEFT (and RIGHT below) returns an empty
            // string. SQL Server raises an error for a negative length instead.
            db.Function("tsql_left", 2, a => a[0] == null || a[1] == null ? null : Str(a[0]).Substring(0, (int)Math.Min(Str(a[0]).Length, Math.Max(0, Convert.ToInt64(a[1])))));
            db.Function("tsql_right", 2, a =>
            {
                if(a[0] == null || a[1] == null) return null;
                string s = Str(a[0]); int n = (int)Math.Min(s.Length, Math.Max(0, Convert.ToInt64(a[1])));
                return s.Substring(s.Length - n);
            });
            db.Function("tsql_newid", 0, a => Guid.NewGuid().ToString().ToUpperInvariant());
            db.Function("tsql_year", 1, a => a[0] == null ? null : (object)(long)Date(a[0]).Year);
            db.Function("tsql_month", 1, a => a[0] == null ? null : (object)(long)Date(a[0]).Month);
            db.Function("tsql_day", 1, a => a[0] == null ? null : (object)(long)Date(a[0]).Day);
            db.Function("tsql_isnumeric", 1, a => { double d; return a[0] is long || a[0] is double || (a[0] is string && double.TryParse((string)a[0], NumberStyles.Any, CultureInfo.InvariantCulture, out d)) ? 1L : 0L; });
            // A negative count makes the string constructor throw ArgumentOutOfRangeException
            // here. SQL Server's SPACE returns NULL for a negative count.
            db.Function("tsql_space", 1, a => a[0] == null ? null : new string(' ', (int)Convert.ToInt64(a[0])));
            // A negative count makes Enumerable.Repeat throw ArgumentOutOfRangeException here. SQL
            // Server's REPLICATE returns NULL for a negative count.
            db.Function("tsql_replicate", 2, a => a[0] == null || a[1] == null ? null : string.Concat(Enumerable.Repeat(Str(a[0]), (int)Convert.ToInt64(a[1]))));
            // PadLeft never shortens its input, so a number wider than the length comes back
            // whole. SQL Server's STR fills the field with asterisks instead: STR(123456, 3) gives
            // '***' there and '123456' here.
            db.Function("tsql_str", -1, a => a[0] == null ? null : Convert.ToDouble(a[0] is string ? double.Parse((string)a[0], CultureInfo.InvariantCulture) : a[0]).ToString("F" + (a.Length > 2 ? Convert.ToInt64(a[2]) : 0), CultureInfo.InvariantCulture).PadLeft(a.Length > 1 ? (int)Convert.ToInt64(a[1]) : 10));
            db.Function("tsql_db_name", -1, a => a.Length == 0 || a[0] == null ? Database : server.Databases().FirstOrDefault(n => server.DatabaseId(n) == Convert.ToInt64(a[0])));
            db.Function("tsql_spid", 0, a => (long)Spid);
            db.Function("tsql_version", 0, a => "Microsoft SQL Server 2012 - 11.0.0.0 (stand-in over SQLite " + Db.Scalar("SELECT sqlite_version()") + ")");
            db.Function("tsql_servername", 0, a => server.Name);
            // This is never above 1 and ignores nesting. SQL Server's @@TRANCOUNT grows with each
            // nested BEGIN TRAN.
            db.Function("tsql_trancount", 0, a => Db != null && Db.InTransaction ? 1L : 0L);
            // This always returns dbo and ignores any user id argument, unlike SQL Server's
            // USER_NAME, which looks the id up.
            db.Function("tsql_user_name", -1, a => "dbo");
            db.Function("tsql_host_name", 0, a => Environment.MachineName);
            db.Function("tsql_object_id", -1, a =>
            {
                TableMeta t = a[0] == null || cat == null ? null : cat.Table(TSql.PlainName(Str(a[0])));
                if(t != null) return (long)t.Id;
                IndexMeta pk = a[0] == null || cat == null ? null : cat.Indexes.FirstOrDefault(x => x.Primary && Catalog.Key(x.Name) == Catalog.Key(TSql.PlainName(Str(a[0]))));
                return pk == null ? null : (object)(long)(cat.Table(pk.Table).Id + 1);
            });
            db.Function("tsql_object_name", -1, a =>
            {
                if(a[0] == null || cat == null) return null;
                long id = Convert.ToInt64(a[0]);
                TableMeta t = cat.Tables.Values.FirstOrDefault(x => x.Id == id);
                return t == null ? null : t.Orig;
            });
            db.Function("tsql_dateadd", 3, a =>
            {
                if(a[1] == null || a[2] == null) return null;
                DateTime d = Date(a[2]); long n = Convert.ToInt64(a[1]);
                // The dayofyear and weekday parts match no case, so the date comes back unchanged.
                // SQL Server's DATEADD adds days for dy and dw.
                switch(Part(a[0]))
                {
                    case "year": d = d.AddYears((int)n); break;
                    case "month": d = d.AddMonths((int)n); break;
                    case "day": d = d.AddDays(n); break;
                    case "hour": d = d.AddHours(n); break;
                    case "minute": d = d.AddMinutes(n); break;
                    case "second": d = d.AddSeconds(n); break;
                    case "millisecond": d = d.AddMilliseconds(n); break;
                    case "week": d = d.AddDays(7 * n); break;
                    case "quarter": d = d.AddMonths(3 * (int)n); break;
                }
                return Values.DateText(d);
            });
            db.Function("tsql_datediff", 3, a =>
            {
                if(a[1] == null || a[2] == null) return null;
                DateTime x = Date(a[1]), y = Date(a[2]);
                switch(Part(a[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                    case "month": return (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month);
                    case "week": return (long)Math.Floor(((y.Date - x.Date).TotalDays + (int)x.DayOfWeek - (int)y.DayOfWeek) / 7);
                    case "hour": return (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour));
                    case "minute": return (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute));
                    case "second": return (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond));
                    case "millisecond": return (long)(Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond));
                    default: return (long)(y.Date - x.Date).TotalDays;
                }
            });
            db.Function("tsql_datepart", 2, a =>
            {
                if(a[1] == null) return null;
                DateTime d = Date(a[1]);
                switch(Part(a[0]))
                {
                    case "year": return (long)d.Year;
                    case "quarter": return (long)((d.Month - 1) / 3 + 1);
                    case "month": return (long)d.Month;
                    case "dayofyear": return (long)d.DayOfYear;
                    // Sunday is always 1 here, because SET DATEFIRST is ignored by Set. SQL Server
                    // numbers weekdays from the DATEFIRST setting.
                    case "weekday": return (long)d.DayOfWeek + 1;
                    case "hour": return (long)d.Hour;
                    case "minute": return (long)d.Minute;
                    case "second": return (long)d.Second;
                    case "millisecond": return (long)d.Millisecond;
                    // The week part (and any other unlisted part) falls here and yields the day of
                    // the month. SQL Server's DATEPART returns the week of the year.
                    default: return (long)d.Day;
                }
            });
            // Only month and weekday give names here; any other part gives the day number.
            // DATENAME(year, ...) thus yields the day of the month, where SQL Server yields the
            // year.
            db.Function("tsql_datename", 2, a => a[1] == null ? null : Part(a[0]) == "month" ? Date(a[1]).ToString("MMMM", CultureInfo.InvariantCulture) : Part(a[0]) == "weekday" ? Date(a[1]).DayOfWeek.ToString() : Convert.ToString(Date(a[1]).Day));
            db.Function("tsql_convert", 3, a => ConvertTo((string)a[0], a[1], a[2]));
        }

        static double Trunc(DateTime d, long unit) { return Math.Floor((double)d.Ticks / unit); }

        static string Part(object p)
        {
            switch(Str(p).ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "w": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                // Any unrecognized datepart name becomes day here, so DATEPART(mcs, d) yields the
                // day of the month. SQL Server rejects an invalid datepart with an error.
                default: return "day";
            }
        }

        static string Str(object o) { return o is string ? (string)o : o is double ? ((double)o).ToString("R", CultureInfo.InvariantCulture) : o is byte[] ? Encoding.Unicode.GetString((byte[])o) : Convert.ToString(o, CultureInfo.InvariantCulture); }
        static DateTime Date(object o) { return (DateTime)Values.To(o, SqlType.Of(Kind.DateTime)); }

        /// <summary>CONVERT(type, value, style) / CAST(value AS type).</summary>
        static object ConvertTo(string type, object v, object style)
        {
            if(v == null) return null;
            SqlType t = SqlType.FromDecl(type) ?? SqlType.Of(Kind.NVarChar, 30);
            switch(t.Kind)
            {
                case Kind.NVarChar:
                case Kind.NChar:
                case Kind.NText:
                    {
                        string s;
                        if(v is string && Values.IsDateText((string)v) && style != null) s = DateStyle(Values.ParseDate((string)v), (int)Convert.ToInt64(style));
                        else s = Str(v);
                        int len = type.Contains("(") ? t.Size : 30;
                        if(len > 0 && s.Length > len) s = s.Substring(0, len);
                        return s;
                    }
                case Kind.DateTime:
                    {
                        DateTime d = Date(v);
                        if(type.StartsWith("date") && !type.StartsWith("datetime")) d = d.Date;
                        return Values.DateText(d);
                    }
                case Kind.Int: return (long)Values.To(v is string ? ((string)v).Trim() : v, t);
                case Kind.Bit: return (bool)Values.To(v, t) ? 1L : 0L;
                case Kind.Float: return Values.To(v, t);
                case Kind.Decimal:
                // Decimal and money results come back as a double, losing the exact value and
                // scale. SQL Server's CONVERT keeps them exact.
                case Kind.Money: return (double)(decimal)Values.To(v, t);
                default: return Values.To(v, t);
            }
        }

        static string DateStyle(DateTime d, int style)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            switch(style)
            {
                case 1: return d.ToString("MM/dd/yy", c); case 101: return d.ToString("MM/dd/yyyy", c);
                case 2: return d.ToString("yy.MM.dd", c); case 102: return d.ToString("yyyy.MM.dd", c);
                case 3: return d.ToString("dd/MM/yy", c); case 103: return d.ToString("dd/MM/yyyy", c);
                case 4: return d.ToString("dd.MM.yy", c); case 104: return d.ToString("dd.MM.yyyy", c);
                case 5: return d.ToString("dd-MM-yy", c); case 105: return d.ToString("dd-MM-yyyy", c);
                case 8: case 108: return d.ToString("HH:mm:ss", c);
                case 11: return d.ToString("yy/MM/dd", c); case 111: return d.ToString("yyyy/MM/dd", c);
                case 12: return d.ToString("yyMMdd", c); case 112: return d.ToString("yyyyMMdd", c);
                case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", c);
                case 21: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", c);
                case 23: return d.ToString("yyyy-MM-dd", c);
                case 126: case 127: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", c);
                // Every unlisted style, such as 6, 7 or 10, falls to this default format. SQL
                // Server formats or rejects those styles differently. Only day 1 gets the extra
                // space here, so day 5 gives "Jan 5" where SQL Server pads a one-digit day with a
                // space ("Jan  5").
                default: return d.ToString("MMM d yyyy h:mmtt", c).Replace(" 1 ", "  1 ");
            }
        }

        // ------------------------------------------------------------ batches
        /// <summary>Runs a batch; stops at the first error, which is thrown as TSqlError.</summary>
        public void Batch(string sql, IDictionary<string, object> prm, ISink sink)
        {
            List<List<Tok>> all = TSql.Statements(TSql.Lex(sql));
            server.Begin(Spid, Database, sql, all.Count > 0 ? all[0][0].U : "");
            try
            {
                foreach(List<Tok> st in all)
                {
                    try { Statement(st, prm, sink); }
                    catch(SqliteException e) { throw Map(e, st); }
                }
            }
            finally { server.End(Spid); }
        }

        void Statement(List<Tok> t, IDictionary<string, object> prm, ISink sink)
        {
            string w = t[0].K == TK.Word ? t[0].U : "";
            if(w == "SET") { Set(t); sink.Done(CmdNone, -1); return; }
            if(w == "USE") { Use(t[1].T, sink); sink.Done(CmdNone, -1); return; }
            // SQLite refuses BEGIN while a transaction is open, so a nested BEGIN TRAN fails here.
            // SQL Server nests it and raises @@TRANCOUNT.
            if(w == "BEGIN" && t.Count > 1 && (t[1].Is("TRAN") || t[1].Is("TRANSACTION"))) { Open(); Db.Exec("BEGIN"); sink.EnvTran(8); sink.Done(CmdNone, -1); return; }
            if(w == "COMMIT" || w == "ROLLBACK")
            {
                Open();
                if(!Db.InTransaction)
                    throw new TSqlError(w == "COMMIT" ? 3902 : 3903, "The " + w + " TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                Db.Exec(w);
                sink.EnvTran(w == "COMMIT" ? 9 : 10);
                sink.Done(CmdNone, -1);
                return;
            }
            if(w == "EXEC" || w == "EXECUTE")
            {
                int i = 1;
                if(i + 1 < t.Count && t[i].K == TK.Param && t[i + 1].Is("=")) i += 2;
                // Every EXEC fails with 2812 here, including the system stored procedures SQL
                // Server supplies. A leading "@r =" return assignment is skipped only so that the
                // message names the procedure.
                throw new TSqlError(2812, "Could not find stored procedure '" + TSql.ObjectName(t, ref i) + "'.", 62);
            }
            if(w == "BACKUP") { Backup(t, sink); return; }
            if(w == "RESTORE") { Restore(t, sink); return; }
            // ALTER DATABASE reports success without changing anything.
            if(w == "ALTER" && t.Count > 1 && t[1].Is("DATABASE")) { sink.Done(CmdNone, -1); return; }
            if(w == "DBCC") { Dbcc(t, sink); return; }
            if(w == "PRINT") { sink.Info(0, Convert.ToString(Scalar(t.GetRange(1, t.Count - 1), prm))); sink.Done(CmdNone, -1); return; }
            if(w == "IF") { If(t, prm, sink); return; }

            Open();
            cat = Catalog.Get(Db);
            if(w == "CREATE") { Create(t, sink); return; }
            if(w == "DROP") { Drop(t, sink); return; }
            if(w == "TRUNCATE")
            {
                int i = 2;
                string name = TSql.ObjectName(t, ref i);
                TableMeta tm = cat.Table(name);
                if(tm == null || tm.View) throw new TSqlError(4701, "Cannot find the object \"" + name + "\" because it does not exist or you do not have permissions.");
                if(!FmtOnly)
                {
                    Db.Exec("DELETE FROM " + TSql.Quote(tm.Name));
                    Db.Exec("UPDATE _tsql_identity SET last = NULL WHERE tbl = @t", new Dictionary<string, object> { { "@t", Catalog.Key(tm.Name) } });
                }
                sink.Done(CmdNone, -1);
                return;
            }
            int output = TSql.Find(t, 0, "OUTPUT");
            if((w == "INSERT" || w == "UPDATE" || w == "DELETE") && output > 0) { OutputDml(t, output, w, prm, sink); return; }
            Generic(t, w, prm, sink);
        }

        void Set(List<Tok> t)
        {
            if(t.Count < 3) return;
            bool on = t[t.Count - 1].Is("ON");
            // Every other SET option, such as NOCOUNT or DATEFIRST, is accepted and ignored. Row
            // counts therefore still reach Done under SET NOCOUNT ON, which SQL Server would omit.
            if(t[1].Is("FMTONLY")) FmtOnly = on;
            else if(t[1].Is("NO_BROWSETABLE")) Browse = on;
        }

        void Use(string db, ISink sink)
        {
            if(Db != null && Db.InTransaction) throw new TSqlError(226, "USE statement not allowed within multi-statement transaction.");
            string old = Database;
            if(Db != null) { server.Close(Database, Db); Db = null; }
            Database = db;
            try { Open(); }
            catch(Exception) { Database = old; throw; }
            sink.EnvDatabase(Database, old);
            sink.Info(5701, "Changed database context to '" + Database + "'.");
        }

        // ------------------------------------------------------------ queries
        List<Tok> Tr(List<Tok> t, HashSet<string> needs)
        {
            Catalog c = cat;
            return TSql.Translate(t, needs, n => c != null && c.IsTextColumn(n));
        }

        void Prepare(HashSet<string> needs)
        {
            if(needs.Count > 0) cat.Materialize(Db, needs, Database, server);
        }

        class Rs
        {
            public SqliteColumn[] Cols;
            public List<object[]> Rows = new List<object[]>();
            public int Changes;
            public bool Query;
        }

        Rs Run(string sql, IDictionary<string, object> prm)
        {
            Rs r = new Rs();
            foreach(SqliteStmt s in Db.Prepare(sql))
            {
                s.Bind(prm);
                r.Cols = s.Columns();
                r.Query = r.Cols.Length > 0;
                if(FmtOnly && !s.ReadOnly) return r;
                while(s.Step()) r.Rows.Add(s.Row());
                r.Changes = Db.Changes;
            }
            return r;
        }

        object Scalar(List<Tok> expr, IDictionary<string, object> prm)
        {
            Open();
            cat = Catalog.Get(Db);
            HashSet<string> needs = new HashSet<string>();
            string sql = "SELECT " + TSql.Render(Tr(expr, needs));
            Prepare(needs);
            Rs r = Run(sql, prm);
            return r.Rows.Count > 0 ? r.Rows[0][0] : null;
        }

        void Generic(List<Tok> t, string w, IDictionary<string, object> prm, ISink sink)
        {
            HashSet<string> needs = new HashSet<string>();
            List<Tok> tr = Tr(t, needs);
            string sql = TSql.Render(tr);
            Prepare(needs);
            Rs r;
            try { r = Run(sql, prm); }
            catch(SqliteException e) { throw Map(e, t); }
            int cmd = w == "INSERT" ? CmdInsert : w == "UPDATE" ? CmdUpdate : w == "DELETE" ? CmdDelete : w == "SELECT" || w == "WITH" ? CmdSelect : CmdNone;
            if(r.Query)
            {
                Emit(r.Cols, r.Rows, sink, null, Hints(tr, r.Cols.Length));
                sink.Done(CmdSelect, r.Rows.Count);
            }
            else sink.Done(cmd, cmd == CmdNone || cmd == CmdSelect || FmtOnly ? -1 : r.Changes);
        }

        /// <summary>Types, names and values of a result as SQL Server would send them.</summary>
        /// <summary>SQL Server's types of computed columns of the outermost select list (CONVERT/CAST, GETDATE, COUNT, MAX(col), ...).</summary>
        SqlType[] Hints(List<Tok> t, int count)
        {
            int s = -1, d = 0;
            for(int i = 0; i < t.Count; i++)
            {
                if(t[i].Is("(")) d++;
                else if(t[i].Is(")")) d--;
                else if(d == 0 && t[i].Is("SELECT")) s = i;
            }
            if(s < 0) return null;
            int j = s + 1;
            if(j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
            int end = TSql.Find(t, j, "FROM", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT");
            if(end < 0) end = t.Count;
            List<List<Tok>> items = TSql.SplitTop(t, j, end);
            if(items.Count != count) return null;
            SqlType[] h = new SqlType[count];
            for(int i = 0; i < count; i++)
            {
                List<Tok> it = items[i];
                if(it.Count == 0) continue;
                Tok f = it[0];
                if(f.K == TK.Raw && f.T == "tsql_convert" && it.Count > 2 && it[2].K == TK.Str) h[i] = SqlType.FromDecl(it[2].T);
                else if(f.K == TK.Raw && (f.T == TSql.Now || f.T == TSql.UtcNow)) h[i] = SqlType.Of(Kind.DateTime, 0, "datetime");
                else if(it.Count > 1 && it[1].Is("("))
                {
                    string fn = f.T.ToLowerInvariant();
                    if(fn == "count") h[i] = SqlType.Of(Kind.Int, 4, "int");
                    else if(TSql.IsTextFunction(fn)) h[i] = SqlType.Of(Kind.NVarChar, 4000, "nvarchar");
                    else if(fn == "row_number" || fn == "rank" || fn == "dense_rank" || fn == "ntile") h[i] = SqlType.Of(Kind.Int, 8, "bigint");
                    else if((fn == "max" || fn == "min") && it.Count >= 4)
                    {
                        int c = TSql.Close(it, 1);
                        if(it[c - 1].IsName && (c == 3 || (c == 5 && it[3].Is("."))) && (c + 1 == it.Count || it[c + 1].Is("AS") || (c + 2 == it.Count && it[c + 1].IsName)))
                        {
                            ColMeta m = cat.Tables.Values.Select(x => x.Col(it[c - 1].T)).FirstOrDefault(x => x != null);
                            if(m != null) h[i] = m.Type;
                        }
                    }
                }
            }
            return h;
        }

        void Emit(SqliteColumn[] cols, List<object[]> rows, ISink sink, int[] pick = null, SqlType[] hints = null)
        {
            if(pick == null) pick = Enumerable.Range(0, cols.Length).ToArray();
            List<ResultColumn> rc = new List<ResultColumn>();
            foreach(int i in pick)
            {
                SqliteColumn c = cols[i];
                ResultColumn r = new ResultColumn { Name = c.Name };
                TableMeta tm = c.Table != null ? cat.Table(c.Table) : null;
                ColMeta cm = tm != null && c.Origin != null ? tm.Col(c.Origin) : null;
                if(cm != null)
                {
                    r.Type = cm.Type;
                    r.Nullable = !cm.NotNull && cm.Pk == 0;
                    r.Identity = cm.Identity;
                    r.Key = cm.Pk > 0;
                    r.BaseTable = tm.Orig;
                    r.BaseColumn = cm.Orig;
                    if(Catalog.Key(c.Name) == Catalog.Key(cm.Name)) r.Name = cm.Orig;
                }
                else
                {
                    r.Type = SqlType.FromDecl(c.DeclType) ?? (hints != null ? hints[i] : null) ?? SqlType.FromValues(rows, i);
                    if(c.Name == null || Regex.IsMatch(c.Name, @"^\d|[()'*+\-/|,<>=! ]") ) r.Name = "";
                }
                if((r.Type.Kind == Kind.NVarChar || r.Type.Kind == Kind.NChar) && r.Type.Size > 0)
                    foreach(object[] row in rows)
                        if(row[i] is string && ((string)row[i]).Length > r.Type.Size) { r.Type = SqlType.Of(Kind.NVarChar, -1, r.Type.Name); break; }
                rc.Add(r);
            }
            List<object[]> outRows = new List<object[]>(rows.Count);
            foreach(object[] row in rows)
            {
                object[] o = new object[pick.Length];
                for(int k = 0; k < pick.Length; k++)
                {
                    try { o[k] = Values.To(row[pick[k]], rc[k].Type); }
                    catch(FormatException e) { throw new TSqlError(e.Message.StartsWith("Conversion failed when converting date") ? 241 : 245, e.Message); }
                }
                outRows.Add(o);
            }
            for(int k = 0; k < rc.Count; k++)
                if(!rc[k].Nullable && outRows.Any(x => x[k] == null)) rc[k].Nullable = true;
            sink.Result(rc, FmtOnly ? new List<object[]>() : outRows, Browse);
        }

        // ------------------------------------------------------------ OUTPUT
        void OutputDml(List<Tok> t, int output, string w, IDictionary<string, object> prm, ISink sink)
        {
            // the output list ends at the next clause
            int end = TSql.Find(t, output + 1, "VALUES", "SELECT", "DEFAULT", "FROM", "WHERE", "INTO");
            if(end < 0) end = t.Count;
            List<List<Tok>> items = TSql.SplitTop(t, output + 1, end);
            List<Tok> rest = t.GetRange(0, output);
            rest.AddRange(t.GetRange(end, t.Count - end));

            int i = 1;
            if(w == "INSERT" && t[i].Is("INTO")) i++;
            if(w == "DELETE" && t[i].Is("FROM")) i++;
            string name = TSql.ObjectName(t, ref i);
            TableMeta tm = cat.Table(name);
            if(tm == null) throw new TSqlError(208, "Invalid object name '" + name + "'.");
            string q = TSql.Quote(tm.Name);

            HashSet<string> needs = new HashSet<string>();
            string whereSql = null;
            if(w != "INSERT")
            {
                int wi = TSql.Find(rest, 1, "WHERE");
                if(wi >= 0)
                {
                    whereSql = TSql.Render(Tr(rest.GetRange(wi + 1, rest.Count - wi - 1), needs));
                    rest = rest.GetRange(0, wi);
                }
            }
            string body = TSql.Render(Tr(rest, needs));
            Prepare(needs);

            Rs all = Run("SELECT *, rowid FROM " + q + " WHERE 0", null);
            SqliteColumn[] cols = all.Cols.Take(all.Cols.Length - 1).ToArray();
            // (source 0 = deleted, 1 = inserted, column index)
            List<int[]> pick = new List<int[]>();
            foreach(List<Tok> it in items)
            {
                int src = it[0].Is("deleted") ? 0 : 1;
                string col = it[it.Count - 1].T;
                if(it[it.Count - 1].Is("*")) { for(int c = 0; c < cols.Length; c++) pick.Add(new[] { src, c }); continue; }
                if(it.Count > 3 && it[it.Count - 2].Is("AS")) col = it[2].T;
                ColMeta cm = tm.Col(it.Count >= 3 ? it[2].T : col);
                if(cm == null) throw new TSqlError(207, "Invalid column name '" + col + "'.");
                pick.Add(new[] { src, tm.Cols.IndexOf(cm) });
            }
            SqliteColumn[] outCols = pick.Select(p => cols[p[1]]).ToArray();
            if(FmtOnly) { Emit(outCols, new List<object[]>(), sink); sink.Done(w == "INSERT" ? CmdInsert : w == "UPDATE" ? CmdUpdate : CmdDelete, -1); return; }

            Db.Exec("SAVEPOINT tsql_output");
            try
            {
                List<object[]> before = null, after = null;
                List<long> ids;
                try
                {
                    if(w == "INSERT")
                    {
                        Db.Exec(body, prm);
                        long last = Db.LastRowId, n = Db.Changes;
                        ids = new List<long>();
                        for(long r = last - n + 1; r <= last; r++) ids.Add(r);
                    }
                    else
                    {
                        ids = Db.Rows("SELECT rowid FROM " + q + (whereSql != null ? " WHERE " + whereSql : ""), prm).Select(r => (long)r[0]).ToList();
                        before = Snapshot(q, ids);
                        string idList = ids.Count == 0 ? "NULL" : string.Join(",", ids);
                        Db.Exec(body + " WHERE rowid IN (" + idList + ")", prm);
                    }
                    if(w != "DELETE") after = Snapshot(q, ids);
                }
                catch(SqliteException e) { throw Map(e, t); }
                List<object[]> rows = new List<object[]>();
                for(int r = 0; r < ids.Count; r++)
                    rows.Add(pick.Select(p => (p[0] == 0 ? before : after)[r][p[1]]).ToArray());
                Emit(outCols, rows, sink);
                Db.Exec("RELEASE tsql_output");
                sink.Done(w == "INSERT" ? CmdInsert : w == "UPDATE" ? CmdUpdate : CmdDelete, ids.Count);
            }
            catch
            {
                Db.Exec("ROLLBACK TO tsql_output; RELEASE tsql_output");
                throw;
            }
        }

        List<object[]> Snapshot(string q, List<long> ids)
        {
            Dictionary<long, object[]> byId = new Dictionary<long, object[]>();
            for(int k = 0; k < ids.Count; k += 500)
                foreach(object[] r in Db.Rows("SELECT *, rowid FROM " + q + " WHERE rowid IN (" + string.Join(",", ids.Skip(k).Take(500)) + ")"))
                    byId[(long)r[r.Length - 1]] = r;
            return ids.Select(id => byId.ContainsKey(id) ? byId[id] : null).ToList();
        }

        // ------------------------------------------------------------ IF
        void If(List<Tok> t, IDictionary<string, object> prm, ISink sink)
        {
            int i = 1, end;
            List<Tok> cond;
            if(t[i].Is("NOT")) i++;
            if(t[i].Is("EXISTS")) { end = TSql.Close(t, i + 1) + 1; cond = t.GetRange(1, end - 1); }
            else
            {
                end = TSql.CondEnd(t);
                if(end < 0) throw new TSqlError(102, "Incorrect syntax near 'IF'.");
                cond = t.GetRange(1, end - 1);
            }
            List<Tok> e = new List<Tok> { new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
            e.AddRange(cond);
            e.AddRange(TSql.Lex("THEN 1 ELSE 0 END"));
            bool yes = Convert.ToInt64(Scalar(e, prm)) == 1;
            if(end < t.Count && yes) Statement(t.GetRange(end, t.Count - end), prm, sink);
            else sink.Done(CmdNone, -1);
        }

        // ------------------------------------------------------------ DDL
        void Create(List<Tok> t, ISink sink)
        {
            int i = 1;
            bool unique = false;
            while(i < t.Count && (t[i].Is("UNIQUE") || t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED"))) { if(t[i].Is("UNIQUE")) unique = true; i++; }
            if(t[i].Is("TABLE")) CreateTable(t, i + 1);
            else if(t[i].Is("VIEW")) CreateView(t, i + 1);
            else if(t[i].Is("INDEX")) CreateIndex(t, i + 1, unique);
            else throw new TSqlError(50000, "CREATE " + t[i].T + " is not supported by the SQL Server stand-in.");
            sink.Done(CmdNone, -1);
        }

        string Names(string kind, string table, string name, string orig)
        {
            return "INSERT OR REPLACE INTO _tsql_names VALUES (" + TSql.Lit(kind) + "," + TSql.Lit(Catalog.Key(table)) + "," + TSql.Lit(Catalog.Key(name)) + "," + TSql.Lit(orig) + ");";
        }

        void CreateTable(List<Tok> t, int i)
        {
            string orig = TSql.ObjectName(t, ref i);
            if(cat.Table(orig) != null) throw new TSqlError(2714, "There is already an object named '" + orig + "' in the database.");
            string name = Values.Ident(orig);
            int close = TSql.Close(t, i);
            List<string> defs = new List<string>();
            StringBuilder after = new StringBuilder(Names("T", name, name, orig));
            string identCol = null; long seed = 1, incr = 1;
            // The columns of a PRIMARY KEY take no NULL (SQLite would let them).
            Dictionary<string, int> colDef = new Dictionary<string, int>();
            List<string> keyCols = new List<string>();
            foreach(List<Tok> d in TSql.SplitTop(t, i + 1, close))
            {
                if(d.Count == 0) continue;
                if(d[0].Is("CONSTRAINT") || d[0].Is("PRIMARY") || d[0].Is("UNIQUE") || d[0].Is("FOREIGN") || d[0].Is("CHECK") || d[0].Is("INDEX"))
                {
                    string c = Constraint(d, keyCols);
                    if(c != null) defs.Add(c);
                    continue;
                }
                colDef[Catalog.Key(d[0].T)] = defs.Count;
                string col = d[0].T;
                after.Append(Names("C", name, col, col));
                StringBuilder b = new StringBuilder(TSql.Quote(col));
                int j = 1;
                string type = "sql_variant";
                if(j < d.Count && (d[j].K == TK.Word || d[j].K == TK.Ident) && !d[j].Is("AS"))
                {
                    type = d[j].T.ToLowerInvariant(); j++;
                    if(j < d.Count && d[j].Is("("))
                    {
                        int c = TSql.Close(d, j);
                        type += "(" + string.Join(",", d.GetRange(j + 1, c - j - 1).Where(x => !x.Is(",")).Select(x => x.Is("max") ? "-1" : x.T)) + ")";
                        j = c + 1;
                    }
                    b.Append(' ').Append(type);
                }
                bool text = TSql.IsTextType(type), collate = false, ident = false;
                while(j < d.Count)
                {
                    Tok k = d[j];
                    if(k.Is("IDENTITY"))
                    {
                        ident = true; identCol = col; j++;
                        if(j < d.Count && d[j].Is("("))
                        {
                            int c = TSql.Close(d, j);
                            List<List<Tok>> a = TSql.SplitTop(d, j + 1, c);
                            if(a.Count == 2) { seed = long.Parse(string.Join("", a[0].Select(x => x.T))); incr = long.Parse(string.Join("", a[1].Select(x => x.T))); }
                            j = c + 1;
                        }
                    }
                    else if(k.Is("NOT") && j + 1 < d.Count && d[j + 1].Is("NULL")) { if(!ident) b.Append(" NOT NULL"); j += 2; }
                    else if(k.Is("NULL") || k.Is("CLUSTERED") || k.Is("NONCLUSTERED") || k.Is("ROWGUIDCOL") || k.Is("SPARSE") || k.Is("ASC") || k.Is("DESC")) j++;
                    else if(k.Is("COLLATE")) { collate = true; b.Append(" COLLATE " + (d[j + 1].T.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 || d[j + 1].T.IndexOf("_BIN", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "JCI")); j += 2; }
                    else if(k.Is("CONSTRAINT")) j += 2;
                    else if(k.Is("DEFAULT"))
                    {
                        int e = j + 1;
                        if(d[e].Is("(")) e = TSql.Close(d, e) + 1;
                        else { if(d[e].Is("-") || d[e].Is("+")) e++; e++; if(e < d.Count && d[e].Is("(")) e = TSql.Close(d, e) + 1; }
                        b.Append(" DEFAULT (" + TSql.Render(Tr(d.GetRange(j + 1, e - j - 1), new HashSet<string>())) + ")");
                        j = e;
                    }
                    else if(k.Is("PRIMARY")) { b.Append(ident ? " PRIMARY KEY" : " NOT NULL PRIMARY KEY"); j += 2; }
                    else if(k.Is("UNIQUE")) { b.Append(" UNIQUE"); j++; }
                    else if(k.Is("CHECK")) { int c = TSql.Close(d, j + 1); b.Append(" CHECK " + TSql.Render(Tr(d.GetRange(j + 1, c - j), new HashSet<string>()))); j = c + 1; }
                    else if(k.Is("REFERENCES") || k.Is("FOREIGN")) break;   // foreign keys are not enforced (SQLite's default)
                    else if(k.Is("AS"))
                    {
                        // computed column
                        b.Append(" AS (" + TSql.Render(Tr(d.GetRange(j + 1, d.Count - j - 1), new HashSet<string>())) + ")");
                        break;
                    }
                    else throw new TSqlError(102, "Incorrect syntax near '" + k.T + "'.");
                }
                if(text && !collate) b.Append(" COLLATE JCI");
                defs.Add(b.ToString());
            }
            foreach(string k in keyCols)
            {
                int n;
                if(colDef.TryGetValue(Catalog.Key(k), out n) && k != identCol && !defs[n].Contains(" NOT NULL")) defs[n] += " NOT NULL";
            }
            string q = TSql.Quote(name);
            StringBuilder sql = new StringBuilder("CREATE TABLE " + q + " (" + string.Join(", ", defs) + ");");
            sql.Append(after);
            if(identCol != null)
            {
                string k = TSql.Lit(Catalog.Key(name)), c = TSql.Quote(identCol);
                sql.Append("INSERT OR REPLACE INTO _tsql_identity VALUES (" + k + "," + TSql.Lit(identCol) + "," + seed + "," + incr + ",NULL);");
                sql.Append("CREATE TRIGGER " + TSql.Quote("_tsql_ident_" + name) + " AFTER INSERT ON " + q + " FOR EACH ROW WHEN NEW." + c + " IS NULL BEGIN " +
                    "UPDATE _tsql_identity SET last = CASE WHEN last IS NULL THEN seed ELSE last + incr END WHERE tbl = " + k + "; " +
                    "UPDATE " + q + " SET " + c + " = (SELECT last FROM _tsql_identity WHERE tbl = " + k + ") WHERE rowid = NEW.rowid; END;");
                // An explicit identity value is accepted here without SET IDENTITY_INSERT ON. SQL
                // Server refuses it with error 544. The counter moves only when the value lies
                // beyond it in the increment's direction: with increment -1, last 5 and a new
                // value of 2, 2 * -1 > 5 * -1 holds, so last becomes 2.
                sql.Append("CREATE TRIGGER " + TSql.Quote("_tsql_identx_" + name) + " AFTER INSERT ON " + q + " FOR EACH ROW WHEN NEW." + c + " IS NOT NULL BEGIN " +
                    "UPDATE _tsql_identity SET last = CASE WHEN last IS NULL OR NEW." + c + " * incr > last * incr THEN NEW." + c + " ELSE last END WHERE tbl = " + k + "; END;");
            }
            Ddl(sql.ToString());
        }

        string Constraint(List<Tok> d, List<string> keyCols)
        {
            int j = 0;
            string name = null;
            if(d[0].Is("CONSTRAINT")) { name = d[1].T; j = 2; }
            if(d[j].Is("FOREIGN") || d[j].Is("INDEX")) return null;
            string head = (name != null ? "CONSTRAINT " + TSql.Quote(name) + " " : "");
            if(d[j].Is("CHECK")) { int c0 = TSql.Close(d, j + 1); return head + "CHECK " + TSql.Render(Tr(d.GetRange(j + 1, c0 - j), new HashSet<string>())); }
            bool pk = d[j].Is("PRIMARY");
            j += pk ? 2 : 1;
            while(!d[j].Is("(")) j++;
            int c = TSql.Close(d, j);
            if(pk) keyCols.AddRange(TSql.SplitTop(d, j + 1, c).Select(x => x[0].T));
            return head + (pk ? "PRIMARY KEY " : "UNIQUE ") + "(" + string.Join(", ", TSql.SplitTop(d, j + 1, c).Select(x => TSql.Quote(x[0].T) + (x.Count > 1 && x[1].Is("DESC") ? " DESC" : ""))) + ")";
        }

        void CreateView(List<Tok> t, int i)
        {
            string orig = TSql.ObjectName(t, ref i);
            if(cat.Table(orig) != null) throw new TSqlError(2714, "There is already an object named '" + orig + "' in the database.");
            string name = Values.Ident(orig);
            string cols = "";
            if(t[i].Is("(")) { int c = TSql.Close(t, i); cols = " " + TSql.Render(t, i, c + 1); i = c + 1; }
            if(t[i].Is("WITH")) { i++; while(!t[i].Is("AS")) i++; }
            HashSet<string> needs = new HashSet<string>();
            string body = TSql.Render(Tr(t.GetRange(i + 1, t.Count - i - 1), needs));
            if(needs.Count > 0) throw new TSqlError(50000, "Views over catalog views are not supported by the SQL Server stand-in.");
            Ddl("CREATE VIEW " + TSql.Quote(name) + cols + " AS " + body + ";" + Names("T", name, name, orig));
        }

        void CreateIndex(List<Tok> t, int i, bool unique)
        {
            string name = t[i].T;
            i++;
            if(!t[i].Is("ON")) throw new TSqlError(102, "Incorrect syntax near '" + t[i].T + "'.");
            i++;
            string table = TSql.ObjectName(t, ref i);
            TableMeta tm = cat.Table(table);
            if(tm == null) throw new TSqlError(1088, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            if(cat.Indexes.Any(x => Catalog.Key(x.Name) == Catalog.Key(name) && Catalog.Key(x.Table) == Catalog.Key(tm.Name)))
                throw new TSqlError(1913, "The operation failed because an index or statistics with name '" + name + "' already exists on table '" + tm.Orig + "'.");
            int c = TSql.Close(t, i);
            string cols = string.Join(", ", TSql.SplitTop(t, i + 1, c).Select(x => TSql.Quote(x[0].T) + (x.Count > 1 && x[1].Is("DESC") ? " DESC" : "")));
            Ddl("CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + TSql.Quote(name) + " ON " + TSql.Quote(tm.Name) + " (" + cols + ");" + Names("I", tm.Name, name, name));
        }

        void Drop(List<Tok> t, ISink sink)
        {
            string what = t[1].U;
            int i = 2;
            bool ifExists = false;
            if(i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
            StringBuilder sql = new StringBuilder();
            if(what == "INDEX")
            {
                foreach(List<Tok> part in TSql.SplitTop(t, i, t.Count))
                {
                    // DROP INDEX name ON table [WITH (...)] | DROP INDEX table.name
                    string name, table;
                    int on = TSql.Find(part, 0, "ON");
                    if(on > 0) { name = part[0].T; int k = on + 1; table = TSql.ObjectName(part, ref k); }
                    else { name = part[part.Count - 1].T; table = part.Count >= 3 ? part[part.Count - 3].T : null; }
                    IndexMeta ix = cat.Indexes.FirstOrDefault(x => Catalog.Key(x.Name) == Catalog.Key(name) && (table == null || Catalog.Key(x.Table) == Catalog.Key(Values.Ident(table))));
                    if(ix == null || ix.Primary)
                    {
                        if(ifExists) continue;
                        throw new TSqlError(3701, "Cannot drop the index '" + (table != null ? table + "." : "") + name + "', because it does not exist or you do not have permission.");
                    }
                    sql.Append("DROP INDEX " + TSql.Quote(Db.Scalar("SELECT name FROM sqlite_master WHERE type = 'index' AND tbl_name = @t AND name = @n COLLATE JCI",
                        new Dictionary<string, object> { { "@t", Values.Ident(ix.Table) }, { "@n", Values.Ident(name) } }) as string ?? name) + ";");
                }
            }
            else if(what == "TABLE" || what == "VIEW")
            {
                while(i < t.Count)
                {
                    string name = TSql.ObjectName(t, ref i);
                    if(i < t.Count && t[i].Is(",")) i++;
                    TableMeta tm = cat.Table(name);
                    if(tm == null || tm.View != (what == "VIEW"))
                    {
                        if(ifExists) continue;
                        throw new TSqlError(3701, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
                    }
                    string k = TSql.Lit(Catalog.Key(tm.Name));
                    sql.Append("DROP " + what + " " + TSql.Quote(tm.Name) + "; DELETE FROM _tsql_names WHERE tbl = " + k + "; DELETE FROM _tsql_identity WHERE tbl = " + k + ";");
                }
            }
            else throw new TSqlError(50000, "DROP " + t[1].T + " is not supported by the SQL Server stand-in.");
            if(sql.Length > 0) Ddl(sql.ToString());
            sink.Done(CmdNone, -1);
        }

        void Ddl(string sql)
        {
            if(FmtOnly) return;
            Db.Exec("SAVEPOINT tsql_ddl");
            try { Db.Exec(sql); Db.Exec("RELEASE tsql_ddl"); }
            catch(SqliteException e) { Db.Exec("ROLLBACK TO tsql_ddl; RELEASE tsql_ddl"); throw Map(e, null); }
            cat = Catalog.Get(Db);
        }

        // ------------------------------------------------------------ BACKUP / RESTORE / DBCC
        static string DiskPath(List<Tok> t)
        {
            int d = TSql.Find(t, 0, "DISK");
            if(d < 0 || d + 2 >= t.Count || t[d + 2].K != TK.Str) throw new TSqlError(102, "Incorrect syntax near 'DISK'.");
            string p = t[d + 2].T;
            if(p.IndexOf('\\') >= 0 && p.IndexOf('/') < 0 && !File.Exists(p)) p = p.Replace('\\', '/');
            return p;
        }

        void Backup(List<Tok> t, ISink sink)
        {
            if(!t[1].Is("DATABASE")) throw new TSqlError(50000, "BACKUP " + t[1].T + " is not supported by the SQL Server stand-in.");
            string db = t[2].K == TK.Param ? Convert.ToString(t[2].T) : t[2].T;
            string path = DiskPath(t);
            long pages = server.Backup(db, path);
            sink.Info(4035, "Processed " + pages + " pages for database '" + db + "', file '" + db + "' on file 1.");
            // The page count comes from the server's backup, but the time and rate in this message
            // are fixed text, not measured.
            sink.Info(3014, "BACKUP DATABASE successfully processed " + pages + " pages in 0.010 seconds (1.000 MB/sec).");
            sink.Done(CmdNone, -1);
        }

        void Restore(List<Tok> t, ISink sink)
        {
            if(!t[1].Is("DATABASE")) throw new TSqlError(50000, "RESTORE " + t[1].T + " is not supported by the SQL Server stand-in.");
            string db = t[2].T;
            string path = DiskPath(t);
            if(Db != null && Catalog.Key(db) == Catalog.Key(Database))
                throw new TSqlError(3102, "RESTORE cannot process database '" + db + "' because it is in use by this session. It is recommended that the master database be used when performing this operation.");
            long pages = server.Restore(db, path);
            sink.Info(3014, "RESTORE DATABASE successfully processed " + pages + " pages in 0.010 seconds (1.000 MB/sec).");
            sink.Done(CmdNone, -1);
        }

        void Dbcc(List<Tok> t, ISink sink)
        {
            // CHECKDB is the only DBCC command accepted here; every other one gets 2526, though
            // SQL Server supports many more.
            if(!t[1].Is("CHECKDB")) throw new TSqlError(2526, "Incorrect DBCC statement. Check the documentation for the correct DBCC syntax and options.");
            string db = t.Count > 3 && t[2].Is("(") && !t[3].Is(")") ? (t[3].K == TK.Num ? Database : t[3].T) : Database;
            List<string> problems = server.Check(db);
            bool table = TSql.Find(t, 0, "TABLERESULTS") > 0;
            // Allocation errors are always reported as 0. Only the server's consistency check
            // supplies findings.
            string summary = "CHECKDB found 0 allocation errors and " + problems.Count + " consistency errors in database '" + db + "'.";
            if(!table)
            {
                foreach(string p in problems) sink.Info(8939, p);
                sink.Info(8989, summary);
                sink.Info(2528, "DBCC execution completed. If DBCC printed error messages, contact your system administrator.");
                sink.Done(CmdNone, -1);
                return;
            }
            string[] names = { "Error", "Level", "State", "MessageText", "RepairLevel", "Status", "DbId", "DbFragId", "ObjectId", "IndexId", "PartitionId", "AllocUnitId", "RidDbId", "RidPruId", "File", "Page", "Slot", "RefDbId", "RefPruId", "RefFile", "RefPage", "RefSlot", "Allocation" };
            string[] types = { "int", "int", "int", "nvarchar(2048)", "nvarchar(22)", "int", "smallint", "smallint", "int", "int", "bigint", "bigint", "smallint", "smallint", "int", "int", "int", "smallint", "smallint", "int", "int", "int", "smallint" };
            List<ResultColumn> cols = names.Select((n, k) => new ResultColumn { Name = n, Type = SqlType.FromDecl(types[k]) }).ToList();
            int dbid = server.DatabaseId(db);
            List<object[]> rows = new List<object[]>();
            Func<int, int, string, long, object[]> row = (err, lvl, msg, refdb) => new object[] { (long)err, (long)lvl, 1L, msg, null, 0L, (long)dbid, 1L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, 0L, refdb, 0L, 0L, 0L, 0L, 0L };
            foreach(string p in problems) rows.Add(row(8939, 16, p, dbid));
            rows.Add(row(8989, 0, summary, 0));
            sink.Result(cols, FmtOnly ? new List<object[]>() : rows, false);
            sink.Done(CmdSelect, rows.Count);
        }

        // ------------------------------------------------------------ errors
        /// <summary>SQLite's message as SQL Server's error for the same fault.</summary>
        TSqlError Map(SqliteException e, List<Tok> t)
        {
            string m = e.Message;
            Match x;
            if((x = Regex.Match(m, @"^no such table: (?:\w+\.)?(.+)$")).Success) return new TSqlError(208, "Invalid object name '" + x.Groups[1].Value + "'.");
            if((x = Regex.Match(m, @"^no such column: (.+)$")).Success)
            {
                string c = x.Groups[1].Value;
                if(c.Contains(".")) return new TSqlError(4104, "The multi-part identifier \"" + c + "\" could not be bound.");
                return new TSqlError(207, "Invalid column name '" + c + "'.");
            }
            if((x = Regex.Match(m, @"^near ""(.*)"": syntax error$")).Success) return new TSqlError(102, "Incorrect syntax near '" + x.Groups[1].Value + "'.");
            if(m.EndsWith("incomplete input")) return new TSqlError(102, "Incorrect syntax near '" + (t != null && t.Count > 0 ? t[t.Count - 1].T : "") + "'.");
            if((x = Regex.Match(m, @"^(UNIQUE|PRIMARY KEY) constraint failed: ([^.]+)\.")).Success)
            {
                TableMeta tm = cat != null ? cat.Table(x.Groups[2].Value) : null;
                IndexMeta pk = tm == null ? null : cat.Indexes.FirstOrDefault(k => k.Table == tm.Name && k.Primary);
                if(pk != null && tm.Cols.Where(c => c.Pk > 0).All(c => m.Contains("." + c.Name)))
                    return new TSqlError(2627, "Violation of PRIMARY KEY constraint '" + pk.Name + "'. Cannot insert duplicate key in object 'dbo." + tm.Orig + "'.", 1, 14);
                return new TSqlError(2601, "Cannot insert duplicate key row in object 'dbo." + (tm != null ? tm.Orig : x.Groups[2].Value) + "' with unique index.", 1, 14);
            }
            if((x = Regex.Match(m, @"^NOT NULL constraint failed: ([^.]+)\.(.+)$")).Success)
                return new TSqlError(515, "Cannot insert the value NULL into column '" + x.Groups[2].Value + "', table '" + Database + ".dbo." + x.Groups[1].Value + "'; column does not allow nulls. INSERT fails.", 2);
            if(m.StartsWith("database is locked") || m.StartsWith("database table is locked")) return new TSqlError(1222, "Lock request time out period exceeded.", 51);
            if(m.StartsWith("Must declare")) return new TSqlError(137, m, 2, 15);
            if((x = Regex.Match(m, @"^no such function: (.+)$")).Success) return new TSqlError(195, "'" + x.Groups[1].Value + "' is not a recognized built-in function name.", 10, 15);
            return new TSqlError(50000, m);
        }
    }
}
