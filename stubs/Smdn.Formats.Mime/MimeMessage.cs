// Stand-in for Smdn.Formats.Mime.MimeMessage (Smdn.Formats.Mime is not served on NuGet):
// only the members class_CINET.cs calls; the MIME parsing is done by MimeKit.
using System.Text;

namespace Smdn.Formats.Mime
{
    /// <summary>
    /// MIME メッセージ（最上位の Content-Type）
    /// </summary>
    public class MimeMessage
    {
        private readonly MimeKit.ContentType contentType;

        private MimeMessage(MimeKit.ContentType contentType) { this.contentType = contentType; }

        /// <summary>メッセージの文字列から読み込む</summary>
        public static MimeMessage LoadMessage(string message)
        {
            using (var m = Mail.Parse(message))
                return new MimeMessage(m.Body.ContentType);
        }

        public string Boundary { get { return contentType.Boundary; } }

        /// <summary>charset パラメータ。無ければ RFC 2045 の既定 us-ascii</summary>
        public Encoding Charset { get { return contentType.Charset == null ? Encoding.ASCII : contentType.CharsetEncoding; } }

        public MimeType MimeType { get { return new MimeType(contentType); } }
    }
}
