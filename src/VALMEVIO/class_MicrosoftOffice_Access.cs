/*
 * Runs a query against an Access .mdb file through the Jet 4.0 OLE DB provider and returns the
 * rows as a DataTable. Failures are not thrown: they are logged, their message goes into
 * p_str_Error, and null is returned.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace VALMEVIO
{
    /// <summary>
    /// Microsoft Access(.mdb)へ Jet OLE DB プロバイダでクエリを発行するクラス
    /// </summary>
    public class class_MicrosoftOffice_Access
    {
        /// <summary>接続文字列</summary>
        public string p_str_ConnectionString { get; set; }

        /// <summary>エラー内容</summary>
        public string p_str_Error { get; set; }

        public class_MicrosoftOffice_Access(string str_mdb_FullPath)
        {
            // The path is appended to the provider string as it is.
            p_str_ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + str_mdb_FullPath;
        }

        /// <summary>
        /// クエリを実行し、結果を返します。失敗時は null(内容は p_str_Error)。
        /// </summary>
        public DataTable dttb_SQL_Execute(string str_Query)
        {
            try
            {
                DataTable dttb = new DataTable();
                using (OleDbConnection conn = new OleDbConnection(p_str_ConnectionString))
                using (OleDbDataAdapter adpt = new OleDbDataAdapter(str_Query, conn))
                {
                    // Fill opens and closes the connection itself, and the using blocks dispose
                    // the adapter and the connection.
                    adpt.Fill(dttb);
                }
                return dttb;
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(str_Query, e);
                // p_str_Error is not cleared when a query succeeds, so it can still hold an
                // earlier message. Check the returned null first.
                p_str_Error = e.Message;
                return null;
            }
        }
    }
}
