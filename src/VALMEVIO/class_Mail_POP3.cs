/*
 * Reads mail from a POP3 server over a socket. int_POP3 clears the mail table and text log,
 * connects with the configured timeout and reads the greeting. It switches to TLS when the server
 * offers STLS, logs in with USER and PASS, then hands the open stream to the reader chosen by
 * e_GetType. POP3_RETR and POP3_HEADER fetch each message with RETR and pass it to SetMailRow,
 * while POP3_LIST records only index and size. Any exception is logged and makes the result -1;
 * otherwise the row count is returned.
 */
using System;
using System.Data;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;

namespace VALMEVIO
{
    public partial class class_Mail : class_Mail_Element, IDisposable
    {
        public void POP3_LocalData(string[] strA_full_text)
        {
        }

        /// <summary>
        /// Chooses which reader int_POP3 runs once logged in.
        /// </summary>
        public enum e_GetType
        {
            RETR,
            LIST,
            HEADER
        }
        public int int_POP3(e_GetType e)
        {
            // A new table is made on each call, so rows from earlier calls are not kept.
            dttb_Mail = new db.dsMail.MailDataTable();

            // Clearing the last command makes the greeting read as a single line; the next line
            // empties the text log.
            p_str_LastSendCommand = null;
            _str_CommandLog = null;

            this.fn_Command(e_log_proc.Program, "POP Start.");

            this.p_str_CommandLog = "＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿";
            this.p_str_CommandLog = "POP Start.";
            this.p_str_CommandLog = "￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣￣";

            this.p_str_CommandLog = RecvC + ("RecvServer : " + Recv.Server + ", PORT : " + Recv.PORT);

            using (var tcpClient = new TcpClient())
            {
                // TimeOut is in seconds, while the socket timeouts take milliseconds.
                tcpClient.ReceiveTimeout = TimeOut * 1000;
                tcpClient.SendTimeout = TimeOut * 1000;
                try
                {
                    tcpClient.Connect(Recv.Server, Recv.PORT);

                    using (var nws = tcpClient.GetStream())
                    using (var ssl = new SslStream(nws))
                    {
                        Stream stream = nws;
                        this.p_str_CommandLog = this.str_nws_Recv(nws);

                        // サーバーがSTLSに対応していれば、パスワードを送る前にTLSに切り替える
                        if (this.fn_nws_Send_And_Recv(nws, "CAPA").IndexOf("\r\nSTLS") != -1 && this.fn_nws_Send_And_Recv(nws, "STLS").StartsWith("+OK"))
                        {
                            // The short-circuit && means STLS is sent only when CAPA lists it at
                            // the start of a line. After +OK, the same connection is wrapped in
                            // TLS and all later commands go through stream.
                            ssl.AuthenticateAsClient(Recv.Server);
                            stream = ssl;
                        }

                        this.fn_nws_Send_And_Recv(stream, "USER " + Account);
                        // Passing true masks the password in both logs.
                        this.fn_nws_Send_And_Recv(stream, "PASS " + Password, true);

                        this.fn_Command(e_log_proc.Program, e.ToString());

                        switch (e)
                        {
                            case e_GetType.RETR:
                                this.POP3_RETR(stream);
                                break;
                            case e_GetType.LIST:
                                this.POP3_LIST(stream);
                                break;
                            case e_GetType.HEADER:
                                this.POP3_HEADER(stream);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.Console_Write();
                    p_str_CommandLog = ex.Message;

                    fn_Command(e_log_proc.Program, ex.Message);

                    // The finally block still writes the end marker before -1 is returned.
                    return -1;
                }
                finally
                {

                    this.p_str_CommandLog = "＿＿＿＿";
                    this.p_str_CommandLog = "POP End.";
                    this.p_str_CommandLog = "￣￣￣￣";
                }

            }

            return this.dttb_Mail.Rows.Count;
        }

        /// <summary>
        /// ネットワークストリームを作成済のPOP3
        /// </summary>
        private void POP3_RETR(Stream nws_Temp)
        {
            // STAT answers "+OK count size", so the second word is the message count. For example,
            // "+OK 3 1200" gives 3, and messages 1 to 3 are fetched.
            int Max = int.Parse(fn_nws_Send_And_Recv(nws_Temp, "STAT").Split(' ')[1]);

            for (int i = 1; i <= Max; i++)
            {
                this.fn_nws_Send(nws_Temp, "RETR " + i.ToString());

                string full_text = this.str_nws_Recv(nws_Temp);
                // Drops the +OK status line and the last three characters left from the multi-line
                // terminator, leaving only the message text.
                string str_ModifiedContent = full_text.Substring(full_text.IndexOf("\r\n") + 2).Right_Delete(3);

                //===============================================================================
                this.SetMailRow(i, str_ModifiedContent, false);
                //===============================================================================

                if (Recv.AfterDel)
                {
                    // DELE only marks the message; the server removes it when QUIT ends the
                    // session.
                    this.fn_nws_Send(nws_Temp, "DELE " + i.ToString());
                    this.p_str_CommandLog = this.str_nws_Recv(nws_Temp);
                }

                if (RETR_OneEnd != null)
                {
                    // The handler receives the row just added, which is the last one in dttb_Mail.
                    RETR_OneEnd(this, new RecvMailOneEndEventArgs(this.dttb_Mail[this.dttb_Mail.Rows.Count - 1]));
                }

            }
            this.fn_nws_Send_And_Recv(nws_Temp, "QUIT");

            if (this.RETR_AllEnd != null)
            {
                // Raised after QUIT, once every message has been read.
                this.RETR_AllEnd(this, new EventArgs());
            }

        }

        private void POP3_LIST(Stream nws_Temp)
        {
            this.fn_nws_Send_And_Recv(nws_Temp, "NOOP");
            this.fn_nws_Send_And_Recv(nws_Temp, "STAT");
            string str_List = this.fn_nws_Send_And_Recv(nws_Temp, "LIST");
            this.fn_nws_Send_And_Recv(nws_Temp, "QUIT");

            // Only lines that split into exactly two words, as "index size" lines do, become rows.
            // This reply is parsed after QUIT has already been sent.
            foreach (string l in str_List.strA_GetLine())
            {
                var word = l.Split(' ');

                if (word.Length == 2)
                {
                    var r = this.dttb_Mail.NewMailRow();
                    r.mail_index = word[0].int_Parse();
                    r.size = word[1].lng_Parse();

                    this.dttb_Mail.Rows.Add(r);
                }
            }
        }

        private void POP3_HEADER(Stream nws_Temp)
        {
            // The LIST and NOOP replies are only logged; the message count comes from STAT.
            this.fn_nws_Send_And_Recv(nws_Temp, "LIST");
            this.fn_nws_Send_And_Recv(nws_Temp, "NOOP");
            int Max = int.Parse(this.fn_nws_Send_And_Recv(nws_Temp, "STAT").Split(' ')[1]);

            for (int i = 1; i <= Max; i++)
            {
                this.fn_nws_Send(nws_Temp, "RETR " + i.ToString());

                string full_text = this.str_nws_Recv(nws_Temp);
                string str_ModifiedContent = full_text.Substring(full_text.IndexOf("\r\n") + 2).Right_Delete(3);

                // Passing true keeps only the header fields, and no events are raised in this
                // mode.
                this.SetMailRow(i, str_ModifiedContent, true);

                if (Recv.AfterDel)
                {
                    this.fn_nws_Send(nws_Temp, "DELE " + i.ToString());
                    this.p_str_CommandLog = this.str_nws_Recv(nws_Temp);
                }
            }
            this.fn_nws_Send_And_Recv(nws_Temp, "QUIT");
        }
    }
}
