/*
 * Opens a class_LogWrite log whose path is the HardEDI folder from CreateHardEDI() plus a file
 * name, by default one stamped with the current time.
 */
using System;
using VALMEVIO;

namespace LitesNaviCommon
{
    /// <summary>
    /// 操作ログ(HardEDI)。生成ごとに HardEDI 配下へ日時名のフォルダを作り、そこへファイルを書きます。
    /// </summary>
    public class class_HardEDI : class_LogWrite
    {
        /// <summary>ファイル名を指定しない場合は「HardEDI_yyyyMMddHHmmss.log」に書きます。</summary>
        public class_HardEDI() : this(string.Format("HardEDI_{0}.log", DateTime.Now.ToString5()))
        {
        }

        /// <summary>
        /// The name is appended directly, so the folder path must already end with a separator.
        /// </summary>
        public class_HardEDI(string str_FileName) : base(class_Path_And_Name.Dir.CreateHardEDI() + str_FileName)
        {
        }
    }
}
