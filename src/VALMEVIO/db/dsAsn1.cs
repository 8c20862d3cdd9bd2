/*
 * Holds ASN.1 decoding output as rows of a type name and a byte array, kept in the order they are
 * added.
 */
using System.Data;

namespace VALMEVIO.db
{
    /// <summary>
    /// ASN.1 分解結果（出現順に型名とバイト列）
    /// </summary>
    public partial class dsAsn1 : DataSet
    {
        public class Asn1DataTable : TypedTable<Asn1Row>
        {
            /// <summary>
            /// Two columns: DataType as a string and Data as a byte[].
            /// </summary>
            public Asn1DataTable() : base("Asn1", b => new Asn1Row(b), "DataType", typeof(string), "Data", typeof(byte[])) { }

            /// <summary>
            /// Rows.Add(values) appends the row at the end, so adding rows in order keeps them in
            /// that order. The row it creates is an Asn1Row through the factory.
            /// </summary>
            public void AddAsn1Row(string DataType, byte[] Data) { this.Rows.Add(DataType, Data); }
        }

        public class Asn1Row : TypedRow
        {
            internal Asn1Row(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// These properties are read-only, so rows are filled through AddAsn1Row and not by
            /// assignment.
            /// </summary>
            public string DataType { get { return Get<string>(); } }
            public byte[] Data { get { return Get<byte[]>(); } }
        }
    }
}
