// Stand-in for Microsoft SQL Server: the databases (one SQLite file per database name in the data folder), their
// creation from the --schema scripts, and whole-database operations (BACKUP, RESTORE, DBCC CHECKDB).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    class Server
    {
        public readonly string DataDir;
        public readonly string Name = Environment.MachineName;
        readonly Dictionary<string, string> schemas = new Dictionary<string, string>();
        readonly Dictionary<string, int> open = new Dictionary<string, int>();
        // Handles closed by a session stay open for the next one: a fresh handle parses the schema again and has its
        // functions compiled anew.
        readonly Dictionary<string, Stack<SqliteDb>> idle = new Dictionary<string, Stack<SqliteDb>>();
        readonly List<string> names = new List<string> { "master" };
        readonly object lk = new object();

        public Server(string dataDir, IDictionary<string, string> schemaFiles)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            foreach(KeyValuePair<string, string> kv in schemaFiles)
            {
                schemas[Catalog.Key(kv.Key)] = Path.GetFullPath(kv.Value);
                Seen(kv.Key);
            }
        }

        public class Request { public int Spid; public DateTime Start; public string Database, Text, Command; }
        readonly Dictionary<int, Request> requests = new Dictionary<int, Request>();
        int spid = 50;

        public int NextSpid() { lock(lk) return ++spid; }
        public void Begin(int id, string db, string text, string command) { lock(lk) requests[id] = new Request { Spid = id, Start = DateTime.Now, Database = db, Text = text, Command = command }; }
        public void End(int id) { lock(lk) requests.Remove(id); }
        public List<Request> Requests() { lock(lk) return requests.Values.ToList(); }

        public string FileOf(string db) { return Path.Combine(DataDir, Catalog.Key(db) + ".db"); }

        void Seen(string db)
        {
            lock(lk) if(!names.Any(n => Catalog.Key(n) == Catalog.Key(db))) names.Add(db);
        }

        public IEnumerable<string> Databases()
        {
            lock(lk)
            {
                foreach(string f in Directory.GetFiles(DataDir, "*.db"))
                    if(!names.Any(n => Catalog.Key(n) == Path.GetFileNameWithoutExtension(f))) names.Add(Path.GetFileNameWithoutExtension(f));
                return names.ToList();
            }
        }

        public int DatabaseId(string db)
        {
            List<string> all = Databases().ToList();
            int i = all.FindIndex(n => Catalog.Key(n) == Catalog.Key(db));
            // A name that is not in the list gives 1, the id of master, unlike SQL Server, where
            // DB_ID of a database that does not exist gives NULL.
            return i <= 0 ? 1 : i + 4;
        }

        /// <summary>Opens a database, creating it (from its schema script, if one is mapped) on first use.</summary>
        public SqliteDb Open(string db)
        {
            string path = FileOf(db);
            string key = Catalog.Key(db);
            Stack<SqliteDb> st;
            lock(lk)
            {
                // A database whose file is missing is created here on first use, whereas SQL
                // Server refuses a login or USE for a database that does not exist, with error
                // 4060 or 911.
                if(!File.Exists(path)) { Drop(key); Create(db, path); }
                int n;
                open.TryGetValue(key, out n);
                open[key] = n + 1;
                if(idle.TryGetValue(key, out st) && st.Count > 0) return st.Pop();
            }
            Seen(db);
            try { return new SqliteDb(path); }
            catch { lock(lk) open[key]--; throw; }
        }

        public void Close(string db, SqliteDb s)
        {
            string key = Catalog.Key(db);
            lock(lk)
            {
                open[key]--;
                if(s.InTransaction) { s.Dispose(); return; }
                Stack<SqliteDb> st;
                if(!idle.TryGetValue(key, out st)) idle[key] = st = new Stack<SqliteDb>();
                st.Push(s);
            }
        }

        /// <summary>Closes the idle handles of a database whose file is replaced.</summary>
        void Drop(string key)
        {
            Stack<SqliteDb> st;
            if(idle.TryGetValue(key, out st)) while(st.Count > 0) st.Pop().Dispose();
        }

        void Create(string db, string path)
        {
            string tmp = path + ".new";
            if(File.Exists(tmp)) File.Delete(tmp);
            using(SqliteDb s = new SqliteDb(tmp))
            {
                s.Exec(Catalog.SideTables);
                string script;
                if(schemas.TryGetValue(Catalog.Key(db), out script))
                {
                    Executor ex = new Executor(this, db, s);
                    s.Exec("BEGIN");
                    foreach(string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        if(batch.Trim().Length == 0) continue;
                        try { ex.Batch(batch, null, new NullSink()); }
                        catch(TSqlError e)
                        {
                            s.Exec("ROLLBACK");
                            Console.Error.WriteLine("schema " + script + ": " + e.Message + "\n" + batch.Trim());
                            throw new TSqlError(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed. (schema script: " + e.Message + ")", 1, 11);
                        }
                    }
                    s.Exec("COMMIT");
                }
            }
            File.Move(tmp, path);
        }

        /// <summary>BACKUP DATABASE: a consistent copy of the database file.</summary>
        public long Backup(string db, string path)
        {
            path = path.Replace('\\', '/');   // SQLite opens the file itself: a Windows path's separators become this host's
            SqliteDb s = Open(db);
            try
            {
                // An existing file at the path is deleted and replaced, unlike SQL Server, whose
                // BACKUP appends a new backup set to existing media unless WITH INIT or FORMAT is
                // given; the copy written is a SQLite file, not SQL Server backup media.
                if(File.Exists(path)) File.Delete(path);
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if(!Directory.Exists(dir))
                    throw new TSqlError(3201, "Cannot open backup device '" + path + "'. Operating system error 3(The system cannot find the path specified.).");
                s.Exec("VACUUM INTO @p", new Dictionary<string, object> { { "@p", path } });
                return Convert.ToInt64(s.Scalar("PRAGMA page_count"));
            }
            finally { Close(db, s); }
        }

        /// <summary>RESTORE DATABASE ... WITH REPLACE: the backup file becomes the database.</summary>
        public long Restore(string db, string path)
        {
            if(!File.Exists(path))
                throw new TSqlError(3201, "Cannot open backup device '" + path + "'. Operating system error 2(The system cannot find the file specified.).");
            byte[] head = new byte[16];
            using(FileStream f = File.OpenRead(path)) f.Read(head, 0, 16);
            if(System.Text.Encoding.ASCII.GetString(head) != "SQLite format 3\0")
                throw new TSqlError(3241, "The media family on device '" + path + "' is incorrectly formed. SQL Server cannot process this media family.");
            string key = Catalog.Key(db), file = FileOf(db);
            lock(lk)
            {
                int n;
                if(open.TryGetValue(key, out n) && n > 0)
                    throw new TSqlError(3101, "Exclusive access could not be obtained because the database is in use.");
                Drop(key);
                // The backup always replaces the database, as if WITH REPLACE were given, and no
                // other RESTORE options are applied.
                File.Copy(path, file, true);
                if(File.Exists(file + "-journal")) File.Delete(file + "-journal");
                Catalog.Forget(file);
            }
            Seen(db);
            using(SqliteDb s = new SqliteDb(file)) return Convert.ToInt64(s.Scalar("PRAGMA page_count"));
        }

        /// <summary>DBCC CHECKDB: SQLite's integrity check, one text per problem.</summary>
        public List<string> Check(string db)
        {
            SqliteDb s = Open(db);
            try
            {
                return s.Rows("PRAGMA integrity_check").Select(r => (string)r[0]).Where(x => x != "ok").ToList();
            }
            finally { Close(db, s); }
        }
    }
}
