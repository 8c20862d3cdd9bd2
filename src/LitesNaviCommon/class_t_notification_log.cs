/*
 * Records one notification in the cloud t_notification_log table through a
 * class_LitesNavi_Cloud_SQL built from the shared cloud connection string: two columns are set,
 * then the row is written to the table, all inside class_Developer_LorviDor.Try.
 */
using System.Data;
using VALMEVIO;

namespace LitesNaviCommon
{
    /// <summary>
    /// 通知ログ。通知コード(m_notification のコード)と詳細をクラウドの t_notification_log へ 1 行ずつ登録します。
    /// 登録は class_LitesNavi_Cloud_SQL を通るので、t_db_log にも誰がいつ登録したかが残ります。
    /// 失敗はコンソールへ書くだけで、呼び出し元へは返しません。
    /// </summary>
    public class class_t_notification_log
    {
        /// <summary>通知を登録します。</summary>
        /// <param name="int_notification_code">通知コード</param>
        /// <param name="str_detail">詳細(対象のファイル名など)</param>
        public void Add(int int_notification_code, string str_detail = null)
        {
            class_Developer_LorviDor.Try(() =>
            {
                // 1 件ごとに新しいクラウドSQLクラスを使うので、失敗した登録の値が次の登録に残りません。
                class_LitesNavi_Cloud_SQL cls_SQL_Cloud = new class_LitesNavi_Cloud_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString);
                // Both values are set before Insert_Update_from names the table; str_detail
                // defaults to null, so an omitted detail is passed as null.
                cls_SQL_Cloud.Insert_Update("notification_code", int_notification_code, SqlDbType.Int);
                cls_SQL_Cloud.Insert_Update("detail", str_detail, SqlDbType.NVarChar);
                // This bool becomes Try's result, which Add discards.
                return cls_SQL_Cloud.Insert_Update_from("t_notification_log");
            }, "class_t_notification_log.Add");
        }
    }
}
