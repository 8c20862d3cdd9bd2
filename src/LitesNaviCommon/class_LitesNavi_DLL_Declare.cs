/*
 * Wraps the native certificate and password-encryption functions of EnCnt.DLL and CCCom.DLL in
 * managed static methods. Each wrapper copies its string arguments into StringBuilder buffers,
 * calls one native entry point, and reads any text result back from an output buffer it allocated.
 * No wrapper lets an exception escape: failures, including a DLL that cannot be loaded, are logged
 * through class_Developer_LorviDor.Console_Write and turned into a fixed return value. The methods
 * ending in _C call EnCnt.DLL and those ending in _S call CCCom.DLL.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using VALMEVIO;

namespace LitesNaviCommon
{
    /// <summary>
    /// Holds no state; DllImport binds each native function on its first call, so a missing DLL or
    /// entry point shows up as an exception inside a wrapper's try block rather than when the class
    /// loads.
    /// </summary>
    public static class class_LitesNavi_DLL_Declare
    {
        /***********************************************************************************/

        // ■■■　Encryption(C)　■■■

        /***********************************************************************************/

        [DllImport("EnCnt.DLL")]
        private static extern int fnEnCnt_Cert_OImpoert(StringBuilder strb_CertPath, StringBuilder strb_CompanyName);



        /// <summary>
        /// Declared void, so fn_Cert_Delete has no result code to report and can only observe
        /// exceptions.
        /// </summary>
        [DllImport("EnCnt.DLL")]
        private static extern void fnEnCnt_Cert_Odelete(StringBuilder strb_CompanyName);



        [DllImport("EnCnt.DLL")]
        private static extern void fnEnCnt_Config_EncPasswd(StringBuilder strb_PlainText, StringBuilder ref_strb_Encryption);



        [DllImport("EnCnt.DLL")]
        private static extern void fnEnCnt_Config_DecPasswd(StringBuilder strb_Encryption, StringBuilder ref_strb_PlainText);


        /***********************************************************************************/

        // ■■■　Encryption (LitesNavi Client)　■■■

        /***********************************************************************************/

        [DllImport("CCCom.DLL")]
        private static extern void fnCCCom_Password_Encrypt(StringBuilder strb_PlainText, StringBuilder ref_strb_Encryption);



        [DllImport("CCCom.DLL")]
        private static extern void fnCCCom_Password_Decrypt(StringBuilder strb_Encryption, StringBuilder ref_strb_PlainText);


        /***********************************************************************************/

        // ■■■　証明書のインポート(EnCnt.dll)　■■■

        /***********************************************************************************/
        /// <summary>
        /// 証明書のインポート
        /// </summary>
        /// <param name="str_CertPath"></param>
        /// <param name="str_CompanyName"></param>
        /// <returns></returns>
        public static int int_Cert_Import(string str_CertPath, string str_CompanyName)
        {
            try
            {
                // StringBuilder(null) starts empty, so a null path or company name reaches the DLL
                // as an empty string; the native return code is passed back unchanged.
                return fnEnCnt_Cert_OImpoert(new StringBuilder(str_CertPath), new StringBuilder(str_CompanyName));
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("fn_Cert_Import", ex);

                // Any managed failure, such as DllNotFoundException, is reported with this same
                // code, so a caller cannot tell it apart from the DLL returning it.
                return -4;  // EnCnt.DLL内のエラーコード
            }
        }


        /// <summary>
        /// 証明書の削除
        /// </summary>
        /// <param name="str_CompanyName"></param>
        public static void fn_Cert_Delete(string str_CompanyName)
        {
            try
            {
                // Nothing reports whether a certificate was actually removed; only exceptions from
                // the call are caught and logged.
                fnEnCnt_Cert_Odelete(new StringBuilder(str_CompanyName));
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("fn_Cert_Delete", ex);
            }
        }


        /***********************************************************************************/

        /// <summary>
        /// パスワードを暗号化( EnCtn.dll / LitesNaviClient )
        /// </summary>
        /// <param name="str_PlainText"></param>
        public static string str_Encryption_C(string str_PlainText)
        {
            try
            {
                // The native function writes the result into this builder, so it is given a
                // capacity large enough for the result; the marshaller passes a buffer of that size.
                StringBuilder ref_strb_Encryption = new StringBuilder(1024);

                fnEnCnt_Config_EncPasswd(new StringBuilder(str_PlainText), ref_strb_Encryption);

                return ref_strb_Encryption.ToString();
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("str_Encryption_C", ex);

                // On any exception the caller gets an empty string instead of an exception.
                return "";
            }

        }


        /// <summary>
        /// パスワードを復号化( EnCtn.dll / LitesNaviClient )
        /// </summary>
        /// <param name="str_Encryption"></param>
        public static string str_Decryption_C(string str_Encryption)
        {

            try
            {
                // Uses the same 1024-character capacity as the encryption wrappers, so both
                // directions share one output limit.
                StringBuilder ref_strb_PlainText = new StringBuilder(1024);

                // Unlike str_Decryption_S, the input is neither checked for null or empty nor
                // trimmed, so null reaches the DLL as an empty buffer.
                fnEnCnt_Config_DecPasswd(new StringBuilder(str_Encryption), ref_strb_PlainText);

                return ref_strb_PlainText.ToString();
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("str_Decryption_C", ex);

                return "";
            }

        }


        /// <summary>
        /// パスワードを暗号化( CCCom.dll / LitesNavi_Service )
        /// </summary>
        /// <param name="str_PlainText"></param>
        public static string str_Encryption_S(string str_PlainText)
        {
            try
            {
                StringBuilder ref_strb_Encryption = new StringBuilder(1024);

                // Same buffer pattern as str_Encryption_C, but bound to CCCom.DLL's entry point
                // instead of EnCnt.DLL's.
                fnCCCom_Password_Encrypt(new StringBuilder(str_PlainText), ref_strb_Encryption);

                return ref_strb_Encryption.ToString();
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("str_Encryption_S", ex);

                return "";
            }

        }


        /// <summary>
        /// パスワードを復号化( CCCom.dll / LitesNavi_Service )
        /// </summary>
        /// <param name="str_Encryption"></param>
        public static string str_Decryption_S(string str_Encryption)
        {
            // Null or empty input returns null without calling the DLL, while a failed call below
            // returns an empty string, so callers can tell "nothing to decrypt" from "decryption
            // failed".
            if (string.IsNullOrEmpty(str_Encryption))
            {
                return null;
            }

            try
            {
                StringBuilder ref_strb_PlainText = new StringBuilder(1024);

                // Surrounding whitespace is removed first, e.g. "  X1  " reaches the DLL as "X1";
                // whitespace-only input passes the check above and arrives as an empty buffer.
                fnCCCom_Password_Decrypt(new StringBuilder(str_Encryption.Trim()), ref_strb_PlainText);

                return ref_strb_PlainText.ToString();
            }
            catch (Exception ex)
            {
                // エラーログ( 画面表示 )
                class_Developer_LorviDor.Console_Write("str_Decryption_S", ex);

                return "";
            }
        }


    }
}
