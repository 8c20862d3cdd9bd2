/*
 * Flattens ASN.1 data into rows of BouncyCastle type name and bytes in parent-before-child order,
 * then searches those rows for the OCTET STRING that follows a given OID. GetAsn1Data only scans
 * the table, so it depends on that order.
 */
using System.Linq;
using Org.BouncyCastle.Asn1;
using VALMEVIO.db;

namespace VALMEVIO
{
    /// <summary>
    /// ASN.1（DER/BER）の分解
    /// </summary>
    public static class class_Asn1
    {
        /// <summary>
        /// ASN.1 データを木の出現順（親→子）に、型名（BouncyCastle のクラス名 "DerOctetString" など）と
        /// バイト列の行にする。OCTET STRING は中身、それ以外は符号化されたバイト列
        /// </summary>
        public static dsAsn1.Asn1DataTable dttb_Asn1(byte[] byteA_Asn1)
        {
            var dttb = new dsAsn1.Asn1DataTable();
            AddAsn1Row(dttb, Asn1Object.FromByteArray(byteA_Asn1));
            return dttb;
        }

        private static void AddAsn1Row(dsAsn1.Asn1DataTable dttb, Asn1Object obj)
        {
            var octets = obj as Asn1OctetString;
            // Container rows hold their whole encoding, so a child's bytes also appear inside its
            // parent's row.
            dttb.AddAsn1Row(obj.GetType().Name, octets != null ? octets.GetOctets() : obj.GetEncoded());
            if (obj is Asn1Sequence)
                foreach (Asn1Encodable e in (Asn1Sequence)obj) AddAsn1Row(dttb, e.ToAsn1Object());
            else if (obj is Asn1Set)
                foreach (Asn1Encodable e in (Asn1Set)obj) AddAsn1Row(dttb, e.ToAsn1Object());
            else if (obj is Asn1TaggedObject)
                AddAsn1Row(dttb, ((Asn1TaggedObject)obj).GetBaseObject().ToAsn1Object());
        }

        /// <summary>
        /// OID の次に現れる OCTET STRING の中身（X.509 拡張なら extnValue = X509Extension.RawData）。無ければ null
        /// </summary>
        public static byte[] GetAsn1Data(dsAsn1.Asn1DataTable dttb_Asn1, string oid)
        {
            // DerObjectIdentifier rows hold their full encoding, so the OID is encoded the same
            // way before comparing.
            byte[] byteA_oid = new DerObjectIdentifier(oid).GetEncoded();
            bool found = false;
            foreach (dsAsn1.Asn1Row r in dttb_Asn1)
            {
                // Each OID row resets found, and the flag survives rows of other types, so in OID,
                // BOOLEAN, OCTET STRING the octet row is still returned.
                if (r.DataType == typeof(DerObjectIdentifier).Name)
                    found = r.Data.SequenceEqual(byteA_oid);
                else if (found && r.DataType.EndsWith("OctetString"))
                    return r.Data;
            }
            return null;
        }
    }
}
