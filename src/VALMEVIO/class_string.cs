/*
 * Extension methods that forward string, exception and byte-array calls to
 * class_Developer_LorviDor and class_GalveVia_Aggregate. The file also holds a few self-contained
 * conversions and a temp-file read of MIME attachments. Nothing here keeps state.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace VALMEVIO
{
    /// <summary>文字列。</summary>
    public static class class_string
    {
        #region コンソール出力
        public static void Console_Write(this string str_Message)
        {
            class_Developer_LorviDor.Console_Write(str_Message);
        }

        public static void Console_Write(this string str_Message, Exception ex)
        {
            class_Developer_LorviDor.Console_Write(str_Message, ex);
        }

        /// <summary>
        /// The caller's file path, line number and member name are filled in at the call site
        /// unless passed explicitly, then handed on with the exception.
        /// </summary>
        public static void Console_Write(this Exception ex, [CallerFilePath] string str_File = "", [CallerLineNumber] int int_Line = 0, [CallerMemberName] string str_Member = "")
        {
            class_Developer_LorviDor.Console_Write(ex, str_File, int_Line, str_Member);
        }

        public static string GetFLDM(this string str_Message, [CallerFilePath] string str_File = "", [CallerLineNumber] int int_Line = 0, [CallerMemberName] string str_Member = "")
        {
            return class_Developer_LorviDor.GetFLDM(str_Message, str_File, int_Line, str_Member);
        }
        #endregion

        #region 変換
        /// <summary>UTF-8のBase64</summary>
        public static string ToBase64(this string str_Target)
        {
            // Encodes the string as UTF-8 bytes before Base64, so "A" becomes "QQ=="; a null
            // string throws.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str_Target));
        }

        /// <summary>区切り無しの16進文字列（大文字）</summary>
        public static string ToHexString(this byte[] byteA_Target)
        {
            return class_GalveVia_Aggregate.ToHexString(byteA_Target);
        }

        /// <summary>
        /// RFC 2047 のエンコードワード（=?charset?B/Q?...?=）を復号する
        /// </summary>
        public static string str_DecodeEncodedWordValue(this string str_Target)
        {
            // The string is turned back into UTF-8 bytes because the decoder works on bytes.
            return MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(str_Target));
        }
        #endregion

        #region ファイル
        public static bool Save_byteA_To_BinaryFile(this byte[] byteA_Target, string str_Path)
        {
            return class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_Target, str_Path);
        }

        public static byte[] byteA_Load_From_BinaryFile(this string str_Path)
        {
            return class_GalveVia_Aggregate.byteA_Load_From_BinaryFile(str_Path);
        }

        /// <summary>添付ファイルの中身：一時ファイルに保存して読み、消す</summary>
        public static byte[] ReadContentAsBinary_MR(this Smdn.Formats.Mime.AttachedFile file)
        {
            // The "N" format gives a 32-hex-digit name with no hyphens in the user temp folder, so
            // concurrent calls use different files.
            string str_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                file.SaveContent(str_Path);
                return File.ReadAllBytes(str_Path);
            }
            finally
            {
                // Runs whether reading succeeded or not; File.Delete does not throw when
                // SaveContent never created the file.
                File.Delete(str_Path);
            }
        }
        #endregion
    }
}
