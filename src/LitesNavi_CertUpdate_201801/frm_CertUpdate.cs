/*
 * Runs a password-gated form that checks preconditions, writes one bundled certificate to a
 * temporary folder, imports it for each partner row whose mail address matches, then sends a
 * report mail and exits. Control runs btn_OK_Click, fn_Main, bol_Check and then bol_CertUpdate; on
 * success the class_Share calls run and fn_SendMail_And_End(true) reports. Failures sent through
 * fn_CriticalError mail a failure report with fn_SendMail_And_End(false), while a wrong password,
 * a running LitesNavi process or a stopped SQL service only show a message and leave the form open
 * for another try. bol_Check fills jisha and tasha, which bol_CertUpdate and the mail step read
 * later, and _MailAppend collects the values that str_Context formats into the mail body.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Transactions;
using VALMEVIO;
using LitesNaviCommon;

namespace LitesNavi_CertUpdate_201801
{
    /// <summary>
    /// WEBCON証明書一時的更新のメインフォームです。
    /// </summary>
    public partial class frm_CertUpdate : Form
    {
        /// <summary>
        /// Mail送信時のメール本文に挿入する追記用クラス　ソースより追記下さい。
        /// </summary>
        private class MailAppend
        {
            /// <summary>
            /// Set by fn_Main for a completion report or by fn_CriticalError for a failure report,
            /// just before the mail is sent.
            /// </summary>
            public String Title;
            public String CensNo;
            public String CompanyCode;
            public String CompanyName;
            public String PC_Name;
            public String UUID;
            public String Message;
            /// <summary>
            /// Printed at the end of the mail body; it stays -2 unless fn_SendMail_And_End reaches
            /// its int_POP3 call.
            /// </summary>
            public Int32 RecvCount;

            /// <summary>
            /// The placeholder texts stay in the mail body when a failure happens before bol_Check
            /// replaces them, for example a missing settings file leaves CompanyCode as
            /// "CompanyCode".
            /// </summary>
            public MailAppend()
            {
                this.CensNo = @"CensNo";
                this.CompanyCode = @"CompanyCode";
                this.CompanyName = @"CompanyName";
                // Read once, when the form's _MailAppend field is initialised, not at send time.
                this.PC_Name = class_InformationGet.p_str_Get_ComputerName_NetBIOSName;
                this.UUID = class_InformationGet.p_str_Get_UUID;
                this.RecvCount = -2;
            }
        }

        /// <summary>
        /// パスワード表示一時保存用
        /// </summary>
        private Boolean p_bol_PW_MaskDel { get; set; }
        /// <summary>
        /// Mail送信時のメール本文に挿入する追記用クラス　ソースより追記下さい。
        /// </summary>
        private MailAppend _MailAppend = new MailAppend();
        /// <summary>
        /// 他社Mテーブル　※途中で参照できるように、グローバルに参照できるようにします。
        /// </summary>
        private DataTable tasha;
        /// <summary>
        /// 自社Mレコードセット　※途中で参照できるように、グローバルに参照できるようにします。
        /// </summary>
        private DataRow jisha;
        /// <summary>
        /// ログ出力用
        /// </summary>
        private class_HardEDI log = new class_HardEDI("LitesNavi_CertUpdate_201801.log");
        /// <summary>
        /// WEBCON証明書一時的更新のメインフォームコンストラクタ
        /// </summary>
        public frm_CertUpdate()
        {
            InitializeComponent();
            // Set after InitializeComponent so the designer settings do not replace the resource
            // icon.
            this.Icon = Properties.Resources.LitesNavi;
        }

        /// <summary>
        /// Both values are application-scoped settings, so they have getters only and cannot be
        /// changed at run time.
        /// </summary>
        private String strC_Password { get { return Properties.Settings.Default.strC_Password; } }
        private String strC_MailTo { get { return Properties.Settings.Default.strC_MailTo; } }

        private void frm_CertUpdate_Load(object sender, EventArgs e)
        {
            // Input can never be longer than the expected password, and bol_Check still requires
            // an exact match.
            this.txt_Password.MaxLength = strC_Password.Length;
            class_From_Control_DefaultSettings.this_ESC_Close(this);
            // Stays on top until btn_OK_Click turns TopMost off before the processing starts.
            this.TopMost = true;
        }

        private void frm_CertUpdate_Shown(object sender, EventArgs e)
        {
            this.Update();
        }

        private void txt_Password_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Enter takes the same path as clicking OK.
                btn_OK.PerformClick();
            }
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // fn_Main runs synchronously on the UI thread, so the controls are disabled and
            // repainted first to show the busy state before the blocking work starts.
            this.TopMost = false;
            this.txt_Password.Enabled = false;
            this.btn_OK.Enabled = false;
            this.Update();
            fn_Main();
            // Reached only when fn_Main returns without closing the program, such as after a wrong
            // password, so the user can try again.
            this.txt_Password.Enabled = true;
            this.btn_OK.Enabled = true;
        }

        private void frm_CertUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A disabled password box marks a run in progress; fn_SendMail_And_End enables it
            // again before its own Close so that close is not cancelled.
            e.Cancel = !this.txt_Password.Enabled;
            if (e.Cancel)
            {
                class_GalveVia_Aggregate.MsgBox_W("処理中です。\r\n今しばらくお待ちください。\r\n\r\n(処理が終わると自動で閉じます。)");
            }

            // Removes the log folder only when the form really closes and nothing was written to it.
            if (!e.Cancel && !Directory.EnumerateFiles(log.DirName, "*.*").Any()) { class_GalveVia_Aggregate.bol_File_And_Directory_Delete(log.DirName, false, true); }
        }

        private void lbl_Main_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // p_bol_PW_MaskDel stops a second reveal from starting while the five-second reveal is
            // still running.
            if (!p_bol_PW_MaskDel && class_GalveVia_Aggregate.bol_MsgBox_YesNo_Q("パスワードを一時的に表示しますか？"))
            {
                p_bol_PW_MaskDel = true;
                // '\0' turns off masking, so the text is shown as typed.
                txt_Password.PasswordChar = '\0';
                this.Update();

                // The wait runs on a worker thread, so the form stays responsive; the completed
                // handler restores the mask and clears the flag afterwards.
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += (ss, ee) =>
                    {
                        Thread.Sleep(5000);
                    };

                bgw.RunWorkerCompleted += (ss, ee) =>
                    {
                        txt_Password.PasswordChar = '*';
                        p_bol_PW_MaskDel = false;
                    };

                bgw.RunWorkerAsync();
            }
        }

        private void fn_Main()
        {
            // Order matters: bol_Check fills tasha and jisha and recreates the certificate folder
            // that bol_CertUpdate writes into.
            if (!bol_Check()) { return; }
            if (!bol_CertUpdate()) { return; }

            // Runs only when every matching import succeeded or was already up to date.
            class_Share.CertMID_Refresh(log);
            class_Share.fn_set_ini();
            class_Share.fn_set_ini_mail();

            _MailAppend.Title = @"【LitesNavi_CertUpdate_201801/WEBCON証明書更新】完了報告";
            // true turns on the message boxes and attaches the newest log whose path contains
            // CertMID_Refresh instead of this program's own log.
            fn_SendMail_And_End(true);
        }

        private bool bol_Check()
        {
            // A mismatch is not treated as a critical error: no mail is sent and the box is
            // cleared for a retry.
            if (this.txt_Password.Text != strC_Password)
            {
                class_GalveVia_Aggregate.MsgBox_E("パスワードが異なります。");
                this.txt_Password.Clear();
                this.txt_Password.Focus();
                return false;
            }

            if (String.IsNullOrWhiteSpace(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath))
            {
                fn_CriticalError("レジストリが存在しません。");
                return false;
            }

            // Set here, before any of the class_Path_And_Name file checks below.
            class_GalveVia_Aggregate.p_CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;

            if (!File.Exists(class_Path_And_Name.Ini.EuUcw))
            {
                fn_CriticalError("LitesNavi設定ファイルが存在しません。");
                return false;
            }
            // Replaces the CensNo placeholder with the value under the Agreement section.
            _MailAppend.CensNo = new class_ini(class_Path_And_Name.Ini.EuUcw, "Agreement").str_getValue("CensNo");

            List<String> LitesNaviGenbaName = new List<String>
            {
                "EUUCW_M_MAIN",
                "EUUCW_M_LAUNCHER",
                "EUUCW_C_LAUNCHER"
            };

            // Matching is by substring on the upper-cased process name; for example a process
            // named EuUcw_M_Main64 contains EUUCW_M_MAIN and blocks the run.
            foreach (Process p in Process.GetProcesses(Environment.MachineName))
            {
                foreach (String LitesNaviGenba in LitesNaviGenbaName)
                {
                    if (p.ProcessName.ToUpper().IndexOf(LitesNaviGenba) >= 0)
                    {
                        class_GalveVia_Aggregate.MsgBox_E("LitesNavi実行中です。\r\nLitesNaviを終了して再度実行して下さい。\r\n\r\n" + p.ProcessName);
                        return false;
                    }
                }
            }

            // Checked before any query, so a stopped service gives a user message rather than a
            // failed select.
            if (!class_Share.IsLocalSqlServiceRunning())
            {
                class_GalveVia_Aggregate.MsgBox_E("サービスが停止しています。\r\n\r\nこの問題は、LitesNaviを起動し\r\nサービス(SQL Server)を開始する事により改善します。");
                return false;
            }

            class_SQL SQL = new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString, 30);

            // The aliases swap the server columns: the stored 受信サーバー comes back as 送信サーバー and the
            // stored 送信サーバー as 受信サーバー, and fn_SendMail_And_End reads them by the aliased names;
            // ports are not swapped.
            DataTable dttb = SQL.dttb_SQL_Select(@"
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
 SMTPパスワード
from
 自社M
where
 自社CD <> '0'
                ");

            // A null table and an empty table both count as failure, and SQL.p_str_Error goes into
            // the failure mail.
            if (dttb == null || dttb.Rows.Count == 0)
            {
                fn_CriticalError("自社Mの取得に失敗しました。", SQL.p_str_Error);
                return false;
            }
            else
            {
                // Only the first row is used if several rows have 自社CD other than '0'.
                jisha = dttb.Rows[0];
                _MailAppend.CompanyCode = class_GalveVia_Aggregate.ToStr(jisha["自社CD"]);
                _MailAppend.CompanyName = class_GalveVia_Aggregate.ToStr(jisha["自社名"]);
            }

            tasha = SQL.dttb_SQL_Select("select 他社CD, 他社証明書標準企業CD, 他社名, 他社メールアドレス from 他社M where 他社CD <> '0'");

            if (tasha == null || tasha.Rows.Count == 0)
            {
                fn_CriticalError("他社Mの取得に失敗しました。", SQL.p_str_Error);
                return false;
            }

            // Deleting and then recreating the folder makes each run start with an empty
            // certificate folder; failure at either step is critical.
            if (!class_GalveVia_Aggregate.bol_File_And_Directory_Delete(class_Path_And_Name.Dir.Certs, false, true))
            {
                fn_CriticalError("証明書一時保管場所の削除に失敗しました。");
                return false;
            }

            if (!class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.Certs, true))
            {
                fn_CriticalError("証明書一時保管場所の作成に失敗しました。");
                return false;
            }

            return true;
        }

        private bool bol_CertUpdate()
        {
            // Collects one line per matching partner; after the loop its text becomes the report
            // message and decides success or failure.
            VALMEVIO.class_Standard_Instance.StringBuilder_MR strb = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
            bool bol_SaveFailed = false;

            // Each partner row is checked against the same bundled certificate; a return inside
            // the lambda only moves on to the next row.
            foreach (DataRow row in tasha.Rows)
            {
                {
                    Action<String, String, Byte[]> a = (MailAddress, NewSerialNo, cert_data) =>
                        {
                            // Values are trimmed before comparison, so trailing spaces in 他社M do
                            // not prevent a match.
                            Func<String, String> f = (s) => class_GalveVia_Aggregate.ToStr(row[s]).Trim();

                            if (f(@"他社メールアドレス") == MailAddress)
                            {
                                // If the partner's current key serial already equals the new
                                // serial, the row is recorded as up to date and nothing is written
                                // or imported.
                                if (class_RSMail_DLL_Declare.GetKeySerialNumber(f(@"他社名"), true) == NewSerialNo)
                                {
                                    strb.AppendLine(@"「{0}」の証明書は既に最新です。", f(@"他社名"));
                                    return;
                                }

                                // The file is named after the new serial with a .p7b extension
                                // inside the certificate folder.
                                String strData = class_Path_And_Name.Dir.Certs + NewSerialNo + @".p7b";

                                if (class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(cert_data, strData))
                                {
                                    // A non-blank return value is the import error text, which is
                                    // added below the failure line.
                                    String e = class_RSMail_DLL_Declare.RSMailImportPKCS7(strData, f(@"他社名"), true);
                                    if (!String.IsNullOrWhiteSpace(e))
                                    {
                                        strb.AppendLine(@"「{0}」の証明書更新に失敗しました。", f(@"他社名"));
                                        strb.AppendLine(e);
                                        return;
                                    }

                                    strb.AppendLine(@"「{0}」の証明書を更新しました。", f(@"他社名"));
                                }
                                else
                                {
                                    fn_CriticalError(String.Format("「{0}」の証明書保存に失敗しました。", f(@"他社名")));
                                    // Returning from the lambda alone would let the loop continue,
                                    // so this flag tells the loop to stop.
                                    bol_SaveFailed = true;
                                }

                                return;
                            }
                        };

                    // Called once for each row, always with the same address, serial and
                    // certificate bytes.
                    a(@"asp@edi-partner.example", @"3230303032363833", Properties.Resources._117330000000_PELMERA);
                    // The save failure has already been reported and the form closed.
                    if (bol_SaveFailed) { return false; }
                }
            }

            _MailAppend.Message = class_GalveVia_Aggregate.Delete(strb.ToString(), @"株式会社");

            // Blank means no row's mail address matched, so nothing was imported or skipped; for
            // example all rows with other addresses lead here.
            if (String.IsNullOrWhiteSpace(_MailAppend.Message))
            {
                log.Write(class_GalveVia_Aggregate.ToStr(strb));
                fn_CriticalError("他社Mに更新対象企業が存在しませんでした。");
                return false;
            }
            else if (class_GalveVia_Aggregate.bol_Including(_MailAppend.Message, "失敗"))
            {
                // Any failure line contains 失敗, so a single failed import fails the whole run even
                // if other rows succeeded.
                log.Write(class_GalveVia_Aggregate.ToStr(strb));
                fn_CriticalError("証明書の更新が1件以上失敗しています。");
                return false;
            }
            else
            {
                // Only this path returns true, and the message box lists every row's outcome.
                class_GalveVia_Aggregate.MsgBox_I(_MailAppend.Message);
                return true;
            }
        }

        /// <summary>
        /// Shows the error, logs it, sends the failure report with message boxes suppressed and
        /// then ends the program; callers still return false, but the form is already closing.
        /// </summary>
        private void fn_CriticalError(String str_Message, String Error = "")
        {
            class_GalveVia_Aggregate.MsgBox_E(str_Message + "\r\n致命的なエラーです。\r\nサンプル社までお問い合わせ下さい。");
            // Written first so that the failure report attaches this run's own log.
            log.Write(str_Message);
            _MailAppend.Title = @"【LitesNavi_CertUpdate_201801/WEBCON証明書更新】×失敗報告";
            // With the default empty Error the message is followed by a bare line break.
            _MailAppend.Message = String.Concat(str_Message, "\r\n", Error);
            fn_SendMail_And_End(false);
        }

        private String str_Context()
        {
            String strContext = String.Format
                (
                "差出人 : {0} / {1} / {2}\r\n\r\nPC名：{3}\r\nUUID：{4}\r\n\r\n{5}\r\n\r\n※このメールは自動送信です。\r\n\r\n{6}",
_MailAppend.CensNo, _MailAppend.CompanyCode, _MailAppend.CompanyName, _MailAppend.PC_Name, _MailAppend.UUID, _MailAppend.Message, _MailAppend.RecvCount
                );

            // Each call is logged, so each send attempt adds its own copy of the body to the log.
            log.Write(strContext);
            return strContext;
        }

        /// <summary>
        /// Tries the company mail settings from jisha first and uses the fixed fallback account in
        /// alt when they are unavailable or the send fails; the finally block always archives the
        /// mail command log and exits.
        /// </summary>
        private void fn_SendMail_And_End(Boolean bol_MessageBox)
        {
            using (class_Mail mail = new class_Mail())
            {
                try
                {
                    mail.p_bol_Attach_SendClear = false;
                    mail.TimeOut = 120;

                    String SearchWord = @"LitesNavi_CertUpdate_201801";
                    if (bol_MessageBox) { SearchWord = @"CertMID_Refresh"; }

                    // First() takes the path that sorts last as a string, which is not necessarily
                    // the most recently written file.
                    List<String> lst = Directory.EnumerateFiles(class_Path_And_Name.Dir.HardEDI, "*.log", SearchOption.AllDirectories)
                                        .Where(w => class_GalveVia_Aggregate.bol_Including(w, SearchWord)).OrderByDescending(o => o).ToList();

                    if (lst.Any())
                    {
                        mail.bol_Send_AddAttach(lst.First());
                    }

                    // The fallback always authenticates with SMTP and shows its message boxes only
                    // when bol_MessageBox is true.
                    Action alt = () =>
                        {                        
                            mail.Send.Server = @"mail.vendor.example";
                            mail.Send.PORT = 587;
                            mail.Account = @"report%vendor.example";
                            mail.Password = @"<PASSWORD>";
                            mail.Address = @"report@vendor.example";
                            mail.p_bol_SMTP_Same = true;

                            if (mail.bol_Send_SMTP_AUTH(strC_MailTo, _MailAppend.Title, str_Context(), true))
                            {
                                if (bol_MessageBox) { class_GalveVia_Aggregate.MsgBox_I("完了報告をサンプル社宛に送信しました。"); }
                            }
                            else
                            {
                                if (bol_MessageBox)
                                {
                                    class_GalveVia_Aggregate.MsgBox_E("完了報告の送信に失敗しました。\r\nお手数ですが、サンプル社までご連絡ください。");
                                    // The network hint is shown only after the fallback send has
                                    // also failed.
                                    if (!class_InformationGet.p_bol_Network) { class_GalveVia_Aggregate.MsgBox_W("ネットワークに接続されていませんでした。\r\nネットワークに接続する事で解決する可能性があります。"); }
                                }
                            }
                        };

                    // A missing install path means bol_Check stopped before jisha could be read,
                    // so the company settings cannot be used.
                    if (String.IsNullOrWhiteSpace(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath))
                    {
                        alt();
                        return;
                    }

                    // jisha is also null when the failure came before, or during, the 自社M query.
                    if (jisha == null)
                    {
                        alt();
                        return;
                    }

                    mail.Recv.Server = class_GalveVia_Aggregate.ToStr(jisha["受信サーバー"]);
                    mail.Recv.PORT = class_GalveVia_Aggregate.int_Parse(jisha["受信ポート"]);
                    mail.Send.Server = class_GalveVia_Aggregate.ToStr(jisha["送信サーバー"]);
                    mail.Send.PORT = class_GalveVia_Aggregate.int_Parse(jisha["送信ポート"]);
                    mail.Account = class_GalveVia_Aggregate.ToStr(jisha["メールアカウント"]);
                    // Both stored passwords are passed through str_Decryption_S before use.
                    mail.Password = class_LitesNavi_DLL_Declare.str_Decryption_S(class_GalveVia_Aggregate.ToStr(jisha["メールパスワード"]));
                    mail.Address = class_GalveVia_Aggregate.ToStr(jisha["メールアドレス"]);
                    mail.Send.SMTP.Account = class_GalveVia_Aggregate.ToStr(jisha["SMTPユーザID"]);
                    mail.Send.SMTP.Password = class_LitesNavi_DLL_Declare.str_Decryption_S(class_GalveVia_Aggregate.ToStr(jisha["SMTPパスワード"]));

                    // Runs before either send, so the body of a company-settings send includes its
                    // result.
                    _MailAppend.RecvCount = mail.int_POP3(class_Mail.e_GetType.LIST);

                    // SMTP認証 "1" selects the authenticated send, any other value the plain send;
                    // short-circuiting means str_Context runs only for the chosen branch, and a
                    // failed send falls back to alt.
                    if (((class_GalveVia_Aggregate.ToStr(jisha["SMTP認証"]) == "1") && mail.bol_Send_SMTP_AUTH(strC_MailTo, _MailAppend.Title, str_Context(), true))
                        || ((class_GalveVia_Aggregate.ToStr(jisha["SMTP認証"]) != "1") && mail.bol_Send_SMTP(strC_MailTo, _MailAppend.Title, str_Context(), true)))
                    {
                        if (bol_MessageBox) { class_GalveVia_Aggregate.MsgBox_I("完了報告をサンプル社宛に送信しました。"); }
                    }
                    else
                    {
                        alt();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions do not stop the program; the finally block still archives the
                    // logs and exits.
                    if (bol_MessageBox) { class_GalveVia_Aggregate.MsgBox_E("メッセージ処理でエラーが発生しました。" + ex.Message); }
                }
                finally
                {
                    // The command log is saved, moved into MailLog, compressed into DebugLog and
                    // then MailLog is removed, all only when the folder and the save both succeed.
                    if (class_GalveVia_Aggregate.bol_CreateDirectory(log.DirName + @"MailLog", true)
                        && log.SaveText(@"p_str_CommandLog.txt", mail.p_str_CommandLog))
                    {
                        File.Move(log.DirName + @"p_str_CommandLog.txt", log.DirName + @"MailLog\p_str_CommandLog.txt");
                        class_GalveVia_Aggregate.zip_Compression(log.DirName + @"MailLog", log.DirName + @"DebugLog");
                        class_GalveVia_Aggregate.bol_File_And_Directory_Delete(log.DirName + @"MailLog", false, true);
                    }

                    // Must happen before Close, because FormClosing cancels while the password box
                    // is disabled.
                    this.btn_OK.Enabled = true;
                    this.txt_Password.Enabled = true;

                    Close();
                    // Ends the message loop, so the program stops after every report attempt,
                    // whether it succeeded or failed.
                    Application.Exit();
                }
            }
        }
    }
}
