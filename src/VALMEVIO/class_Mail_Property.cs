/*
 * Event argument and delegate for per-message notification during POP3 retrieval, plus the
 * category written to the Proc column of each command log row.
 */
using System;

namespace VALMEVIO
{
    public partial class class_Mail : class_Mail_Element, IDisposable
    {
        public class RecvMailOneEndEventArgs : EventArgs
        {
            private db.dsMail.MailRow _MailRow;

            public RecvMailOneEndEventArgs(db.dsMail.MailRow MailRow)
            {
                this._MailRow = MailRow;
            }

            public db.dsMail.MailRow MailRow
            {
                get
                {
                    return this._MailRow;
                }
            }
        }

        public delegate void RecvMailOneEndEventHandler(object sender, RecvMailOneEndEventArgs e);

        public enum e_log_proc
        {
            Program, Send, Recv
        }
    }
}
