/*
 * Wraps SQL Server access around one SqlConnectionStringBuilder: text queries run through
 * dts_SQL_Select and int_SQL, insert and update statements are built from stacked column, value
 * and type triples, and a nested editor writes DataTable changes back. Query text travels through
 * p_str_SQL, whose setter queues lines and whose getter joins them once, caches the result and
 * empties the queue, so reading it consumes what earlier calls stacked. Insert_Update is called
 * per column before Insert_Update_from, which runs the statement, keeps the OUTPUT rows and clears
 * the stacks either way. Failures mostly set p_str_Error and return null, false or -2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
namespace VALMEVIO
{
    /// <summary>
    /// 目的：ＳＱＬ Server への処理をまとめたクラス
    /// 【使い方】
    /// 1.Insert_Update で カラム名と値を積み上げる
    /// 2.Insert_Update_from で insert / update を発行
    /// 3.作成されたSQLを確認 p_str_SQL
    /// </summary>
    public class class_SQL
    {
        //>> Instance
        public struct_DatabaseElement cls_s_DB;
        #region struct

        /// <summary>
        /// Holds the server, database, user and password parsed out of the connection string by the
        /// p_str_ConnectionString setter; bol_Restore rebuilds a master connection from these
        /// parts.
        /// </summary>
        public struct struct_DatabaseElement
        {
            public string p_str_Server{ get; set; }
            public string p_str_DataBase{ get; set; }
            public string p_str_User{ get; set; }
            public string p_str_Password{ get; set; }
        }
        #endregion
        //<<

        #region Static

        protected const string strC_ParameterDigit = "00";
        /// <summary>
        /// Read on every access rather than cached, so changing
        /// class_Developer_LorviDor.bol_SQL_Console takes effect on the next query's success
        /// output.
        /// </summary>
        protected static bool bolC_Console{ get { return class_Developer_LorviDor.bol_SQL_Console; } }
        #endregion

        #region property

        //データベースへの接続規定しているかどうか
        public bool p_bol_Standby { get; set; }

        //コネクション規定文字列
        private string str_ConnectionString;
        /// <summary>
        /// Setting this replaces the builder's whole connection string, so a Connect Timeout set
        /// earlier through p_int_Timeout is lost unless the new string carries one; reading returns
        /// the builder's current text, including later timeout changes.
        /// </summary>
        public string p_str_ConnectionString
        {
            get { return scs_Connection.ConnectionString; }
            set
            {
                scs_Connection.ConnectionString = value;
                // The raw text is kept separately; str_DBCC_Check prefers it over the builder's
                // text.
                str_ConnectionString = value;
                // A null or whitespace string marks the instance as not ready and resets the
                // parsed parts to empty defaults; otherwise the parts are read back from the
                // builder after it has parsed the string.
                p_bol_Standby = !string.IsNullOrWhiteSpace(value);
                if(p_bol_Standby)
                {
                    cls_s_DB.p_str_Server = scs_Connection.DataSource;
                    cls_s_DB.p_str_DataBase = scs_Connection.InitialCatalog;
                    cls_s_DB.p_str_User = scs_Connection.UserID;
                    cls_s_DB.p_str_Password = scs_Connection.Password;
                }else
                    cls_s_DB = new struct_DatabaseElement();
            }
        }

        //ログ出力用のパスワードを除いたコネクション文字列
        private string p_str_ConnectionString_Log
        {
            get
            {
                // Works on a copy so the live builder keeps its password; the failure messages
                // below use this text instead of p_str_ConnectionString.
                SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(scs_Connection.ConnectionString);
                scsb.Remove("Password");
                return scsb.ConnectionString;
            }
        }

        //更新結果
        public int p_int_Fill_Result{ get; set; }

        // Connecttionの確立のしやすさ　＋　クエリの実効レスポンス
        public int p_int_Timeout
        {
            // The timeout lives in the connection string as Connect Timeout and is also reused as
            // CommandTimeout by dts_SQL_Select and int_SQL, so one value bounds both connecting
            // and running a query.
            get { return scs_Connection.ConnectTimeout; }
            set { scs_Connection.ConnectTimeout = value; }
        }

        /// <summary>
        /// エラー原因文字列
        /// </summary>
        public string p_str_Error{ get; set; }

        /// <summary>
        /// 挿入ＳＱＬ文本体
        /// </summary>
        protected string cls_str_SQL{ get; set; }
        #endregion

        /// <summary>
        /// コネクション規定文字列生成機
        /// </summary>
        public SqlConnectionStringBuilder scs_Connection = new SqlConnectionStringBuilder();

        #region List
        /// <summary>
        /// カラム名管理
        /// </summary>
        protected List<string> cls_list_str_ColumnName = new List<string>();

        /// <summary>
        /// 値管理
        /// </summary>
        protected ArrayList cls_aryl_Value = new ArrayList();

        /// <summary>
        /// 型管理
        /// </summary>
        protected List<SqlDbType> cls_list_SqlDbType = new List<SqlDbType>();

        /// <summary>
        /// 挿入するクエリを積み上げるリスト
        /// </summary>
        protected List<string> cls_list_str_FreeSQL = new List<string>();
        #endregion

        /// <summary>
        /// クエリー管理文字列
        /// </summary>
        protected StringBuilder cls_strb_Query = new StringBuilder();

        /// <summary>
        /// 結果ストックする Dataset
        /// </summary>
        public DataSet cls_dts_Result = new DataSet();

        /// <summary>
        /// ＳＱＬの結果が代入される
        /// </summary>
        public DataTable cls_dttb_Result = new DataTable();

        /// <summary>
        /// Leaves the builder empty, so p_bol_Standby stays false until a connection string is
        /// assigned.
        /// </summary>
        public class_SQL(){}
        private DataTable dttb_AllColumns;
        /// <summary>
        /// Order matters: the string is assigned first, then int_Timeout overwrites any Connect
        /// Timeout it contained, so new class_SQL(s) ends up with 30 seconds unless another value
        /// is passed.
        /// </summary>
        public class_SQL(string str_ConnectionString, int int_Timeout = 30)
        {
            p_str_ConnectionString = str_ConnectionString;
            p_int_Timeout = int_Timeout;
            if(class_Developer_LorviDor.bol_SQL_Console)
            {
	            // Column metadata for every table is loaded once, and only when SQL console output
	            // is on; Insert_Update_from uses it to annotate each column line, and a failed
	            // load leaves it null so annotations are skipped.
	            dttb_AllColumns = dttb_SQL_Select(Standard_SQL_Query.QueryMR.GetColumnNameList_AllTables);
            }
        }

        /// <summary>
        /// 積み上げたＳＱＬ文の取得・追加
        /// </summary>
        public string p_str_SQL
        {
            get
            {
                // An empty builder means the queued lines have not been joined yet; once joined,
                // the cached text is returned on every read until the setter or Insert_Update
                // replaces the builder. With nothing queued the builder stays empty and the result
                // is an empty string.
                if(cls_strb_Query.Length == 0)
                {
                    // Each queued fragment becomes its own line, so Insert_Update_from's sequence
                    // of assignments yields one keyword or column per line.
                    for(int i = 0; i < cls_list_str_FreeSQL.Count; i++)
                        cls_strb_Query.AppendLine(cls_list_str_FreeSQL[i]);

                    cls_str_SQL = cls_strb_Query.ToString();
                    // Clearing the queue makes this read the point where stacked text is consumed:
                    // lines set afterwards start a new statement instead of being appended to this
                    // one.
                    cls_list_str_FreeSQL.Clear();//一応Clear
                    return cls_str_SQL;
                }
                else
                    return cls_str_SQL;
            }
            set
            {
                // A non-empty builder means the previous text was already read, so it is discarded
                // and the next read rebuilds from the queue, which by then holds only lines set
                // since that read.
                if(cls_strb_Query.Length > 0)
                    cls_strb_Query = new StringBuilder();

                cls_list_str_FreeSQL.Add(value);
            }
        }

        /// <summary>
        /// クエリステートメントを統括
        /// </summary>
        public void Init_SQL([CallerFilePath]string FilePath = null, [CallerLineNumber] int LineNumber = 0, [CallerMemberName] string MemberName = null, System.Reflection.MethodBase mb = null)
        {
            if(mb == null)
                p_str_SQL = string.Format("-- {0}[{1}]{2} --", Path.GetFileName(FilePath), LineNumber, MemberName);
            else
                p_str_SQL = string.Format("-- {0}[{1}]{2}.{3}.{4} --", Path.GetFileName(FilePath), LineNumber, mb.DeclaringType.Namespace, mb.DeclaringType.Name, MemberName);
        }

        /// <summary>
        /// メソッド情報をコメントとしてＳＱＬに追加
        /// </summary>
        public System.Reflection.MethodBase p_mb_SQL
        {
            // Write-only: assigning a MethodBase queues one comment line built from
            // class_Developer_LorviDor.fnInfo.
            set { p_str_SQL = "-- " + class_Developer_LorviDor.fnInfo(value) + " --"; }
        }

        /// <summary>
        /// いらないかもだけど、SQLクエリの入力
        /// </summary>
        public void str_SQL(string Query, params object[] obj_Args) { p_str_SQL = string.Format(Query.Trim('\r', '\n'), obj_Args); }

        /// <summary>
        /// insert の値に何かを挿入
        /// </summary>
        public void Insert_Update(string str_ColumnName, object obj_Value, SqlDbType _SqlDbType = SqlDbType.NVarChar)
        {
            // Starting a new column stack discards any joined text, so the next p_str_SQL read
            // rebuilds from the queue.
            if(cls_strb_Query.Length > 0)
                cls_strb_Query = new StringBuilder();

            // Surrounding brackets are stripped and added back, so "Name", "[Name]" and "[[Name]]"
            // all become "[Name]"; this bracketed form is what the widths and metadata lookups in
            // Insert_Update_from work on.
            cls_list_str_ColumnName.Add("[" + str_ColumnName.Trim('[').Trim(']') + "]");

            // A null value is stored as the text null with the Udt type; Udt here means the value
            // is written straight into the statement instead of being bound as a parameter, so
            // passing Udt with a non-null value also inlines its ToString text, such as GETDATE().
            if(obj_Value == null)
            {
                cls_aryl_Value.Add("null");
                cls_list_SqlDbType.Add(SqlDbType.Udt);
            }
            else
            {
                cls_aryl_Value.Add(obj_Value);
                cls_list_SqlDbType.Add(_SqlDbType);
            }
        }

        /// <summary>
        /// 実体化したクエリを発行する　where がなければ insert ある場合は update　
        /// </summary>
        public virtual bool Insert_Update_from(string str_TableName, string str_where = null, bool bol_Console = true)
        {
            // Column names are measured with LengthB so the longest one sets the padding width;
            // Max needs at least one stacked column and throws before the try block when there is
            // none.
            List<int> int_LengthB = new List<int>();
            foreach(string o in cls_list_str_ColumnName)
                int_LengthB.Add(class_GalveVia_Aggregate.LengthB(o));

            int int_ColumnNameWidth = int_LengthB.Max();
            int int_ColumnInfoWidth = 0;

            Dictionary<string, string> dic_ColumnInfo = new Dictionary<string, string>();

            if(class_Developer_LorviDor.bol_SQL_Console && dttb_AllColumns != null)
            {
                // Rows for the target table are matched by lowercased, ToNarrow-normalised table
                // name; each yields a key of the same form for its column and an info text such as
                // "[int 4 10 NN]", the NN suffix appearing when isnullable is not 1.
                var qry_ColumnInfo = from w in dttb_AllColumns.AsEnumerable()
                         where class_GalveVia_Aggregate.ToNarrow(w.Field<string>("table_name").ToLower()) == class_GalveVia_Aggregate.ToNarrow(str_TableName.ToLower())
                         select new { column_name = class_GalveVia_Aggregate.ToNarrow(w.Field<string>("column_name").ToLower()), info = string.Format("[{0} {1} {2}{3}]", w["data_type"], w["length"], w["prec"], w.Field<int>("isnullable") == 1 ? "" : " NN") };

                int_LengthB = new List<int>();
                // A duplicate column key makes Add throw; the exception goes to Console_Write and
                // that column keeps its first info text.
                foreach(var o in qry_ColumnInfo.ToArray())
                    try
                    {
                        dic_ColumnInfo.Add(o.column_name, o.info);
                        int_LengthB.Add(class_GalveVia_Aggregate.LengthB(o.info));
                    }
                    catch(Exception ex)
                    {
                        class_Developer_LorviDor.Console_Write(o.column_name + " / " + o.info, ex);
                    }

                // DefaultIfEmpty keeps Max from throwing when the table had no metadata rows,
                // giving a width of 0 + 1 = 1; otherwise the width is the longest info text plus
                // one.
                int_ColumnInfoWidth = int_LengthB.DefaultIfEmpty().Max() + 1;
            }

            // A null where clause selects insert; any other string, even an empty one, selects
            // update with that text placed after where as written.
            if(str_where == null)
            {// insert​ 文 --------------------
                // Each assignment queues one line through the p_str_SQL setter; nothing runs until
                // SqlCommand reads the getter, which joins them.
                p_str_SQL = "insert into";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "(";
                for(int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {
                    string strMain = " " + cls_list_str_ColumnName[i];
                    string strAdd = "--";
                    // The lookup key is built the same way as the metadata keys, lowercased and
                    // narrowed with the brackets removed; without console metadata the comment is
                    // just "--".
                    strAdd += class_Developer_LorviDor.bol_SQL_Console && dttb_AllColumns != null ? (dic_ColumnInfo.TryGetValue(class_GalveVia_Aggregate.Delete(class_GalveVia_Aggregate.ToNarrow(cls_list_str_ColumnName[i].ToLower()), "[", "]"), out string info) ? info : "").PadRight(int_ColumnInfoWidth) : "";

                    if(i + 1 < cls_list_str_ColumnName.Count)
                        strMain += ", ";
                    else
                        strMain += "  ";

                    // Pads after the comma so the comments line up: with [id] and [name] stacked
                    // and LengthB giving 4 and 6, the width is 6 and [id] gets two extra spaces.
                    for(int j = 0; j < int_ColumnNameWidth - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]); j++)
                        strMain += " ";

                    // Bound columns get a trailing comment with the parameter name and the value
                    // with CR and LF removed, so each stays on one line; inlined columns only get
                    // the metadata comment, since their value appears in the values list.
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        p_str_SQL = strMain + strAdd + "--@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));
                        if(cls_aryl_Value[i] == null)
                            cls_list_SqlDbType[i] = SqlDbType.Udt;
                    }
                    else
                        p_str_SQL = strMain + strAdd;
                }
                // OUTPUT inserted.* sits between the column list and VALUES as T-SQL requires, so
                // the statement returns the new row, including defaults and identity values, to
                // the adapter's Fill.
                p_str_SQL = ")";
                p_str_SQL = "output";
                p_str_SQL = " inserted.*";

                p_str_SQL = "values";
                // Builds the values list in column order: bound columns become parameter names,
                // inlined ones their text. For a stacked id of 15 and a null note this gives " (
                // @00, null )" after Right_Delete takes off the final comma.
                string values = " (";
                // strC_ParameterDigit pads the index to two digits, so index 3 is @03 and index
                // 120 is @120; the parameter loop further down uses the same names.
                for(int i = 0; i < cls_list_str_ColumnName.Count; i++)
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt)
                        values += " @" + i.ToString(strC_ParameterDigit) + ",";
                    else
                        values += " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString()) + ",";

                p_str_SQL = class_GalveVia_Aggregate.Right_Delete(values, 1) + " )";
                // ------------------------
            }
            else
            {// update 文 --------------------
                // The update sets every stacked column, returns both old and new rows through
                // OUTPUT deleted.*, inserted.*, and applies str_where verbatim, so the caller's
                // where text alone decides which rows change.
                p_str_SQL = "update";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "set";
                for(int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {
                    // Here the assignment itself carries the parameter name or the inlined text,
                    // for example " [name] = @01, ".
                    string strMain = " " + cls_list_str_ColumnName[i] + " = ";
                    string strAdd = "--";
                    strAdd += class_Developer_LorviDor.bol_SQL_Console && dttb_AllColumns != null ? (dic_ColumnInfo.TryGetValue(class_GalveVia_Aggregate.Delete(class_GalveVia_Aggregate.ToNarrow(cls_list_str_ColumnName[i].ToLower()), "[", "]"), out string info) ? info : "").PadRight(int_ColumnInfoWidth) : "";

                    if(cls_list_SqlDbType[i] != SqlDbType.Udt)
                        strMain += "@" + i.ToString(strC_ParameterDigit);
                    else
                        strMain += cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString();

                    if(i + 1 < cls_list_str_ColumnName.Count)
                        strMain += ", ";
                    else
                        strMain += "  ";

                    for(int j = 0; j < int_ColumnNameWidth - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]); j++)
                        strMain += " ";

                    // Same trailing value comment as in the insert branch.
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        p_str_SQL = strMain + strAdd + " --@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));
                        if(cls_aryl_Value[i] == null)
                            cls_list_SqlDbType[i] = SqlDbType.Udt;
                    }
                    else
                        p_str_SQL = strMain + strAdd;
                }
                p_str_SQL = "output";
                p_str_SQL = " deleted.*, inserted.* ";
                p_str_SQL = "where";
                p_str_SQL = " " + str_where;
            }// ------------------------

            try
            {
                // SqlCommand reads p_str_SQL here, which is the moment the queued lines are joined
                // and the queue emptied.
                using(SqlConnection sqc = new SqlConnection(p_str_ConnectionString))
                {
                    using(SqlCommand sqd = new SqlCommand(p_str_SQL, sqc))
                    {
                        // Parameters use the same index-derived names as the text; Udt entries are
                        // skipped because their value is already inline. Image needs a size, taken
                        // from the byte array length, and a non-byte[] value there makes the cast
                        // throw into the catch.
                        for(int i = 0; i < cls_list_str_ColumnName.Count; i++)
                            switch(cls_list_SqlDbType[i])
                            {
                                case SqlDbType.Udt:
                                    continue;
                                case SqlDbType.Image:
                                    sqd.Parameters.Add("@" + i.ToString(strC_ParameterDigit), cls_list_SqlDbType[i], ((byte[])cls_aryl_Value[i]).Length).Value = cls_aryl_Value[i];
                                    break;
                                default:
                                    sqd.Parameters.Add("@" + i.ToString(strC_ParameterDigit), cls_list_SqlDbType[i]).Value = cls_aryl_Value[i];
                                    break;
                            }

                        using(SqlDataAdapter da = new SqlDataAdapter(sqd))
                        {
                            sqc.Open();

                            DataSet ds = new DataSet();
                            // Fill returns the number of rows read from the OUTPUT clause;
                            // Tables[0] holds them, one row per inserted or updated record.
                            int i = da.Fill(ds);
                            cls_dts_Result = ds;
                            cls_dttb_Result = ds.Tables[0];

                            // Success is echoed only when both the global console flag and
                            // bol_Console are on, while the failure path below checks bol_Console
                            // alone.
                            if(bolC_Console && bol_Console)
                                class_Developer_LorviDor.Console_Write("Insert_Update_from Success. (" + i.ToString() + ")\r\n\r\n" + p_str_SQL);
                            return true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                if(bol_Console)
                    class_Developer_LorviDor.Console_Write("Insert_Update_from \r\n\r\n ↓Failure Query↓ \r\n\r\n" + p_str_SQL + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);

                // Only the message is kept; success here does not reset p_str_Error, unlike
                // dts_SQL_Select.
                p_str_Error = e.Message;
                return false;
            }
            finally
            {
                // Runs on success and failure alike, so a failed statement's columns must be
                // stacked again before retrying.
                cls_list_str_ColumnName.Clear();
                cls_aryl_Value.Clear();
                cls_list_SqlDbType.Clear();
                // Leaving an empty builder means a later p_str_SQL read returns only newly queued
                // lines instead of this statement's cached text.
                cls_strb_Query = new StringBuilder();//重要
            }
        }

        /// <summary>
        /// カラム名・値・型とクエリの初期化
        /// </summary>
        public void Insert_Update_ReSet()
        {
            // Replaces the column, value and type stacks and the builder, but leaves queued free
            // SQL lines in place, so they still precede the next statement.
            cls_list_str_ColumnName = new List<string>();
            cls_aryl_Value = new ArrayList();
            cls_list_SqlDbType = new List<SqlDbType>();
            cls_strb_Query = new StringBuilder();
        }


        /// <summary>
        /// 値に SQL のキーワード（日時関数・SELECT）が含まれていれば true
        /// </summary>
        protected bool bol_SQL_keyword(string str_Value)
        {
            // A value that fails bol_string_check is treated as containing no keyword.
            class_ArgsCheck argscheck = new class_ArgsCheck("str_SQL_WordCheck");
            if(argscheck.bol_string_check(str_Value) == false)
                return false;

            List<string> strLTime = new List<string>();
            strLTime.Add("CURRENT_TIMESTAMP");
            strLTime.Add("GETDATE");
            strLTime.Add("GETUTCDATE");
            strLTime.Add("DATEADD");
            strLTime.Add("SELECT");

            // The value is uppercased before matching, so its case does not matter; the first
            // keyword int_CountString finds returns true.
            foreach(string strFor in strLTime)
                if(class_GalveVia_Aggregate.int_CountString(str_Value.ToUpper(), strFor) > 0)
                    return true;

            return false;
        }
        #region SQL Key Word

        /// <summary>
        /// Sqlサーバー の コネクション文字列生成メソッド
        /// </summary>
        public static string str_SQL_Server_ConnectionString(string str_Server_Name, string str_DataBase_Name, string str_User_Name, string str_User_Pass, int int_Connect_Timeout = 30, string AttachDBFilename = null)
        {
            // Server, user and password go through bol_check and a failed check returns null
            // instead of a string; the database name is not checked, and AttachDBFilename is set
            // only when supplied.
            class_ArgsCheck argscheck = new class_ArgsCheck("str_SQL_Server_ConnectionString");
            if(!argscheck.bol_check(str_Server_Name, str_User_Name, str_User_Pass))
                return null;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = str_Server_Name;
            builder.InitialCatalog = str_DataBase_Name;
            builder.UserID = str_User_Name;
            builder.Password = str_User_Pass;
            builder.ConnectTimeout = int_Connect_Timeout;
            if(!string.IsNullOrEmpty(AttachDBFilename))
                builder.AttachDBFilename = AttachDBFilename;
            return builder.ConnectionString;
        }
        #endregion

        #region DataTable

        /// <summary>
        /// ストアドプロシージャ
        /// </summary>
        public DataTable dttb_exec_StoredProcedure(string str_ProcedureName, class_dttb_exec_Parameters cls_p = null)
        {
            DataTable dttb_Answer = new DataTable();

            // The body runs inside class_Developer_LorviDor.Try and returns true only after Fill;
            // when Try reports failure the method returns null, otherwise the filled table.
            if(class_Developer_LorviDor.Try(
            () =>
            {
                using(SqlConnection sqc = new SqlConnection(p_str_ConnectionString))
                    using(SqlCommand sqd = new SqlCommand(str_ProcedureName, sqc))
                        using(SqlDataAdapter da = new SqlDataAdapter(sqd))
                        {
                            // CommandType.StoredProcedure makes str_ProcedureName a procedure name
                            // rather than query text; Fill opens and closes the connection itself
                            // because it starts closed.
                            sqd.CommandType = CommandType.StoredProcedure;
                            if(cls_p != null)
                                sqd.Parameters.AddRange(cls_p.sqc.ToArray());
                            da.Fill(dttb_Answer);
                        }
                return true;
            }, System.Reflection.MethodBase.GetCurrentMethod()))
                return dttb_Answer;
            return null;
        }

        /// <summary>
        /// Collects name and value pairs as SqlParameter objects for dttb_exec_StoredProcedure;
        /// each parameter's type is inferred by SqlParameter from its value.
        /// </summary>
        public class class_dttb_exec_Parameters
        {
            public List<SqlParameter> sqc = new List<SqlParameter>();
            public class_dttb_exec_Parameters() { }

            public class_dttb_exec_Parameters(string parameterName, object value)
            {
                this.sqc.Add(new SqlParameter(parameterName, value));
            }

            public void Add(string s, object o)
            {
                this.sqc.Add(new SqlParameter(s, o));
            }
        }

        /// <summary>
        /// クエリが null なら積み上げたＳＱＬ、引数があれば書式化したＳＱＬを返す
        /// </summary>
        private string str_QueryFormat(string str_Query, params object[] args)
        {
            // A null query consumes whatever p_str_SQL has queued; a query with no args is
            // returned untouched, so its braces need no escaping, while any args send it through
            // string.Format.
            if(str_Query == null)
                return p_str_SQL;
            return args.Length == 0 ? str_Query : string.Format(str_Query, args);
        }

        /// <summary>
        /// ＳＱＬクエリをＤａｔａＳｅｔ型で返す
        /// </summary>
        public DataSet dts_SQL_Select(string str_Query = null, params object[] args)
        {
            return class_GalveVia_Aggregate.T_FunctionWatch<DataSet>(() =>
            {
                // The query is resolved inside the lambda, so a null str_Query reads p_str_SQL
                // only when T_FunctionWatch invokes it.
                str_Query = str_QueryFormat(str_Query, args);
                using(SqlConnection sqc = new SqlConnection())
                    using(SqlDataAdapter sqa = new SqlDataAdapter())
                        using(SqlCommand sqd = new SqlCommand())
                        {
                            sqc.ConnectionString = p_str_ConnectionString;
                            sqd.Connection = sqc;
                            sqd.CommandType = CommandType.Text;
                            sqd.CommandText = str_Query;
                            // CommandTimeout reuses the connection timeout, so a long query and a
                            // slow connection share one limit.
                            sqd.CommandTimeout = p_int_Timeout;

                            DataSet dts_Answer = new DataSet();

                            sqa.SelectCommand = sqd;

                            try
                            {// 本番用
                                // p_int_Fill_Result records Fill's row count for later reads; on
                                // failure the previous count stays.
                                p_int_Fill_Result = sqa.Fill(dts_Answer);
                                if(bolC_Console)
                                    class_Developer_LorviDor.Console_Write("Success. (" + p_int_Fill_Result + ")\r\n\r\n" + str_Query);
                                p_str_Error = null;
                                return dts_Answer;
                            }
                            catch(Exception e)
                            {
                                // Failures are passed to Console_Write regardless of the console
                                // flag, with the password stripped from the connection text.
                                class_Developer_LorviDor.Console_Write("↓Failure Query↓ \r\n\r\n" + sqd.CommandText + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);
                                p_str_Error = e.Message;
                                return null;
                            }
                        }
            }, "SQL_Select");
        }

        /// <summary>
        /// ＳＱＬクエリをＤａｔａＴａｂｌｅ型で返す
        /// </summary>
        public DataTable dttb_SQL_Select(string str_Query = null, params object[] args)
        {
            try
            {// 本番用
                // Any failure, including a null DataSet or a statement that returns no result set,
                // surfaces as an exception here and becomes null.
                return dts_SQL_Select(str_Query, args).Tables[0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return null;
            }
        }


        /// <summary>
        /// ＳＱＬのテーブル名、カラム名、valueによる「SqlDbType」を元に、（valueは文字だけではないことに注意！）
        /// cls_dts_Resultに結果をストック
        /// </summary>
        public DataTable dttb_SQL_SelectWhere(string TableName, string ColumnName, object Value, SqlDbType ValueSqlDbType)
        {
            // TableName and ColumnName are inserted as text while Value is bound as @ThisValue
            // with the caller's SqlDbType, so a DateTime or byte array is matched without
            // formatting it into the query.
            string q = string.Format("select * from {0} where {1} = @ThisValue", TableName, ColumnName);
            try
            {
                using(SqlConnection sqc = new SqlConnection(p_str_ConnectionString))
                    using(SqlCommand sqd = new SqlCommand(q, sqc))
                    {
                        sqd.Parameters.Add("@ThisValue", ValueSqlDbType).Value = Value;
                        using(SqlDataAdapter da = new SqlDataAdapter(sqd))
                        {
                            sqc.Open();

                            DataSet ds = new DataSet();
                            da.Fill(ds);
                            // As in Insert_Update_from, the result is kept in both cls_dts_Result
                            // and cls_dttb_Result as well as returned.
                            cls_dts_Result = ds;
                            cls_dttb_Result = ds.Tables[0];//今までの形式でも使えるように
                            return cls_dttb_Result;
                        }
                    }
            }
            catch(Exception e)
            {
                if(bolC_Console)
                    class_Developer_LorviDor.Console_Write("Insert_Update_from \r\n\r\n ↓Failure Query↓ \r\n\r\n" + q + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);
                p_str_Error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// 結果の1行目を返す
        /// </summary>
        public DataRow dtr_SQL_Select(string str_Query = null, params object[] args)
        {
            try
            {// 本番用
                // An empty result makes Rows[0] throw, so no rows and a failed query both return
                // null.
                return dts_SQL_Select(str_Query, args).Tables[0].Rows[0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return null;
            }
        }

        /// <summary>
        /// テーブルまたはビューのスキーマだけを持つ DataTable を返す
        /// </summary>
        public DataTable dttb_GetSchema(string str_TableOrViewName)
        {
            string str_Method = "dttb_GetSchema";
            // The select is only used for its column list: FillSchema with SchemaType.Source reads
            // column names, types and key information without fetching rows.
            string str_Query = "select * from " + str_TableOrViewName;
            return class_GalveVia_Aggregate.T_FunctionWatch<DataTable>(() =>
            {
                using(SqlConnection sqc = new SqlConnection(p_str_ConnectionString))
                    using(SqlDataAdapter da = new SqlDataAdapter(str_Query, sqc))
                    {
                        try
                        {
                            DataTable dttb = new DataTable();
                            dttb = da.FillSchema(dttb, SchemaType.Source);
                            if(bolC_Console)
                                class_Developer_LorviDor.Console_Write(str_Method + " Success. (" + p_int_Fill_Result + ")\r\n\r\n" + str_Query);
                            p_str_Error = null;
                            return dttb;
                        }
                        catch(Exception e)
                        {
                            class_Developer_LorviDor.Console_Write(str_Method + " \r\n\r\n ↓Failure Query↓ \r\n\r\n" + str_Query + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);
                            p_str_Error = e.Message;
                            return null;
                        }
                    }
            }, str_Method);
        }

        /// <summary>
        /// ＳＱＬ文に編集が加えられ,編集用のＤｔａｔａＴａｂｌｅを発行
        /// </summary>
        public class class_EditInterface : IDisposable
        {
            /// <summary>
            /// Passes straight through to the adapter; with batching, RowUpdated fires once per
            /// batch, so RowCount can exceed one.
            /// </summary>
            public int UpdateBatchSize{ get { return sqlAdp.UpdateBatchSize; } set { sqlAdp.UpdateBatchSize = value; } }
            public DataTable cls_dttb_Edit;
            private SqlConnection sqlCon;
            private SqlDataAdapter sqlAdp;
            private SqlCommandBuilder sqlcomb;
            private class_SQL sql;
            public class_EditInterface(class_SQL c, string str_SelectQuery = null)
            {
                // Without a query the editor consumes whatever p_str_SQL has queued on the owning
                // class_SQL.
                if(string.IsNullOrWhiteSpace(str_SelectQuery)) str_SelectQuery = c.p_str_SQL;
                sql = c;
                cls_dttb_Edit = new DataTable();
                sqlCon = new SqlConnection(c.p_str_ConnectionString);
                sqlAdp = new SqlDataAdapter(str_SelectQuery, sqlCon);
                // SqlCommandBuilder derives insert, update and delete commands from the select
                // when Update first needs them, which requires the select to return a key column;
                // the bracket quoting is set before that, since it cannot change once commands
                // exist.
                sqlcomb = new SqlCommandBuilder(sqlAdp);
                // Batches of 200 rows per round trip unless Save is given another positive size.
                UpdateBatchSize = 200;
                sqlcomb.QuotePrefix = "[";
                sqlcomb.QuoteSuffix = "]";
                try
                {
                    // A failed fill is only passed to Console_Write; the editor stays usable with
                    // an empty table.
                    sqlAdp.Fill(cls_dttb_Edit);
                }
                catch(Exception ex)
                {
                    class_Developer_LorviDor.Console_Write("class_EditInterface", ex);
                }

                // A row whose command affects no records is marked SkipCurrentRow so Update moves
                // on instead of stopping; when errors exist, the command text, and for a one-row
                // event each field value, go to Console_Write.
                sqlAdp.RowUpdated += (s, e) =>
                {
                    if(e.RecordsAffected == 0)
                    {
                        e.Status = UpdateStatus.SkipCurrentRow;
                        if(e.Errors != null)
                        {
                            StringBuilder strb_Messenger = new StringBuilder();
                            strb_Messenger.AppendLine(e.Command.CommandText);
                            if(e.RowCount == 1)
                            {
                                for(int i = 0; i < e.Row.ItemArray.Count(); i++)
                                    strb_Messenger.AppendLine(e.Row[i].ToString());
                            }
                            class_Developer_LorviDor.Console_Write(strb_Messenger.ToString(), e.Errors);
                        }
                    }
                };
            }

            /// <summary>
            /// 更新メソッド
            /// </summary>
            public int Save(int int_QueryExecutePerformance = -1)
            {
	          	// Only a positive argument changes the batch size; the default -1 keeps the
	          	// current one. Update returns the number of rows written.
	          	if(int_QueryExecutePerformance > 0) UpdateBatchSize = int_QueryExecutePerformance;
                return class_GalveVia_Aggregate.T_FunctionWatch(() =>
                {return sqlAdp.Update(cls_dttb_Edit);}, "Save");
            }

            /// <summary>
            /// テーブル名を元にSET IDENTITY_INSERT TableName　を実行
            /// </summary>
            public int IDENTITY_INSERT(string TableName)
            {
                // Column names come from dttb_GetSchema, so the insert lists every column of
                // TableName, identity included: for columns Id and Name of T the text is "insert
                // into T (Id,Name) values (@Id,@Name);".
                DataColumnCollection d = sql.dttb_GetSchema(TableName).Columns;
                string str = "insert into " + TableName + " (";

                foreach(DataColumn dc in d)
                    str += dc.ColumnName + ",";
                str = class_GalveVia_Aggregate.Right_Delete(str, 1) + ") values (";

                foreach(DataColumn dc in d)
                    str += "@" + dc.ColumnName + ",";
                str = class_GalveVia_Aggregate.Right_Delete(str, 1) + ");";

                // One connection serves every row and the finally block closes it even if an
                // insert throws; rows inserted before that stay in the table.
                sqlCon.Open();
                try
                {
                    foreach(DataRow dr in cls_dttb_Edit.Rows)
                    {
                        // IDENTITY_INSERT is switched on and off inside each row's batch, so
                        // explicit identity values from cls_dttb_Edit are written and the setting
                        // does not outlast the command.
                        using(SqlCommand cmd = new SqlCommand("SET IDENTITY_INSERT " + TableName + " ON; " + str + " SET IDENTITY_INSERT " + TableName + " OFF;", sqlCon))
                        {
                            foreach(DataColumn dc in d)
                                cmd.Parameters.AddWithValue("@" + dc.ColumnName, dr[dc.ColumnName]);

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                finally
                {
                    sqlCon.Close();
                }
                // The result is always 0; failures leave as exceptions instead.
                return 0;
            }

            private bool disposedValue;
            /// <summary>
            /// disposedValue makes repeated Dispose calls do nothing; the table, connection,
            /// adapter and command builder are released only on the first call.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if(!disposedValue)
                {
                    if(disposing)
                    {
                        cls_dttb_Edit.Dispose();
                        sqlCon.Dispose();
                        sqlAdp.Dispose();
                        sqlcomb.Dispose();
                    }
                    disposedValue = true;
                }
            }
            public void Dispose() { Dispose(true); }
        }

        #endregion

        /// <summary>
        /// 結果の1セル目を値型で返す（失敗時は null）
        /// </summary>
        public T? SQL_Result_OneCell<T>(string str_Query = null, params object[] args) where T : struct
        {
            try
            {// 本番用
                // The cell is unboxed straight to T, so the column type must match exactly:
                // count(*) returns int, so T = int works while T = long throws and yields null, as
                // do DBNull and an empty result.
                return (T)dts_SQL_Select(str_Query, args).Tables[0].Rows[0][0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return null;
            }
        }

        /// <summary>
        /// 結果の1セル目を返す（失敗時は Default）
        /// </summary>
        public T SQL_Result_OneCell2<T>(T Default, string str_Query = null, params object[] args)
        {
            try
            {// 本番用
                // Same exact-type cast as SQL_Result_OneCell<T>, but any failure yields Default;
                // for a reference type T a DBNull cell also fails the cast and returns Default.
                return (T)dts_SQL_Select(str_Query, args).Tables[0].Rows[0][0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return Default;
            }
        }

        /// <summary>
        /// 結果の1セル目を object で返す
        /// </summary>
        public object SQL_Result_OneCell(string str_Query = null, params object[] args)
        {
            try
            {// 本番用
                // A database NULL comes back as DBNull.Value, not null; null here means the query
                // failed or returned no row.
                return dts_SQL_Select(str_Query, args).Tables[0].Rows[0][0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return null;
            }
        }

        /// <summary>
        /// ＳＱＬクエリを発行、成否を中継
        /// </summary>
        public bool bol_SQL(string str_Query = null, params object[] args) { return int_SQL(str_Query, args) != -2; }

        /// <summary>
        /// ＳＱＬクエリを発行、成否を中継
        /// </summary>
        public int int_SQL(string str_Query = null, params object[] args)
        {
            // Returns ExecuteNonQuery's count, -1 when the query or connection string is blank,
            // and -2 on failure; bol_SQL treats only -2 as failure, and ExecuteNonQuery itself
            // also reports -1 for statements such as DDL.
            return class_GalveVia_Aggregate.T_FunctionWatch(() =>
            {
                str_Query = str_QueryFormat(str_Query, args);
                // A null query has already taken the queued p_str_SQL text before this blank check
                // runs.
                if(class_GalveVia_Aggregate.IsNullOrWhiteSpace(str_Query, p_str_ConnectionString))
                    return -1;
                using(SqlConnection sqc = new SqlConnection())
                {
                    sqc.ConnectionString = p_str_ConnectionString;
                    using(SqlCommand sqd = sqc.CreateCommand())
                    {
                        sqd.CommandText = str_Query;
                        sqd.CommandTimeout = p_int_Timeout;
                        try
                        {// 本番用
                            sqc.Open();
                            int count = sqd.ExecuteNonQuery();
                            if(bolC_Console)
                                class_Developer_LorviDor.Console_Write("bol_SQL Success. (" + count  + ")\r\n\r\n" + sqd.CommandText);
                            // p_str_Error is cleared only after the statement succeeds.
                            p_str_Error = null;
                            return count;
                        }
                        catch(Exception e)
                        {
                            class_Developer_LorviDor.Console_Write("bol_SQL\r\n\r\n ↓Failure Query↓ \r\n\r\n" + sqd.CommandText + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);
                            p_str_Error = e.Message;
                            return -2;
                        }
                    }
                }
            }, "int_SQL");
        }

        #region backup

        /// <summary>
        /// セットされているデータベースのバーックアップ
        /// </summary>
        public bool bol_BackUp(string str_ToPath = null, bool SINGLE_USER = false)
        {
            // A copy of the connection with master as catalog, so the statements below do not run
            // from inside the database they act on; a separate class_SQL runs them.
            SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(scs_Connection.ConnectionString);
            scsb.InitialCatalog = "master";//こいつがないと他のdbを使っていると実行できない

            class_SQL sql = new class_SQL(scsb.ConnectionString);
            // The default file is the database name plus .bak under p_str_GetPath_DeskTop; BACKUP
            // writes the path on the server's file system.
            if(string.IsNullOrEmpty(str_ToPath))
                str_ToPath = class_GalveVia_Aggregate.p_str_GetPath_DeskTop + scs_Connection.InitialCatalog + ".bak";

            // SINGLE_USER with ROLLBACK IMMEDIATE disconnects other sessions and rolls back their
            // work, then MULTI_USER is restored at once, before the backup runs; neither result is
            // checked.
            if(SINGLE_USER)
            {
                sql.bol_SQL("ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", scs_Connection.InitialCatalog);
                sql.bol_SQL("ALTER DATABASE {0} SET MULTI_USER", scs_Connection.InitialCatalog);
            }
            // Single quotes in the path are doubled for the string literal; the database name is
            // formatted in as is. WITH FORMAT overwrites any existing media header in the target
            // file.
            return sql.bol_SQL("BACKUP DATABASE {0} TO DISK = '{1}' WITH FORMAT, NAME = 'Full Backup of {0}'", scs_Connection.InitialCatalog, str_ToPath.Replace("'", "''"));
        }

        /// <summary>
        /// セットされているデータベースのリストア
        /// </summary>
        public bool bol_Restore(string str_FromPath, bool SINGLE_USER = false)
        {
            // Connects to master with the server, user and password captured when the connection
            // string was set, using the 30-second default of str_SQL_Server_ConnectionString.
            class_SQL sql = new class_SQL(str_SQL_Server_ConnectionString(cls_s_DB.p_str_Server, "master", cls_s_DB.p_str_User, cls_s_DB.p_str_Password));

            if(SINGLE_USER)
            {
                sql.bol_SQL("ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE", cls_s_DB.p_str_DataBase);
                sql.bol_SQL("ALTER DATABASE {0} SET MULTI_USER", cls_s_DB.p_str_DataBase);
            }
            // WITH REPLACE lets the restore overwrite an existing database of that name; a null
            // path becomes an empty literal.
            return sql.bol_SQL("RESTORE DATABASE {0} FROM DISK = N'{1}' WITH REPLACE", cls_s_DB.p_str_DataBase, (str_FromPath ?? "").Replace("'", "''"));
        }

        #endregion

        #region search

        /// <summary>
        /// output table list
        /// </summary>
        public List<string> strL_GetTableNameList()
        {
            // string.Format with no arguments still parses braces; the first column of each
            // returned row is taken as a table name.
            DataTable dttb = dttb_SQL_Select(string.Format(Standard_SQL_Query.QueryMR.GetTableList));

            List<string> strList = new List<string>();
            foreach(DataRow dr in dttb.Rows)
                strList.Add(dr[0].ToString());

            return strList;
        }

        /// <summary>
        /// output Column list
        /// </summary>
        public List<string> strL_GetColumnNameList(string str_TableName)
        {
            // The table name is formatted into GetColumnNameList and each row's column_name value
            // is collected in query order.
            DataTable dttb = dttb_SQL_Select(string.Format(Standard_SQL_Query.QueryMR.GetColumnNameList, str_TableName));

            List<string> strList = new List<string>();
            foreach(DataRow dr in dttb.Rows)
                strList.Add(dr["column_name"].ToString());

            return strList;
        }

        /// <summary>
        /// output LogicalColumn list
        /// </summary>
        public List<string> strL_GetLogicalColumnNameList(string str_TableName)
        {
            DataTable dttb = dttb_SQL_Select(string.Format(Standard_SQL_Query.QueryMR.GetLogicalColumnNameList, str_TableName));

            List<string> strList = new List<string>();
            foreach(DataRow dr in dttb.Rows)
                strList.Add(dr[0].ToString());

            return strList;
        }

        /// <summary>
        /// get logical view
        /// </summary>
        public string str_GetQuery_LogicalView(string str_TableName, bool AddPhysicalName = false)
        {
            // Physical and logical names are paired by position, so both lists must come back in
            // the same order; differing counts give null.
            string vn = "lv_" + str_TableName;
            List<string> strlPhys = strL_GetColumnNameList(str_TableName);
            List<string> strlLogi = strL_GetLogicalColumnNameList(str_TableName);
            if(strlPhys.Count != strlLogi.Count) return null;

            class_Standard_Instance.StringBuilder_MR sb = new class_Standard_Instance.StringBuilder_MR();
            // The script drops any existing view named lv_ plus the table, then recreates it; the
            // go lines are batch separators, which strI_GO_SplitSqlStatements splits on.
            sb.AppendLine("if exists (select 1 from sysobjects where id = object_id('{0}'))", vn);
            sb.AppendLine(" drop view " + vn);
            sb.AppendLine("go");
            sb.AppendLine("");
            sb.AppendLine("create view " + vn);
            sb.AppendLine("as");
            sb.AppendLine(" select");
            for(int i = 0; i < strlPhys.Count; i++)
            {
                // Each physical column is aliased with its logical name, or logical_physical when
                // AddPhysicalName is set: id with logical name Code gives [id] as 'Code' or [id]
                // as 'Code_id'; commas go only between columns.
                if(AddPhysicalName)
                    sb.Append("  [{0}] as '{1}_{2}'", strlPhys[i], strlLogi[i], strlPhys[i]);
                else
                {
                    sb.Append("  [{0}] as '{1}'", strlPhys[i], strlLogi[i]);
                }
                if(strlPhys.Count - 1 != i) sb.AppendLine(",");
            }

            sb.AppendLine();
            sb.AppendLine(" from " + str_TableName);
            sb.AppendLine("go");

            return sb.ToString();
        }

        /// <summary>
        /// cls_str_LogicalView 「" + p_str_GetPath_DeskTop + "LogicalView.sql」 にファイルとして書き出し
        /// </summary>
        public void fn_CreateText_LogicalView_ToDesktop(bool ShowNotepad = false)
        {
            string path = class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "LogicalView.sql";
            // The desktop file is overwritten each time and written in code page 932; the text
            // comes from the all-tables overload without physical names.
            using(StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(932)))
            {
                sw.WriteLine(str_GetQuery_LogicalView(false));
            }

            if(ShowNotepad) class_GalveVia_Aggregate.int_ProcessStart("notepad", path);
        }

        /// <summary>
        /// cls_str_LogicalView
        /// </summary>
        public string str_GetQuery_LogicalView(bool AddPhysicalName = false)
        {
            // xtype 'u' selects user tables from sysobjects, ordered by name; the method returns
            // null when IsReady rejects the result.
            DataTable dttb = dttb_SQL_Select("select * from sysobjects where xtype = 'u' order by name");
            if(!class_GalveVia_Aggregate.IsReady(dttb, 1)) return null;
            StringBuilder sb = new StringBuilder();
            foreach(DataRow dr in dttb.Rows)
            {
                // A table whose name counts differ contributes only a blank line, since the
                // per-table overload returns null and AppendLine(null) writes just the line break.
                sb.AppendLine(str_GetQuery_LogicalView(dr["name"].ToString(), AddPhysicalName));
                sb.AppendLine(" -- /////////////////////////////////////////////////////////");
            }

            return sb.ToString();
        }

        #endregion

        #region memo

        /// <summary>
        /// DBCC CHECKDB(DB名) WITH TABLERESULTS, ALL_ERRORMSGS   この結果のラストの値
        /// ちなみに正常だと 「 CHECKDB found 0 allocation errors and 0 conssistency errors in database ' DB名 '. 」　で終わる
        /// </summary>
        public string str_DBCC_Check(string str_DB_Name)
        {
            using(SqlConnection sqc = new SqlConnection())
            {
                using(SqlCommand sqd = sqc.CreateCommand())
                {
                    // Uses the last string assigned through p_str_ConnectionString, falling back
                    // to the builder's text when none was assigned, so a timeout set afterwards is
                    // not applied here.
                    sqc.ConnectionString = str_ConnectionString ?? p_str_ConnectionString;
                    sqd.CommandText = "DBCC CHECKDB(" + str_DB_Name + ") WITH TABLERESULTS, ALL_ERRORMSGS";
                    try
                    {
                        sqc.Open();
                        // This first run only prints each MessageText to the console; the same
                        // DBCC command runs again below to collect the rows as a table.
                        SqlDataReader objSDR = sqd.ExecuteReader();
                        while(objSDR.Read())
                            Console.WriteLine(objSDR["MessageText"]);
                    }
                    catch(Exception e)
                    {
                        class_Developer_LorviDor.Console_Write("bol_SQL\r\n\r\n ↓Failure Query↓ \r\n\r\n" + sqd.CommandText + "\r\n\r\n ***** \r\n  Connection : " + p_str_ConnectionString_Log + " \r\n", e);
                        p_str_Error = e.Message;
                    }
                }
            }
            DataTable dttb = dttb_SQL_Select("DBCC CHECKDB(" + str_DB_Name + ") WITH TABLERESULTS, ALL_ERRORMSGS");
            try
            {
                // Takes MessageText of the first row whose RefDbId is 0; no such row, or a RefDbId
                // column that is not smallint, throws and returns null.
                return (from w in dttb.AsEnumerable()
                        where w.Field<short>("RefDbId") == 0
                        select w.Field<string>("MessageText")).ToArray()[0];
            }
            catch(Exception e)
            {
                class_Developer_LorviDor.Console_Write("str_DBCC_Check", e);
                return null;
            }
        }

        /// <summary>
        /// 最大値を返す
        /// </summary>
        public static int int_dttb_max(DataTable dttb_Target, string str_ColumnName)
        {
            // DataTable.Select with an aggregate in the filter returns the rows holding the column
            // maximum; the loop returns the first one parsed by int_Parse, and an empty table
            // gives 0.
            DataRow[] drArray = dttb_Target.Select(str_ColumnName + " = max(" + str_ColumnName + ")");
            for(int i = 0; i < drArray.Length; i++)
                return class_GalveVia_Aggregate.int_Parse(drArray[i][str_ColumnName].ToString());

            return 0;
        }

        /// <summary>
        /// ＬＩＫＥ検索みたいな
        /// </summary>
        public static DataRow[] dtr_dtt_LIKE(DataTable dttb_Target, string str_ColumnName, string str_Search)
        {
            // Single quotes in the search text are doubled for the filter literal and a null
            // search becomes an empty string, so the pattern %% matches every non-null value.
            return dttb_Target.Select(str_ColumnName + " like '%" + (str_Search ?? "").Replace("'", "''") + "%'");
        }

        /// <summary>
        /// 値が一致する行数を返す
        /// </summary>
        public static int int_dtt_Count(DataTable dttb_Target, string str_ColumnName, string str_Search)
        {
            // Cells are compared by their ToString text, so DBNull counts as an empty string and a
            // stored 10 matches only the search "10".
            return (from w in dttb_Target.AsEnumerable()
                    where w[str_ColumnName].ToString() == str_Search
                    select w).Count();
        }

        /// <summary>
        /// GO の行でＳＱＬ文を分割する
        /// </summary>
        public static IEnumerable<string> strI_GO_SplitSqlStatements(string str_Query)
        {
            // IgnorePatternWhitespace drops the spaces inside the pattern, leaving a line holding
            // only GO, in any case, optionally followed by a -- comment; with Multiline each line
            // is tested, so "a\r\nGO\r\nb" splits into "a" and "b". Blank pieces are dropped and
            // the rest trimmed of spaces, CR and LF when enumerated.
            return (from x in System.Text.RegularExpressions.Regex.Split(str_Query
                                , @"^\s*GO\s* ($ | \-\- .*$)"
                                , System.Text.RegularExpressions.RegexOptions.IgnoreCase
                                | System.Text.RegularExpressions.RegexOptions.Multiline
                                | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace)
                    where !string.IsNullOrWhiteSpace(x)
                    select x.Trim(' ', '\r', '\n'));
        }
        #endregion
    }
}
