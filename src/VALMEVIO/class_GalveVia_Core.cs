namespace VALMEVIO
{
    /// <summary>
    /// GalveVia_Core（class_GalveVia_Aggregateが using static で取り込む）
    /// </summary>
    public static class class_GalveVia_Core
    {
        /// <summary>ファイル</summary>
        public static class class_File_MR
        {
        }

        /// <summary>メソッド</summary>
        public static class class_MR_Method
        {
        }
    }
}
