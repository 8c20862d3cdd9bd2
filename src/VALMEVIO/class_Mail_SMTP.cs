/*
 * Sends one message to one recipient, either through SmtpClient or by speaking SMTP over a raw
 * socket. bol_Send_SMTP tries SmtpClient first. If it fails with attachments it retries without
 * them; if it fails without them it falls through to bol_Send_SMTP_AUTH. That method runs the
 * whole dialogue itself and checks each reply code with PermissionCode: greeting, EHLO or HELO,
 * optional STARTTLS, authentication chosen from the EHLO reply, MAIL FROM, RCPT TO and DATA.
 * Attachments are queued beforehand through bol_Send_AddAttach and cleared after a successful send
 * when p_bol_Attach_SendClear is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.Mail;
using System.Text;
using System.Security.Cryptography;
using System.Runtime;

namespace VALMEVIO
{
    public partial class class_Mail : class_Mail_Element, IDisposable
    {
        #region "送信"        
        /// <summary>
        /// SmtpClient扱い
        /// </summary>
        public bool bol_Send_SMTP(string str_To, string str_Subject, string str_Body, bool SendAttach = true)
        {
            p_str_LastSendCommand = null;

            fn_Command(e_log_proc.Program, "SMTP(SmtpClient) Start.");

            this.p_str_CommandLog = "＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿";
            this.p_str_CommandLog = "SMTP(SmtpClient) Start. " + DateTime.Now.ToString3();
            this.p_str_CommandLog = "￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣";

            this.p_str_CommandLog = "(C#)" + "SendServer : " + Send.Server + ", PORT : " + Send.PORT + ", SendAttach : " + SendAttach.ToString();
            // Attachments are written to a timestamped TEMP folder beside the executable, because
            // each Attachment here is built from a file path.
            var tempFolder = class_GalveVia_Aggregate.str_ExePath(true) + "TEMP" + DateTime.Now.ToString5();
            try
            {
                // https://msdn.microsoft.com/en-us/library/system.net.mail.mailmessage.aspx
                this.p_str_CommandLog = "new MailMessage".GetFLDM();
                using (var m = new MailMessage(Address, str_To))
                {
                    // ファイル添付
                    if (SendAttach && this.dic_Attach.Count > 0)
                    {
                        if (tempFolder.bol_CreateDirectory(true))
                        {
                            foreach (KeyValuePair<string, byte[]> data in this.dic_Attach)
                            {
                                string path = Path.Combine(tempFolder, data.Key);
                                // A file that fails to save is skipped rather than failing the
                                // send.
                                if (data.Value.Save_byteA_To_BinaryFile(path))
                                {
                                    m.Attachments.Add(new Attachment(path));
                                }
                            }
                        }
                    }
                    // https://msdn.microsoft.com/ja-jp/library/system.net.mail.smtpclient.aspx
                    this.p_str_CommandLog = "new SmtpClient".GetFLDM();
                    using (var smtp = new SmtpClient())
                    {
                        smtp.Host = Send.Server;
                        smtp.Port = Send.PORT;
                        smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                        smtp.UseDefaultCredentials = false;

                        // Subject
                        m.Subject = str_Subject;

                        // Body
                        m.Body = str_Body;

                        // .Send
                        this.p_str_CommandLog = "Send".GetFLDM();
                        smtp.Send(m);
                    }
                }
                // Runs only after a successful send, so a failed send keeps the queue for the
                // fallback paths.
                if (this.p_bol_Attach_SendClear)
                {
                    this.dic_Attach = new Dictionary<string, Byte[]>();
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.Console_Write();
                this.p_str_CommandLog = ex.Message.GetFLDM();

                // エビデンス
                fn_Command(e_log_proc.Program, ex.Message);

                // つまり:Attachがダメだったパターン
                bool result = false;
                // On a first failure with attachments, the send is retried once with SendAttach
                // false. If that inner call also fails, it takes the else branch and calls
                // bol_Send_SMTP_AUTH with its default SendAttach of true, so the socket path still
                // tries the queued attachments.
                if (SendAttach && this.dic_Attach.Count > 0)
                {
                    this.p_str_CommandLog = "添付有りと判断したので再起します。".GetFLDM();
                    result = bol_Send_SMTP(str_To, str_Subject, str_Body, false);
                }
                // つまり:SmtpClient以外で送信するか(再起した場合は再起先で試行済み)
                else
                {
                    this.p_str_CommandLog = "NetworkStreamでの送信を試行します。".GetFLDM();
                    result = bol_Send_SMTP_AUTH(str_To, str_Subject, str_Body);
                }

                return result;
            }
            finally
            {
                // Only the call that wrote attachments deletes the folder. By this point the
                // MailMessage using block has ended, and disposing the message has released the
                // attachment files.
                if (SendAttach && Directory.Exists(tempFolder))
                {
                    tempFolder.bol_File_And_Directory_Delete(false);
                }

                this.p_str_CommandLog = "＿＿＿＿＿";
                this.p_str_CommandLog = "SMTP End.";
                this.p_str_CommandLog = "￣￣￣￣￣";
            }
        }

        #region "AUTH付"
        public enum e_SmtpAuth
        {
            None,
            Plain,
            Login,
            CramMd5
        }

        public bool bol_Send_SMTP_AUTH(string To, string Subject, string Body, bool SendAttach = true)
        {
            // Cleared so the greeting is read as a single-line reply.
            p_str_LastSendCommand = null;

            fn_Command(e_log_proc.Program, "SMTP(TcpClient) Start.");

            if (To != null)
            {
                // Line breaks are removed so the address cannot split the RCPT TO command or the
                // To header into extra lines.
                To = To.Replace("\r", "").Replace("\n", "");
            }

            // UTF-8 is set on the instance and stays for later calls, including POP3 reads. Both
            // fn_ToBase64 and the Subject charset use it.
            p_enc = Encoding.UTF8;

            Func<string, string> fn_ToBase64 = (str) =>
            {
                return Convert.ToBase64String(this.p_enc.GetBytes(str));
            };

            this.p_str_CommandLog = "＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿";
            this.p_str_CommandLog = "SMTP(TcpClient) Start. " + DateTime.Now.ToString3();
            this.p_str_CommandLog = "￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣";

            try
            {
                using (var tcpClient = new TcpClient())
                {
                    this.p_str_CommandLog = "C > C#)" + "SendServer : " + Send.Server + ", PORT : " + Send.PORT + ", SendAttach : " + SendAttach;

                    tcpClient.ReceiveTimeout = TimeOut * 1000;
                    tcpClient.SendTimeout = TimeOut * 1000;

                    tcpClient.Connect(Send.Server, Send.PORT);

                    using (var nws = tcpClient.GetStream())
                    using (var ssl = new SslStream(nws))
                    {
                        Stream stream = nws;
                        // The lambda captures the variable stream, not its current value, so after
                        // the STARTTLS switch every later call goes over TLS.
                        Func<string, string> fn_nws_Send_And_Recv = (command) =>
                        {
                            // 応答
                            return this.fn_nws_Send_And_Recv(stream, command);
                        };

                        // サーバー接続確認
                        this.p_str_CommandLog = str_nws_Recv(nws);
                        // The greeting must carry code 220 before anything is sent.
                        this.PermissionCode(Code: new int[] { 220 });

                        // EhloHelo
                        var str_EHLO_HELO = fn_nws_Send_And_Recv("EHLO " + class_InformationGet.p_str_Get_LocalHostName_DNSName);
                        // If EHLO does not return 250, the code falls back to HELO, whose reply
                        // then stands in for the capability list.
                        if (this.p_int_ReceivedCode != 250)
                        {
                            // サーバがESMTP未対応
                            str_EHLO_HELO = fn_nws_Send_And_Recv("HELO " + class_InformationGet.p_str_Get_LocalHostName_DNSName);
                            this.PermissionCode(Code: new int[] { 250 });
                        }

                        // サーバーがSTARTTLSに対応していれば、認証の前にTLSに切り替える
                        if (str_EHLO_HELO.IndexOf("STARTTLS") != -1)
                        {
                            fn_nws_Send_And_Recv("STARTTLS");
                            this.PermissionCode(Code: new int[] { 220 });
                            ssl.AuthenticateAsClient(Send.Server);
                            stream = ssl;
                            // Capabilities are read again over TLS, and the authentication choice
                            // below uses this newer reply.
                            str_EHLO_HELO = fn_nws_Send_And_Recv("EHLO " + class_InformationGet.p_str_Get_LocalHostName_DNSName);
                            this.PermissionCode(Code: new int[] { 250 });
                        }

                        // SmtpAuthの種類
                        var SmtpAuth = e_SmtpAuth.None;
                        #region "Smtp認証の種類"
                        // Mechanisms are chosen by substring in the EHLO reply, in the order
                        // CRAM-MD5, then LOGIN, then PLAIN. If none appears, no AUTH is sent.
                        if (str_EHLO_HELO.IndexOf("CRAM-MD5") != -1)
                        {
                            SmtpAuth = e_SmtpAuth.CramMd5;
                        }
                        else if (str_EHLO_HELO.IndexOf("LOGIN") != -1)
                        {
                            SmtpAuth = e_SmtpAuth.Login;
                        }
                        else if (str_EHLO_HELO.IndexOf("PLAIN") != -1)
                        {
                            SmtpAuth = e_SmtpAuth.Plain;
                        }

                        fn_Command(e_log_proc.Program, SmtpAuth.ToString());

                        ("EH_HE_LO:" + str_EHLO_HELO).Console_Write();
                        ("SmtpAuth:" + SmtpAuth.ToString()).Console_Write();
                        #endregion

                        // AUTH
                        switch (SmtpAuth)
                        {
                            case e_SmtpAuth.CramMd5:
                                {
                                    fn_nws_Send_And_Recv("AUTH CRAM-MD5");
                                    // A 502 reply here, or in the two cases below, skips the
                                    // mechanism; the dialogue then goes on to MAIL FROM without
                                    // authenticating.
                                    if (this.p_int_ReceivedCode != 502)
                                    {
                                        // The challenge follows "334 ", so Substring(4) skips the
                                        // code and the space before Base64 decoding.
                                        this.PermissionCode(Code: new int[] { 334 });
                                        // Base64で返ってきた文字を抽出してバイナリに変換 
                                        byte[] bDigest = Convert.FromBase64String(this.p_str_ReceivedMessage.Substring(4));
                                        // パスワードをバイナリに変換し64byteに満たない場合は0でパディングします
                                        HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(Send.SMTP.Password));
                                        // ハッシュを取得
                                        byte[] hash = hmac.ComputeHash(bDigest);
                                        hmac.Dispose();
                                        // The response is the account, a space, and the lowercase
                                        // hex HMAC-MD5 digest of the challenge, sent as Base64
                                        // through the ToBase64 helper.
                                        string outStr = Send.SMTP.Account + " " + hash.ToHexString().ToLower();
                                        fn_nws_Send_And_Recv(outStr.ToBase64());
                                        this.PermissionCode(Code: new int[] { 235 });
                                    }
                                    break;
                                }

                            case e_SmtpAuth.Login:
                                {
                                    fn_nws_Send_And_Recv("AUTH LOGIN");
                                    if (this.p_int_ReceivedCode != 502)
                                    {
                                        // The account goes through the lambda and is logged. The
                                        // password goes through the direct overload with
                                        // bol_Secret true, which the lambda cannot pass, so it is
                                        // masked.
                                        this.PermissionCode(Code: new int[] { 334 });
                                        // 'ユーザー名をベース64でエンコード  
                                        fn_nws_Send_And_Recv(fn_ToBase64(Send.SMTP.Account));

                                        this.PermissionCode(Code: new int[] { 334 });
                                        // パスワードをベース64でエンコード  
                                        this.fn_nws_Send_And_Recv(stream, fn_ToBase64(Send.SMTP.Password), true);

                                        this.PermissionCode(Code: new int[] { 235 });
                                    }
                                    break;
                                }
                            case e_SmtpAuth.Plain:
                                {
                                    fn_nws_Send_And_Recv("AUTH PLAIN");
                                    if (this.p_int_ReceivedCode != 502)
                                    {
                                        this.PermissionCode(Code: new int[] { 334 });

                                        // userIdString, authId, password を NULL文字でつないだ文字列を Base64 エンコードして送ります。
                                        var str_AuthPlain = Send.SMTP.Account + '\x0000' + Send.SMTP.Account + '\x0000' + Send.SMTP.Password;
                                        // Sent with bol_Secret true so the encoded credentials are
                                        // masked in the logs.
                                        this.fn_nws_Send_And_Recv(stream, fn_ToBase64(str_AuthPlain), true);
                                        this.PermissionCode(Code: new int[] { 235 });
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                        // From
                        fn_nws_Send_And_Recv("MAIL FROM:<" + Address + ">");
                        this.PermissionCode(Code: new int[] { 250 });

                        // To
                        fn_nws_Send_And_Recv("RCPT TO:<" + To + ">");
                        // A recipient refused with any code other than 250 or 251 throws, using
                        // the server's own reply text as the message.
                        if (!this.p_int_ReceivedCode.Or(250, 251))
                        {
                            throw new Exception(this.p_str_ReceivedMessage);
                        }
                        this.PermissionCode(Code: new int[] { 250, 251 });
                        // Send Mail
                        fn_nws_Send_And_Recv("DATA");
                        // A 354 reply means the server now accepts message text until a line
                        // holding only a dot.
                        this.PermissionCode(Code: new int[] { 354 });
                        
                        var sb = new class_Standard_Instance.StringBuilder_MR();

                        sb.AppendLine("From: {0}", Address);
                        sb.AppendLine("To: {0}", To);
                        // The subject is sent as an encoded word: the charset name of p_enc
                        // followed by the Base64 of the subject's bytes.
                        sb.AppendLine("Subject: =?{0}?B?{1}?=", p_enc.BodyName, fn_ToBase64(Subject));

                        //---------------------
                        // 改行に注意

                        sb.AppendLine("A-Mailer: {0}", "VALMEVIO.class_Mail");
                        sb.AppendLine("A-Mailer-Version: {0}", class_Developer_LorviDor.APP_Version);
                        sb.AppendLine("A-SendAlgorithmCreator: {0}", "dalritia");

                        sb.AppendLine("MIME-Version: {0}", "1.0");
                        sb.AppendLine("Content-Language: {0}", "ja");

                        // Body lines that start with a dot get a second dot, so the server does
                        // not read them as the end of the data.
                        if (SendAttach && this.dic_Attach.Count > 0)
                        {
                            sb.AppendLine(class_MIME.str_GetContent(Body,this.dic_Attach).Replace("\r\n.", "\r\n.."));
                        }
                        else
                        {
                            sb.AppendLine(class_MIME.str_GetContent(Body).Replace("\r\n.", "\r\n.."));
                        }

                        //---------------------
                        // (.)は単独行で送信する

                        sb.Append(".");

                        // The preceding AppendLine leaves the dot on a line of its own, and
                        // fn_nws_Send adds the final CRLF, which produces the "\r\n.\r\n"
                        // terminator. The reply to it must be 250.
                        fn_nws_Send_And_Recv(sb.ToString());

                        //---------------------

                        this.PermissionCode(Code: new int[] { 250 });

                        System.Web.MimeMapping.GetMimeMapping(".txt");

                        fn_nws_Send_And_Recv("QUIT");
                    }
                }
                // The queue is cleared only on success, so a failed send keeps attachments for the
                // retry below.
                if (this.p_bol_Attach_SendClear)
                {
                    this.dic_Attach = new Dictionary<string, Byte[]>();
                }

                return true;
            }
            catch (Exception ex)
            {
                ("class_Send_SMTP.Send " + "\r\n" + " LastMessage : " + this.p_str_ReceivedMessage).Console_Write(ex);
                this.p_str_CommandLog = ex.Message.GetFLDM();

                // エビデンス
                fn_Command(e_log_proc.Program, ex.Message);

                // つまり:Attachがダメだったパターン
                bool result = false;
                // Retries once without attachments. There is no other fallback, so a second
                // failure returns false.
                if (SendAttach && this.dic_Attach.Count > 0)
                {
                    this.p_str_CommandLog = "添付有りと判断したので再起します。".GetFLDM();
                    result = bol_Send_SMTP_AUTH(To, Subject, Body, false);
                }


                return result;
            }
            finally
            {
                this.p_str_CommandLog = "＿＿＿＿＿";
                this.p_str_CommandLog = "SMTP End.";
                this.p_str_CommandLog = "￣￣￣￣￣";
            }
        }
        #endregion

        #region "ファイル添付"
        public bool bol_Send_AddAttach(string FileName, Byte[] data)
        {
            // Null or empty data is refused with false. Dictionary.Add throws ArgumentException if
            // FileName is already queued.
            if (data == null || data.Length == 0)
            {
                return false;
            }
            this.dic_Attach.Add(FileName, data);
            return true;
        }

        public bool bol_Send_AddAttach(string FileName, string Content)
        {
            // Blank or whitespace-only text is refused; any other text is queued as UTF-8 bytes.
            if (string.IsNullOrWhiteSpace(Content))
            {
                return false;
            }
            return this.bol_Send_AddAttach(FileName, Encoding.UTF8.GetBytes(Content));
        }

        public bool bol_Send_AddAttach(FileInfo fi)
        {
            // A missing file returns false. The key is the bare file name, which later becomes the
            // attachment name and the temp file name.
            if (!fi.Exists)
            {
                return false;
            }
            Byte[] data = fi.FullName.byteA_Load_From_BinaryFile();
            return bol_Send_AddAttach(fi.Name, data);
        }

        public bool bol_Send_AddAttach(string FilePath)
        {
            // Wraps the path in a FileInfo so the existence check in that overload applies.
            return this.bol_Send_AddAttach(new FileInfo(FilePath));
        }
        #endregion        
        #endregion
    }
}
