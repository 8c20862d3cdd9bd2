/*
 * Typed tables for CII data: tag definitions, information division codes, and element and message
 * breakdowns. Each table class passes alternating column name and type pairs to TypedTable. Each
 * row class exposes properties that get and set the column whose name equals the property name,
 * through TypedRow's CallerMemberName lookup. Any new column needs a matching property spelled
 * exactly like it.
 */
using System.Data;

namespace VALMEVIO.db
{
    /// <summary>
    /// CII（タグ一覧・情報区分・分解結果）
    /// </summary>
    public partial class CII : DataSet
    {
        /// <summary>
        /// Nine columns. The names "_byte" and "decimal_" match the property names below, which
        /// must equal them.
        /// </summary>
        public class CINET_TagListDataTable : TypedTable<CINET_TagListRow>
        {
            public CINET_TagListDataTable() : base("CINET_TagList", b => new CINET_TagListRow(b),
                "Tag", typeof(int), "Name", typeof(string), "attribute", typeof(string), "_byte", typeof(int), "decimal_", typeof(int),
                "digit", typeof(int), "MultiMax", typeof(int), "MultiLevel", typeof(string), "KMtype", typeof(string))
            { }

            /// <summary>
            /// A new row is detached, and every column is DBNull until set. Reading an int property
            /// before it is set throws StrongTypingException.
            /// </summary>
            public CINET_TagListRow NewCINET_TagListRow() { return NewTypedRow(); }
        }

        public class CINET_TagListRow : TypedRow
        {
            /// <summary>
            /// The constructor is internal, and rows are built through the table's factory lambda.
            /// </summary>
            internal CINET_TagListRow(DataRowBuilder rb) : base(rb) { }

            public int Tag { get { return Get<int>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public string attribute { get { return Get<string>(); } set { Set(value); } }
            public int _byte { get { return Get<int>(); } set { Set(value); } }
            public int decimal_ { get { return Get<int>(); } set { Set(value); } }
            public int digit { get { return Get<int>(); } set { Set(value); } }
            public int MultiMax { get { return Get<int>(); } set { Set(value); } }
            public string MultiLevel { get { return Get<string>(); } set { Set(value); } }
            public string KMtype { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// Three columns, but the row class exposes only two. サブセットバージョン can be reached only by the
        /// row indexer. This table has no New…Row helper, so rows come from NewRow() or
        /// Rows.Add(values).
        /// </summary>
        public class x2DataTable : TypedTable<x2Row>
        {
            public x2DataTable() : base("x2", b => new x2Row(b),
                "情報区分コード", typeof(string), "情報", typeof(string), "サブセットバージョン", typeof(string))
            { }
        }

        /// <summary>
        /// There is no property for サブセットバージョン.
        /// </summary>
        public class x2Row : TypedRow
        {
            internal x2Row(DataRowBuilder rb) : base(rb) { }

            public string 情報区分コード { get { return Get<string>(); } set { Set(value); } }
            public string 情報 { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// The column "x2" holds a string, and No and Tag are int.
        /// </summary>
        public class x2_InfoDivisionDataTable : TypedTable<x2_InfoDivisionRow>
        {
            public x2_InfoDivisionDataTable() : base("x2_InfoDivision", b => new x2_InfoDivisionRow(b),
                "x2", typeof(string), "No", typeof(int), "Tag", typeof(int), "Required", typeof(string), "KMtype", typeof(string))
            { }

            /// <summary>
            /// This returns an x2_InfoDivisionRow whose columns are all DBNull until set.
            /// </summary>
            public x2_InfoDivisionRow Newx2_InfoDivisionRow() { return NewTypedRow(); }
        }

        public class x2_InfoDivisionRow : TypedRow
        {
            internal x2_InfoDivisionRow(DataRowBuilder rb) : base(rb) { }

            public string x2 { get { return Get<string>(); } set { Set(value); } }
            public int No { get { return Get<int>(); } set { Set(value); } }
            public int Tag { get { return Get<int>(); } set { Set(value); } }
            public string Required { get { return Get<string>(); } set { Set(value); } }
            public string KMtype { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// Six columns. data holds raw bytes and dataHex holds a string.
        /// </summary>
        public class CII_ElementDataTable : TypedTable<CII_ElementRow>
        {
            public CII_ElementDataTable() : base("CII_Element", b => new CII_ElementRow(b),
                "No", typeof(int), "Name", typeof(string), "Length", typeof(int), "value8bit", typeof(string), "data", typeof(byte[]), "dataHex", typeof(string))
            { }

            /// <summary>
            /// The new row is detached until added to Rows.
            /// </summary>
            public CII_ElementRow NewCII_ElementRow() { return NewTypedRow(); }
        }

        public class CII_ElementRow : TypedRow
        {
            internal CII_ElementRow(DataRowBuilder rb) : base(rb) { }

            public int No { get { return Get<int>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public int Length { get { return Get<int>(); } set { Set(value); } }
            public string value8bit { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// A byte[] column reads back the stored array itself, or throws StrongTypingException
            /// when the cell is DBNull.
            /// </summary>
            public byte[] data { get { return Get<byte[]>(); } set { Set(value); } }
            public string dataHex { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// Twelve columns. Here the name is "KMType" with a capital T, unlike "KMtype" in
        /// CINET_TagList, and each property matches its own table's spelling.
        /// </summary>
        public class CII_MessageDataTable : TypedTable<CII_MessageRow>
        {
            public CII_MessageDataTable() : base("CII_Message", b => new CII_MessageRow(b),
                "No", typeof(int), "Tag", typeof(int), "TagName", typeof(string), "MultiLevel", typeof(string), "MultiCount", typeof(int),
                "Length", typeof(int), "attribute", typeof(string), "KMType", typeof(string), "value", typeof(string), "view", typeof(string),
                "data", typeof(byte[]), "dataHex", typeof(string))
            { }

            /// <summary>
            /// All twelve columns start as DBNull in the returned row.
            /// </summary>
            public CII_MessageRow NewCII_MessageRow() { return NewTypedRow(); }
        }

        public class CII_MessageRow : TypedRow
        {
            internal CII_MessageRow(DataRowBuilder rb) : base(rb) { }

            public int No { get { return Get<int>(); } set { Set(value); } }
            public int Tag { get { return Get<int>(); } set { Set(value); } }
            public string TagName { get { return Get<string>(); } set { Set(value); } }
            public string MultiLevel { get { return Get<string>(); } set { Set(value); } }
            public int MultiCount { get { return Get<int>(); } set { Set(value); } }
            public int Length { get { return Get<int>(); } set { Set(value); } }
            public string attribute { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// The property name must keep this exact casing to match the column.
            /// </summary>
            public string KMType { get { return Get<string>(); } set { Set(value); } }
            public string value { get { return Get<string>(); } set { Set(value); } }
            public string view { get { return Get<string>(); } set { Set(value); } }
            public byte[] data { get { return Get<byte[]>(); } set { Set(value); } }
            /// <summary>
            /// dataHex is a plain string column and is not derived from data by the row.
            /// </summary>
            public string dataHex { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
