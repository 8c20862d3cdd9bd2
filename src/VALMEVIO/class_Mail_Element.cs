/*
 * Holds mail connection settings: the account, password and From address, a timeout in seconds,
 * and separate receive and send server settings. The SMTP credentials keep a reference to their
 * owning object. When p_bol_SMTP_Same is true they read the main Account and Password instead of
 * their own stored values. The nested objects are made once and exposed as read-only properties.
 */
namespace VALMEVIO
{
    /// <summary>
    /// メールの接続情報（class_Mailの基底）
    /// </summary>
    public class class_Mail_Element
    {
        /// <summary>アカウント(POP3 USER)</summary>
        public string Account { get; set; }

        /// <summary>パスワード(POP3 PASS)</summary>
        public string Password { get; set; }

        /// <summary>メールアドレス(From)</summary>
        public string Address { get; set; }

        /// <summary>送受信のタイムアウト(秒)</summary>
        public int TimeOut { get; set; } = 30;

        /// <summary>true : SMTP認証に Account / Password を使う</summary>
        public bool p_bol_SMTP_Same { get; set; }

        /// <summary>受信(POP3)</summary>
        public c_Recv Recv { get; } = new c_Recv();

        /// <summary>送信(SMTP)</summary>
        public c_Send Send { get; }

        public class_Mail_Element()
        {
            // Send is created in the constructor, not in an initializer, because it needs this for
            // the SMTP parent link.
            Send = new c_Send(this);
        }

        public class c_Recv
        {
            public string Server { get; set; }
            public int PORT { get; set; }

            /// <summary>true : 受信後にサーバーから削除(DELE)</summary>
            public bool AfterDel { get; set; }
        }

        public class c_Send
        {
            public string Server { get; set; }
            public int PORT { get; set; }
            public c_SMTP SMTP { get; }

            public c_Send(class_Mail_Element parent)
            {
                SMTP = new c_SMTP(parent);
            }
        }

        /// <summary>SMTP認証</summary>
        public class c_SMTP
        {
            private readonly class_Mail_Element parent;
            private string _Account;
            private string _Password;

            public c_SMTP(class_Mail_Element parent)
            {
                this.parent = parent;
            }

            public string Account
            {
                // The flag is read on every get, so switching p_bol_SMTP_Same takes effect at
                // once. The setter always stores into _Account, and that value is ignored while
                // the flag is true.
                get { return parent.p_bol_SMTP_Same ? parent.Account : _Account; }
                set { _Account = value; }
            }

            public string Password
            {
                // Password follows the same rule as Account: the parent's value is used while the
                // flag is true.
                get { return parent.p_bol_SMTP_Same ? parent.Password : _Password; }
                set { _Password = value; }
            }
        }
    }
}
