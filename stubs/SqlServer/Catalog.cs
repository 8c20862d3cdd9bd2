// Stand-in for Microsoft SQL Server: the database catalog (tables, columns, keys, identities, names as declared) read
// from SQLite, and the SQL Server catalog views (sys.*, sysobjects, INFORMATION_SCHEMA) materialised from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    class ColMeta
    {
        public string Name, Orig, Decl;
        public bool NotNull, Identity;
        public int Pk, Id;
        public long Seed = 1, Incr = 1;
        public SqlType Type { get { return SqlType.FromDecl(Decl) ?? SqlType.Of(Kind.NVarChar, -1, "sql_variant"); } }
    }

    class TableMeta
    {
        public string Name, Orig, Sql;
        public bool View;
        public int Id;
        public List<ColMeta> Cols = new List<ColMeta>();
        public ColMeta Col(string name)
        {
            string f = Values.Fold(Values.Ident(name));
            return Cols.FirstOrDefault(c => Values.Fold(c.Name) == f);
        }
    }

    class IndexMeta
    {
        public string Name, Table;
        public bool Unique, Primary;
        public int Id;
        public List<string> Cols = new List<string>();
        public List<bool> Desc = new List<bool>();
    }

    class Catalog
    {
        public const string SideTables =
            "CREATE TABLE IF NOT EXISTS _tsql_names(kind TEXT, tbl TEXT, name TEXT, orig TEXT, PRIMARY KEY(kind, tbl, name));" +
            "CREATE TABLE IF NOT EXISTS _tsql_identity(tbl TEXT, col TEXT, seed INTEGER, incr INTEGER, last INTEGER, PRIMARY KEY(tbl));";

        public long Version;
        public Dictionary<string, TableMeta> Tables = new Dictionary<string, TableMeta>();
        public List<IndexMeta> Indexes = new List<IndexMeta>();
        HashSet<string> textCols = new HashSet<string>();

        static readonly Dictionary<string, Catalog> cache = new Dictionary<string, Catalog>();

        public static string Key(string name) { return Values.Fold(Values.Ident(name)); }

        public TableMeta Table(string name)
        {
            TableMeta t;
            return Tables.TryGetValue(Key(name), out t) ? t : null;
        }

        public bool IsTextColumn(string col) { return textCols.Contains(Key(col)); }

        public static void Forget(string path) { lock(cache) cache.Remove(path); }

        /// <summary>The catalog of the database, reloaded when its schema version changed.</summary>
        public static Catalog Get(SqliteDb db)
        {
            long v = Convert.ToInt64(db.Scalar("PRAGMA schema_version"));
            lock(cache)
            {
                Catalog c;
                if(cache.TryGetValue(db.Path, out c) && c.Version == v) return c;
            }
            Catalog n = Load(db);
            n.Version = v;
            lock(cache) cache[db.Path] = n;
            return n;
        }

        static Catalog Load(SqliteDb db)
        {
            Catalog c = new Catalog();
            Dictionary<string, string> orig = new Dictionary<string, string>();
            foreach(object[] r in db.Rows("SELECT kind, tbl, name, orig FROM _tsql_names"))
                orig[r[0] + "\u0001" + r[1] + "\u0001" + r[2]] = (string)r[3];
            Dictionary<string, object[]> ident = new Dictionary<string, object[]>();
            foreach(object[] r in db.Rows("SELECT tbl, col, seed, incr FROM _tsql_identity"))
                ident[(string)r[0]] = r;
            Func<string, string, string, string> O = (k, t, n) =>
            {
                string o;
                return orig.TryGetValue(k + "\u0001" + Key(t) + "\u0001" + Key(n), out o) ? o : n;
            };
            foreach(object[] r in db.Rows("SELECT type, name, rowid, sql FROM sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE '\\_tsql\\_%' ESCAPE '\\' ORDER BY rowid"))
            {
                TableMeta t = new TableMeta { Name = (string)r[1], View = (string)r[0] == "view", Id = 1000 + (int)(long)r[2] * 16, Sql = (string)r[3] };
                t.Orig = O("T", t.Name, t.Name);
                object[] id;
                ident.TryGetValue(Key(t.Name), out id);
                foreach(object[] col in db.Rows("PRAGMA table_info(" + TSql.Quote(t.Name) + ")"))
                {
                    ColMeta m = new ColMeta { Id = (int)(long)col[0] + 1, Name = (string)col[1], Decl = col[2] as string, NotNull = (long)col[3] != 0, Pk = (int)(long)col[5] };
                    m.Orig = O("C", t.Name, m.Name);
                    if(id != null && Key((string)id[1]) == Key(m.Name)) { m.Identity = true; m.Seed = (long)id[2]; m.Incr = (long)id[3]; m.NotNull = true; }
                    t.Cols.Add(m);
                    SqlType ty = SqlType.FromDecl(m.Decl);
                    if(ty != null && (ty.Kind == Kind.NVarChar || ty.Kind == Kind.NChar || ty.Kind == Kind.NText)) c.textCols.Add(Key(m.Name));
                }
                c.Tables[Key(t.Name)] = t;
            }
            foreach(TableMeta t in c.Tables.Values.Where(x => !x.View))
            {
                int no = 2;
                List<ColMeta> pk = t.Cols.Where(x => x.Pk > 0).OrderBy(x => x.Pk).ToList();
                if(pk.Count > 0)
                {
                    IndexMeta pi = new IndexMeta { Name = PkName(t, db), Table = t.Name, Unique = true, Primary = true, Id = 1 };
                    foreach(ColMeta m in pk) { pi.Cols.Add(m.Name); pi.Desc.Add(false); }
                    c.Indexes.Add(pi);
                }
                foreach(object[] r in db.Rows("PRAGMA index_list(" + TSql.Quote(t.Name) + ")"))
                {
                    if((string)r[3] == "pk") continue;
                    string name = (string)r[1];
                    IndexMeta ix = new IndexMeta { Name = name.StartsWith("sqlite_autoindex_") ? "UQ_" + t.Name + "_" + no : O("I", t.Name, name), Table = t.Name, Unique = (long)r[2] != 0, Id = no++ };
                    foreach(object[] k in db.Rows("PRAGMA index_xinfo(" + TSql.Quote(name) + ")"))
                        if((long)k[5] != 0 && k[2] != null) { ix.Cols.Add((string)k[2]); ix.Desc.Add((long)k[3] != 0); }
                    c.Indexes.Add(ix);
                }
            }
            return c;
        }

        // the name given in "CONSTRAINT [name] PRIMARY KEY", else PK_table
        static string PkName(TableMeta t, SqliteDb db)
        {
            List<Tok> k = TSql.Lex(t.Sql ?? "");
            for(int i = 0; i + 2 < k.Count; i++)
                if(k[i].Is("CONSTRAINT") && k[i + 2].Is("PRIMARY")) return k[i + 1].T;
            return "PK_" + t.Orig;
        }

        // ---------------------------------------------------------------- catalog views
        static int TypeId(SqlType t, string decl)
        {
            string n = (decl ?? "").Split('(')[0].Trim().ToLowerInvariant();
            switch(n)
            {
                case "image": return 34; case "text": return 35; case "uniqueidentifier": return 36; case "date": return 40;
                case "tinyint": return 48; case "smallint": return 52; case "int": case "integer": return 56; case "smalldatetime": return 58;
                case "real": return 59; case "money": return 60; case "datetime": return 61; case "float": return 62; case "ntext": return 99;
                case "bit": return 104; case "decimal": return 106; case "numeric": return 108; case "smallmoney": return 122; case "bigint": return 127;
                case "varbinary": return 165; case "varchar": return 167; case "binary": return 173; case "char": return 175; case "timestamp": return 189;
                case "nvarchar": case "sysname": return 231; case "nchar": return 239; case "xml": return 241; case "datetime2": return 42;
                default: return 231;
            }
        }

        static string TypeName(string decl) { return (decl ?? "sql_variant").Split('(')[0].Trim().ToLowerInvariant(); }

        static int MaxLength(ColMeta c)
        {
            SqlType t = c.Type;
            string n = TypeName(c.Decl);
            switch(t.Kind)
            {
                case Kind.Int: return t.Size;
                case Kind.Bit: return 1;
                case Kind.Float: return 8;
                case Kind.DateTime: return n == "date" ? 3 : n == "smalldatetime" ? 4 : 8;
                case Kind.Decimal: return t.Prec <= 9 ? 5 : t.Prec <= 19 ? 9 : t.Prec <= 28 ? 13 : 17;
                case Kind.Money: return n == "smallmoney" ? 4 : 8;
                case Kind.NText: case Kind.Image: return 16;
                case Kind.VarBinary: return t.Size;
                default:
                    if(t.Size < 0) return -1;
                    return n == "varchar" || n == "char" ? t.Size : t.Size * 2;
            }
        }

        static readonly Dictionary<string, string> views = new Dictionary<string, string>
        {
            {"sys_objects", "name nvarchar(128), object_id int, principal_id int, schema_id int, parent_object_id int, type char(2), type_desc nvarchar(60), create_date datetime, modify_date datetime, is_ms_shipped bit, is_published bit, is_schema_published bit"},
            {"sys_columns", "object_id int, name nvarchar(128), column_id int, system_type_id tinyint, user_type_id int, max_length smallint, precision tinyint, scale tinyint, collation_name nvarchar(128), is_nullable bit, is_ansi_padded bit, is_rowguidcol bit, is_identity bit, is_computed bit, is_filestream bit, is_replicated bit, default_object_id int, rule_object_id int, is_sparse bit, is_column_set bit"},
            {"sys_types", "name nvarchar(128), system_type_id tinyint, user_type_id int, schema_id int, principal_id int, max_length smallint, precision tinyint, scale tinyint, collation_name nvarchar(128), is_nullable bit, is_user_defined bit, is_assembly_type bit, default_object_id int, rule_object_id int, is_table_type bit"},
            {"sys_indexes", "object_id int, name nvarchar(128), index_id int, type tinyint, type_desc nvarchar(60), is_unique bit, data_space_id int, ignore_dup_key bit, is_primary_key bit, is_unique_constraint bit, fill_factor tinyint, is_padded bit, is_disabled bit, is_hypothetical bit, allow_row_locks bit, allow_page_locks bit, has_filter bit"},
            {"sys_index_columns", "object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, partition_ordinal tinyint, is_descending_key bit, is_included_column bit"},
            {"sys_schemas", "name nvarchar(128), schema_id int, principal_id int"},
            {"sys_extended_properties", "class tinyint, class_desc nvarchar(60), major_id int, minor_id int, name nvarchar(128), value nvarchar(4000)"},
            {"sys_sql_modules", "object_id int, definition nvarchar(max), uses_ansi_nulls bit, uses_quoted_identifier bit, is_schema_bound bit"},
            {"sys_databases", "name nvarchar(128), database_id int, create_date datetime, compatibility_level tinyint, collation_name nvarchar(128), state tinyint, state_desc nvarchar(60), user_access tinyint, user_access_desc nvarchar(60)"},
            {"sysobjects", "name nvarchar(128), id int, xtype char(2), uid smallint, info smallint, status int, base_schema_ver int, replinfo int, parent_obj int, crdate datetime, ftcatid smallint, schema_ver int, stats_schema_ver int, type char(2), userstat smallint, sysstat smallint, indexdel smallint, refdate datetime, version int, deltrig int, instrig int, updtrig int, seltrig int, category int, cache smallint"},
            {"syscolumns", "name nvarchar(128), id int, xtype tinyint, typestat tinyint, xusertype smallint, length smallint, xprec tinyint, xscale tinyint, colid smallint, colorder smallint, autoval varbinary(8000), cdefault int, domain int, number smallint, colstat smallint, status tinyint, type tinyint, usertype smallint, prec smallint, scale int, iscomputed int, isoutparam int, isnullable int, collation nvarchar(128)"},
            {"systypes", "name nvarchar(128), xtype tinyint, status tinyint, xusertype smallint, length smallint, xprec tinyint, xscale tinyint, tdefault int, domain int, uid smallint, reserved smallint, collationid int, usertype smallint, variable bit, allownulls bit, type tinyint, printfmt varchar(255), prec smallint, scale tinyint, collation nvarchar(128)"},
            {"sysindexes", "id int, status int, indid smallint, name nvarchar(128), keycnt smallint, rowcnt bigint"},
            {"sys_dm_exec_requests", "session_id smallint, request_id int, start_time datetime, status nvarchar(30), command nvarchar(32), sql_handle int, database_id smallint, user_id int, blocking_session_id smallint, wait_type nvarchar(60), wait_time int, cpu_time int, total_elapsed_time int, reads bigint, writes bigint, logical_reads bigint"},
            {"sys_dm_exec_sql_text", "sql_handle int, dbid smallint, objectid int, number smallint, encrypted bit, text nvarchar(max)"},
            {"information_schema_tables", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), TABLE_TYPE varchar(10)"},
            {"information_schema_views", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), VIEW_DEFINITION nvarchar(4000), CHECK_OPTION varchar(7), IS_UPDATABLE varchar(2)"},
            {"information_schema_columns", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128), ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int, CHARACTER_OCTET_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_PRECISION_RADIX smallint, NUMERIC_SCALE int, DATETIME_PRECISION smallint, CHARACTER_SET_NAME nvarchar(128), COLLATION_NAME nvarchar(128)"},
            {"information_schema_table_constraints", "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128), CONSTRAINT_NAME nvarchar(128), TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), CONSTRAINT_TYPE varchar(11), IS_DEFERRABLE varchar(2), INITIALLY_DEFERRED varchar(2)"},
            {"information_schema_key_column_usage", "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128), CONSTRAINT_NAME nvarchar(128), TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME nvarchar(128), COLUMN_NAME nvarchar(128), ORDINAL_POSITION int"},
        };

        static readonly Dictionary<string, string> alias = new Dictionary<string, string>
        {
            {"sys_tables", "sys_objects"}, {"sys_views", "sys_objects"}, {"sys_key_constraints", "sys_objects"}, {"sys_triggers", "sys_objects"},
            {"sys_procedures", "sys_objects"}, {"sys_all_objects", "sys_objects"}, {"sys_all_columns", "sys_columns"}, {"sysdatabases", "sys_databases"},
        };

        /// <summary>Creates the catalog views the statement reads as temp tables of this connection.</summary>
        public void Materialize(SqliteDb db, IEnumerable<string> needs, string dbName, Server server)
        {
            // Each catalog view is copied into a temp table when a statement needs it. Later
            // schema or row changes therefore show only after the view is materialized again,
            // whereas SQL Server's catalog views always reflect the current state.
            foreach(string need in needs.Distinct().ToList())
            {
                string v = need.ToLowerInvariant(), src;
                if(!alias.TryGetValue(v, out src)) src = v;
                string cols;
                if(!views.TryGetValue(src, out cols))
                    throw new TSqlError(208, "Invalid object name '" + need.Replace("_", ".") + "'.");
                // The aliased views get the sys.objects columns plus only these few, while
                // sys.tables and sys.views have many more columns in SQL Server.
                if(src == "sys_objects" && v != src)
                    cols += v == "sys_key_constraints" ? ", unique_index_id int, is_system_named bit" : v == "sys_triggers" ? ", parent_id int, is_disabled bit, is_instead_of_trigger bit" : ", lob_data_space_id int";
                string cs = string.Join(", ", cols.Split(',').Select(x =>
                {
                    string[] p = x.Trim().Split(' ');
                    return TSql.Quote(p[0]) + " " + p[1].Replace("(max)", "(-1)") + (TSql.IsTextType(p[1]) ? " COLLATE JCI" : "");
                }));
                db.Exec("DROP TABLE IF EXISTS temp." + TSql.Quote(v) + "; CREATE TEMP TABLE " + TSql.Quote(v) + " (" + cs + ")");
                foreach(object[] r in Rows(v, dbName, server))
                {
                    string sql = "INSERT INTO temp." + TSql.Quote(v) + " VALUES (" + string.Join(",", r.Select((x, i) => "@p" + i)) + ")";
                    Dictionary<string, object> p = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for(int i = 0; i < r.Length; i++) p["@p" + i] = r[i] is bool ? ((bool)r[i] ? 1L : 0L) : r[i];
                    db.Exec(sql, p);
                }
            }
        }

        IEnumerable<object[]> Rows(string v, string dbName, Server server)
        {
            // Every create_date, modify_date, crdate and refdate below is this one fixed value,
            // whereas SQL Server reports when each object was actually created or changed.
            DateTime now = new DateTime(2000, 1, 1);
            IEnumerable<TableMeta> tables = Tables.Values.Where(t => !t.View), views_ = Tables.Values.Where(t => t.View);
            Func<TableMeta, object[]> obj = t => new object[] { t.Orig, t.Id, null, 1, 0, t.View ? "V" : "U", t.View ? "VIEW" : "USER_TABLE", now, now, false, false, false };
            switch(v)
            {
                case "sys_objects":
                case "sys_all_objects":
                    foreach(TableMeta t in Tables.Values) yield return obj(t);
                    foreach(IndexMeta ix in Indexes.Where(x => x.Primary))
                        yield return new object[] { ix.Name, Table(ix.Table).Id + 1, null, 1, Table(ix.Table).Id, "PK", "PRIMARY_KEY_CONSTRAINT", now, now, false, false, false };
                    break;
                case "sys_tables":
                    foreach(TableMeta t in tables) yield return obj(t).Concat(new object[] { 0 }).ToArray();
                    break;
                case "sys_views":
                    foreach(TableMeta t in views_) yield return obj(t).Concat(new object[] { 0 }).ToArray();
                    break;
                case "sys_key_constraints":
                    foreach(IndexMeta ix in Indexes.Where(x => x.Primary))
                        yield return new object[] { ix.Name, Table(ix.Table).Id + 1, null, 1, Table(ix.Table).Id, "PK", "PRIMARY_KEY_CONSTRAINT", now, now, false, false, false, 1, false };
                    break;
                // Triggers and procedures always come out empty here, while SQL Server lists each
                // one defined in the database.
                case "sys_triggers":
                case "sys_procedures":
                    break;
                case "sys_columns":
                case "sys_all_columns":
                    foreach(TableMeta t in Tables.Values)
                        foreach(ColMeta c in t.Cols)
                        {
                            SqlType ty = c.Type;
                            int tid = TypeId(ty, c.Decl);
                            bool text = tid == 35 || tid == 99 || tid == 167 || tid == 175 || tid == 231 || tid == 239;
                            // collation_name is fixed at Japanese_CI_AS for text columns, and
                            // default_object_id is always 0. Column defaults therefore never show,
                            // unlike in SQL Server.
                            yield return new object[] { t.Id, c.Orig, c.Id, tid, tid, MaxLength(c), ty.Kind == Kind.Decimal ? ty.Prec : ty.Kind == Kind.Int ? (ty.Size == 8 ? 19 : ty.Size == 4 ? 10 : ty.Size == 2 ? 5 : 3) : 0,
                                ty.Scale, text ? "Japanese_CI_AS" : null, !c.NotNull && c.Pk == 0, text, false, c.Identity, false, false, false, 0, 0, false, false };
                        }
                    break;
                case "sys_types":
                    foreach(string n in "image text uniqueidentifier date tinyint smallint int smalldatetime real money datetime float ntext bit decimal numeric smallmoney bigint varbinary varchar binary char timestamp nvarchar nchar xml sysname".Split(' '))
                    {
                        ColMeta c = new ColMeta { Decl = n == "varchar" || n == "nvarchar" || n == "varbinary" || n == "char" || n == "nchar" || n == "binary" ? n + "(8000)" : n };
                        int tid = TypeId(c.Type, n);
                        yield return new object[] { n, tid, n == "sysname" ? 256 : tid, 4, null, MaxLength(c), 0, 0, TSql.IsTextType(n) ? "Japanese_CI_AS" : null, true, false, false, 0, 0, false };
                    }
                    break;
                case "sys_indexes":
                    foreach(TableMeta t in tables)
                    {
                        if(!Indexes.Any(x => x.Table == t.Name && x.Primary))
                            yield return new object[] { t.Id, null, 0, 0, "HEAP", false, 1, false, false, false, 0, false, false, false, true, true, false };
                        // is_unique_constraint is always false, even for indexes made from a
                        // UNIQUE constraint (the sqlite_autoindex ones), and every primary key is
                        // reported as clustered. SQL Server sets that flag for such constraints
                        // and also allows nonclustered primary keys.
                        foreach(IndexMeta ix in Indexes.Where(x => x.Table == t.Name))
                            yield return new object[] { t.Id, ix.Name, ix.Id, ix.Primary ? 1 : 2, ix.Primary ? "CLUSTERED" : "NONCLUSTERED", ix.Unique, 1, false, ix.Primary, false, 0, false, false, false, true, true, false };
                    }
                    break;
                case "sys_index_columns":
                    foreach(IndexMeta ix in Indexes)
                    {
                        TableMeta t = Table(ix.Table);
                        for(int i = 0; i < ix.Cols.Count; i++)
                        {
                            ColMeta c = t.Col(ix.Cols[i]);
                            if(c != null) yield return new object[] { t.Id, ix.Id, i + 1, c.Id, i + 1, 0, ix.Desc[i], false };
                        }
                    }
                    break;
                case "sys_schemas":
                    // Only three schemas are listed, and every object reports schema_id 1 (dbo).
                    // SQL Server also has guest and the fixed database-role schemas such as
                    // db_owner.
                    yield return new object[] { "dbo", 1, 1 };
                    yield return new object[] { "sys", 4, 4 };
                    yield return new object[] { "INFORMATION_SCHEMA", 3, 3 };
                    break;
                // Always empty, so no extended property, such as a column description, is ever
                // returned, unlike in SQL Server.
                case "sys_extended_properties":
                    break;
                case "sys_sql_modules":
                    foreach(TableMeta t in views_) yield return new object[] { t.Id, t.Sql, true, true, false };
                    break;
                case "sys_databases":
                case "sysdatabases":
                    {
                        int id = 5;
                        // compatibility_level is fixed at 110 and the collation at Japanese_CI_AS
                        // for every database, whereas SQL Server reports each database's own
                        // settings.
                        foreach(string d in server.Databases())
                            yield return new object[] { d, server.DatabaseId(d), now, 110, "Japanese_CI_AS", 0, "ONLINE", 0, "MULTI_USER" };
                    }
                    break;
                case "sysobjects":
                    foreach(TableMeta t in Tables.Values)
                        yield return new object[] { t.Orig, t.Id, t.View ? "V" : "U", 1, 0, 0, 0, 0, 0, now, 0, 0, 0, t.View ? "V" : "U", 0, 0, 0, now, 0, 0, 0, 0, 0, 0, 0 };
                    foreach(IndexMeta ix in Indexes.Where(x => x.Primary))
                        yield return new object[] { ix.Name, Table(ix.Table).Id + 1, "PK", 1, 0, 0, 0, 0, Table(ix.Table).Id, now, 0, 0, 0, "K", 0, 0, 0, now, 0, 0, 0, 0, 0, 0, 0 };
                    break;
                case "syscolumns":
                    foreach(TableMeta t in Tables.Values)
                        foreach(ColMeta c in t.Cols)
                        {
                            int tid = TypeId(c.Type, c.Decl);
                            SqlType ty = c.Type;
                            yield return new object[] { c.Orig, t.Id, tid, 0, tid, MaxLength(c), ty.Kind == Kind.Decimal ? ty.Prec : 0, ty.Scale, c.Id, c.Id, null, 0, 0, 0, c.Identity ? 1 : 0, 0, tid, tid,
                                ty.Kind == Kind.NVarChar || ty.Kind == Kind.NChar ? ty.Size : ty.Kind == Kind.Decimal ? ty.Prec : MaxLength(c), ty.Scale, 0, 0, c.NotNull || c.Pk > 0 ? 0 : 1, TSql.IsTextType(TypeName(c.Decl)) ? "Japanese_CI_AS" : null };
                        }
                    break;
                case "systypes":
                    foreach(string n in "image text uniqueidentifier date tinyint smallint int smalldatetime real money datetime float ntext bit decimal numeric smallmoney bigint varbinary varchar binary char timestamp nvarchar nchar xml sysname".Split(' '))
                    {
                        ColMeta c = new ColMeta { Decl = n == "varchar" || n == "nvarchar" || n == "varbinary" || n == "char" || n == "nchar" || n == "binary" ? n + "(8000)" : n };
                        int tid = TypeId(c.Type, n);
                        yield return new object[] { n, tid, 0, n == "sysname" ? 256 : tid, MaxLength(c), 0, 0, 0, 0, 4, 0, 0, 0, false, true, 0, null, 0, 0, TSql.IsTextType(n) ? "Japanese_CI_AS" : null };
                    }
                    break;
                case "sysindexes":
                    // keycnt counts the index columns and rowcnt is always 0, whereas SQL Server's
                    // rowcnt holds the row count.
                    foreach(IndexMeta ix in Indexes)
                        yield return new object[] { Table(ix.Table).Id, 0, ix.Id, ix.Name, ix.Cols.Count, 0 };
                    break;
                case "sys_dm_exec_requests":
                    // sql_handle here is the session id as an int, which lets it match
                    // sys_dm_exec_sql_text below. SQL Server's sql_handle is a varbinary token.
                    foreach(Server.Request q in server.Requests())
                        yield return new object[] { q.Spid, 0, q.Start, "running", q.Command, q.Spid, server.DatabaseId(q.Database), 1, 0, null, 0, 0, (int)(DateTime.Now - q.Start).TotalMilliseconds, 0, 0, 0 };
                    break;
                case "sys_dm_exec_sql_text":
                    // In SQL Server, sys.dm_exec_sql_text is a function that takes a handle. Here
                    // it is a table with one row per current request, keyed by the session id in
                    // sql_handle.
                    foreach(Server.Request q in server.Requests())
                        yield return new object[] { q.Spid, server.DatabaseId(q.Database), null, 1, false, q.Text };
                    break;
                case "information_schema_tables":
                    foreach(TableMeta t in Tables.Values) yield return new object[] { dbName, "dbo", t.Orig, t.View ? "VIEW" : "BASE TABLE" };
                    break;
                case "information_schema_views":
                    foreach(TableMeta t in views_) yield return new object[] { dbName, "dbo", t.Orig, t.Sql, "NONE", "NO" };
                    break;
                case "information_schema_columns":
                    foreach(TableMeta t in Tables.Values)
                        foreach(ColMeta c in t.Cols)
                        {
                            SqlType ty = c.Type;
                            string tn = TypeName(c.Decl);
                            bool text = TSql.IsTextType(tn);
                            // COLUMN_DEFAULT is always null, and DATETIME_PRECISION is 3 for every
                            // date or time column. SQL Server reports the default's text and gives
                            // date and smalldatetime a precision of 0.
                            yield return new object[] { dbName, "dbo", t.Orig, c.Orig, c.Id, null, c.NotNull || c.Pk > 0 ? "NO" : "YES", tn,
                                text ? (object)(ty.Size < 0 ? -1 : ty.Size) : null, text ? (object)(ty.Size < 0 ? -1 : MaxLength(c)) : null,
                                ty.Kind == Kind.Int ? (object)(ty.Size == 8 ? 19 : ty.Size == 4 ? 10 : ty.Size == 2 ? 5 : 3) : ty.Kind == Kind.Decimal ? (object)ty.Prec : null,
                                ty.Kind == Kind.Int || ty.Kind == Kind.Decimal ? (object)10 : null, ty.Kind == Kind.Int ? (object)0 : ty.Kind == Kind.Decimal ? (object)ty.Scale : null,
                                ty.Kind == Kind.DateTime ? (object)3 : null, text ? "UNICODE" : null, text ? "Japanese_CI_AS" : null };
                        }
                    break;
                case "information_schema_table_constraints":
                    foreach(IndexMeta ix in Indexes.Where(x => x.Primary))
                        yield return new object[] { dbName, "dbo", ix.Name, dbName, "dbo", Table(ix.Table).Orig, "PRIMARY KEY", "NO", "NO" };
                    break;
                case "information_schema_key_column_usage":
                    foreach(IndexMeta ix in Indexes.Where(x => x.Primary))
                        for(int i = 0; i < ix.Cols.Count; i++)
                            yield return new object[] { dbName, "dbo", ix.Name, dbName, "dbo", Table(ix.Table).Orig, Table(ix.Table).Col(ix.Cols[i]).Orig, i + 1 };
                    break;
            }
        }
    }
}
