/*
 * Holds company records for the local database: a shared base with certificate, CensNo, company
 * code, name, update counter, delete flag and certificate MID; an own-company type with mail
 * settings and a contact list; a plain contact record; a run-log record; and an other-company type
 * that reads and writes 他社M itself. class_tashaM loads a row by CensNo or by company code, through
 * its constructors or bol_SetCensNo, copies the columns into its properties and loads the matching
 * certificate file from the serial number in 証明書M. int_tashaM_Save chooses between insert and
 * update, registers a new certificate in 証明書M when needed, and allocates certificate IDs from the
 * largest ID found across four tables. All SQL for an instance goes through its own cls_SQL_Local,
 * and string values placed in SQL literals pass through str_Escape.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALMEVIO;
using System.Data;

namespace LitesNaviCommon
{
    /// <summary>
    /// 会社の親クラスです
    /// </summary>
    public class class_CINET_Company
    {
        /// <summary>
        /// 企業の証明書です
        /// </summary>
        public class_CINET_Cert cls_cert;

        /// <summary>
        /// CENSシステムの“文書番号”
        /// </summary>
        public string str_CensNo
        {
            // In class_tashaM this is filled from the CensNo column only when the row was read
            // with CensNo selected; when it is non-blank, int_tashaM_Save matches the row by it
            // instead of by company code.
            get;
            set;
        }

        /// <summary>
        /// フ゜ロハ゛イタシ゛ャ会社標準企業ＣＤ
        /// </summary>
        public string str_company_code
        {
            // For class_tashaM this is the 他社CD key used by delete, the existence check and save
            // whenever no CensNo is set.
            get;
            set;
        }

        /// <summary>
        /// フ゜ロハ゛イタシ゛ャ会社名
        /// </summary>
        public string str_company_name
        {
            get;
            set;
        }

        /// <summary>
        /// 更新カウンタです
        /// </summary>
        public int int_Counter
        {
            // Read from 更新カウンタ; int_tashaM_Save never writes this property back but sets the
            // column to 0 on insert and to 更新カウンタ + 1 on update.
            get;
            set;
        }

        /// <summary>
        /// 削除区分です
        /// </summary>
        public string str_Delete_Type
        {
            // Set from 削除区分; bol_tashaM_Delete marks a row by writing '1', while int_tashaM_Save
            // always writes '0', so saving a deleted company makes it active again.
            get;
            set;
        }

        /// <summary>
        /// 証明書MIDです
        /// </summary>
        public int int_cert_MID
        {
            // Links the company to a row of 証明書M; the loaders use it to look up the certificate
            // serial number, and int_tashaM_Save replaces it with a found or newly allocated ID
            // when a certificate is ready.
            get; set;
        }
    }

    /// <summary>
    /// 自社M、class_CINET_Companyクラスです
    /// </summary>
    public class class_jishaM : class_CINET_Company
    {
        /// <summary>
        /// Mail用のクラスです
        /// </summary>
        public VALMEVIO.class_Mail_Element cls_Mail;


        /// <summary>
        /// 代表者氏名です
        /// </summary>
        public string str_CEO
        {
            get;
            set;
        }
        
        /// <summary>
        /// 自社担当者Mです
        /// </summary>
        public List<class_jishaTantoshaM> list_jishaTantoshaM;

        /// <summary>
        /// クラスのインスタンス生成に伴い初期化します
        /// </summary>
        public class_jishaM()
        {
            // Both members are created here, so a new instance never has a null mail element or
            // contact list.
            cls_Mail = new VALMEVIO.class_Mail_Element();
            list_jishaTantoshaM = new List<class_jishaTantoshaM>();
        }
    }

    /// <summary>
    /// 自社担当者M
    /// </summary>
    public class class_jishaTantoshaM
    {
        /// <summary>
        /// 自社担当者MID
        /// </summary>
        public int int_MID
        {
            // Plain record of one contact, kept in class_jishaM.list_jishaTantoshaM; it has no
            // behaviour of its own.
            get;
            set;
        }
        /// <summary>
        /// 押印可否
        /// </summary>
        public string str_Approva
        {
            get;
            set;
        }
        /// <summary>
        /// 氏名
        /// </summary>
        public string str_Name
        {
            get;
            set;
        }
        /// <summary>
        /// パスワード
        /// </summary>
        public string str_Password
        {
            get;
            set;
        }
        /// <summary>
        /// 部署
        /// </summary>
        public string str_Department
        {
            get;
            set;
        }
        /// <summary>
        /// 郵便番号
        /// </summary>
        public string str_PostNo
        {
            get;
            set;
        }
        /// <summary>
        /// 都道府県
        /// </summary>
        public string str_State
        {
            get;
            set;
        }
        /// <summary>
        /// 電話番号
        /// </summary>
        public string str_TEL
        {
            get;
            set;
        }/// <summary>
        /// FAX番号
        /// </summary>
        public string str_FAX
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 他社M、class_CINET_Companyクラスです
    /// </summary>
    public class class_tashaM : class_CINET_Company
    {
        /// <summary>
        /// フ゜ロハ゛イタシ゛ャ会社企業メールアドレス
        /// </summary>
        public string str_mail_address
        {
            // Read from and saved to 他社メールアドレス; unlike the certificate mail address it is not
            // taken from cls_cert.
            get;
            set;
        }

        /// <summary>
        /// 他社一覧の表示、非表示です
        /// 企業検索でも使います
        /// </summary>
        public bool bol_List_Visible
        {
            // Stored as '1' for true and '0' for false in 会社一覧表示フラグ; on load, any text other than
            // '1' gives false.
            get;
            set;
        }

        /// <summary>
        /// サブアカウント受領時の転送アドレスです
        /// </summary>
        public string str_Transfer_mail_address
        {
            // Saved as an empty string when null, because int_tashaM_Save writes it with ?? "".
            get;
            set;
        }

        /// <summary>
        /// クラウドサーバーと接続するクラスです
        /// </summary>
        private class_LitesNavi_Cloud_SQL cls_SQL_Cloud = new class_LitesNavi_Cloud_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString);

        /// <summary>
        /// ローカルサーバーと接続するクラスです
        /// </summary>
        private VALMEVIO.class_SQL cls_SQL_Local = new VALMEVIO.class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString);

        /// <summary>
        /// 空のクラスのインスタンスを生成します
        /// </summary>
        public class_tashaM()
        {
            // Leaves every property at its default and cls_cert null; the field initializers above
            // still create both SQL helpers.
            ;
        }

        /// <summary>
        /// 引数に該当するＩＤのインスタンスを生成します
        /// </summary>
        /// <param name="e"></param>
        /// <param name="Value"></param>
        public class_tashaM(e_WhereType e, string Value)
        {
            // Hands the SQL helper the MethodBase of this constructor before the statement is
            // built.
            System.Reflection.MethodBase method = MethodInfo.GetCurrentMethod();
            cls_SQL_Local.p_mb_SQL = method;

            // The statement is passed through p_str_SQL fragment by fragment, in select, column,
            // from and where order; the leading spaces in the column and table fragments are what
            // keep the words apart.
            cls_SQL_Local.p_str_SQL = "select";
            cls_SQL_Local.p_str_SQL = " 更新日,";
            cls_SQL_Local.p_str_SQL = " 更新操作者,";
            cls_SQL_Local.p_str_SQL = " 更新画面ＩＤ,";
            cls_SQL_Local.p_str_SQL = " 更新カウンタ,";
            cls_SQL_Local.p_str_SQL = " 削除区分,";
            cls_SQL_Local.p_str_SQL = " 表示Ｎｏ,";
            cls_SQL_Local.p_str_SQL = " CensNo,";
            cls_SQL_Local.p_str_SQL = " 他社ＣＤ,";
            cls_SQL_Local.p_str_SQL = " 他社ＣＤ２,";
            cls_SQL_Local.p_str_SQL = " 他社証明書標準企業ＣＤ,";
            cls_SQL_Local.p_str_SQL = " 他社名,";
            cls_SQL_Local.p_str_SQL = " 他社代表者氏名,";
            cls_SQL_Local.p_str_SQL = " 証明書MID,";
            cls_SQL_Local.p_str_SQL = " 他社メールアドレス,";
            cls_SQL_Local.p_str_SQL = " 他社証明書メールアドレス,";
            cls_SQL_Local.p_str_SQL = " 他社転送先メールアドレス１,";
            cls_SQL_Local.p_str_SQL = " 会社一覧表示フラグ";
            cls_SQL_Local.p_str_SQL = "from";
            cls_SQL_Local.p_str_SQL = " 他社M ";
            cls_SQL_Local.p_str_SQL = "where ";
            // Adds the one condition chosen by e, with Value's quotes doubled by str_Escape:
            // CensNo compares the CensNo column, company_code compares 他社ＣＤ. For example, Value
            // A'B becomes CensNo = 'A''B'.
            switch (e)
            {
                case e_WhereType.CensNo:
                    cls_SQL_Local.str_SQL(" CensNo = '{0}'", str_Escape(Value));
                    break;
                case e_WhereType.company_code:
                    cls_SQL_Local.str_SQL(" 他社ＣＤ = '{0}'", str_Escape(Value));
                    break;
            }

            DataRow dtr = null;
            // A failed query is written to the console and treated like a missing row, so a query
            // error does not escape from this select.
            try
            {
                dtr = cls_SQL_Local.dtr_SQL_Select();
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
            }

            // With no row, only cls_cert is set, to an empty certificate; every other property
            // keeps its default, so str_company_code, for example, stays null.
            if (dtr == null)
            {
                cls_cert = new class_CINET_Cert();
                return;
            }

            // The counter and certificate MID go through int_Parse because the row values are read
            // as text; the list flag is true only for the text '1'.
            int_Counter = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dtr["更新カウンタ"].ToString());
            str_Delete_Type = dtr["削除区分"].ToString();
            str_CensNo = dtr["CensNo"].ToString();
            str_company_code = dtr["他社ＣＤ"].ToString();
            str_company_name = dtr["他社名"].ToString();
            str_mail_address = dtr["他社メールアドレス"].ToString();
            str_Transfer_mail_address = dtr["他社転送先メールアドレス１"].ToString();
            bol_List_Visible = dtr["会社一覧表示フラグ"].ToString() == "1" ? true : false;
            int_cert_MID = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dtr["証明書MID"].ToString());
            // The certificate is found in two steps: the serial number is read from 証明書M by
            // int_cert_MID, then str_der_FileName turns it into a file name under the KEYMANAGE
            // folder, and class_CINET_Cert is built from that path.
            cls_cert = new class_CINET_Cert(class_Path_And_Name.Dir.KEYMANAGE + 
                class_CINET_Cert.str_der_FileName(
                cls_SQL_Local.SQL_Result_OneCell2<string>(null, "select シリアルナンバー from 証明書M where 証明書MID = {0}", int_cert_MID)));
        }

        /// <summary>
        /// フ゜ロハ゛イタシ゛ャ会社標準企業ＣＤを指定して、自クラスを生成する
        /// </summary>
        /// <param name="_str_company_code"></param>
        public class_tashaM(string _str_company_code)
        {
            // CensNo is not selected on this path, so str_CensNo stays null after loading; the
            // result of bol_Instance is discarded, and a miss shows only as an empty cls_cert.
            bol_Instance("他社CD = '" + str_Escape(_str_company_code) + "'", false);
            return;
        }

        /// <summary>
        /// 条件に該当する他社Mのデータで自クラスを設定する
        /// </summary>
        /// <param name="str_Where"></param>
        /// <param name="bol_CensNo"></param>
        private bool bol_Instance(string str_Where, bool bol_CensNo)
        {
            // Init_SQL runs first because bol_Instance can be called on an instance whose
            // cls_SQL_Local has already been used, as bol_SetCensNo does.
            cls_SQL_Local.Init_SQL();

            cls_SQL_Local.p_str_SQL = "select";
            cls_SQL_Local.p_str_SQL = " 更新日,";
            cls_SQL_Local.p_str_SQL = " 更新操作者,";
            cls_SQL_Local.p_str_SQL = " 更新画面ＩＤ,";
            cls_SQL_Local.p_str_SQL = " 更新カウンタ,";
            cls_SQL_Local.p_str_SQL = " 削除区分,";
            cls_SQL_Local.p_str_SQL = " 表示Ｎｏ,";
            // CensNo is selected only when asked for, and the row is read from it under the same
            // flag below, so the two checks must stay in step.
            if (bol_CensNo) cls_SQL_Local.p_str_SQL = " CensNo,";
            cls_SQL_Local.p_str_SQL = " 他社ＣＤ,";
            cls_SQL_Local.p_str_SQL = " 他社ＣＤ２,";
            cls_SQL_Local.p_str_SQL = " 他社証明書標準企業ＣＤ,";
            cls_SQL_Local.p_str_SQL = " 他社名,";
            cls_SQL_Local.p_str_SQL = " 他社代表者氏名,";
            cls_SQL_Local.p_str_SQL = " 証明書MID,";
            cls_SQL_Local.p_str_SQL = " 他社メールアドレス,";
            cls_SQL_Local.p_str_SQL = " 他社証明書メールアドレス,";
            cls_SQL_Local.p_str_SQL = " 他社転送先メールアドレス１,";
            cls_SQL_Local.p_str_SQL = " 会社一覧表示フラグ";
            cls_SQL_Local.p_str_SQL = "from";
            cls_SQL_Local.p_str_SQL = " 他社M ";
            cls_SQL_Local.p_str_SQL = "where ";
            // str_Where goes into the statement as it is, so every caller must escape its values
            // first, as the string constructor and bol_SetCensNo do with str_Escape.
            cls_SQL_Local.p_str_SQL = " " + str_Where;

            DataTable dtb = cls_SQL_Local.dttb_SQL_Select();

            // Only the first row is used when IsReady(1) holds; otherwise cls_cert becomes an
            // empty certificate, the other properties keep whatever they held, and false is
            // returned.
            if (dtb.IsReady(1))
            {
                DataRow dtr = dtb.Rows[0];
                int_Counter = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dtr["更新カウンタ"].ToStr());
                str_Delete_Type = dtb.Rows[0]["削除区分"].ToStr();
                if (bol_CensNo) str_CensNo = dtr["CensNo"].ToStr();
                str_company_code = dtr["他社ＣＤ"].ToStr();
                str_company_name = dtr["他社名"].ToStr();
                str_mail_address = dtr["他社メールアドレス"].ToStr();
                str_Transfer_mail_address = dtr["他社転送先メールアドレス１"].ToStr();
                bol_List_Visible = dtr["会社一覧表示フラグ"].ToStr() == "1" ? true : false;
                int_cert_MID = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dtr["証明書MID"].ToStr());
                cls_cert = new class_CINET_Cert(class_Path_And_Name.Dir.KEYMANAGE + 
                    class_CINET_Cert.str_der_FileName(
                    cls_SQL_Local.SQL_Result_OneCell2<string>(null, "select シリアルナンバー from 証明書M where 証明書MID = {0}", int_cert_MID)));
                return true;
            }
            else
            {
                cls_cert = new class_CINET_Cert();
                return false;
            }
        }

        /// <summary>
        /// CENSシステムの“文書番号”を指定して、自クラスを生成する
        /// </summary>
        /// <param name="str_CensNo"></param>
        /// <returns></returns>
        public bool bol_SetCensNo(string str_CensNo)
        {
            // Reloads this instance from the 他社M row whose CensNo matches, this time selecting and
            // setting str_CensNo; it returns false when no row is ready.
            return bol_Instance("CensNo = '" + str_Escape(str_CensNo) + "'", true);
        }

        #region "非共通の機能"

        /// <summary>
        /// 他社Mを削除区分で削除する
        /// </summary>
        public bool bol_tashaM_Delete(string str_company_code = null)
        {
            // A logical delete: the row stays and only 削除区分 becomes '1'. The argument wins when it
            // is given, otherwise this instance's code is used, and the result is whatever bol_SQL
            // reports.
            return cls_SQL_Local.bol_SQL("update 他社M set 削除区分 = '1' where 他社CD = '{0}'", str_Escape(str_company_code?? this.str_company_code));
        }

        /// <summary>
        /// 他社Mに存在しているか判定する
        /// </summary>
        public bool bol_tashaM_Already(string str_company_code = null)
        {
            // Counts rows with the given or own company code without looking at 削除区分, so a
            // logically deleted company still counts as present.
            cls_SQL_Local.p_str_SQL = "select"; 
            cls_SQL_Local.p_str_SQL = " count(*)";
            cls_SQL_Local.p_str_SQL = "from"; 
            cls_SQL_Local.p_str_SQL = " 他社M";
            cls_SQL_Local.p_str_SQL = "where";
            cls_SQL_Local.p_str_SQL = " 他社CD = '" + str_Escape(str_company_code?? this.str_company_code) + "' ";

            // A null result from the count becomes -1 and so reads as not present.
            return (cls_SQL_Local.SQL_Result_OneCell<int>(null) ?? -1) > 0;
        }

        /// <summary>
        /// 他社Mを保存する
        /// 1更新成功
        /// 0新規登録成功
        /// -1保存失敗
        /// </summary>
        public int int_tashaM_Save()
        {
            // A non-blank CensNo makes CensNo the key for both the insert-or-update choice and the
            // update condition; otherwise the company code is the key.
            bool bol_censno_use = !string.IsNullOrWhiteSpace(str_CensNo);
            bool bol_single_post;
            if (bol_censno_use)
            {
                // Update only when exactly one row has this CensNo; a count of 0, a count of 2 and
                // a null result all make bol_single_post true, which means insert.
                bol_single_post = cls_SQL_Local.SQL_Result_OneCell<int>("select count(*) from 他社M where CensNo = '{0}'", str_Escape(str_CensNo)) == 1 ? false : true;
            }
            else
            {
                bol_single_post = !bol_tashaM_Already(str_company_code);
            }

            // Columns are set on cls_SQL_Local here and written together by Insert_Update_from at
            // the end; values given with SqlDbType.Udt are SQL expressions such as getdate() and
            // 更新カウンタ + 1 rather than literals.
            cls_SQL_Local.Insert_Update("更新日", "getdate()", System.Data.SqlDbType.Udt);
            cls_SQL_Local.Insert_Update("更新操作者", "int_tashaM_Save", System.Data.SqlDbType.NVarChar);
            cls_SQL_Local.Insert_Update("更新画面ID", "class_tashaM", System.Data.SqlDbType.NVarChar);
            // A new row starts its counter at 0; an update adds 1 to the stored counter inside
            // SQL, so int_Counter is neither read nor changed here.
            if (bol_single_post)
            {
                cls_SQL_Local.Insert_Update("更新カウンタ", 0, System.Data.SqlDbType.SmallInt);
            }
            else { cls_SQL_Local.Insert_Update("更新カウンタ", "更新カウンタ + 1", System.Data.SqlDbType.Udt); }
            cls_SQL_Local.Insert_Update("削除区分", "0", System.Data.SqlDbType.NVarChar);
            // Columns written only when bol_single_post is true are insert-time defaults; on
            // update they are left out of the column list.
            if (bol_single_post) { cls_SQL_Local.Insert_Update("表示No", "0", System.Data.SqlDbType.NVarChar); }
            cls_SQL_Local.Insert_Update("他社CD", str_company_code, System.Data.SqlDbType.NVarChar);
            if (bol_single_post) { cls_SQL_Local.Insert_Update("他社CD2", "0000000000", System.Data.SqlDbType.NVarChar); }
            cls_SQL_Local.Insert_Update("他社名", str_company_name, System.Data.SqlDbType.NVarChar);
            if (bol_censno_use) { cls_SQL_Local.Insert_Update("CensNo", str_CensNo, System.Data.SqlDbType.NVarChar); }

            // Certificate details are written only when cls_cert exists and bol_Standby is set; a
            // known serial number of type 1 in 証明書M reuses its 証明書MID, otherwise a new ID is
            // allocated and a certificate row is inserted below.
            if (cls_cert != null && cls_cert.bol_Standby)
            {
                bool isNewCert = false;

                DataTable dtb =
                    cls_SQL_Local.dttb_SQL_Select("select 証明書MID from 証明書M where シリアルナンバー = '{0}' and 証明書タイプ = 1",
                    str_Escape(cls_cert.str_serial_number));
                if(dtb.Rows.Count > 0)
                {
                    // The ID is parsed from the text of the first row returned for this serial
                    // number.
                    int_cert_MID = VALMEVIO.class_GalveVia_Aggregate.int_Parse(dtb.Rows[0][0].ToString());
                }
                else
                {
                    isNewCert = true;

                    int_cert_MID = int_Get_NewCertMID();
                }

                // The certificate is exported as a .p7b file named after its company code in the
                // Certs folder, and that file is passed to RSMailImportPKCS7 with the company
                // name, for new and known certificates alike.
                string fullPath = class_Path_And_Name.Dir.Certs + cls_cert.str_company_code;
                cls_cert.bol_cert_Export(fullPath, class_CINET_Cert.enum_CertExtensionType.p7b);
                class_RSMail_DLL_Declare.RSMailImportPKCS7(fullPath + ".p7b", str_company_name);

                if (isNewCert)
                {
                    // A separate class_SQL keeps the 証明書M columns apart from the 他社M columns
                    // already set on cls_SQL_Local; the null condition makes this write an insert.
                    class_SQL q = new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString);
                    q.Insert_Update("更新日", "getdate()", SqlDbType.Udt);
                    q.Insert_Update("更新操作者", "int_tashaM_Save", SqlDbType.NVarChar);
                    q.Insert_Update("更新画面ID", "class_tashaM", SqlDbType.NVarChar);
                    // For a new certificate row, both 表示No and 証明書MID take the new ID, and type 1
                    // matches the lookup above.
                    q.Insert_Update("表示No", int_cert_MID, SqlDbType.Int);//新規のみ
                    q.Insert_Update("証明書MID", int_cert_MID, SqlDbType.Int);//新規のみ
                    q.Insert_Update("証明書タイプ", 1, SqlDbType.SmallInt);//新規のみ
                    q.Insert_Update("パスフレーズ", "null", SqlDbType.Udt);//新規のみ
                    q.Insert_Update("証明書発行機関", cls_cert.str_issuer_all, SqlDbType.NVarChar);
                    // The owner text is cut to its first 128 characters, and both validity dates
                    // are stored as text from ToStringUSA3.
                    q.Insert_Update("所有者", VALMEVIO.class_GalveVia_Aggregate.Left(cls_cert.str_inner_all, 128), SqlDbType.NVarChar);
                    q.Insert_Update("証明書フィンガプリント", cls_cert.str_thumbprint, SqlDbType.NVarChar);
                    q.Insert_Update("シリアルナンバー", cls_cert.str_serial_number, SqlDbType.NVarChar);
                    q.Insert_Update("開始有効期限", cls_cert.dtt_valid_from.ToStringUSA3(), SqlDbType.NVarChar);
                    q.Insert_Update("終了有効期限", cls_cert.dtt_valid_To.ToStringUSA3(), SqlDbType.NVarChar);
                    q.Insert_Update("備考", "null", SqlDbType.Udt);//新規のみ
                    q.Insert_Update_from("証明書M", null);
                }

                // Both branches set the same three certificate columns on 他社M, so this list must
                // stay matched with the no-certificate branch below.
                cls_SQL_Local.Insert_Update("証明書MID", int_cert_MID, SqlDbType.Int);
                cls_SQL_Local.Insert_Update("他社証明書標準企業CD", cls_cert.str_company_code, SqlDbType.NVarChar);
                cls_SQL_Local.Insert_Update("他社証明書メールアドレス", cls_cert.str_mail_address, SqlDbType.NVarChar);

            }
            else
            {
                // Without a ready certificate, a fresh ID is still allocated, which also advances
                // the ID管理 counter, and the certificate code and mail columns are written as empty
                // strings.
                cls_SQL_Local.Insert_Update("証明書MID", int_Get_NewCertMID(), SqlDbType.Int);
                cls_SQL_Local.Insert_Update("他社証明書標準企業CD", "", SqlDbType.NVarChar);
                cls_SQL_Local.Insert_Update("他社証明書メールアドレス", "", SqlDbType.NVarChar);
            }
            if (bol_single_post) { cls_SQL_Local.Insert_Update("BPID", "CINTLT20        ", System.Data.SqlDbType.NVarChar); }
            cls_SQL_Local.Insert_Update("他社メールアドレス", str_mail_address, System.Data.SqlDbType.NVarChar);
            cls_SQL_Local.Insert_Update("他社転送先メールアドレス１", str_Transfer_mail_address ?? "", System.Data.SqlDbType.NVarChar);
            if (bol_single_post) { cls_SQL_Local.Insert_Update("他社転送先メールアドレス２", "", System.Data.SqlDbType.NVarChar); }
            if (bol_single_post) { cls_SQL_Local.Insert_Update("他社転送先メールアドレス３", "", System.Data.SqlDbType.NVarChar); }
            // Both construction-licence fields start as full-width blank templates holding only
            // 第…号 and 年月日 markers, and only on insert.
            if (bol_single_post) { cls_SQL_Local.Insert_Update("建設業許可区分", "　　　　　　　　　　　　第　　　　　　号", System.Data.SqlDbType.NVarChar); }
            if (bol_single_post) { cls_SQL_Local.Insert_Update("建設業許可日", "　　　　年　　月　　日          ", System.Data.SqlDbType.NVarChar); }
            cls_SQL_Local.Insert_Update("会社一覧表示フラグ", bol_List_Visible ? "1" : "0", System.Data.SqlDbType.NVarChar);
            if (bol_single_post) { cls_SQL_Local.Insert_Update("他社代表者氏名", "                            ", System.Data.SqlDbType.NVarChar); }
            if (bol_single_post) { cls_SQL_Local.Insert_Update("備考", "", System.Data.SqlDbType.NVarChar); }
            if (bol_single_post) { cls_SQL_Local.Insert_Update("請求算定方式ＣＤ", "", System.Data.SqlDbType.NVarChar); }

            // A null condition inserts a new row; otherwise the row matching CensNo, or 他社CD when
            // no CensNo is set, is updated. Success returns 0 for insert and 1 for update, and a
            // failed write returns -1.
            if (cls_SQL_Local.Insert_Update_from("他社M", bol_single_post ? null : bol_censno_use ? "CensNo = '" + str_Escape(str_CensNo) + "'" : "他社CD = '" + str_Escape(str_company_code) + "'"))
            {
                return bol_single_post ? 0 : 1;
            }
            else { return -1; }
        }

        /// <summary>
        /// クライアント証明書で使うＩＤを生成して返す
        /// </summary>
        /// <returns></returns>
        private int int_Get_NewCertMID()
        {
            // The next certificate ID must lie above every ID already in use, so the largest value
            // is taken from 自社M, 他社M, 証明書M and the ID管理 counter for 証明書Ｍ. For example, maxima of
            // 12, 15, 14 and 15 give 16.
            List<int> lis_MID = new List<int>();

            lis_MID.Add(cls_SQL_Local.SQL_Result_OneCell("select max(証明書MID) from 自社M").int_Parse());
            lis_MID.Add(cls_SQL_Local.SQL_Result_OneCell("select max(証明書MID) from 他社M").int_Parse());
            lis_MID.Add(cls_SQL_Local.SQL_Result_OneCell("select max(証明書MID) from 証明書M").int_Parse());
            lis_MID.Add(cls_SQL_Local.SQL_Result_OneCell("select max(IDカウンタ) from ID管理 where テーブル名称 = '証明書Ｍ'").int_Parse());

            int target = lis_MID.Max();

            // A negative maximum returns -1 and leaves ID管理 unchanged.
            if (target >= 0)
            {
                target++;
                // The new value is written to the ID管理 row for 証明書Ｍ with its own class_SQL, reset
                // before use; because that counter is one of the four maxima, the next call
                // returns a higher value.
                class_SQL cls_SQL = new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString);
               cls_SQL.Insert_Update_ReSet();
               cls_SQL.Insert_Update("更新日", "getdate()",SqlDbType.Udt);
               cls_SQL.Insert_Update("更新操作者", "class_tashaM", SqlDbType.NVarChar);
               cls_SQL.Insert_Update("更新画面ID", "int_Get_NewCertMID", SqlDbType.NVarChar);
               cls_SQL.Insert_Update("更新カウンタ", "更新カウンタ + 1", SqlDbType.Udt);
               cls_SQL.Insert_Update("IDカウンタ", target , SqlDbType.Int);
               cls_SQL.Insert_Update_from("ID管理", "テーブル名称 = '証明書Ｍ'");

                return target;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// SQLの文字列リテラルに埋め込む値の単一引用符をエスケープします
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        private static string str_Escape(string Value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, for
            // example A'B becomes A''B; null is returned unchanged.
            return Value == null ? null : Value.Replace("'", "''");
        }

        /// <summary>
        /// 企業検索で指定する条件の列挙子
        /// </summary>
        public enum e_WhereType
        {
            /// <summary>
            /// 文書番号で検索します
            /// </summary>
            CensNo,
            /// <summary>
            /// ＣＤで検索します
            /// </summary>
            company_code
        }
        #endregion
    }

    /// <summary>
    /// 実行ログです
    /// </summary>
    public class class_t_run_log
    {
        /// <summary>
        /// ライツナビのバージョンです
        /// </summary>
        public string str_litesnavi_version
        {
            // Plain record of one run: versions, UUID, CensNo, start and end times, and machine,
            // network and OS details; it has no behaviour of its own.
            get; set;
        }

        /// <summary>
        /// アセンブリのバージョンです
        /// </summary>
        public string str_assembly_version
        {
            get; set;
        }

        /// <summary>
        /// UUIDです
        /// </summary>
        public string str_uuid {
            get; set;
        }

        /// <summary>
        /// 実行ログIDです
        /// </summary>
        public long lng_run_log_id
        {
            get;
            set;
        }

        /// <summary>
        /// 会社を特定する番号です
        /// </summary>
        public string str_censno
        {
            get;
            set;
        }

        /// <summary>
        /// 開始時刻です
        /// </summary>
        public DateTime dtt_start_time
        {
            get;
            set;
        }

        /// <summary>
        /// 終了時刻です
        /// </summary>
        public DateTime dtt_end_time
        {
            get;
            set;
        }
         
        /// <summary>
        /// 実行したアセンブリです
        /// </summary>
        public string str_execute_assembly
        {
            get;
            set;
        }

        /// <summary>
        /// 稼働ＣＰＵ名です
        /// </summary>
        public string str_cpu_name
        {
            get; set;
        }

        /// <summary>
        /// 物理メモリの合計です
        /// </summary>
        public long lng_total_visible_memory
        {
            get; set;
        }

        /// <summary>
        /// 物理メモリとページングファイルの合計です
        /// </summary>
        public long lng_total_virtual_memory
        {
            get; set;
        }

        /// <summary>
        /// コンピュータのホスト名です
        /// </summary>
        public string str_computer_name
        {
            get; set;
        }

        /// <summary>
        /// コンピュータのメーカーです
        /// </summary>
        public string str_pc_maker
        {
            get; set;
        }

        /// <summary>
        /// コンピュータのモデル名です
        /// </summary>
        public string str_pc_model
        {
            get; set;
        }

        /// <summary>
        /// 識別番号です
        /// </summary>
        public string str_pc_identifyingnumber
        {
            get; set;
        }

        /// <summary>
        /// ローカル側ＩＰアドレスです
        /// </summary>
        public string str_local_ip
        {
            get; set;
        }

        /// <summary>
        /// ＭＡＣアドレスです
        /// </summary>
        public string str_mac_address
        {
            get; set;
        }

        /// <summary>
        /// 速度です
        /// </summary>
        public long lng_ethernet_speed
        {
            get; set;
        }

        /// <summary>
        /// グローバルIPアドレスです
        /// </summary>
        public string str_global_ip
        {
            get; set;
        }

        /// <summary>
        /// グローバルIPアドレスのホスト名です
        /// </summary>
        public string str_global_ip_host_name
        {
            get; set;
        }

        /// <summary>
        /// OS名です
        /// </summary>
        public string str_os_name
        {
            get; set; 
        }

        /// <summary>
        /// OsBitです
        /// </summary>
        public string str_os_bit
        {
            get; set; 
        }
    }
}
