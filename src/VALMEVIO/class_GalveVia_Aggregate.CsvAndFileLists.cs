/*
 * Reads and writes DataTables as CSV, TSV, a bordered plain-text grid and XML, and also scans
 * directories, collects file metadata, greps files, checks file names, round-trips TreeViews and
 * handles zip archives, all as static and extension methods of one partial class. The delimited
 * writers share str_Get_DataTable_SV, which builds the text that GetCsv and GetTsv return and that
 * bol_DataTableWrite saves for WriteCsv and WriteTsv. Reading goes through dttb_CSV_To_Datatable
 * and an OleDb text connection. GetFileList_Info builds the row values that Set_FileList_Info adds
 * to a table. dttb_FromTreeView writes each node before its children, which is the order
 * bol_TreeView_SetDataTable needs to rebuild the tree. Many failures are logged through
 * class_Developer_LorviDor.Console_Write and come back as null, false, -1 or an empty result
 * rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using static VALMEVIO.class_Standard_Instance;
using VALMEVIO.db;
using static VALMEVIO.db.MR;
using static VALMEVIO.class_GalveVia_Core;
using static VALMEVIO.class_GalveVia_Core.class_File_MR;
using static VALMEVIO.class_GalveVia_Core.class_MR_Method;
using System.Management;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web;

namespace VALMEVIO
{
    /// <summary>
    /// GalveVia_Coreの親クラスで他クラスから呼ばれない
    /// ただし、LorviDorの集合体を行っているため本クラスを呼ぶ事を推奨する
    /// </summary>
    public static partial class class_GalveVia_Aggregate
    {
        /// <summary>
        /// ファイル内にword文字列を含んだURL短縮ファイルを消去する
        /// </summary>
        /// <param name="str_SearchDirectoryPath">検索ディレクトリ</param>
        /// <param name="str_Word">検索文字列</param>
        /// <returns>消した数</returns>
        public static int int_DeleteUrlShortCut(string str_SearchDirectoryPath, string str_Word)
        {
            // A missing directory returns -1, so callers can tell it apart from 0, which means the
            // directory was searched and nothing matched.
            if (!Directory.Exists(str_SearchDirectoryPath))
            {
                class_Developer_LorviDor.Console_Write("int_DeleteUrlShortCut \r\n\r\n Directoryが見当たりません。\r\n" + str_SearchDirectoryPath);
                return -1;
            }
            int int_DeleteCount = 0;
            // Only the top directory is searched, because EnumerateFiles is called without a
            // SearchOption. ToList takes a snapshot of the names first, so deleting files inside
            // the loop does not change the sequence being walked.
            foreach (string str_FullPath in Directory.EnumerateFiles(str_SearchDirectoryPath, "*.url").ToList())
            {
                bool bol_Match = false;
                using (var sr = new StreamReader(str_FullPath))
                {
                    // Both sides are lowercased, so the match ignores case: with str_Word "Ads", a
                    // file containing "ads.example" matches. An empty str_Word matches every file,
                    // because IndexOf of an empty string returns 0.
                    bol_Match = sr.ReadToEnd().ToLower().IndexOf(str_Word.ToLower()) >= 0;
                }

                if (bol_Match)
                {
                    // The count goes up after this call whatever the call returns, so the result
                    // counts matching files rather than confirmed deletions.
                    bol_File_And_Directory_Delete(str_FullPath, false, true, false);
                    int_DeleteCount++;
                }
            }

            return int_DeleteCount;
        }

        /// <summary>
        /// 指定されたファイルから行ごとの文字列配列を取得
        /// </summary>
        /// <param name="str_Path"></param>
        /// <param name="int_Encode"></param>
        /// <returns></returns>
        public static string[] strA_GetLineByFile(string str_Path, int int_Encode = 932)
        {
            // A missing file and a read failure both return null, so callers cannot tell the two
            // apart.
            if (!File.Exists(str_Path))
                return null;
            try
            {
                // The default code page is 932, and every byte is decoded with it before
                // strA_GetLine splits the text into lines.
                using (var sr = new StreamReader(str_Path, Encoding.GetEncoding(int_Encode)))
                {
                    return strA_GetLine(sr.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("strA_GetLineByFile", ex);
                return null;
            }
        }

        /// <summary>
        /// CSVファイルをdatatableに変換
        /// </summary>
        /// <param name="dataTable">変換先データテーブル</param>
        /// <param name="str_FullPath_CSV">CSV保存パス</param>
        /// <param name="str_NodeFlag">テーブル名指定</param>
        public static DataTable dttb_CSV_To_Datatable(string str_FullPath_CSV, string str_TableName = null, bool bol_Header = true)
        {
            // The table is created before the try block, so a failed read still returns a table,
            // either empty or partly filled, instead of null.
            var output = new DataTable();
            try
            {
                // The Jet text driver treats the CSV's directory as the database and the file as a
                // table. HDR=YES makes the first line supply the column names, and HDR=NO makes
                // the driver generate them.
                using (var cn = new OleDbConnection("Provider=Microsoft.Jet.OleDb.4.0; Data Source = "
                            + Path.GetDirectoryName(str_FullPath_CSV) + "; Extended Properties = \"Text;HDR="
                            + (bol_Header ? "YES" : "NO") + ";FMT=Delimited\""))
                {
                    cn.Open();
                    // The file name is the table name inside brackets, so any "]" in it is doubled
                    // to keep the bracket quoting intact. For example, "a]b.csv" becomes
                    // [a]]b.csv].
                    using (var ad = new OleDbDataAdapter("SELECT * FROM [" + Path.GetFileName(str_FullPath_CSV).Replace("]", "]]") + "]", cn))
                    {
                        ad.Fill(output);
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection or read errors are only logged, and execution goes on to the
                // table-name step.
                class_Developer_LorviDor.Console_Write("dttb_CSV_To_Datatable", ex);
            }
            // A null name leaves the table name the driver or the constructor gave it. Any other
            // value replaces it, even after a failed read.
            if (str_TableName != null)
                output.TableName = str_TableName;
            return output;
        }

        /// <summary>
        /// csvを読込み、DataTable型にして返す
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static DataTable ReadCsv(this DataTable dttb_Target, string str_FullPath_CSV, string str_TableName = null, bool bol_Header = true)
        {
            // dttb_Target is not read or filled. The caller gets a new table and must use the
            // return value.
            return
                dttb_CSV_To_Datatable(str_FullPath_CSV, str_TableName, bol_Header);
        }

        /// <summary>
        /// datatable内容をCSVで保存
        /// </summary>
        /// <param name="dataTable">CSV保存対象データテーブル</param>
        /// <param name="str_FullPath_CSV">パラメータ(入力パタメータ)</param>
        /// <returns></returns>
        public static bool WriteCsv(this DataTable dttb_Target, string str_SavePath_CSV, bool bol_DoubleQuotation = true, bool bol_Header = true)
        {
            // The text is written with a comma separator and, by default, with every field quoted.
            return bol_DataTableWrite(dttb_Target, str_SavePath_CSV, bol_DoubleQuotation, bol_Header, ",");
        }

        /// <summary>
        /// tsvを読込み、DataTable型にして返す
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static DataTable ReadTsv(this DataTable dttb_Target, string str_FullPath_TSV, string str_TableName = null, bool bol_Header = true)
        {
            // This uses the same OleDb reader as CSV, and no separator is passed, so tab-separated
            // files are read with the same FMT=Delimited settings as comma files.
            return ReadCsv(dttb_Target, str_FullPath_TSV, str_TableName, bol_Header);
        }

        /// <summary>
        /// datatable内容をTSVで保存
        /// </summary>
        /// <param name="dataTable">TSV保存対象データテーブル</param>
        /// <param name="str_FullPath_CSV">パラメータ(入力パタメータ)</param>
        /// <returns></returns>
        public static bool WriteTsv(this DataTable dttb_Target, string str_SavePath_TSV, bool bol_DoubleQuotation = false, bool bol_Header = true)
        {
            // Unlike WriteCsv, quoting is off by default here, so fields are written exactly as
            // their ToString() produces them.
            return bol_DataTableWrite(dttb_Target, str_SavePath_TSV, bol_DoubleQuotation, bol_Header, "\t");
        }


        /// <summary>
        /// datatable内容をMSVで保存
        /// </summary>
        /// <param name="dataTable">MSV保存対象データテーブル</param>
        /// <param name="str_FullPath_CSV">パラメータ(入力パタメータ)</param>
        /// <returns></returns>
        public static bool WriteMsv(this DataTable dttb_Target, string str_FullPath_MSV, bool ValueTrim = false)
        {
            try
            {
                // The whole grid is built in memory before the file is opened, so an error from
                // GetMsv also ends up in the catch and returns false.
                var msv = GetMsv(dttb_Target, ValueTrim);
                // This StreamWriter constructor overwrites an existing file and uses its default
                // UTF-8 encoding.
                using (var sw = new StreamWriter(str_FullPath_MSV))
                {
                    sw.Write(msv);
                }
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        /// <summary>
        /// csvを文字列で返す
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static string GetCsv(this DataTable dttb_Target, bool bol_DoubleQuotation = true, bool bol_Header = true)
        {
            return str_Get_DataTable_SV(dttb_Target, bol_DoubleQuotation, bol_Header, ",");
        }

        /// <summary>
        /// tsvを文字列で返す
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static string GetTsv(this DataTable dttb_Target, bool bol_DoubleQuotation = false, bool bol_Header = true)
        {
            return str_Get_DataTable_SV(dttb_Target, bol_DoubleQuotation, bol_Header, "\t");
        }

        /// <summary>
        /// mkdれ気取りのプレーンテキスト
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static string GetMsv(this DataTable dttb_Target, bool ValueTrim = false)
        {
            // Each column width is the largest LengthB over all of that column's values and its
            // name, so a header longer than every value still fits.
            var maxLengthList = new List<int>();
            foreach (DataColumn col in dttb_Target.Columns)
            {
                // This trims or converts values the same way the row loop below does, so the
                // widths match the text that is actually printed.
                var mojisus = dttb_Target.AsEnumerable().Select(s =>
                {
                    return ValueTrim ? TRIM(s[col.ColumnName]) : ToStr(s[col.ColumnName]);
                }).ToList();
                mojisus.Add(col.ColumnName);
                // Max never sees an empty list here, because the column name was just added. A
                // table with no rows still gets widths from its headers.
                maxLengthList.Add(mojisus.Max(m => LengthB(m)));
            }

            // This builds the border line once and reuses it above the header, below the header
            // and after the last row.
            var lines = new StringBuilder_MR();
            foreach (var max in maxLengthList)
            {
                lines.Append("+");
                // Each segment gets max + 2 dashes, matching the one space on each side of a
                // cell's padded value. For example, a width of 3 gives "+-----".
                lines.Append(GetForString("-", max + 2));
            }
            lines.Append("+");

            var header = new StringBuilder_MR();
            for (int i = 0; i < dttb_Target.Columns.Count; i++)
            {
                header.Append("| ");
                // Header names are always left-aligned, even above numeric columns.
                header.Append(PadRightB(dttb_Target.Columns[i].ColumnName, maxLengthList[i]));
                header.Append(" ");
            }
            header.Append("|");

            var output = new StringBuilder_MR();
            output.AppendLine(lines);
            output.AppendLine(header);
            output.AppendLine(lines);

            // Each cell is written as "| " + padded value + " ", and "|" closes the row, which
            // lines up with the "+" marks in the border.
            foreach (DataRow row in dttb_Target.Rows)
            {
                for (int i = 0; i < dttb_Target.Columns.Count; i++)
                {
                    output.Append("| ");
                    var col = dttb_Target.Columns[i];
                    // Only these six numeric types are right-aligned with PadLeftB. Every other
                    // type, including byte and other integer sizes, is left-aligned.
                    if (col.DataType == typeof(Int16)
                        || col.DataType == typeof(Int32)
                        || col.DataType == typeof(Int64)
                        || col.DataType == typeof(Decimal)
                        || col.DataType == typeof(Single)
                        || col.DataType == typeof(Double))
                    {
                        ///数量系は右寄せ
                        output.Append(ValueTrim ? PadLeftB(TRIM(row[col.ColumnName]), maxLengthList[i])
                                                : PadLeftB(ToStr(row[col.ColumnName]), maxLengthList[i]));
                    }
                    else
                    {
                        ///文字列系は左寄せ
                        output.Append(ValueTrim ? PadRightB(TRIM(row[col.ColumnName]), maxLengthList[i])
                                                : PadRightB(ToStr(row[col.ColumnName]), maxLengthList[i]));
                    }
                    output.Append(" ");
                }
                output.AppendLine("|");
            }
            // The closing border is appended without a newline, so the text does not end with a
            // line break.
            output.Append(lines);

            return output.ToString();
        }

        /// <summary>
        /// xmlを文字列で返す
        /// </summary>
        /// <param name="dttb_Target"></param>
        /// <returns></returns>
        public static string GetXml(this DataTable dttb_Target, bool bol_Header = true)
        {
            //メモリストリーム
            var ms = new MemoryStream();
            //メモリストリームに保存する
            dttb_Target.WriteXml(ms);
            // WriteXml writes UTF-8 by default, so the bytes are decoded as UTF-8 again.
            // bol_Header is not used.
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// datatableをsv(csvやtsv)で保存
        /// </summary>
        /// <param name="dataTable">TSV保存対象データテーブル</param>
        /// <param name="str_FullPath_CSV">パラメータ(入力パタメータ)</param>
        /// <returns></returns>
        static bool bol_DataTableWrite(DataTable dttb_Target, string str_FullPath_CSV, bool bol_DoubleQuotation = true, bool bol_Header = true, string str_separator = "@")
        {
            // The text is built outside the try, so only the file write is caught and turned into
            // false.
            var outcsv = str_Get_DataTable_SV(dttb_Target, bol_DoubleQuotation, bol_Header, str_separator);
            try
            {
                // Encoding.UTF8 makes File.WriteAllText start the file with a byte order mark, and
                // the call replaces any existing file.
                File.WriteAllText(str_FullPath_CSV, outcsv, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        /// <summary>
        /// datatableをsv(csvやtsv)で保存
        /// </summary>
        /// <param name="dataTable">TSV保存対象データテーブル</param>
        /// <param name="str_FullPath_CSV">パラメータ(入力パタメータ)</param>
        /// <returns></returns>
        static string str_Get_DataTable_SV(DataTable dttb_Target, bool bol_DoubleQuotation = true, bool bol_Header = true, string str_separator = "@")
        {
            // Each line is added with AppendLine, and the trailing newline is trimmed once at the
            // end.
            var outcsv = new StringBuilder();
            if (bol_Header)
            {
                var str_Header = dttb_Target.Columns.Cast<DataColumn>().Select(s =>
                {
                    // Quoting wraps the name in quotes and doubles any quotes inside it, so a"b
                    // becomes "a""b".
                    return bol_DoubleQuotation ? "\"" + s.ColumnName.Replace("\"", "\"\"") + "\"" : s.ColumnName;
                });
                // A table with no columns still writes an empty header line when bol_Header is
                // true.
                outcsv.AppendLine(string.Join(str_separator, str_Header));
            }

            foreach (DataRow dtr_Row in dttb_Target.Rows)
            {
                var str_Values = dtr_Row.ItemArray.Select(s =>
                {
                    // Values are converted with ToString, so DBNull becomes an empty field, which
                    // is written as "" when quoting is on. Without quoting, a value that contains
                    // the separator is written unchanged.
                    return bol_DoubleQuotation ? "\"" + s.ToString().Replace("\"", "\"\"") + "\"" : s.ToString();
                });
                outcsv.AppendLine(string.Join(str_separator, str_Values));
            }
            // The builder ends every line with AppendLine, so one Environment.NewLine is trimmed to
            // drop the final newline; with no header and no rows the text is empty before trimming.
            return Right_Delete(outcsv.ToString(), Environment.NewLine.Length);
        }

        /// <summary>
        /// CSVをXMLに変換
        /// </summary>
        /// <param name="str_FullPath_CSV">CSV</param>
        /// <param name="str_TableName">Table名</param>
        /// <param name="bol_Header">ヘッダー有無</param>
        /// <param name="str_FullPath_XML">XML保存パス</param>
        /// <param name="_XmlWriteMode">スキーマ無し有り</param>
        /// <returns></returns>
        public static bool bol_CSV_To_XML(string str_FullPath_CSV, string str_TableName = null, bool bol_Header = true, string str_FullPath_XML = null, XmlWriteMode _XmlWriteMode = XmlWriteMode.WriteSchema)
        {
            return class_Developer_LorviDor.Try(() =>
            {
                // Read errors are logged inside dttb_CSV_To_Datatable and do not stop this method.
                // Whatever table comes back, even an empty one, is still written.
                var output = dttb_CSV_To_Datatable(str_FullPath_CSV, str_TableName, bol_Header);
                // By default the XML goes next to the CSV with the same base name. For example,
                // C:\d\a.csv becomes C:\d\a.xml.
                if (str_FullPath_XML == null)
                    str_FullPath_XML = Path.Combine(Path.GetDirectoryName(str_FullPath_CSV), Path.GetFileNameWithoutExtension(str_FullPath_CSV) + ".xml");
                output.WriteXml(str_FullPath_XML, _XmlWriteMode);
            });
        }

        /// <summary>
        /// XMLをCSVに変換
        /// </summary>
        /// <param name="str_FullPath_XML">CSV</param>
        /// <param name="str_FullPath_XML">保存パス</param>
        public static bool bol_XML_To_CSV(string str_FullPath_XML, string str_FullPath_CSV = null, bool bol_DoubleQuotation = true, bool bol_Header = true, int int_EncodeNo = 932)
        {
            return class_Developer_LorviDor.Try(() =>
            {
                // The table schema and rows come from the XML itself. This table has no columns
                // before ReadXml runs.
                var dttb = new DataTable();
                using (var fs = new FileStream(str_FullPath_XML, FileMode.Open, FileAccess.Read)) //filepathは読み取りたいファイルのパス
                {
                    dttb.ReadXml(fs);
                }
                // By default the CSV goes next to the XML with the same base name. For example,
                // C:\d\a.xml becomes C:\d\a.csv. int_EncodeNo is not used, and the output is
                // UTF-8.
                if (str_FullPath_CSV == null)
                    str_FullPath_CSV = Path.Combine(Path.GetDirectoryName(str_FullPath_XML), Path.GetFileNameWithoutExtension(str_FullPath_XML) + ".csv");

                // The return value of WriteCsv is passed back from the lambda given to
                // class_Developer_LorviDor.Try.
                return dttb.WriteCsv(str_FullPath_CSV, bol_DoubleQuotation, bol_Header);
            });
        }

        /// <summary>
        /// 指定されたDirectoryにFileNameを足していき、存在しないPathを返す
        /// </summary>
        /// <param name="str_Path"></param>
        /// <param name="str_Sseparator"></param>
        /// <param name="int_MaxCheck"></param>
        /// <returns></returns>
        public static string str_Get_NotExistName_File(string str_Path, string str_Sseparator = "_", int int_MaxCheck = 9999)
        {
            // The format string from str_GetNumericDigit is based on int_MaxCheck, so every
            // candidate number in one call is formatted the same way.
            var bigDigit = str_GetNumericDigit(int_MaxCheck);
            string newFilePath = "";
            // Candidates are tried from 0 up to int_MaxCheck - 1, and the first path that does not
            // exist wins. A zero or negative int_MaxCheck skips the loop and returns null.
            for (int i = 0; i < int_MaxCheck; i++)
            {
                // The candidate is directory + "\" + base name + separator + number + extension.
                // For example, C:\a\b.txt with "_" gives C:\a\b_ followed by the formatted number
                // and .txt.
                newFilePath = Path.GetDirectoryName(str_Path) + "\\" + Path.GetFileNameWithoutExtension(str_Path) + str_Sseparator + i.ToString(bigDigit) + Path.GetExtension(str_Path);
                if (!File.Exists(newFilePath))
                    return newFilePath;
            }
            // This null means every candidate up to the limit already exists.
            return null;
        }

        /// <summary>
        /// 指定されたDirectoryにDirectoryNameを足していき、存在しないPathを返す
        /// </summary>
        /// <param name="str_Path"></param>
        /// <param name="str_Sseparator"></param>
        /// <param name="int_MaxCheck"></param>
        /// <returns></returns>
        public static string str_Get_NotExistName_Directory(string str_Path, string str_Sseparator = "_", int int_MaxCheck = 9999, bool bol_EndBackSlash = false)
        {
            var bigDigit = str_GetNumericDigit(int_MaxCheck);
            string newFilePath = "";
            for (int i = 0; i < int_MaxCheck; i++)
            {
                // The separator and number are added directly to str_Path, so a path ending in "\"
                // yields a folder name that starts with the separator.
                newFilePath = str_Path + str_Sseparator + i.ToString(bigDigit);
                // This only checks whether the directory exists and does not create it. The
                // optional trailing backslash is added to the returned path only.
                if (!Directory.Exists(newFilePath))
                    return newFilePath + (bol_EndBackSlash ? "\\" : "");
            }
            return null;
        }

        /// <summary>
        /// ファイルリスト(存在するファイルのフルパスが入ったデータテーブル)を返す
        /// </summary>
        /// <param name="str_DirectoryPath">対象ディレクトリ</param>
        /// <returns>ファイルリスト</returns>
        public static DataTable dttb_GetFileList_LineCount(string str_DirectoryPath, SearchOption _SearchOption = SearchOption.AllDirectories)
        {
            if (!Directory.Exists(str_DirectoryPath))
                return null;
            var dttb_DirectoryList = new FileList_LineCountDataTable();
            // The base length counts exactly one trailing backslash. For example, "C:\data" and
            // "C:\data\" both give 8, so C:\data\sub\x.txt gets RelativePath "sub\x.txt" from
            // Left_Delete.
            int int_BasePathLength = (str_DirectoryPath.TrimEnd('\\') + "\\").Length;
            foreach (string str_FullPath in Directory.EnumerateFiles(str_DirectoryPath, "*.*", _SearchOption))
            {
                // Any file that throws, such as one that is locked or cannot be read, is skipped
                // without logging, so the table can have fewer rows than there are files.
                try
                {
                    var fi = new FileInfo(str_FullPath);
                    var dr = dttb_DirectoryList.NewFileList_LineCountRow();
                    dr.FullName = fi.FullName;
                    dr.DirectoryName = fi.DirectoryName;
                    dr.RelativePath = Left_Delete(fi.FullName, int_BasePathLength);
                    dr.Name = fi.Name;
                    dr.Extension = fi.Extension;
                    dr.LastWriteTime = fi.LastWriteTime;
                    dr.Length = fi.Length;
                    // The whole file is loaded into memory to count line breaks, so the buffer
                    // size equals the file size.
                    var buffer = new byte[fi.Length];
                    using (var fs = new FileStream(str_FullPath, FileMode.Open, FileAccess.Read))
                    {
                        fs.Read(buffer, 0, (int)fi.Length);
                    }
                    // Bytes are turned into text with str_byteA_Parse, and int_CountCrLf counts
                    // the line breaks in that text.
                    dr.LineCount = int_CountCrLf(str_byteA_Parse(buffer));
                    dttb_DirectoryList.Rows.Add(dr);
                }
                catch
                { }
            }
            return dttb_DirectoryList;
        }

        /// <summary>
        /// ディレクトリ直下の一覧を取得
        /// </summary>
        /// <returns>ファイルリスト</returns>
        public static DataTable dttb_GetTopDirectoryList(string str_DirectoryPath)
        {
            var dttb_DirectoryList = new TopDirectoryListDataTable();
            // Each immediate subdirectory gets one row, and its statistics cover everything
            // beneath it recursively.
            foreach (var str_SubDirectory in Directory.EnumerateDirectories(str_DirectoryPath, "*.*", SearchOption.TopDirectoryOnly))
            {
                var dr = dttb_DirectoryList.NewTopDirectoryListRow();
                dr.DirectoryName = Path.GetFileName(str_SubDirectory);
                // These enumerations are lazy. files is walked once in the loop and again by
                // Count(), so the file system is enumerated twice.
                var dirs = Directory.EnumerateDirectories(str_SubDirectory, "*.*", SearchOption.AllDirectories);
                var files = Directory.EnumerateFiles(str_SubDirectory, "*.*", SearchOption.AllDirectories);
                List<long> list_FileLength = new List<long>();
                foreach (var file in files)
                {
                    list_FileLength.Add(new FileInfo(file).Length);
                }
                // For a subdirectory with no files, the sum is 0, and the guards below keep Max
                // and Min, which throw on an empty list, from running.
                dr.InFileSize_Total = list_FileLength.Sum();
                dr.InFileSize_Max = list_FileLength.Count > 0 ? list_FileLength.Max() : 0;
                dr.InFileSize_Min = list_FileLength.Count > 0 ? list_FileLength.Min() : 0;
                dr.InDirectoryCount = dirs.Count();
                dr.InFileCount = files.Count();

                dttb_DirectoryList.Rows.Add(dr);
            }
            return dttb_DirectoryList;
        }

        /// <summary>
        /// 検索に引っかかったファイルのフルパスで埋められたDirectoryListを返す
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="searchPattern">ワイルドカード検索</param>
        /// <param name="searchOption">Default=AllDirectories</param>
        /// <returns></returns>
        public static DataTable dttb_GetFileList_Info(string path, string searchPattern, SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (!Directory.Exists(path))
                return null;
            var dttb_DirectoryList = new FileList_InfoDataTable();
            // Files whose info cannot be read are dropped because Set_FileList_Info returns false
            // for them. The search path also becomes the base path used for FullName_Cut.
            foreach (var fullPath in Directory.EnumerateFiles(path, searchPattern, searchOption))
                Set_FileList_Info(dttb_DirectoryList, fullPath, path);
            return dttb_DirectoryList;
        }

        /// <summary>
        /// FileListに追加。追加できたらtrueを返す
        /// </summary>
        /// <param name="dttb_Parent"></param>
        /// <param name="str_Path"></param>
        /// <returns></returns>
        public static bool Set_FileList_Info(FileList_InfoDataTable dttb_Parent, string str_Path, string str_BasePath = null)
        {
            // GetFileList_Info returns null only when it fails, and in that case nothing is added.
            var objA = GetFileList_Info(str_Path, str_BasePath);
            if (objA == null)
                return false;
            // The object[] is added by column position, which works because it is the ItemArray of
            // a row from the same typed table.
            dttb_Parent.Rows.Add(objA);
            return true;
        }

        /// <summary>
        /// 対象ファイルのInfoを取得する
        /// </summary>
        /// <param name="str_Path"></param>
        /// <param name="str_BasePath"></param>
        /// <returns></returns>
        public static object[] GetFileList_Info(string str_Path, string str_BasePath = null)
        {
            // The temporary table exists only to create a correctly shaped row. The row is never
            // added to it, and only its values escape before the table is disposed.
            using (var dttb_DirectoryList = new FileList_InfoDataTable())
            {
                try
                {
                    var dr = dttb_DirectoryList.NewFileList_InfoRow();

                    var tFileInfo = new FileInfo(str_Path);
                    dr.FullName = tFileInfo.FullName;
                    dr.FullName_Len = tFileInfo.FullName.Length;
                    dr.FullName_LenB = LengthB(tFileInfo.FullName);
                    // With a base of C:\data, the file C:\data\sub\x.txt gives FullName_Cut
                    // "sub\x.txt". Replace removes every occurrence of the base text, and
                    // TrimStart removes the leading backslash.
                    if (!string.IsNullOrEmpty(str_BasePath))
                        dr.FullName_Cut = tFileInfo.FullName.Replace(str_BasePath, "").TrimStart('\\');
                    // FullName_CutTop is the first folder of the relative path, for example "sub"
                    // from "sub\x.txt". A file directly in the base gives "".
                    dr.FullName_CutTop = dr.FullName_Cut.IndexOf('\\') == -1 || dr.FullName_Cut.Length == 0 ? "" : dr.FullName_Cut.Substring(0, dr.FullName_Cut.IndexOf('\\'));
                    dr.DirectoryName = tFileInfo.DirectoryName;
                    dr.FolderName = new DirectoryInfo(tFileInfo.DirectoryName).Name;
                    dr.Name = tFileInfo.Name;
                    // Only the last extension is removed, so "x.txt.txt" becomes "x.txt".
                    dr.WithoutExtension = string.IsNullOrWhiteSpace(tFileInfo.Extension) ? tFileInfo.Name : Path.GetFileNameWithoutExtension(tFileInfo.Name);
                    dr.Extension = tFileInfo.Extension;
                    dr.CreationTime = tFileInfo.CreationTime;
                    dr.LastWriteTime = tFileInfo.LastWriteTime;
                    // For a path that does not exist, only the name-derived fields are filled, and
                    // content and version fields are left unset.
                    if (!tFileInfo.Exists)
                        return dr.ItemArray;
                    using (FileStream fs = new FileStream(str_Path, FileMode.Open, FileAccess.Read))
                    {
                        var buffer = new byte[tFileInfo.Length];
                        // The text is decoded with ToStr, so Length counts characters while
                        // LengthB is the raw byte count.
                        fs.Read(buffer, 0, (int)tFileInfo.Length);
                        var str_Text = ToStr(buffer);
                        dr.Length = str_Text.Length;
                        dr.LengthB = buffer.Length;
                        dr.CRLF = int_CountCrLf(str_Text);
                    }
                    // Version fields come from the file's version resource, so files without one
                    // get null or empty values here.
                    var tFVI = FileVersionInfo.GetVersionInfo(str_Path);
                    dr.FileVersion = tFVI.FileVersion;
                    dr.FileDescription = tFVI.FileDescription;
                    dr.LegalCopyright = tFVI.LegalCopyright;
                    dr.CompanyName = tFVI.CompanyName;
                    dr.LegalTrademarks = tFVI.LegalTrademarks;
                    // Line breaks are removed from Comments so the value fits on one line, for
                    // example in the single-line CSV or grid output above.
                    dr.Comments = Delete(tFVI.Comments, "\r", "\n");
                    dr.ProductName = tFVI.ProductName;
                    dr.ProductVersion = tFVI.ProductVersion;
                    return dr.ItemArray;
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Grep
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string[] Grep(string dirPath, string pattern, string fileWildcards, bool ignoreCase)
        {
            var list = new List<string>();
            RegexOptions options = RegexOptions.None;
            if (ignoreCase)
            {
                options |= RegexOptions.IgnoreCase;
            }
            // The regex is built once, and every file is then tested against it. An invalid
            // pattern throws here before any file is read.
            var r = new Regex(pattern, options);

            // Each file is read whole. A read error is logged and counts as no match, so the
            // search goes on.
            Func<string, bool> isHit = (path) =>
            {
                try
                {
                    // Encoding.Default is used unless a byte order mark is found, because the true
                    // argument turns on BOM detection.
                    using (var sr = new StreamReader(path, Encoding.Default, true))
                    {
                        return r.IsMatch(sr.ReadToEnd());
                    }
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return false;
                }
            };

            // GetFiles with only a pattern searches only the top directory, and the results stay
            // in the order GetFiles returns them.
            foreach (FileInfo f in new DirectoryInfo(dirPath).GetFiles(fileWildcards))
            {
                if (isHit(f.FullName))
                {
                    list.Add(f.FullName);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        ///禁止ワードをNG_にして返す
        /// </summary>
        /// <param name="str_Target"></param>
        /// <returns></returns>
        public static string Delete_WindowsFileBanWord(this string str_Target)
        {
            var New = str_Target;
            if (string.IsNullOrWhiteSpace(New))
                return New;
            // Characters from GetInvalidPathChars are removed first, then the nine file-name
            // separators and wildcards below. Nothing is replaced, so a:b?.txt becomes ab.txt.
            foreach (var chr_Invalid in Path.GetInvalidPathChars())
                New = Delete(New, chr_Invalid.ToString());
            // Null, empty or whitespace-only input returns unchanged at the check above, before
            // any deletion.
            return Delete(New, "\\", "/", ":", "*", "?", "\"", "<", ">", "|");
        }

        /// <summary>
        /// 使ったら不味い言葉が入っているかどうかを判定
        /// </summary>
        /// <param name="str_Target"></param>
        /// <returns></returns>
        public static bool IsWindowsFileBanWord(this string str_Target)
        {
            if (string.IsNullOrWhiteSpace(str_Target))
                return false;
            // Only these nine characters are checked. Other characters that
            // Delete_WindowsFileBanWord removes through GetInvalidPathChars do not make this
            // method return true.
            foreach (string str_BanKey in new string[] { "\\", "/", ":", "*", "?", "\"", "<", ">", "|" })
                if (bol_Including(str_Target, str_BanKey))
                    return true;
            return false;
        }

        /// <summary>
        /// 最下層全てのDirectoryを指定したパスから返す
        /// </summary>
        /// <param name="str_Path"></param>
        /// <param name="SearchOption"></param>
        /// <returns></returns>
        public static string[] strA_GetAllDirectories(string str_Path, string str_searchPattern = "*", bool bol_Folder = true, bool bol_SubDirectories = true)
        {
            // Recursion is on by default, and bol_SubDirectories false limits both searches to the
            // top level.
            var searchOption = SearchOption.AllDirectories;
            if (!bol_SubDirectories)
                searchOption = SearchOption.TopDirectoryOnly;
            // The trailing backslash is trimmed before the existence check and the searches, so
            // "C:\a\" and "C:\a" behave the same.
            str_Path = str_Path.TrimEnd('\\');
            if (Directory.Exists(str_Path))
            {
                var list_Dir = new List<string>();
                IEnumerable<string> enum_dir;
                // Directories come first in the array, then files. bol_Folder false returns files
                // only.
                if (bol_Folder)
                {
                    enum_dir = Directory.EnumerateDirectories(str_Path, str_searchPattern, searchOption);
                    list_Dir.AddRange(enum_dir);
                }
                // The same pattern filters both directories and files.
                enum_dir = Directory.EnumerateFiles(str_Path, str_searchPattern, searchOption);
                list_Dir.AddRange(enum_dir);
                return list_Dir.ToArray();
            }
            return null;
        }

        /// <summary>
        ///指定した数値が何件入っているかカウント
        /// </summary>
        /// <param name="list_Target"></param>
        /// <param name="int_where"></param>
        /// <returns></returns>
        public static int int_List_WhereCount(List<int> list_Target, int int_where)
        {
            // This counts exact matches, and a null list throws.
            return list_Target.Count(_hoge => _hoge == int_where);
        }

        /// <summary>
        ///指定した文字列が何件入っているかカウント
        /// </summary>
        /// <param name="list_Target"></param>
        /// <param name="int_where"></param>
        /// <returns></returns>
        public static int int_List_WhereCount(List<string> list_Target, string str_where)
        {
            return list_Target.Count(_hoge => _hoge == str_where);
        }

        /// <summary>
        ///大文字小文字害を含めて重複削除
        /// </summary>
        /// <param name="generics"></param>
        /// <returns></returns>
        public static IEnumerable<string> Distinct2(this IEnumerable<string> generics)
        {
            // The first occurrence of each case-insensitive key is kept with its original casing,
            // in first-seen order. For example, {"A","a","b"} gives {"A","b"}. A null element
            // throws on ToLower.
            return generics.GroupBy(d => d.ToLower())
                        .Select(d => d.First());
        }

        /// <summary>
        ///DataTable同士の比較
        /// </summary>
        /// <param name="dttb_1"></param>
        /// <param name="dttb_2"></param>
        /// <returns></returns>
        public static bool bol_TableEqual(DataTable dttb_1, DataTable dttb_2)
        {
            // Rows are compared in order, field by field, so the same rows in a different order
            // count as unequal.
            return dttb_1.AsEnumerable().SequenceEqual(dttb_2.AsEnumerable(), DataRowComparer.Default);
        }

        /// <summary>
        ///DataRow同士の比較
        /// </summary>
        /// <param name="dttb_1"></param>
        /// <param name="dttb_2"></param>
        /// <returns></returns>
        public static bool bol_DataRowEqual(DataRow dtr_1, DataRow dtr_2)
        {
            // Rows are equal when their field values match one for one.
            return DataRowComparer<DataRow>.Default.Equals(dtr_1, dtr_2);
        }

        /// <summary>
        /// 指定した文字列を指定したDataTableに変換する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dttb"></param>
        /// <param name="xml_Content"></param>
        /// <returns></returns>
        public static T ReadXml_FromString<T>(this T dttb, string xml_Content)
            where T : DataTable
        {
            // dttb is used only to infer T, so its contents are ignored and a new table is
            // returned.
            return (T)class_GetDefaultDB.convertStringToDataTable(xml_Content);
        }

        /// <summary>
        /// true=Rows.Count >= 1
        /// </summary>
        /// <param name="dttb"></param>
        /// <returns></returns>
        public static bool IsReady(this DataTable dttb, int OkRowCount = 1)
        {
            try
            {
                // OkRowCount sets the minimum row count. A null table is never ready, and an
                // OkRowCount of 0 accepts any non-null table.
                return
                    dttb != null
                    && dttb.Rows != null
                    && !(dttb.Rows.Count < OkRowCount);
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        /// <summary>
        /// treeviewをdatatableにする。Keyとなるのはkey_Name、parentはParentName
        /// </summary>
        /// <param name="tv"></param>
        /// <returns></returns>
        public static tvNodesDataTable dttb_FromTreeView(TreeView tv)
        {
            // The roots are walked in TreeView order, and each node's subtree is added right after
            // the node itself.
            var dttb = new tvNodesDataTable();
            FromTreeViewAddRow(tv.Nodes, dttb);
            return dttb;
        }

        /// <summary>
        /// dttb_FromTreeViewの前段部分
        /// </summary>
        /// <param name="tnc"></param>
        /// <param name="db"></param>
        static
        void FromTreeViewAddRow(TreeNodeCollection tnc, tvNodesDataTable db)
        {
            // This is a depth-first, parent-first walk. Every parent row comes before its
            // children's rows, which is the order bol_TreeView_SetDataTable relies on.
            foreach (TreeNode tn in tnc)
            {
                var tmpRow = db.NewtvNodesRow();
                // No is the row count before the add, so rows are numbered 0, 1, 2 in visiting
                // order.
                tmpRow.No = db.Rows.Count;
                tmpRow.Level = tn.Level;
                tmpRow.key_Name = tn.Name;
                tmpRow.value_Text = tn.Text;
                // Root nodes leave ParentName unset. Their Level of 0 is what marks them as roots
                // when the tree is rebuilt.
                if (tn.Parent != null)
                    tmpRow.ParentName = tn.Parent.Name;
                tmpRow.ChildCount = tn.Nodes.Count;
                tmpRow.FullPath = tn.FullPath;
                db.Rows.Add(tmpRow);

                if (tn.Nodes.Count > 0)
                {
                    FromTreeViewAddRow(tn.Nodes, db);
                }
            }
        }

        /// <summary>
        /// DataTable⇒TreeView
        /// </summary>
        /// <param name="tv"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static bool bol_TreeView_SetDataTable(TreeView tv, DataTable db)
        {
            // The tree is cleared before the try block, so a failure leaves it partly rebuilt
            // rather than in its earlier state.
            tv.Nodes.Clear();
            try
            {
                foreach (DataRow tmpRow in db.Rows)
                {
                    // The Level cell must hold a boxed int, because any other stored type makes
                    // this cast throw, and the whole rebuild then returns false.
                    if ((int)tmpRow["Level"] == 0)
                    {
                        tv.Nodes.Add(ToStr(tmpRow["key_Name"]), ToStr(tmpRow["value_Text"]));
                    }
                    else
                    {
                        // The parent is looked up by name anywhere in the tree, and the first
                        // match is used. With duplicate names, children attach to the first node
                        // found. A parent not yet added makes [0] throw, which ends the rebuild.
                        tv.Nodes.Find(ToStr(tmpRow["ParentName"]), true)[0].Nodes.Add(ToStr(tmpRow["key_Name"]), ToStr(tmpRow["value_Text"]));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return false;
            }
        }

        /// <summary>
        /// zip圧縮する
        /// </summary>
        /// <param name="str_sourceDirectoryName">解凍検索元Directory</param>
        /// <param name="str_Output_zip_Path">圧縮後zipファイル保存パス</param>
        public static void zip_Compression(string str_sourceDirectoryName, string str_Output_zip_Path = null)
        {
            try
            {
                // A missing or empty source directory returns without logging.
                if (string.IsNullOrEmpty(str_sourceDirectoryName) || !Directory.Exists(str_sourceDirectoryName))
                    return;
                // By default the zip goes beside the directory. For example, C:\x\data becomes
                // C:\x\data.zip.
                if (str_Output_zip_Path == null)
                    str_Output_zip_Path = str_sourceDirectoryName + ".zip";
                // If the output file already exists, CreateFromDirectory throws, and the error is
                // only logged.
                ZipFile.CreateFromDirectory(
                    str_sourceDirectoryName,
                    str_Output_zip_Path);
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
            }
        }

        /// <summary>
        /// zip展開する。(展開先ディレクトリが存在しない場合自動で作ってくれる。)
        /// </summary>
        /// <param name="str_Input_zip_DirPath">対象ディレクトリ</param>
        /// <param name="str_destinationDirectoryName">保存先</param>
        public static void zip_deCompression(string str_Input_zip_DirPath, string str_destinationDirectoryName = null)
        {
            // A null or empty input path, as judged by bol_string_check, returns before any file
            // access.
            var cr = new class_ArgsCheck("zip_deCompression");
            if (!cr.bol_string_check(str_Input_zip_DirPath))
                return;
            try
            {
                // Opening and closing the archive checks that it can be read as a zip. Failures
                // are logged here, and nothing is extracted.
                using (ZipArchive archive = ZipFile.Open(str_Input_zip_DirPath, ZipArchiveMode.Read))
                {
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("zip_deCompression", ex);
                return;
            }

            // The default destination removes every ".zip" from the input path. For example,
            // C:\in\data.zip becomes C:\in\data.
            if (!cr.bol_string_check(str_destinationDirectoryName))
                str_destinationDirectoryName = str_Input_zip_DirPath.Replace(".zip", "");
            // This call is outside the try block, so extraction errors, such as files that already
            // exist, reach the caller.
            ZipFile.ExtractToDirectory(str_Input_zip_DirPath, str_destinationDirectoryName);
        }

        /// <summary>
        /// zipファイル内から特定拡張子を展開する。(展開先ディレクトリが存在しない場合自動で作ってくれる。)
        /// https://docs.microsoft.com/ja-jp/dotnet/api/system.io.compression.ziparchiveentry?redirectedfrom=MSDN&view=net-5.0
        /// </summary>
        /// <param name="str_Input_zip_Path"></param>
        /// <param name="str_destinationDirectoryName"></param>
        private static void zip_Ex_deCompression(string str_Input_zip_Path, string str_destinationDirectoryName = null, string str_Extension = null)
        {
            // Every entry whose full name ends with str_Extension, ignoring case, is extracted.
            using (ZipArchive archive = ZipFile.OpenRead(str_Input_zip_Path))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // The entry's own folders are kept, so a.txt under docs/ goes to
                    // destination\docs\a.txt.
                    if (entry.FullName.EndsWith(str_Extension, StringComparison.OrdinalIgnoreCase))
                    {
                        //展開先ディレクトリに所属ファイルすべてを展開
                        var str_EntryPath = Path.GetFullPath(Path.Combine(str_destinationDirectoryName, entry.FullName));
                        // The base is resolved to a full path, with "." used when the destination
                        // is null or empty.
                        var str_BaseDirectory = Path.GetFullPath(string.IsNullOrEmpty(str_destinationDirectoryName) ? "." : str_destinationDirectoryName);
                        // The trailing separator stops a sibling folder from passing the prefix
                        // test below. For example, C:\out2\f does not start with C:\out\.
                        if (!str_BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            str_BaseDirectory += Path.DirectorySeparatorChar;
                        // An entry that resolves outside the destination, for example through
                        // "..\" in its name, throws and stops the rest of the extraction.
                        if (!str_EntryPath.StartsWith(str_BaseDirectory, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("Extracting results in a file outside the specified destination directory: " + entry.FullName);
                        // ExtractToFile without the overwrite argument throws if the target file
                        // already exists.
                        entry.ExtractToFile(str_EntryPath);
                    }
                }
                return;
            }
        }

        /// <summary>
        /// 他方向の稀として
        /// 仮設置
        /// </summary>
        private static void zip_InnerCompression(string str_zip_Path)
        {
            // The zip is opened for update, a Readme.txt entry is added, and two lines are written
            // to it. Disposal runs from the writer to the archive to the stream, so the archive
            // saves its changes before the file closes.
            using (var fs = new FileStream(str_zip_Path, FileMode.Open))                        //zipファイルの読み込みストリーム(FileStreamの代わりにMemoryStreamも可能)
            using (var zip = new ZipArchive(fs, ZipArchiveMode.Update))                          //編集モードでzipを開く
            using (var sw = new StreamWriter(zip.CreateEntry("Readme.txt").Open()))  //zip内にファイル追加を作成し、書き込みストリームを開く
            {
                // These two lines are the only content of the new entry.
                sw.WriteLine("Information about this package.");
                sw.WriteLine("========================");
            }
        }
    }
}
