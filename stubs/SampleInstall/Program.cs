// Stand-in for an installed LitesNavi: makes on this machine the installation that LitesNavi_CertUpdate_201801 and
// LitesNavi_AuthIniUpdate work in, with the project's own classes where the product would use them
// (class_ini for ini files, str_Encryption_S for stored passwords, class_Crypt for NecessaryFile\EuUcw.mak,
// RSMail for the key store, class_CINET_Cert and class_SQL for rows).
//   SampleInstall.exe install DIR [PORT]  make the installation in DIR (DIR must hold none); PORT of the SQL Server
//                                         stand-in (default: a free one)
//   SampleInstall.exe start-db            start the service MSSQLSERVER (the SQL Server stand-in) and wait for it
// Registry: Mono's emulated HKLM ($MONO_REGISTRY_PATH): SOFTWARE\GarroBex Corp.\LitesNavi and the service
// SYSTEM\CurrentControlSet\Services\MSSQLSERVER (ImagePath = the stand-in's command, data in DIR/MSSQL).
// Certificates: SampleCerts beside this program (stubs/sample/certs, made by stubs/sample/make-certs.sh).
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LitesNaviCommon;
using Microsoft.Win32;
using VALMEVIO;

namespace SampleInstall
{
    public static class Program
    {
        public const string DbName = "LITESNAVI", CloudDbName = "LITESNAVICLOUD", DbUser = "LITESNAVI", DbPassword = "LNdb-2019pass",
            CloudUser = "LNCLOUD", CloudPassword = "LNcloud-pass", CensNo = "1234567", Version = "2.2.05",
            OwnName = "サンプル建設株式会社", MailAccount = "company@litesnavi.example", MailPassword = "company-pass",
            PopServer = "mail.vendor.example", SmtpServer = "127.0.0.1";
        public const string LitesNaviKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi", ServiceKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\MSSQLSERVER";

        /// <summary>Partners (他社CD, 他社名, certificate in SampleCerts, 他社メールアドレス).</summary>
        public static readonly string[][] Partners =
        {
            new[] { "0001", "株式会社ペルメラ", "3230303031323334.der", "asp@edi-partner.example" },
            new[] { "0002", "東西工業株式会社", "3230303033303031.der", "edi@tozai.example" },
        };

        public static string Certs { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCerts"); } }
        public static string OwnP12Password { get { return File.ReadAllText(Path.Combine(Certs, "own.pass")).Trim(); } }

        static int Main(string[] args)
        {
            class_Developer_LorviDor.bol_Debug = true;   // message boxes only print
            try
            {
                if (args.Length >= 2 && args[0] == "install")
                {
                    string now = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;
                    if (now != "" && File.Exists(now + "EuUcw.ini")) Console.WriteLine("LitesNavi is installed in " + now);
                    else Install(args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
                    return 0;
                }
                if (args.Length == 1 && args[0] == "start-db") { StartDb(); return 0; }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
            Console.Error.WriteLine("usage: SampleInstall.exe install DIR [PORT] | start-db");
            return 2;
        }

        static int Port(string name, int def)
        {
            string v = Environment.GetEnvironmentVariable("MAIL_" + name + "_PORT");
            return string.IsNullOrEmpty(v) ? def : int.Parse(v);
        }

        static void Check(bool ok, string what) { if (!ok) throw new InvalidOperationException(what); }

        /// <summary>Makes the installation in dir; returns the SQL Server stand-in's port.</summary>
        public static int Install(string dir, int port = 0)
        {
            dir = Path.GetFullPath(dir);
            Check(!File.Exists(Path.Combine(dir, "EuUcw.ini")), "an installation is already in " + dir);
            if (port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
            }
            Encoding sjis = Encoding.GetEncoding(932);

            // registry and the SQL Server service
            Registry.SetValue(LitesNaviKey, "InstallPath", dir);
            Registry.SetValue(LitesNaviKey, "ProgramFolder", "LitesNavi");
            Registry.SetValue(LitesNaviKey, "Version", Version);
            StopDb();
            string bin = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/') + "/";
            Registry.SetValue(ServiceKey, "DisplayName", "SQL Server (MSSQLSERVER)");
            Registry.SetValue(ServiceKey, "ImagePath", string.Format("env MONO_IOMAP=all mono '{0}SqlServerStandIn.exe' --port {1} --data '{2}' --schema {3}='{0}Schema/Local.sql' --schema {4}='{0}Schema/Cloud.sql'",
                bin, port, Path.Combine(dir, "MSSQL"), DbName, CloudDbName));
            StartDb();

            // folders and ini files: fn_set_ini fills them from the product's templates with this folder's paths
            foreach (string d in new[] { "KEYMANAGE", "HardEDI", "Temp", "CONTRACT", "NecessaryFile", "EasyEDI", "Cloud", "CONTLOG" })
                Directory.CreateDirectory(Path.Combine(dir, d));
            foreach (string f in new[] { "EuUcw.ini", "EDITRL.ini", "RSMail.ini", "MailCheck.ini", "CinetAPI.ini", "MSDE_DBTOOL.INI", "CONTRACT/EDITRL.ini", "CONTRACT/RSMail.ini" })
                File.WriteAllText(Path.Combine(dir, f), "", sjis);
            class_Share.fn_set_ini();
            var ini = new class_ini(class_Path_And_Name.Ini.EuUcw, "DATABASE");
            ini.fn_setValue("SERVER_NAME", "127.0.0.1," + port);
            ini.fn_setValue("DB_NAME", DbName);
            ini.fn_setValue("USER_NAME", DbUser);
            ini.fn_setValue("PASSWORD", class_LitesNavi_DLL_Declare.str_Encryption_S(DbPassword));
            ini.fn_setValue("Agreement", "CensNo", CensNo);
            // the state LitesNavi_AuthIniUpdate changes: APOP / CRAM-MD5
            ini = new class_ini(class_Path_And_Name.Ini.RSMail, "network");
            ini.fn_setValue("UseAPOP", "1");
            ini.fn_setValue("VerifyAlgorithm", "CRAM-MD5");

            // the cloud database's connection string, encrypted as class_Share reads it
            string cloud = class_SQL.str_SQL_Server_ConnectionString("127.0.0.1," + port, CloudDbName, CloudUser, CloudPassword);
            File.WriteAllText(Path.Combine(dir, "NecessaryFile", "EuUcw.mak"),
                new class_Encrypt_FromPlainText_ToBase64(cloud).Rijndael(null, Encoding.UTF8.GetBytes("<DECRYPTION_KEY>")) + "\r\n");
            Check(class_Share.p_str_Cloud_LitesNavi_ConnectionString == cloud, "EuUcw.mak does not read back");

            // key store (RSMail reads RSMail.ini in the current directory)
            class_GalveVia_Aggregate.p_CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;
            string own = Path.Combine(Certs, "own.p12"), pass = OwnP12Password, e;
            Check((e = class_RSMail_DLL_Declare.RSMailImportPKCS12(own, pass)) == null, "RSMailImportPKCS12: " + e);
            foreach (string[] p in Partners)
                Check((e = class_RSMail_DLL_Declare.RSMailImportPKCS7(Path.Combine(Certs, p[2]), p[1], true)) == "", "RSMailImportPKCS7: " + e);

            // cloud database: the sample CA as root group 0 (sub CA) / 1 (root), certificates, own private key, user
            var sql = new class_SQL(cloud);
            var rootX = new X509Certificate2(Path.Combine(Certs, "root.der"));
            var subX = new X509Certificate2(Path.Combine(Certs, "sub.der"));
            sql.Insert_Update("cert_root_publickey_algorithm", subX.SignatureAlgorithm.FriendlyName);
            sql.Insert_Update("cert_root_issuer", "Sample Certification Authority");
            sql.Insert_Update("cert_root_issuer_all", subX.Subject);   // as class_CINET_Cert.int_Cert_root_Insert looks the group up
            Check(sql.Insert_Update_from("m_root_group"), "m_root_group: " + sql.p_str_Error);
            int group = (int)sql.cls_dttb_Result.Rows[0]["root_group_code"];
            X509Certificate2[] roots = { subX, rootX };
            for (int i = 0; i < 2; i++)
            {
                sql.Insert_Update("root_group_code", group, SqlDbType.Int);
                sql.Insert_Update("cert_root_priority", i, SqlDbType.Int);
                sql.Insert_Update("cert_root_thumbprint", roots[i].Thumbprint);
                sql.Insert_Update("cert_root_valid_from", roots[i].NotBefore, SqlDbType.DateTime);
                sql.Insert_Update("cert_root_valid_to", roots[i].NotAfter, SqlDbType.DateTime);
                sql.Insert_Update("cert_root_data", roots[i].RawData, SqlDbType.Image);
                Check(sql.Insert_Update_from("m_cert_root"), "m_cert_root: " + sql.p_str_Error);
            }
            var ownCert = new class_CINET_Cert(own, pass, false);
            Check(ownCert.bol_Standby && ownCert.int_Cert_Insert() >= 0, "m_cert (own): " + ownCert.str_Error);
            sql.Insert_Update("cert_code", ownCert.int_cert_code, SqlDbType.Int);
            sql.Insert_Update("cert_private_data", ownCert.p_byteA_cert_pkcs7, SqlDbType.Image);
            Check(sql.Insert_Update_from("m_cert_private"), "m_cert_private: " + sql.p_str_Error);
            sql.Insert_Update("censno", CensNo);
            sql.Insert_Update("user_company_code", "1");   // 自社M.自社CD, as class_LitesNavi.enum_SetCensNo looks the user up
            Check(sql.Insert_Update_from("m_user"), "m_user: " + sql.p_str_Error);

            // local database: 自社M, 他社M, 証明書M (MID 0 = own, 1.. = partners), ID管理
            sql = new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString);
            Action<string> stamp = table =>
            {
                sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                sql.Insert_Update("更新操作者", "SampleInstall");
                sql.Insert_Update("更新画面ID", "SampleInstall");
                if (table != "証明書M") sql.Insert_Update("更新カウンタ", 0, SqlDbType.SmallInt);
                if (table != "ID管理") sql.Insert_Update("削除区分", "0");
            };
            Action<int, class_CINET_Cert, string> cert = (mid, c, passEnc) =>
            {
                stamp("証明書M");
                sql.Insert_Update("表示No", mid, SqlDbType.Int);
                sql.Insert_Update("証明書タイプ", mid == 0 ? 0 : 1, SqlDbType.SmallInt);
                sql.Insert_Update("証明書MID", mid, SqlDbType.Int);
                sql.Insert_Update("パスフレーズ", passEnc);
                sql.Insert_Update("証明書発行機関", c.p_str_LocalDB_証明書発行機関);
                sql.Insert_Update("所有者", c.p_str_LocalDB_所有者);
                sql.Insert_Update("証明書フィンガプリント", c.p_str_LocalDB_証明書フィンガプリント);
                sql.Insert_Update("シリアルナンバー", c.p_str_LocalDB_シリアルナンバー);
                sql.Insert_Update("開始有効期限", c.p_str_LocalDB_開始有効期限);
                sql.Insert_Update("終了有効期限", c.p_str_LocalDB_終了有効期限);
                sql.Insert_Update("備考", c.str_publickey_algorithm);
                Check(sql.Insert_Update_from("証明書M"), "証明書M: " + sql.p_str_Error);
            };
            cert(0, ownCert, class_LitesNavi_DLL_Declare.str_Encryption_S(pass));
            stamp("自社M");
            sql.Insert_Update("自社CD", "1");
            sql.Insert_Update("自社証明書標準企業CD", ownCert.str_company_code);
            sql.Insert_Update("自社名", OwnName);
            sql.Insert_Update("自社代表者氏名", "見本 太郎");
            sql.Insert_Update("証明書MID", 0, SqlDbType.Int);
            sql.Insert_Update("自社メールアドレス", MailAccount);
            sql.Insert_Update("自社証明書メールアドレス", ownCert.str_mail_address);
            // the tools read 受信サーバー as the SMTP server and 送信サーバー as the POP3 server (swapped by alias)
            sql.Insert_Update("受信サーバー", SmtpServer);
            sql.Insert_Update("受信ポート", Port("POP3", 10110), SqlDbType.Int);
            sql.Insert_Update("送信サーバー", PopServer);
            sql.Insert_Update("送信ポート", Port("SMTP", 10025), SqlDbType.Int);
            sql.Insert_Update("メールアカウント", MailAccount);
            sql.Insert_Update("メールパスワード", class_LitesNavi_DLL_Declare.str_Encryption_S(MailPassword));
            sql.Insert_Update("POP_BEFORE_SMTP", "0");
            sql.Insert_Update("SMTP認証", "1");
            sql.Insert_Update("SMTPユーザID", MailAccount);
            sql.Insert_Update("SMTPパスワード", class_LitesNavi_DLL_Declare.str_Encryption_S(MailPassword));
            sql.Insert_Update("SMTPSSL認証", "0");
            sql.Insert_Update("独自ドメイン署名", "0");
            Check(sql.Insert_Update_from("自社M"), "自社M: " + sql.p_str_Error);
            for (int i = 0; i < Partners.Length; i++)
            {
                var c = new class_CINET_Cert(Path.Combine(Certs, Partners[i][2]));
                Check(c.bol_Standby && c.int_Cert_Insert() >= 0, "m_cert: " + Partners[i][2] + " " + c.str_Error);
                cert(i + 1, c, "");
                stamp("他社M");
                sql.Insert_Update("表示No", i + 1, SqlDbType.Int);
                sql.Insert_Update("他社CD", Partners[i][0]);
                sql.Insert_Update("他社証明書標準企業CD", c.str_company_code);
                sql.Insert_Update("他社名", Partners[i][1]);
                sql.Insert_Update("証明書MID", i + 1, SqlDbType.Int);
                sql.Insert_Update("他社メールアドレス", Partners[i][3]);
                sql.Insert_Update("他社証明書メールアドレス", c.str_mail_address);
                sql.Insert_Update("会社一覧表示フラグ", "1");
                Check(sql.Insert_Update_from("他社M"), "他社M: " + sql.p_str_Error);
            }
            stamp("ID管理");
            sql.Insert_Update("テーブル名称", "証明書Ｍ");
            sql.Insert_Update("IDカウンタ", Partners.Length, SqlDbType.Int);
            Check(sql.Insert_Update_from("ID管理"), "ID管理: " + sql.p_str_Error);

            // MailCheck.ini as an older LitesNavi left it (fn_set_ini_mail rewrites it from the database)
            ini = new class_ini(class_Path_And_Name.Ini.MailCheck, "MailCheck");
            ini.fn_setValue("MCompCount", "1");
            ini.fn_setValue("OCompCount", "2");
            ini.fn_setValue("MComp1", "Name", OwnName);
            ini.fn_setValue("MComp1", "Address", MailAccount);
            ini.fn_setValue("MComp1", "PopServer", "pop.litesnavi.example");
            ini.fn_setValue("MComp1", "Account", MailAccount);
            ini.fn_setValue("MComp1", "Password", class_LitesNavi_DLL_Declare.str_Encryption_S(MailPassword));
            ini.fn_setValue("OComp1", "Name", Partners[0][1]);
            ini.fn_setValue("OComp1", "Address", Partners[0][3]);
            ini.fn_setValue("OComp2", "Name", "旧取引先株式会社");
            ini.fn_setValue("OComp2", "Address", "old@partner.example");
            ini.fn_setValue("Auth", "APOP", "1");
            ini.fn_setValue("Auth", "VerifyAlgorithm", "CRAM-MD5");

            Console.WriteLine("LitesNavi sample installation in {0} (SQL Server stand-in 127.0.0.1,{1}, registry {2})", dir, port,
                Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "Mono's default");
            return port;
        }

        static int DbPort()
        {
            Match m = Regex.Match(Registry.GetValue(ServiceKey, "ImagePath", "") as string ?? "", @"--port (\d+)");
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>Starts MSSQLSERVER unless it runs, and waits until it answers.</summary>
        public static void StartDb()
        {
            int port = DbPort();
            Check(port > 0, "no service MSSQLSERVER: make the installation first");
            using (var sc = new ServiceController("MSSQLSERVER"))
            {
                if (sc.Status != ServiceControllerStatus.Running) sc.Start();
                for (int i = 0; ; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) return; }
                    catch (SocketException) { }
                    sc.Refresh();
                    Check(i < 300 && sc.Status == ServiceControllerStatus.Running, "the SQL Server stand-in did not start (see service-state/mssqlserver.log under $MONO_REGISTRY_PATH)");
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Stops MSSQLSERVER when it runs.</summary>
        public static void StopDb()
        {
            if (DbPort() == 0) return;
            using (var sc = new ServiceController("MSSQLSERVER"))
            {
                if (sc.Status != ServiceControllerStatus.Running) return;
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
            }
        }
    }
}
