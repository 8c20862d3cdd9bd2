/*
 * Tests CII message parsing and the CINET mail path. A hand-built CII byte stream, made of a
 * header, two 251-byte message blocks and a trailer, is fed by reflection to the internal
 * class_CII_Format, whose public fields and GetCMN_Artifact table are then read back. The tag and
 * info-division tables are checked as shipped and again after being rebuilt from TSV files on a
 * redirected desktop folder. The mail test builds an S/MIME signed-and-encrypted message with the
 * openssl command line, runs it through class_CINET and inspects the files and log it leaves
 * behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VALMEVIO;
using Xunit;

namespace Tests
{
    /// <summary>V6 CINET mail to CII data, V7 CII format and tag tables.</summary>
    public class LibraryCiiTests
    {
        /// <summary>
        /// class_CII_Format is looked up by name at run time in the assembly of class_CINET; Field
        /// reads its fields the same way.
        /// </summary>
        static readonly Type CiiFormat = typeof(class_CINET).Assembly.GetType("VALMEVIO.class_CII_Format");

        static byte[] A(string s) { return Encoding.ASCII.GetBytes(s); }

        /// <summary>
        /// Builds one item as a tag byte, a one-byte length and then the value, so each value must
        /// stay under 256 bytes.
        /// </summary>
        static byte[] Item(int tag, byte[] v) { return new[] { (byte)tag, (byte)v.Length }.Concat(v).ToArray(); }

        /// <summary>Header, two message blocks (each led by its 分割区分 byte) and trailer, 251 bytes each.</summary>
        static byte[] CiiData()
        {
            // The ISO-2022-JP bytes begin and end with three-byte escape sequences, which Skip(3)
            // and Take(Length - 6) strip.
            var jis = Encoding.GetEncoding(50220).GetBytes("取引先");
            var msg = new List<byte>(A("D00001")) { 0x00, 0x50 };
            msg.AddRange(Item(1, A("0101")));
            msg.AddRange(Item(4, jis.Skip(3).Take(jis.Length - 6).ToArray()));   // K: JIS without escapes
            msg.AddRange(Item(5, Encoding.GetEncoding(932).GetBytes("摘要ｱ")));   // M: Shift_JIS
            // The running count before this item is 8 for the message head, 6 for tag 1, 8 for tag
            // 4 and 7 for tag 5, so 29. This 232-byte item ends at byte 261, which is past the
            // 250-byte first block.
            msg.AddRange(Item(2, A(new string('9', 230))));                       // runs over the block edge
            // Going by the expected rows below, the items after 0xFA and after 0xFB come out as
            // the first and second occurrence of tags 6 and 7.
            msg.AddRange(new byte[] { 0xFA, (byte)'1' });
            msg.AddRange(Item(6, A("0001"))); msg.AddRange(Item(7, A("100")));
            msg.Add(0xFB);
            msg.AddRange(Item(6, A("0002"))); msg.AddRange(Item(7, A("200")));
            msg.AddRange(new byte[] { 0xFC, 0xF0, 0x01, 0x2C, 2, (byte)'a', (byte)'b', 0xFE });   // 2-byte tag 300
            // Space bytes fill the message out to exactly 500 bytes, so it splits into two
            // 250-byte blocks.
            msg.AddRange(Enumerable.Repeat((byte)0x20, 500 - msg.Count));
            // The header text is padded to 95 characters, then the four-character info division
            // 0101 and 152 spaces are added: 95 + 4 + 152 = 251 bytes. Each message block is a 'B'
            // plus 250 bytes, and the trailer is padded to 251, which gives four 251-byte blocks.
            var all = new List<byte>(A("1H0VAN000000001SNDCTR000001SENDER000001VAN000000002RCVCTR000001RECEIVER0001CIIP0115".PadRight(95) + "0101").Concat(A(new string(' ', 152))));
            all.Add((byte)'B'); all.AddRange(msg.Take(250));
            all.Add((byte)'B'); all.AddRange(msg.Skip(250));
            all.AddRange(A("1T00001".PadRight(251, '0')));
            return all.ToArray();
        }

        static T Field<T>(object cx, string name) { return (T)CiiFormat.GetField(name).GetValue(cx); }

        [Fact]
        public void CiiFormat_SplitsHeaderMessageTrailer_WithSingleAndTwoByteTags()
        {
            // Activator passes the bytes and a subject string to the constructor; any exception it
            // throws arrives wrapped in TargetInvocationException, which the last assertion
            // unwraps.
            var cx = Activator.CreateInstance(CiiFormat, CiiData(), "件名");
            Assert.Equal(4, Field<List<byte[]>>(cx, "CII_251_List").Count);

            var mgh = Field<DataTable>(cx, "dttb_MGH");
            Assert.Equal(29, mgh.Rows.Count);
            Assert.Equal("SENDER000001", mgh.Select("Name='発信者コード'")[0]["value8bit"]);
            Assert.Equal("0101", mgh.Select("Name='情報区分'")[0]["value8bit"]);
            var mgt = Field<DataTable>(cx, "dttb_MGT");
            Assert.Equal("00001", mgt.Select("Name='最終シーケンス番号'")[0]["value8bit"]);
            Assert.Equal(34, Field<DataTable>(cx, "dttb_MGJ").Rows.Count);

            // GetCMN_Artifact flattens the items into rows whose view reads '[tag]name=value'. Tag
            // 4 is decoded from JIS and tag 5 from Shift_JIS, tag 2 is joined back across the
            // block edge, and the two-byte tag 300 comes out under 不明.
            var cmn = (DataTable)CiiFormat.GetMethod("GetCMN_Artifact").Invoke(cx, null);
            Assert.Equal(new[] {
                "[1]情報区分コード=0101", "[4]取引先名称=取引先", "[5]摘要=摘要ｱ", "[2]データ処理No.=" + new string('9', 230),
                "[6][1回目]明細行番号=0001", "[7][1回目]明細金額=100", "[6][2回目]明細行番号=0002", "[7][2回目]明細金額=200", "[300]不明=ab" },
                cmn.AsEnumerable().Select(r => r.Field<string>("view")));
            // Row 4, the first repeated tag 6, carries MultiLevel "1".
            Assert.Equal("1", cmn.Rows[4]["MultiLevel"]);
            Assert.EndsWith("\t[300]不明=ab", class_GalveVia_Aggregate.GetTsv(cmn));
            Assert.Contains("| 取引先名称", class_GalveVia_Aggregate.GetMsv(cmn));

            // 502 バイト未満は記録して例外を返す
            Assert.IsType<ArgumentOutOfRangeException>(Assert.Throws<System.Reflection.TargetInvocationException>(() => Activator.CreateInstance(CiiFormat, new byte[300], null)).InnerException);
        }

        [Fact]
        public void CiiTables_InfoDivisionLookup_AndBuildFromDesktopTsv()
        {
            // The shipped tables hold 7 tags and 14 info divisions. str_x2_ToName accepts '01-01'
            // with a hyphen and returns null for an unknown code.
            Assert.Equal(7, class_CII.dttb_Get_CINET_TagList().Rows.Count);
            Assert.Equal(14, class_CII.dttb_Get_x2_InfoDivision().Rows.Count);
            Assert.Equal("見積依頼", class_CINET.str_x2_ToName("01-01"));
            Assert.Null(class_CINET.str_x2_ToName("9999"));
            Assert.Equal("1", class_CINET.str_x2_ToSubSet("0201"));

            var desk = SysIo.TempDir();
            // The desktop folder is redirected to a temp folder through XDG_DESKTOP_DIR, and the
            // variable is restored in finally so that later tests see the old value.
            var old = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desk);
            try
            {
                var sjis = Encoding.GetEncoding(932);
                // Both TSV files are written in Shift_JIS. In the second tag row the seventh
                // column, 99, is read back as MultiMax, and in the info-division row the third
                // column, 10, becomes Tag.
                File.WriteAllText(Path.Combine(desk, "tag.tsv"), "10\t発注者名\tK\t40\t0\t20\t0\t\tK\r\n11\t数量\t9\t7\t2\t7\t99\t1\tM", sjis);
                File.WriteAllText(Path.Combine(desk, "x2_InfoDivision.tsv"), "0101\t1\t10\t必須\tK", sjis);
                var basic = CiiFormat.Assembly.GetType("VALMEVIO.class_CII_Basic");
                // The two internal builders are static and parameterless; each reads its TSV from
                // the desktop and writes the XML that is read back below.
                basic.GetMethod("Local_fn_Create_TagList").Invoke(null, null);
                basic.GetMethod("Local_fn_Create_x2_InfoDivision").Invoke(null, null);
                var tags = new VALMEVIO.db.CII.CINET_TagListDataTable();
                tags.ReadXml(Path.Combine(desk, "CINET_TagList.xml"));
                Assert.Equal("発注者名", tags[0].Name);
                Assert.Equal(99, tags[1].MultiMax);
                var x2 = new VALMEVIO.db.CII.x2_InfoDivisionDataTable();
                x2.ReadXml(Path.Combine(desk, "x2_InfoDivision.xml"));
                Assert.Equal(10, x2[0].Tag);
            }
            finally { Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", old); }
        }

        /// <summary>
        /// Runs the openssl command line in dir and fails the test with the arguments and stderr
        /// text on a non-zero exit. Stderr is read to the end before WaitForExit, so a full pipe
        /// cannot leave the child blocked while the test waits on it.
        /// </summary>
        static void Ssl(string dir, string args)
        {
            var psi = new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, args + "\n" + err);
            }
        }

        [Fact]
        public void Cinet_EnvelopedMail_DecryptedWithP12NamedByPassword_GivesCiiAttachment()
        {
            var root = SysIo.TempDir();
            var dir = Path.Combine(root, "mail1");
            Directory.CreateDirectory(dir);
            // A two-day self-signed certificate and key; the password of the PKCS#12 file equals
            // its file name without the extension.
            Ssl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -subj /CN=cinet -days 2");
            Ssl(dir, "pkcs12 -export -legacy -in c.pem -inkey k.pem -out cinet01.p12 -passout pass:cinet01");
            File.WriteAllText(Path.Combine(dir, "cii.mime"), "Content-Type: application/octet-stream\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                + Convert.ToBase64String(CiiData(), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
            Ssl(dir, "smime -sign -in cii.mime -signer c.pem -inkey k.pem -out signed.eml");
            // The signed MIME part is encrypted with DES to the same certificate, giving an
            // enveloped mail whose innermost part is the base64 CII attachment.
            Ssl(dir, "smime -encrypt -des -provider legacy -provider default -in signed.eml -out enc.eml -subject CII -from a@b.test -to c@d.test c.pem");
            // A Date header is prepended, then every line ending goes to LF and back to CRLF, so
            // no line ends up with a doubled CR.
            File.WriteAllText(Path.Combine(dir, "mail.txt"), ("Date: Mon, 1 Jun 2026 10:00:00 +0900\n" + File.ReadAllText(Path.Combine(dir, "enc.eml"))).Replace("\r\n", "\n").Replace("\n", "\r\n"));

            // 署名(.p7s)から証明書を取り出す所で止まる：Mono の X509Certificate2 は PKCS#7 を読めない
            Assert.Throws<CryptographicException>(() => class_CINET.fn_MailData_To_CIIData_AllDirectory(root));
            // After the exception the folder keeps the .p12 file but no longer holds k.pem. It
            // contains the decrypted CII bytes as attachment 1 and the signature as attachment 2,
            // and the log records a successful RSA decryption.
            var files = Directory.GetFiles(dir).Select(Path.GetFileName).ToList();
            Assert.DoesNotContain("k.pem", files);
            Assert.Contains("cinet01.p12", files);
            Assert.Equal(CiiData(), File.ReadAllBytes(Directory.GetFiles(dir, "*_1_Attached_.exe").Single()));
            Assert.Single(Directory.GetFiles(dir, "*_2_Attached_smime.p7s"));
            var log = File.ReadAllText(Directory.GetFiles(dir, "*_00_log.txt").Single());
            Assert.Contains("RSA復号化成功", log);

            // パスワードがファイル名と違う鍵では復号できない／鍵が無ければ始めない
            var bad = Path.Combine(root, "bad");
            Directory.CreateDirectory(bad);
            File.Copy(Path.Combine(dir, "mail.txt"), Path.Combine(bad, "mail.txt"));
            // Each call processes the folder again, and then the log whose name sorts last is
            // read.
            Func<string> run = () => { class_CINET.fn_MailData_To_CIIData(bad); return File.ReadAllText(Directory.GetFiles(bad, "*_00_log.txt").OrderBy(f => f).Last()); };
            Assert.Contains("秘密鍵(p12)が存在しない", run());
            File.Copy(Path.Combine(dir, "cinet01.p12"), Path.Combine(bad, "other.p12"));
            Assert.Contains("RSA復号化失敗", run());
        }
    }
}
