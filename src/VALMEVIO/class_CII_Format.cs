/*
 * Splits a received CII byte array into a 251-byte message group header, a middle message part and
 * a 251-byte trailer, then breaks each part into DataTable rows. The constructor fixes the call
 * order: encodings first, then slicing, then fn_analysis, whose block count the message parser
 * needs, then the header, receipt-confirmation, message and trailer parsers. The header,
 * receipt-confirmation and trailer parsers each call fixed-length field helpers that consume bytes
 * from the front of a list. The message parser walks tag/length/value items and marker bytes,
 * naming tags through the CINET_TagList table from class_CII. The Get*_Artifact methods return
 * copies of the tables without their raw byte columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace VALMEVIO {
    /// <summary>
    /// CII φ(.. )メモメモ
    /// 
    /// </summary>
    internal class class_CII_Format : IDisposable {
        #region Get & Set
        /// <summary>
        /// MGH分解結果
        /// </summary>
        public db.CII.CII_ElementDataTable dttb_MGH;
        /// <summary>
        /// CMN分解結果
        /// </summary>
        public db.CII.CII_MessageDataTable dttb_CMN;
        /// <summary>
        /// MGT分解結果
        /// </summary>
        public db.CII.CII_ElementDataTable dttb_MGT;
        /// <summary>
        /// MGJ分解結果
        /// </summary>
        public db.CII.CII_ElementDataTable dttb_MGJ;

        /// <summary>
        /// CIIフルデータ
        /// </summary>
        public byte[] CII_FullData { get; set; }
        /// <summary>
        /// CIIメッセージグループヘッダー
        /// </summary>
        public byte[] CII_MGH { get; set; }
        /// <summary>
        /// CIIメッセージ
        /// </summary>
        public byte[] CII_CNM { get; set; }
        /// <summary>
        /// CIIメッセージグループトレーラ
        /// </summary>
        public byte[] CII_MGT { get; set; }

        /// <summary>
        /// MGH情報再合成
        /// </summary>
        /// <returns></returns>
        public DataTable GetMGH_Artifact() {
            // CopyToDataTable builds a separate table, so removing columns here leaves dttb_MGH
            // intact. The table must already be filled by the constructor, and it throws on an
            // empty source.
            DataTable Result = dttb_MGH.CopyToDataTable();
            /* バイナリ・文字カラムの削除 */
            Result.Columns.Remove("data");
            Result.Columns.Remove("dataHex");
            return Result;
        }
        /// <summary>
        /// CMN情報再合成
        /// </summary>
        /// <returns></returns>
        public DataTable GetCMN_Artifact() {
            // Tag -1 marks the structural rows written by fn_one and the split-marker loop, so
            // only parsed tag/length/value items remain. If there are none, CopyToDataTable throws
            // InvalidOperationException.
            DataTable Result = dttb_CMN.Where(w => w.Tag != -1).CopyToDataTable();
            /* バイナリ・文字カラムの削除 */
            Result.Columns.Remove("No");
            Result.Columns.Remove("data");
            Result.Columns.Remove("dataHex");
            return Result;
        }
        /// <summary>
        /// MGT情報再合成
        /// </summary>
        /// <returns></returns>
        public DataTable GetMGT_Artifact() {
            DataTable Result = dttb_MGT.CopyToDataTable();
            /* バイナリ・文字カラムの削除 */
            Result.Columns.Remove("data");
            Result.Columns.Remove("dataHex");
            return Result;
        }
        /// <summary>
        /// MGJ情報再合成
        /// </summary>
        /// <returns></returns>
        public DataTable GetMGJ_Artifact() {
            DataTable Result = dttb_MGJ.CopyToDataTable();
            /* バイナリ・文字カラムの削除 */
            Result.Columns.Remove("data");
            Result.Columns.Remove("dataHex");
            return Result;
        }
        #endregion
        #region 内部処理

        /// <summary>
        /// Separator placed between bytes in every hex string built here.
        /// </summary>
        private const string HS = " ";

        /// <summary>
        /// 8-bit text is decoded with code page 50222 (ISO-2022-JP allowing single-byte katakana).
        /// </summary>
        private Encoding enc8bit;
        /// <summary>
        /// Code page 50220 (ISO-2022-JP) is used only for CII_251_16bitLine; Get16bv decodes
        /// through enc8bit instead.
        /// </summary>
        private Encoding enc16bit;
        /// <summary>
        /// Code page 932 (Shift_JIS) is used for items whose tag attribute is "M".
        /// </summary>
        private Encoding encJis;

        /// <summary>
        /// JISエスケープシーケンスを先頭に付加
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private static byte[] AddJis(byte[] b) {
            // 1B 24 42 is the ISO-2022-JP escape ESC $ B. It switches the decoder to two-byte JIS
            // X 0208, so raw two-byte codes decode without carrying their own escape.
            List<byte> L = class_GalveVia_Aggregate.byteA_FromHexString(@"1B 24 42").ToList();
            L.AddRange(b);
            return L.ToArray();
        }

        /// <summary>
        /// 8bit文字列取得
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private string Get8bv(byte[] b) {
            return class_GalveVia_Aggregate.str_byteA_Parse(b, enc8bit);
        }

        /// <summary>
        /// 16bit文字列取得
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private string Get16bv(byte[] b) {
            return class_GalveVia_Aggregate.str_byteA_Parse(AddJis(b), enc8bit);
        }

        /// <summary>
        /// JIS文字列取得
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private string GetJbv(byte[] b) {
            return class_GalveVia_Aggregate.str_byteA_Parse(b, encJis);
        }

        #endregion
        #region コンストラクタ

        /// <summary>
        /// fn_analysis fills these four lists in parallel. Index k in each list refers to the same
        /// whole 251-byte block of the full data, as raw bytes, hex, 8-bit text and 16-bit text.
        /// </summary>
        public List<byte[]> CII_251_List = new List<byte[]>();
        public List<string> CII_251_HexLine = new List<string>();
        public List<string> CII_251_8bitLine = new List<string>();
        public List<string> CII_251_16bitLine = new List<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_CII_FullData"></param>
        public class_CII_Format(byte[] _CII_FullData, string Subject = null) {
            // Any failure, such as input shorter than 502 bytes, is logged and thrown again, so the
            // caller gets no object with null or partial tables.
            try {

                // The encodings are set before anything else, because fn_analysis and every Get*bv
                // helper below decode with them.
                enc8bit = Encoding.GetEncoding(50222);
                enc16bit = Encoding.GetEncoding(50220);
                encJis = Encoding.GetEncoding(932);

                /* 受信したデータ */
                this.CII_FullData = _CII_FullData;
                /* メッセージグループヘッダー */
                CII_MGH = new ArraySegment<byte>(CII_FullData, 0, 251).ToArray();
                /* メッセージ */
                CII_CNM = new ArraySegment<byte>(CII_FullData, 251, CII_FullData.Length - (251 + 251)).ToArray();
                /* メッセージグループトレーラ */
                CII_MGT = new ArraySegment<byte>(CII_FullData, CII_FullData.Length - 251, 251).ToArray();

                // This must run before fn_MessageDisassembly, which takes CII_251_List.Count - 2
                // as the number of split-marker bytes to strip from the message part.
                fn_analysis();

                // Both fn_jusinKakuninMessageDisassembly and fn_MessageDisassembly copy CII_CNM
                // into their own list, so neither consumes bytes the other reads. Every input is
                // parsed both ways into separate tables.
                fn_HeaderDisassembly();
                fn_jusinKakuninMessageDisassembly();
                fn_MessageDisassembly();
                fn_TrailerDisassembly();
            }
            catch (Exception ex) {
                // The exception is logged with a fixed source label, and the bare throw rethrows
                // it with its original stack trace.
                class_Developer_LorviDor.Console_Write(ex, @"C:\Users\dalritia-t\Documents\TFS\MR\VALMEVIO\CS\GalveVia_CII\class_CII.cs", 290, ".ctor");
                throw;
            }
        }

        /// <summary>
        /// 251バイト単位の分割
        /// </summary>
        private void fn_analysis() {
            // Only CII_251_List is replaced here. The three text lists keep their field
            // initializers, so a second call would append to them.
            CII_251_List = new List<byte[]>();

            /* byte配列切り出し list作成 */
            List<byte> byteL = CII_FullData.ToList();
            int i = 0;
            while (true) {
                i++;
                // A trailing piece shorter than 251 bytes is dropped. For example, 800 bytes give
                // three blocks, and the last 47 bytes appear in no list.
                if (byteL.Count < 251) break;

                byte[] one251 = byteL.GetRange(0, 251).ToArray();
                CII_251_List.Add(one251);

                CII_251_HexLine.Add(class_GalveVia_Aggregate.ToHexString(one251, HS));
                CII_251_8bitLine.Add(class_GalveVia_Aggregate.str_byteA_Parse(one251, enc8bit));
                CII_251_16bitLine.Add(class_GalveVia_Aggregate.str_byteA_Parse(one251, enc16bit));

                // Removing the consumed block means the next pass always reads from index 0.
                byteL.RemoveRange(0, 251);   // 処理済み分を削除
            }
        }

        /// <summary>
        /// MGHデータ分解
        /// </summary>
        private void fn_HeaderDisassembly() {
            dttb_MGH = new db.CII.CII_ElementDataTable();
            List<byte> CII_L_MessageGroupHeader = CII_MGH.ToList();

            /* ラムダ式 */
            int No = 0;
            // Each call takes the next byteLengh bytes from the front, records them raw, as hex
            // and decoded, then removes them. Calls therefore read consecutive fields, and their
            // order defines the layout.
            Action<string, int> fn_one = (string FormatName, int byteLengh) => {
                byte[] ba_data = CII_L_MessageGroupHeader.GetRange(0, byteLengh).ToArray();
                db.CII.CII_ElementRow Row = dttb_MGH.NewCII_ElementRow();

                Row.No = ++No;
                Row.Name = FormatName;
                Row.data = ba_data;
                Row.dataHex = class_GalveVia_Aggregate.ToHexString(ba_data, HS);
                Row.Length = byteLengh;

                Row.value8bit = Get8bv(ba_data);

                dttb_MGH.Rows.Add(Row);
                CII_L_MessageGroupHeader.RemoveRange(0, byteLengh);   // 処理済み分を削除
                return;
            };

            // The field lengths below add up to exactly 251:
            // 3+24+12+24+12+8+12+4+6+2+10+12+12+6+5+10+89. A longer total makes the last GetRange
            // throw.
            fn_one("分割区分", 1);
            fn_one("レコード区分", 1);
            fn_one("運用モード", 1);

            fn_one("受信センターコード:所属VANコード", 12);
            fn_one("受信センターコード:発信センターコード", 12);

            fn_one("発信者コード", 12);

            fn_one("受信センターコード:所属VANコード", 12);
            fn_one("受信センターコード:受信センターコード", 12);

            fn_one("受信者コード", 12);

            fn_one("BPID:機関", 4);
            fn_one("BPID:サブ機関", 2);
            fn_one("BPID:版", 2);

            fn_one("リザーブ", 12);

            fn_one("情報区分", 4);

            fn_one("第1トータル項目No:1", 3);
            fn_one("第1トータル項目No:2", 3);

            fn_one("フォーマットID", 2);

            fn_one("リザーブ", 10);

            fn_one("作成日付時刻", 12);

            fn_one("リザーブ", 12);

            fn_one("シンタックスIDバージョン", 6);

            fn_one("拡張モード", 1);
            fn_one("分割モード", 1);
            fn_one("文字コード:8", 1);
            fn_one("文字コード:16", 1);
            fn_one("非透過", 1);

            fn_one("第2トータル項目No:1", 5);
            fn_one("第2トータル項目No:2", 5);

            // Reserve bytes making the 29 header fields fill the full 251-byte block.
            fn_one("リザーブ", 89);

            return;
        }

        /// <summary>
        /// CNMデータ分解
        /// </summary>
        private void fn_MessageDisassembly() {
            dttb_CMN = new db.CII.CII_MessageDataTable();
            List<byte> CII_L_CNM = CII_CNM.ToList();

            // Set by any of the markers F0, F2, F7, F8 or 20 and never cleared. From then on, tag
            // items are read with a two-byte tag instead of a one-byte tag.
            bool flugJousho = false;
            int No = 0;
            // Set by fn_one when the message length bytes are 80 80. The fixed prefix then reads
            // an extra indicator byte and a 7-byte extended length.
            bool MessageLength8080 = false;

            /* ラムダ式 */
            Action<string, int> fn_one = (string FormatName, int byteLengh) => {
                byte[] ba_data = CII_L_CNM.GetRange(0, byteLengh).ToArray();
                db.CII.CII_MessageRow Row = dttb_CMN.NewCII_MessageRow();

                Row.No = ++No;
                Row.data = ba_data;
                Row.dataHex = class_GalveVia_Aggregate.ToHexString(ba_data, HS);
                // Tag and MultiCount of -1 mark a structural row, which GetCMN_Artifact filters
                // out.
                Row.Tag = -1;
                Row.Length = byteLengh;
                Row.MultiCount = -1;

                /* メッセージ長だったら */
                Row.TagName = FormatName;
                if (FormatName == "メッセージ長") {
                    Row.value = class_GalveVia_Aggregate.int_Digit16_Convert(class_GalveVia_Aggregate.ToHexString(ba_data)).ToString();
                    // The length bytes 80 80 are not treated as a length. The row is renamed, and
                    // the flag is raised for the caller to read the extended length fields.
                    if (class_GalveVia_Aggregate.ToHexString(ba_data) == "8080") {
                        Row.TagName = "メッセージ長指示子(固定値)";
                        MessageLength8080 = true;
                    }
                }
                else {
                    Row.value = Get8bv(ba_data);
                }
                dttb_CMN.Rows.Add(Row);
                CII_L_CNM.RemoveRange(0, byteLengh);   // 処理済み分を削除
                return;
            };

            #region Type 1 & 2
            /* メッセージのタイプ判定 */
            bool typeJudge = true;

            // Multi-detail state: MultiDetail holds between an FA header and an FC trailer.
            // MultiCount starts at 1 at FA, rises by one at each FB and is set to -1 at FC.
            // MultiLevel is the decoded byte that follows FA.
            bool MultiDetail = false;
            int MultiCount = 0;
            string MultiLevel = null;

            #endregion

            /* タグ参照 */
            db.CII.CINET_TagListDataTable TagDb = class_CII.dttb_Get_CINET_TagList();

            /* ラムダ式 */
            Action<int, byte[], db.CII.CII_MessageRow> fn_TagName = (int Tag, byte[] data, db.CII.CII_MessageRow CII_MessageRow) => {
                // Tags are matched against the resource tag list loaded once per parse. If a tag
                // appears more than once, the first matching row supplies name, attribute and
                // KMtype.
                EnumerableRowCollection<db.CII.CINET_TagListRow> Query = TagDb.Where(w => w.Tag == Tag);
                if (Query.Any()) {
                    db.CII.CINET_TagListRow ar = Query.ToArray()[0];
                    CII_MessageRow.TagName = ar.Name;
                    CII_MessageRow.attribute = ar.attribute;
                    // The attribute chooses the decoder: "K" decodes as JIS X 0208 via Get16bv,
                    // "M" decodes as Shift_JIS, and any other attribute decodes as 8-bit. Unknown
                    // tags get "不明" and 8-bit text.
                    switch (ar.attribute) {
                        case "K":
                            CII_MessageRow.value = Get16bv(data);
                            break;

                        case "M":
                            CII_MessageRow.value = GetJbv(data);
                            break;

                        default:
                            CII_MessageRow.value = Get8bv(data);
                            break;
                    }
                    CII_MessageRow.KMType = ar.KMtype;
                }
                else {
                    CII_MessageRow.TagName = "不明";
                    CII_MessageRow.value = Get8bv(data);
                    CII_MessageRow.KMType = "不明";
                }
            };

            while (true) {
                #region Type1 & Type2以外
                // Only the first pass strips the split markers and reads the fixed prefix. Later
                // passes go straight to marker and item dispatch.
                if (typeJudge) {
                    #region 先取制御

                    /* 250バイトごとの分割区分(先取)を取り出す */
                    for (int i = 0; i < CII_251_List.Count - 2; i++) {

                        // Each middle block's first byte is a split marker at CNM offset 251*i.
                        // Every earlier removal shifts it left by one, so it sits at 250*i.
                        // Example: 1004 bytes give four blocks and two markers, removed at offsets
                        // 0 and then 250.
                        int start = 250 * (i + 0);
                        byte[] b_SENTO = CII_L_CNM.GetRange(start + 0, 1).ToArray();

                        db.CII.CII_MessageRow Row = dttb_CMN.NewCII_MessageRow();
                        Row.No = ++No;
                        Row.Tag = -1;
                        Row.MultiCount = -1;
                        Row.Length = 1;
                        Row.data = b_SENTO;
                        Row.dataHex = class_GalveVia_Aggregate.ToHexString(b_SENTO, HS);
                        Row.TagName = "分割区分(先取)";
                        Row.value = Get8bv(b_SENTO);
                        dttb_CMN.Rows.Add(Row);
                        CII_L_CNM.RemoveRange(start + 0, 1);
                    }
                    #endregion
                    // The fixed prefix is read once: record division (1), sequence number (5) and
                    // message length (2), plus 1+7 extended bytes when the length was 80 80.
                    fn_one("レコード区分", 1);
                    fn_one("シーケンスNo", 5);
                    fn_one("メッセージ長", 2);
                    if (MessageLength8080) {
                        fn_one("メッセージ長指示子", 1);
                        fn_one("メッセージ長(拡張)", 7);

                    }
                    typeJudge = false;
                }
                #endregion

                // The loop ends only when every byte is consumed. An item whose length runs past
                // the remaining bytes throws from GetRange, and the constructor rethrows the
                // exception.
                if (CII_L_CNM.Count == 0) break;

                // Marker bytes are tested before item parsing, so an item can never start with one
                // of these byte values.
                if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"F0")[0]) {
                    flugJousho = true;
                    fn_one("拡張モード指示子", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"F2")[0]) {
                    flugJousho = true;
                    fn_one("データ長拡張子", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"F7")[0]) {
                    flugJousho = true;
                    fn_one("メッセージ長指示子", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"F8")[0]) {
                    flugJousho = true;
                    fn_one("バイナリーデータ補正子", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"20")[0]) {
                    flugJousho = true;
                    fn_one("リザーブ", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"F9")[0]) {
                    fn_one("インターナルセグメント指示子", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"FA")[0]) {
                    fn_one("マルチ明細ヘッダー", 1);
                    MultiDetail = true;
                    MultiCount = 1;
                    // The byte after FA is the multi-detail level. It is removed here without a
                    // row of its own and is stamped on every item until FC.
                    byte[] MultiLevel_data = CII_L_CNM.GetRange(0, 1).ToArray();
                    MultiLevel = Get8bv(MultiLevel_data);
                    CII_L_CNM.RemoveRange(0, 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"FB")[0]) {
                    MultiCount++;
                    fn_one("マルチ明細改行マーク", 1);
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"FC")[0]) {
                    MultiCount = -1;
                    fn_one("マルチ明細トレーラ", 1);
                    MultiDetail = false;
                }
                else if (CII_L_CNM[0] == class_GalveVia_Aggregate.byteA_FromHexString(@"FE")[0]) {
                    fn_one("トレーラ", 1);
                }
                else {
                    // In one-byte-tag form, byte 0 is the tag, byte 1 the length and the next
                    // Length bytes the value. For example, 05 03 41 42 43 yields a 5-byte row with
                    // a 3-byte value.
                    if (!flugJousho) {
                        byte[] TAG = CII_L_CNM.GetRange(0, 1).ToArray();
                        int Length = class_GalveVia_Aggregate.int_Digit16_Convert(class_GalveVia_Aggregate.ToHexString(CII_L_CNM.GetRange(1, 1).ToArray()).TrimStart('0'));
                        byte[] Value = CII_L_CNM.GetRange(2, 0 + Length).ToArray();
                        byte[] All = CII_L_CNM.GetRange(0, 2 + Length).ToArray();

                        db.CII.CII_MessageRow Row = dttb_CMN.NewCII_MessageRow();
                        Row.No = ++No;
                        Row.data = All;
                        Row.dataHex = class_GalveVia_Aggregate.ToHexString(All, HS);
                        Row.Tag = class_GalveVia_Aggregate.int_Digit16_Convert(class_GalveVia_Aggregate.ToHexString(TAG));
                        Row.Length = Length;
                        Row.MultiCount = MultiCount;
                        if (MultiDetail) Row.MultiLevel = MultiLevel;

                        fn_TagName(Row.Tag, Value, Row);

                        // The view reads "[tag]name=value", with "[n回目]" inserted after the tag
                        // only while MultiCount is positive, that is, inside a multi-detail block.
                        Row.view = string.Format("[{0}]{3}{1}={2}", Row.Tag, Row.TagName, Row.value, Row.MultiCount > 0 ? string.Format("[{0}回目]", Row.MultiCount) : "");
                        dttb_CMN.Rows.Add(Row);
                        CII_L_CNM.RemoveRange(0, 2 + Length);   // 処理済み分を削除
                    }
                    else {
                        // In two-byte-tag form, bytes 0-1 are the tag, byte 2 the length and the
                        // value follows, so each row spans 3 + Length bytes.
                        byte[] TAG = CII_L_CNM.GetRange(0, 2).ToArray();
                        int Length = class_GalveVia_Aggregate.int_Digit16_Convert(class_GalveVia_Aggregate.ToHexString(CII_L_CNM.GetRange(2, 1).ToArray()).TrimStart('0'));
                        byte[] Value = CII_L_CNM.GetRange(3, 0 + Length).ToArray();
                        byte[] All = CII_L_CNM.GetRange(0, 3 + Length).ToArray();

                        db.CII.CII_MessageRow Row = dttb_CMN.NewCII_MessageRow();
                        Row.No = ++No;
                        Row.data = All;
                        Row.dataHex = class_GalveVia_Aggregate.ToHexString(All, HS);
                        Row.Tag = class_GalveVia_Aggregate.int_Digit16_Convert(class_GalveVia_Aggregate.ToHexString(TAG));
                        Row.Length = Length;
                        Row.MultiCount = MultiCount;
                        if (MultiDetail) {
                            Row.MultiLevel = MultiLevel;
                        }

                        fn_TagName(Row.Tag, Value, Row);

                        Row.view = string.Format("[{0}]{3}{1}={2}", Row.Tag, Row.TagName, Row.value, Row.MultiCount > 0 ? string.Format("[{0}回目]", Row.MultiCount) : "");
                        dttb_CMN.Rows.Add(Row);
                        CII_L_CNM.RemoveRange(0, 3 + Length);   // 処理済み分を削除
                    }
                }
            }
        }

        /// <summary>
        /// 受信確認メッセージデータ分解
        /// </summary>
        private void fn_jusinKakuninMessageDisassembly() {
            // The middle part is read as a fixed 251-byte receipt-confirmation layout: 7 general
            // bytes, 129 header-style bytes and 115 result bytes. The middle part must be at least
            // 251 bytes, so the full data must be at least 753 bytes, or GetRange throws.
            dttb_MGJ = new db.CII.CII_ElementDataTable();
            List<byte> byteL = CII_CNM.ToList();

            /* ラムダ式 */
            int No = 0;
            Action<string, int> fn_one = (string FormatName, int byteLengh) => {
                byte[] ba_data = byteL.GetRange(0, byteLengh).ToArray();
                db.CII.CII_ElementRow Row = dttb_MGJ.NewCII_ElementRow();

                Row.No = ++No;
                Row.Name = FormatName;
                Row.data = ba_data;
                Row.dataHex = class_GalveVia_Aggregate.ToHexString(ba_data, HS);
                Row.Length = byteLengh;

                Row.value8bit = Get8bv(ba_data);

                dttb_MGJ.Rows.Add(Row);
                byteL.RemoveRange(0, byteLengh);   // 処理済み分を削除
                return;
            };

            /* 一般的な受信確認 */
            fn_one("分割区分", 1);
            fn_one("レコード区分", 1);
            fn_one("シーケンスNo", 5);

            /* MGH */
            fn_one("分割区分", 1);
            fn_one("レコード区分", 1);
            fn_one("運用モード", 1);

            fn_one("受信センターコード:所属VANコード", 12);
            fn_one("受信センターコード:発信センターコード", 12);

            fn_one("発信者コード", 12);

            fn_one("受信センターコード:所属VANコード", 12);
            fn_one("受信センターコード:受信センターコード", 12);

            fn_one("受信者コード", 12);

            fn_one("BPID:機関", 4);
            fn_one("BPID:サブ機関", 2);
            fn_one("BPID:版", 2);

            fn_one("リザーブ", 12);

            fn_one("情報区分", 4);

            fn_one("第1トータル項目No:1", 3);
            fn_one("第1トータル項目No:2", 3);

            fn_one("フォーマットID", 2);

            fn_one("リザーブ", 10);

            fn_one("作成日付時刻", 12);


            /* 確認結果 */
            fn_one("分割区分" , 1);
            fn_one("レコード区分" , 1);

            fn_one("最終シーケンス番号" , 5);

            fn_one("トータル項目No:項目合計1" , 15);
            fn_one("トータル項目No:項目合計2" , 15);

            fn_one("エラーフラグ1" , 2);

            fn_one("エラーフラグ2" , 2);

            fn_one("エラーフラグ3" , 2);

            fn_one("エラーフラグ4" , 2);

            fn_one("エラーフラグ5" , 2);

            fn_one("日付時刻" , 12);

            // The 56 reserve bytes bring the receipt-confirmation layout to exactly 251 bytes.
            fn_one("リザーブ" , 56);
            
            return;
        }

        /// <summary>
        /// MGTデータ分解
        /// </summary>
        private void fn_TrailerDisassembly() {
            // The trailer layout is 1+1+5+15+15+214 = 251 bytes, matching the CII_MGT slice
            // exactly.
            dttb_MGT = new db.CII.CII_ElementDataTable();
            List<byte> byteL = CII_MGT.ToList();

            /* ラムダ式 */
            int No = 0;
            Action<string, int> fn_one = (string FormatName, int byteLengh) => {
                byte[] ba_data = byteL.GetRange(0, byteLengh).ToArray();
                db.CII.CII_ElementRow Row = dttb_MGT.NewCII_ElementRow();

                Row.No = ++No;
                Row.Name = FormatName;
                Row.data = ba_data;
                Row.dataHex = class_GalveVia_Aggregate.ToHexString(ba_data, HS);
                Row.Length = byteLengh;

                Row.value8bit = Get8bv(ba_data);

                dttb_MGT.Rows.Add(Row);
                byteL.RemoveRange(0, byteLengh);   // 処理済み分を削除
                return;
            };

            fn_one("分割区分", 1);
            fn_one("レコード区分", 1);

            fn_one("最終シーケンス番号", 5);

            fn_one("トータル項目No:項目合計1", 15);
            fn_one("トータル項目No:項目合計2", 15);

            fn_one("リザーブ", 214);

            return;
        }

        #endregion

        #region Z_デストラクタ

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes later calls do nothing. A disposing call clears the CII_FullData and
        /// dttb_MGH references.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    this.CII_FullData = null;
                    this.dttb_MGH = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose() {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
        }
        #endregion
    }
}
