using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using VALMEVIO;
using static VALMEVIO.class_GalveVia_Aggregate;

namespace LitesNaviCommon
{
    /// <summary>
    /// 証明書クラス
    /// </summary>
    public class class_CINET_Cert
    {
        /// <summary>
        /// 証明書クラス - エラー内容
        /// </summary>
        public string str_Error { get; set; }

        /// <summary>
        /// 証明書クラス - スタンバイ
        /// </summary>
        public bool bol_Standby { get; set; }

        /// <summary>
        /// 証明書クラス - 証明書
        /// </summary>
        public byte[] p_byteA_cert_pkcs7 { get; set; }

        /// <summary>
        /// 証明書クラス - x509証明書
        /// </summary>
        public X509Certificate2Collection x509_cert { get; private set; }

        /// <summary>
        /// 証明書クラス - 会社名
        /// </summary>
        public string str_company_name { get; set; }

        /// <summary>
        /// 証明書クラス - 会社コード
        /// </summary>
        public string str_company_code { get; set; }

        /// <summary>
        /// 証明書クラス - メールアドレス
        /// </summary>
        public string str_mail_address { get; set; }

        /// <summary>
        /// 証明書クラス - サイズ
        /// </summary>
        public int int_publickey_size { get; set; }

        /// <summary>
        /// 証明書クラス - 電子署名に使用したアルゴリズム
        /// </summary>
        public string str_publickey_algorithm { get; set; }

        /// <summary>
        /// 証明書クラス - 法人番号
        /// </summary>
        public string str_houjin_bangou { get; set; }

        /// <summary>
        /// 証明書クラス - 権限等
        /// </summary>
        public string str_duties_authority { get; set; }

        /// <summary>
        /// 証明書クラス - 証明書発行元
        /// </summary>
        public string str_issuer { get; set; }

        /// <summary>
        /// 証明書クラス - シリアル番号
        /// </summary>
        public string str_serial_number { get; set; }

        /// <summary>
        /// 証明書クラス - サムプリント
        /// </summary>
        public string str_thumbprint { get; set; }

        /// <summary>
        /// 証明書クラス - 開始有効期間
        /// </summary>
        public DateTime dtt_valid_from { get; set; }

        /// <summary>
        /// 証明書クラス - 終了有効期間
        /// </summary>
        public DateTime dtt_valid_To { get; set; }

        /// <summary>
        /// 証明書クラス - 証明書subject
        /// </summary>
        public string str_inner_all { get; set; }

        /// <summary>
        /// 証明書クラス - 証明書issue
        /// </summary>
        public string str_issuer_all { get; set; }

        /// <summary>
        /// 証明書クラス - DB参照用
        /// </summary>
        public int int_cert_code { get; set; }

        /// <summary>
        /// 証明書クラス - 秘密鍵DB参照用
        /// </summary>
        public int int_cert_private_code { get; set; }

        /// <summary>
        /// 共通証明書クラス - ルートグループコード(DB参照用)
        /// </summary>
        public int int_root_group_code { get; set; }

        ///////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////


        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書発行局
        /// </summary>
        public string p_str_LocalDB_証明書発行機関 => bol_Standby == false ? null : str_issuer;


        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書所有者
        /// </summary>
        public string p_str_LocalDB_所有者 => bol_Standby == false ? null :
                $"{str_company_code} / {str_company_name} / {str_mail_address}";


        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書フィンガプリント
        /// </summary>
        public string p_str_LocalDB_証明書フィンガプリント => bol_Standby == false ? null : Less(str_thumbprint, 128);

        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書シリアルナンバー
        /// </summary>
        public string p_str_LocalDB_シリアルナンバー => bol_Standby == false ? null : Less(str_serial_number, 64);


        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書開始有効期限
        /// </summary>
        public string p_str_LocalDB_開始有効期限
        {
            // Returns null until fn_x509_Set has completed; after that it formats NotBefore with a
            // fixed pattern of zero-padded month and day and a 24-hour clock.
            get
            {
                if (bol_Standby == false)
                {
                    return null;
                }

                // In .NET custom formats "/" and ":" stand for the current culture's date and time
                // separators, so the text can differ under a culture that uses other separators.
                string str_fmt = "yyyy/MM/dd HH:mm:ss";

                return dtt_valid_from.ToString(str_fmt);
            }
        }

        /// <summary>
        /// 証明書クラス - LocalDB用 - 証明書終了有効期限
        /// </summary>
        public string p_str_LocalDB_終了有効期限
        {
            // Same rule as the start-date getter, but the value comes from NotAfter.
            get
            {
                if (bol_Standby == false)
                {
                    return null;
                }

                string str_fmt = "yyyy/MM/dd HH:mm:ss";

                return dtt_valid_To.ToString(str_fmt);
            }
        }


        ///////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////

        private class_LitesNavi_Cloud_SQL cls_SQL_Cloud =
              new class_LitesNavi_Cloud_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString);

        private class_SQL cls_SQL_Local =
              new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString);

        /// <summary>
        /// When true, a failed import with the HResult checked in SetUp opens frm_Cert_PW_Imput to
        /// ask for the password again. Only the file-path constructor sets it, and it does so
        /// before SetUp runs, so the setting is in force during the load.
        /// </summary>
        public bool cls_bol_p12_PW_RetryFromShow = true;

        /// <summary>
        /// The password the certificate was loaded with; the private key is stored under it.
        /// </summary>
        private string str_p12_PW;


        ///////////////////////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////////////////////////////////////



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_CINET_Cert()
        {
            // With no arguments, SetUp only resets the fields to empty strings and -1 codes and
            // returns, so bol_Standby stays false.
            fn_class_CINET_Cert_SetUp();
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_CINET_Cert(string str_cert_Path, string str_PW = null, bool bol_p12_PW_RetryFromShow = true)
        {
            // A missing file ends construction before SetUp. x509_cert stays null, the string
            // fields stay null, the three codes stay 0 rather than -1, and bol_Standby stays
            // false. bol_cert_Export reports this state through its null check.
            if (!System.IO.File.Exists(str_cert_Path))
            {
                return;
            }

            this.cls_bol_p12_PW_RetryFromShow = bol_p12_PW_RetryFromShow;

            // Only a masked placeholder is logged, never the password itself.
            if (str_PW != null)
            {
                class_Developer_LorviDor.Console_Write(
                      @"class_CINET_Cert(string, string) " +
                    "\r\n " + @"パスワード有で初期化されました。 " +
                    "\r\n " + "str_cert_Path : " + str_cert_Path +
                    "\r\n " + "str_PW        : " + "********");
            }

            // The file's bytes become the byte source. A null password takes SetUp's plain import
            // path; any other value takes the PKCS#12 path.
            fn_class_CINET_Cert_SetUp(
                byteA_Args: byteA_Load_From_BinaryFile(str_cert_Path),
                                                       str_PW: str_PW);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_CINET_Cert(byte[] _byteA_cert, string str_PW = null)
        {
            if (str_PW != null)
            {
                class_Developer_LorviDor.Console_Write(
                      @"class_CINET_Cert(byte[], string) " +
                    "\r\n " + @"パスワード有で初期化されました。 " +
                    "\r\n " + "str_PW : " + "********");
            }

            // Null or empty bytes end construction without SetUp and leave the same unset state as
            // a missing file. The password log above runs before this check.
            if (null == _byteA_cert || _byteA_cert.Length == 0)
            {
                return;
            }

            fn_class_CINET_Cert_SetUp(byteA_Args: _byteA_cert, str_PW: str_PW);
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public class_CINET_Cert(
              X509Certificate2Collection _x509_cert, string str_PW = null)
        {
            if (str_PW != null)
            {
                class_Developer_LorviDor.Console_Write(
                      @"class_CINET_Cert(X509Certificate2Collection, string) " +
                    "\r\n " + @"パスワード有で初期化されました。 " +
                    "\r\n " + "str_PW : " + "********");
            }

            // The caller's collection object itself becomes x509_cert, so imports done in SetUp
            // add to that object. A null collection with no password makes SetUp stop right after
            // its reset.
            fn_class_CINET_Cert_SetUp(x509_Args: _x509_cert, str_PW: str_PW);
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        private void fn_class_CINET_Cert_SetUp(
              byte[] byteA_Args = null,
              X509Certificate2Collection x509_Args = null, string str_PW = null)
        {
            // A fresh empty collection replaces any earlier one, so certificates from a previous
            // load are never mixed in.
            x509_cert = new X509Certificate2Collection();
            str_company_name = "";
            str_company_code = "";
            str_mail_address = "";
            int_publickey_size = 0;
            str_publickey_algorithm = "";
            str_houjin_bangou = "";
            str_duties_authority = "";
            str_issuer = "";
            str_serial_number = "";
            str_thumbprint = "";
            dtt_valid_from = new DateTime();
            dtt_valid_To = new DateTime();

            // -1 is the "no row known" value tested later, for example by int_Cert_Insert,
            // fn_Cert_private_Insert and bol_cert_Multi_Export.
            int_cert_code = -1;
            int_root_group_code = -1;
            int_cert_private_code = -1;

            // Nothing to load, so the defaults stay in place and bol_Standby stays false.
            if (byteA_Args == null && x509_Args == null && str_PW == null)
            {
                return;
            }

            try
            {
                int int_Last = 0;

                if (x509_Args != null)
                {
                    x509_cert = x509_Args;
                }

                // Without a password the data is imported as plain certificate data.
                // p_byteA_cert_pkcs7 is taken from the last certificate in the collection, which
                // is also the one fn_x509_Set reads.
                if (str_PW == null)
                {
                    if (byteA_Args != null)
                    {
                        x509_cert.Import(byteA_Args);
                    }

                    // An empty collection gives -1 here and the indexer throws, which lands in the
                    // catch below.
                    int_Last = x509_cert.Count - 1;

                    p_byteA_cert_pkcs7 = x509_cert[int_Last]
                        .Export(X509ContentType.Cert);
                }

                else
                {
                    // With a password the bytes are imported as PKCS#12 with Exportable keys.
                    // fn_Cert_private_Insert needs that flag to export the private key later.
                    if (byteA_Args != null)
                    {
                        x509_cert.Import(byteA_Args, str_PW,
                                X509KeyStorageFlags.Exportable);
                    }

                    int_Last = x509_cert.Count - 1;


                    p_byteA_cert_pkcs7 = x509_cert[int_Last]
                        .Export(X509ContentType.Cert, str_PW);

                    // Imports the collection's own Cert-format export back into the same
                    // collection, adding to it. The password is then kept for
                    // fn_Cert_private_Insert.
                    x509_cert.Import(x509_cert.Export(X509ContentType.Cert, str_PW));
                    str_p12_PW = str_PW;
                }

                // Runs only after a successful import. Any exception inside fn_x509_Set, including
                // a failing database call, also reaches the catch and leaves bol_Standby false.
                fn_x509_Set();
            }
            catch (Exception e)
            {
                // The test below is an exact match on one HResult value. Any other failure is only
                // logged and leaves the object not ready.
                class_Developer_LorviDor.Console_Write(
                      "fn_class_CINET_Cert_SetUp", e);

                // パスワードが間違っていたりするとき…。 
                if (e.HResult == -2147024810)
                {
                    class_Developer_LorviDor.Console_Write(
                          "cls_bol_p12_PW_RetryFromShow=" +
                                this.cls_bol_p12_PW_RetryFromShow.ToString()
                        );

                    // The retry repeats the password import path once with the typed password. A
                    // second failure shows an error box and gives up with bol_Standby false.
                    if (this.cls_bol_p12_PW_RetryFromShow == true)
                    {
                        using (var frm = new frm_Cert_PW_Imput())
                        {
                            frm.ShowDialog();

                            // str_Password is only set when OK is pressed with non-blank text.
                            // Closing the dialog any other way leaves it null, and the check below
                            // then ends the load silently.
                            str_PW = frm.str_Password;

                            if (string.IsNullOrWhiteSpace(str_PW))
                            {
                                return;
                            }

                            try
                            {
                                int int_Last = 0;

                                // For the collection constructor byteA_Args is null, so nothing is
                                // re-imported and the retry works on what x509_cert already holds.
                                if (byteA_Args != null)
                                {
                                    x509_cert.Import(byteA_Args, str_PW,
                                            X509KeyStorageFlags.Exportable);
                                }

                                int_Last = x509_cert.Count - 1;

                                p_byteA_cert_pkcs7 = x509_cert[int_Last]
                                    .Export(X509ContentType.Cert, str_PW);

                                x509_cert.Import(
                                        x509_cert.Export(X509ContentType.Cert, str_PW));
                                str_p12_PW = str_PW;

                                fn_x509_Set();
                            }
                            catch (Exception ex)
                            {
                                class_Developer_LorviDor.Console_Write(ex);

                                MsgBox_E("パスワードが違います。");

                                return;
                            }
                        }
                    }
                }
                else
                {
                    class_Developer_LorviDor.Console_Write(
                          "fn_class_CINET_Cert_SetUp", e);
                }
            }
        }

        /// <summary>
        /// SQL文字列リテラル用にシングルクォートをエスケープする
        /// </summary>
        private static string str_SqlEscape(string str_Value)
        {
            // Doubles each single quote for use inside a quoted SQL literal, e.g. O'Neil becomes
            // O''Neil. Null passes through unchanged as null.
            return str_Value == null ? null : str_Value.Replace("'", "''");
        }

        /// <summary>
        /// 各クラスの設定 - パブリックキー
        /// </summary>
        private void fn_x509_Set()
        {
            // Every field set here comes from the last certificate in the collection, the same one
            // p_byteA_cert_pkcs7 was exported from.
            int int_Last = x509_cert.Count - 1;

            // This field actually receives the signature algorithm's friendly name, and the branch
            // below compares against that exact text.
            str_publickey_algorithm = x509_cert[int_Last].SignatureAlgorithm.FriendlyName;

            str_inner_all = x509_cert[int_Last].Subject;
            str_issuer_all = x509_cert[int_Last].Issuer;

            // One parser reads the subject for company and mail tags; the other reads the issuer
            // for its O= tag.
            var cls_cert_tag_get = new class_cert_tag_get(str_inner_all);

            var cls_issuer_tag_get = new class_cert_tag_get(str_issuer_all);

            ////////////////////////////////////////////////////////////////////////

            str_company_code = cls_cert_tag_get.str_GetTag("OU=CompanyCode-");

            // A lookup returns null when its tag is absent, so these fields can be null even after
            // SetUp reset them to empty strings.
            str_mail_address = cls_cert_tag_get.str_GetTag("E=");

            // For sha256RSA, the company name and number come from OU= tags with CPN- and CMN-
            // prefixes, and CN= holds the authority text. Any other algorithm takes the company
            // name from CN= and leaves the number and authority as reset.
            if (str_publickey_algorithm == "sha256RSA")
            {
                str_company_name = cls_cert_tag_get.str_GetTag("OU=CPN-");

                str_houjin_bangou = cls_cert_tag_get.str_GetTag("OU=CMN-");

                str_duties_authority = cls_cert_tag_get.str_GetTag("CN=");
            }
            else
            {
                str_company_name = cls_cert_tag_get.str_GetTag("CN=");
            }

            // The issuer's O= value, together with the algorithm, is the key used to find a root
            // group in m_root_group.
            str_issuer = cls_issuer_tag_get.str_GetTag("O=");

            ////////////////////////////////////////////////////////////////////////

            int_publickey_size = x509_cert[int_Last].PublicKey.Key.KeySize;

            // The serial number read here is the value int_cert_code_Already later matches against
            // m_cert.
            str_serial_number = x509_cert[int_Last].SerialNumber;

            str_thumbprint = x509_cert[int_Last].Thumbprint;

            dtt_valid_from = x509_cert[int_Last].NotBefore;

            dtt_valid_To = x509_cert[int_Last].NotAfter;

            ////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////

            int_cert_code = int_cert_code_Already();

            // Root matching runs only when the collection holds exactly one certificate. After a
            // match it holds four: the leaf, two roots and a second copy of the leaf. Four is the
            // count fn_Cert_private_Insert requires.
            if (x509_cert.Count == 1)
            {
                try
                {
                    cls_SQL_Cloud.Init_SQL();

                    // Candidate root groups must share both the certificate's signature algorithm
                    // name and its issuer O= value; both are quote-escaped into the literals.
                    DataTable dttb_root_group_code =
                    cls_SQL_Cloud.dttb_SQL_Select(
@"
select
 root_group_code
from
 m_root_group
where
  cert_root_publickey_algorithm = '{0}'
 and
  cert_root_issuer = '{1}'
",
str_SqlEscape(str_publickey_algorithm), str_SqlEscape(str_issuer));

                    if (class_GalveVia_Aggregate.IsReady(dttb_root_group_code))
                    {
                        foreach (DataRow dr in dttb_root_group_code.Rows)
                        {

                            // Each group's root rows come back ordered by cert_root_priority, so
                            // Rows[0] is priority 0. Both Rows[0] and Rows[1] are read below, so a
                            // group with fewer than two rows throws into the outer catch and ends
                            // the search.
                            DataTable dttb_cert_root = cls_SQL_Cloud.dttb_SQL_Select(
@"
select
 cert_root_data
from
 m_cert_root
where
 root_group_code = {0}
order by
 cert_root_priority
",
dr["root_group_code"]);

                            if (class_GalveVia_Aggregate.IsReady(dttb_cert_root))
                            {
                                // asn_A wraps the priority-1 root, asn_B wraps the priority-0
                                // root, and asn_me wraps this certificate's DER bytes.
                                VALMEVIO.db.dsAsn1.Asn1DataTable
                               asn_A = class_Asn1.dttb_Asn1((byte[])dttb_cert_root.Rows[1]
                                    ["cert_root_data"]);

                                VALMEVIO.db.dsAsn1.Asn1DataTable
                               asn_B = class_Asn1.dttb_Asn1((byte[])dttb_cert_root.Rows[0]
                                    ["cert_root_data"]);

                                VALMEVIO.db.dsAsn1.Asn1DataTable
                               asn_me = class_Asn1.dttb_Asn1(this.p_byteA_cert_pkcs7);

                                string str_KeyId_B = ToHexString(
                               ((byte[])class_Asn1.GetAsn1Data(asn_B, "2.5.29.14")).ToList()
                                        .GetRange(2, 20).ToArray());

                                string str_KeyId_me = ToHexString(
                               ((byte[])class_Asn1.GetAsn1Data(asn_me, "2.5.29.35")).ToList()
                                        .GetRange(4, 20).ToArray());

                                // A match means the priority-0 root issued this certificate. The
                                // roots are added priority 1 first, then priority 0, then the
                                // leaf, so the direct issuer sits just before the leaf copy. The
                                // break ends the loop over groups at the first match.
                                if (str_KeyId_B == str_KeyId_me)
                                {
                                    int_root_group_code = (int)dr["root_group_code"];

                                    fn_AddCert(
                                         dttb_cert_root.Rows[1]["cert_root_data"],
                                         dttb_cert_root.Rows[0]["cert_root_data"],
                                         this.p_byteA_cert_pkcs7);

                                    break;
                                }

                                // Otherwise the priority-1 root is tested the same way.
                                // str_KeyId_me is recomputed from the same inputs, so it has the
                                // same value as before.
                                string str_KeyId_A = ToHexString(
                               ((byte[])class_Asn1.GetAsn1Data(asn_A, "2.5.29.14")).ToList()
                                        .GetRange(2, 20).ToArray());

                                str_KeyId_me = ToHexString(
                               ((byte[])class_Asn1.GetAsn1Data(asn_me, "2.5.29.35")).ToList()
                                        .GetRange(4, 20).ToArray());

                                if (str_KeyId_A == str_KeyId_me)
                                {
                                    int_root_group_code = (int)dr["root_group_code"];

                                    // Here the priority-1 root is the issuer, so the order is
                                    // reversed: priority 0, then priority 1, then the leaf.
                                    fn_AddCert(
                                        dttb_cert_root.Rows[0]["cert_root_data"],
                                        dttb_cert_root.Rows[1]["cert_root_data"],
                                        this.p_byteA_cert_pkcs7);

                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Lookup failures are only logged. int_root_group_code stays -1, and the load
                    // continues to the private-key check.
                    class_Developer_LorviDor.Console_Write(e);
                }
            }

            ////////////////////////////////////////////////////////////////////////
            ////////////////////////////////////////////////////////////////////////

            DataTable dttb_個数秘密鍵有 = cls_SQL_Cloud.dttb_SQL_Select(
                    "select * from m_cert_private where cert_code = {0}",
                    int_cert_code);

            // If int_cert_code is still -1, the query asks for cert_code -1. The first matching
            // row, if any, supplies int_cert_private_code.
            if (class_GalveVia_Aggregate.IsReady(dttb_個数秘密鍵有))
            {
                int_cert_private_code = (int)dttb_個数秘密鍵有.Rows[0]["cert_private_code"];
            }

            // Set only at the very end, so every LocalDB property stays null if anything above
            // throws.
            bol_Standby = true;
        }


        /// <summary>
        /// 証明書ファイルを追加する
        /// </summary>
        private void fn_AddCert(params object[] obj_Target)
        {
            // Each argument must be a byte array of certificate data. Only the first certificate
            // of each import is added, in argument order.
            foreach (var o in obj_Target)
            {
                X509Certificate2Collection c = new X509Certificate2Collection();

                c.Import((byte[])o);

                this.x509_cert.Add(c[0]);
            }
        }

        /// <summary>
        ///  各クラスの設定 - x509クラスで設定
        /// </summary>
        private void fn_x509_Set(X509Certificate2Collection x509_Args)
        {
            // Replaces the collection, then re-reads all fields and database codes from it through
            // the parameterless overload.
            x509_cert = x509_Args;

            fn_x509_Set();
        }

        /// <summary>
        /// 証明書をエクスポートする
        /// </summary>
        public bool bol_cert_Export(string str_Save_Path, enum_CertExtensionType _enum_CertExtensionType)
        {
            // x509_cert is null only when a constructor returned before SetUp, i.e. a missing file
            // or empty bytes. An empty collection passes this check.
            if (x509_cert == null)
            {
                class_Developer_LorviDor.Console_Write(@"fn_cert_Export " +
                    "\r\n " + @"電子証明書が空です。");
                return false;
            }

            // None writes PKCS#7 to the path exactly as given. Every other type appends its
            // extension unconditionally, so "out.p7b" with p7b becomes "out.p7b.p7b".
            switch (_enum_CertExtensionType)
            {
                case enum_CertExtensionType.None:
                    {
                        return Save_byteA_To_BinaryFile(
                            x509_cert.Export(X509ContentType.Pkcs7),
                                str_Save_Path);
                    }

                case enum_CertExtensionType.p7b:
                    {
                        return Save_byteA_To_BinaryFile(
                            x509_cert.Export(X509ContentType.Pkcs7),
                                str_Save_Path + ".p7b");
                    }

                case enum_CertExtensionType.p7c:
                    {
                        return Save_byteA_To_BinaryFile(
                            x509_cert.Export(X509ContentType.Pkcs7),
                                str_Save_Path + ".p7c");
                    }

                case enum_CertExtensionType.der:
                    {
                        return Save_byteA_To_BinaryFile(
                           x509_cert.Export(X509ContentType.Cert),
                               str_Save_Path + ".der");
                    }

                // SerializedStore and Pfx output are available only through this method;
                // bol_cert_Multi_Export returns false for those types.
                case enum_CertExtensionType.sst:
                    {
                        return Save_byteA_To_BinaryFile(
                           x509_cert.Export(X509ContentType.SerializedStore),
                               str_Save_Path + ".sst");
                    }

                case enum_CertExtensionType.pfx:
                    {
                        return Save_byteA_To_BinaryFile(
                           x509_cert.Export(X509ContentType.Pfx),
                               str_Save_Path + ".pfx");
                    }

                // Any enum value without a case writes nothing and reports false.
                default:
                    {
                        return false;
                    }
            }
        }


        /// <summary>
        /// 証明書をエクスポートする - + LiyesNaviルート証明書
        /// </summary>
        public bool bol_cert_Multi_Export(string str_Save_Path, enum_CertExtensionType _enum_CertExtensionType)
        {
            // str_Extension stays empty when the path already ends in the chosen extension. For
            // example, "out.der" is kept as is, while "out" becomes "out.der".
            string str_Extension = "";

            try
            {
                X509Certificate2Collection x509_After = new X509Certificate2Collection();
                // The source is this certificate's own DER bytes, not x509_cert, so roots or keys
                // held in the collection are left out of the p7c and der files.
                x509_After.Import(this.p_byteA_cert_pkcs7);

                switch (_enum_CertExtensionType)
                {
                    // ルート証明書２枚と自身の証明書のセットで返す。
                    case enum_CertExtensionType.p7b:
                        {
                            // The chain needs a known root group. -1 means fn_x509_Set found none,
                            // so nothing is written.
                            if (this.int_root_group_code == -1)
                            {
                                return false;
                            }

                            if (Path.GetExtension(str_Save_Path) != ".p7b")
                            {
                                str_Extension = ".p7b";
                            }

                            X509Certificate2Collection x509_Chain = new X509Certificate2Collection();

                            // The priority-0 root is added first, then priority 1, then this
                            // certificate. An empty result throws at Rows[0] and is caught below,
                            // which turns it into false. Here root_group_code is compared against
                            // a quoted literal.
                            DataTable dtt = cls_SQL_Cloud.dttb_SQL_Select(
                                  "select * from m_cert_root" +
                                     " where root_group_code = '{0}' and cert_root_priority = 0 ",
                                        this.int_root_group_code);

                            x509_After = new X509Certificate2Collection();
                            x509_After.Import((byte[])dtt.Rows[0]["cert_root_data"]);
                            x509_Chain.Add(x509_After[0]);

                            dtt = cls_SQL_Cloud.dttb_SQL_Select(
                                  "select * from m_cert_root" +
                                     " where root_group_code = '{0}' and cert_root_priority = 1 ",
                                        this.int_root_group_code);

                            x509_After = new X509Certificate2Collection();
                            x509_After.Import((byte[])dtt.Rows[0]["cert_root_data"]);
                            x509_Chain.Add(x509_After[0]);

                            x509_After = new X509Certificate2Collection();
                            x509_After.Import(this.p_byteA_cert_pkcs7);
                            x509_Chain.Add(x509_After[0]);

                            return Save_byteA_To_BinaryFile(
                                x509_Chain.Export(X509ContentType.Pkcs7), str_Save_Path + str_Extension);
                        }


                    // 自身の証明書のみで返す。
                    case enum_CertExtensionType.p7c:
                        {
                            if (Path.GetExtension(str_Save_Path) != ".p7c")
                            {
                                str_Extension = ".p7c";
                            }

                            // Only this certificate, wrapped as PKCS#7.
                            return Save_byteA_To_BinaryFile(
                                x509_After.Export(X509ContentType.Pkcs7), str_Save_Path + str_Extension);
                        }


                    case enum_CertExtensionType.der:
                        {
                            if (Path.GetExtension(str_Save_Path) != ".der")
                            {
                                str_Extension = ".der";
                            }

                            // Only this certificate, in DER form.
                            return Save_byteA_To_BinaryFile(
                                x509_After.Export(X509ContentType.Cert), str_Save_Path + str_Extension);
                        }

                    default:
                        {
                            return false;
                        }
                }
            }
            catch (Exception e)
            {
                // Any failure, including bad p_byteA_cert_pkcs7 bytes or missing root rows, is
                // logged and becomes false at the end.
                class_Developer_LorviDor.Console_Write(
                    "bol_cert_Multi_Export", e);
            }

            return false;
        }


        /// <summary>
        /// DB上に存在するかどうかを返す。存在しない場合は、-1が返ってくる。
        /// </summary>
        public int int_cert_code_Already(byte[] byteA_Cert = null)
        {
            // Defaults to this certificate's DER bytes, so fn_x509_Set and int_Cert_Insert both
            // check the loaded certificate. A parse failure stores its message in str_Error and
            // returns -1.
            byteA_Cert = byteA_Cert ?? this.p_byteA_cert_pkcs7;

            var x509 = new X509Certificate2Collection();

            try
            {
                x509.Import(byteA_Cert);
            }
            catch (Exception e1)
            {
                this.str_Error = e1.Message;
                class_Developer_LorviDor.Console_Write(
                    "int_cert_code_Already", e1);

                return -1;
            }

            // This local variable hides the property of the same name. It takes the last
            // certificate's serial, the same choice fn_x509_Set makes.
            string str_serial_number = x509[x509.Count - 1].SerialNumber;

            // Init_SQL comes first. Each p_str_SQL assignment after it is one fragment of the
            // statement, written in the order the query reads.
            cls_SQL_Cloud.Init_SQL();

            cls_SQL_Cloud.p_str_SQL = "select";
            cls_SQL_Cloud.p_str_SQL = " cert_code";
            cls_SQL_Cloud.p_str_SQL = "from";
            cls_SQL_Cloud.p_str_SQL = " m_cert";
            cls_SQL_Cloud.p_str_SQL = "where";
            cls_SQL_Cloud.p_str_SQL = " cert_serial_number = N'" + str_SqlEscape(str_serial_number) + "' ";

            DataTable dttb_結果SELECT =
                                cls_SQL_Cloud.dttb_SQL_Select();

            // Found means exactly one row. Zero rows, a null table or several rows for the same
            // serial all return -1.
            if (dttb_結果SELECT != null && dttb_結果SELECT.Rows.Count == 1)
            {
                return (int)dttb_結果SELECT.Rows[0]["cert_code"];
            }

            return -1;
        }


        /// <summary>
        /// Cert情報をINSERT SQLを作り、インサートする。
        /// </summary>
        public int int_Cert_Insert()
        {
            // A certificate already in m_cert is reused, and only its missing pieces are filled
            // in. A new certificate gets its m_cert row first, then its root and private-key rows
            // through int_Cert_root_Insert.
            int_cert_code = int_cert_code_Already(p_byteA_cert_pkcs7);

            if (int_cert_code != -1)
            {
                // An existing certificate with no known root group but more than one certificate
                // in its collection goes through the root insert, which returns early when there
                // are fewer than three certificates.
                if (int_root_group_code == -1 && x509_cert.Count > 1)
                {
                    return int_Cert_root_Insert();
                }

                // Otherwise only a missing private-key row is added. The cert_code is returned in
                // either case.
                if (int_cert_private_code == -1)
                {
                    fn_Cert_private_Insert();

                    return int_cert_code;
                }

                return int_cert_code;
            }

            //////////////////////////////////////////////////////////////////////////
            //////////////////////////////////////////////////////////////////////////
            //////////////////////////////////////////////////////////////////////////

            cls_SQL_Cloud.Insert_Update("cert_company_code", str_company_code, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_company_name", str_company_name, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_mail_address", str_mail_address, SqlDbType.NVarChar);
            // Numbers and dates are passed as NVarChar like the strings; only cert_data uses
            // Image, for the DER bytes.
            cls_SQL_Cloud.Insert_Update("cert_publickey_size", int_publickey_size, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_publickey_algorithm", str_publickey_algorithm, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_houjin_bangou", str_houjin_bangou, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_duties_authority", str_duties_authority, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_issuer", str_issuer, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_serial_number", str_serial_number, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_thumbprint", str_thumbprint, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_valid_from", dtt_valid_from, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_valid_to", dtt_valid_To, SqlDbType.NVarChar);
            cls_SQL_Cloud.Insert_Update("cert_data", p_byteA_cert_pkcs7, SqlDbType.Image);

            // On failure -1 is returned and int_cert_code stays at the -1 from the lookup above.
            if (!cls_SQL_Cloud.Insert_Update_from("m_cert"))
            {
                class_Developer_LorviDor.Console_Write("int_Cert_Insert : m_cert " +
                    "\r\n" + "\r\n " + "登録できませんでした。");

                return -1;
            }

            // The new row's cert_code is read from cls_dttb_Result, the table the helper holds
            // after the insert.
            int_cert_code = (int)cls_SQL_Cloud.cls_dttb_Result.Rows[0]["cert_code"];

            return int_Cert_root_Insert();
        }

        /// <summary>
        /// Cert情報を最新の形に保つ。
        /// </summary>
        private int int_Cert_root_Insert()
        {
            // Fewer than three certificates means there is no root pair to record. The cert_code
            // is returned as is, and no private-key insert is tried.
            if (x509_cert.Count < 3)
            {
                return this.int_cert_code;
            }

            cls_SQL_Cloud.Init_SQL();

            cls_SQL_Cloud.p_str_SQL = "select";
            cls_SQL_Cloud.p_str_SQL = " root_group_code";
            cls_SQL_Cloud.p_str_SQL = "from";
            cls_SQL_Cloud.p_str_SQL = " m_root_group";
            cls_SQL_Cloud.p_str_SQL = "where";
            // An existing root group is found by the full issuer string of x509_cert[0]. The first
            // two entries of the collection are treated as the root pair.
            cls_SQL_Cloud.p_str_SQL = " cert_root_issuer_all = '" +
                                        str_SqlEscape(x509_cert[0].Issuer) + "'";

            DataTable dttb = cls_SQL_Cloud.dttb_SQL_Select();

            // Only an unknown issuer creates a root group and its two m_cert_root rows; a known
            // issuer skips straight to the fix-up below.
            if (dttb.Rows.Count == 0)
            {
                cls_SQL_Cloud.Insert_Update("cert_root_publickey_algorithm", x509_cert[0].SignatureAlgorithm.FriendlyName, SqlDbType.NVarChar);
                cls_SQL_Cloud.Insert_Update("cert_root_issuer",
                    class_cert_tag_get.str_GetTag(x509_cert[0].Issuer, "O="), SqlDbType.NVarChar);
                cls_SQL_Cloud.Insert_Update("cert_root_issuer_all", x509_cert[0].Issuer, SqlDbType.NVarChar);

                cls_SQL_Cloud.Insert_Update_from("m_root_group");

                // This local variable hides the property, so this path never sets the property.
                // The new group's code is used only for the root rows.
                int int_root_group_code = (int)cls_SQL_Cloud.cls_dttb_Result.Rows[0]["root_group_code"];

                // Pass 0 stores x509_cert[0] as priority 0 and pass 1 stores x509_cert[1] as
                // priority 1. fn_x509_Set and bol_cert_Multi_Export read the rows back in that
                // priority order.
                for (int i = 0; i < 2; i++)
                {
                    cls_SQL_Cloud.Insert_Update("root_group_code", int_root_group_code, SqlDbType.NVarChar);
                    cls_SQL_Cloud.Insert_Update("cert_root_priority", i, SqlDbType.NVarChar);
                    cls_SQL_Cloud.Insert_Update("cert_root_thumbprint", x509_cert[i].Thumbprint, SqlDbType.NVarChar);
                    cls_SQL_Cloud.Insert_Update("cert_root_valid_from", x509_cert[i].NotBefore, SqlDbType.NVarChar);
                    cls_SQL_Cloud.Insert_Update("cert_root_valid_to", x509_cert[i].NotAfter, SqlDbType.NVarChar);
                    cls_SQL_Cloud.Insert_Update(
                        "cert_root_data", x509_cert[i].Export(X509ContentType.Cert), SqlDbType.Image);

                    // A failed root row shows an error box and returns -1 at once, so neither the
                    // fix-up nor the private-key insert runs. The priority-0 row may already have
                    // been written.
                    if (!cls_SQL_Cloud.Insert_Update_from("m_cert_root"))
                    {
                        MsgBox_E("登録できませんでした。");

                        return -1;
                    }
                }
            }


            // The fix-up fills root_group_code on m_cert rows that lack it; the private key is
            // stored after that.
            fn_cert_root_code_NullCheck();
            fn_Cert_private_Insert();

            return this.int_cert_code;
        }

        /// <summary>
        /// Cert情報にInsert
        /// </summary>
        private void fn_Cert_private_Insert()
        {
            // Runs only with exactly four certificates and no private-key row yet. The first
            // certificate in the collection that carries a private key is the one stored.
            if (x509_cert.Count == 4 && int_cert_private_code == -1)
            {
                int int_秘密ごっこ = -1;

                for (int i = 0; i < x509_cert.Count; i++)
                {
                    if (x509_cert[i].PrivateKey != null)
                    {
                        int_秘密ごっこ = i;
                        break;
                    }
                }

                if (int_秘密ごっこ >= 0)
                {
                    // cert_code links the private-key row back to its m_cert row.
                    cls_SQL_Cloud.Insert_Update("cert_code", int_cert_code, SqlDbType.Int);
                    // Exported as PKCS#12 under the load password, so the private key is stored
                    // with the certificate.
                    cls_SQL_Cloud.Insert_Update("cert_private_data",
                        x509_cert[int_秘密ごっこ].Export(X509ContentType.Pkcs12, str_p12_PW), SqlDbType.Image);

                    cls_SQL_Cloud.Insert_Update_from("m_cert_private");
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// NULLチェック...。色んな顔あり。
        /// </summary>
        private void fn_cert_root_code_NullCheck()
        {
            // A leading SQL comment line names the method that built the statement.
            cls_SQL_Cloud.p_str_SQL = "-- fn_cert_root_code_NullCheck --";

            cls_SQL_Cloud.p_str_SQL = "select";
            cls_SQL_Cloud.p_str_SQL = " cert_code,";
            cls_SQL_Cloud.p_str_SQL = " cert_publickey_algorithm,";
            cls_SQL_Cloud.p_str_SQL = " cert_issuer ";
            cls_SQL_Cloud.p_str_SQL = "from";
            cls_SQL_Cloud.p_str_SQL = " m_cert ";
            cls_SQL_Cloud.p_str_SQL = "where";
            // Selects every m_cert row without a root group, not just this certificate's row.
            cls_SQL_Cloud.p_str_SQL = " root_group_code is NULL";

            DataTable dttb = cls_SQL_Cloud.dttb_SQL_Select();

            // Each such row is matched to a root group by its signature algorithm name and issuer
            // O= value, the same pair fn_x509_Set uses. The first matching group is written back.
            for (int i = 0; i < dttb.Rows.Count; i++)
            {
                cls_SQL_Cloud.p_str_SQL = "-- fn_cert_root_code_NullCheck --";

                cls_SQL_Cloud.p_str_SQL = "select";
                cls_SQL_Cloud.p_str_SQL = " root_group_code";
                cls_SQL_Cloud.p_str_SQL = "from";
                cls_SQL_Cloud.p_str_SQL = " m_root_group";
                cls_SQL_Cloud.p_str_SQL = "where";
                cls_SQL_Cloud.p_str_SQL = "  cert_root_publickey_algorithm = N'" +
                                            str_SqlEscape(dttb.Rows[i]["cert_publickey_algorithm"].ToString()) + "'";
                cls_SQL_Cloud.p_str_SQL = " and";
                cls_SQL_Cloud.p_str_SQL = "  cert_root_issuer = N'" +
                                            str_SqlEscape(dttb.Rows[i]["cert_issuer"].ToString()) + "'";

                var dttb_root_group_code = cls_SQL_Cloud.dttb_SQL_Select();

                if (dttb_root_group_code.Rows.Count > 0)
                {
                    cls_SQL_Cloud.Insert_Update("root_group_code",
                        dttb_root_group_code.Rows[0]["root_group_code"], SqlDbType.NVarChar);

                    // The condition string limits the write to the row with this cert_code, so
                    // only that row gets the root_group_code.
                    cls_SQL_Cloud.Insert_Update_from("m_cert", "cert_code = '" + dttb.Rows[i]["cert_code"].ToString() + "'");
                }
            }
        }
        #region ファイル参照クラス

        /// <summary>
        ///シリアル番号から記号・空白・アルゴリズム名を取り除き、大文字にして返す。
        ///</summary>
        public static string GetCertString(string cert_serial_number)
        {
            // Null input gives an empty string rather than null.
            if (cert_serial_number != null)
            {
                // For example, "01:ab:cd" loses its colons and becomes "01ABCD" after
                // upper-casing. Full-width spaces and colons are removed as well as half-width
                // ones.
                return (class_GalveVia_Aggregate.Delete(cert_serial_number, "sha1RSA", "sha256RSA", "(", ")",
                    " ", "　", @":", "：", "-")).ToUpper();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        ///RSMailCert.def からシリアル番号と一致する証明書ファイル名を抜き取る。
        ///</summary>
        public static string str_der_FileName(string str_serial_number)
        {
            class_ArgsCheck cls_ArgsCheck =
                new class_ArgsCheck("str_der_FileName");

            // A serial rejected by bol_string_check returns null before the file is opened.
            if (!cls_ArgsCheck.bol_string_check(str_serial_number))
            {
                return null;
            }

            // Without the definition file there is nothing to search, so the result is null.
            if (!File.Exists(class_Path_And_Name.Def.RSMailCert))
            {
                return null;
            }

            string All;

            try
            {
                using (StreamReader sr = new StreamReader(
                    class_Path_And_Name.Def.RSMailCert,
                    Encoding.GetEncoding("Shift_JIS")))
                {
                    // The whole file is upper-cased so the search below ignores case. As a result,
                    // the returned file name is also upper-case.
                    All = sr.ReadToEnd().ToUpper();
                }
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(
                    "str_der_FileName", e);

                // A read failure is logged and gives null.
                return null;
            }

            // Normalises the serial to bare upper-case hex before colons are put back every two
            // characters.
            str_serial_number = GetCertString(str_serial_number);

            var sb = new StringBuilder();

            int count = 0;

            // For example, "01ABCD" builds "01:AB:CD:". Right_Delete is then given 1 for the
            // trailing colon, producing the form used in the file.
            foreach (var c in str_serial_number)
            {
                sb.Append(c);

                count++;

                if (count == 2)
                {
                    sb.Append(':');

                    count = 0;
                }
            }

            str_serial_number = (class_GalveVia_Aggregate.Right_Delete(sb.ToString(), 1));


            // A serial that is empty after normalisation is logged and gives null.
            if (str_serial_number != "")
            {
                // The key expects the serial's line to be followed directly by a line starting
                // with File=. After upper-casing it reads, for example, "01:AB:CD\r\nFILE=".
                string str_SearchKey =
                       str_serial_number + "\r\nFile=";

                // Only the first occurrence in the file is used.
                int num = All.IndexOf(str_SearchKey.ToUpper());

                if (num >= 0)
                {
                    // Mid takes the text after the key. Right_Delete is then given the count of
                    // characters from the first CRLF to the end, so only the rest of that line
                    // remains as the file name.
                    All = class_GalveVia_Aggregate.Mid(All, num + str_SearchKey.Length + 1);

                    All = class_GalveVia_Aggregate.Right_Delete(All, (All.Length - All.IndexOf("\r\n")));


                    class_Developer_LorviDor.Console_Write(
                        @"list_str_der_FileName " +
                            "\r\n " + @"str_RSMailCert : " + All);

                    return All;
                }
                else
                {
                    // Not found: the formatted serial is logged and the method falls through to
                    // null.
                    class_Developer_LorviDor.Console_Write(
                        @"list_str_der_FileName " +
                            "\r\n " + @"str_serial_number : " + str_serial_number +
                                   "\r\n " + @"KEYMANAGE ( RSMailCert.def ) 内に存在しない模様。");
                }
            }
            else
            {
                class_Developer_LorviDor.Console_Write(
                    "list_str_der_FileName" +
                        "\r\n" + "str_RSMailCert : 取得できず。");
            }

            return null;
        }



        #endregion

        /// <summary>
        /// クラス - 証明書からタグを取得するクラス
        /// </summary>
        private class class_cert_tag_get
        {
            /// <summary>
            /// 証明書からのString
            /// </summary>
            public string p_str_Target { get; set; }

            /// <summary>
            /// セパレータ分けしたやつの配列
            /// </summary>
            public List<string> p_strL_Target { get; set; }

            /// <summary>
            /// クラス - 証明書からタグを取得するクラス
            /// </summary>
            public class_cert_tag_get(string str_Target)
            {
                // str_Fragment carries a comma-split piece that has no "=" so it can be joined
                // back onto the tag it belongs to.
                string str_Fragment = "";

                this.p_strL_Target = new List<string>();

                // Parts are walked from last to first. A piece without "=" is held and appended to
                // the next tag met, which is the one before it in the original string. Example:
                // "CN=A, OU=CPN-X, Y, O=Z" gives CN=A, OU=CPN-X Y, O=Z, with the comma inside the
                // value dropped.
                foreach (string str in str_Target.Split(',').Reverse())
                {
                    string strWk = str.Trim();

                    if (strWk.IndexOf("=") >= 0)
                    {
                        if (str_Fragment != "")
                        {
                            strWk += str_Fragment; str_Fragment = "";
                        }

                        // Inserting at index 0 while walking backwards restores the original
                        // order. Double quotes are stripped from each element.
                        this.p_strL_Target.Insert(0, strWk.Replace("\"", ""));
                    }
                    else
                    {
                        str_Fragment = str;
                    }
                }
            }

            /// <summary>
            /// p_strL_Targetの要素と一致するテキストを抜き出す。一致するもの1つ目返す。
            /// </summary>
            public string str_GetTag(string str_Key)
            {
                // A key matches anywhere inside an element, not only at its start, and the first
                // element in subject order wins. The key is then removed wherever it occurs in
                // that element; e.g. OU=CPN- on "OU=CPN-X Y" returns "X Y".
                foreach (string str in this.p_strL_Target)
                {
                    if (str.IndexOf(str_Key) >= 0)
                    {
                        return str.Replace(str_Key, "");
                    }
                }

                // Null when no element contains the key.
                return null;
            }

            /// <summary>
            /// p_strL_Targetの要素と一致するテキストを抜き出す。一致するもの1つ目返す。
            /// </summary>
            public static string str_GetTag(string str_Target, string str_Key)
            {
                // One-shot form for when only a single tag is needed, such as the root issuer's O=
                // value in int_Cert_root_Insert.
                var cls_tag_get = new class_cert_tag_get(str_Target);

                return cls_tag_get.str_GetTag(str_Key);
            }
        }

        /// <summary>
        /// 電子証明書Export種別...予定。
        /// </summary>
        public enum enum_CertExtensionType
        {
            /// <summary>
            /// In bol_cert_Export, writes PKCS#7 with no extension added. bol_cert_Multi_Export
            /// returns false for it.
            /// </summary>
            None,
            /// <summary>
            /// In bol_cert_Multi_Export, writes both roots plus this certificate as one PKCS#7
            /// file.
            /// </summary>
            p7b,
            /// <summary>
            /// In bol_cert_Multi_Export, writes only this certificate as PKCS#7.
            /// </summary>
            p7c,
            /// <summary>
            /// Writes a single DER certificate.
            /// </summary>
            der,
            /// <summary>
            /// Handled only by bol_cert_Export, as a serialized store.
            /// </summary>
            sst,
            /// <summary>
            /// Handled only by bol_cert_Export, exported without a password argument.
            /// </summary>
            pfx
        }
        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// PW用フォーム
        /// </summary>
        public class frm_Cert_PW_Imput : Form
        {
            /// <summary>
            /// パスワードの入力が確定されたかどうか。
            /// </summary>
            public bool p_bol_ok { get; set; }

            /// <summary>
            /// 入力されたパスワード。
            /// </summary>
            public string str_Password { get; set; }

            /// <summary>
            /// 画面の呼び出し
            /// </summary>
            public frm_Cert_PW_Imput()
            {
                // Kept out of the taskbar, with no maximise or minimise box, and centred on
                // screen. This is the constructor SetUp uses.
                this.ShowInTaskbar = false;
                this.MaximizeBox = false;
                this.MinimizeBox = false;

                this.StartPosition = FormStartPosition.CenterScreen;

                InitializeComponent();

                // Minimum and maximum size are pinned to the size InitializeComponent set, so the
                // window can't be resized.
                this.MinimumSize = this.Size;
                this.MaximumSize = this.Size;
            }

            /// <summary>
            /// 画面の呼び出し...向こうのForm風。
            /// </summary>
            public frm_Cert_PW_Imput(Form frm_Main)
            {
                this.ShowInTaskbar = false;
                this.MaximizeBox = false;
                this.MinimizeBox = false;

                InitializeComponent();

                this.MinimumSize = this.Size;
                this.MaximumSize = this.Size;

                // Centring relative to frm_Main is done by the helper after the size has been
                // fixed.
                VALMEVIO.class_From_Control_DefaultSettings.SubForm_CenterPosition(frm_Main, this);
            }


            /// <summary>
            /// 画面表示時
            /// </summary>
            private void frm_Cert_PW_Imput_Shown(object sender, EventArgs e)
            {
                // TopMost is set once the form is shown so the prompt stays above other windows.
                // Focus goes to the password box so typing can start at once.
                this.TopMost = true;

                this.Update();

                this.txt_Password.Focus();
            }


            /// <summary>
            /// OKのクリック
            /// </summary>
            private void btn_ok_Click(object sender, EventArgs e)
            {
                // Blank or whitespace-only input is refused with a warning and the dialog stays
                // open. Only non-blank input sets p_bol_ok and str_Password before closing.
                if (string.IsNullOrWhiteSpace(this.txt_Password.Text))
                {
                    MsgBox_W("パスワードが空欄または空白のみです。");
                    this.txt_Password.Focus();

                    return;
                }

                p_bol_ok = true;
                str_Password = this.txt_Password.Text;

                Close();
            }

            /// <summary>
            /// マスク解除のクリック
            /// </summary>
            private void btn_PW_mask_Click(object sender, EventArgs e)
            {
                // "\0" removes the mask so the text shows plainly; pressing again restores "*".
                if (this.txt_Password.PasswordChar == '*')
                {
                    this.txt_Password.PasswordChar = '\0';
                }
                else
                {
                    this.txt_Password.PasswordChar = '*';
                }
            }


            /// <summary>
            /// 全選択にするための仕様
            /// </summary>
            private void btn_PW_mask_KeyDown(object sender, KeyEventArgs e)
            {
                // This handler is wired to the password TextBox's KeyDown, so sender is that box.
                // Ctrl+A selects all its text, and Enter acts like pressing OK.
                if (e.KeyCode == Keys.A && e.Control)
                {
                    (sender as TextBox).SelectAll();
                }

                if (e.KeyCode == Keys.Return)
                {
                    this.btn_ok.PerformClick();
                }
            }


            ///////////////////////////////////////////////////////////////////////
            ///////////////////////////////////////////////////////////////////////
            ///////////////////////////////////////////////////////////////////////

            /// <summary>
            /// 使用中のリソースを破棄する
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                // Disposes the component container if one exists, then lets the base Form release
                // the rest.
                if (disposing && components != null)
                {
                    components.Dispose();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Builds the single-row layout by hand: mask toggle, masked password box and OK
            /// button, with tab order 0 to 2. It also hooks up the Click, KeyDown and Shown
            /// handlers.
            /// </summary>
            private void InitializeComponent()
            {
                ComponentResourceManager resources =
                     new ComponentResourceManager(typeof(frm_Cert_PW_Imput));
                this.btn_ok = new Button();
                this.txt_Password = new TextBox();
                this.btn_PW_mask = new Button();
                this.SuspendLayout();

                this.btn_PW_mask.Font = new System.Drawing.Font("MS UI Gothic", 8F);
                this.btn_PW_mask.Location = new System.Drawing.Point(12, 10);
                this.btn_PW_mask.Name = "btn_PW_mask";
                this.btn_PW_mask.Size = new System.Drawing.Size(45, 19);
                this.btn_PW_mask.TabIndex = 0;
                this.btn_PW_mask.Text = "表示";
                this.btn_PW_mask.UseVisualStyleBackColor = true;

                this.btn_PW_mask.Click += new EventHandler(btn_PW_mask_Click);


                this.txt_Password.Location = new System.Drawing.Point(63, 10);
                this.txt_Password.Name = "txt_Password";
                this.txt_Password.PasswordChar = '*';
                this.txt_Password.Size = new System.Drawing.Size(159, 19);
                this.txt_Password.TabIndex = 1;

                this.txt_Password.KeyDown += new KeyEventHandler(btn_PW_mask_KeyDown);


                this.btn_ok.Font = new System.Drawing.Font("MS UI Gothic", 8F);
                this.btn_ok.Location = new System.Drawing.Point(228, 10);
                this.btn_ok.Name = "btn_ok";
                this.btn_ok.Size = new System.Drawing.Size(42, 19);
                this.btn_ok.TabIndex = 2;
                this.btn_ok.Text = "OK";
                this.btn_ok.UseVisualStyleBackColor = true;
                this.btn_ok.Click += new EventHandler(this.btn_ok_Click);

                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
                this.AutoScaleMode = AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(280, 37);
                this.Controls.Add(this.btn_PW_mask);
                this.Controls.Add(this.txt_Password);
                this.Controls.Add(this.btn_ok);
                this.FormBorderStyle = FormBorderStyle.FixedToolWindow;

                this.Name = "frm_Cert_PW_Imput";
                this.Text = "電子証明書　パスワード入力";

                this.Shown += new System.EventHandler(this.frm_Cert_PW_Imput_Shown);
                this.ResumeLayout(false);
                this.PerformLayout();
            }

            /// <summary>
            /// リソースファイルを使用しているコンポーネントの一覧
            /// </summary>
            private System.ComponentModel.IContainer components;

            /// <summary>
            /// OKボタン
            /// </summary>
            private Button btn_ok;

            /// <summary>
            /// パスワードを入力させるテキストボックス
            /// </summary>
            private TextBox txt_Password;

            /// <summary>
            /// マスク解除ボタン
            /// </summary>
            private Button btn_PW_mask;
        }
    }

    /////////////////////////////////////////////////////////////////////////////
}
