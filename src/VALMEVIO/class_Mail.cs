/*
 * Shared core of the mail client. It holds the text encoding used on the wire, the last reply code
 * and message, two logs, the mail table filled by POP3, and the pending attachments. Every send
 * and receive in the other parts writes to the text log through p_str_CommandLog. Each also adds a
 * row to dttb_Command through fn_Command, so both logs grow for the life of the instance unless
 * int_POP3 resets the text log.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.Mail;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace VALMEVIO
{
    public partial class class_Mail : class_Mail_Element, IDisposable
    {
        /// <summary>
        /// Prefixes that mark client-sent lines and server-received lines in the text log.
        /// </summary>
        private const string SendC = "C > ";
        private const string RecvC = "S > ";

        private string _str_CommandLog;
        public event RecvMailOneEndEventHandler RETR_OneEnd;
        public event EventHandler RETR_AllEnd;

        /// <summary>
        /// enc
        /// </summary>
        public Encoding p_enc { get; set; }

        /// <summary>
        /// 受信した最後のコード
        /// </summary>
        private int p_int_ReceivedCode { get; set; }

        /// <summary>
        /// 受信した最後の内容
        /// </summary>
        private string p_str_ReceivedMessage { get; set; }

        /// <summary>
        /// CommandLogを操作する為の便宜的なプロパティ
        /// </summary>
        public string p_str_CommandLog
        {
            get
            {
                return this._str_CommandLog;
            }
            set
            {
                // Assigning appends rather than replaces: each set adds the value plus CRLF to the
                // log, so p_str_CommandLog = x records x as a new line.
                this._str_CommandLog += value + "\r\n";
            }
        }

        /// <summary>
        /// LastSendCommand
        /// </summary>
        private string p_str_LastSendCommand { get; set; }
        /// <summary>
        /// Null until int_POP3 creates a fresh table; SetMailRow and the POP3 readers then fill it.
        /// </summary>
        public db.dsMail.MailDataTable dttb_Mail;
        public db.dsCommand.CommandDataTable dttb_Command;

        /// <summary>
        /// Adds one row to dttb_Command. The compiler fills lineNumber with the caller's source
        /// line, so callers leave it out.
        /// </summary>
        private void fn_Command(e_log_proc e, string Command, [System.Runtime.CompilerServices.CallerLineNumber()] int lineNumber = 0)
        {
            var r = this.dttb_Command.NewCommandRow();

            r.Time = DateTime.Now;
            r.TimeString = r.Time.ToString2();

            r.Proc = e.ToString();

            r.Line = lineNumber;

            r.Command = Command;

            dttb_Command.AddCommandRow(r);
        }

        #region "ファイル添付"
        private Dictionary<string, Byte[]> dic_Attach = new Dictionary<string, Byte[]>();
        public bool p_bol_Attach_SendClear { get; set; }
        #endregion
        #region "コンストラクター//Dispose"
        public class_Mail()
        {
            // Default encoding for commands and replies. bol_Send_SMTP_AUTH replaces it with UTF-8
            // on this instance.
            p_enc = Encoding.GetEncoding(50220);

            p_bol_Attach_SendClear = true;

            this.dttb_Command = new db.dsCommand.CommandDataTable();
            fn_Command(e_log_proc.Program, "インスタンス化");
        }

        //IDisposable Support
        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion
    }
}
