/*
 * Loads tables of the db.CII typed dataset from XML text held in project resources, and builds
 * such XML files from tab-separated text files. Each public getter passes one resource string to
 * dttb_Get, which creates an empty typed table and fills it with ReadXml. The two builder methods
 * in class_CII_Basic read a TSV file from the desktop path line by line, copy the tab-separated
 * fields into a typed row in a fixed column order, and write the table together with its schema to
 * an XML file in the same folder.
 */
using System;
using System.IO;



namespace VALMEVIO {
    #region データベース取得

    /// <summary>
    /// データベース取得
    /// </summary>
    public static class class_CII {
        #region データテーブル取得
        /// <summary>
        /// CINET_TagListテーブル
        /// </summary>
        public static db.CII.CINET_TagListDataTable dttb_Get_CINET_TagList() { return dttb_Get<db.CII.CINET_TagListDataTable>(Properties.Resources.CINET_TagList); }
        /// <summary>
        /// x2テーブル
        /// </summary>
        public static db.CII.x2DataTable dttb_Get_x2() { return dttb_Get<db.CII.x2DataTable>(Properties.Resources.x2); }
        /// <summary>
        /// x2_InfoDivisionテーブル
        /// </summary>
        public static db.CII.x2_InfoDivisionDataTable dttb_Get_x2_InfoDivision() { return dttb_Get<db.CII.x2_InfoDivisionDataTable>(Properties.Resources.x2_InfoDivision); }

        /// <summary>
        /// テーブル取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static T dttb_Get<T>(string xml) where T : System.Data.DataTable, new() {
            /* dataTable（テーブル）生成 */
            T Table = new T();
            /* XMLreaderのインスタンス作成 */
            using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new StringReader(xml))) {
                /* データ（表）にデータベースを読み込む */
                Table.ReadXml(xmlReader);
            }
            // The typed table's own schema comes from the T constructor, so the XML only has to
            // supply rows whose columns match it.
            return Table;
        }

        #endregion
    }

    #endregion

    #region テーブル作成ルーチン

        /// <summary>
        /// テーブル作成
        /// </summary>
    internal static class class_CII_Basic {
        /// <summary>
        /// データテーブル：CINET_TagList
        /// </summary>
        public static void Local_fn_Create_TagList() {
            // The path and the file names are joined directly, so the path value must already end
            // with a directory separator.
            string SpecifiedPath = class_GalveVia_Aggregate.p_str_GetPath_DeskTop;
            string FilePath_tsv = SpecifiedPath + @"tag.tsv";
            string FilePath_xml = SpecifiedPath + @"CINET_TagList.xml";

            /* 表 CINET_TagList */
            /* スキーマ */
            db.CII.CINET_TagListDataTable dttb_CINET_TagList = new db.CII.CINET_TagListDataTable();

            // Lines are read in code page 932. Each line needs at least nine tab-separated fields,
            // or strA_Splt[i++] reads past the array and throws IndexOutOfRangeException. Any
            // extra fields are ignored.
            foreach (string str in class_GalveVia_Aggregate.strA_GetLineByFile(FilePath_tsv, 932)) {
                string[] strA_Splt = str.Split('\t');
                db.CII.CINET_TagListRow Row = dttb_CINET_TagList.NewCINET_TagListRow();
                // i moves forward once per field, so the assignments below must stay in TSV column
                // order: Tag, Name, attribute, _byte, decimal_, digit, MultiMax, MultiLevel,
                // KMtype.
                int i = 0;
                /* レコードの取得 nullを挿入しない*/
                Row.Tag = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.Name = strA_Splt[i++];
                Row.attribute = strA_Splt[i++];
                Row._byte = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.decimal_ = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.digit = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.MultiMax = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.MultiLevel = strA_Splt[i++];
                Row.KMtype = strA_Splt[i++];
                dttb_CINET_TagList.Rows.Add(Row);
            }

            /* データテーブル書き込み */
            dttb_CINET_TagList.WriteXml(FilePath_xml, System.Data.XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// データテーブル：x2_InfoDivision
        /// </summary>
        public static void Local_fn_Create_x2_InfoDivision() {
            // As in Local_fn_Create_TagList, both the TSV and XML files sit directly under the
            // desktop path, which must end with a separator.
            string SpecifiedPath = class_GalveVia_Aggregate.p_str_GetPath_DeskTop;
            string FilePath_tsv = SpecifiedPath + @"x2_InfoDivision.tsv";
            string FilePath_xml = SpecifiedPath + @"x2_InfoDivision.xml";

            /* 表 x2_InfoDivision */
            /* スキーマ */
            db.CII.x2_InfoDivisionDataTable dttb_x2_InfoDivision = new db.CII.x2_InfoDivisionDataTable();

            // Each code page 932 line needs at least five tab-separated fields, read in order x2,
            // No, Tag, Required, KMtype. A shorter line throws IndexOutOfRangeException.
            foreach (string str in class_GalveVia_Aggregate.strA_GetLineByFile(FilePath_tsv, 932)) {
                string[] strA_Splt = str.Split('\t');
                db.CII.x2_InfoDivisionRow Row = dttb_x2_InfoDivision.Newx2_InfoDivisionRow();
                int i = 0;
                /* レコードの取得 nullを挿入しない*/
                Row.x2 = strA_Splt[i++];
                Row.No = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.Tag = class_GalveVia_Aggregate.int_Parse(strA_Splt[i++]);
                Row.Required = strA_Splt[i++];
                Row.KMtype = strA_Splt[i++];
                dttb_x2_InfoDivision.Rows.Add(Row);
            }

            /* データテーブル書き込み */
            dttb_x2_InfoDivision.WriteXml(FilePath_xml, System.Data.XmlWriteMode.WriteSchema);
        }
    }
    #endregion
}
