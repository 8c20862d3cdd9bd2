// Stand-in for Smdn.Formats.Mime.AttachedFile (Smdn.Formats.Mime is not served on NuGet):
// only the members class_CINET.cs calls, over a MimeKit MimePart.
using System.IO;

namespace Smdn.Formats.Mime
{
    /// <summary>
    /// 添付ファイル（末端パート）
    /// </summary>
    public class AttachedFile
    {
        private readonly MimeKit.MimePart part;

        internal AttachedFile(MimeKit.MimePart part) { this.part = part; }

        /// <summary>filename / name パラメータ。無ければ null</summary>
        public string FileName { get { return part.FileName; } }

        public MimeType MimeType { get { return new MimeType(part.ContentType); } }

        /// <summary>転送エンコーディングを解いた中身をファイルに保存する</summary>
        public void SaveContent(string path)
        {
            using (var stream = File.Create(path))
                part.Content.DecodeTo(stream);
        }
    }
}
