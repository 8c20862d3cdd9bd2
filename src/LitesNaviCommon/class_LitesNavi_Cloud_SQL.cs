/*
 * Writes rows to SQL Server and keeps an audit trail of each write in the t_db_log family of
 * tables. A caller first fills three parallel lists inherited from class_SQL, one entry per
 * column: names, values and SqlDbTypes. Insert_Update_from then runs a parameterised insert or
 * update that returns the affected row through an OUTPUT clause. It adds a t_db_log header row and
 * one detail row per column, sent to the pk, image or ntext log table by the kind of column.
 * Delete_Row logs only primary-key values of deleted rows, and struct_date_log_Get reads the
 * earliest and latest log entries for one key value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALMEVIO;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace LitesNaviCommon {
    /// <summary>
    /// Overrides the base Insert_Update_from so that every write is followed by audit logging. The
    /// base version is still used for the individual detail-log inserts.
    /// </summary>
    public class class_LitesNavi_Cloud_SQL: class_SQL {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_LitesNavi_Cloud_SQL(string str_ConnectionString) {
            // A null or empty connection string leaves the object constructed but not on standby.
            p_str_ConnectionString = str_ConnectionString;
            p_bol_Standby = (p_str_ConnectionString != null && p_str_ConnectionString != "");
        }
        /// <summary>
        /// SQL文字列リテラル用のエスケープ
        /// </summary>
        private static string str_Escape(string str_Value) {
            // Doubles each single quote so a value can sit inside a quoted T-SQL literal, for
            // example O'Neil becomes O''Neil. Null stays null.
            return str_Value == null ? null : str_Value.Replace("'","''");
        }
        /// <summary>
        /// ログ出力用の接続文字列(パスワード除去)
        /// </summary>
        private static string str_Connection_For_Log(string str_ConnectionString) {
            try {
                SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(str_ConnectionString);
                scsb.Remove("Password");
                return scsb.ConnectionString;
            } catch(Exception) {
                return "";
            }
        }
        /// <summary>
        /// ArrayList → SQL文 → 該当テーブルへ Insert or Update
        /// </summary>
        public override bool Insert_Update_from(string str_TableName,string str_where = null,bool bol_Console = true) {
            // dts receives the OUTPUT rows of the main statement. Its first table becomes both
            // dttb and the stored result.
            DataSet dts = new DataSet();
            DataTable dttb = new DataTable();
            List<int> list_int_Length = new List<int>();

            // Measures each queued column name with LengthB. The padding loops below use these
            // lengths to line up the trailing "--@NN value" annotations in the logged SQL text.
            foreach(string str_ColumnName in cls_list_str_ColumnName) {
                list_int_Length.Add(class_GalveVia_Aggregate.LengthB(str_ColumnName));
            }
            // Enumerable.Max throws on an empty list, so at least one column must be queued before
            // calling.
            int int_Max_Length = list_int_Length.Max();
            // Looks up the primary-key column names of the target table from the system catalog.
            // The logging loops use them to decide which columns go to t_db_pk_log.
            p_str_SQL = "select";
            p_str_SQL = " cols.name AS 'PK_ColumnName'";
            p_str_SQL = "from";
            p_str_SQL = " sys.tables AS TargetTable";
            p_str_SQL = "  INNER JOIN sys.key_constraints AS key_const ON TargetTable.object_id = key_const.parent_object_id AND key_const.type = 'PK' AND TargetTable.name = '" + str_Escape(str_TableName) + "'";
            p_str_SQL = "  INNER JOIN sys.index_columns AS idx_cols ON key_const.parent_object_id = idx_cols.object_id AND key_const.unique_index_id  = idx_cols.index_id";
            p_str_SQL = "  INNER JOIN sys.columns AS cols ON idx_cols.object_id = cols.object_id AND idx_cols.column_id = cols.column_id";
            DataTable dttb_PK = dttb_SQL_Select();

            // A null str_where selects an insert; any other value selects an update with that text
            // as its where clause.
            if(str_where == null) {
                p_str_SQL = "insert into";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "(";
                for(int i = 0;i < cls_list_str_ColumnName.Count;i++) {
                    string tmp_str_ColumnName = " " + cls_list_str_ColumnName[i];
                    if(i + 1 < cls_list_str_ColumnName.Count) {
                        tmp_str_ColumnName += ", ";
                    } else {
                        tmp_str_ColumnName += "  ";
                    }
                    // Pads every column line to the longest name, for example names of 2 and 9
                    // bytes give the shorter one 7 spaces, so the "--@" comments form a column.
                    for(int j = 0;j < (int_Max_Length - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]));j++) {
                        tmp_str_ColumnName += " ";
                    }
                    // UDT columns get no parameter and no annotation. Their value's ToString()
                    // text is placed directly into the statement instead.
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt) {
                        p_str_SQL = tmp_str_ColumnName + "--@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString());
                    } else {
                        p_str_SQL = tmp_str_ColumnName;
                    }
                }
                p_str_SQL = ")";
                // OUTPUT inserted.* makes the insert return the stored row, including
                // server-generated values, which the logging below reads from row 0.
                p_str_SQL = "output";
                p_str_SQL = " inserted.*";
                p_str_SQL = "values";
                string tmp_str_Values = " (";
                for(int i = 0;i < cls_list_str_ColumnName.Count;i++) {
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt) {
                        tmp_str_Values += " @" + i.ToString(strC_ParameterDigit) + ",";
                    } else {
                        tmp_str_Values += " " + cls_aryl_Value[i].ToString() + ",";
                    }
                }
                // Right_Delete(1) is applied to the trailing comma left by the value loop, and the
                // value list is then closed.
                p_str_SQL = tmp_str_Values.Right_Delete(1) + " )";
            } else {
                p_str_SQL = "update";
                p_str_SQL = " " + str_TableName;
                p_str_SQL = "set";
                for(int i = 0;i < cls_list_str_ColumnName.Count;i++) {
                    string tmp_str_ColmumnName = " " + cls_list_str_ColumnName[i] + " = ";
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt) {
                        tmp_str_ColmumnName += "@" + i.ToString(strC_ParameterDigit);
                    } else {
                        tmp_str_ColmumnName += cls_aryl_Value[i].ToString();
                    }
                    if(i + 1 < cls_list_str_ColumnName.Count) {
                        tmp_str_ColmumnName += ", ";
                    } else {
                        tmp_str_ColmumnName += "  ";
                    }
                    for(int j = 0;j < (int_Max_Length - class_GalveVia_Aggregate.LengthB(cls_list_str_ColumnName[i]));j++) {
                        tmp_str_ColmumnName += " ";
                    }
                    if(cls_list_SqlDbType[i] != SqlDbType.Udt) {
                        p_str_SQL = tmp_str_ColmumnName + " --@" + i.ToString(strC_ParameterDigit) + " " + (cls_aryl_Value[i] == null ? "null" : cls_aryl_Value[i].ToString());
                    } else {
                        p_str_SQL = tmp_str_ColmumnName;
                    }
                }
                p_str_SQL = "output";
                // For an update, the result holds every new column followed by every old column.
                // The update logging relies on this order, pairing column i with column i plus
                // half the column count.
                p_str_SQL = " inserted.*, deleted.* ";
                p_str_SQL = "where";
                p_str_SQL = " " + str_where;
            }

            try {
                using(SqlConnection conn = new SqlConnection(p_str_ConnectionString)) {
                    using(SqlCommand comm = new SqlCommand(p_str_SQL,conn)) {
                        // Parameter names match the @NN placeholders above because both use the
                        // same index and the strC_ParameterDigit format. UDT entries are skipped
                        // because their values are already inline.
                        for(int i = 0;i < cls_list_str_ColumnName.Count;i++) {
                            switch(cls_list_SqlDbType[i]) {
                                case SqlDbType.Udt:
                                continue;
                                case SqlDbType.Image:
                                // Image parameters are sized to the byte array's length, so the
                                // value must be a byte[] for this cast.
                                comm.Parameters.Add("@" + i.ToString(strC_ParameterDigit),cls_list_SqlDbType[i],((byte[])cls_aryl_Value[i]).Length).Value = cls_aryl_Value[i];
                                continue;
                                default:
                                comm.Parameters.Add("@" + i.ToString(strC_ParameterDigit),cls_list_SqlDbType[i]).Value = cls_aryl_Value[i];
                                break;
                            }
                        }
                        comm.CommandTimeout = p_int_Timeout;
                        using(SqlDataAdapter adpt = new SqlDataAdapter(comm)) {
                            conn.Open();
                            adpt.Fill(dts);
                            dttb = dts.Tables[0];
                            // The non-short-circuit & needs both the global console flag and the
                            // caller's bol_Console to be true.
                            if(VALMEVIO.class_SQL.bolC_Console & bol_Console)
                                class_Developer_LorviDor.Console_Write("Insert_Update_from Success.\r\n\r\n" + p_str_SQL);
                        }
                    }
                }
            } catch(Exception ex) {
                if(bol_Console)
                    class_Developer_LorviDor.Console_Write("Insert_Update_from \r\n\r\n ↓Failure Query↓ \r\n\r\n" + p_str_SQL + "\r\n\r\n ***** \r\n  Connection : " + str_Connection_For_Log(p_str_ConnectionString) + " \r\n",ex);
                // On failure the queued lists are not cleared and false is returned with the
                // exception message kept in p_str_Error.
                p_str_Error = ex.Message;
                return false;
            }
            // Writes the header row for this change, holding the user name, "insert" or "update",
            // and the table name. Its db_log_id ties together all detail rows written below.
            p_str_SQL = "insert into t_db_log";
            p_str_SQL = "  ( updated_by, instruction, table_name )";
            p_str_SQL = "output";
            p_str_SQL = " inserted.*";
            p_str_SQL = "values";
            p_str_SQL = " ( N'" + str_Escape(class_InformationGet.p_str_Get_UserName) + "', N'" + (str_where == null ? "insert" : "update") + "', N'" + str_Escape(str_TableName) + "' )";
            DataTable dttb_db_log = dttb_SQL_Select();
            // If the header insert fails, false is returned even though the main row has already
            // been written.
            if(dttb_db_log == null) return false;
            // The cast requires db_log_id to come back as a bigint.
            long lint_db_log_id_For_PK_Log = (long)dttb_db_log.Rows[0]["db_log_id"];


            // The lists are emptied so that each detail-log insert starts with only the entries
            // queued for it.
            cls_list_str_ColumnName.Clear();
            cls_aryl_Value.Clear();
            cls_list_SqlDbType.Clear();

            //SQLコンソール用
            int int_Length = 0;
            // Finds the longest result column name, used only to align the console summary.
            foreach(DataColumn dc in dttb.Columns) {
                if(int_Length < dc.ColumnName.Length) {
                    int_Length = dc.ColumnName.Length;
                }
            }
            class_ArgsCheck cls_ArgsCheck = new class_ArgsCheck("Insert_Update_from");
            // Detail rows are written only when this check on the returned table passes. Only row
            // 0 of the returned table is logged.
            if(cls_ArgsCheck.bol_DataTable_check(dttb)) {
                if(str_where == null) {
                    string str_For_Console = "Insert To " + str_TableName + " [T_値履歴]\r\n\r\n";
                    for(int i = 0;i < dttb.Columns.Count;i++) {
                        string str_Big_Space = "";
                        string str_ColumnName = dttb.Columns[i].ColumnName;
                        string str_isPK = null;
                        for(int j = 0;j < dttb_PK.Rows.Count;j++) {
                            if(dttb_PK.Rows[j]["PK_ColumnName"].ToString() == str_ColumnName) {
                                str_isPK = "(PK)";
                                break;
                            }
                        }
                        // Each pass queues db_log_id and column_name, then either pk_value,
                        // image_value or ntext_value. It then calls base.Insert_Update_from on the
                        // matching log table, so the audit inserts are not themselves audited.
                        Insert_Update("db_log_id",lint_db_log_id_For_PK_Log,SqlDbType.NVarChar);
                        Insert_Update("column_name",str_ColumnName,SqlDbType.NVarChar);
                        if(str_isPK != null) {
                            Insert_Update("pk_value",dttb.Rows[0][i],SqlDbType.NVarChar);
                            // str_TableName is reused to hold the log table name. From here on it
                            // no longer names the target table, which is why the console header
                            // was built first.
                            str_TableName = "t_db_pk_log";
                        } else {
                            // Byte-array columns go to t_db_image_log so binary data is stored as
                            // an Image. Every other non-key column is stored as text in
                            // t_db_ntext_log.
                            if(dttb.Columns[i].DataType.Name == "Byte[]") {
                                Insert_Update("image_value",dttb.Rows[0][i],SqlDbType.Image);
                                str_TableName = "t_db_image_log";
                            } else {
                                Insert_Update("ntext_value",dttb.Rows[0][i],SqlDbType.NVarChar);
                                str_TableName = "t_db_ntext_log";
                            }
                        }
                        str_Big_Space = str_ColumnName;
                        for(int j = 0;j < int_Length - str_ColumnName.Length;j++) {
                            str_Big_Space += " ";
                        }
                        str_For_Console += str_Big_Space + " : " + str_isPK + (base.Insert_Update_from(str_TableName,null,false) ? "ok" : "NG!!") + "\r\n";
                    }
                    if(VALMEVIO.class_Developer_LorviDor.bol_SQL_Console) {
                        class_Developer_LorviDor.Console_Write(str_For_Console.Right_Delete(2));
                    }
                } else {
                    string str_For_Console = "Update To " + str_TableName + " [T_値履歴]\r\n\r\n";
                    // Walks only the first half of the columns, the new values. For example, a
                    // three-column table returns six columns: new values at 0 to 2 and old values
                    // at 3 to 5.
                    for(int i = 0;i < dttb.Columns.Count / 2;i++) {
                        string str_Big_Space = "";
                        string str_After_ColumnName = dttb.Columns[i].ColumnName;
                        string str_Before_ColumnName = dttb.Columns[i + dttb.Columns.Count / 2].ColumnName;
                        string str_isPK = null;
                        for(int j = 0;j < dttb_PK.Rows.Count;j++) {
                            if(dttb_PK.Rows[j]["PK_ColumnName"].ToString() == str_After_ColumnName) {
                                str_isPK = "(PK)";
                                break;
                            }
                        }
                        Insert_Update("db_log_id",lint_db_log_id_For_PK_Log,SqlDbType.NVarChar);
                        Insert_Update("column_name",str_After_ColumnName,SqlDbType.NVarChar);
                        if(str_isPK != null) {
                            // Key columns are always logged on update, whether or not they
                            // changed, and the new value is recorded.
                            Insert_Update("pk_value",dttb.Rows[0][i],SqlDbType.NVarChar);
                            str_TableName = "t_db_pk_log";
                            str_Big_Space = str_After_ColumnName;
                            for(int j = 0;j < int_Length - str_After_ColumnName.Length;j++) {
                                str_Big_Space += " ";
                            }
                            str_For_Console += str_Big_Space + " : " + str_isPK + (base.Insert_Update_from(str_TableName,null,false) ? "ok" : "NG!!") + "\r\n";
                        } else {
                            // Compares old and new values with the structural comparer, so byte
                            // arrays count as equal when their contents match. An unchanged column
                            // is skipped, and the db_log_id and column_name already queued for it
                            // are cleared so they cannot leak into the next column's insert.
                            if(System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(dttb.Rows[0][str_After_ColumnName],dttb.Rows[0][str_Before_ColumnName])) {
                                cls_list_str_ColumnName.Clear();
                                cls_aryl_Value.Clear();
                                cls_list_SqlDbType.Clear();
                                continue;
                            }
                            if(dttb.Columns[i].DataType.Name == "Byte[]") {
                                Insert_Update("image_value",dttb.Rows[0][i],SqlDbType.Image);
                                str_TableName = "t_db_image_log";
                            } else {
                                Insert_Update("ntext_value",dttb.Rows[0][i],SqlDbType.NVarChar);
                                str_TableName = "t_db_ntext_log";
                            }
                            str_Big_Space = str_After_ColumnName;
                            for(int j = 0;j < int_Length - str_After_ColumnName.Length;j++) {
                                str_Big_Space += " ";
                            }
                            str_For_Console += str_Big_Space + " : " + str_isPK + (base.Insert_Update_from(str_TableName,null,false) ? "ok" : "NG!!") + "\r\n";
                        }
                    }
                    if(VALMEVIO.class_Developer_LorviDor.bol_SQL_Console) {
                        class_Developer_LorviDor.Console_Write(str_For_Console.Right_Delete(2));
                    }
                }
            }
            cls_list_str_ColumnName.Clear();
            cls_aryl_Value.Clear();
            cls_list_SqlDbType.Clear();
            // Resets the shared query buffer and keeps the main statement's OUTPUT data as this
            // object's result for later reads.
            cls_strb_Query = new StringBuilder();
            cls_dts_Result = dts;
            cls_dttb_Result = dttb;
            return true;
        }
        /// <summary>
        /// データベースからデータを削除するメソッド → Log出力用のInsert文を生成。
        /// </summary>
        public bool Delete_Row(string str_TableName,string str_where = "") {
            p_str_SQL = "-- Delete_Row --";
            p_str_SQL = "delete from";
            p_str_SQL = " " + str_TableName;
            p_str_SQL = "output";
            p_str_SQL = " deleted.*";
            // With the default empty where clause, no where is added and every row of the table is
            // deleted.
            if(str_where != "") {
                p_str_SQL = "where";
                p_str_SQL = " " + str_where;
            }
            // The deleted rows come back through OUTPUT deleted.*, and they are already gone when
            // the logging below runs.
            DataTable dttb_Deleted = dttb_SQL_Select();
            if(dttb_Deleted == null) {
                return false;
            }
            p_str_SQL = "select";
            p_str_SQL = " cols.name AS 'PK_ColumnName'";
            p_str_SQL = "from";
            p_str_SQL = " sys.tables AS TargetTable";
            p_str_SQL = " INNER JOIN sys.key_constraints AS key_const ON TargetTable.object_id = key_const.parent_object_id AND key_const.type = 'PK' AND TargetTable.name = '" + str_Escape(str_TableName) + "'";
            p_str_SQL = " INNER JOIN sys.index_columns AS idx_cols ON key_const.parent_object_id = idx_cols.object_id AND key_const.unique_index_id  = idx_cols.index_id";
            p_str_SQL = " INNER JOIN sys.columns AS cols ON idx_cols.object_id = cols.object_id AND idx_cols.column_id = cols.column_id";
            DataTable dttb_PK = dttb_SQL_Select();

            // Each deleted row gets its own t_db_log "delete" header and one t_db_pk_log row per
            // key column. For example, two rows of a table with a two-column key give 2 headers
            // and 4 key rows.
            for(int i = 0;i < dttb_Deleted.Rows.Count;i++) {
                p_str_SQL = "-- Delete_Row --";
                p_str_SQL = "insert into t_db_log";
                p_str_SQL = " ( updated_by, instruction, table_name )";
                p_str_SQL = "output";
                p_str_SQL = " inserted.*";
                p_str_SQL = "values";
                p_str_SQL = " ( N'" + str_Escape(class_InformationGet.p_str_Get_UserName) + "', N'delete', N'" + str_Escape(str_TableName) + "' )";
                DataTable dttb_db_log = dttb_SQL_Select();
                if(dttb_db_log == null) return false;
                long lint_db_log_id_For_PK_Log = (long)dttb_db_log.Rows[0]["db_log_id"];
                for(int j = 0;j < dttb_Deleted.Columns.Count;j++) {
                    for(int k = 0;k < dttb_PK.Rows.Count;k++) {
                        string str_ColumnName = dttb_Deleted.Columns[j].ToString();
                        string str_PrimaryKey = dttb_PK.Rows[k]["PK_ColumnName"].ToString();
                        // On a successful insert, the break leaves the key loop for this column.
                        // Any failure returns false at once, leaving the deletion and any log rows
                        // already written in place.
                        if(str_ColumnName == str_PrimaryKey) {
                            p_str_SQL = "-- Delete_Row --";
                            p_str_SQL = "insert into t_db_pk_log";
                            p_str_SQL = " ( db_log_id, column_name, pk_value )";
                            p_str_SQL = "values";
                            // These values are quoted literals passed through str_Escape, not
                            // parameters. Every key value is stored as its ToString() text.
                            p_str_SQL = " ( " + lint_db_log_id_For_PK_Log.ToString() + ",'" + str_Escape(str_PrimaryKey) + "' ,'" + str_Escape(dttb_Deleted.Rows[i][j].ToString()) + "' )";

                            if(bol_SQL()) {
                                break;
                            } else {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// 更新日時・更新者を取得する返す
        /// </summary>
        /// <param name="str_TableName">検索するテーブル</param>
        /// <param name="str_PK_ColumnName">検索するPKカラム名</param>
        /// <param name="str_PK_Value">PKカラムの値</param>
        public struct_date_log struct_date_log_Get(string str_TableName,string str_PK_ColumnName,string str_PK_Value) {
            // Numbers every audit entry for one table, key column and key value twice, by
            // db_log_id ascending and descending. Row 1 in either order is therefore the earliest
            // or the latest change.
            p_str_SQL = "with NumberingTable as";
            p_str_SQL = "(";
            p_str_SQL = " select";
            p_str_SQL = "  created,";
            p_str_SQL = "  updated_by,";
            p_str_SQL = "  ROW_NUMBER() over (order by t_db_log.db_log_id asc) as RowNumber1,";
            p_str_SQL = "  ROW_NUMBER() over (order by t_db_log.db_log_id desc) as RowNumber2";
            p_str_SQL = " from";
            p_str_SQL = "  t_db_pk_log";
            p_str_SQL = "  inner join t_db_log on t_db_log.db_log_id = t_db_pk_log.db_log_id";
            p_str_SQL = " where";
            p_str_SQL = "  table_name = '" + str_Escape(str_TableName) + "'";
            p_str_SQL = "  and";
            p_str_SQL = "   column_name = '" + str_Escape(str_PK_ColumnName) + "' ";
            p_str_SQL = "  and";
            p_str_SQL = "   pk_value = N'" + str_Escape(str_PK_Value) + "'";
            p_str_SQL = ")";

            p_str_SQL = "select";
            p_str_SQL = " created,";
            p_str_SQL = " updated_by";
            p_str_SQL = "from";
            p_str_SQL = " NumberingTable ";
            p_str_SQL = "where";
            // With three matching entries, RowNumber1 is 1, 2, 3 and RowNumber2 is 3, 2, 1. The
            // first and third entries are selected, and ordering by RowNumber1 puts the earliest
            // at row 0 and the latest at row 1.
            p_str_SQL = "  RowNumber1 = 1 --Rows[0] : First!!";
            p_str_SQL = " or";
            p_str_SQL = "  RowNumber2 = 1 --Rows[1] : Last!!";
            p_str_SQL = "order by";
            p_str_SQL = " RowNumber1";
            DataTable dttb = dttb_SQL_Select();

            struct_date_log struct_date_log_result = new struct_date_log();

            // With no audit entries, both dates stay at DateTime's default value and the text
            // fields hold the placeholder.
            if(dttb.Rows.Count == 0) {
                struct_date_log_result.dtt_First_created = new DateTime();
                struct_date_log_result.str_First_created = "(登録無し)";
                struct_date_log_result.str_First_updated_by = "";
                struct_date_log_result.dtt_Last_created = new DateTime();
                struct_date_log_result.str_Last_created = "(登録無し)";
                struct_date_log_result.str_Last_updated_by = "";
            } else {
                // A single entry has both row numbers equal to 1, so only one row comes back and
                // it serves as both first and last.
                int int_Last = dttb.Rows.Count == 1 ? 0 : 1;
                struct_date_log_result.dtt_First_created = class_GalveVia_Aggregate.dtt_Parse(dttb.Rows[0]["created"]);
                // The "ddd" day name follows the current culture.
                struct_date_log_result.str_First_created = struct_date_log_result.dtt_First_created.ToString("yyyy/M/d (ddd) H:mm");
                struct_date_log_result.str_First_updated_by = dttb.Rows[0]["updated_by"].ToString();
                struct_date_log_result.dtt_Last_created = class_GalveVia_Aggregate.dtt_Parse(dttb.Rows[int_Last]["created"]);
                struct_date_log_result.str_Last_created = struct_date_log_result.dtt_Last_created.ToString("yyyy/M/d (ddd) H:mm");
                struct_date_log_result.str_Last_updated_by = dttb.Rows[int_Last]["updated_by"].ToString();
            }
            return struct_date_log_result;
        }
        /// <summary>
        /// Holds the earliest and latest audit entry for one key value. Each date is kept both as a
        /// DateTime and as formatted text.
        /// </summary>
        public struct struct_date_log {
            /// <summary>
            /// 初回の作成日時
            /// </summary>
            public DateTime dtt_First_created;
            /// <summary>
            /// 初回の作成日時・文字列
            /// </summary>
            public string str_First_created;
            /// <summary>
            /// 初回のユーザー名
            /// </summary>
            public string str_First_updated_by;
            /// <summary>
            /// 最終更新日時
            /// </summary>
            public DateTime dtt_Last_created;
            /// <summary>
            /// 最終更新日時・文字列
            /// </summary>
            public string str_Last_created;
            /// <summary>
            /// 更新者
            /// </summary>
            public string str_Last_updated_by;
        }
    }
}
