//==========================================================================
//ファイル名:class_Navi.cs
//処理概要:LitesNavi用処理
//==========================================================================

using VALMEVIO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace LitesNaviCommon
{
    /// <summary>
    /// DB接続　SQL実行クラス
    /// </summary>
    public class class_LitesNavi_Cloud_SQL_Tran : class_SQL_Tran
    {
        /// <summary>
        /// DB接続　SQL実行クラス
        /// </summary>
        /// <param name="ConnectionString">接続文字列</param>
        public class_LitesNavi_Cloud_SQL_Tran(string ConnectionString) : base(ConnectionString) { }
         
        //=========================================================================================
        //機能　 ：更新用SQL文作成・実行(条件文無しでinsert　条件文有りでupdate)
        //返り値 ：bol 0:成功 失敗:プロパティのstr_Errorにエラー文
        //引き数1：str_TableName  更新するテーブル名
        //引き数2：str_where      抽出条件(set句にwhereを含めない)) = null:insert文を作成
        //=========================================================================================
        public override bool Insert_Update_from(string str_TableName, string str_where = null, bool bol_Console = true)
        {

            p_str_Error = null;

            // Width per buffered column name, taken from LengthB, used to line up the trailing
            // value comments in the generated SQL. The column-name, value and type lists must be
            // filled before this call and match each other by index.
            List<int> list_int_Length = new List<int>();

            foreach (string str in cls_list_str_ColumnName)
            {

                list_int_Length.Add(class_GalveVia_Aggregate.LengthB(str));
            }

            // The list's Max throws when no columns are buffered. This runs outside the try, so an
            // empty buffer surfaces as an exception rather than a false return.
            int int_Max_Length = list_int_Length.Max();

            //----更新時に参照するPKの列名を取得
            p_str_SQL = "select";
            // Builds a lookup of the primary-key column names of str_TableName, joining its PK
            // constraint to that index's columns. The name is escaped because it sits inside a
            // quoted literal.
            p_str_SQL = " cols.name AS 'PK_ColumnName'";
            p_str_SQL = "from";
            p_str_SQL = " sys.tables AS TargetTable";
            p_str_SQL = "  INNER JOIN sys.key_constraints AS key_const ON TargetTable.object_id = key_const.parent_object_id AND key_const.type = 'PK' AND TargetTable.name = '" + Escape_Literal(str_TableName) + "'";
            p_str_SQL = "  INNER JOIN sys.index_columns AS idx_cols ON key_const.parent_object_id = idx_cols.object_id AND key_const.unique_index_id  = idx_cols.index_id";
            p_str_SQL = "  INNER JOIN sys.columns AS cols ON idx_cols.object_id = cols.object_id AND idx_cols.column_id = cols.column_id";

            // The PK names are used only later, to tag key columns when the result row is written
            // to the value log.
            DataTable dttb_pk = dttb_SQL_Select();

            //---insert文を作成-------------------------------------------------------------------
            if (str_where == null)
            {
                // With no where text an insert is built. "output inserted.*" makes the filled
                // DataTable hold the inserted row, which the logging section below reads.
                p_str_SQL = "insert into";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "(";

                for (int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {
                    // Padding example: if the widest name measures 10 and this one 4, six spaces
                    // follow its separator, so the value comments start in one column.
                    string str_Display = " " + cls_list_str_ColumnName[i];

                    if (i + 1 < cls_list_str_ColumnName.Count)
                    {
                        str_Display += ", ";
                    }
                    else
                    {
                        str_Display += "  ";
                    }

                    for (int j = 0; j < int_Max_Length - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]); j++)
                    {
                        str_Display += " ";
                    }

                    // Each non-Udt column gets a trailing SQL line comment with its parameter name
                    // and value. CR/LF are removed because a line break would end the comment and
                    // turn the rest of the value into SQL text. A null value is switched to Udt
                    // only after its comment line is written, so the values list below inlines it
                    // instead of binding it.
                    if (cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        p_str_SQL = str_Display + "--@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));

                        //パラメータnullならタイプUdt
                        if (cls_aryl_Value[i] == null) cls_list_SqlDbType[i] = SqlDbType.Udt;
                    }
                    else
                    {
                        // Columns already typed Udt are not parameters, so no value comment is
                        // added.
                        p_str_SQL = str_Display;
                    }
                }

                p_str_SQL = ")";
                p_str_SQL = "output";
                p_str_SQL = " inserted.*";
                p_str_SQL = "values";

                string str_display = " (";

                for (int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {
                    if (cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        // Parameter names are "@" plus the index formatted with
                        // strC_ParameterDigit. Parameters are added under the same names further
                        // down, so both places must stay identical.
                        str_display += " @" + i.ToString(strC_ParameterDigit) + ",";
                    }
                    else
                    {
                        // Udt entries are not bound. Their ToString text goes into the SQL as
                        // written, and null becomes the keyword null.
                        str_display += " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString()) + ",";
                    }
                }

                // Right_Delete drops the comma left after the last value before the list is
                // closed.
                p_str_SQL = class_GalveVia_Aggregate.Right_Delete(str_display, 1) + " )";
            }
            //---update文を作成-------------------------------------------------------------------
            else
            {

                // With where text an update is built, and the caller's condition is appended as
                // written after "where".
                p_str_SQL = "update";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "set";

                for (int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {

                    string str_Display = " " + cls_list_str_ColumnName[i] + " = ";

                    //パラメータnullならタイプUdt
                    if (cls_aryl_Value[i] == null) cls_list_SqlDbType[i] = SqlDbType.Udt;

                    // Unlike the insert branch, null is mapped to Udt before the set value is
                    // chosen, so a null column is written as "column = null" with no parameter.
                    if (cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        str_Display += "@" + i.ToString(strC_ParameterDigit);
                    }
                    else
                    {
                        str_Display += (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString());
                    }

                    if (i + 1 < cls_list_str_ColumnName.Count)
                    {
                        str_Display += ", ";
                    }
                    else
                    {
                        str_Display += "  ";
                    }

                    for (int j = 0; j < int_Max_Length - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]); j++)
                    {
                        str_Display += " ";
                    }

                    if (cls_list_SqlDbType[i] != SqlDbType.Udt)
                    {
                        p_str_SQL = str_Display + " --@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString().Replace("\r", "").Replace("\n", ""));
                    }
                    else
                    {
                        p_str_SQL = str_Display;
                    }
                }

                // "deleted.*, inserted.*" returns every column twice, old values first and new
                // values second. The logging section relies on this split at the halfway column.
                p_str_SQL = "output";
                p_str_SQL = " deleted.*, inserted.* ";
                p_str_SQL = "where";
                p_str_SQL = " " + str_where;
            }

            //---実行-----------------------------------------------------------------------------
            try
            {

                _SqlCommand.CommandText = p_str_SQL;

                // Once an earlier execution on this instance has failed, the flag stays set and
                // every later call skips the statement. The return still passes through finally,
                // so the buffers are cleared.
                if (p_bol_ExecuteFailure)
                {
                    class_Developer_LorviDor.Console_Write("p_bol_ExecuteFailure=true / Skip.\r\n\r\n" + _SqlCommand.CommandText);

                    return false;
                }

                // Binds one parameter per non-Udt column, using the same index-based names as the
                // SQL text. An Image value is cast to byte[] for its size, so it must be a byte
                // array.
                for (int i = 0; i < cls_list_str_ColumnName.Count; i++)
                {
                    switch (cls_list_SqlDbType[i])
                    {
                        case (SqlDbType.Udt):
                            continue;

                        case (SqlDbType.Image):
                            _SqlCommand.Parameters.Add("@" + i.ToString(strC_ParameterDigit), cls_list_SqlDbType[i], ((byte[])cls_aryl_Value[i]).Length).Value = cls_aryl_Value[i];
                            continue;

                        default:
                            _SqlCommand.Parameters.Add("@" + i.ToString(strC_ParameterDigit), cls_list_SqlDbType[i]).Value = cls_aryl_Value[i];
                            continue;
                    }
                }


                // Fill runs the command and loads the output rows into cls_dttb_Result. intcnt is
                // the number of rows loaded.
                using (var adapter = new System.Data.SqlClient.SqlDataAdapter(_SqlCommand))
                {

                    cls_dttb_Result = new DataTable();

                    int intcnt = adapter.Fill(cls_dttb_Result);

                    // The success message needs both the instance-wide bolC_Console and the
                    // argument. The failure message below checks only the argument.
                    if (bolC_Console & bol_Console) class_Developer_LorviDor.Console_Write("Insert_Update_from Success. (" + intcnt.ToString() + ")\r\n\r\n" + p_str_SQL);
                }

            }
            catch (System.Exception ex)
            {

                // This sets the flag that makes later calls on this instance skip execution.
                p_bol_ExecuteFailure = true;

                if (bol_Console) class_Developer_LorviDor.Console_Write(
                    "Insert_Update_from \r\n\r\n" +
                    " ↓Failure Query↓ \r\n\r\n" + p_str_SQL + "\r\n\r\n ***** \r\n" +
                    "  Connection : " + _SqlConnection.DataSource + " / " + _SqlConnection.Database + " \r\n", ex);

                p_str_Error = ex.Message;

                return false;
            }
            finally
            {

                // Runs whether the statement succeeded, failed or was skipped. It empties the
                // buffers, the query builder and the command parameters so the next statement
                // starts clean.
                cls_list_str_ColumnName.Clear();
                cls_aryl_Value.Clear();
                cls_list_SqlDbType.Clear();

                cls_strb_Query = new StringBuilder();
                _SqlCommand.Parameters.Clear();
            }



            //---履歴取り直す
            DataTable dttb_temp = cls_dttb_Result.Copy();

            //ヘッダ-----------------------------------------------------------------------------
            p_str_SQL = "insert into t_db_log";
            // Header row in t_db_log with the user, "insert" or "update", and the table name. Its
            // output db_log_id links the per-column log rows written below.
            p_str_SQL = "  ( updated_by, instruction, table_name )";
            p_str_SQL = "output";
            p_str_SQL = " inserted.*";
            p_str_SQL = "values";
            p_str_SQL = " ( N'" + Escape_Literal(class_InformationGet.p_str_Get_UserName) + "', N'" + (str_where == null ? "insert" : "update") + "', N'" + Escape_Literal(str_TableName) + "' )";

            DataTable dttb_db_log = dttb_SQL_Select();
            // A failed header insert returns false even though the main statement has already run.
            if (dttb_db_log == null) return false;
            // The id is unboxed straight to long, so the column must come back as a 64-bit
            // integer.
            long lint_db_log_id_For_PK_Log = (long)dttb_db_log.Rows[0]["db_log_id"];

            //---履歴値insert---------------------------------------------------------------------
            cls_list_str_ColumnName.Clear();
            cls_aryl_Value.Clear();
            cls_list_SqlDbType.Clear();

            // Width recomputed from the result columns' character counts, only for the console
            // listing.
            int_Max_Length = 0;

            foreach (DataColumn d in dttb_temp.Columns)
            {
                if (int_Max_Length < d.ColumnName.Length)
                {
                    int_Max_Length = d.ColumnName.Length;
                }
            }

            //引き数検査用
            class_ArgsCheck _cls_ArgsCheck = new class_ArgsCheck("Insert_Update_from");

            // Value logging happens only when class_ArgsCheck accepts dttb_temp. Otherwise it is
            // skipped and the method still returns true.
            if (_cls_ArgsCheck.bol_DataTable_check(dttb_temp))
            {
                if (str_where == null)
                {
                    // Insert log: each column of the first result row becomes one log row.
                    string str_display = "Insert To " + str_TableName + " [T_値履歴]" + "\r\n\r\n";

                    //---実行-----------------------------------------------------------------------------忘れると再帰します
                    for (int i = 0; i < dttb_temp.Columns.Count; i++)
                    {
                        string str_disp = "";

                        string str_Column = dttb_temp.Columns[i].ColumnName;
                        string str_PK = null;

                        for (int j = 0; j < dttb_pk.Rows.Count; j++)
                        {
                            if (dttb_pk.Rows[j]["PK_ColumnName"].ToString() == str_Column)
                            {
                                str_PK = "(PK)";

                                break;
                            }
                        }

                        // Insert_Update fills the buffers that the following
                        // base.Insert_Update_from consumes: link id and column name first, then
                        // one value column. Calling base runs the parent implementation directly,
                        // so these log inserts are not themselves logged, and false suppresses
                        // their console output.
                        Insert_Update("db_log_id", lint_db_log_id_For_PK_Log, SqlDbType.NVarChar);
                        Insert_Update("column_name", str_Column, SqlDbType.NVarChar);

                        // Key columns go to t_db_pk_log, byte[] columns to t_db_image_log and all
                        // others to t_db_ntext_log. str_TableName is reused to hold the chosen log
                        // table.
                        if (str_PK != null)
                        {
                            Insert_Update("pk_value", dttb_temp.Rows[0][i], SqlDbType.NVarChar);
                            str_TableName = "t_db_pk_log";
                        }
                        else if (dttb_temp.Columns[i].DataType.Name == "Byte[]")
                        {
                            Insert_Update("image_value", dttb_temp.Rows[0][i], SqlDbType.Image);
                            str_TableName = "t_db_image_log";
                        }
                        else
                        {
                            Insert_Update("ntext_value", dttb_temp.Rows[0][i], SqlDbType.NVarChar);
                            str_TableName = "t_db_ntext_log";
                        }

                        //等幅化
                        str_disp = str_Column;

                        // Pads the column name to int_Max_Length so the "ok"/"NG!!" results line
                        // up in the listing.
                        for (int j = 0; j < int_Max_Length - str_Column.Length; j++)
                        {
                            str_disp += " ";
                        }

                        //コンソール用文字列
                        str_display += str_disp + " : " + str_PK + (base.Insert_Update_from(str_TableName, null, false) ? "ok" : "NG!!") + "\r\n";
                    }

                    // Right_Delete removes the final line break. The listing is printed only when
                    // bol_SQL_Console is set.
                    if (class_Developer_LorviDor.bol_SQL_Console) class_Developer_LorviDor.Console_Write(class_GalveVia_Aggregate.Right_Delete(str_display, 2));

                }
                else
                {
                    // Update log: the first row's old and new values are compared column by
                    // column.
                    string str_display = "Update To " + str_TableName + " [T_値履歴]" + "\r\n\r\n";

                    //---実行-----------------------------------------------------------------------------忘れると再帰します
                    int count = dttb_temp.Columns.Count / 2;

                    // Example: a 3-column table returns 6 result columns, so count is 3 and column
                    // 0 (old) pairs with column 3 (new).
                    for (int i = 0; i < count; i++)
                    {

                        string str_disp = "";

                        //before
                        string str_before = dttb_temp.Columns[i].ColumnName;

                        //after
                        string str_after = dttb_temp.Columns[i + dttb_temp.Columns.Count / 2].ColumnName;

                        string str_PK = null;

                        for (int j = 0; j < dttb_pk.Rows.Count; j++)
                        {
                            if (dttb_pk.Rows[j]["PK_ColumnName"].ToString() == str_before)
                            {
                                str_PK = "(PK)";

                                break;
                            }
                        }

                        // Queued before it is known whether the column changed. The final else
                        // below discards them when nothing is written.
                        Insert_Update("db_log_id", lint_db_log_id_For_PK_Log, SqlDbType.NVarChar);
                        Insert_Update("column_name", str_before, SqlDbType.NVarChar);

                        // Key columns are always logged with their new value, even when unchanged.
                        if (str_PK != null)
                        {
                            Insert_Update("pk_value", dttb_temp.Rows[0][str_after], SqlDbType.NVarChar);
                            str_TableName = "t_db_pk_log";

                            //等幅化
                            str_disp = str_before;

                            for (int j = 0; j < int_Max_Length - str_before.Length; j++)
                            {
                                str_disp += " ";
                            }

                            //コンソール用文字列
                            str_display += str_disp + " : " + str_PK + (base.Insert_Update_from(str_TableName, null, false) ? "ok" : "NG!!") + "\r\n";
                        }
                        else if (!System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(dttb_temp.Rows[0][str_before], dttb_temp.Rows[0][str_after]))
                        {

                            // Reached only when old and new values differ.
                            // StructuralEqualityComparer compares byte arrays element by element,
                            // so an unchanged image counts as equal and is not logged.
                            if (dttb_temp.Columns[i].DataType.Name == "Byte[]")
                            {
                                Insert_Update("image_value", dttb_temp.Rows[0][str_after], SqlDbType.Image);
                                str_TableName = "t_db_image_log";
                            }
                            else
                            {
                                Insert_Update("ntext_value", dttb_temp.Rows[0][str_after], SqlDbType.NVarChar);
                                str_TableName = "t_db_ntext_log";
                            }

                            //等幅化
                            str_disp = str_before;

                            for (int j = 0; j < int_Max_Length - str_before.Length; j++)
                            {
                                str_disp += " ";
                            }

                            //コンソール用文字列
                            str_display += str_disp + " : " + str_PK + (base.Insert_Update_from(str_TableName, null, false) ? "ok" : "NG!!") + "\r\n";
                        }
                        else
                        {
                            //副作用除去
                            cls_list_str_ColumnName.Clear();
                            // Drops the queued link id and column name so they are not carried
                            // into the next column's log insert.
                            cls_aryl_Value.Clear();
                            cls_list_SqlDbType.Clear();
                        }
                    }

                    // Same trimmed listing as in the insert branch.
                    if (class_Developer_LorviDor.bol_SQL_Console) class_Developer_LorviDor.Console_Write(class_GalveVia_Aggregate.Right_Delete(str_display, 2));
                }
            }

            //取得情報上書き
            cls_dttb_Result = dttb_temp.Copy();

            //インスタンス情報を除去
            cls_list_str_ColumnName.Clear();
            // Earlier log inserts have run since dttb_temp was copied; writing the copy back
            // leaves the main statement's output in the result table. The buffers are then emptied
            // for the next caller.
            cls_aryl_Value.Clear();
            cls_list_SqlDbType.Clear();

            cls_strb_Query = new StringBuilder();

            // Returns true once the main statement and header have run, even if individual
            // value-log inserts reported NG.
            return true;
        }


        //=========================================================================================
        //機能　 ： 任意のテーブルからの行削除
        //返り値 ： 成功：true　失敗;false
        //引き数1：str_テーブル名　削除するテーブル名
        //引き数2：str_条件文　削除する行の条件文
        //=========================================================================================
        public bool Delete_Row(string str_TableName, string str_where = "")
        {
            // Each statement produced here begins with this SQL comment line, marking where it
            // came from.
            p_str_SQL = "-- Delete_Row --";

            //---Delete行-------------------------------------------------------------------------
            p_str_SQL = "delete from";
            p_str_SQL = " " + str_TableName;
            p_str_SQL = "output";
            p_str_SQL = " deleted.*";

            // An empty str_where adds no where clause, so every row of the table is deleted.
            if (str_where != "")
            {
                p_str_SQL = "where";
                p_str_SQL = " " + str_where;
            }

            //this関数実行時点での削除する行のdttb_を作る deleteされる行が引数の条件文で見付からないと失敗する
            DataTable dttb_del_temp = dttb_SQL_Select();

            // The delete runs and its "output deleted.*" rows are captured in one call, so
            // dttb_del_temp holds exactly the removed rows. A null result returns false before any
            // logging.
            if (dttb_del_temp == null) return false;

            //---更新時に参照するPKの列名を取得---------------------------------------------------
            p_str_SQL = "select";
            // Same PK-name lookup as in Insert_Update_from, run after the rows are already
            // deleted.
            p_str_SQL = " cols.name AS 'PK_ColumnName'";
            p_str_SQL = "from";
            p_str_SQL = " sys.tables AS TargetTable";
            p_str_SQL = " INNER JOIN sys.key_constraints AS key_const ON TargetTable.object_id = key_const.parent_object_id AND key_const.type = 'PK' AND TargetTable.name = '" + Escape_Literal(str_TableName) + "'";
            p_str_SQL = " INNER JOIN sys.index_columns AS idx_cols ON key_const.parent_object_id = idx_cols.object_id AND key_const.unique_index_id  = idx_cols.index_id";
            p_str_SQL = " INNER JOIN sys.columns AS cols ON idx_cols.object_id = cols.object_id AND idx_cols.column_id = cols.column_id";

            //deleteされる行に含まれるPKを含む検索結果を取得
            DataTable dttb_del_pk = dttb_SQL_Select();

            //---履歴テーブルのdelete処理----------------------------------------------------------
            for (int j = 0; j < dttb_del_temp.Rows.Count; j++)
            {
                // For each deleted row: one t_db_log header marked 'delete', then one t_db_pk_log
                // row per key column. Non-key values are not logged for deletes. When no rows were
                // deleted this loop does nothing and the method returns true.
                p_str_SQL = "-- Delete_Row --";

                //ヘッダー
                p_str_SQL = "insert into t_db_log";
                p_str_SQL = " ( updated_by, instruction, table_name )";
                p_str_SQL = "output";
                p_str_SQL = " inserted.*";
                p_str_SQL = "values";
                p_str_SQL = " ( N'" + Escape_Literal(class_InformationGet.p_str_Get_UserName) + "', N'delete', N'" + Escape_Literal(str_TableName) + "' )";

                DataTable dttb_db_log = dttb_SQL_Select();
                if (dttb_db_log == null) return false;
                // Unboxed as long, as in Insert_Update_from.
                long lint_db_log_id_For_PK_Log = (long)dttb_db_log.Rows[0]["db_log_id"];

                for (int i = 0; i < dttb_del_temp.Columns.Count; i++)
                {
                    // Every column is compared with every PK name. A match writes that row's key
                    // value, with the name and value escaped into quoted literals.
                    for (int k = 0; k < dttb_del_pk.Rows.Count; k++)
                    {
                        string str_col = dttb_del_temp.Columns[i].ToString();
                        string str_pk = dttb_del_pk.Rows[k]["PK_ColumnName"].ToString();

                        if (str_col == str_pk)
                        {
                            p_str_SQL = "-- Delete_Row --";

                            p_str_SQL = "insert into t_db_pk_log";
                            p_str_SQL = " ( db_log_id, column_name, pk_value )";
                            p_str_SQL = "values";
                            p_str_SQL = " ( " + lint_db_log_id_For_PK_Log.ToString() + ",'" + Escape_Literal(str_pk) + "' ,'" + Escape_Literal(dttb_del_temp.Rows[j][i].ToString()) + "' )";

                            // On success the break leaves the PK loop and moves to the next
                            // column. On failure the method returns false, leaving the rows
                            // deleted and the earlier log rows in place.
                            if (bol_SQL()) break;

                            return false;
                        }
                    }
                }
            }

            return true;
        }


        //=========================================================================================
        //機能　 ：SQL文字列リテラル用のエスケープ(' を '' に置換)
        //=========================================================================================
        private static string Escape_Literal(string str_Value)
        {
            // Doubles single quotes so the value can sit inside a '...' literal, for example it's
            // becomes it''s. Null is passed through as null.
            return str_Value == null ? null : str_Value.Replace("'", "''");
        }
    }
}
