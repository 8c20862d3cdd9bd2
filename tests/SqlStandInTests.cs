using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LitesNaviCommon;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>Starts the SQL Server stand-in (bin/SqlServerStandIn.exe) on a free port with a temporary data folder;
    /// LitesNavi and LitesNaviCloud are created from bin/Schema/Local.sql and Cloud.sql on first use.</summary>
    public sealed class SqlStandIn : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Each instance gets its own data folder, which Dispose deletes.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "sqlstandin_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Server has the "host,port" form that SQL Server connection strings use.
        /// </summary>
        public readonly string Server;

        public SqlStandIn()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --data \"{2}\" --schema LitesNavi=\"{3}\" --schema LitesNaviCloud=\"{4}\"",
                Path.Combine(bin, "SqlServerStandIn.exe"), port, data, Path.Combine(bin, "Schema", "Local.sql"), Path.Combine(bin, "Schema", "Cloud.sql")))
            { UseShellExecute = false, RedirectStandardOutput = true });
            string line;
            // A null line means stdout has closed because the process has ended, so the loop
            // throws instead of waiting for ever.
            while ((line = process.StandardOutput.ReadLine()) != "ready")
                if (line == null) throw new InvalidOperationException("SQL Server stand-in did not start");
            Server = "127.0.0.1," + port;
        }

        /// <summary>
        /// Every connection logs in as sa with the fixed password.
        /// </summary>
        public string ConnectionString(string db) { return class_SQL.str_SQL_Server_ConnectionString(Server, db, "sa", "pw"); }
        public string Local { get { return ConnectionString("LitesNavi"); } }
        public string Cloud { get { return ConnectionString("LitesNaviCloud"); } }

        public void Dispose()
        {
            // Pooled connections are closed before the server goes away.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            // An IOException while deleting the data folder is ignored.
            try { Directory.Delete(data, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The collection definition makes xUnit build one SqlStandIn and pass it to every class marked
    /// [Collection("SqlStandIn")].
    /// </summary>
    [CollectionDefinition("SqlStandIn")]
    public class SqlStandInCollection : ICollectionFixture<SqlStandIn> { }

    /// <summary>V1 class_SQL, V2 class_SQL_Tran, C6 class_LitesNavi_Cloud_SQL against the SQL Server stand-in.</summary>
    [Collection("SqlStandIn")]
    public class SqlStandInTests
    {
        readonly SqlStandIn db;
        public SqlStandInTests(SqlStandIn f) { db = f; }

        [Fact]
        public void ClassSql_InsertUpdateWithOutput_Select_OneCell_BadStatement()
        {
            var sql = new class_SQL(db.Local);
            var when = new DateTime(2024, 4, 1, 10, 20, 30);
            // Insert_Update queues a column, a value and a type; Insert_Update_from with only a
            // table name then inserts them.
            sql.Insert_Update("更新日", when, SqlDbType.DateTime);
            sql.Insert_Update("更新カウンタ", 0, SqlDbType.SmallInt);
            sql.Insert_Update("削除区分", "0", SqlDbType.Char);
            sql.Insert_Update("年度ID", 901, SqlDbType.Int);
            sql.Insert_Update("年度名称", 2024, SqlDbType.Char);
            // Null with no type is stored as DBNull (checked at 324).
            sql.Insert_Update("年度To", null);
            Assert.True(sql.Insert_Update_from("年度M"));
            // output inserted.*: the row as stored, with the declared types
            int columns = sql.cls_dttb_Result.Columns.Count;
            DataRow r = sql.cls_dttb_Result.Rows[0];
            Assert.Equal(when, r["更新日"]);
            Assert.Equal((short)0, r["更新カウンタ"]);
            Assert.Equal(901, r["年度ID"]);
            // The char column comes back padded, so it is trimmed; the int 2024 was stored as
            // text.
            Assert.Equal("2024", r["年度名称"].ToString().TrimEnd());
            Assert.Equal(DBNull.Value, r["年度To"]);

            // update: output deleted.*, inserted.* gives both halves; a Udt value is written as SQL
            sql.Insert_Update("更新カウンタ", "更新カウンタ + 1", SqlDbType.Udt);
            // A Udt value goes into the SQL as written, so the counter moves from 0 to 1 (checked
            // at 334).
            sql.Insert_Update("年度名称", "2025", SqlDbType.NVarChar);
            // With a where clause, Insert_Update_from updates instead of inserting.
            Assert.True(sql.Insert_Update_from("年度M", "年度ＩＤ = 901"));
            DataTable t = sql.cls_dttb_Result;
            // The result has the deleted columns first and then the inserted ones, duplicate names
            // suffixed "1": 年度名称 holds the old 2024 and 年度名称1 the new 2025.
            Assert.Equal(2 * columns, t.Columns.Count);
            Assert.Equal("2024", t.Rows[0]["年度名称"].ToString().TrimEnd());
            Assert.Equal("2025", t.Rows[0]["年度名称1"].ToString().TrimEnd());
            Assert.Equal((short)1, t.Rows[0]["更新カウンタ1"]);

            // {0} is filled from the arguments; the result is nullable, as .Value at 373 shows.
            Assert.Equal(1, sql.SQL_Result_OneCell<int>("select count(*) from 年度M where 年度ID = {0}", 901));
            Assert.Equal("2025", sql.SQL_Result_OneCell2<string>(null, "select rtrim(年度名称) from 年度M where 年度ID = 901"));
            Assert.IsType<DateTime>(sql.SQL_Result_OneCell("select getdate()"));
            Assert.Equal(when, sql.dttb_SQL_Select("select * from 年度M where 年度ID = 901").Rows[0]["更新日"]);
            // p_str_Error stays null after successful calls.
            Assert.Null(sql.p_str_Error);

            // the reset drops values and types with the columns; identity insert runs twice on one editor
            sql.Insert_Update("年度ID", 903, SqlDbType.Int);
            // After the reset only 902 is queued, so the inserted row holds 902.
            sql.Insert_Update_ReSet();
            sql.Insert_Update("年度ID", 902, SqlDbType.Int);
            Assert.True(sql.Insert_Update_from("年度M"));
            Assert.Equal(902, sql.cls_dttb_Result.Rows[0]["年度ID"]);
            // The editor is opened on a query with no rows; each IDENTITY_INSERT call returns 0,
            // so their sum is 0.
            using (var edit = new class_SQL.class_EditInterface(sql, "select * from 年度M where 年度ID = 0"))
                Assert.Equal(0, edit.IDENTITY_INSERT("年度M") + edit.IDENTITY_INSERT("年度M"));

            // A failing select returns null and puts the server message in p_str_Error.
            Assert.Null(sql.dttb_SQL_Select("select * from 無いテーブル"));
            Assert.StartsWith("Invalid object name '無いテーブル'.", sql.p_str_Error);
            // bol_SQL returns false on failure and sets p_str_Error.
            Assert.False(sql.bol_SQL("exec SSP_AddUser 'LITESNAVI', 'LITESNAVI', 'LITESNAVI'"));
            Assert.StartsWith("Could not find stored procedure 'SSP_AddUser'.", sql.p_str_Error);

            // backup with no path: <desktop>/LitesNavi.bak; a restore brings back the rows as they were
            string desk0 = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR"), desk = SysIo.TempDir();
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk);
            try
            {
                Assert.True(sql.bol_BackUp());
                Assert.True(sql.bol_SQL("delete from 年度M where 年度ID = 901"));
                // The restore brings back row 901, which was deleted just before.
                Assert.True(sql.bol_Restore(Path.Combine(desk, "LitesNavi.bak")));
                Assert.Equal(1, sql.SQL_Result_OneCell<int>("select count(*) from 年度M where 年度ID = 901"));
            }
            finally { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk0); Directory.Delete(desk, true); }
        }

        [Fact]
        public void ClassSqlTran_CommitKeeps_RollbackAndDisposeDiscard()
        {
            var sql = new class_SQL(db.Local);
            // count covers only 911–913, the ids this test uses.
            Func<int> count = () => sql.SQL_Result_OneCell<int>("select count(*) from 年度M where 年度ID between 911 and 913").Value;
            using (var tr = new class_SQL_Tran(db.Local))
            {
                tr.Insert_Update("年度ID", 911, SqlDbType.Int);
                Assert.True(tr.Insert_Update_from("年度M"));
                Assert.Equal(911, tr.cls_dttb_Result.Rows[0]["年度ID"]);
                // A select inside the transaction sees its own uncommitted row, yet disposing
                // without Commit discards it.
                Assert.Equal(1, tr.dttb_SQL_Select("select * from 年度M where 年度ID = 911").Rows.Count);
            }
            Assert.Equal(0, count());

            var rolled = new class_SQL_Tran(db.Local);
            Assert.True(rolled.bol_SQL("insert into 年度M (年度ID) values (912)"));
            // An explicit Rollback discards the insert, leaving the count at 0.
            rolled.Rollback();
            Assert.Equal(0, count());

            var kept = new class_SQL_Tran(db.Local);
            kept.Insert_Update("年度ID", 913, SqlDbType.Int);
            Assert.True(kept.Insert_Update_from("年度M"));
            // Commit returns true and 913 stays, so the count is 1.
            Assert.True(kept.Commit());
            Assert.Equal(1, count());

            // a failed statement marks the transaction; later statements are skipped and Commit keeps nothing
            var failed = new class_SQL_Tran(db.Local);
            // 912 inserts, since its earlier insert was rolled back; 913 then clashes with the
            // committed row.
            Assert.True(failed.bol_SQL("insert into 年度M (年度ID) values (912)"));
            Assert.False(failed.bol_SQL("insert into 年度M (年度ID) values (913)"));
            Assert.Contains("PRIMARY KEY", failed.p_str_Error);
            // After the failure, later statements return false and Commit returns false, so 912 is
            // gone too and the count stays 1.
            Assert.False(failed.bol_SQL("insert into 年度M (年度ID) values (914)"));
            Assert.False(failed.Commit());
            Assert.Equal(1, count());
        }

        [Fact]
        public void CloudSql_UpdateWritesDbLogWithPkAndColumnLogs()
        {
            // On update, the cloud class also writes log rows to t_db_log, t_db_pk_log and
            // t_db_ntext_log.
            var cloud = new class_LitesNavi_Cloud_SQL(db.Cloud);
            cloud.Insert_Update("censno", "T000001", SqlDbType.NVarChar);
            cloud.Insert_Update("user_company_code", "CO1", SqlDbType.NVarChar);
            Assert.True(cloud.Insert_Update_from("m_user"));
            cloud.Insert_Update("user_company_code", "CO2", SqlDbType.NVarChar);
            Assert.True(cloud.Insert_Update_from("m_user", "censno = 'T000001'"));
            Assert.Equal("CO2", cloud.SQL_Result_OneCell2<string>(null, "select user_company_code from m_user where censno = 'T000001'"));

            // The newest log row for m_user belongs to the update just made.
            DataRow log = cloud.dttb_SQL_Select("select top 1 * from t_db_log where table_name = 'm_user' order by db_log_id desc").Rows[0];
            Assert.Equal("update", log["instruction"]);
            // updated_by holds the current user name that class_InformationGet reports.
            Assert.Equal(class_InformationGet.p_str_Get_UserName, log["updated_by"]);
            Assert.IsType<DateTime>(log["created"]);
            // db_log_id is read as a long, and the child log tables are joined on it.
            long id = (long)log["db_log_id"];
            // The primary-key log holds the key column name and its value for the updated row.
            DataTable pk = cloud.dttb_SQL_Select("select column_name, pk_value from t_db_pk_log where db_log_id = {0}", id);
            Assert.Equal("censno", pk.Rows[0]["column_name"]);
            Assert.Equal("T000001", pk.Rows[0]["pk_value"]);
            DataTable cols = cloud.dttb_SQL_Select("select column_name, ntext_value from t_db_ntext_log where db_log_id = {0}", id);
            Assert.Equal("user_company_code CO2", cols.Rows[0]["column_name"] + " " + cols.Rows[0]["ntext_value"]);   // 新しい値
            cloud.Insert_Update("user_company_code", "CO2", SqlDbType.NVarChar);      // 変わらない列は記録しない
            Assert.True(cloud.Insert_Update_from("m_user", "censno = 'T000001'"));
            using (var tr = new class_LitesNavi_Cloud_SQL_Tran(db.Cloud))
            {
                tr.Insert_Update("user_company_code", "CO3", SqlDbType.NVarChar);
                Assert.True(tr.Insert_Update_from("m_user", "censno = 'T000001'"));
                tr.Insert_Update("user_company_code", "CO3", SqlDbType.NVarChar);
                Assert.True(tr.Insert_Update_from("m_user", "censno = 'T000001'"));
                Assert.True(tr.Commit());
            }
            DataTable later = cloud.dttb_SQL_Select("select ntext_value from t_db_ntext_log where db_log_id > {0}", id);
            // Only one column log row follows id, for the change to CO3; the unchanged writes at
            // 426 and 432 added none.
            Assert.Equal("1 CO3", later.Rows.Count + " " + later.Rows[0][0]);
            using (var tr = new class_LitesNavi_Cloud_SQL_Tran(db.Cloud))
            {
                tr.Insert_Update("user_company_code", null, SqlDbType.NVarChar);       // null の列
                // A null value with a type writes NULL to the column.
                Assert.True(tr.Insert_Update_from("m_user", "censno = 'T000001'"));
                Assert.True(tr.Commit());
            }
            // SQL_Result_OneCell returns DBNull.Value, not null, for a NULL cell.
            Assert.Equal(DBNull.Value, cloud.SQL_Result_OneCell("select user_company_code from m_user where censno = 'T000001'"));
        }
    }
}
