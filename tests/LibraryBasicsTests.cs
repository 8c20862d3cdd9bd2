/*
 * Exercises the library's basic helpers, one area per test: XML settings files and string
 * serialization, argument checks, symmetric and RSA encryption round trips, VB-style and
 * byte-width string helpers, tax and rounding arithmetic, and zip/gzip round trips. Each test
 * works in its own folder from SysIo.TempDir and checks results only through the public calls, so
 * the tests share no state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using VALMEVIO;
using VALMEVIO.PelreFen;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plain settings type for the XML tests; XmlSerializer needs its public parameterless
    /// constructor and public read-write properties.
    /// </summary>
    public class XmlSetting
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    /// <summary>V9 XML, V13 argument checks, V14 encryption, V16 strings, V17 numbers, V24 zip/gzip.</summary>
    public class LibraryBasicsTests
    {
        [Fact]
        public void Xml_SaveLoad_Serialize_AndCorruptFileIsDropped()
        {
            var path = Path.Combine(SysIo.TempDir(), "setting.xml");
            var xml = new class_XML(path, typeof(XmlSetting));
            xml.Save(new XmlSetting { Name = "自社", Count = 3 });
            var loaded = (XmlSetting)xml.Load();
            Assert.Equal("自社", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.False(xml.Save("not a setting"));   // a failed save leaves the file as it was
            Assert.Equal(3, ((XmlSetting)xml.Load()).Count);

            // str_Serialize and class_sXML.Deserialize round-trip through a string, with no file
            // involved.
            string text = new XmlSetting { Name = "a", Count = 7 }.str_Serialize();
            Assert.Equal(7, class_sXML.Deserialize<XmlSetting>(text).Count);

            // A file that is not well-formed XML makes Load return null and delete the file, so
            // the next Load starts from nothing.
            File.WriteAllText(path, "<broken");
            Assert.Null(xml.Load());
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void ArgsCheck_RejectsNullEmptyAndMissingPaths()
        {
            var check = new class_ArgsCheck("test");
            // bol_check fails on null and on an empty string but passes a non-string value such as
            // 1.
            Assert.True(check.bol_check("a", 1));
            Assert.False(check.bol_check("a", null));
            Assert.False(check.bol_check("a", ""));
            Assert.False(check.bol_string_check(""));
            Assert.False(check.bol_stringA_check(new string[0]));
            Assert.False(check.bol_File_check(Path.Combine(SysIo.TempDir(), "none.txt")));
            Assert.True(check.bol_Directory_check(SysIo.TempDir()));
        }

        [Fact]
        public void Crypt_RoundTrips_Rijndael_DES_AES_RSA()
        {
            string cipher = new class_Encrypt_FromPlainText_ToBase64("パスワード").Rijndael("key");
            Assert.Equal("パスワード", new class_Decrypt_FromByteOrBase64String_ToPlainText(cipher).Rijndael("key"));

            // DES takes an 8-byte key; the 3-byte key below makes both directions and the raw _DES
            // call return null rather than throw.
            var desKey = Encoding.ASCII.GetBytes("8bytekey");
            cipher = new class_Encrypt_FromPlainText_ToBase64("des text").DES(desKey);
            Assert.Equal("des text", new class_Decrypt_FromByteOrBase64String_ToPlainText(cipher).DES(desKey));
            Assert.Null(class_Crypt._DES(desKey, new byte[3], class_Crypt.e_ED_Type.Encrypt));
            Assert.Null(new class_Decrypt_FromByteOrBase64String_ToPlainText(cipher).DES(new byte[3]));
            Assert.Null(new class_Encrypt_FromPlainText_ToBase64("des text").DES(new byte[3]));
            // Decrypting with a different Rijndael key string also yields null rather than garbage
            // text.
            Assert.Null(new class_Decrypt_FromByteOrBase64String_ToPlainText(new class_Encrypt_FromPlainText_ToBase64("パスワード").Rijndael("key")).Rijndael("wrong"));

            // The fixed seed gives the same 16-byte AES key on every run. The return value of AES
            // is not used: the result stays in p_byteA_CryptTarget, which the decrypting object
            // then takes as its input bytes.
            var aesKey = new byte[16];
            new Random(1).NextBytes(aesKey);
            var aes = new class_Encrypt_FromPlainText_ToBase64("aes text");
            aes.AES(aesKey);
            var back = new class_Decrypt_FromByteOrBase64String_ToPlainText(aes.p_byteA_CryptTarget);
            back.AES(aesKey);
            Assert.Equal("aes text", Encoding.UTF8.GetString(back.p_byteA_CryptTarget));

            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // Encrypting needs only the public key XML; decrypting needs ToXmlString(true),
                // which also carries the private parameters.
                cipher = new class_Encrypt_FromPlainText_ToBase64("rsa text").RSA(rsa.ToXmlString(false));
                Assert.Equal("rsa text", new class_Decrypt_FromByteOrBase64String_ToPlainText(cipher).RSA(rsa.ToXmlString(true)));
            }
        }

        [Fact]
        public void Strings_VbStyle_ByteWidth_Hex()
        {
            // Mid counts from 1, so start 3 is 'c', and a length past the end stops at the end
            // instead of throwing.
            Assert.Equal("cdef", "abcdef".Mid(3, 10));
            Assert.Equal("ab", "abcdef".Left(2));
            Assert.Equal("ef", "abcdef".Right(2));
            // Widths count bytes: 'A' is one and 'あ' is two, giving 3; for the same reason
            // PadLeftB pads 'あ' to 4 bytes with two spaces.
            Assert.Equal(3, "Aあ".LengthB());
            Assert.Equal("ABC123", class_GalveVia_Aggregate.ToNarrow("ＡＢＣ１２３"));
            Assert.Equal("  あ", class_GalveVia_Aggregate.PadLeftB("あ", 4));
            Assert.Equal("0A-FF", class_GalveVia_Aggregate.ToHexString(new byte[] { 10, 255 }, "-"));
            Assert.Equal(new byte[] { 10, 255 }, class_GalveVia_Aggregate.byteA_FromHexString("0AFF"));
            // IndexLeft keeps the text up to and including the second comma. SplitAtAdd inserts
            // the separator after every 2 characters, and an empty string or a width of 0 comes
            // back unchanged.
            Assert.Equal("a,b,", "a,b,c".IndexLeft(",", 2));
            Assert.Equal("ab-cd-e", "abcde".SplitAtAdd(2, "-"));
            Assert.Equal(new[] { "", "abc" }, new[] { "".SplitAtAdd(2, "-"), "abc".SplitAtAdd(0, "-") });
        }

        [Fact]
        public void Numbers_TaxRoundingAndYen()
        {
            // 1234 × 1.10 = 1357.4; rounding mode 1 gives 1357, mode 2 gives 1358, and an unknown
            // mode such as 9 gives 0. lng_TaxOut takes 1100 back to 1000, and lng_ThisTax returns
            // the tax part, 100.
            Assert.Equal(1357, class_GalveVia_Aggregate.lng_TaxIn(1234, 0.10m, 1));
            Assert.Equal(1358, class_GalveVia_Aggregate.lng_TaxIn(1234, 0.10m, 2));
            Assert.Equal(0, class_GalveVia_Aggregate.lng_TaxIn(1234, 0.10m, 9));
            Assert.Equal(1000, class_GalveVia_Aggregate.lng_TaxOut(1100, 0.10m, 1));
            Assert.Equal(100, class_GalveVia_Aggregate.lng_ThisTax(1100, 0.10m, true));
            // Only the leading digit survives: 4567 becomes 4000, and -4567 keeps its sign.
            Assert.Equal(4000, class_GalveVia_Aggregate.lng_HeadNumberRound(4567));
            Assert.Equal(-4000, (-4567).NumericHeadNumberRound());
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // 小数点がカンマ
            // Keeping 3 significant digits of 3.14159 must give 3.14 whatever decimal separator
            // the culture uses.
            try { Assert.Equal(3.14, 3.14159.NumericHeadNumberRound(3)); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // All characters but digits and the minus sign are dropped, so '-1,234円' becomes
            // -1234. str_YenMark_Comma_Add puts the mark before the minus and groups thousands.
            Assert.Equal(-1234, class_GalveVia_Aggregate.int_NumericGet("-1,234円"));
            Assert.Equal(@"\-1,234", class_GalveVia_Aggregate.str_YenMark_Comma_Add("-1234"));
        }

        [Fact]
        public void ZipAndGzip_RoundTrip()
        {
            var dir = SysIo.TempDir();
            var src = Path.Combine(dir, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "a.txt"), "zip body");
            // zip_Compression writes the archive beside the folder, named src + ".zip".
            class_GalveVia_Aggregate.zip_Compression(src);
            Assert.True(File.Exists(src + ".zip"));
            class_GalveVia_Aggregate.zip_deCompression(src + ".zip", Path.Combine(dir, "out"));
            Assert.Equal("zip body", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));

            var file = Path.Combine(dir, "data.csv");
            File.WriteAllText(file, "gz body");
            // Deleting the original before decompressing proves that gz_deCompression recreates it
            // from data.csv.gz under the name without ".gz".
            class_GalveVia_Aggregate.gz_Compression(file);
            File.Delete(file);
            class_GalveVia_Aggregate.gz_deCompression(file + ".gz");
            Assert.Equal("gz body", File.ReadAllText(file));
        }
    }
}
