/*
 * Holds one value as both text and bytes and encrypts or decrypts it with Rijndael, DES, AES or
 * RSA, in the direction that the derived classes set in the protected field e. The static
 * underscore methods transform raw bytes; _Rijndael and _DES return null on failure, and _RSA
 * returns an empty array. The instance methods Rijndael, DES and RSA feed them p_byteA_CryptTarget
 * and store the result back through that property. When encrypting they return Base64 ciphertext;
 * when decrypting they read Base64 from p_str_CryptTarget and return the decoded text. AES stores
 * its result without returning it. RSA keys come from XML or from a certificate loaded by
 * Set_x509.
 */
namespace VALMEVIO.PelreFen
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.IO;
    using System.Windows.Forms;
    using System.Data;

    public abstract class class_Crypt
    {
        /// <summary>
        /// Text form of the value, kept in step with byteA_CryptTarget by both property setters.
        /// The byte-array constructor is the exception: it stores the Base64 of the bytes here
        /// instead of their decoding.
        /// </summary>
        private string str_CryptTarget;
        /// <summary>
        /// this.p_byte_Crypt = this.Encoding(this.p_str_Crypt, ミ??ング)
        /// </summary>
        public string p_str_CryptTarget
        {
            get
            {
                return this.str_CryptTarget;
            }
            set
            {
                this.str_CryptTarget = value;
                // Setting the text re-encodes the bytes with p_Encoding, so p_Encoding must
                // already be set; the string constructor assigns it before this setter runs.
                this.byteA_CryptTarget = this.p_Encoding.GetBytes(value);
            }
        }
        private byte[] byteA_CryptTarget;
        /// <summary>
        /// this.str_Crypt = p_byte_Crypt.ToBase64String()
        /// </summary>
        public byte[] p_byteA_CryptTarget
        {
            get
            {
                return this.byteA_CryptTarget;
            }
            set
            {
                // The bytes are decoded with p_Encoding. After an encryption the bytes are
                // ciphertext, so this text then holds ciphertext read as characters, which the
                // encrypt methods do not return.
                this.str_CryptTarget = value == null ? null : this.p_Encoding.GetString(value);
                this.byteA_CryptTarget = value;
            }
        }

        /// <summary>
        /// Direction used by the instance methods; if no derived constructor sets it, it stays at
        /// its default, Encrypt, the first enum member.
        /// </summary>
        protected e_ED_Type e;
        public Encoding p_Encoding { get; set; }

        public X509Certificate2 p_x509 { get; set; }
        /// <summary>
        /// Loads a certificate file into p_x509; when a password is given the key is loaded as
        /// exportable. Any load error is logged and returns false, and p_x509 keeps its earlier
        /// value because the assignment never runs.
        /// </summary>
        public bool Set_x509(string str_Path, string str_Pass = null)
        {
            try
            {
                if (str_Pass == null)
                {
                    this.p_x509 = new X509Certificate2(str_Path);
                }
                else
                {
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
                    this.p_x509 = new X509Certificate2(str_Path, str_Pass, X509KeyStorageFlags.Exportable);
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
                }
                return true;
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return false;
            }
        }
        /// <summary>
        /// Same as the path overload, but reads the certificate from raw bytes.
        /// </summary>
        public bool Set_x509(byte[] byteA_data, string str_Pass = null)
        {
            try
            {
                if (str_Pass == null)
                {
                    this.p_x509 = new X509Certificate2(byteA_data);
                }
                else
                {
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
                    this.p_x509 = new X509Certificate2(byteA_data, str_Pass, X509KeyStorageFlags.Exportable);
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
                }
                return true;
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return false;
            }
        }

        /// <summary>
        /// p_byte_Crypt.ToBase64String -> str_Crypt
        /// </summary>
        /// <param name="str_CryptTarget"></param>
        public class_Crypt(string str_CryptTarget, Encoding _Encoding = null)
        {
            if (_Encoding == null)
            {
                this.p_Encoding = Encoding.UTF8;
            }
            else
            {
                this.p_Encoding = _Encoding;
            }
            // Assigned through the property after the encoding is chosen, so the bytes are this
            // text encoded with p_Encoding; for example, "abc" in UTF-8 gives 3 bytes.
            this.p_str_CryptTarget = str_CryptTarget;
        }
        /// <summary>
        /// this.Encoding(str_Crypt) -> p_byte_Crypt
        /// </summary>
        /// <param name="byteA_CryptTarget"></param>
        public class_Crypt(byte[] byteA_CryptTarget, Encoding _Encoding = null)
        {
            if (_Encoding == null)
            {
                this.p_Encoding = Encoding.UTF8;
            }
            else
            {
                this.p_Encoding = _Encoding;
            }
            this.byteA_CryptTarget = byteA_CryptTarget;
            // Unlike the string constructor, the text here is the Base64 of the bytes, so the
            // decrypt paths that call FromBase64String on p_str_CryptTarget get these same bytes
            // back.
            this.str_CryptTarget = Convert.ToBase64String(byteA_CryptTarget);
        }

        public enum e_ED_Type
        {
            Encrypt,
            Decrypt
        }

        /// <summary>
        /// SQL実行で暗号を複合する際に使用
        /// </summary>
        /// <param name="byteA_CryptTarget"></param>
        /// <param name="str_Password"></param>
        /// <param name="salt"></param>
        /// <param name="IterationCount"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static byte[] _Rijndael(byte[] byteA_CryptTarget, string str_Password = null, byte[] salt = null, int IterationCount = 1000, e_ED_Type e = e_ED_Type.Decrypt)
        {
            // Defaults are a fixed built-in password and a salt made from the UTF-8 bytes of the
            // application title. Decryption only matches encryption when password, salt and
            // iteration count are all the same.
            str_Password = str_Password ?? "PASSWORD_PLACEHOLDER";
            salt = salt ?? Encoding.UTF8.GetBytes(class_Developer_LorviDor.APP_Title);

            if (byteA_CryptTarget == null)
            {
                return null;
            }

            using (RijndaelManaged cRijndael = new RijndaelManaged())
            {
                using (Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(str_Password, salt))
                {
                    rfc.IterationCount = IterationCount;
                    // PBKDF2 output is read in order: the first KeySize/8 bytes become the key and
                    // the next BlockSize/8 become the IV. With RijndaelManaged's defaults of 256
                    // and 128 bits, that is 32 key bytes and then 16 IV bytes, the same for the
                    // same inputs every time.
                    cRijndael.Key = rfc.GetBytes(cRijndael.KeySize / 8);
                    cRijndael.IV = rfc.GetBytes(cRijndael.BlockSize / 8);
                }

                ICryptoTransform Crp = null;
                if (e == e_ED_Type.Encrypt)
                    Crp = cRijndael.CreateEncryptor();
                if (e == e_ED_Type.Decrypt)
                    Crp = cRijndael.CreateDecryptor();

                try
                {
                    // With the default PKCS7 padding, output rounds up to whole 16-byte blocks (5
                    // bytes become 16, and 16 bytes become 32). A wrong key or damaged input
                    // usually fails the padding check on decryption, which is logged and turned
                    // into null.
                    return Crp.TransformFinalBlock(byteA_CryptTarget, 0, byteA_CryptTarget.Length);
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return null;
                }
            }
        }
        public string Rijndael(string str_Password = null, byte[] salt = null, int IterationCount = 1000)
        {
            if (this.e == e_ED_Type.Encrypt)
            {
                // The ciphertext replaces the stored bytes and its Base64 is returned; for
                // example, 5 plaintext bytes give one 16-byte block, which is 24 Base64
                // characters.
                this.p_byteA_CryptTarget = _Rijndael(this.p_byteA_CryptTarget, str_Password, salt, IterationCount, e);
                return Convert.ToBase64String(this.p_byteA_CryptTarget);
            }
            else if (this.e == e_ED_Type.Decrypt)
            {
                // The stored text must be Base64 ciphertext. The setter then decodes the plaintext
                // bytes with p_Encoding, and that text is returned; a failed transform leaves both
                // fields null and returns null.
                this.p_byteA_CryptTarget = Convert.FromBase64String(this.p_str_CryptTarget);
                this.p_byteA_CryptTarget = _Rijndael(this.p_byteA_CryptTarget, str_Password, salt, IterationCount, e);
                return this.p_str_CryptTarget;
            }
            return null;
        }

        public static byte[] _DES(byte[] byteA_CryptTarget, byte[] Key, e_ED_Type e)
        {
            if (byteA_CryptTarget == null)
            {
                return null;
            }
            // DES takes exactly an 8-byte key; any other length returns null without touching the
            // data.
            if (Key.Length != 8)
            {
                return null;
            }

            using (DESCryptoServiceProvider cDES = new DESCryptoServiceProvider())
            {
                cDES.Key = Key;
                // The key also serves as the IV, so decrypting needs only the same 8 bytes.
                cDES.IV = Key;

                ICryptoTransform Crp = null;
                if (e == e_ED_Type.Encrypt)
                    Crp = cDES.CreateEncryptor();
                if (e == e_ED_Type.Decrypt)
                    Crp = cDES.CreateDecryptor();

                try
                {
                    // DES works on 8-byte blocks, so with the default PKCS7 padding, 10 input
                    // bytes give 16 bytes of output.
                    return Crp.TransformFinalBlock(byteA_CryptTarget, 0, byteA_CryptTarget.Length);
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return null;
                }
            }
        }
        public string DES(byte[] Key)
        {
            if (this.e == e_ED_Type.Encrypt)
            {
                this.p_byteA_CryptTarget = _DES(this.p_byteA_CryptTarget, Key, e);
                // A null from _DES (bad key length or failed transform) is passed on as null
                // instead of Base64.
                return this.p_byteA_CryptTarget == null ? null : Convert.ToBase64String(this.p_byteA_CryptTarget);
            }
            else if (this.e == e_ED_Type.Decrypt)
            {
                // Same flow as the Rijndael decrypt branch: Base64 text goes in, and the plaintext
                // decoded with p_Encoding comes out.
                this.p_byteA_CryptTarget = Convert.FromBase64String(this.p_str_CryptTarget);
                this.p_byteA_CryptTarget = _DES(this.p_byteA_CryptTarget, Key, e);
                return this.p_str_CryptTarget;
            }
            return null;
        }

        public static byte[] _AES(byte[] byteA_CryptTarget, byte[] Key, e_ED_Type e)
        {
            byte[] encryption = null;
            if (byteA_CryptTarget == null)
            {
                return null;
            }
            using (Aes aes = Aes.Create())
            {
                // The key must be a valid AES length (16, 24 or 32 bytes); nothing in this method
                // catches exceptions, so errors reach the caller.
                aes.Key = Key;
                aes.Mode = CipherMode.CBC;
                ICryptoTransform encryptor = null;
                byte[] IV;
                if (e == e_ED_Type.Encrypt)
                {
                    // A fresh random IV on each call makes the same input encrypt differently each
                    // time, so the IV is stored in front of the output for decryption to recover.
                    aes.GenerateIV();
                    IV = aes.IV;
                    encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                // The bytes are turned into a string by the helper, and the
                                // StreamWriter writes that string as UTF-8, so the UTF-8 form of
                                // that string is what gets encrypted.
                                string str = class_GalveVia_Aggregate.str_byteA_Parse(byteA_CryptTarget, Encoding.UTF8);
                                swEncrypt.Write(str);
                            }
                            // The writer has been disposed by this point, which closes the
                            // CryptoStream and flushes the final padded block into msEncrypt.
                            encryption = msEncrypt.ToArray();
                            // Output layout is the 16-byte IV followed by the ciphertext; for
                            // example, 29 plaintext bytes pad to 32, giving 48 bytes in total.
                            byte[] cipherTextCombined = new byte[IV.Length + encryption.Length];
                            Array.Copy(IV, 0, cipherTextCombined, 0, IV.Length);
                            Array.Copy(encryption, 0, cipherTextCombined, IV.Length, encryption.Length);
                            encryption = cipherTextCombined;
                        }
                    }
                }
                if (e == e_ED_Type.Decrypt)
                {
                    // Decryption expects that layout: the first BlockSize/8 = 16 bytes are the IV
                    // and the rest is ciphertext. Input shorter than 16 bytes gives a negative
                    // array length and throws.
                    IV = new byte[aes.BlockSize / 8];
                    byte[] cipherText = new byte[byteA_CryptTarget.Length - IV.Length];
                    // This overload copies the first IV.Length bytes from index 0 into IV.
                    Array.Copy(byteA_CryptTarget, IV, IV.Length);
                    Array.Copy(byteA_CryptTarget, IV.Length, cipherText, 0, cipherText.Length);
                    aes.IV = IV;
                    encryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, encryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                string plaintext = srDecrypt.ReadToEnd();
                                // The plaintext is read as UTF-8 text and re-encoded as UTF-8
                                // bytes, so invalid UTF-8 sequences come back replaced.
                                encryption = Encoding.UTF8.GetBytes(plaintext);
                            }
                        }
                    }
                }
            }
            return encryption;
        }
        public void AES(byte[] Key)
        {
            // The result goes through the property setter, so the text field becomes those bytes
            // decoded with p_Encoding; the caller reads p_byteA_CryptTarget for the output.
            this.p_byteA_CryptTarget = _AES(this.p_byteA_CryptTarget, Key, this.e);
        }
        /// <summary>
        /// Round-trip self-test: encrypts a fixed sentence with a random 16-byte (AES-128) key,
        /// decrypts it, prints the original, the Base64 ciphertext and the result, then waits for a
        /// key press.
        /// </summary>
        static protected void AesTestMain()
        {

            try
            {
                string original = "Here is some data to encrypt!";

                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    // Create a byte array to hold the random value.
                    byte[] key = new byte[16];
                    // Fill the array with a random value.
                    rng.GetBytes(key);

                    // The 29 ASCII characters pad to 32 bytes, and adding the 16-byte IV gives 48
                    // bytes, which prints as 64 Base64 characters.
                    byte[] encrypted = EncryptStringToBytes_Aes(original, key);

                    // Decrypt the bytes to a string.
                    string roundtrip = DecryptStringFromBytes_Aes(encrypted, key);

                    //Display the original data and the decrypted data.
                    Console.WriteLine("Original:   {0}", original);
                    Console.WriteLine("Encrypted (b64-encode): {0}", Convert.ToBase64String(encrypted));
                    Console.WriteLine("Round Trip: {0}", roundtrip);

                    Console.ReadKey();
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("Error: {0}", e.Message);
            }
        }
        /// <summary>
        /// Uses the same IV-plus-ciphertext layout as the encrypt branch of _AES, but writes the
        /// given string directly as UTF-8.
        /// </summary>
        static protected byte[] EncryptStringToBytes_Aes(string plainText, byte[] Key)
        {
            byte[] encrypted;
            byte[] IV;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.GenerateIV();
                IV = aesAlg.IV;
                aesAlg.Mode = CipherMode.CBC;
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            byte[] cipherTextCombined = new byte[IV.Length + encrypted.Length];
            Array.Copy(IV, 0, cipherTextCombined, 0, IV.Length);
            Array.Copy(encrypted, 0, cipherTextCombined, IV.Length, encrypted.Length);
            return cipherTextCombined;
        }
        /// <summary>
        /// Inverse of EncryptStringToBytes_Aes: splits off the leading IV and decrypts the rest.
        /// Any failure, including a wrong key or input shorter than 16 bytes, is logged and returns
        /// null.
        /// </summary>
        static protected string DecryptStringFromBytes_Aes(byte[] cipherTextCombined, byte[] Key)
        {
            string plaintext = null;
            try
            {
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = Key;
                    byte[] IV = new byte[aesAlg.BlockSize / 8];
                    byte[] cipherText = new byte[cipherTextCombined.Length - IV.Length];
                    Array.Copy(cipherTextCombined, IV, IV.Length);
                    Array.Copy(cipherTextCombined, IV.Length, cipherText, 0, cipherText.Length);
                    aesAlg.IV = IV;
                    aesAlg.Mode = CipherMode.CBC;
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
            }
            return plaintext;
        }

        /// <summary>
        /// Loads the key from XML and uses PKCS#1 v1.5 padding (the false argument); encrypting
        /// needs the public parameters and decrypting needs the private ones. Any failure is logged
        /// and returns an empty array, not null.
        /// </summary>
        public static byte[] _RSA(byte[] byteA_CryptTarget, string str_XML_key, e_ED_Type e)
        {
            byte[] encoded = new byte[0];
            try
            {
                using (RSACryptoServiceProvider asymmetricProvider = new RSACryptoServiceProvider())
                {
                    asymmetricProvider.FromXmlString(str_XML_key);
                    if (e == e_ED_Type.Encrypt)
                    {
                        // With a 2048-bit key at most 256 − 11 = 245 bytes fit, and the ciphertext
                        // is 256 bytes; longer input fails and returns the empty array.
                        encoded = asymmetricProvider.Encrypt(byteA_CryptTarget, false);
                    }
                    if (e == e_ED_Type.Decrypt)
                    {
                        encoded = asymmetricProvider.Decrypt(byteA_CryptTarget, false);
                    }
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
            }
            return encoded;
        }
        /// <summary>
        /// セッションキーの暗号化/復号を行い、暗号を返す
        /// </summary>
        /// <returns></returns>
        public string RSA(string str_XML_key)
        {
            try
            {
                if (this.e == e_ED_Type.Encrypt)
                {
                    // A failed _RSA yields an empty array, so an empty Base64 string is returned
                    // rather than null.
                    this.p_byteA_CryptTarget = _RSA(this.p_byteA_CryptTarget, str_XML_key, this.e);
                    //この返しは複合ではないので要注意
                    return Convert.ToBase64String(this.p_byteA_CryptTarget);
                }
                else if (this.e == e_ED_Type.Decrypt)
                {
                    // Invalid Base64 is caught below and gives null. A failed _RSA leaves empty
                    // bytes, so the setter makes the text empty and an empty string is returned.
                    this.p_byteA_CryptTarget = Convert.FromBase64String(this.p_str_CryptTarget);
                    this.p_byteA_CryptTarget = _RSA(this.p_byteA_CryptTarget, str_XML_key, this.e);
                    //この返しは複合ではないので要注意
                    return this.p_str_CryptTarget;
                }
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
            }
            return null;
        }
        /// <summary>
        /// Even encryption reads PrivateKey, so the certificate must carry a private key in both
        /// directions. A missing certificate or key, or private parameters that can't be exported,
        /// is logged and returns null.
        /// </summary>
        public string RSA()
        {
            bool bol_IncludePrivateParameters;
            if (this.e == e_ED_Type.Decrypt)
            {
                bol_IncludePrivateParameters = true;
            }
            else
            {
                bol_IncludePrivateParameters = false;
            }
            try
            {
                // Only public parameters are exported for encryption; decryption also includes the
                // private parameters.
                string _XML = this.p_x509.PrivateKey.ToXmlString(bol_IncludePrivateParameters);
                return this.RSA(_XML);
            }
            catch (Exception e)
            {
                class_Developer_LorviDor.Console_Write(e);
                return null;
            }
        }

        public string RSA(string str_x509_Path, string str_x509_Password)
        {
            // The result of Set_x509 is not checked. On a load failure p_x509 keeps its earlier
            // value, which RSA() then uses, or RSA() returns null when none was ever set.
            this.Set_x509(str_x509_Path, str_x509_Password);
            return this.RSA();
        }
        public string RSA(byte[] byteA_x509, string str_x509_Password)
        {
            // Same as the path overload, with the certificate given as bytes.
            this.Set_x509(byteA_x509, str_x509_Password);
            return this.RSA();
        }
        /// <summary>
        /// Creates a new key pair at the provider's default size and returns it as XML twice:
        /// public parameters only, then including the private ones. Both strings are in the form
        /// _RSA accepts.
        /// </summary>
        static void RSA_CreateKeys(out string publicKey, out string privateKey)
        {
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();

            publicKey = rsaProvider.ToXmlString(false);
            privateKey = rsaProvider.ToXmlString(true);
        }

    }


}
