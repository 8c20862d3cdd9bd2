/*
 * Protocol plumbing shared by the POP3 and SMTP parts. fn_nws_Send writes one CRLF-terminated
 * command and records it as the last command. str_nws_Recv then reads until the reply looks
 * complete, using that last command to choose between a single line, a dot-terminated block and a
 * run of 250- lines. It stores the reply code and text for PermissionCode to check. SetMailRow
 * turns a retrieved message into a row of dttb_Mail, and class_MIME builds the MIME body that the
 * socket SMTP path sends after DATA.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace VALMEVIO
{
    public partial class class_Mail : class_Mail_Element, IDisposable
    {
        /// <summary>
        /// Read chunk size. Longer replies arrive over several reads and are joined in a
        /// MemoryStream.
        /// </summary>
        private const int Buffer = 1024;
        /// <summary>
        /// 送信とプロンプトを出力して受信する。
        /// </summary>
        /// <param name="nws_Target">送信するストリーム</param>
        /// <param name="str_Command">送信した内容</param>
        /// <param name="bol_Secret">ログに送信内容を残さない</param>
        private string fn_nws_Send_And_Recv(Stream nws_Target, string str_Command, bool bol_Secret = false)
        {
            // fn_nws_Send logs the command; only the reply is appended here.
            this.fn_nws_Send(nws_Target, str_Command, bol_Secret);

            string str_Received = this.str_nws_Recv(nws_Target);
            this.p_str_CommandLog = str_Received;
            return str_Received;
        }

        /// <summary>
        /// 指定したストリーム場にデータを書き込む
        /// </summary>
        /// <param name="nws_Target">送信するストリーム</param>
        /// <param name="str_Command">送信した内容</param>
        /// <param name="bol_Secret">ログに送信内容を残さない</param>
        private void fn_nws_Send(Stream nws_Target, string str_Command, bool bol_Secret = false)
        {
            // Must be set before the matching read, because str_nws_Recv chooses its end-of-reply
            // test from this value.
            p_str_LastSendCommand = str_Command;

            // Falls back to ASCII when p_enc is null. The CRLF is added here, so callers pass bare
            // commands.
            byte[] data = (p_enc ?? Encoding.ASCII).GetBytes(str_Command + "\r\n");

            // With bol_Secret, both the text log and dttb_Command get asterisks instead of the
            // command.
            string str_Log = bol_Secret ? "********" : str_Command;
            this.p_str_CommandLog = SendC + str_Log;
            fn_Command(e_log_proc.Send, str_Log);

            nws_Target.Write(data, 0, data.Length);
        }

        /// <summary>
        /// UTF8でデータを受け取る場合はここを修目する・コマンドは100%メールアドレスに使えないと思って設計してる
        /// </summary>
        private string str_nws_Recv(Stream nws_Target)
        {
            string str_ReceiveData = "";
            byte[] data = new byte[Buffer];

            // Replies to commands starting with LIST, RETR or CAPA are read as dot-terminated
            // multi-line blocks; all other replies are read as a single line.
            bool Multiline = false;
            if (!string.IsNullOrEmpty(this.p_str_LastSendCommand))
            {
                foreach(var arg in new string[] { "LIST", "RETR", "CAPA" })
                {
                    // This is a prefix match, so "RETR 3" counts as RETR.
                    if (this.p_str_LastSendCommand.Substring(0, arg.Length) == arg)
                    {
                        Multiline = true;
                        break;
                    }
                }
            }
            // stringに変換して表示

            using (var ms = new MemoryStream())
            {
                // Keeps reading in four cases: while a NetworkStream still reports data; while a
                // single-line or -ERR reply lacks its final CRLF; while a multi-line +OK reply
                // lacks "\r\n.\r\n"; or while an EHLO/HELO reply has 250- lines but no "250 "
                // line. For example, "250-SIZE\r\n250-STARTTLS\r\n" ends in CRLF yet still waits
                // for the "250 " line. An SslStream is not a NetworkStream, so over TLS only the
                // text tests apply.
                do
                {
                    int int_ReadLength = nws_Target.Read(data, 0, data.Length);
                    // Zero bytes means the peer closed the connection; whatever was gathered so
                    // far is returned.
                    if (int_ReadLength == 0) break; // 切断された
                    ms.Write(data, 0, int_ReadLength);
                    // The whole buffer is re-decoded on each pass, so a multi-byte character split
                    // across two reads decodes correctly once both halves have arrived.
                    str_ReceiveData = p_enc.GetString(ms.ToArray());
                } while
                (
                    //sampleが\r\nを含む場合もあるので別パターンを用意しpop3とsmtp
                    (nws_Target is NetworkStream nws && nws.DataAvailable) ||
                    // POP3にてエラーの場合はこの下を通さない
                    ((Multiline == false || str_ReceiveData.StartsWith("-ERR")) ? !(str_ReceiveData.EndsWith("\r\n")) : false) ||
                    ((Multiline && !str_ReceiveData.StartsWith("-ERR")) ? !(str_ReceiveData.EndsWith("\r\n.\r\n")) : false) ||
                    (string.IsNullOrEmpty(this.p_str_LastSendCommand) == false && (this.p_str_LastSendCommand.bol_Including("EHLO") || this.p_str_LastSendCommand.bol_Including("HELO")) && str_ReceiveData.bol_Including("250-") && !str_ReceiveData.bol_Including("250 "))
                );
            }

            // 複数行の応答では、サーバーが行頭に重ねた「.」を戻す
            if (Multiline)
            {
                str_ReceiveData = str_ReceiveData.Replace("\r\n..", "\r\n.");
            }

            if (!string.IsNullOrEmpty(str_ReceiveData))
            {
                // The first three characters become the reply code, e.g. 250 from "250 OK". An
                // empty reply leaves the previous code in place.
                this.p_int_ReceivedCode = str_ReceiveData.Substring(0, 3).int_Parse();
            }
            // Trailing line breaks are trimmed before the reply is stored, logged in dttb_Command
            // and returned.
            this.p_str_ReceivedMessage = str_ReceiveData.TrimEnd("\r\n");

            fn_Command(e_log_proc.Recv, this.p_str_ReceivedMessage);

            return this.p_str_ReceivedMessage;
        }

        /// <summary>
        /// 受信したメールを解析してMail行に追加する
        /// </summary>
        private void SetMailRow(int mail_index, string full_text, bool Cut_FullTextAndContent = false)
        {
            // dttb_Mail must already exist; int_POP3 creates it before any reader runs.
            var r = this.dttb_Mail.NewMailRow();

            r.mail_index = mail_index;

            r.size = full_text.LengthB();

            // The header ends at the first blank line. For example, "Subject: Hi\r\n\r\nBody"
            // gives header "Subject: Hi" and content "Body". With no blank line, the whole text is
            // header and content stays empty.
            int header_end = full_text.IndexOf("\r\n\r\n");
            // When Cut_FullTextAndContent is true, only header fields are filled; the header-only
            // POP3 mode relies on this.
            if (Cut_FullTextAndContent == false)
            {
                r.full_text = full_text;
                r.content = ((header_end != -1) ? full_text.Substring(full_text.IndexOf("\r\n\r\n") + 4) : "");
            }

            string str_header = ((header_end != -1) ? full_text.Substring(0, header_end) : full_text);

            var l = str_header.strA_GetLine();
            // These flags track which header a folded continuation line belongs to. Starting
            // Subject, From or To clears the other two flags.
            bool bol_Subject = false;
            bool bol_From = false;
            bool bol_To = false;
            foreach (string s in l)
            {
                if (s.IndexOf("Subject: ") == 0)
                {
                    bol_Subject = true;
                    bol_From = false;
                    bol_To = false;
                    r.subject = s.Delete("Subject: ").str_DecodeEncodedWordValue();
                }
                else if (bol_Subject == true)
                {
                    // A continuation line either starts with a space or tab followed by "=", or
                    // starts with a space and contains no ": ". Its first character is dropped and
                    // the decoded rest is appended. Any other line ends the folded Subject.
                    if (s.IndexOf(" =") == 0 || s.IndexOf("\t=") == 0 || (s.IndexOf(" ") == 0 && s.IndexOf(": ") == -1))
                    {
                        r.subject += s.Substring(1).str_DecodeEncodedWordValue();
                    }
                    else
                    {
                        bol_Subject = false;
                    }
                }

                if (s.IndexOf("From: ") == 0)
                {
                    bol_Subject = false;
                    bol_From = true;
                    bol_To = false;
                    r.from = s.Delete("From: ").str_DecodeEncodedWordValue();
                }
                else if (bol_From == true)
                {
                    // From and To follow the same folding rule as Subject, except that a tab-led
                    // line is not taken as a continuation.
                    if (s.IndexOf(" =") == 0 || (s.IndexOf(" ") == 0 && s.IndexOf(": ") == -1))
                    {
                        r.from += s.Substring(1).str_DecodeEncodedWordValue();
                    }
                    else
                    {
                        bol_From = false;
                    }
                }

                if (s.IndexOf("To: ") == 0)
                {
                    bol_Subject = false;
                    bol_From = false;
                    bol_To = true;
                    r.to = s.Delete("To: ").str_DecodeEncodedWordValue();
                }
                else if (bol_To == true)
                {
                    if (s.IndexOf(" =") == 0 || (s.IndexOf(" ") == 0 && s.IndexOf(": ") == -1))
                    {
                        r.to += s.Substring(1).str_DecodeEncodedWordValue();
                    }
                    else
                    {
                        bol_To = false;
                    }
                }

                // MIME-Version is matched regardless of case; 14 is the length of "MIME-Version:
                // ".
                if (s.ToLower().IndexOf("MIME-Version: ".ToLower()) == 0)
                {
                    r.mime = s.Substring(14);
                }
                else if (s.IndexOf("Date: ") == 0)
                {
                    r.date = s.Delete("Date: ").dtt_Parse();
                }
            }
            r.header = str_header;

            this.dttb_Mail.Rows.Add(r);
        }

        #region "codeでしか使用しない"

        /// <summary>
        /// 受信した内容とcoe欄がIf文の最後に有れば続行
        /// </summary>
        private void PermissionCode([System.Runtime.CompilerServices.CallerLineNumber()] int lineNumber = 0, params int[] Code)
        {
            // Because lineNumber comes before the params array, callers must pass Code by name, as
            // in Code: new int[] { 250 }; a bare positional number would fill lineNumber instead.
            // When the Or check fails for the last reply code, the exception carries the caller's
            // line, the received code and the accepted list. The send methods' catch blocks then
            // handle it.
            if (this.p_int_ReceivedCode.Or(Code) == false)
            {
                throw new Exception(String.Format("[Line:{0}]Error. Code={1} PermissionCode={2}", lineNumber, this.p_int_ReceivedCode, Code.Join(",")));
            }
        }
        #endregion
    }

    /// <summary>
    /// Builds the MIME part of a message, starting with its Content-Transfer-Encoding and
    /// Content-Type headers. bol_Send_SMTP_AUTH places the result after its own headers.
    /// </summary>
    public static class class_MIME
    {
        /// <summary>
        /// 本文の情報を返却
        /// </summary>
        public static string str_GetContent(string Context)
        {
            // Single-part form: the body is sent as-is, labelled 8bit, with the charset name taken
            // from UTF-8's BodyName.
            var enc = Encoding.UTF8;

            var sb = new class_Standard_Instance.StringBuilder_MR();
            sb.AppendLine("Content-Transfer-Encoding: 8bit");
            sb.AppendLine("Content-Type: text/plain; charset={0}", enc.BodyName);
            sb.AppendLine();
            sb.AppendLine(Context);

            return sb.ToString();
        }

        /// <summary>
        /// 添付の情報を返却
        /// </summary>
        public static string str_GetContent(string Context, Dictionary<string, byte[]> dic_Attach)
        {
            // A null or empty dictionary falls back to the single-part form.
            if (dic_Attach == null || dic_Attach.Count == 0)
            {
                return str_GetContent(Context);
            }

            bool Base64Enabled = true;

            var enc = Encoding.UTF8;

            var sb = new class_Standard_Instance.StringBuilder_MR();

            //-------------------------

            // 区切り文字列
            var boundary = "GalveVia_Core_" + DateTime.Now.ToString5();

            //-------------------------

            // 「This is a multi-part message in MIME format.」
            // 日本語メールを作る

            sb.AppendLine("Content-Transfer-Encoding: 8bit");
            // The boundary is built from the current time and separates the text part from each
            // attachment.
            sb.AppendLine("Content-Type: multipart/mixed;");
            sb.AppendLine(" boundary=\"{0}\"", boundary);
            sb.AppendLine();
            sb.AppendLine("This is a multi-part message in MIME format. Generated by GalveVia_Mail.");

            //-------------------------

            // 区切り文字列：本文（text/plain）
            sb.AppendLine("--{0}", boundary);
            sb.AppendLine("Content-Type: text/plain; charset={0}; format=flowed", enc.BodyName);
            // Base64Enabled is set just above, so the text part is sent as Base64 of its UTF-8
            // bytes.
            sb.AppendLine("Content-Transfer-Encoding: {0}", Base64Enabled ? "Base64" : "8bit");
            sb.AppendLine();
            sb.AppendLine(Base64Enabled ? class_GalveVia_Aggregate.GetBase64_To80CrLf(class_GalveVia_Aggregate.ToByteArray(Context,enc)) : Context);
            sb.AppendLine();

            // 区切り文字列：添付（application/octet-stream）
            foreach (KeyValuePair<string, byte[]> data in dic_Attach)
            {
                sb.AppendLine("--{0}", boundary);
                // The MIME type comes from the file extension in the dictionary key. The key also
                // serves as both the attachment name and its file name.
                sb.AppendLine("Content-Type: {1}; charset={0};", enc.BodyName, System.Web.MimeMapping.GetMimeMapping(Path.GetExtension(data.Key)));
                sb.AppendLine(" name=\"{0}\"", data.Key);
                sb.AppendLine("Content-Transfer-Encoding: base64");
                sb.AppendLine("Content-Disposition: attachment;");
                sb.AppendLine(" filename=\"{0}\"", data.Key);
                sb.AppendLine();
                sb.AppendLine(data.Value.GetBase64_To80CrLf());
            }

            // 区切り文字列：終端
            sb.AppendLine("--{0}--", boundary);

            // The result ends with the closing "--boundary--" line.
            return sb.ToString();
        }
    }
}
