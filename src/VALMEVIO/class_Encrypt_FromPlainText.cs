/*
 * Two thin subclasses of class_Crypt fix the direction, one encrypting and one decrypting, by
 * setting e after the base constructor has stored the value.
 */
namespace VALMEVIO
{
    using System.Text;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Windows.Forms;
    using System.Web;

    /// <summary>
    /// 『暗号化』プラットフォームを統一して扱うクラス
    /// </summary>
    public class class_Encrypt_FromPlainText_ToBase64 : PelreFen.class_Crypt
    {
        /// <summary>
        /// string str_PlainTx -> p_Str_Crp (Rijndael, Des) または p_Byte_Crp (Aes, RSA)
        /// </summary>
        /// <param name="str_PlainText"></param>
        public class_Encrypt_FromPlainText_ToBase64(string str_PlainText, Encoding _Encoding = null) : base(str_PlainText, _Encoding)
        {
            // With the string constructor, the plaintext is encoded with the chosen encoding
            // (UTF-8 by default) before any cipher sees it.
            e = e_ED_Type.Encrypt;
        }
        public class_Encrypt_FromPlainText_ToBase64(byte[] byteA_PlainText, Encoding _Encoding = null) : base(byteA_PlainText, _Encoding)
        {
            e = e_ED_Type.Encrypt;
        }
    }
    public class class_Decrypt_FromByteOrBase64String_ToPlainText : PelreFen.class_Crypt
    {
        /// <summary>
        /// string p_Str_Crp (Rijndael, Des) または p_Byte_Crp (Aes, RSA) -> str_PlainTx
        /// </summary>
        /// <param name="str_EncryptText"></param>
        public class_Decrypt_FromByteOrBase64String_ToPlainText(string str_EncryptText, Encoding _Encoding = null) : base(str_EncryptText, _Encoding)
        {
            // Rijndael, DES and RSA decrypt from the text, so a string passed here must be Base64
            // ciphertext. AES uses the bytes directly, so its IV-prefixed ciphertext goes through
            // the byte constructor.
            e = e_ED_Type.Decrypt;
        }
        public class_Decrypt_FromByteOrBase64String_ToPlainText(byte[] byteA_EncryptText, Encoding _Encoding = null) : base(byteA_EncryptText, _Encoding)
        {
            e = e_ED_Type.Decrypt;
        }
    }


}
