/*
 * Wraps one SqlConnection and one SqlTransaction, so every statement run through the shared
 * SqlCommand belongs to the single transaction opened in the constructor. SQL text is either
 * passed in directly or built from fragments pushed into p_str_SQL. Insert_Update collects column,
 * value and type triples, which Insert_Update_from turns into a parameterized insert or update
 * with an output clause. The first failing statement, or a failed constructor, sets
 * p_bol_ExecuteFailure; every later execution is then skipped and Commit declines to commit.
 * Commit or Dispose ends the object: Dispose rolls back anything not committed and then disposes
 * the connection.
 */
namespace VALMEVIO
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    /// <summary>
    /// Implements IDbTransaction. The interface's Commit is explicit and throws when an earlier
    /// step failed, while the public Commit returns false instead.
    /// </summary>
    public class class_SQL_Tran : IDbTransaction, IDisposable
    {
        protected const string strC_ParameterDigit = "00";

        // To detect redundant calls
        private bool disposedValue;

        // To detect redundant calls
        private bool rollbackedValue;

        /// <summary>
        /// Cached text of the last statement assembled by the p_str_SQL getter. Later reads return
        /// it unchanged until a new fragment or an Insert_Update call resets the builder.
        /// </summary>
        protected string cls_str_SQL { get; set; }

        /// <summary>
        /// Static switch read from class_Developer_LorviDor. It gates only success messages;
        /// failures are written regardless, except in Insert_Update_from, which uses its own
        /// bol_Console argument.
        /// </summary>
        protected static bool bolC_Console
        {
            get
            {
                return class_Developer_LorviDor.bol_SQL_Console;
            }
        }

        public System.Data.IDbConnection Connection
        {
            get
            {
                return _SqlConnection;
            }
        }

        public IsolationLevel IsolationLevel
        {
            get
            {
                return _TRAN.IsolationLevel;
            }
        }

        /// <summary>
        /// Write-only, and it changes the single shared command, so the timeout applies to every
        /// later int_SQL, Insert_Update_from and dttb_SQL_Select call on this instance.
        /// </summary>
        public int CommandTimeout
        {
            set
            {
                _SqlCommand.CommandTimeout = value;
            }
        }

        /// <summary>
        /// Holds the message of the last exception caught by an execute method; each of those
        /// methods sets it to null first.
        /// </summary>
        public string p_str_Error { get; set; }

        /// <summary>
        /// Sticky flag set by a failed constructor or any failed execution and never reset. After
        /// one failure, every later execution returns its failure value and Commit returns false.
        /// </summary>
        public bool p_bol_ExecuteFailure { get; protected set; }

        /// <summary>
        /// Acts as a fragment buffer rather than a plain string: each set appends a piece, and the
        /// first get after new pieces joins them, one per line, into the statement. Setting
        /// "update", then " T", then reading returns "update", a newline, " T", a newline.
        /// </summary>
        public string p_str_SQL
        {
            get
            {
                //一時SQLリストに格納されているSQL文をSQL文に追加する
                if (cls_strb_Query.Length == 0)
                {
                    // An empty builder means fragments were added since the last read, or nothing
                    // has been read yet; all pending fragments are joined in the order they were
                    // set.
                    for (int i = 0; i < cls_list_str_FreeSQL.Count; i++)
                    {
                        cls_strb_Query.AppendLine(cls_list_str_FreeSQL[i]);
                    }

                    cls_str_SQL = cls_strb_Query.ToString();
                    // Clearing the list after joining means each fragment belongs to exactly one
                    // statement. A repeated read returns the cached text because the builder is no
                    // longer empty.
                    cls_list_str_FreeSQL.Clear();
                    return cls_str_SQL;
                }

                return cls_str_SQL;
            }

            // A non-empty builder means the previous statement was already read, so it is
            // discarded and this fragment starts a new statement. Fragments set before any read
            // accumulate together.
            set
            {
                //一時SQLリストをクリアする
                if (cls_strb_Query.Length > 0)
                {
                    cls_strb_Query = new StringBuilder();
                }

                //一時SQLリストに格納する
                cls_list_str_FreeSQL.Add(value);
                return;
            }
        }

        public void Init_SQL( [ CallerLineNumber ]  int lineNumber = 0, [ CallerMemberName ]  string caller = null, [ CallerFilePath ]  string file = null)
        {
            this.p_str_SQL = string.Format("--{0}[{1}]{2}'{3}'--", Path.GetFileName(file), lineNumber.ToString("00000"), DateTime.Now.ToString("HH:mm:ss.fff"), caller);
        }

        /// <summary>
        /// Insert・Updateで使用する項目をセットする
        /// </summary>
        /// <param name="str_ColumnName"></param>
        /// <param name="obj_Value"></param>
        public void Insert_Update( string str_ColumnName, object obj_Value, SqlDbType _SqlDbType = SqlDbType.NVarChar)
        {
            //SQLをクリアする
            if (cls_strb_Query.Length > 0)
            {
                // Resetting the builder makes the next p_str_SQL read rebuild from pending
                // fragments instead of returning the previous statement. Pending fragments, such
                // as an Init_SQL header, are kept.
                cls_strb_Query = new StringBuilder();
            }

            // Leading and trailing brackets are stripped before one pair is added back, so "Name"
            // and "[Name]" both become "[Name]".
            cls_list_str_ColumnName.Add("[" + str_ColumnName.Trim('[').Trim(']') + "]");
            // The three lists are parallel: entry i of each describes column i, and i becomes the
            // parameter name @i in Insert_Update_from. Passing SqlDbType.Udt puts the value's
            // ToString text into the SQL literally instead of binding it as a parameter.
            cls_aryl_Value.Add(obj_Value);
            cls_list_SqlDbType.Add(_SqlDbType);
            return;
        }

        #region "任意のSQLを実行する"
        /// <summary>
        /// A null query uses the fragments assembled in p_str_SQL. A query with no arguments is
        /// used verbatim, so braces in it are not treated as format items. Otherwise the arguments
        /// are substituted with string.Format.
        /// </summary>
        private string str_QueryFormat( string str_Query, params object[] args)
        {
            if (str_Query == null)
            {
                return this.p_str_SQL;
            }

            if (args.Length == 0)
            {
                return str_Query;
            }

            return string.Format(str_Query, args);
        }

        /// <summary>
        /// True for any result except the -2 sentinel, so a statement for which ExecuteNonQuery
        /// returns -1 still counts as success.
        /// </summary>
        public bool bol_SQL( string str_Query = null, params object[] args)
        {
            return int_SQL(str_Query, args) != -2;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, or -2 when the statement was
        /// skipped after an earlier failure or when it threw.
        /// </summary>
        public int int_SQL( string str_Query = null, params object[] args)
        {
            // The work runs inside class_GalveVia_Aggregate.T_FunctionWatch, which receives the
            // lambda and this method's MethodBase; whatever it returns is this method's result.
            return class_GalveVia_Aggregate.T_FunctionWatch(
            () =>
            {
                this.p_str_Error = null;
                //SQLを指定する
                this._SqlCommand.CommandText = str_QueryFormat(str_Query, args);

                //前回のトランザクション処理が失敗しているか確認する
                if (this.p_bol_ExecuteFailure)
                {
                    //失敗したトランザクションが実行される場合はコンソールに表示
                    class_Developer_LorviDor.Console_Write("p_bol_ExecuteFailure=true / Skip." + "\r\n\r\n" + this._SqlCommand.CommandText);
                    // CommandText was set before this check so the skipped statement can be
                    // logged; nothing is sent to the server.
                    return -2;
                }

                //トランザクションの実行
                try
                {
                    int effectedRows = this._SqlCommand.ExecuteNonQuery();
                    if (bolC_Console)
                    {
                        class_Developer_LorviDor.Console_Write("bol_SQL Success. (" + effectedRows.ToString() + ")" + "\r\n\r\n" + this._SqlCommand.CommandText);
                    }

                    this.p_str_Error = null;
                    return effectedRows;
                }
                catch (Exception e)
                {
                    // Marks the whole transaction as failed. The pending server-side work is
                    // rolled back when Commit or Dispose is called, because both reach Rollback
                    // while this flag is set.
                    this.p_bol_ExecuteFailure = true;
                    class_Developer_LorviDor.Console_Write("bol_SQL" + "\r\n\r\n" + " ↓Failure Query↓ " + "\r\n\r\n" + this._SqlCommand.CommandText + "\r\n\r\n" + " ***** " + "\r\n" + "  Connection : " + this._SqlConnection.ConnectionString + " " + "\r\n", e);
                    this.p_str_Error = e.Message;
                    return -2;
                }
            }
            , MethodBase.GetCurrentMethod());
        }
        #endregion

        #region " SQL文で使用するパラメータの初期化 "

        //フリーSQLを保存する一時リスト
        protected List<string> cls_list_str_FreeSQL = new List<string>();

        //SQL文を生成するStringBuilder
        protected StringBuilder cls_strb_Query = new StringBuilder();

        //カラム名  ※p_str_SQLで使用する
        protected List<string> cls_list_str_ColumnName = new List<string>();

        //パラメーター  ※p_str_SQLで使用する
        protected ArrayList cls_aryl_Value = new ArrayList();

        //パラメーターのDB型  ※p_str_SQLで使用する
        protected List<SqlDbType> cls_list_SqlDbType = new List<SqlDbType>();
        #endregion

        /// <summary>
        /// Insert_Updateでセットした文でデータベースを更新する
        /// </summary>
        /// <param name="str_TableName"></param>
        public virtual bool Insert_Update_from( string str_TableName, string str_where = null, bool bol_Console = true)
        {
            this.p_str_Error = null;
            return class_GalveVia_Aggregate.T_FunctionWatch(
            () =>
            {
                // Measures each bracketed column name with LengthB so the generated lines can be
                // padded into columns. At least one Insert_Update call is required: Max throws
                // InvalidOperationException on an empty list before the try block whose finally
                // would clear the lists.
                var li_int_Length = new List<int>();
                foreach (var str in cls_list_str_ColumnName)
                {
                    li_int_Length.Add(class_GalveVia_Aggregate.LengthB(str));
                }

                int max = li_int_Length.Max();

                //トランザクションの作成
                if (str_where == null)
                {
                    // A null str_where builds an insert; any other value, even an empty string,
                    // builds an update. Each assignment adds one fragment, which becomes one line
                    // of the statement.
                    this.p_str_SQL = "insert into";
                    this.p_str_SQL = " " + str_TableName;
                    this.p_str_SQL = "(";
                    for (int i = 0; i < this.cls_list_str_ColumnName.Count; i++)
                    {
                        string strMain = " " + this.cls_list_str_ColumnName[i];
                        if (i + 1 < this.cls_list_str_ColumnName.Count)
                        {
                            strMain += ", ";
                        }
                        else
                        {
                            strMain += "  ";
                        }

                        // Pads each line to the widest name so the trailing comments line up. For
                        // "[ID]" and "[Name]", with lengths 4 and 6, the "[ID]" line gets two
                        // extra spaces.
                        for (int j = 0; j < max - class_GalveVia_Aggregate.LengthB(this.cls_list_str_ColumnName[i]); j++)
                        {
                            strMain += " ";
                        }

                        if (this.cls_list_SqlDbType[i] != SqlDbType.Udt)
                        {
                            // The "--@00 value" comment shows the bound value beside its column in
                            // logs. Line breaks are removed so the value cannot continue past the
                            // comment onto a new SQL line. A null value is then switched to Udt,
                            // so the values list below writes a literal null instead of a
                            // parameter.
                            this.p_str_SQL = strMain + "--@" + i.ToString(strC_ParameterDigit) + " " + (this.cls_aryl_Value[i] == null ? "null" : this.cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));
                            if (this.cls_aryl_Value[i] == null)
                            {
                                this.cls_list_SqlDbType[i] = SqlDbType.Udt;
                            }
                        }
                        else
                        {
                            // Udt entries are written as literals, so their line gets no value
                            // comment.
                            this.p_str_SQL = strMain;
                        }
                    }

                    // The output clause returns the inserted rows, which the adapter below loads
                    // into cls_dttb_Result.
                    this.p_str_SQL = ")";
                    this.p_str_SQL = "output";
                    this.p_str_SQL = " inserted.*";
                    this.p_str_SQL = "values";
                    // Collects one entry per column, followed by a comma: a parameter name, or for
                    // Udt entries the value's text or null. The string is passed through
                    // Right_Delete before " )" is appended.
                    string values = " (";
                    for (int i = 0; i < this.cls_list_str_ColumnName.Count; i++)
                    {
                        if (this.cls_list_SqlDbType[i] != SqlDbType.Udt)
                        {
                            values = values + " @" + i.ToString(strC_ParameterDigit) + ",";
                        }
                        else
                        {
                            values = values + " " + (this.cls_aryl_Value[i] == null ? "null" : this.cls_aryl_Value[i].ToString()) + ",";
                        }
                    }

                    this.p_str_SQL = class_GalveVia_Aggregate.Right_Delete(values, 1) + " )";
                }
                else
                {
                    // Update form: "update", the table, "set", one "column = @ii" or literal line
                    // per column, an output clause returning both old and new row images, then the
                    // caller's where text inserted as is.
                    this.p_str_SQL = "update";
                    this.p_str_SQL = " " + str_TableName;
                    this.p_str_SQL = "set";
                    for (int i = 0; i < this.cls_list_str_ColumnName.Count; i++)
                    {
                        string strMain = " " + this.cls_list_str_ColumnName[i] + " = ";

                        if (this.cls_list_SqlDbType[i] != SqlDbType.Udt)
                        {
                            strMain = strMain + "@" + i.ToString(strC_ParameterDigit);
                        }
                        else
                        {
                            strMain += this.cls_aryl_Value[i] == null ? "null" : (this.cls_aryl_Value[i]).ToString();
                        }

                        if (i + 1 < this.cls_list_str_ColumnName.Count)
                        {
                            strMain += ", ";
                        }
                        else
                        {
                            strMain += "  ";
                        }

                        for (int j = 0; j < max - class_GalveVia_Aggregate.LengthB(this.cls_list_str_ColumnName[i]); j++)
                        {
                            strMain += " ";
                        }

                        // Adds the same aligned value comment as the insert branch, here after the
                        // assignment and its separator.
                        if (this.cls_list_SqlDbType[i] != SqlDbType.Udt)
                        {
                            this.p_str_SQL = strMain + " --@" + i.ToString(strC_ParameterDigit) + " " + (this.cls_aryl_Value[i] == null ? "null" : this.cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));
                            if (this.cls_aryl_Value[i] == null)
                            {
                                this.cls_list_SqlDbType[i] = SqlDbType.Udt;
                            }
                        }
                        else
                        {
                            this.p_str_SQL = strMain;
                        }
                    }

                    this.p_str_SQL = "output";
                    this.p_str_SQL = " deleted.*, inserted.* ";
                    this.p_str_SQL = "where";
                    this.p_str_SQL = " " + str_where;
                }

                try
                {
                    // Reading p_str_SQL joins the fragments pushed above into the final statement,
                    // including a header pushed earlier with Init_SQL.
                    this._SqlCommand.CommandText = this.p_str_SQL;

                    //前回のトランザクション処理が失敗しているか確認する
                    if (this.p_bol_ExecuteFailure)
                    {
                        //失敗したトランザクションが実行される場合はコンソールに表示
                        class_Developer_LorviDor.Console_Write("p_bol_ExecuteFailure=true / Skip." + "\r\n\r\n" + this._SqlCommand.CommandText);
                        // Returning here still runs the finally block, so the collected columns
                        // and values are discarded even though nothing executes.
                        return false;
                    }

                    //アップデート
                    for (int i = 0; i < this.cls_list_str_ColumnName.Count; i++)
                    {
                        // Udt entries were written into the text and get no parameter. Image needs
                        // an explicit size, taken from the value's array length, so its value must
                        // be an array. Every other type is added with just its SqlDbType.
                        switch (this.cls_list_SqlDbType[i])
                        {
                            case SqlDbType.Udt:
                                break;

                            case SqlDbType.Image:
                                this._SqlCommand.Parameters.Add("@" + i.ToString(strC_ParameterDigit), this.cls_list_SqlDbType[i], ((Array)this.cls_aryl_Value[i]).Length).Value = this.cls_aryl_Value[i];
                                break;

                            default:
                                this._SqlCommand.Parameters.Add("@" + i.ToString(strC_ParameterDigit), this.cls_list_SqlDbType[i]).Value = this.cls_aryl_Value[i];
                                break;
                        }
                    }

                    int effectedRows;
                    // Fill executes the statement and loads the rows from the output clause into a
                    // fresh cls_dttb_Result; its return value is the number of rows loaded.
                    using (var SDA = new SqlDataAdapter(this._SqlCommand))
                    {
                        this.cls_dttb_Result = new DataTable();
                        effectedRows = SDA.Fill(this.cls_dttb_Result);
                        if (bolC_Console & bol_Console)
                        {
                            class_Developer_LorviDor.Console_Write("Insert_Update_from Success. (" + effectedRows.ToString() + ")" + "\r\n\r\n" + this.p_str_SQL);
                        }

                        return true;
                    }
                }
                catch (Exception e)
                {
                    // Only the console message depends on bol_Console; the failure flag and error
                    // text are always recorded.
                    this.p_bol_ExecuteFailure = true;
                    if (bol_Console)
                    {
                        class_Developer_LorviDor.Console_Write("Insert_Update_from " + "\r\n\r\n" + " ↓Failure Query↓ " + "\r\n\r\n" + this.p_str_SQL + "\r\n\r\n" + " ***** " + "\r\n" + "  Connection : " + this._SqlConnection.ConnectionString + " " + "\r\n", e);
                    }

                    this.p_str_Error = e.Message;
                    return false;
                }
                finally
                {
                    //SQL作成用の配列をクリアする
                    this.cls_list_str_ColumnName.Clear();
                    // Runs on success, failure and the skip path, so each Insert_Update_from
                    // consumes the collected columns. The command's parameters are removed so they
                    // cannot clash with the next statement.
                    this.cls_aryl_Value.Clear();
                    this.cls_list_SqlDbType.Clear();
                    this.cls_strb_Query = new StringBuilder();
                    this._SqlCommand.Parameters.Clear();
                }
            }
            , MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// select文の結果を返す
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public DataTable dttb_SQL_Select( string str_Query = null, params object[] args)
        {
            // A new table is assigned before the failure check, so after a skipped or failed call
            // cls_dttb_Result is empty while the method returns null.
            this.p_str_Error = null;
            this.cls_dttb_Result = new DataTable();
            return class_GalveVia_Aggregate.T_FunctionWatch(
            () =>
            {
                using (var SDA = new SqlDataAdapter(this._SqlCommand))
                {
                    _SqlCommand.CommandType = CommandType.Text;
                    //SQLを指定する
                    this._SqlCommand.CommandText = this.str_QueryFormat(str_Query, args);

                    //前回のトランザクション処理が失敗しているか確認する
                    if (this.p_bol_ExecuteFailure)
                    {
                        //失敗したトランザクションが実行される場合はコンソールに表示
                        class_Developer_LorviDor.Console_Write("p_bol_ExecuteFailure=true / Skip." + "\r\n\r\n" + this._SqlCommand.CommandText);
                        // Skipped selects return null, not an empty table, so callers must check
                        // for null.
                        return null;
                    }

                    //トランザクションの実行
                    try
                    {
                        //トランザクションの実行と結果の取得
                        int effectedRows = SDA.Fill(this.cls_dttb_Result);


                        if (bolC_Console)
                        {
                            class_Developer_LorviDor.Console_Write("Success. (" + effectedRows.ToString() + ")" + "\r\n\r\n" + str_Query);
                        }

                        // The returned table is also held in the public cls_dttb_Result field,
                        // which the next select or Insert_Update_from replaces.
                        return this.cls_dttb_Result;
                    }
                    catch (Exception e)
                    {
                        this.p_bol_ExecuteFailure = true;
                        class_Developer_LorviDor.Console_Write("↓Failure Query↓ " + "\r\n\r\n" + this._SqlCommand.CommandText + "\r\n\r\n" + " ***** " + "\r\n" + "  Connection : " + this._SqlConnection.ConnectionString + " " + "\r\n", e);
                        this.p_str_Error = e.Message;
                        return null;
                    }
                }
            }
            , MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Result of the latest dttb_SQL_Select or Insert_Update_from; each of those calls assigns
        /// a new table rather than clearing the old one.
        /// </summary>
        public DataTable cls_dttb_Result = new DataTable();

        /// <summary>
        /// Opens the connection and begins a named transaction at once, so the connection stays
        /// open until Dispose. The name is "class_SQL_Tran_" plus a timestamp to the millisecond.
        /// </summary>
        public class_SQL_Tran( string ConnectionString)
        {
            this._SqlConnection = new SqlConnection(ConnectionString);
            // The one command object reused by every execute method; binding it to the transaction
            // below enlists all later statements.
            this._SqlCommand = this._SqlConnection.CreateCommand();
            try
            {
                this._SqlConnection.Open();
                this._TRAN = this._SqlConnection.BeginTransaction("class_SQL_Tran_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                this._SqlCommand.Transaction = this._TRAN;
                this.p_bol_ExecuteFailure = false;
            }
            catch (Exception e)
            {
                // A failure to open or begin is logged rather than thrown and recorded in
                // p_bol_ExecuteFailure, leaving _TRAN null. Every execute call is then skipped and
                // Commit returns false.
                class_Developer_LorviDor.Console_Write(e);
                this.p_bol_ExecuteFailure = true;
            }
        }

        #region " SqlClient "

        protected SqlConnection _SqlConnection;
        protected SqlCommand _SqlCommand;
        private SqlTransaction _TRAN;
        /// <summary>
        /// Throws instead of returning false after an earlier failure. Unlike the public Commit, it
        /// neither disposes nor sets rollbackedValue, so a later Dispose still calls Rollback; the
        /// resulting exception is caught and logged there.
        /// </summary>
        void IDbTransaction.Commit()
        {
            //失敗した処理があればコミットしない
            if (this.p_bol_ExecuteFailure)
            {
                throw new InvalidOperationException("p_bol_ExecuteFailure=true / Commit skipped.");
            }

            _TRAN.Commit();
        }

        #endregion

        #region " コミット・ロールバック "

        /// <summary>
        /// トランザクションをコミットし、トランザクション処理終了と同時に
        /// 接続情報をリリースする。
        /// 失敗した処理がある場合はコミットせずにロールバックし、false を返す。
        /// </summary>
        public bool Commit()
        {
            // The finally block always disposes, so the instance cannot be used after this call,
            // whatever the outcome.
            try
            {
                if (this.p_bol_ExecuteFailure)
                {
                    // After a prior failure nothing is committed; the Dispose in finally performs
                    // the rollback.
                    return false;
                }

                this._TRAN.Commit();
                // Marking the transaction as ended stops the Dispose below from attempting to roll
                // back a committed transaction.
                rollbackedValue = true;
                return true;
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                // If the commit itself throws, rollbackedValue stays false and Dispose then
                // attempts a rollback.
                return false;
            }
            finally
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// 変更をロールバックして、トランザクション処理終了と同時に
        /// 接続情報をリリースする。
        /// </summary>
        public void Rollback()
        {
            // Rolls back at most once per instance and leaves the connection open; only Dispose
            // disposes it.
            this.Rollback(true);
        }

        #endregion

        #region " IDisposable Support "

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The rollback runs before the connection is disposed because it needs the
                    // open connection. After a successful Commit it does nothing.
                    Rollback();
                    this._SqlConnection.Dispose();
                }
            }

            // Set even when disposing is false, so every later call does nothing.
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region " 内部メソッドロールバック "

        protected virtual void Rollback(bool rollbacking)
        {
            // rollbackedValue is shared with Commit, so whichever ends the transaction first stops
            // the other from acting.
            if (!rollbackedValue)
            {
                if (rollbacking)
                {
                    try
                    {
                        // Exceptions, such as the one raised when _TRAN is null after a failed
                        // constructor, are logged and swallowed so that Dispose can still dispose
                        // the connection.
                        this._TRAN.Rollback();
                    }
                    catch (Exception e)
                    {
                        class_Developer_LorviDor.Console_Write(e);
                    }
                }

                rollbackedValue = true;
            }
        }

        #endregion
    }
}
