/*
 * Reads, writes and deletes ini values through the Win32 private-profile functions. A default
 * section stored on the instance gives each accessor a section-less overload. Every API call takes
 * the file path, so the class holds no open handle. Static helpers parse ini text or a file read
 * in code page 932 into a DataTable of Section, Key and Value rows. They then sort or merge those
 * rows, rebuild the text, and write it back when the input was a file path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Data;
using System.Linq;

namespace VALMEVIO
{
    /// <summary>
    /// 単一クラス化(staticもコンストラクタ実行でOKになった為、もう必要ない)
    /// </summary>
    public class class_ini : IDisposable
    {
        [DllImport("kernel32.dll")]
        public static extern uint GetPrivateProfileString(string str_AppName, string str_KeyName, string str_Default, StringBuilder strb_ReturnedString, uint int_Size, string str_FileName);

        [DllImport("kernel32.dll")]
        public static extern uint GetPrivateProfileInt(string str_AppName, string str_KeyName, int int_Default, string str_FileName);

        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(string str_ApplicationName, string str_KeyName, string str_Value, string str_FileName);

        #region プロパティ

        /// <summary>
        /// iniファイルのパス
        /// </summary>
        public string p_str_ini_FullPath { get; set; }
        /// <summary>
        /// 区域名
        /// </summary>
        public string p_str_Section { get; set; }

        #endregion プロパティ

        #region コンストラクタ

        private bool disposedValue = false;        // 重複する呼び出しを検出するには
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_ini(string str_ini_Path, string str_Section = null)
        {
            // An empty path or a failed existence check calls Dispose and returns early, leaving
            // p_str_ini_FullPath and p_str_Section null; the object is still constructed but names
            // no file.
            class_ArgsCheck cArg = new class_ArgsCheck("class_ini_IO");
            if (!cArg.bol_string_check(str_ini_Path) || !class_GalveVia_Aggregate.bol_File_And_Directory_Check(str_ini_Path))
            {
                Dispose();
                return;
            }
            this.p_str_ini_FullPath = str_ini_Path;
            this.p_str_Section = str_Section;
        }

        #endregion コンストラクタ

        #region GetPrivateProfileStringByByteArray

        /// <summary>
        /// Section一覧取得
        /// str_Section = null
        /// 
        /// Key一覧取得
        /// str_Section = Sectionの名称
        /// </summary>
        public string[] strA_getSectionList()
        {
            return strA_GetPrivateProfileStringByByteArray();
        }

        public string[] strA_getKeyList(string str_Section)
        {
            return strA_GetPrivateProfileStringByByteArray(str_Section);
        }

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        public static extern UInt32 GetPrivateProfileStringByByteArray(string str_ApplicationName, string str_KeyName, string lpDefault, byte[] byteA_Return, UInt32 uint_Size, String str_FileName);

        /// <summary>
        /// セクション内のキー名一覧を取得する
        /// </summary>
        private string[] strA_GetPrivateProfileStringByByteArray(string str_Section = null)
        {
            try
            {
                // A null section asks the API for all section names, and a section with a null key
                // asks for all its key names. The buffer holds them separated by nulls, and names
                // past 1024 bytes don't fit.
                byte[] byteA_Value = new byte[1024];
                uint uint_Size = GetPrivateProfileStringByByteArray(str_Section, null, "default", byteA_Value, Convert.ToUInt32(byteA_Value.Length), p_str_ini_FullPath);
                // The returned count excludes the final terminator, so dropping one more byte
                // removes the last name's null and Split yields no empty tail: "A\0B\0" (4)
                // decodes 3 bytes to "A\0B", giving A and B. A count of 0 makes the length -1,
                // GetString throws, and the catch returns an empty array.
                return System.Text.Encoding.Default.GetString(byteA_Value, 0, (int)uint_Size - 1).Split('\0');
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return new string[0];
            }
        }

        #endregion GetPrivateProfileStringByByteArray

        #region 取得

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域から取得する
        /// </summary>
        public string str_getValue(string str_Section, string str_Key)
        {
            // A missing key yields the empty default, and values longer than 1024 characters are
            // cut.
            StringBuilder stb_Msg = new StringBuilder(1024);
            GetPrivateProfileString(str_Section, str_Key, "", stb_Msg, Convert.ToUInt32(stb_Msg.Capacity), this.p_str_ini_FullPath);
            return stb_Msg.ToString();
        }

        public string str_getValue(string str_Key)
        {
            return str_getValue(p_str_Section, str_Key);
        }

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域から取得する(BOOL変換)
        /// </summary>
        public bool bol_getValue(string str_Section, string str_Key)
        {
            // Only "false" in any letter case or "0", after ToNarrow, gives false; anything else,
            // including an empty or missing value, gives true.
            string str_NarrowMessage = class_GalveVia_Aggregate.ToNarrow(this.str_getValue(str_Section, str_Key));
            if (str_NarrowMessage.ToLower() == "false" || str_NarrowMessage == "0")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域から取得する(BOOL変換)
        /// </summary>
        public bool bol_getValue(string str_Key)
        {
            return bol_getValue(p_str_Section, str_Key);
        }

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域から取得する(int変換)
        /// </summary>
        public int int_getValue(string str_Section, string str_Key)
        {
            // The API returns the 0 default for a missing or non-numeric key, and int_Parse then
            // converts the uint result.
            return class_GalveVia_Aggregate.int_Parse(GetPrivateProfileInt(str_Section, str_Key, 0, this.p_str_ini_FullPath));
        }

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域から取得する(int変換)
        /// </summary>
        public int int_getValue(string str_Key)
        {
            return int_getValue(p_str_Section, str_Key);
        }

        #endregion 取得


        #region 書込

        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域で書き込みします(int)
        /// </summary>
        public void fn_setValue(string str_Section, string str_Key, int int_Value)
        {
            fn_setValue(str_Section, str_Key, int_Value.ToString());
        }

        public void fn_setValue(string str_Key, int int_Value)
        {
            fn_setValue(p_str_Section, str_Key, int_Value.ToString());
        }


        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域で書き込みします(bool)
        /// </summary>
        public void fn_setValue(string str_Section, string str_Key, bool bol_Value)
        {
            // bool.ToString writes "True" or "False", which bol_getValue reads back correctly
            // because it lower-cases before comparing.
            fn_setValue(str_Section, str_Key, bol_Value.ToString());
        }

        public void fn_setValue(string str_Key, bool bol_Value)
        {
            fn_setValue(p_str_Section, str_Key, bol_Value.ToString());
        }


        /// <summary>
        /// 指定したキーのvalueを、デフォルトの区域で書き込みします(string)
        /// </summary>
        public void fn_setValue(string str_Section, string str_Key, string str_Value)
        {
            WritePrivateProfileString(str_Section, str_Key, str_Value, this.p_str_ini_FullPath);
        }

        public void fn_setValue(string str_Key, string str_Value)
        {
            WritePrivateProfileString(p_str_Section, str_Key, str_Value, this.p_str_ini_FullPath);
        }

        public void fn_setValue_WritingIfBlank(string str_Section, string str_Key, string str_Value)
        {
            // An existing empty value also counts as blank, because a missing key and an empty one
            // both read back as "".
            if (this.str_getValue(str_Section, str_Key) == "")
            {
                this.fn_setValue(str_Section, str_Key, str_Value);
            }
        }

        public void fn_setValue_WritingIfBlank(string str_Key, string str_Value)
        {
            this.fn_setValue_WritingIfBlank(p_str_Section, str_Key, str_Value);
        }

        #endregion 書込


        #region 削除

        /// <summary>
        /// 指定したキーのValue削除
        /// </summary>
        public void fn_Key_Delete(string str_Section, string str_Key)
        {
            // A null value makes the API remove the key line.
            WritePrivateProfileString(str_Section, str_Key, null, this.p_str_ini_FullPath);
        }

        public void fn_Key_Delete(string str_Key)
        {
            WritePrivateProfileString(p_str_Section, str_Key, null, this.p_str_ini_FullPath);
        }

        /// <summary>
        /// 指定したSectionのValue削除
        /// </summary>
        public void fn_Section_Delete(string str_Section)
        {
            // A null key removes the whole section with all its keys.
            WritePrivateProfileString(str_Section, null, null, this.p_str_ini_FullPath);
        }

        public void fn_Section_Delete()
        {
            WritePrivateProfileString(p_str_Section, null, null, this.p_str_ini_FullPath);
        }

        #endregion 削除

        #region iniファイル加工

        /// <summary>
        /// 強制的に空行で区分けする
        /// </summary>
        public static bool bol_ini_Section_CrLf_Adjustment(string str_Path)
        {
            try
            {
                string str_Contents = string.Empty;
                // The whole file is read and rewritten in code page 932, whatever encoding it
                // actually has.
                using (StreamReader StreamReader = new StreamReader(str_Path, System.Text.Encoding.GetEncoding(932)))
                {
                    str_Contents = StreamReader.ReadToEnd();
                }
                using (StreamWriter StreamWriter = new StreamWriter(str_Path, false, System.Text.Encoding.GetEncoding(932)))
                {
                    // Inserts a blank line before every section header that follows a line break.
                    // str_ReplaceLoop then turns triple breaks into double ones, so a header that
                    // already had a blank line above it doesn't get two. A header on the very
                    // first line has no break before it and is left alone.
                    StreamWriter.Write(class_GalveVia_Aggregate.str_ReplaceLoop((str_Contents.Replace("\r\n[", "\r\n\r\n[")), "\r\n\r\n\r\n", "\r\n\r\n"));
                }
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("bol_ini_Section_CrLf_Adjustment", ex);
                return false;
            }
        }

        /// <summary>
        /// 強制的に空行で区分けする
        /// </summary>
        public bool bol_ini_Section_CrLf_Adjustment()
        {
            return bol_ini_Section_CrLf_Adjustment(this.p_str_ini_FullPath);
        }

        /// <summary>
        /// iniを指定された条件で整列する
        /// </summary>
        public static string str_Sort(string str_ini, e_ArgsType e = e_ArgsType.FilePath, e_SortType s = e_SortType.Section)
        {
            // An unknown input type gives a null line array, which parses to an empty table.
            DataTable dt = dttb_Create_iniTable(strA_GetIniContent(str_ini, e));
            string str = str_Sort(dt, s);

            // 入力がファイルであれば固定で出力する
            if (e == e_ArgsType.FilePath)
            {
                using (StreamWriter StreamWriter = new StreamWriter(str_ini, false, Encoding.GetEncoding(932)))
                {
                    StreamWriter.Write(str);
                }
            }
            return str;
        }

        /// <summary>
        /// データテーブル型のiniを指定された条件で整列する
        /// </summary>
        private static string str_Sort(DataTable dttb_ini, e_SortType s)
        {
            // No rows returns null rather than an empty string, and callers write or return that
            // null as is.
            if(dttb_ini.Rows.Count == 0)
            {
                return null;
            }
            DataTable dtblo_New = new DataTable();
            // OrderBy is stable, so rows with equal sort keys keep their file order. Section
            // sorting puts each section's rows together under one header. Key sorting can
            // interleave sections, and a header is written each time the section changes, so a
            // section may appear twice: [A] x=1 and [B] a=2 sorted by key print [B] a=2, then [A]
            // x=1.
            switch (s)
            {
                case e_SortType.Section_Key:
                    dtblo_New = dttb_ini.AsEnumerable().OrderBy(o => o.Field<string>("Section")).ThenBy(o => o.Field<string>("Key")).Select(w => w).CopyToDataTable();
                    break;
                case e_SortType.Section:
                    dtblo_New = dttb_ini.AsEnumerable().OrderBy(o => o.Field<string>("Section")).Select(w => w).CopyToDataTable();
                    break;
                case e_SortType.Key:
                    dtblo_New = dttb_ini.AsEnumerable().OrderBy(o => o.Field<string>("Key")).Select(w => w).CopyToDataTable();
                    break;
                case e_SortType.None:
                    dtblo_New = dttb_ini;
                    break;
                // An unlisted sort value leaves dtblo_New as an empty table with no columns, so
                // the loop runs zero times and "" is returned.
                default:
                    break;
            }

            // Starts as the empty section name, so keys that came before any header (section "")
            // get no header when they sort first.
            string str_Section = "";
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dtblo_New.Rows.Count; i++)
            {
                string str_Rows_Section = dtblo_New.Rows[i]["Section"].ToString();
                if (str_Section != str_Rows_Section)
                {
                    str_Section = str_Rows_Section;
                    // Every header but the first is preceded by a blank line.
                    if(i == 0)
                    {
                        sb.AppendLine("[" + str_Rows_Section + "]");
                    }
                    else
                    {
                        sb.AppendLine("\r\n[" + str_Rows_Section + "]");
                    }
                }
                sb.AppendLine(dtblo_New.Rows[i]["Key"].ToString() + "=" + dtblo_New.Rows[i]["Value"].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 入力値のiniに存在しない場合、出力先へ追加していく
        /// </summary>
        public static string str_Merge(string str_Base_ini, e_ArgsType eBase, string str_Target_ini, e_ArgsType eTarget, e_SortType s = e_SortType.Section)
        {
            DataTable dttb_Base = dttb_Create_iniTable(strA_GetIniContent(str_Base_ini, eBase));
            DataTable dttb_Target = dttb_Create_iniTable(strA_GetIniContent(str_Target_ini, eTarget));

            // Base rows are only added or used to fill blanks; a non-blank target value always
            // wins.
            for (int i = 0; i < dttb_Base.Rows.Count; i++)
            {
                string str_b_s = dttb_Base.Rows[i]["Section"].ToString();
                string str_b_k = dttb_Base.Rows[i]["Key"].ToString();
                string str_b_v = dttb_Base.Rows[i]["Value"].ToString();

                // Finds target rows with the same section and key, both compared case-sensitively.
                DataRow[] drA_Match = dttb_Target.AsEnumerable().Select(row => new { row, Section = row.Field<string>("Section") })
                                                            .Select(a => new { a, Key = a.row.Field<string>("Key") })
                                                            .Where(a => a.a.Section == str_b_s && a.Key == str_b_k)
                                                            .Select(a => a.a.row).ToArray();

                if (drA_Match.Length == 0)
                {
                    DataRow row = dttb_Target.NewRow();
                    row["Section"] = str_b_s;
                    row["Key"] = str_b_k;
                    row["Value"] = str_b_v;
                    dttb_Target.Rows.Add(row);
                }
                else
                {
                    // With duplicates only the first match is filled, and only when its value is
                    // blank or whitespace. Example: base [S] a=1 b=2 and target [S] a= give target
                    // a=1 plus a new b=2.
                    if (string.IsNullOrWhiteSpace(drA_Match[0]["Value"].ToString()))
                    {
                        drA_Match[0]["Value"] = str_b_v;
                    }
                }
            }

            string str = str_Sort(dttb_Target, s);
            // Only a target given as a file path is written back, after its directory is created;
            // the base file is never changed.
            if (eTarget == e_ArgsType.FilePath && str_Target_ini != null)
            {
                class_GalveVia_Aggregate.bol_CreateDirectory(System.IO.Path.GetDirectoryName(str_Target_ini), true);
                using (StreamWriter StreamWriter = new StreamWriter(str_Target_ini, false, Encoding.GetEncoding(932)))
                {
                    StreamWriter.Write(str);
                }
            }
            return str;
        }

        /// <summary>
        /// 入力形式に従って処理をする関数
        /// </summary>
        private static string[] strA_GetIniContent(string str_ini, e_ArgsType e)
        {
            switch (e)
            {
                case e_ArgsType.FilePath:
                    // Code page 932 matches the encoding these helpers use when they write files
                    // back.
                    return class_GalveVia_Aggregate.strA_GetLineByFile(str_ini, 932);
                case e_ArgsType.Content:
                    return class_GalveVia_Aggregate.strA_GetLine(str_ini, false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// iniの情報をデータテーブル型にして返す
        /// </summary>
        private static DataTable dttb_Create_iniTable(string[] strA_Content)
        {
            DataTable dttb_ini = new DataTable("ini");
            dttb_ini.Columns.Add("Section", typeof(string));
            dttb_ini.Columns.Add("Key", typeof(string));
            dttb_ini.Columns.Add("Value", typeof(string));
            // Key lines before any header get the empty section name.
            string str_Section = "";

            if (strA_Content != null && strA_Content.Length != 0)
            {
                foreach (var str_line in strA_Content)
                {
                    if (!string.IsNullOrWhiteSpace(str_line) && !str_line.StartsWith("//"))
                    {
                        //Section
                        if (str_line.Substring(0, 1) == "[")
                        {
                            // The brackets are stripped, and the name applies to every following
                            // key line until the next header.
                            str_Section = class_GalveVia_Aggregate.str_Replace(str_line, "", "[", "]");
                        }
                        //Key
                        else
                        {
                            int tmp_index_of = str_line.IndexOf("=");
                            // A key needs at least one character before the first '=': "=x" and
                            // lines without '=' are dropped, "k=" stores an empty value, and
                            // "k=a=b" splits into k and a=b. Nothing is trimmed, so "k = v" gives
                            // key "k " and value " v".
                            if (tmp_index_of > 0)
                            {
                                DataRow row = dttb_ini.NewRow();
                                row["Section"] = str_Section;
                                row["Key"] = str_line.Substring(0, tmp_index_of);
                                row["Value"] = str_line.Substring(tmp_index_of + 1);
                                dttb_ini.Rows.Add(row);
                            }
                        }
                    }
                }
            }
            return dttb_ini;
        }

        /// <summary>
        /// FilePath means the string is a path read in code page 932 and rewritten; Content means
        /// it is ini text, and only the result string is returned.
        /// </summary>
        public enum e_ArgsType
        {
            FilePath,
            Content
        }
        /// <summary>
        /// Section_Key sorts by section then key; None keeps parse order.
        /// </summary>
        public enum e_SortType
        {
            Section_Key,
            Section,
            Key,
            None
        }

        #endregion iniファイル加工







        #region IDisposable Support
        /// <summary>
        /// Only records the call; nothing is released, because the class holds no resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
        }
        #endregion
    }
}
