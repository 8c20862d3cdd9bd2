/*
 * Appends lines to one UTF-8 file whose path is fixed at construction; each Write opens the file,
 * appends one CRLF-terminated line and closes it.
 */
using System;
using System.IO;
using System.Text;

namespace LitesNavi_AuthIniUpdate
{
    /// <summary>
    /// 実行ログ。1 回の実行で 1 ファイルに追記し、報告メールにはこのファイルを添付する。
    /// </summary>
    public class UpdateLog
    {
        public string FilePath { get; private set; }

        public UpdateLog(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// args を渡したときだけ書式化する。渡さなければ format をそのまま書くので、"{" を含む文も書ける。
        /// </summary>
        public void Write(string format, params object[] args)
        {
            string line = args == null || args.Length == 0 ? format : String.Format(format, args);
            // The file is created on the first write, so a path whose folder does not exist makes
            // this throw.
            File.AppendAllText(FilePath, line + "\r\n", Encoding.UTF8);
        }

        public void WriteBlank()
        {
            Write("");
        }
    }
}
