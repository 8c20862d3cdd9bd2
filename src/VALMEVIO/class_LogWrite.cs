/*
 * Appends timestamped log lines to a file, can echo them to the console, and copies, moves or
 * creates files beside the log. Every file-touching call except SaveText, MoveFile and CopyFile
 * first checks bol_ExecuteOK. That check requires FullPath and creates the log directory and its
 * copy/move subfolder on each call. Write builds one formatted line from caller info and writes it
 * with up to ten attempts; WriteMO and WriteLMO write raw text with the same retry. FullPath,
 * CopyMoveTo_FolderName and cls_Encode are read on each call rather than cached, so changing them
 * takes effect on the next write.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.IO;
using System.Text;

namespace VALMEVIO
{
    /// <summary>
    /// LOG保存クラス
    /// </summary>
    public class class_LogWrite
    {
        public string FullPath { get; set; }

        public string DirName
        {
            // Trims any trailing backslash before adding one, so the result ends in exactly one: a
            // root directory "C:\" becomes "C:" and then "C:\" again. Reading this with a null
            // FullPath fails, which is why bol_ExecuteOK tests FullPath first.
            get { return Path.GetDirectoryName(FullPath).TrimEnd('\\') + "\\"; }
        }

        public string FileName
        {
            get { return Path.GetFileName(FullPath); }
        }

        public bool p_bol_ConsoleWrite { get; set; }

        public bool p_bol_ConsoleFormat { get; set; }

        public string CopyMoveTo_FolderName { get; set; }

        public string CopyMoveTo_DirName
        {
            get
            {
                // With no folder name the copy/move target is the log directory itself; otherwise
                // it is a subfolder, e.g. folder "bak" gives DirName + "bak\".
                if (string.IsNullOrWhiteSpace(CopyMoveTo_FolderName))
                {
                    return DirName;
                }
                return DirName + CopyMoveTo_FolderName + "\\";
            }
        }

        /// <summary>
        /// Encoding used by Write, WriteMO and the string overload of CreateFile; SaveText takes
        /// its own encoding argument instead.
        /// </summary>
        public Encoding cls_Encode = Encoding.UTF8;

        #region コンストラクタ

        public class_LogWrite()
        {
            this.p_bol_ConsoleWrite = true;
            this.p_bol_ConsoleFormat = true;
        }

        public class_LogWrite(string str_LogFile_FullPath)
        {
            this.p_bol_ConsoleWrite = true;
            this.p_bol_ConsoleFormat = true;

            this.FullPath = str_LogFile_FullPath;
        }

        /// <summary>
        /// Unlike the other two constructors this one doesn't set the console flags, so both stay
        /// false and Write and WriteMO write only to the file.
        /// </summary>
        public class_LogWrite(string str_LogFile_DirName, string str_LogFile_FileName)
        {
            this.FullPath = System.IO.Path.Combine(str_LogFile_DirName, str_LogFile_FileName);
        }

        #endregion コンストラクタ

        #region プロパティ

        /// <summary>
        /// Recomputed on every call. It short-circuits on an empty FullPath before DirName is read,
        /// then creates the log directory and the copy/move directory; a false result makes the
        /// caller return without writing.
        /// </summary>
        private bool bol_ExecuteOK
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.FullPath) &&
                        class_GalveVia_Aggregate.bol_CreateDirectory(this.DirName, true) &&
                        class_GalveVia_Aggregate.bol_CreateDirectory(this.CopyMoveTo_DirName, true);
            }
        }

        #endregion プロパティ

        #region LogWrite

        /// <summary>
        /// コンソール出力
        /// </summary> 
        public void Write(string message,
              [CallerLineNumber] int lineNumber = 0,
              [CallerMemberName] string caller = null,
              [CallerFilePathAttribute] string file = null,
              params object[] args)
        {
            // When the path check fails nothing happens, not even console output; compare WriteMO,
            // which echoes to the console before its check.
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            if (message == null)
            {
                message = string.Empty;
            }

            // args comes after the optional caller parameters, so formatting applies only when
            // extra arguments are actually passed; without them the message is used verbatim,
            // braces included.
            if (args.Length != 0)
            {
                message = string.Format(message, args);
            }

            #region メッセージ整形

            // A multi-line message gets a leading line break so its first line starts below the
            // header; a break at index 0 or 1 doesn't trigger this, e.g. "ab\r\ncd" is prefixed
            // but "\r\ncd" isn't.
            if (message.IndexOf("\r\n") > 1)
            {
                message = "\r\n" + message;
            }


            // Header layout: source file name, line number padded to five digits in brackets (42
            // gives [00042]), local time with weekday to ten-thousandths of a second, caller name
            // in single quotes, then a colon and the message.
            string bufferLogDump = string.Format("{0}[{1}]{2}'{3}':{4}",
                        Path.GetFileName(file), lineNumber.ToString("00000"), DateTime.Now.ToString("yyyy/MM/dd(ddd)HH:mm:ss.ffff"), caller, message);

            #endregion メッセージ整形

            #region Consoleへ出力

            if (this.p_bol_ConsoleWrite)
            {
                // Unformatted console mode prints the bare message, while the file still receives
                // the full header line.
                if (this.p_bol_ConsoleFormat)
                {
                    Console.WriteLine(bufferLogDump);
                }
                else
                {
                    Console.WriteLine(message);
                }
            }

            #endregion Consoleへ出力


            #region ファイルへ出力


            // ファイルへの書き込み失敗をカバー
            for (int i = 0; i < 10; i++)
            {
                // Up to ten attempts, 5 ms apart, cover a file briefly held elsewhere; each
                // attempt opens in append mode and disposes at once, so the file isn't held
                // between calls. If all ten fail the line is dropped without an error.
                try
                {
                    using (StreamWriter StreamWriter = new StreamWriter(this.FullPath, true, this.cls_Encode))
                    {
                        StreamWriter.WriteLine(bufferLogDump);
                    }
                }
                catch
                {
                    Thread.Sleep(5);
                    continue;
                }
                // Reached only after a successful write, ending the retries.
                break;
            }

            #endregion ファイルへ出力
        }

        #endregion LogWrite

        #region LogWriteMO
        
        /// <summary>
        /// コンソール出力
        /// </summary> 
        public void WriteMO(string message, params object[] args)
        {
            // The console echo happens before the path check, so text reaches the console even
            // when FullPath is empty; it has no header and no line break.
            if (this.p_bol_ConsoleWrite)
            {
                Console.Write(args.Length != 0 ? string.Format(message, args) : message);
            }

            if (!this.bol_ExecuteOK)
            {
                return;
            }

            // Formats again for the file, because the console step above didn't change message.
            if (args.Length != 0)
            {
                message = string.Format(message, args);
            }
            
            #region ファイルへ出力

            // ファイルへの書き込み失敗をカバー
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // Same ten-attempt append as Write, but writes the raw text with no header or
                    // newline.
                    using (StreamWriter StreamWriter = new StreamWriter(this.FullPath, true, this.cls_Encode))
                    {
                        StreamWriter.Write(message);
                    }
                }
                catch
                {
                    Thread.Sleep(5);
                    continue;
                }
                break;
            }

            #endregion ファイルへ出力
        }

        public void WriteLMO(string message, params object[] args)
        {
            // The line break is appended before formatting, so placeholders in message still take
            // args.
            this.WriteMO(message + "\r\n", args);
        }

        #endregion LogWriteMO

        #region ファイル操作
        
        /// <summary>
        /// Appends Text to a file in the log directory, not the copy/move subfolder. No
        /// bol_ExecuteOK check is made, so no directory is created; a missing directory ends in the
        /// catch and returns false. A null enc means UTF-8.
        /// </summary>
        public bool SaveText(string FileName, string Text, System.Text.Encoding enc = null)
        {
            try
            {
                if (string.IsNullOrEmpty(FileName) || class_GalveVia_Aggregate.IsWindowsFileBanWord(FileName))
                {
                    return false;
                }

                if (enc == null)
                {
                    enc = Encoding.UTF8;
                }

                using (StreamWriter StreamWriter = new StreamWriter(this.DirName + FileName, true, enc))
                {
                    StreamWriter.Write(Text);
                }
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        public bool MoveFile(string FilePath, bool overwrite = true)
        {
            try
            {
                // The destination keeps the source's file name but always sits in the log
                // directory.
                string Destination = this.DirName + System.IO.Path.GetFileName((FilePath));
                if (File.Exists(Destination))
                {
                    // An existing destination blocks the move when overwrite is false or when the
                    // delete helper reports failure; either way false is returned and the source
                    // stays where it was.
                    if (!overwrite || !class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Destination, false, true, false))
                    {
                        return false;
                    }
                }
                File.Move(FilePath, Destination);
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        public bool CopyFile(string FilePath, bool overwrite = true)
        {
            try
            {
                string Destination = this.DirName + System.IO.Path.GetFileName((FilePath));
                if (File.Exists(Destination))
                {
                    // Same destination and overwrite rule as MoveFile; the old file is deleted
                    // first, so File.Copy runs without its own overwrite flag.
                    if (!overwrite || !class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Destination, false, true, false))
                    {
                        return false;
                    }
                }
                File.Copy(FilePath, Destination);
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }
        
        public void FileCopy(string FromFile_FullPath, string ToFile_Name)
        {
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            // Overwrites an existing target; unlike SaveText, exceptions from the copy reach the
            // caller.
            File.Copy(FromFile_FullPath, this.CopyMoveTo_DirName + ToFile_Name, true);
        }

        public void FileMove(string FromFile_FullPath, string ToFile_Name)
        {
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            // This File.Move call has no overwrite option, so an existing target makes it throw to
            // the caller.
            File.Move(FromFile_FullPath, this.CopyMoveTo_DirName + ToFile_Name);
        }

        public void CreateFile(string str_Content, string ToFile_Name)
        {
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            try
            {
                // Appends to an existing file of that name rather than replacing it; errors are
                // printed and swallowed.
                using (StreamWriter StreamWriter = new StreamWriter(this.CopyMoveTo_DirName + ToFile_Name, true, this.cls_Encode))
                {
                    StreamWriter.Write(str_Content);
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return;
            }
        }

        public void CreateFile(object obj_Content, string ToFile_Name)
        {
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            // Converts the object with ToStr and reuses the string overload, which repeats the
            // path check.
            this.CreateFile(VALMEVIO.class_GalveVia_Aggregate.ToStr(obj_Content, null), ToFile_Name);
        }

        public void CreateFile(byte[] byteA_Content, string ToFile_Name)
        {
            if (!this.bol_ExecuteOK)
            {
                return;
            }

            // The target is the copy/move directory, as for the text overloads.
            VALMEVIO.class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_Content, this.CopyMoveTo_DirName + ToFile_Name);
        }

        #endregion  ファイル操作
    }
}
