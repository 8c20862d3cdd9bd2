// Stand-in for Smdn.Formats.Mime.MimeType (Smdn.Formats.Mime is not served on NuGet):
// only the members class_CINET.cs calls, read from a MimeKit ContentType.
namespace Smdn.Formats.Mime
{
    /// <summary>
    /// メディアタイプ（type/subtype）
    /// </summary>
    public class MimeType
    {
        internal MimeType(MimeKit.ContentType contentType)
        {
            Type = contentType.MediaType;
            SubType = contentType.MediaSubtype;
        }

        public string Type { get; private set; }

        public string SubType { get; private set; }

        public override string ToString() { return Type + "/" + SubType; }
    }
}
