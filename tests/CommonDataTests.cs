// LitesNaviCommon C2 connection strings, C7 master data, C8 class_LitesNavi, C9 DB maintenance, C10 attachment paths,
// C11 exports on the sample installation (SampleFixture). Each test puts back the rows, ini values and files it changes.
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LitesNaviCommon;
using VALMEVIO;
using Xunit;
using S = LitesNaviCommon.class_Share;
using SI = SampleInstall.Program;

namespace Tests
{
    [Collection("Sample")]
    public class CommonDataTests : IDisposable
    {
        readonly SampleFixture f;
        readonly string cwd = Directory.GetCurrentDirectory();

        public CommonDataTests(SampleFixture fixture)
        {
            f = fixture;
            f.Use();
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
        }

        public void Dispose() { Directory.SetCurrentDirectory(cwd); }

        bool Sql(string q, params object[] a) { return new class_SQL(f.Local).bol_SQL(q, a); }
        object One(string q, params object[] a) { return new class_SQL(f.Local).SQL_Result_OneCell(q, a); }
        class_ini Ini(string section) { return new class_ini(class_Path_And_Name.Ini.EuUcw, section); }

        [Fact]
        public void C2_LocalFromIniWithDecryptedPassword_CloudAndLmisFromMak()
        {
            var b = new SqlConnectionStringBuilder(S.p_str_Local_LitesNavi_ConnectionString);
            Assert.Equal(new[] { SI.DbName, SI.DbUser, SI.DbPassword }, new[] { b.InitialCatalog, b.UserID, b.Password });
            string enc = Ini("DATABASE").str_getValue("PASSWORD");
            Assert.NotEqual(SI.DbPassword, enc);                                  // 保存は暗号化(CCCom)
            var c = new SqlConnectionStringBuilder(S.p_str_Cloud_LitesNavi_ConnectionString);
            Assert.Equal(new[] { SI.CloudDbName, SI.CloudUser, SI.CloudPassword, b.DataSource }, new[] { c.InitialCatalog, c.UserID, c.Password, c.DataSource });
            Assert.Equal(SI.CensNo, new class_SQL(f.Cloud).SQL_Result_OneCell2<string>(null, "select censno from m_user"));

            string mak = Path.Combine(f.Dir, "NecessaryFile", "LMIS.mak");
            Assert.Null(S.p_str_Local_LMIS_ConnectionString);                    // ファイル無し
            string lmis = class_SQL.str_SQL_Server_ConnectionString("lmis.example", "LMIS", "lm", "lm-pass");
            File.WriteAllText(mak, new class_Encrypt_FromPlainText_ToBase64(lmis).Rijndael(null, Encoding.UTF8.GetBytes("<DECRYPTION_KEY>")) + "\r\n");
            Assert.Equal(lmis, S.p_str_Local_LMIS_ConnectionString);
            File.WriteAllText(mak, "QUJD\r\n");                                    // 復号できない
            Assert.Null(S.p_str_Local_LMIS_ConnectionString);
            File.Delete(mak);

            try
            {
                Ini("DATABASE").fn_setValue("PASSWORD", "");                       // パスワード無しは接続文字列無し
                Assert.Null(S.p_str_Local_LitesNavi_ConnectionString);
            }
            finally { Ini("DATABASE").fn_setValue("PASSWORD", enc); }
        }
        [Fact]
        public void C8_SessionLoadsOwnCompanyStaffAndPartners_MissingSettingsNotified()
        {
            Sql("insert into 自社担当者M (自社担当者MID, 自社CD, 自社担当者名, 担当者パスワード) values (2, '1', '担当 一郎', '{0}'), (1, '9', '他社 二郎', '')",
                class_LitesNavi_DLL_Declare.str_Encryption_S("tanto-pw"));
            try
            {
                var ln = new class_LitesNavi(new class_t_notification_log());
                Assert.True(ln.p_bol_Standby && ln.p_bol_jishaM_Count);
                class_jishaM j = ln.cls_list_jishaM.Single();
                Assert.Equal(new[] { "1", SI.OwnName, "見本 太郎", SI.SmtpServer, SI.PopServer, SI.MailPassword, SI.MailPassword },
                    new[] { j.str_company_code, j.str_company_name, j.str_CEO, j.cls_Mail.Recv.Server, j.cls_Mail.Send.Server, j.cls_Mail.Password, j.cls_Mail.Send.SMTP.Password });
                Assert.True(j.cls_Mail.p_bol_SMTP_Same);
                Assert.True(j.cls_cert.bol_Standby);                                  // .p12、パスフレーズは復号して
                Assert.Equal("tanto-pw", j.list_jishaTantoshaM.Single().str_Password);   // 自社CD 9 の担当者は付かない
                Assert.Equal(new[] { "0001", "0002" }, ln.cls_list_tashaM.Select(t => t.str_company_code));
                Assert.All(ln.cls_list_tashaM, t => Assert.True(t.bol_List_Visible && t.cls_cert.bol_Standby && t.int_cert_MID > 0));
            }
            finally { Sql("delete from 自社担当者M"); }

            var cloud = new class_SQL(f.Cloud);
            cloud.bol_SQL("delete from t_notification_log");
            string ini = class_Path_And_Name.Ini.EuUcw, enc = Ini("DATABASE").str_getValue("PASSWORD");
            try
            {
                Ini("DATABASE").fn_setValue("PASSWORD", "");
                Assert.False(new class_LitesNavi(new class_t_notification_log()).p_bol_Standby);
                File.Move(ini, ini + ".x");
                var ln = new class_LitesNavi(new class_t_notification_log());
                Assert.False(ln.p_bol_Standby || ln.p_bol_jishaM_Count);
            }
            finally { if (File.Exists(ini + ".x")) File.Move(ini + ".x", ini); Ini("DATABASE").fn_setValue("PASSWORD", enc); }
            Assert.Equal("26 Localデータベース設定値;1 EuUcw.ini;", string.Concat(cloud.dttb_SQL_Select("select notification_code, detail from t_notification_log")
                .AsEnumerable().Select(r => r[0] + " " + r[1] + ";")));
        }

        [Fact]
        public void C8_CensNoReconciledWithTheCompanysCloudUsers()
        {
            var ln = new class_LitesNavi(new class_t_notification_log());
            var cloud = new class_SQL(f.Cloud);
            string code = ln.cls_list_jishaM[0].str_company_code;
            class_ini agr = Ini("Agreement");
            Func<string, class_LitesNavi.enum_SettingResult> set = v => { agr.fn_setValue("CensNo", v); return ln.enum_SetCensNo(); };
            try
            {
                Assert.True(cloud.bol_SQL("insert into m_user (censno, user_company_code) values ('7000002', '{0}'), ('7000001', '{0}')", code));
                Assert.Equal(class_LitesNavi.enum_SettingResult.OK_FromTheBeginning, set("7000002"));   // どれでも可
                Assert.Equal(class_LitesNavi.enum_SettingResult.OK_SettingAgain, set(SI.CensNo));       // 他社のもの: 先頭に
                Assert.Equal("7000001", agr.str_getValue("CensNo"));
                Assert.Equal(class_LitesNavi.enum_SettingResult.OK_Setting, set("70000"));              // 7桁でない
                Assert.Equal("7000001", ln.p_CensNo);
                ln.cls_list_jishaM[0].str_company_code = "O'Neil";                                       // クラウドに無い
                Assert.Equal(class_LitesNavi.enum_SettingResult.Failure_Check, set("7000002"));
                Assert.Equal("-#2----", ln.p_CensNo);
                Assert.Equal(class_LitesNavi.enum_SettingResult.Failure_CloudConnect, set(""));
                Assert.Equal("-#3----", ln.p_CensNo);
                ln.cls_list_jishaM.Clear();
                Assert.Equal(class_LitesNavi.enum_SettingResult.Failure_Check, set("7000002"));
                Assert.Equal("-#1----", ln.p_CensNo);
            }
            finally { cloud.bol_SQL("delete from m_user where censno like '70000%'"); agr.fn_setValue("CensNo", SI.CensNo); }
        }

        [Fact]
        public void C7_tashaM_LoadSaveDeleteExists_NewCertificateMID()
        {
            var p = new class_tashaM(class_tashaM.e_WhereType.company_code, "0001");
            Assert.Equal(new[] { SI.Partners[0][1], SI.Partners[0][3], "1" }, new[] { p.str_company_name, p.str_mail_address, p.int_cert_MID.ToString() });
            Assert.True(p.bol_List_Visible && p.cls_cert.bol_Standby);
            Assert.Equal(SI.Partners[1][1], new class_tashaM("0002").str_company_name);
            var none = new class_tashaM(class_tashaM.e_WhereType.CensNo, "0'0");
            Assert.True(none.str_company_code == null && !none.cls_cert.bol_Standby);
            Func<string, DataRow> row = cd => f.Select("select * from 他社M where 他社CD = '{0}'", cd).Rows[0];
            Func<object> counter = () => One("select IDカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'");
            try
            {
                // 証明書無し: 自社M/他社M/証明書M/ID管理 の最大の次の証明書MID を取り、ID管理 に残す
                var n = new class_tashaM { str_company_code = "O'Neil", str_company_name = "新規 株式会社", str_mail_address = "new@x.example", bol_List_Visible = true };
                Assert.Equal(0, n.int_tashaM_Save());
                DataRow r = row("O''Neil");
                Assert.Equal(new object[] { (short)0, "0", 3, "CINTLT20        ", "1", "" }, new[] { r["更新カウンタ"], r["削除区分"], r["証明書MID"], r["BPID"], r["会社一覧表示フラグ"], r["他社転送先メールアドレス１"] });
                Assert.Equal(3, counter());
                n.str_company_name = "改名 株式会社";
                n.bol_List_Visible = false;
                Assert.Equal(1, n.int_tashaM_Save());                                     // 他社CD で更新
                r = row("O''Neil");
                Assert.Equal(new object[] { (short)1, "改名 株式会社", 4, "0" }, new[] { r["更新カウンタ"], r["他社名"], r["証明書MID"], r["会社一覧表示フラグ"] });
                n.str_CensNo = "7000009";                                                  // CensNo が無い → 新規扱い → 他社CD 重複
                Assert.Equal(-1, n.int_tashaM_Save());
                Sql("update 他社M set CensNo = '7000009' where 他社CD = 'O''Neil'");
                Assert.Equal(1, n.int_tashaM_Save());
                var c = new class_tashaM();
                Assert.True(c.bol_SetCensNo("7000009") && c.str_CensNo == "7000009" && c.str_company_code == "O'Neil");
                Assert.True(n.bol_tashaM_Delete());
                Assert.Equal("1", row("O''Neil")["削除区分"]);
                Assert.True(n.bol_tashaM_Already() && !n.bol_tashaM_Already("O'Nil"));

                // 証明書付き: 登録済み(タイプ1)ならその証明書MID、未登録なら新しい証明書MID で 証明書M に登録
                var k = new class_tashaM { str_company_code = "0011", str_company_name = SI.Partners[1][1], cls_cert = new class_CINET_Cert(Path.Combine(f.Certs, SI.Partners[1][2])) };
                Assert.Equal(0, k.int_tashaM_Save());
                Assert.Equal(2, row("0011")["証明書MID"]);
                var own = new class_CINET_Cert(Path.Combine(f.Certs, "own.p12"), f.OwnP12Password, false);   // 証明書タイプ 0 のみ
                var m = new class_tashaM { str_company_code = "0012", str_company_name = "自社証明書 株式会社", cls_cert = own };
                Assert.Equal(0, m.int_tashaM_Save());
                Assert.Equal(7, row("0012")["証明書MID"]);
                Assert.Equal(own.str_company_code, row("0012")["他社証明書標準企業CD"]);
                Assert.Equal(1, One("select count(*) from 証明書M where 証明書MID = 7 and 証明書タイプ = 1 and シリアルナンバー = '{0}'", own.str_serial_number));
            }
            finally
            {
                Sql("delete from 他社M where 他社CD not in ('0001', '0002')");
                Sql("delete from 証明書M where 証明書MID > 2");
                Sql("update ID管理 set IDカウンタ = 2 where テーブル名称 = '証明書Ｍ'");
            }
        }
    }
}
