using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace VALMEVIO
{
    public class class_Oracle
    {
        public struct s_Connection
        {
            public string str_DataSource { get; set; }
            public string str_UserID { get; set; }
            public string str_Password { get; set; }
        }

        public s_Connection cls_s_Connection;
        public class_Oracle(string str_DataSource, string str_UserID, string str_Password)
        {
            this.cls_s_Connection.str_DataSource = str_DataSource;
            this.cls_s_Connection.str_UserID = str_UserID;
            this.cls_s_Connection.str_Password = str_Password;
        }

        /// <summary>
        /// 指定したパラメータを用いて、特定のSQLを実行（単体mode）
        /// </summary>
        /// <param name="strL_query"></param>
        /// <param name="bol_SelectQuery"></param>
        /// <returns>失敗時は null</returns>
        public DataTable dttb_Get(List<string> strL_query, bool bol_SelectQuery)
        {
            DataTable dttb_Return = new DataTable();
            try
            {
                //DB接続文字列を指定する
                DbProviderFactory factory = DbProviderFactories.GetFactory("Oracle.DataAccess.Client");
                //DbConnectionStringBuilder - ADO.NET 接続文字列を管理するための基本クラス -
                //https://msdn.microsoft.com/ja-jp/library/system.data.common.dbconnectionstringbuilder.connectionstring(v=vs.110).aspx
                DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder();
                builder["Data Source"] = this.cls_s_Connection.str_DataSource;
                builder["User ID"] = this.cls_s_Connection.str_UserID;
                builder["Password"] = this.cls_s_Connection.str_Password;

                //データベースに接続する
                using (DbConnection cnct = factory.CreateConnection())
                {
                    //接続する文字を指定する
                    cnct.ConnectionString = builder.ConnectionString;
                    //データベースを開く
                    cnct.Open();


                    //SQL文(コマンド)を作成
                    using (DbCommand cmd = factory.CreateCommand())
                    {
                        cmd.Connection = cnct;
                        cmd.CommandType = CommandType.Text;

                        if (bol_SelectQuery)
                        {
                            cmd.CommandText = strL_query[0];

                            //データベースを問い合わせる
                            using (DbDataReader reader = cmd.ExecuteReader())
                            //汎用データリーダーを作成して、fetch開始
                            {
                                //指定したSQL文に値が含まれているかどうか
                                if (reader.HasRows)
                                {
                                    //二つの配列を列に見たてて、DataTableのColmunを作成.第二引数は列タイプを明示
                                    foreach (DataRow cmn in reader.GetSchemaTable().Rows)
                                    {
                                        dttb_Return.Columns.Add(cmn["ColumnName"].ToString(), (Type)cmn["DataType"]);
                                    }

                                    while (reader.Read())
                                    {
                                        //DataTable(DataColmun + DataRow)を作成 -> 戻り値 dttb_Return にINSERT
                                        DataRow Row = dttb_Return.NewRow();
                                        for (int i = 0; i < reader.FieldCount; i++)
                                        {
                                            Row[i] = reader[i];
                                        }
                                        dttb_Return.Rows.Add(Row);
                                    }
                                }
                            }
                        }
                        else//特定のSQLを実行するだけ　Tx..就是じぶんでコミット
                        {
                            foreach (string query in strL_query)
                            {
                                cmd.CommandText = query;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
#if DEBUG
                System.Diagnostics.Debug.Write(e.Message + "\n");
#endif
                return null;
            }

            return dttb_Return;
        }

        public DataTable dttb_Get<T>(T t_query)
        {
            return dttb_Get(new List<string>() { t_query.ToString() }, true);
        }
    }
}
