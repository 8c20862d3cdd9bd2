/*
 * Runs the ini update tool once: it checks the entered password, reads the install path from the
 * registry, opens a log in the HardEDI folder, loads the own company's info, stops when its
 * receive server is not a target, runs IniUpdater, shows the result and mails a report. One
 * yyyyMMddHHmmss stamp names the log file and is also passed to IniUpdater.Run. Execute returns
 * false only for a wrong password; every other path, including exceptions, returns true.
 */
using System;
using System.IO;
using System.Linq;
using LitesNaviCommon;
using VALMEVIO;

namespace LitesNavi_AuthIniUpdate
{
    /// <summary>
    /// パスワード確認 → 自社M 取得 → ini 修正 → 報告メール送信。
    /// </summary>
    public class MainProcess
    {
        /// <summary>
        /// Read on every access, so PasswordLength and the check in Execute both use the current
        /// setting.
        /// </summary>
        private static string Password { get { return AppSettings.Get("Password", "<PASSWORD>"); } }

        /// <summary>パスワード入力欄の最大長。</summary>
        public static int PasswordLength { get { return Password.Length; } }

        /// <summary>
        /// false: パスワード違い(再入力させる)。true: 処理終了(フォームを閉じる)。例外は外に出さない。
        /// </summary>
        public bool Execute(string password)
        {
            try
            {
                // Ordinal comparison; a mismatch returns false before any registry or file work,
                // so the form can ask again.
                if (password != Password)
                {
                    class_GalveVia_Aggregate.MsgBox_E("パスワードが異なります。");
                    return false;
                }

                string installPath = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;
                // Without an install path nothing can be updated, so the run ends with true and
                // writes no log and sends no mail.
                if (String.IsNullOrWhiteSpace(installPath))
                {
                    class_GalveVia_Aggregate.MsgBox_E("レジストリが存在しません。");
                    return true;
                }
                class_GalveVia_Aggregate.p_CurrentDirectory = installPath;

                string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                UpdateLog log = new UpdateLog(class_Path_And_Name.Dir.CreateHardEDI() + "LitesNavi_AuthIniUpdate_" + stamp + ".log");
                log.Write("■ 開始 {0}", stamp);

                string jishaReason;
                // When Load returns null, the reason is logged, the ini files are still updated,
                // and the same reason is passed on to MailSender.
                JishaInfo jisha = JishaInfo.Load(JishaInfo.IsSslVersion(class_Path_And_Name.GetRegistory.LitesNavi.Version), out jishaReason);
                if (jisha == null)
                {
                    log.Write("  {0}", jishaReason);
                }
                else if (!AppSettings.TargetRecvServers.Contains(jisha.RecvServer, StringComparer.OrdinalIgnoreCase))
                {
                    // Servers are compared case-insensitively; a server not on the list ends the
                    // run here with no ini change and no report mail.
                    log.Write("  受信サーバー {0} は対象外のため修正しません。", jisha.RecvServer);
                    class_GalveVia_Aggregate.MsgBox_I("受信サーバー({0})は修正の対象外です。\r\niniファイルは変更しません。", jisha.RecvServer);
                    return true;
                }

                // The messages are joined with CRLF, shown as information or as an error according
                // to result.Success, and reused in the mail body.
                IniUpdateResult result = IniUpdater.Run(installPath, stamp, log);
                string messages = String.Join("\r\n", result.Messages);
                if (result.Success) { class_GalveVia_Aggregate.MsgBox_I(messages); }
                else { class_GalveVia_Aggregate.MsgBox_E(messages); }

                // Company code and name are blank when jisha is null; the counts come from result,
                // e.g. "更新 : 3 件 / 変更なし : 1 件 / エラー : 0 件".
                string body = String.Format(
                    "差出人 : {0} / {1}\r\nPC名 : {2}\r\n\r\n{3}\r\n\r\n更新 : {4} 件 / 変更なし : {5} 件 / エラー : {6} 件\r\n\r\n※このメールは自動送信です。",
                    jisha == null ? "" : jisha.CompanyCode, jisha == null ? "" : jisha.CompanyName,
                    class_InformationGet.p_str_Get_ComputerName_NetBIOSName, messages,
                    result.Updated, result.Unchanged, result.Errors);

                log.Write("■ 報告メール");
                // The subject is the configured prefix plus a success or failure word; Smtp is
                // null when jisha is null, and the callback writes the sender's progress into the
                // same log.
                bool sent = MailSender.Send(
                    AppSettings.MailSubjectPrefix + (result.Success ? "完了報告" : "×失敗報告"),
                    body,
                    log.FilePath,
                    jisha == null ? null : jisha.Smtp,
                    jishaReason,
                    Path.Combine(installPath, "RSMail.ini"),
                    s => log.Write(s));

                if (sent) { class_GalveVia_Aggregate.MsgBox_I("報告メールを送信しました。"); }
                else { class_GalveVia_Aggregate.MsgBox_E("報告メールの送信に失敗しました。\r\nお手数ですが、サンプル社までご連絡ください。"); }
                return true;
            }
            catch (Exception ex)
            {
                class_GalveVia_Aggregate.MsgBox_E("処理中にエラーが発生しました。\r\n" + ex.Message);
                // An exception also returns true, so the form closes instead of asking for the
                // password again.
                return true;
            }
        }
    }
}
