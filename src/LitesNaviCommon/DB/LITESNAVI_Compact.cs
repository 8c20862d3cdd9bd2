/*
 * Defines a typed DataSet with one table, m_kill_list, of a file name and three boolean columns,
 * and an adapter that reads every row of it from the Access mdb whose path class_Path_And_Name
 * supplies. GetData builds an empty table of that type, fills it through a Jet OLE DB connection
 * and returns it.
 */
using System.Data;
using System.Data.OleDb;
using VALMEVIO.db;

namespace LitesNaviCommon.DB
{
    /// <summary>
    /// NecessaryFile\LITESNAVI_Compact.mdb(Microsoft Access)
    /// </summary>
    public partial class LITESNAVI_Compact : DataSet
    {
        /// <summary>LitesNavi 系アプリケーションの終了・再起動の一覧</summary>
        public class m_kill_listDataTable : TypedTable<m_kill_listRow>
        {
            /// <summary>
            /// The column names passed here must match the SELECT in GetData, because Fill matches
            /// result columns to table columns by name.
            /// </summary>
            public m_kill_listDataTable() : base("m_kill_list", b => new m_kill_listRow(b),
                "file_name", typeof(string), "task_app", typeof(bool), "kill_flag", typeof(bool), "kill_all_flag", typeof(bool))
            { }
        }

        public class m_kill_listRow : TypedRow
        {
            internal m_kill_listRow(DataRowBuilder rb) : base(rb) { }
        }
    }
}

namespace LitesNaviCommon.DB.LITESNAVI_CompactTableAdapters
{
    public partial class m_kill_listTableAdapter : System.ComponentModel.Component
    {
        /// <summary>m_kill_list の全行を mdb から読み込みます(Jet OLE DB プロバイダ)。</summary>
        public LITESNAVI_Compact.m_kill_listDataTable GetData()
        {
            LITESNAVI_Compact.m_kill_listDataTable dataTable = new LITESNAVI_Compact.m_kill_listDataTable();
            // The connection and the adapter are both disposed when the block ends, which is after
            // Fill has returned.
            using (OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + class_Path_And_Name.mdb.LITESNAVI_Compact))
            using (OleDbDataAdapter adpt = new OleDbDataAdapter("SELECT file_name, task_app, kill_flag, kill_all_flag FROM m_kill_list", conn))
            {
                // Fill opens the closed connection itself and closes it again afterwards, so no
                // explicit Open is needed.
                adpt.Fill(dataTable);
            }
            return dataTable;
        }
    }
}
