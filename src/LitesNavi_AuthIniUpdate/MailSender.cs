/*
 * Sends a report mail with an optional text attachment through MailKit. It tries first with the
 * SMTP settings read from the 自社M table, and when those are unavailable or fail it uses a second
 * account set in AppSettings. Send chooses the settings and logs each attempt. MailSendSSL makes
 * one full connect, authenticate and send try and turns any exception into an error string,
 * narrowing the authentication mechanisms by the VerifyAlgorithm value read from RSMail.ini.
 * JishaInfo.Load builds the first set of settings from one database row, and IsSslVersion tests a
 * version string against two thresholds.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using System;
using System.IO;
using System.Net.Security;

namespace LitesNavi_AuthIniUpdate
{
    public class SmtpSetting
    {
        public string Host;
        public int Port;
        public string Account;
        public string Password;
        public string From;
        /// <summary>
        /// "1" connects with SSL/TLS at once, "2" uses STARTTLS when the server offers it, and any
        /// other value connects without encryption.
        /// </summary>
        public string SmtpSsl;
        /// <summary>
        /// "1" makes MailSendSSL accept a server certificate whose only problem is a host name
        /// mismatch.
        /// </summary>
        public string Ddomain;
    }

    public class JishaInfo
    {
        public string CompanyCode;
        public string CompanyName;
        public string RecvServer;
        public SmtpSetting Smtp;

        /// <summary>
        /// 自社M から送信情報を取得する。
        /// </summary>
        public static JishaInfo Load(bool sslHantei, out string error)
        {
            error = "";

            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(
                LitesNaviCommon.class_Share.p_str_Local_LitesNavi_ConnectionString,
                30);

            // The two SSL columns are selected only when sslHantei is true; otherwise SmtpSsl and
            // Ddomain are set to "0", which means an unencrypted connection and the default
            // certificate checks.
            string strSQL = @"
                select
                 自社CD,
                 自社名,
                 受信サーバー as 送信サーバー,
                 受信ポート,
                 送信サーバー as 受信サーバー,
                 送信ポート,
                 メールアカウント,
                 メールパスワード,
                 自社メールアドレス as メールアドレス,
                 POP_BEFORE_SMTP,
                 SMTP認証,
                 SMTPユーザID,
                 SMTPパスワード" + (sslHantei ? @",
                 SMTPSSL認証,
                 独自ドメイン署名" : "") + @"
                from
                 自社M
                where
                 自社CD <> '0'
                ";

            System.Data.DataTable dtb = sql.dttb_SQL_Select(strSQL);
            if (dtb == null || dtb.Rows.Count == 0)
            {
                error = "自社Mの取得に失敗しました " + sql.p_str_Error;
                return null;
            }

            // Only the first row is used when several rows qualify.
            System.Data.DataRow dr = dtb.Rows[0];
            Func<string, string> str = delegate(string col)
            {
                // Null and DBNull both become "", and every value is trimmed.
                return dr[col] == null || dr[col] == DBNull.Value ? "" : dr[col].ToString().Trim();
            };

            return new JishaInfo
            {
                CompanyCode = str("自社CD"),
                CompanyName = str("自社名"),
                RecvServer = str("受信サーバー"),
                Smtp = new SmtpSetting
                {
                    Host = str("送信サーバー"),
                    Port = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dr["送信ポート"]),
                    Account = str("メールアカウント"),
                    Password = LitesNaviCommon.class_LitesNavi_DLL_Declare.str_Decryption_S(str("メールパスワード")),
                    From = str("メールアドレス"),
                    SmtpSsl = sslHantei ? str("SMTPSSL認証") : "0",
                    Ddomain = sslHantei ? str("独自ドメイン署名") : "0"
                }
            };
        }

        /// <summary>
        /// Returns true when the last two characters parse to 4 or more, or the first three parse
        /// to 2.2 or more. "2.204" gives true through "04"; "1.903" gives 3 and 1.9, so false.
        /// Empty strings and parts that do not parse count as 0, and double.TryParse follows the
        /// current culture.
        /// </summary>
        public static bool IsSslVersion(string version)
        {
            if (string.IsNullOrEmpty(version)) return false;
            int subVer = 0;
            if (version.Length >= 2) int.TryParse(version.Substring(version.Length - 2), out subVer);
            double baseVer = 0;
            if (version.Length >= 3) double.TryParse(version.Substring(0, 3), out baseVer);
            return subVer >= 4 || baseVer >= 2.2;
        }
    }

    public static class MailSender
    {
        /// <summary>
        /// 自社メール設定で送信し、失敗時は ralsaren アカウントで再送する。
        /// </summary>
        public static bool Send(
            string subject,
            string body,
            string attachmentPath,
            SmtpSetting jisha,
            string jishaReason,
            string rsmailPath,
            Action<string> log)
        {
            string to = AppSettings.MailTo;
            // Read once and used for both send attempts, so both accounts get the same mechanism
            // restriction.
            string verify = ReadVerifyAlgorithm(rsmailPath);

            // A null setting goes straight to the fallback account, logging the reason the caller
            // passed in.
            if (jisha == null)
            {
                log("  自社M の設定は使用できません(" + jishaReason + ")。ralsaren アカウントで送信します。");
            }
            else
            {
                log("  自社M の設定で送信します: " + jisha.Host + ":" + jisha.Port +
                    " (SSL=" + jisha.SmtpSsl + ", 独自ドメイン署名=" + jisha.Ddomain +
                    ", 差出人=" + jisha.From + ")");

                string err;
                if (MailSendSSL(jisha, to, subject, body, attachmentPath, verify, out err))
                {
                    log("  [送信成功] 自社M の設定");
                    return true;
                }
                log("  [送信失敗] 自社M の設定: " + err);
                log("  ralsaren アカウントで再送します。");
            }

            // The fallback never uses the custom certificate check, since its Ddomain is fixed at
            // "0".
            SmtpSetting ralsarenSet = new SmtpSetting
            {
                Host = AppSettings.RalsarenSmtpHost,
                Port = AppSettings.RalsarenSmtpPort,
                Account = AppSettings.RalsarenAccount,
                Password = AppSettings.RalsarenPassword,
                From = AppSettings.RalsarenMailFrom,
                SmtpSsl = AppSettings.RalsarenSmtpSsl,
                Ddomain = "0"
            };

            log("  ralsaren アカウントで送信します: " + ralsarenSet.Host + ":" + ralsarenSet.Port +
                " (SSL=" + ralsarenSet.SmtpSsl + ", 差出人=" + ralsarenSet.From + ")");

            string ralsarenErr;
            if (MailSendSSL(ralsarenSet, to, subject, body, attachmentPath, verify, out ralsarenErr))
            {
                log("  [送信成功] ralsaren アカウント");
                return true;
            }
            log("  [送信失敗] ralsaren アカウント: " + ralsarenErr);
            return false;
        }

        /// <summary>
        /// MailKit で 1 回送信を試みる。
        /// </summary>
        private static bool MailSendSSL(
            SmtpSetting s,
            string to,
            string subject,
            string body,
            string attachmentPath,
            string verifyAlgorithm,
            out string error)
        {
            error = "";

            try
            {
                using (SmtpClient client = new SmtpClient())
                {
                    // MailKit's Timeout is in milliseconds, so the default of 30 seconds becomes
                    // 30000.
                    client.Timeout = AppSettings.SmtpTimeoutSec * 1000;

                    if (s.Ddomain == "1")
                    {
                        client.ServerCertificateValidationCallback =
                            delegate(object ss, System.Security.Cryptography.X509Certificates.X509Certificate c,
                                     System.Security.Cryptography.X509Certificates.X509Chain h,
                                     SslPolicyErrors e)
                            {
                                // Clears the name-mismatch flag and accepts only if no other error
                                // remains, so a chain error still rejects the certificate.
                                return (e & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.None;
                            };
                    }

                    if (s.SmtpSsl == "1")
                    {
                        client.Connect(s.Host, s.Port, SecureSocketOptions.SslOnConnect);
                    }
                    else if (s.SmtpSsl == "2")
                    {
                        client.Connect(s.Host, s.Port, SecureSocketOptions.StartTlsWhenAvailable);
                    }
                    else
                    {
                        client.Connect(s.Host, s.Port, SecureSocketOptions.None);
                    }

                    // Removing mechanisms before Authenticate stops MailKit from choosing them.
                    // "PLAIN" drops both MD5 challenge mechanisms, and "CRAM-MD5" drops PLAIN and
                    // DIGEST-MD5. Any other value, including "", leaves the server's list as
                    // offered.
                    if (verifyAlgorithm == "PLAIN")
                    {
                        client.AuthenticationMechanisms.Remove("CRAM-MD5");
                        client.AuthenticationMechanisms.Remove("DIGEST-MD5");
                    }
                    else if (verifyAlgorithm == "CRAM-MD5")
                    {
                        client.AuthenticationMechanisms.Remove("PLAIN");
                        client.AuthenticationMechanisms.Remove("DIGEST-MD5");
                    }

                    // An empty account sends without authenticating.
                    if (!string.IsNullOrEmpty(s.Account))
                    {
                        client.Authenticate(s.Account, s.Password);
                    }

                    MimeMessage msg = new MimeMessage();
                    msg.From.Add(new MailboxAddress("", s.From));
                    msg.To.Add(new MailboxAddress("", to));
                    msg.Subject = subject;

                    BodyBuilder builder = new BodyBuilder();
                    builder.TextBody = body;

                    // A missing attachment file is skipped silently, and the mail goes out with
                    // the body only.
                    if (!string.IsNullOrEmpty(attachmentPath) && File.Exists(attachmentPath))
                    {
                        // The file is read fully into memory and sent base64-encoded as text/plain
                        // under its own file name.
                        MimePart part = new MimePart("text", "plain")
                        {
                            Content = new MimeContent(
                                new MemoryStream(File.ReadAllBytes(attachmentPath)),
                                ContentEncoding.Default),
                            ContentDisposition = new ContentDisposition("attachment"),
                            ContentTransferEncoding = ContentEncoding.Base64,
                            FileName = Path.GetFileName(attachmentPath)
                        };
                        builder.Attachments.Add(part);
                    }

                    msg.Body = builder.ToMessageBody();
                    client.Send(msg);
                    client.Disconnect(true);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The error holds the exception type name and message, plus the inner exception's
                // message after " / " when there is one.
                error = ex.GetType().Name + ": " + ex.Message;
                if (ex.InnerException != null) error += " / " + ex.InnerException.Message;
                return false;
            }
        }

        /// <summary>
        /// RSMail.ini から VerifyAlgorithm を読む。未設定または読めないときは空文字。
        /// </summary>
        private static string ReadVerifyAlgorithm(string rsmailPath)
        {
            // Returns "" for a null or missing path, which MailSendSSL treats as no restriction.
            if (string.IsNullOrEmpty(rsmailPath) || !File.Exists(rsmailPath)) return "";
            return new IniFile(rsmailPath).GetValue("network", "VerifyAlgorithm", "");
        }
    }
}
