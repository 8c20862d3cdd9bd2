using System;
using System.Runtime.InteropServices;
using System.Text;
using VALMEVIO;

namespace LitesNaviCommon
{
    /*
     * RSMail.dll (RSMail の鍵管理) の宣言。C の関数は次のとおり(呼出規約は DllImport の既定、文字列は ANSI の char*:
     * Windows ではシステムの ANSI コードページ、Mono on Linux では UTF-8 で渡ります)。
     * 出力バッファ(serial / error)には終端 '\0' を含め *_size バイトまで書けます(*_size = 1024)。
     *
     *   int GetKeySerialNumber(const char *company, int customer, char *serial, int serial_size);
     *       company の鍵(customer != 0: 相手先(他社)の鍵、0: 自社の鍵)の証明書シリアル番号を
     *       16 進大文字・区切りなしで serial に書く(例 "3230303032363833")。
     *       戻り値 0 = 成功、0 以外 = 鍵が無い/失敗(serial は "")。
     *   int RSMailImportPKCS7(const char *path, const char *company, int overwrite, char *error, int error_size);
     *       path の証明書(.p7b / .der)を相手先 company の鍵として登録する。overwrite != 0 なら既存の鍵を置き換える。
     *       戻り値 0 = 成功(error は "")、0 以外 = 失敗(error に理由)。
     *   int RSMailImportPKCS12(const char *path, const char *password, char *error, int error_size);
     *       path の .p12 を password で開き、自社の鍵として登録する。戻り値 0 = 成功、0 以外 = 失敗(error に理由)。
     *   int DeleteKey(const char *company);
     *       相手先 company の鍵を削除する。戻り値 0 = 削除した、0 以外 = 失敗。
     */
    /// <summary>
    /// Every wrapper catches all exceptions and writes them to the console, so callers never see a
    /// throw. A failed load reads as a failure: "" for the serial, the exception text for the imports.
    /// </summary>
    public static class class_RSMail_DLL_Declare
    {
        private const int intC_BufferSize = 1024;

        [DllImport("RSMail.dll", EntryPoint = "GetKeySerialNumber")]
        private static extern int fnRSMail_GetKeySerialNumber(string str_Company, int int_Customer, StringBuilder ref_strb_Serial, int int_Size);

        [DllImport("RSMail.dll", EntryPoint = "RSMailImportPKCS7")]
        private static extern int fnRSMail_ImportPKCS7(string str_Path, string str_Company, int int_Overwrite, StringBuilder ref_strb_Error, int int_Size);

        [DllImport("RSMail.dll", EntryPoint = "RSMailImportPKCS12")]
        private static extern int fnRSMail_ImportPKCS12(string str_Path, string str_Password, StringBuilder ref_strb_Error, int int_Size);

        [DllImport("RSMail.dll", EntryPoint = "DeleteKey")]
        private static extern int fnRSMail_DeleteKey(string str_Company);

        /// <summary>
        /// 登録済みの鍵の証明書シリアル番号(16進大文字、区切りなし)。無い・失敗は ""。
        /// </summary>
        public static string GetKeySerialNumber(string str_CompanyName, bool bol_Customer)
        {
            try
            {
                StringBuilder ref_strb_Serial = new StringBuilder(intC_BufferSize);
                if (fnRSMail_GetKeySerialNumber(str_CompanyName, bol_Customer ? 1 : 0, ref_strb_Serial, ref_strb_Serial.Capacity) != 0)
                {
                    return "";
                }
                return ref_strb_Serial.ToString();
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("GetKeySerialNumber", ex);
                return "";
            }
        }

        /// <summary>
        /// 相手先証明書(PKCS#7 / DER)のインポート。成功は ""、失敗はその理由。
        /// </summary>
        public static string RSMailImportPKCS7(string str_CertPath, string str_CompanyName, bool bol_Overwrite = false)
        {
            try
            {
                StringBuilder ref_strb_Error = new StringBuilder(intC_BufferSize);
                if (fnRSMail_ImportPKCS7(str_CertPath, str_CompanyName, bol_Overwrite ? 1 : 0, ref_strb_Error, ref_strb_Error.Capacity) == 0)
                {
                    return "";
                }
                return ref_strb_Error.Length > 0 ? ref_strb_Error.ToString() : "RSMailImportPKCS7 failed.";
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("RSMailImportPKCS7", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// 自社鍵(PKCS#12)のインポート。成功は null、失敗はその理由。
        /// </summary>
        public static string RSMailImportPKCS12(string str_p12Path, string str_Password)
        {
            try
            {
                StringBuilder ref_strb_Error = new StringBuilder(intC_BufferSize);
                if (fnRSMail_ImportPKCS12(str_p12Path, str_Password, ref_strb_Error, ref_strb_Error.Capacity) == 0)
                {
                    return null;
                }
                return ref_strb_Error.Length > 0 ? ref_strb_Error.ToString() : "RSMailImportPKCS12 failed.";
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("RSMailImportPKCS12", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// 相手先の鍵の削除。結果は返しません(失敗はコンソールへ)。
        /// </summary>
        public static void DeleteKey(string str_CompanyName)
        {
            try
            {
                if (fnRSMail_DeleteKey(str_CompanyName) != 0)
                {
                    class_Developer_LorviDor.Console_Write("DeleteKey failed. " + str_CompanyName);
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("DeleteKey", ex);
            }
        }
    }
}
