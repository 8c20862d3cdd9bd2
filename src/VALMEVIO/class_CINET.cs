/*
 * Decrypts and unpacks mail messages kept as mail.txt files in per-message folders, and writes
 * every intermediate stage beside the mail. The batch entry deletes everything in a folder tree
 * except mail.txt and .p12 files, then runs the single-folder routine on each top-level subfolder.
 * That routine base64-decodes the mail body, splits it with class_Asn1 and RSA-decrypts the first
 * octet string with each .p12 file in turn. It then DES-decrypts the remaining octet strings with
 * the recovered key, parses the result as MIME and hands the first attachment to class_CII_Format.
 * The smaller public helpers repeat single steps of that chain, and TEST1 chains them over one
 * saved multipart file, writing to the desktop path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;


namespace VALMEVIO
{
    public class class_CINET
    {
        /// <summary>
        /// Returns the 情報 column of the first row from class_CII.dttb_Get_x2 whose 情報区分コード equals
        /// x2, or null when x2 is null, empty or unmatched.
        /// </summary>
        public static string str_x2_ToName(string x2)
        {
            if (string.IsNullOrEmpty(x2)) { return null; }
            // The key is passed through str_RegexNumberOnly before comparison, so the lookup
            // compares against that reduced form rather than the raw argument.
            x2 = class_GalveVia_Aggregate.str_RegexNumberOnly(x2);
            var Query = from w in class_CII.dttb_Get_x2()
                    where w.情報区分コード == x2
                    select w;
            if (Query.Any())
            {
                return Query.Select(s => s.情報).ToList()[0];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the embedded x2 XML resource into a new DataTable on every call and returns
        /// サブセットバージョン for the matching 情報区分コード. Unlike str_x2_ToName, the argument is compared as
        /// given, without reduction.
        /// </summary>
        public static string str_x2_ToSubSet(string x2)
        {
            var Query = from w in DataTableExtensions.AsEnumerable(class_GalveVia_Aggregate.ReadXml_FromString(new DataTable(), VALMEVIO.Properties.Resources.x2))
                         where w.Field<string>("情報区分コード") == x2
                         select w;
            // Only a single match counts: both zero rows and duplicate codes return null.
            if (Query.Count() == 1)
            {
                return Query.Select(s => s.Field<string>("サブセットバージョン")).ToList()[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears and then processes a whole tree. Order matters: files from earlier runs,
        /// including timestamped outputs and logs, are deleted before any subfolder is processed
        /// again.
        /// </summary>
        public static void fn_MailData_To_CIIData_AllDirectory(string str_DirPath)
        {
            foreach (string filePath in Directory.EnumerateFiles(str_DirPath, "*.*", SearchOption.AllDirectories))
            {
                if (File.Exists(filePath))
                {
                    string fileName = Path.GetFileName(filePath);
                    // A file survives only if it is named exactly mail.txt or its name contains
                    // .p12. This applies at every depth, including files sitting directly in
                    // str_DirPath.
                    if (fileName != "mail.txt" && (!class_GalveVia_Aggregate.bol_Including(fileName, ".p12")))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            // Only immediate subfolders are processed; each is expected to hold its own mail.txt,
            // and .p12 files at or below its level.
            foreach (string p in Directory.GetDirectories(str_DirPath, "*.*", SearchOption.TopDirectoryOnly))
            {
                fn_MailData_To_CIIData(p);
            }
        }
        /// <summary>
        /// Runs the whole decode chain for one folder, logging each stage and returning early at
        /// the first stage that cannot continue. All output files go into the same folder.
        /// </summary>
        public static void fn_MailData_To_CIIData(string str_DirPath)
        {
            string str_OutputPath = str_DirPath;

            IEnumerable<string> enum_p12Files = Directory.EnumerateFiles(str_OutputPath, "*.p12", SearchOption.AllDirectories);

            string str_MailDataPath = Path.Combine(str_OutputPath, "mail.txt");
            // The millisecond timestamp is shared by every file this run writes, and the later
            // .p7s and attachment lookups use it to ignore files from other runs.
            string time = "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_";
            int int_OutputNo = 0;
            // Each call advances the shared counter, so output names follow call order. For
            // example, the first call yields <dir>\<time>01_ and the next <dir>\<time>02_. The log
            // uses a fixed 00 slot.
            Func<string> fn_NextOutputPath = () => Path.Combine(str_OutputPath, time + (++int_OutputNo).ToString("00") + "_");


            // Set from the outer mail's Subject and later passed to class_CII_Format.
            string cii_Subject = "";

            class_LogWrite lw = new class_LogWrite(str_OutputPath, (time + "00_log.txt"));

            if (!enum_p12Files.Any())
            {
                lw.Write("秘密鍵(p12)が存在しない");
                return;
            }

            // The trailing CR/LF are trimmed before the header/body split so the base64 text does
            // not end with line breaks.
            string str_Mail = File.ReadAllText(str_MailDataPath, Encoding.UTF8).TrimEnd(new char[] { '\r', '\n' });

            // Keeps the text after the \r\n\r\n separator, which is treated as the base64 body
            // from here on.
            str_Mail = class_GalveVia_Aggregate.SubstringWord_After(str_Mail, "\r\n\r\n");

            lw.Write("str_Mail.Length=" + str_Mail.Length);

            // The file is parsed a second time with the Smdn MIME library only to read header
            // values; the body comes from the manual split above.
            using (var mailHeader = Smdn.Formats.Mime.Mail.Load(str_MailDataPath))
            {
                cii_Subject = mailHeader.Subject;
                lw.Write("(参考)Subject=" + mailHeader.Subject);
                lw.Write("(参考)Date=" + mailHeader.Date.ToString());
                // Converts the header date to UTC and adds nine hours to log a fixed-offset local
                // time, independent of the machine's time zone.
                lw.Write("(参考)Date(Tokyo)=" + mailHeader.Date.Value.ToUniversalTime().AddHours(9).ToString("yyyy/M/d HH:mm:ss"));
                lw.Write("(参考)From=" + mailHeader.From);
                lw.Write("(参考)To=" + mailHeader.To);
                lw.Write("(参考)MimeType.Type=" + mailHeader.MimeType.Type);
                lw.Write("(参考)MimeType.SubType=" + mailHeader.MimeType.SubType);
                lw.Write("(参考)Content.Length=" + str_Mail.Length);
            }


            byte[] byteA_Mail = new byte[0];
            // A body that is not valid base64 ends processing for this folder after logging the
            // exception message.
            try
            {
                byteA_Mail = System.Convert.FromBase64String(str_Mail);
                lw.Write("b.Length=" + byteA_Mail.Length);
            }
            catch (Exception ex)
            {
                lw.Write(ex.Message);
                lw.WriteLMO(class_GalveVia_Aggregate.ToHexString(byteA_Mail));
                return;
            }

            class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_Mail, fn_NextOutputPath() + "p7m.dat");

            using (var sw = new StreamWriter(fn_NextOutputPath() + "p7m_Hex.txt", false, Encoding.UTF8))
            {
                sw.Write(class_GalveVia_Aggregate.ToHexString(byteA_Mail, "-"));
            }


            var dttb_p7m_asn1 = class_Asn1.dttb_Asn1(byteA_Mail);
            class_GalveVia_Aggregate.WriteTsv(dttb_p7m_asn1, fn_NextOutputPath() + "p7m_asn1.tsv", false, true);

            // Collects the Data of every DerOctetString row, in table order. Later steps use index
            // 0 as the encrypted key and index 2 onward as the encrypted content; index 1 is not
            // used.
            var byteAL_DerOctetStrings = (from w in dttb_p7m_asn1.AsEnumerable()
                                          where w.Field<string>("DataType") == "DerOctetString"
                                          select (byte[])w.Field<object>("Data")).ToList();

            lw.Write("byteAL_DerOctetStrings.Count:{0}", byteAL_DerOctetStrings.Count);
            if (byteAL_DerOctetStrings.Count == 0)
            {
                lw.Write("byteAL_DerOctetStringsが0件では処理続行不可");
                return;
            }

            for (int i = 0; i < byteAL_DerOctetStrings.Count; i++)
            {
                lw.Write(string.Format("byteAL_Count[{0}].Length={1}", i, byteAL_DerOctetStrings[i].Length));
            }

            lw.Write("ASN1 分解終了");


            class_Decrypt_FromByteOrBase64String_ToPlainText decrypt = null;

            byte[] RSA_EncryptByteAArray = byteAL_DerOctetStrings[0];
            string str_DecryptText = string.Empty;
            lw.Write("(DESキー) RSA_Encrypt_data.Lengh=" + RSA_EncryptByteAArray.Length);

            // Each .p12 file is tried with its own file name, minus extension, as the password.
            // The first attempt returning non-empty text wins and later files are not tried.
            foreach (var p12file in enum_p12Files)
            {
                lw.Write("RSA復号化 使用ファイル=" + p12file);

                decrypt = new VALMEVIO.class_Decrypt_FromByteOrBase64String_ToPlainText(RSA_EncryptByteAArray, null);
                str_DecryptText = decrypt.RSA(p12file, Path.GetFileNameWithoutExtension(p12file));
                if (!string.IsNullOrEmpty(str_DecryptText))
                {
                    lw.Write("RSA復号化成功");
                    break;
                }
            }
            if (string.IsNullOrEmpty(str_DecryptText))
            {
                lw.Write("RSA復号化失敗");
                return;
            }


            // p_byteA_CryptTarget of the instance that succeeded is taken as the DES key for the
            // content.
            byte[] RSA_DecryptByteAArray = decrypt.p_byteA_CryptTarget;
            lw.Write("(DESキー) RSA_Decrypt_data.Lengh=" + RSA_DecryptByteAArray.Length);

            lw.Write("(DESキー) RSA_Decrypt_data.ToHexString()=" + class_GalveVia_Aggregate.ToHexString(RSA_DecryptByteAArray, "-"));

            // Exactly three octet strings means the content is the third one alone; otherwise all
            // from index 2 onward are joined in order. For example, five strings give elements 2,
            // 3 and 4 concatenated.
            byte[] Data_encrypt = byteAL_DerOctetStrings.Count == 3
                ? byteAL_DerOctetStrings[2]
                : byteAL_DerOctetStrings.GetRange(2, byteAL_DerOctetStrings.Count - 2).SelectMany(s => s).ToArray();

            lw.Write("(マルチパートデータ) DES_Encrypt_data.Lengh=" + Data_encrypt.Length);

            decrypt = new VALMEVIO.class_Decrypt_FromByteOrBase64String_ToPlainText(Data_encrypt, null);
            var MultiPartText = decrypt.DES(RSA_DecryptByteAArray);
            // The decrypted text must contain "Type:", because the MIME header is rebuilt from
            // that position.
            if (MultiPartText == null || MultiPartText.IndexOf("Type:") < 0)
            {
                lw.Write("DES復号化失敗");
                return;
            }
            // Drops everything before the first "Type:" and prepends "Content-". For example,
            // "??Type: multipart/signed" becomes "Content-Type: multipart/signed".
            string Text = MultiPartText.Remove(0, MultiPartText.IndexOf("Type:")).Insert(0, "Content-");
            lw.Write("(マルチパートデータ) T.Lengh=" + MultiPartText.Length);
            // The first two lines logged come from the text before this repair, so the log shows
            // what preceded "Type:".
            using (StringReader sr = new StringReader(MultiPartText))
            {
                lw.Write("(マルチパートデータ) T.Line[0]=" + sr.ReadLine());
                lw.Write("(マルチパートデータ) T.Line[1]=" + sr.ReadLine());
            }

            // Both the unrepaired and the repaired text are written, for comparing the two.
            using (var sw = new StreamWriter(fn_NextOutputPath() + "MultiPartText_1.txt", false, Encoding.UTF8))
            {
                sw.Write(MultiPartText);
            }
            using (var sw = new StreamWriter(fn_NextOutputPath() + "MultiPartText_2.txt", false, Encoding.UTF8))
            {
                sw.Write(Text);
            }

            var byteA_ContentType = class_GalveVia_Aggregate.byteA_str_Parse("Content-Type:", null);

            var mail = Smdn.Formats.Mime.Mail.LoadMail(Text);

            // A decrypted message without attachments is treated as an error.
            if (mail.AttachedFiles.Count == 0)
            {
                lw.Write("(異常/処理終了)_mail.AttachedFiles.Count == 0");
                return;
            }
            else
            {

                int attachNo = 0;
                foreach (var file in mail.AttachedFiles)
                {
                    // Attachments are numbered from 1 in library order. When the attachment has no
                    // file name, Path.GetFileName returns null and the name falls back to ".exe".
                    file.SaveContent(fn_NextOutputPath() + (++attachNo).ToString() + "_Attached_" + (Path.GetFileName(file.FileName) ?? ".exe"));
                }




                var _mime = Smdn.Formats.Mime.MimeMessage.LoadMessage(Text);
                lw.Write("_mime.Boundary=" + _mime.Boundary);
                lw.Write("_mime.Charset.BodyName=" + _mime.Charset.BodyName);
                lw.Write("_mime.Charset.EncodingName=" + _mime.MimeType.Type);
                lw.Write("_mime.Charset.EncodingName=" + _mime.MimeType.SubType);

                attachNo = 0;
                foreach (var attached in mail.AttachedFiles)
                {
                    string str_AttachedNo = "AttachedNo:" + (++attachNo) + ")";
                    lw.Write(str_AttachedNo + attached.MimeType.Type);
                    lw.Write(str_AttachedNo + attached.MimeType.SubType);
                    lw.Write(str_AttachedNo + attached.FileName);
                }


                var cii_p7s_enum = Directory.EnumerateFiles(str_OutputPath, "*.*", SearchOption.TopDirectoryOnly).
                        Where(w => class_GalveVia_Aggregate.bol_Including(w, time) && class_GalveVia_Aggregate.bol_Including(w.ToLower(), ".p7s"));


                // Takes the first top-level file from this run whose path contains .p7s, matched
                // case-insensitively through ToLower. ToList()[0] throws if no attachment was
                // saved with that extension.
                var cii_p7s_FileName = Directory.EnumerateFiles(str_OutputPath, "*.*", SearchOption.TopDirectoryOnly).
                        Where(w => class_GalveVia_Aggregate.bol_Including(w, time) && class_GalveVia_Aggregate.bol_Including(w.ToLower(), ".p7s")).ToList()[0];

                // The certificate is loaded from the saved signature file and exported in
                // X509ContentType.Cert (DER) form.
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(cii_p7s_FileName);
                byte[] byteA_cert = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);

                // The same DER bytes are written twice, under .cer and .der names.
                class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_cert, fn_NextOutputPath() + "signedData.cer");
                class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_cert, fn_NextOutputPath() + "signedData.der");

                using (var sw = new StreamWriter(fn_NextOutputPath() + "p7s_export_Hex.txt", false, Encoding.UTF8))
                {
                    sw.Write(class_GalveVia_Aggregate.ToHexString(byteA_cert, "-"));
                }


                // The last attachment is taken as the signature data and decomposed as ASN.1 into
                // TSV and MSV outputs.
                var p7s_asn1 = class_Asn1.dttb_Asn1(mail.AttachedFiles[mail.AttachedFiles.Count-1].ReadContentAsBinary_MR());
                class_GalveVia_Aggregate.WriteTsv(p7s_asn1, fn_NextOutputPath() + "p7s_asn1.tsv", false, true);
                class_GalveVia_Aggregate.WriteMsv(p7s_asn1, fn_NextOutputPath() + "p7s_asn1.msv", false);


                // Finds the first attachment's saved file by this run's timestamp plus
                // "1_Attached_" and the same ".exe" fallback used when it was saved. That file
                // holds the data passed to class_CII_Format.
                var cii_dat_FileName = Directory.EnumerateFiles(str_OutputPath, "*.*", SearchOption.TopDirectoryOnly).
                      Where(w => class_GalveVia_Aggregate.bol_Including(w, time) && class_GalveVia_Aggregate.bol_Including(w, "1_Attached_" + (Path.GetFileName(mail.AttachedFiles[0].FileName) ?? ".exe"))).ToList()[0];



                byte[] byteA_Cii_FullBinary = class_GalveVia_Aggregate.byteA_Load_From_BinaryFile(cii_dat_FileName);

                // The data is split into a 251-byte head, a 251-byte tail and everything between.
                // For example, 1004 bytes give a head of 0–250, a middle of 251–752 (502 bytes)
                // and a tail of 753–1003. Inputs shorter than 502 bytes make ArraySegment throw.
                byte[] cii_MessageGroupHeader = new ArraySegment<byte>(byteA_Cii_FullBinary, 0, 251).ToArray();
                byte[] cii_CMN_Message = new ArraySegment<byte>(byteA_Cii_FullBinary, 251, byteA_Cii_FullBinary.Length - 502).ToArray();
                byte[] cii_MessageGroupTrailer = new ArraySegment<byte>(byteA_Cii_FullBinary, byteA_Cii_FullBinary.Length - 251, 251).ToArray();

                lw.Write("cii_FullData.Lengh=" + byteA_Cii_FullBinary.Length);
                // Integer division, so any remainder beyond a multiple of 251 is dropped from the
                // logged count.
                lw.Write("cii要素数(ヘッダ/トレーラ含む)=" + byteA_Cii_FullBinary.Length / 251);
                lw.Write("CII_MessageGroupHeader.Lengh=" + cii_MessageGroupHeader.Length);
                lw.Write("CII_MessageCINET.Lengh=" + cii_CMN_Message.Length);
                lw.Write("CII_MessageGroupTrailer.Lengh=" + cii_MessageGroupTrailer.Length);

                class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(cii_MessageGroupHeader, fn_NextOutputPath() + "CII_MessageGroupHeader.txt");
                class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(cii_CMN_Message, fn_NextOutputPath() + "CII_MessageCINET.txt");
                File.WriteAllText(fn_NextOutputPath() + "CII_MessageCINET_Hex.txt", class_GalveVia_Aggregate.ToHexString(cii_CMN_Message, " "));
                class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(cii_MessageGroupTrailer, fn_NextOutputPath() + "CII_MessageGroupTrailer.txt");

                try
                {
                    // class_CII_Format receives the full binary, not the three slices above,
                    // together with the outer mail's subject.
                    var cls_CII_Format = new class_CII_Format(byteA_Cii_FullBinary, cii_Subject);

                    if (cls_CII_Format != null)
                    {

                        // Writes one combined report: the 251-byte hex lines, the 8-bit lines and
                        // the four tables as TSV, separated by rows built from "■" and 300.
                        File.WriteAllText(fn_NextOutputPath() + "CII.txt",
                        string.Join("\r\n", cls_CII_Format.CII_251_HexLine) + "\r\n" +
                        class_GalveVia_Aggregate.GetForString("■", 300) + "\r\n" +
                        string.Join("\r\n", cls_CII_Format.CII_251_8bitLine) + "\r\n" +
                        class_GalveVia_Aggregate.GetForString("■", 300) + "\r\n" +
                        class_GalveVia_Aggregate.GetTsv(cls_CII_Format.dttb_MGH, false, true) + "\r\n" +
                        class_GalveVia_Aggregate.GetForString("■", 300) + "\r\n" +
                        class_GalveVia_Aggregate.GetTsv(cls_CII_Format.dttb_CMN, false, true) + "\r\n" +
                        class_GalveVia_Aggregate.GetForString("■", 300) + "\r\n" +
                        class_GalveVia_Aggregate.GetTsv(cls_CII_Format.dttb_MGJ, false, true) + "\r\n" +
                        class_GalveVia_Aggregate.GetForString("■", 300) + "\r\n" +
                        class_GalveVia_Aggregate.GetTsv(cls_CII_Format.dttb_MGT, false, true));


                        // Each artifact table is written in both TSV and MSV form. The getter is
                        // called once for each of the two outputs.
                        class_GalveVia_Aggregate.WriteTsv(cls_CII_Format.GetMGH_Artifact(), fn_NextOutputPath() + "CII_Header.tsv", false, true);
                        File.WriteAllText(fn_NextOutputPath() + "CII_Header.msv", class_GalveVia_Aggregate.GetMsv(cls_CII_Format.GetMGH_Artifact()));

                        class_GalveVia_Aggregate.WriteTsv(cls_CII_Format.GetCMN_Artifact(), fn_NextOutputPath() + "CII_Message.tsv", false, true);
                        File.WriteAllText(fn_NextOutputPath() + "CII_Message.msv", class_GalveVia_Aggregate.GetMsv(cls_CII_Format.GetCMN_Artifact()));

                        class_GalveVia_Aggregate.WriteTsv(cls_CII_Format.GetMGJ_Artifact(), fn_NextOutputPath() + "CII_受信確認メッセージ.tsv", false, true);
                        File.WriteAllText(fn_NextOutputPath() + "CII_受信確認メッセージ.msv", class_GalveVia_Aggregate.GetMsv(cls_CII_Format.GetMGJ_Artifact()));

                        class_GalveVia_Aggregate.WriteTsv(cls_CII_Format.GetMGT_Artifact(), fn_NextOutputPath() + "CII_Trailer.tsv", false, true);
                        File.WriteAllText(fn_NextOutputPath() + "CII_Trailer.msv", class_GalveVia_Aggregate.GetMsv(cls_CII_Format.GetMGT_Artifact()));
                    }


                }
                catch (Exception ex)
                {
                    // Any failure in formatting or writing is reported to the console and the log,
                    // and ends the run before the success message.
                    class_Developer_LorviDor.Console_Write(ex);
                    lw.Write(ex.Message);
                    return;
                }


                // Written only when every stage above has completed.
                lw.Write("正常終了2");

            }
        }







        /// <summary>
        /// Runs the helper chain over one saved multipart text file and writes the results to the
        /// desktop path. The file is expected to hold the decrypted multipart text, not the
        /// encrypted mail.
        /// </summary>
        public static void TEST1(string ctradeEXPpath)
        {
            string str = File.ReadAllText(ctradeEXPpath);
            var str_MultiPart = str_OK_MultiPart(str);
            var mail = smdn_OK_MultiPart(str_MultiPart);

            // Only the class_CII_Format step is guarded, so the signature and certificate outputs
            // are still attempted after it fails.
            try
            {
                class_CII_Format cls_CII_Format = new class_CII_Format(byteA_GetCII(mail), mail.Subject);
                class_GalveVia_Aggregate.WriteTsv(cls_CII_Format.GetCMN_Artifact(), class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "CII_Message.tsv", false, true);
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
            }

            var byteA_p7s = byteA_Get_p7s(mail);
            class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_p7s, class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "CII.p7s");







            class_GalveVia_Aggregate.WriteMsv(class_Asn1.dttb_Asn1(byteA_p7s), class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "CII_p7s.msv", false);

            class_GalveVia_Aggregate.Save_byteA_To_BinaryFile(byteA_Get_Cert_der(mail), class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "CII.der");
        }





        /// <summary>
        /// Strips trailing CR/LF, then returns everything after the last blank line. With several
        /// blank lines, only the final block is returned, unlike the single-folder routine's
        /// header/body split.
        /// </summary>
        public static string str_GetMailContent(string MailData)
        {
            MailData = MailData.TrimEnd(new char[] { '\r', '\n' });

            int firstDataIndex = MailData.LastIndexOf("\r\n\r\n");


            return MailData.Substring(firstDataIndex + 4);
        }
        /// <summary>
        /// 『ファイル絶対URL』から『メールデータ』を返却プロシージャー
        /// </summary>
        /// <param name="MailPath">ファイルの絶対URL</param>
        /// <returns>メールデータ</returns>
        public static string str_GetMailContent_ByFile(string MailPath)
        {
            return str_GetMailContent(File.ReadAllText(MailPath, Encoding.UTF8));
        }
        /// <summary>
        /// メールデータからBASE64フォーマットされたマルチパートデータ抽出プロシージャー
        /// </summary>
        /// <param name="MailContent">各Base64メールデータ</param>
        /// <returns>Asn1データバイトA</returns>
        public static byte[] byteA_Asn1data_Base64Decode(string MailContent)
        {
            return System.Convert.FromBase64String(MailContent);
        }
        public static System.Data.DataTable dttb_GetAsn1(byte[] Asn1Data)
        {
            return class_Asn1.dttb_Asn1(Asn1Data);
        }
        /// <summary>
        /// Same DerOctetString selection as the single-folder routine: row order is kept and Data
        /// is cast to byte[].
        /// </summary>
        public static List<byte[]> byteAL_Asn1_Octet(DataTable Asn1)
        {
            return (from w in Asn1.AsEnumerable()
                    where w.Field<string>("DataType") == "DerOctetString"
                    select (byte[])w.Field<object>("Data")).ToList();
        }
        /// <summary>
        /// マルチパートデータから秘密鍵だけ取り出す
        /// </summary>
        public static byte[] byteA_GetDESkey_RSA_encrypt(List<byte[]> Asn1_Octet)
        {
            // Index 0 is the encrypted key, as in the single-folder routine; an empty list throws.
            return Asn1_Octet[0];
        }
        /// <summary>
        /// マルチパートデータから本文暗号データだけ取り出す
        /// </summary>
        public static byte[] byteA_GetMultiPart_DES_encrypt(List<byte[]> Asn1_Octet)
        {
            // Same rule as the single-folder routine: exactly three elements returns index 2
            // alone, otherwise indices 2 and up are concatenated.
            return Asn1_Octet.Count == 3
                   ? Asn1_Octet[2]
                   : Asn1_Octet.GetRange(2, Asn1_Octet.Count - 2).SelectMany(s => s).ToArray();
        }
        /// <summary>
        /// RSA復号化
        /// </summary>
        /// <param name="encrypt">暗号化データ</param>
        /// <param name="p12_path">RSA復号化するための秘密鍵データ名(*.p12)</param>
        /// <param name="p12_pw">RSA復号化するための秘密鍵のパスワード</param>
        public static byte[] byteA_RSA_decrypt(byte[] encrypt, string p12_path, string p12_pw)
        {
            var dcrypt = new VALMEVIO.class_Decrypt_FromByteOrBase64String_ToPlainText(encrypt, null);
            // The text returned by RSA is discarded; the result is read from p_byteA_CryptTarget
            // afterwards, the same property the single-folder routine uses as the DES key.
            dcrypt.RSA(p12_path, p12_pw);
            return dcrypt.p_byteA_CryptTarget;
        }
        /// <summary>
        /// DES復号化
        /// </summary>
        /// <param name="encrypt">暗号化データ</param>
        /// <param name="DESkey">key</param>
        public static string str_DES_decrypt(byte[] encrypt, byte[] DESkey)
        {
            var dcrypt = new VALMEVIO.class_Decrypt_FromByteOrBase64String_ToPlainText(encrypt, null);
            return dcrypt.DES(DESkey);
        }

        public static string str_OK_MultiPart(string NG_MultiPart)
        {
            // Replaces everything before the first ":" with "Content-Type". For example,
            // "Content-Type: x" keeps ": x" and becomes "Content-Type: x" again, while "??pe: x"
            // becomes "Content-Type: x".
            return NG_MultiPart.Remove(0, NG_MultiPart.IndexOf(":")).Insert(0, "Content-Type");
        }

        public static Smdn.Formats.Mime.Mail smdn_OK_MultiPart(string OK_MultiPart)
        {
            return Smdn.Formats.Mime.Mail.LoadMail(OK_MultiPart);
        }
        public static byte[] byteA_GetCII(Smdn.Formats.Mime.Mail OK_MultiPart)
        {
            // The first attachment is taken as the data passed to class_CII_Format, matching the
            // single-folder routine.
            return OK_MultiPart.AttachedFiles[0].ReadContentAsBinary_MR();
        }
        public static byte[] byteA_GetAttachFile(Smdn.Formats.Mime.Mail OK_MultiPart)
        {
            System.Collections.ObjectModel.ReadOnlyCollection<Smdn.Formats.Mime.AttachedFile> Attach = OK_MultiPart.AttachedFiles;
            // Returns the second attachment only when there are at least three, so that it is
            // neither the first nor the last; otherwise it returns null.
            return Attach.Count >= 3 ? Attach[1].ReadContentAsBinary_MR() : null;
        }

        public static byte[] byteA_Get_p7s(Smdn.Formats.Mime.Mail OK_MultiPart)
        {
            System.Collections.ObjectModel.ReadOnlyCollection<Smdn.Formats.Mime.AttachedFile> Attach = OK_MultiPart.AttachedFiles;
            // The last attachment is taken as the signature, matching the single-folder routine;
            // an empty collection throws.
            return Attach[Attach.Count - 1].ReadContentAsBinary_MR();
        }

        public static byte[] byteA_Get_Cert_der(Smdn.Formats.Mime.Mail OK_MultiPart)
        {
            byte[] p7s = byteA_Get_p7s(OK_MultiPart);
            // The certificate is read from the signature bytes and exported as DER, as in the
            // single-folder routine.
            var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(p7s);
            return cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);
        }





        /// <summary>
        /// Builds a TreeNode from a bracketed text form of ASN.1, returning null unless the text
        /// contains both "[" and "]".
        /// </summary>
        static System.Windows.Forms.TreeNode tn_ASN1_To_TreeNode(string str_ASN1)
        {
            if (!class_GalveVia_Aggregate.bol_Including(str_ASN1, "[") || !class_GalveVia_Aggregate.bol_Including(str_ASN1, "]")) { return null; }

            int i = 0;
            var tn = new System.Windows.Forms.TreeNode();

            do
            {
                int index_start = str_ASN1.IndexOf("[", i);
                int index_end = str_ASN1.IndexOf("]", i);
                string str_Node = str_ASN1.Substring(index_start, index_end - index_start);

                if (index_start > index_end || index_start == -1 && index_end != -1)
                {
                    var tn_Sequence = new System.Windows.Forms.TreeNode("SEQUENCE");

                    if (class_GalveVia_Aggregate.bol_Including(str_Node, ","))
                    {
                        // Text before the first comma is taken as an OID so that its FriendlyName
                        // can be shown, with the rest after the comma added as a sibling node.
                        var oid = new System.Security.Cryptography.Oid(str_Node.Substring(0, str_Node.IndexOf(",")));
                        tn_Sequence.Nodes.Add(oid.FriendlyName);
                        tn_Sequence.Nodes.Add(str_Node.Substring(str_Node.IndexOf(",")));

                    }
                    else
                    {
                        tn_Sequence.Nodes.Add(str_Node);
                    }

                    tn.Nodes.Add(tn_Sequence);
                    i = index_end + 1;
                }
                else if (index_start < index_end)
                {
                    int n = class_GalveVia_Aggregate.int_CountString(str_Node, new string[] { "[" });
                    int IndexEnd_For = 0;
                    do
                    {
                        IndexEnd_For = str_ASN1.Substring(IndexEnd_For).IndexOf("]");
                        if (IndexEnd_For == -1) { break; }
                        n--;
                    } while (n != 0);
                    if (IndexEnd_For == -1) { break; }

                    // Recursive Call Start
                    tn.Nodes.Add(tn_ASN1_To_TreeNode(str_ASN1.Substring(index_start, IndexEnd_For)));
                    // Recursive Call End
                    i = IndexEnd_For + 1;
                }


            } while (str_ASN1.Length > i);

            return tn;
        }

    }
}
