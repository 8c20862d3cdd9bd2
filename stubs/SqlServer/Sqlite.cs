// Stand-in for Microsoft SQL Server: thin binding to Debian's libsqlite3 (the library that Mono.Data.Sqlite wraps).
// The engine reads values by their storage class and the declared type of their origin column, which
// Mono.Data.Sqlite's readers do not allow (they convert by declared type and throw on mismatches).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SqlServerStandIn
{
    static class Native
    {
        const string L = "sqlite3";
        public const int OK = 0, ROW = 100, DONE = 101;
        public const int INTEGER = 1, FLOAT = 2, TEXT = 3, BLOB = 4, NULL = 5;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int Compare(IntPtr arg, int len1, IntPtr s1, int len2, IntPtr s2);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Func(IntPtr ctx, int argc, IntPtr argv);

        [DllImport(L)] public static extern int sqlite3_open_v2(byte[] file, out IntPtr db, int flags, IntPtr vfs);
        [DllImport(L)] public static extern int sqlite3_close_v2(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_busy_timeout(IntPtr db, int ms);
        [DllImport(L)] public static extern IntPtr sqlite3_errmsg16(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_prepare16_v2(IntPtr db, IntPtr sql, int nBytes, out IntPtr stmt, out IntPtr tail);
        [DllImport(L)] public static extern int sqlite3_step(IntPtr stmt);
        [DllImport(L)] public static extern int sqlite3_finalize(IntPtr stmt);
        [DllImport(L)] public static extern int sqlite3_stmt_readonly(IntPtr stmt);
        [DllImport(L)] public static extern int sqlite3_bind_parameter_count(IntPtr stmt);
        [DllImport(L)] public static extern IntPtr sqlite3_bind_parameter_name(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_bind_null(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_bind_int64(IntPtr stmt, int i, long v);
        [DllImport(L)] public static extern int sqlite3_bind_double(IntPtr stmt, int i, double v);
        [DllImport(L, CharSet = CharSet.Unicode)] public static extern int sqlite3_bind_text16(IntPtr stmt, int i, string v, int n, IntPtr destructor);
        [DllImport(L)] public static extern int sqlite3_bind_blob(IntPtr stmt, int i, byte[] v, int n, IntPtr destructor);
        [DllImport(L)] public static extern int sqlite3_column_count(IntPtr stmt);
        [DllImport(L)] public static extern IntPtr sqlite3_column_name16(IntPtr stmt, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_decltype16(IntPtr stmt, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_table_name16(IntPtr stmt, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_origin_name16(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_column_type(IntPtr stmt, int i);
        [DllImport(L)] public static extern long sqlite3_column_int64(IntPtr stmt, int i);
        [DllImport(L)] public static extern double sqlite3_column_double(IntPtr stmt, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_text16(IntPtr stmt, int i);
        [DllImport(L)] public static extern IntPtr sqlite3_column_blob(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_column_bytes(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_column_bytes16(IntPtr stmt, int i);
        [DllImport(L)] public static extern int sqlite3_changes(IntPtr db);
        [DllImport(L)] public static extern long sqlite3_last_insert_rowid(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_get_autocommit(IntPtr db);
        [DllImport(L)] public static extern int sqlite3_create_collation_v2(IntPtr db, byte[] name, int rep, IntPtr arg, Compare cmp, IntPtr destroy);
        [DllImport(L)] public static extern int sqlite3_create_function_v2(IntPtr db, byte[] name, int nArg, int rep, IntPtr app, Func f, IntPtr step, IntPtr final, IntPtr destroy);
        [DllImport(L)] public static extern int sqlite3_value_type(IntPtr v);
        [DllImport(L)] public static extern long sqlite3_value_int64(IntPtr v);
        [DllImport(L)] public static extern double sqlite3_value_double(IntPtr v);
        [DllImport(L)] public static extern IntPtr sqlite3_value_text16(IntPtr v);
        [DllImport(L)] public static extern int sqlite3_value_bytes16(IntPtr v);
        [DllImport(L)] public static extern IntPtr sqlite3_value_blob(IntPtr v);
        [DllImport(L)] public static extern int sqlite3_value_bytes(IntPtr v);
        [DllImport(L)] public static extern void sqlite3_result_null(IntPtr ctx);
        [DllImport(L)] public static extern void sqlite3_result_int64(IntPtr ctx, long v);
        [DllImport(L)] public static extern void sqlite3_result_double(IntPtr ctx, double v);
        [DllImport(L, CharSet = CharSet.Unicode)] public static extern void sqlite3_result_text16(IntPtr ctx, string v, int n, IntPtr destructor);
        [DllImport(L)] public static extern void sqlite3_result_blob(IntPtr ctx, byte[] v, int n, IntPtr destructor);
        [DllImport(L, CharSet = CharSet.Unicode)] public static extern void sqlite3_result_error16(IntPtr ctx, string v, int n);

        public static readonly IntPtr TRANSIENT = new IntPtr(-1);

        public static string Str(IntPtr p) { return p == IntPtr.Zero ? null : Marshal.PtrToStringUni(p); }
    }

    /// <summary>One column of a statement's result as SQLite describes it.</summary>
    class SqliteColumn
    {
        public string Name, DeclType, Table, Origin;
    }

    class SqliteException : Exception
    {
        public SqliteException(string m) : base(m) { }
    }

    /// <summary>An open SQLite database file.</summary>
    class SqliteDb : IDisposable
    {
        public IntPtr Handle;
        public readonly string Path;
        static readonly List<Delegate> keep = new List<Delegate>();
        // The functions in force; registering a name again replaces the managed body only, as each native
        // callback costs Mono a freshly compiled wrapper.
        readonly Dictionary<string, Func<object[], object>> functions = new Dictionary<string, Func<object[], object>>();

        public SqliteDb(string path)
        {
            Path = path;
            // READWRITE | CREATE | FULLMUTEX
            if(Native.sqlite3_open_v2(Encoding.UTF8.GetBytes(path + "\0"), out Handle, 0x2 | 0x4 | 0x10000, IntPtr.Zero) != Native.OK)
                throw new SqliteException("unable to open database file " + path);
            // A locked database is waited on for at most 20 seconds before a statement fails,
            // whereas SQL Server by default waits on a lock with no limit.
            Native.sqlite3_busy_timeout(Handle, 20000);
            Collation("JCI", Values.CompareCI);
        }

        public string Error { get { return Native.Str(Native.sqlite3_errmsg16(Handle)); } }
        public bool InTransaction { get { return Native.sqlite3_get_autocommit(Handle) == 0; } }
        public int Changes { get { return Native.sqlite3_changes(Handle); } }
        public long LastRowId { get { return Native.sqlite3_last_insert_rowid(Handle); } }

        public void Collation(string name, Func<string, string, int> cmp)
        {
            Native.Compare d = (a, l1, p1, l2, p2) => cmp(Marshal.PtrToStringUni(p1, l1 / 2), Marshal.PtrToStringUni(p2, l2 / 2));
            lock(keep) keep.Add(d);
            Native.sqlite3_create_collation_v2(Handle, Encoding.UTF8.GetBytes(name + "\0"), 2 /* UTF16LE */, IntPtr.Zero, d, IntPtr.Zero);
        }

        /// <summary>Registers a scalar function; the values come as null, long, double, string or byte[].</summary>
        public void Function(string name, int nArg, Func<object[], object> f)
        {
            string key = name + "/" + nArg;
            lock(functions)
            {
                bool known = functions.ContainsKey(key);
                functions[key] = f;
                if(known) return;
            }
            Native.Func d = (ctx, argc, argv) =>
            {
                try
                {
                    object[] a = new object[argc];
                    for(int i = 0; i < argc; i++)
                        a[i] = Value(Marshal.ReadIntPtr(argv, i * IntPtr.Size));
                    Func<object[], object> body;
                    lock(functions) body = functions[key];
                    Result(ctx, body(a));
                }
                catch(Exception e) { Native.sqlite3_result_error16(ctx, e.Message, -1); }
            };
            lock(keep) keep.Add(d);
            // UTF8 | DETERMINISTIC is not claimed: getdate-like functions vary
            Native.sqlite3_create_function_v2(Handle, Encoding.UTF8.GetBytes(name + "\0"), nArg, 1, IntPtr.Zero, d, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        static object Value(IntPtr v)
        {
            switch(Native.sqlite3_value_type(v))
            {
                case Native.INTEGER: return Native.sqlite3_value_int64(v);
                case Native.FLOAT: return Native.sqlite3_value_double(v);
                case Native.TEXT: { IntPtr p = Native.sqlite3_value_text16(v); return Marshal.PtrToStringUni(p, Native.sqlite3_value_bytes16(v) / 2); }
                case Native.BLOB:
                    {
                        int n = Native.sqlite3_value_bytes(v); byte[] b = new byte[n];
                        if(n > 0) Marshal.Copy(Native.sqlite3_value_blob(v), b, 0, n);
                        return b;
                    }
                default: return null;
            }
        }

        /// <summary>
        /// A decimal or float result goes back as a double, so digits beyond double precision are
        /// lost, whereas SQL Server's decimal keeps up to 38 digits.
        /// </summary>
        static void Result(IntPtr ctx, object o)
        {
            if(o == null || o is DBNull) Native.sqlite3_result_null(ctx);
            else if(o is long || o is int || o is short || o is byte || o is bool) Native.sqlite3_result_int64(ctx, Convert.ToInt64(o));
            else if(o is double || o is float || o is decimal) Native.sqlite3_result_double(ctx, Convert.ToDouble(o));
            else if(o is byte[]) Native.sqlite3_result_blob(ctx, (byte[])o, ((byte[])o).Length, Native.TRANSIENT);
            else { string s = o.ToString(); Native.sqlite3_result_text16(ctx, s, s.Length * 2, Native.TRANSIENT); }
        }

        /// <summary>Prepares every statement of the text in turn.</summary>
        public IEnumerable<SqliteStmt> Prepare(string sql)
        {
            IntPtr buf = Marshal.StringToHGlobalUni(sql);
            try
            {
                IntPtr cur = buf;
                IntPtr end = buf + sql.Length * 2;
                while(cur.ToInt64() < end.ToInt64())
                {
                    IntPtr stmt, tail;
                    int rc = Native.sqlite3_prepare16_v2(Handle, cur, (int)(end.ToInt64() - cur.ToInt64()), out stmt, out tail);
                    // Failures surface as a SqliteException carrying SQLite's own message text,
                    // not a SQL Server error number, state and class.
                    if(rc != Native.OK) throw new SqliteException(Error);
                    cur = tail;
                    if(stmt == IntPtr.Zero) continue;// 空文
                    using(SqliteStmt s = new SqliteStmt(this, stmt))
                        yield return s;
                }
            }
            finally { Marshal.FreeHGlobal(buf); }
        }

        /// <summary>Runs statements that return nothing of interest.</summary>
        public void Exec(string sql, IDictionary<string, object> prm = null)
        {
            foreach(SqliteStmt s in Prepare(sql))
            {
                s.Bind(prm);
                while(s.Step()) { }
            }
        }

        /// <summary>Runs one query and returns its rows.</summary>
        public List<object[]> Rows(string sql, IDictionary<string, object> prm = null)
        {
            List<object[]> rows = new List<object[]>();
            foreach(SqliteStmt s in Prepare(sql))
            {
                s.Bind(prm);
                while(s.Step()) rows.Add(s.Row());
            }
            return rows;
        }

        public object Scalar(string sql, IDictionary<string, object> prm = null)
        {
            List<object[]> r = Rows(sql, prm);
            return r.Count > 0 && r[0].Length > 0 ? r[0][0] : null;
        }

        public void Dispose()
        {
            if(Handle != IntPtr.Zero) Native.sqlite3_close_v2(Handle);
            Handle = IntPtr.Zero;
        }
    }

    class SqliteStmt : IDisposable
    {
        readonly SqliteDb db;
        IntPtr h;
        public SqliteStmt(SqliteDb d, IntPtr stmt) { db = d; h = stmt; }

        public bool ReadOnly { get { return Native.sqlite3_stmt_readonly(h) != 0; } }
        public int ColumnCount { get { return Native.sqlite3_column_count(h); } }

        public SqliteColumn[] Columns()
        {
            SqliteColumn[] c = new SqliteColumn[ColumnCount];
            for(int i = 0; i < c.Length; i++)
                c[i] = new SqliteColumn
                {
                    Name = Native.Str(Native.sqlite3_column_name16(h, i)),
                    DeclType = Native.Str(Native.sqlite3_column_decltype16(h, i)),
                    Table = Native.Str(Native.sqlite3_column_table_name16(h, i)),
                    Origin = Native.Str(Native.sqlite3_column_origin_name16(h, i)),
                };
            return c;
        }

        /// <summary>Binds named parameters (@name); a name without a value fails as in SQL Server.</summary>
        public void Bind(IDictionary<string, object> prm)
        {
            int n = Native.sqlite3_bind_parameter_count(h);
            for(int i = 1; i <= n; i++)
            {
                IntPtr p = Native.sqlite3_bind_parameter_name(h, i);
                string name = p == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(p);
                object v;
                // SQL Server reports an undeclared variable as error 137. Here only the message
                // text is copied, in a SqliteException with no number. The lookup uses the full
                // parameter name, so the dictionary keys must include the leading '@'.
                if(name == null || prm == null || !prm.TryGetValue(name, out v))
                    throw new SqliteException("Must declare the scalar variable \"" + name + "\".");
                BindOne(i, v);
            }
        }

        /// <summary>
        /// A decimal is bound as a double, so digits beyond double precision are lost, unlike SQL
        /// Server's exact decimal. The unsigned types bound as int64 include ushort and uint, but
        /// not ulong, which falls through to the text branch.
        /// </summary>
        void BindOne(int i, object v)
        {
            if(v == null || v is DBNull) Native.sqlite3_bind_null(h, i);
            else if(v is long || v is int || v is short || v is byte || v is sbyte || v is ushort || v is uint) Native.sqlite3_bind_int64(h, i, Convert.ToInt64(v));
            else if(v is bool) Native.sqlite3_bind_int64(h, i, (bool)v ? 1 : 0);
            else if(v is double || v is float || v is decimal) Native.sqlite3_bind_double(h, i, Convert.ToDouble(v));
            else if(v is byte[]) Native.sqlite3_bind_blob(h, i, (byte[])v, ((byte[])v).Length, Native.TRANSIENT);
            else if(v is DateTime) { string s = Values.DateText((DateTime)v); Native.sqlite3_bind_text16(h, i, s, s.Length * 2, Native.TRANSIENT); }
            else { string s = v.ToString(); Native.sqlite3_bind_text16(h, i, s, s.Length * 2, Native.TRANSIENT); }
        }

        public bool Step()
        {
            int rc = Native.sqlite3_step(h);
            if(rc == Native.ROW) return true;
            if(rc == Native.DONE) return false;
            throw new SqliteException(db.Error);
        }

        public object[] Row()
        {
            int n = ColumnCount;
            object[] r = new object[n];
            for(int i = 0; i < n; i++)
            {
                switch(Native.sqlite3_column_type(h, i))
                {
                    case Native.INTEGER: r[i] = Native.sqlite3_column_int64(h, i); break;
                    case Native.FLOAT: r[i] = Native.sqlite3_column_double(h, i); break;
                    case Native.TEXT:
                        {
                            IntPtr p = Native.sqlite3_column_text16(h, i);
                            r[i] = Marshal.PtrToStringUni(p, Native.sqlite3_column_bytes16(h, i) / 2);
                            break;
                        }
                    case Native.BLOB:
                        {
                            IntPtr p = Native.sqlite3_column_blob(h, i);
                            byte[] b = new byte[Native.sqlite3_column_bytes(h, i)];
                            if(b.Length > 0) Marshal.Copy(p, b, 0, b.Length);
                            r[i] = b;
                            break;
                        }
                    default: r[i] = null; break;
                }
            }
            return r;
        }

        public void Dispose()
        {
            if(h != IntPtr.Zero) Native.sqlite3_finalize(h);
            h = IntPtr.Zero;
        }
    }
}
