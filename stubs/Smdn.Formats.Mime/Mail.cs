// Stand-in for Smdn.Formats.Mime.Mail (Smdn.Formats.Mime is not served on NuGet):
// only the members class_CINET.cs calls; the MIME parsing is done by MimeKit.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Smdn.Formats.Mime
{
    /// <summary>
    /// メール（ヘッダーと、添付＝マルチパートを除く全ての末端パート）
    /// </summary>
    public class Mail : IDisposable
    {
        private readonly MimeKit.MimeMessage message;

        private Mail(MimeKit.MimeMessage message)
        {
            this.message = message;
            AttachedFiles = new ReadOnlyCollection<AttachedFile>(message.BodyParts.OfType<MimeKit.MimePart>().Select(p => new AttachedFile(p)).ToList());
        }

        /// <summary>ファイルから読み込む</summary>
        public static Mail Load(string file) { return new Mail(MimeKit.MimeMessage.Load(file)); }

        /// <summary>メールの文字列から読み込む</summary>
        public static Mail LoadMail(string mail) { return new Mail(Parse(mail)); }

        internal static MimeKit.MimeMessage Parse(string mail)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(mail)))
                return MimeKit.MimeMessage.Load(stream);
        }

        public string Subject { get { return message.Subject; } }

        /// <summary>Date ヘッダーが無ければ null</summary>
        public DateTimeOffset? Date { get { return message.Headers.Contains(MimeKit.HeaderId.Date) ? message.Date : (DateTimeOffset?)null; } }

        public string From { get { return message.Headers[MimeKit.HeaderId.From]; } }

        public string To { get { return message.Headers[MimeKit.HeaderId.To]; } }

        public MimeType MimeType { get { return new MimeType(message.Body.ContentType); } }

        public ReadOnlyCollection<AttachedFile> AttachedFiles { get; private set; }

        public void Dispose() { message.Dispose(); }
    }
}
