// LitesNaviCommon C2 connection strings, C7 master data, C8 class_LitesNavi, C9 DB maintenance, C10 attachment paths,
// C11 exports on the sample installation (SampleFixture). Each test puts back the rows, ini values and files it changes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using LitesNaviCommon;
using VALMEVIO;
using Xunit;
using PN = LitesNaviCommon.class_Path_And_Name;
using S = LitesNaviCommon.class_Share;
using SI = SampleInstall.Program;

namespace Tests
{
    /// <summary>
    /// The Sample collection makes these tests run one at a time with the other classes that share
    /// SampleFixture.
    /// </summary>
    [Collection("Sample")]
    public class CommonDataTests : IDisposable
    {
        readonly SampleFixture f;
        readonly string cwd = Directory.GetCurrentDirectory();
        /// <summary>
        /// Upper-case copies made by this instance's constructor. Dispose deletes only these, so
        /// .DER files that already existed stay.
        /// </summary>
        readonly List<string> upper = new List<string>();

        public CommonDataTests(SampleFixture fixture)
        {
            // xUnit builds a new instance for every test, so the copies below are made and removed
            // around each one.
            f = fixture;
            f.Use();
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
            // str_der_FileName answers upper-case names (it reads RSMailCert.def ToUpper): Windows finds "x.der" by them,
            // Mono's File.Exists does not, even with MONO_IOMAP. The upper-case names are given beside for these tests.
            foreach (string d in Directory.GetFiles(Path.Combine(f.Dir, "KEYMANAGE"), "*.der"))
                if (!File.Exists(Path.ChangeExtension(d, ".DER"))) { File.Copy(d, Path.ChangeExtension(d, ".DER")); upper.Add(Path.ChangeExtension(d, ".DER")); }
        }

        /// <summary>
        /// Restores the working directory and removes only the copies recorded above.
        /// </summary>
        public void Dispose() { Directory.SetCurrentDirectory(cwd); upper.ForEach(File.Delete); }

        /// <summary>
        /// Each call opens a new class_SQL on the local database.
        /// </summary>
        bool Sql(string q, params object[] a) { return new class_SQL(f.Local).bol_SQL(q, a); }
        object One(string q, params object[] a) { return new class_SQL(f.Local).SQL_Result_OneCell(q, a); }
        /// <summary>The rows as "a b;c d" (dates as yyyy-MM-dd).</summary>
        static string Rows(DataTable t) { return string.Join(";", t.AsEnumerable().Select(r => string.Join(" ", r.ItemArray.Select(v => v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd") : v)))); }
        /// <summary>
        /// A section of EuUcw.ini.
        /// </summary>
        class_ini Ini(string section) { return new class_ini(PN.Ini.EuUcw, section); }

        /// <summary>Runs a with no PASSWORD in EuUcw.ini [DATABASE].</summary>
        void NoPassword(Action a)
        {
            // The encrypted value is kept so the finally can write it back unchanged.
            string enc = Ini("DATABASE").str_getValue("PASSWORD");
            Ini("DATABASE").fn_setValue("PASSWORD", "");
            // The password is restored even when the action throws.
            try { a(); } finally { Ini("DATABASE").fn_setValue("PASSWORD", enc); }
        }

        [Fact]
        public void C2_LocalFromIniWithDecryptedPassword_CloudAndLmisFromMak()
        {
            var b = new SqlConnectionStringBuilder(S.p_str_Local_LitesNavi_ConnectionString);
            var c = new SqlConnectionStringBuilder(S.p_str_Cloud_LitesNavi_ConnectionString);
            // The local string comes from the ini with its password decrypted, and the cloud
            // string from its own settings. Both use the same server.
            Assert.Equal(new[] { SI.DbName, SI.DbUser, SI.DbPassword, SI.CloudDbName, SI.CloudUser, SI.CloudPassword, b.DataSource },
                new[] { b.InitialCatalog, b.UserID, b.Password, c.InitialCatalog, c.UserID, c.Password, c.DataSource });
            Assert.NotEqual(SI.DbPassword, Ini("DATABASE").str_getValue("PASSWORD"));    // ini は暗号化(CCCom)
            Assert.Equal(SI.CensNo, new class_SQL(f.Cloud).SQL_Result_OneCell2<string>(null, "select censno from m_user"));
            // With no password in the ini, the local connection string is null.
            NoPassword(() => Assert.Null(S.p_str_Local_LitesNavi_ConnectionString));

            string mak = Path.Combine(f.Dir, "NecessaryFile", "LMIS.mak"), lmis = class_SQL.str_SQL_Server_ConnectionString("lmis.example", "LMIS", "lm", "lm-pass");
            Assert.Null(S.p_str_Local_LMIS_ConnectionString);                            // ファイル無し
            // The connection string is encrypted with Rijndael and written with a trailing CRLF.
            // Reading it back gives the same string.
            File.WriteAllText(mak, new class_Encrypt_FromPlainText_ToBase64(lmis).Rijndael(null, Encoding.UTF8.GetBytes("<DECRYPTION_KEY>")) + "\r\n");
            Assert.Equal(lmis, S.p_str_Local_LMIS_ConnectionString);
            File.WriteAllText(mak, "QUJD\r\n");                                            // 復号できない
            // Content that does not decrypt gives null rather than an exception.
            Assert.Null(S.p_str_Local_LMIS_ConnectionString);
            // The file is removed so later tests see it missing again.
            File.Delete(mak);
        }

        [Fact]
        public void C8_SessionLoadsOwnCompanyStaffAndPartners_MissingSettingsNotified()
        {
            // One staff row belongs to company 1 with an encrypted password, and one to company 9.
            Sql("insert into 自社担当者M (自社担当者MID, 自社CD, 自社担当者名, 担当者パスワード) values (2, '1', '担当', '{0}'), (1, '9', '他社', '')",
                class_LitesNavi_DLL_Declare.str_Encryption_S("tanto-pw"));
            try
            {
                var ln = new class_LitesNavi(new class_t_notification_log());
                // The session is ready and found an own-company row.
                Assert.True(ln.p_bol_Standby && ln.p_bol_jishaM_Count);
                class_jishaM j = ln.cls_list_jishaM.Single();
                Assert.Equal(new[] { "1", SI.OwnName, "見本 太郎", SI.SmtpServer, SI.PopServer, SI.MailPassword, SI.MailPassword },
                    new[] { j.str_company_code, j.str_company_name, j.str_CEO, j.cls_Mail.Recv.Server, j.cls_Mail.Send.Server, j.cls_Mail.Password, j.cls_Mail.Send.SMTP.Password });
                // The SMTP server is the same as the receive server. The certificate loaded from
                // the key store has a private key.
                Assert.True(j.cls_Mail.p_bol_SMTP_Same && j.cls_cert.bol_Standby);
                Assert.Contains(j.cls_cert.x509_cert.Cast<X509Certificate2>(), x => x.HasPrivateKey);   // 鍵ストアの .p12 (秘密鍵付き)
                Assert.Equal("tanto-pw", j.list_jishaTantoshaM.Single().str_Password);      // 自社CD 9 の担当者は付かない
                // Partners are listed in company-code order.
                Assert.Equal(new[] { "0001", "0002" }, ln.cls_list_tashaM.Select(t => t.str_company_code));
                Assert.All(ln.cls_list_tashaM, t => Assert.True(t.bol_List_Visible && t.cls_cert.bol_Standby && t.int_cert_MID > 0));
            }
            finally { Sql("delete from 自社担当者M"); }

            var cloud = new class_SQL(f.Cloud);
            // The notification log is emptied, so only the notifications from this test are
            // checked.
            cloud.bol_SQL("delete from t_notification_log");
            // The table's CREATE statement is taken from the schema script, split at GO, so the
            // table can be rebuilt after it is dropped.
            string create = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", "Local.sql")).Split(new[] { "GO" }, StringSplitOptions.None).First(c => c.Contains("[自社担当者M]"));
            Assert.True(Sql("drop table 自社担当者M"));                                 // 担当者の取得だけ失敗
            try { Assert.False(new class_LitesNavi(new class_t_notification_log()).p_bol_Standby); }
            finally { Assert.True(Sql(create)); }
            NoPassword(() => Assert.False(new class_LitesNavi(new class_t_notification_log()).p_bol_Standby));
            string ini = PN.Ini.EuUcw;
            // With EuUcw.ini moved away, no own-company row is loaded. The finally restores the
            // file.
            File.Move(ini, ini + ".x");
            try { Assert.False(new class_LitesNavi(new class_t_notification_log()).p_bol_jishaM_Count); }
            finally { File.Move(ini + ".x", ini); }
            // Each of the three failures left one notification: code 2 with an empty detail, code
            // 26 for the local database settings, and code 1 for EuUcw.ini.
            Assert.Equal("2 ;26 Localデータベース設定値;1 EuUcw.ini", Rows(cloud.dttb_SQL_Select("select notification_code, detail from t_notification_log")));
        }

        [Fact]
        public void C8_CensNoReconciledWithTheCompanysCloudUsers()
        {
            var ln = new class_LitesNavi(new class_t_notification_log());
            class_ini agr = Ini("Agreement");
            // Writes the CensNo to the ini, reconciles it, and returns the result code with the
            // CensNo the session ends up with.
            Func<string, string> set = v => { agr.fn_setValue("CensNo", v); return ln.enum_SetCensNo() + " " + ln.p_CensNo; };
            try
            {
                Assert.Equal("OK_FromTheBeginning " + SI.CensNo, set(SI.CensNo));    // サンプルの m_user (自社CD 1)
                Assert.Equal("OK_SettingAgain " + SI.CensNo, set("7000001"));        // この会社のものでない: クラウドのものに
                // A CensNo that did not match was written back to the ini with the cloud's value.
                Assert.Equal(SI.CensNo, agr.str_getValue("CensNo"));
                Assert.Equal("OK_Setting " + SI.CensNo, set(""));                    // 未設定
                ln.cls_list_jishaM[0].str_company_code = "O'Neil";                    // クラウドに無い会社
                Assert.Equal("Failure_Check -#2----", set("7000002"));
                Assert.Equal("Failure_CloudConnect -#3----", set(""));
                // With no own-company rows left, the check fails at its first step.
                ln.cls_list_jishaM.Clear();
                Assert.Equal("Failure_Check -#1----", set("7000002"));
            }
            finally { agr.fn_setValue("CensNo", SI.CensNo); }
        }

        [Fact]
        public void C7_tashaM_LoadSaveDeleteExists_NewCertificateMID()
        {
            // Loads a partner by its company code.
            var p = new class_tashaM(class_tashaM.e_WhereType.company_code, "0001");
            Assert.Equal(new object[] { SI.Partners[0][1], SI.Partners[0][3], 1, true, true }, new object[] { p.str_company_name, p.str_mail_address, p.int_cert_MID, p.bol_List_Visible, p.cls_cert.bol_Standby });
            Assert.Equal(SI.Partners[1][1], new class_tashaM("0002").str_company_name);
            // A CensNo that matches nothing gives no company code and no certificate.
            var none = new class_tashaM(class_tashaM.e_WhereType.CensNo, "0'0");
            Assert.True(none.str_company_code == null && !none.cls_cert.bol_Standby);
            // The key is passed already quoted, such as "O''Neil", because the format does not
            // escape it.
            Func<string, string> row = cd => Rows(f.Select("select 更新カウンタ, 削除区分, 他社名, 証明書MID, 会社一覧表示フラグ, BPID from 他社M where 他社CD = '{0}'", cd));
            try
            {
                // 証明書無し: 自社M・他社M・証明書M・ID管理 の最大の次の証明書MID を取り、ID管理 に残す
                var n = new class_tashaM { str_company_code = "O'Neil", str_company_name = "新規", bol_List_Visible = true };
                // Save returns 0 for an insert, 1 for an update and -1 on failure.
                Assert.Equal(0, n.int_tashaM_Save());
                // The row has update counter 0, is not deleted, and gets MID 3, the next after 2.
                // The list flag is 1, and the BPID is padded with spaces to the column width.
                Assert.Equal("0 0 新規 3 1 CINTLT20        ", row("O''Neil"));
                // The counter in ID管理 keeps the MID that was taken, 3.
                Assert.Equal(3, One("select IDカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'"));
                var l = new class_tashaM(class_tashaM.e_WhereType.company_code, "O'Neil");   // 証明書M に行の無い証明書MID
                // MID 3 has no certificate row, so the loaded partner's certificate is not ready.
                Assert.True(l.str_company_name == "新規" && l.int_cert_MID == 3 && !l.cls_cert.bol_Standby);
                n.str_company_name = "改名";
                n.bol_List_Visible = false;
                Assert.Equal(1, n.int_tashaM_Save());                                    // 他社CD で更新、証明書MID はまた新しく
                Assert.Equal("1 0 改名 4 0 CINTLT20        ", row("O''Neil"));
                n.str_CensNo = "7000009";                                                 // その CensNo の行が無い → 新規 → 他社CD 重複
                // Save fails (-1) because its insert repeats the existing company code.
                Assert.Equal(-1, n.int_tashaM_Save());
                Sql("update 他社M set CensNo = '7000009' where 他社CD = 'O''Neil'");
                // Once the row carries that CensNo, the same save finds the row and updates it.
                Assert.Equal(1, n.int_tashaM_Save());
                var c = new class_tashaM();
                Assert.True(c.bol_SetCensNo("7000009") && c.str_CensNo == "7000009" && c.str_company_code == "O'Neil");
                // After the delete the row still counts as existing, and a code that was never
                // saved does not.
                Assert.True(n.bol_tashaM_Delete() && n.bol_tashaM_Already() && !n.bol_tashaM_Already("O'Nil"));
                Assert.Equal("2 1 改名 6 0 CINTLT20        ", row("O''Neil"));             // 削除区分だけ

                // 証明書付き: 登録済み(タイプ 1)はその証明書MID、未登録は新しい証明書MID で 証明書M にも登録
                var k = new class_tashaM { str_company_code = "0011", str_company_name = SI.Partners[1][1], cls_cert = new class_CINET_Cert(Path.Combine(f.Certs, SI.Partners[1][2])) };
                Assert.Equal(0, k.int_tashaM_Save());
                // The certificate already registered as type 1 keeps its MID 2.
                Assert.Equal("0 0 " + SI.Partners[1][1] + " 2 0 CINTLT20        ", row("0011"));
                var own = new class_CINET_Cert(Path.Combine(f.Certs, "own.p12"), f.OwnP12Password, false);   // 証明書タイプ 0 で登録済み
                Assert.Equal(0, new class_tashaM { str_company_code = "0012", str_company_name = "別", cls_cert = own }.int_tashaM_Save());
                Assert.Equal("7 " + own.str_company_code, Rows(f.Select("select 証明書MID, 他社証明書標準企業CD from 他社M where 他社CD = '0012'")));
                // The own certificate is registered as type 0, so the partner gets a new MID 7 and
                // a type-1 row for the same serial.
                Assert.Equal(1, One("select count(*) from 証明書M where 証明書MID = 7 and 証明書タイプ = 1 and シリアルナンバー = '{0}'", own.str_serial_number));
            }
            finally
            {
                // Removes the added partners and certificate rows and puts the counter back to 2.
                Sql("delete from 他社M where 他社CD not in ('0001', '0002')");
                Sql("delete from 証明書M where 証明書MID > 2");
                Sql("update ID管理 set IDカウンタ = 2 where テーブル名称 = '証明書Ｍ'");
            }
        }

        [Fact]
        public void C9_NendoM_NumberedFromIdCounter_FiscalYearEndsInTheNextCalendarYear()
        {
            // The counter starts at 10, so the new years get IDs 11, 12 and 13.
            Sql("insert into ID管理 (テーブル名称, IDカウンタ, 更新カウンタ) values ('年度M', 10, 0)");
            try
            {
                // (2017, 4, 2) adds two years starting in April: 2017-04-01 to 2018-03-31, and
                // 2018-04-01 to 2019-03-31. (2019, 1, 1) adds one year, 2019-01-01 to 2019-12-31.
                Assert.True(S.bol_Insert_NendoM(2017, 4, 2) && S.bol_Insert_NendoM(2019, 1, 1));
                Assert.Equal("11 2017 2017-04-01 2018-03-31;12 2018 2018-04-01 2019-03-31;13 2019 2019-01-01 2019-12-31",
                    Rows(f.Select("select 年度ID, 年度名称, 年度From, 年度To from 年度M order by 年度ID")));
                // The counter ends at the last ID it handed out.
                Assert.Equal(13, One("select IDカウンタ from ID管理 where テーブル名称 = '年度M'"));
            }
            finally { Sql("delete from 年度M"); Sql("delete from ID管理 where テーブル名称 = '年度M'"); }
        }

        [Fact]
        public void C9_BackupUnneededObjectsIndexesAndAddUser()
        {
            string bak = Path.Combine(f.Dir, "LITESNAVI.bak");
            // The backup writes a non-empty file, and a target in a folder that does not exist
            // gives false.
            Assert.True(S.bol_DataBase_BackUp(bak) && new FileInfo(bak).Length > 0);
            Assert.False(S.bol_DataBase_BackUp(Path.Combine(f.Dir, "none", "x.bak")));

            // 一覧のテーブル・ビューだけを消す(無いものは飛ばす)
            Assert.True(Sql("create table t_mail (id int)") && Sql("create table t_keep (id int)") && Sql("create view v_send_recv as select 1 as x"));
            S.Delete_UnNecessaryTableAndView_20170807();
            // Only the listed objects are dropped, so t_keep remains.
            Assert.Equal("t_keep", Rows(f.Select("select name from sys.objects where name in ('t_mail', 't_keep', 'v_send_recv')")));
            Sql("drop table t_keep");

            // 索引の作り直し: 旧索引は消して 4 列で作る(Ｂ は消すものが無い)
            Func<string, string> ix = n => Rows(f.Select("select c.name from sys.indexes i join sys.index_columns ic on i.object_id = ic.object_id and i.index_id = ic.index_id join sys.columns c on ic.object_id = c.object_id and ic.column_id = c.column_id where i.name = '{0}' order by ic.index_column_id", n));
            // The old single-column index that the rebuild has to drop.
            Sql("create index IX_送受信インデックス履歴 on 送受信インデックス履歴 (取引コード)");
            Assert.True(S.DropCreateIndex_IX_20170807());
            Assert.Equal("取引コード;送受信区分;情報区分コード;帳票No", ix("IX_送受信インデックス履歴"));
            Assert.Equal("取引コード;送受信区分;情報区分コード;帳票No", ix("IX_送受信インデックス履歴Ｂ"));
            // The newest log is read in code page 932.
            string log = File.ReadAllText(Directory.GetFiles(PN.Dir.HardEDI, "DropCreateIndex_IX_20170807_*.log", SearchOption.AllDirectories).Max(), Encoding.GetEncoding(932));
            // The log shows the drop result for each index: true for the old one, false for Ｂ,
            // which had nothing to drop.
            Assert.Contains("IX_送受信インデックス履歴   削除結果:True", log);
            Assert.Contains("IX_送受信インデックス履歴Ｂ 削除結果:False", log);
            NoPassword(() => Assert.False(S.DropCreateIndex_IX_20170807()));       // パスワード無しは何もしない

            // SSP_AddUser は sa で、カレントディレクトリの EuUcw.ini のサーバーに
            string ssp = S.str_ssp_adduser();
            // The first line of the result is a timestamp less than a minute old.
            Assert.True(DateTime.Now - DateTime.Parse(ssp.Substring(0, ssp.IndexOf("\r\n"))) < TimeSpan.FromMinutes(1));
            // The server's error text follows after a blank line.
            Assert.Contains("\r\n\r\nCould not find stored procedure 'SSP_AddUser'.", ssp);
        }

        [Fact]
        public void C10_AttachPaths_ReplacedBothWays_RestoreCountsAndLogs()
        {
            // Paths in technical-document-code order.
            Func<string> paths = () => Rows(f.Select("select 送信前対象パス from 添付技術資料情報 order by 技術資料コード"));
            string bin = class_GalveVia_Aggregate.str_ExePath(), logs = PN.Dir.Temp_Logfile, attach = PN.Dir.Attach;
            // Files the attachment functions write into the executable folder. The finally deletes
            // them.
            string[] made = { "添付技術資料情報_Before.txt", "添付技術資料情報_After.txt", "fn_attach_restore.log", "InsertResult.log" };
            try
            {
                // Only the C: path contains "LitesNavi" under a folder, and the D: row is a
                // control.
                Sql(@"insert into 添付技術資料情報 (技術資料コード, データシーケンスNo, 送信前対象パス) values ('A1', '00001', 'C:\LitesNavi\技術資料\A1'), ('B1', '00001', 'D:\LitesNavi')");
                S.fn_attach_replace(S.e_attach_replace_Type.AddSpace);
                // AddSpace changes the C: path and leaves "D:\LitesNavi" as it was.
                Assert.Equal(@"C:\Lites Navi\技術資料\A1;D:\LitesNavi", paths());
                Assert.Contains(@"C:\LitesNavi\技術資料\A1", File.ReadAllText(Directory.GetFiles(logs, "1_Before_*_添付技術資料情報.txt").Single()));
                Assert.Contains(@"C:\Lites Navi\技術資料\A1", File.ReadAllText(Directory.GetFiles(logs, "2_After_*_添付技術資料情報.txt").Single()));
                S.fn_attach_replace(S.e_attach_replace_Type.DelSpase);
                // DelSpase turns the change back.
                Assert.Equal(@"C:\LitesNavi\技術資料\A1;D:\LitesNavi", paths());

                // 復旧: 技術資料フォルダのファイルを数え、結果を実行フォルダに書く
                Sql("insert into 送受信インデックス履歴 (送受信インデックス履歴ＩＤ, 技術資料コード) values (1, 'C1'), (2, '')");
                File.WriteAllText(attach + "top.txt", "x");
                // One file sits at the top and one in C1, so two files are counted.
                File.WriteAllText(Directory.CreateDirectory(attach + "C1").FullName + "/doc.txt", "x");
                S.fn_attach_restore();
                string log = File.ReadAllText(bin + made[2]);
                // Two index rows, one of them with an attachment.
                Assert.Contains("EnumeraFiles：2\n全帳票件数/送受信インデックス履歴.count：2\n添付有り帳票件数/送受信インデックス履歴.count(添付有)：1", log);
                // Mono: 相対パスの区切りが "/" なので、技術資料コードのフォルダ内と見るファイルが無い(Windows では C1 の 1 件を復旧)
                Assert.Contains("復旧データ件数：0\n復旧失敗データ件数：2\n復旧しなかったデータ件数：0\n添付ファイル内訳件数_After/添付技術資料情報.count：2", log);
            }
            finally
            {
                // Removes the rows, the folders and the files made in the executable folder.
                Sql("delete from 添付技術資料情報"); Sql("delete from 送受信インデックス履歴");
                Directory.Delete(attach, true); Directory.Delete(logs, true);
                foreach (string m in made) File.Delete(bin + m);
            }
        }

        /// <summary>Runs call; a timer presses OK in the modal dialog it opens (pending messages first: a quit left by
        /// an earlier Application.Exit would end the dialog at once).</summary>
        static void Ok(Action call)
        {
            // Counts timer ticks only while a modal dialog is open.
            int ticks = 0;
            Application.DoEvents();
            using (var t = new Timer { Interval = 100 })
            {
                // On the third such tick, about 300 ms, the last modal form's accept button is
                // pressed. The wait gives the dialog time to finish opening.
                t.Tick += (s, e) => { var d = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal); if (d != null && ++ticks == 3) d.AcceptButton.PerformClick(); };
                t.Start();
                // call blocks in the dialog's modal loop, where the timer still fires.
                call();
            }
        }

        [Fact]
        public void C11_GenponSignaturesToChosenFolder_TablesDumpedAsTsv()
        {
            // The desktop variable is saved for the finally and pointed at a folder inside the
            // sample.
            string desk = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR"), dir = Directory.CreateDirectory(Path.Combine(f.Dir, "desk")).FullName, logs = PN.Dir.Temp_Logfile;
            var sql = new class_SQL(f.Local);
            try
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
                // Inserts two 原本 rows with image data, one at a time, through Insert_Update_from.
                for (int i = 1; i <= 2; i++)
                {
                    sql.Insert_Update("原本ＩＤ", i, SqlDbType.Int);
                    sql.Insert_Update("原本インデックスＩＤ", 9 + i, SqlDbType.Int);
                    sql.Insert_Update("クリア署名部ファイルイメージ", Encoding.ASCII.GetBytes("CLEAR" + i), SqlDbType.Image);
                    Assert.True(sql.Insert_Update_from("原本"));
                }
                // Only index ID 10 has a date and a code.
                Sql("insert into 原本インデックス (原本インデックスＩＤ, データ作成日, 情報区分コード) values (10, '20240401', '0301')");
                Ok(S.fn_GENPON_output_ALL);
                string outDir = Directory.GetDirectories(Path.Combine(dir, "GENPON")).Single();
                // Each file is named original ID, index ID, date and code. Row 2 has no index row,
                // so it becomes "2_11__.txt".
                Assert.Equal(new[] { "1_10_20240401_0301.txt", "2_11__.txt" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(x => x));
                // The file holds the image bytes as they were stored.
                Assert.Equal("CLEAR2", File.ReadAllText(Path.Combine(outDir, "2_11__.txt")));
                Sql("insert into 原本 (原本ＩＤ, 原本インデックスＩＤ) values (3, 12)");      // イメージの無い行で止まる
                // A row with a null image throws when it is cast, stopping the output.
                Assert.Throws<InvalidCastException>(() => Ok(S.fn_GENPON_output_ALL));

                S.fn_LocalDB_OutTxt("他社M");
                // The table is dumped tab-separated.
                Assert.Contains("\t" + SI.Partners[1][1] + "\t", File.ReadAllText(logs + "他社M.txt"));
                Assert.Contains("そのテーブルは存在しません。", SysIo.Out(() => S.fn_LocalDB_OutTxt("無いM")));
                S.fn_LocalDB_OutTxt();
                // With no argument, every table is written, one .txt file each.
                Assert.Equal(sql.strL_GetTableNameList().Select(t => t + ".txt").OrderBy(x => x), Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(x => x));
            }
            finally
            {
                // Restores the variable, the rows and the folders.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk);
                Sql("delete from 原本"); Sql("delete from 原本インデックス");
                Directory.Delete(dir, true); Directory.Delete(logs, true);
            }
        }
    }
}
