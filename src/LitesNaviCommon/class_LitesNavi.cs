/*
 * Loads the own-company and other-company master data from the local database into lists of
 * objects, and keeps the CensNo in the ini file in step with a cloud user table. The constructor
 * runs a fixed chain of checks and loads, and sets p_bol_Standby only when every step succeeds; on
 * the first failure it logs to the shared notification log and stops. enum_SetCensNo depends on
 * that load, because it looks up CensNo values in the cloud using the first own-company code. All
 * local queries go through one shared class_SQL instance, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using VALMEVIO;

namespace LitesNaviCommon
{	/// <summary>いろんなものを抱えるクラス</summary>
	/// <summary>
	/// Holds the loaded master tables and their object lists for other code to read after
	/// construction; check p_bol_Standby before trusting them.
	/// </summary>
	public class class_LitesNavi
	{
	#region LN7.0準拠
		/// <summary>対自社Mデータテーブル</summary>
		public DataTable dttb_jishaM;
		/// <summary>対自社担当者Mデータテーブル</summary>
		public DataTable dttb_jishaTantoM;
		/// <summary>対他社Mデータテーブル</summary>
		public DataTable dttb_tashaM;
		/// <summary>対自社Mリスト</summary>
		public List<class_jishaM> cls_list_jishaM;
		/// <summary>対他社Mリスト</summary>
		public List<class_tashaM> cls_list_tashaM;
	#endregion
	#region プロパティ
		/// <summary>スタンバイ中かどうか</summary>
		public bool p_bol_Standby { get; set; }
		/// <summary>対自社M数は１以上か</summary>
		public bool p_bol_jishaM_Count { get { return cls_list_jishaM.Count > 0; } }
		/// <summary>ローカルSQLクラス</summary>
		private class_SQL cls_SQL_Local = new class_SQL(class_Share.p_str_Local_LitesNavi_ConnectionString, 30);
		/// <summary>クラウドSQLクラス</summary>
		private class_LitesNavi_Cloud_SQL cls_SQL_Cloud = new class_LitesNavi_Cloud_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString);
		/// <summary>通知ログ</summary>
		public class_t_notification_log cls_nlog;
		/// <summary>agreement.iniのCensNo</summary>
		public string p_CensNo { get; set; }
	#endregion

		/// <summary>コンストラクタ</summary>
		public class_LitesNavi(class_t_notification_log nlog)
		{
			// The log is stored first so that every later failure path can record a message.
			cls_nlog = nlog;
			// Both lists are created before any check can return early, so p_bol_jishaM_Count
			// gives 0 after a failed start-up instead of throwing NullReferenceException.
			cls_list_jishaM = new List<class_jishaM>();
			cls_list_tashaM = new List<class_tashaM>();

			//初期チェック
			if (class_Path_And_Name.Ini.EuUcw == null) { cls_nlog.Add(1, "EuUcw.ini"); return; }

			//接続設定が無い
			if (class_Share.p_str_Local_LitesNavi_ConnectionString == null) { cls_nlog.Add(26, "Localデータベース設定値"); return; }

			//ローカルSQLがスタンバイ出来ていない
			if (!cls_SQL_Local.p_bol_Standby) { cls_nlog.Add(1, "EuUcw.ini"); return; }

			//対自社Mデータを取ってくる
			if (!bol_jishaM_GetAll()) { return; }

			//対他社Mデータを取ってくる
			if (!bol_tashaM_GetAll()) { return; }

			//スタンバイ完了
			p_bol_Standby = true;
		}




		/// <summary>対自社Mデータを取ってくる</summary>
		/// <returns>true:成功,false:失敗</returns>
		private bool bol_jishaM_GetAll()
		{
			//対自社Mを取ってくる
			cls_SQL_Local.Init_SQL();
			// The query is passed to p_str_SQL one fragment per assignment, in order; company code
			// '0' is left out, and the certificate columns come back null for a company with no
			// matching 証明書M row.
			cls_SQL_Local.p_str_SQL = "select";
			cls_SQL_Local.p_str_SQL = " a.自社CD,";
			cls_SQL_Local.p_str_SQL = " a.自社名,";
			cls_SQL_Local.p_str_SQL = " a.証明書MID,";
			cls_SQL_Local.p_str_SQL = " rtrim(a.自社代表者氏名) as 自社代表者氏名,";
			cls_SQL_Local.p_str_SQL = " a.受信サーバー,";
			cls_SQL_Local.p_str_SQL = " a.受信ポート,";
			cls_SQL_Local.p_str_SQL = " a.送信サーバー,";
			cls_SQL_Local.p_str_SQL = " a.送信ポート,";
			cls_SQL_Local.p_str_SQL = " a.メールアカウント,";
			cls_SQL_Local.p_str_SQL = " a.メールパスワード,";
			cls_SQL_Local.p_str_SQL = " a.自社メールアドレス,";
			cls_SQL_Local.p_str_SQL = " a.SMTP認証,";				   //★
			cls_SQL_Local.p_str_SQL = " a.SMTPユーザID,";			   //★
			cls_SQL_Local.p_str_SQL = " a.SMTPパスワード,";		   //★
			cls_SQL_Local.p_str_SQL = " rtrim(b.パスフレーズ) as パスフレーズ,";
			cls_SQL_Local.p_str_SQL = " rtrim(b.シリアルナンバー) as シリアルナンバー";
			cls_SQL_Local.p_str_SQL = "from";
			cls_SQL_Local.p_str_SQL = " 自社M a left join 証明書M b";
			cls_SQL_Local.p_str_SQL = " on a.証明書MID = b.証明書MID";
			cls_SQL_Local.p_str_SQL = "where";
			cls_SQL_Local.p_str_SQL = " 自社CD <> '0'";
			// A null result is treated as a failed query; an empty table is not a failure and
			// simply yields an empty list.
			dttb_jishaM = cls_SQL_Local.dttb_SQL_Select();
			if (dttb_jishaM == null)
			{
				cls_nlog.Add(2);
				return false;
			}
			//対自社担当者Mを取ってくる
			cls_SQL_Local.Init_SQL();
			// Sorting by company and then by staff MID sets the order in which staff entries are
			// later attached to each company.
			cls_SQL_Local.p_str_SQL = "select";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当者MID) as 自社担当者MID,";
			cls_SQL_Local.p_str_SQL = " 自社CD,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社決裁者名) as 自社決裁者名,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当者名) as 自社担当者名,";
			cls_SQL_Local.p_str_SQL = " rtrim(担当者パスワード) as 担当者パスワード,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当部署名) as 自社担当部署名,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当郵便番号) as 自社担当郵便番号,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当住所) as 自社担当住所,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当電話番号) as 自社担当電話番号,";
			cls_SQL_Local.p_str_SQL = " rtrim(自社担当FAX番号) as 自社担当FAX番号";
			cls_SQL_Local.p_str_SQL = "from ";
			cls_SQL_Local.p_str_SQL = " 自社担当者M";
			cls_SQL_Local.p_str_SQL = "order by";
			cls_SQL_Local.p_str_SQL = " 自社CD,自社担当者MID";
			dttb_jishaTantoM = cls_SQL_Local.dttb_SQL_Select();
			if (dttb_jishaTantoM == null)
			{
				cls_nlog.Add(2);
				return false;
			}
			// Builds one class_jishaM per company row, in the order the first query returned them.
			foreach (DataRow rw in dttb_jishaM.Rows)
			{
				class_jishaM cls = new class_jishaM();
				// Picks the staff rows whose 自社CD equals this company's code; for example, company
				// "001" with staff rows 1 and 2 gets both entries, in MID order.
				foreach (DataRow r2 in dttb_jishaTantoM.AsEnumerable().Where(w => w.Field<string>("自社CD") == rw["自社CD"].ToString()).Select(s => s))
				{
					class_jishaTantoshaM cls2 = new class_jishaTantoshaM();
					cls2.int_MID			= class_GalveVia_Aggregate.int_Parse(r2["自社担当者MID"].ToString());
					cls2.str_Approva		= r2["自社決裁者名"].ToString();
					cls2.str_Name			= r2["自社担当者名"].ToString();
					// Stored passwords are decrypted with str_Decryption_S before they are placed
					// on the object.
					cls2.str_Password		= class_LitesNavi_DLL_Declare.str_Decryption_S(r2["担当者パスワード"].ToString());
					cls2.str_Department		= r2["自社担当部署名"].ToString();
					cls2.str_PostNo			= r2["自社担当郵便番号"].ToString();
					cls2.str_State			= r2["自社担当住所"].ToString();
					cls2.str_TEL			= r2["自社担当電話番号"].ToString();
					cls2.str_FAX			= r2["自社担当FAX番号"].ToString();
					cls.list_jishaTantoshaM.Add(cls2);
				}
				cls.str_company_code	= rw["自社CD"].ToString();
				cls.str_company_name	= rw["自社名"].ToString();
				cls.int_cert_MID		= class_GalveVia_Aggregate.int_Parse(rw["証明書MID"].ToString());
				cls.str_CEO				= rw["自社代表者氏名"].ToString();
				cls.cls_Mail.Recv.Server				    = rw["受信サーバー"].ToString();
				cls.cls_Mail.Recv.PORT						= class_GalveVia_Aggregate.int_Parse(rw["受信ポート"].ToString());
				cls.cls_Mail.Send.Server					= rw["送信サーバー"].ToString();
				cls.cls_Mail.Send.PORT						= class_GalveVia_Aggregate.int_Parse(rw["送信ポート"].ToString());
				cls.cls_Mail.Account					    = rw["メールアカウント"].ToString();
				cls.cls_Mail.Password				        = class_LitesNavi_DLL_Declare.str_Decryption_S(rw["メールパスワード"].ToString());
				cls.cls_Mail.Address				        = rw["自社メールアドレス"].ToString();
				//SMTPのAccount、Passwordに差があるかどうか
				cls.cls_Mail.p_bol_SMTP_Same				= rw["メールアカウント"].ToString() == rw["SMTPユーザID"].ToString() && rw["メールパスワード"].ToString() == rw["SMTPパスワード"].ToString();
				cls.cls_Mail.Send.SMTP.Account			    = rw["SMTPユーザID"].ToString();
				cls.cls_Mail.Send.SMTP.Password			    = class_LitesNavi_DLL_Declare.str_Decryption_S(rw["SMTPパスワード"].ToString());
				//↓ver7.0とは実装方法が異なる
				string str = class_CINET_Cert.str_der_FileName(rw["シリアルナンバー"].ToString());
				// A null certificate file name is replaced with an empty string, so
				// ChangeExtension receives a string when building the .p12 path.
				if (str == null) { str = ""; }
				// Own-company certificates are opened as .p12 files under KEYMANAGE, using the
				// decrypted passphrase.
				cls.cls_cert = new class_CINET_Cert(class_Path_And_Name.Dir.KEYMANAGE + System.IO.Path.ChangeExtension(str, ".p12"), class_LitesNavi_DLL_Declare.str_Decryption_S(rw["パスフレーズ"].ToString()), true);
				cls_list_jishaM.Add(cls);
			}
			return true;
		}




		/// <summary>対他社Mデータを取ってくる</summary>
		/// <returns>true:成功,false:失敗</returns>
		private bool bol_tashaM_GetAll()
		{
			// The query text starts with a SQL comment fragment that labels this query.
			cls_SQL_Local.p_str_SQL = "-- fn_tashaM_GetAll --";
			cls_SQL_Local.p_str_SQL = "select";
			cls_SQL_Local.p_str_SQL = " a.他社CD,";
			cls_SQL_Local.p_str_SQL = " a.他社名,";
			cls_SQL_Local.p_str_SQL = " a.他社メールアドレス,";
			cls_SQL_Local.p_str_SQL = " a.証明書MID,";
			cls_SQL_Local.p_str_SQL = " a.他社転送先メールアドレス１,";
			cls_SQL_Local.p_str_SQL = " a.会社一覧表示フラグ,";
			cls_SQL_Local.p_str_SQL = " a.削除区分,";
			cls_SQL_Local.p_str_SQL = " a.更新カウンタ,";
			cls_SQL_Local.p_str_SQL = " b.シリアルナンバー";
			cls_SQL_Local.p_str_SQL = "from";
			cls_SQL_Local.p_str_SQL = " 他社M a left join";
			cls_SQL_Local.p_str_SQL = " 証明書M b on a.証明書MID = b.証明書MID";
			cls_SQL_Local.p_str_SQL = "where";
			cls_SQL_Local.p_str_SQL = " a.他社CD <> '0'";
			DataTable dttb = cls_SQL_Local.dttb_SQL_Select();
			// On failure it writes to the developer console instead of the notification log, and
			// the constructor then stops before setting p_bol_Standby.
			if (dttb == null) { class_Developer_LorviDor.Console_Write("fn_tashaM_GetAll \r\n\r\n 他社Mの取得に失敗"); return false; }
			foreach (DataRow rw in dttb.Rows)
			{
				class_tashaM cls = new class_tashaM();
				// Numeric columns are turned into strings with ToStr and then parsed with
				// int_Parse.
				cls.int_Counter				= class_GalveVia_Aggregate.int_Parse(class_GalveVia_Aggregate.ToStr(rw["更新カウンタ"]));
				cls.str_Delete_Type			= class_GalveVia_Aggregate.ToStr(rw["削除区分"]);
				cls.str_company_code		= class_GalveVia_Aggregate.ToStr(rw["他社ＣＤ"]);
				cls.str_company_name		= class_GalveVia_Aggregate.ToStr(rw["他社名"]);
				cls.str_mail_address		= class_GalveVia_Aggregate.ToStr(rw["他社メールアドレス"]);
				cls.str_Transfer_mail_address = class_GalveVia_Aggregate.ToStr(rw["他社転送先メールアドレス１"]);
				// Only the exact string "1" makes the company visible; any other value, including
				// empty, gives false.
				cls.bol_List_Visible		= class_GalveVia_Aggregate.ToStr(rw["会社一覧表示フラグ"]) == "1";
				cls.int_cert_MID			= class_GalveVia_Aggregate.int_Parse(class_GalveVia_Aggregate.ToStr(rw["証明書MID"]));
				//↓ver7.0とは実装方法が異なる
				cls.cls_cert = new class_CINET_Cert(class_Path_And_Name.Dir.KEYMANAGE + class_CINET_Cert.str_der_FileName(class_GalveVia_Aggregate.ToStr(rw["シリアルナンバー"])), null, true);
				cls_list_tashaM.Add(cls);
			}
			return true;
		}


		/// <summary>agreement.iniへのCensNo設定結果</summary>
		public enum enum_SettingResult
		{
			/// <summary>iniのCensNoは最初から正常だった</summary>
			OK_FromTheBeginning,
			/// <summary>いい感じにSetしなおした(いい感じの意味は仕様参照)</summary>
			OK_SettingAgain,
			/// <summary>いい感じにSetした(いい感じの意味は仕様参照)</summary>
			OK_Setting,
			/// <summary>失敗・クラウド接続を確認すべき</summary>
			Failure_CloudConnect,
			/// <summary>失敗・内部エラー</summary>
			Failure_Check
		}
		/// <summary>agreement.iniにCensNoを設定する</summary>
		/// <returns>成功/失敗</returns>
		public enum_SettingResult enum_SetCensNo()
		{
			//例外措置
			class_ArgsCheck cls_AC = new class_ArgsCheck("enum_SetCensNo");
			// Needs a cloud connection string, the EuUcw.ini file and at least one loaded own
			// company, because the cloud lookup uses the first company's code.
			if  (   !cls_AC.bol_string_check(class_Share.p_str_Cloud_LitesNavi_ConnectionString) ||
					!cls_AC.bol_File_check(class_Path_And_Name.Ini.EuUcw) ||
					!this.p_bol_jishaM_Count					)
			{
				// Each failure path leaves its own seven-character marker in p_CensNo in place of
				// a number, so the caller can tell which check failed.
				p_CensNo = "-#1----";
				return enum_SettingResult.Failure_Check;
			}


			// CensNo is read from, and written back to, the Agreement section of EuUcw.ini.
			VALMEVIO.class_ini cls_ini	= new class_ini(class_Path_And_Name.Ini.EuUcw, "Agreement");
			// Reads the current CensNo first, so the checks below compare the stored value with
			// the cloud values.
			p_CensNo				= cls_ini.str_getValue("CensNo");
			//クラウドから自社M群のユーザーIDを取ってくる
			string[] strs			= str_GetCensNo(cls_list_jishaM[0].str_company_code);
			//CensNoが設定されているか
			if (class_GalveVia_Aggregate.bol_RegexIsDecimalOnly(p_CensNo) && p_CensNo.Length == 7)
			{
				//CensNo等を確認
				if (strs == null)
				{
					// A well-formed stored CensNo that cannot be checked against the cloud is
					// reported as an internal failure.
					p_CensNo = "-#2----";
					return enum_SettingResult.Failure_Check;
				}
				//CensNoが正しいか確認
				for (int i = 0; i < strs.Length; i++)
				{
					// Example: stored "1234567" with cloud values {"1000001","1234567"} is
					// accepted unchanged; stored "7654321" is replaced with "1000001".
					if (p_CensNo == strs[i])
					{
						return enum_SettingResult.OK_FromTheBeginning;
					}
				}
				//正しくないのでsetし直す
				cls_ini.fn_setValue("CensNo", strs[0]);
				p_CensNo = strs[0];
				return enum_SettingResult.OK_SettingAgain;
			}
			else
			{
				//CensNo未setのままLiteNaviを起動させたくない
				if (strs == null)
				{
					// When the stored value is missing or not seven digits and the cloud cannot
					// supply one, the result points the caller to the cloud connection.
					p_CensNo = "-#3----";
					return enum_SettingResult.Failure_CloudConnect;
				}
				// For example, a stored "123456" or "abc" fails the seven-digit test and is
				// replaced with the first cloud value.
				cls_ini.fn_setValue("CensNo", strs[0]);
				p_CensNo = strs[0];
				return enum_SettingResult.OK_Setting;
			}
		}
		/// <summary>クラウドから会社コードに紐づくCensNoを検索してくる</summary>
		/// <param name="str_company_code">会社コード</param>
		/// <returns>会社コードに紐づくCensNoたち(先頭から名前順)</returns>
		private static string[] str_GetCensNo(string str_company_code)
		{
			// The current method is passed to both the argument check and the SQL object.
			MethodBase mb	= MethodBase.GetCurrentMethod();
			class_ArgsCheck cls_AC = new class_ArgsCheck(mb);
			class_SQL cls_SQL = new class_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString, 30);
			cls_SQL.p_mb_SQL = mb;
			cls_SQL.p_str_SQL = "select";
			cls_SQL.p_str_SQL = " censno";
			cls_SQL.p_str_SQL = "from";
			cls_SQL.p_str_SQL = " m_user";
			cls_SQL.p_str_SQL = "where";
			// Single quotes are doubled so the company code stays inside the SQL string literal; a
			// null code becomes an empty string.
			cls_SQL.p_str_SQL = " user_company_code = '" + (str_company_code ?? "").Replace("'", "''") + "'";
			cls_SQL.p_str_SQL = "order by";
			cls_SQL.p_str_SQL = " censno asc";
			DataTable dttb = cls_SQL.dttb_SQL_Select();
			// Returns null when bol_DataTable_check rejects the result; otherwise returns every
			// censno in ascending order.
			if (cls_AC.bol_DataTable_check(dttb))
			{
				List<string> list_CensNo = new List<string>();
				for (int i = 0; i < dttb.Rows.Count; i++)
				{
					list_CensNo.Add(dttb.Rows[i]["censno"].ToString());
				}
				return list_CensNo.ToArray();
			}
			return null;
		}
		/// <summary>CensNoに紐づく会社コードをクラウドから取ってくる</summary>
		/// <param name="str_CensNo">CensNo</param>
		/// <returns>CensNoに紐づく会社コード</returns>
		private static string str_GetCompanyCode(string str_CensNo)
		{
			// Follows the same pattern as str_GetCensNo, but searches the other way, from a CensNo
			// to its company code.
			MethodBase mb = MethodBase.GetCurrentMethod();
			class_ArgsCheck cls_AC = new class_ArgsCheck(mb);
			class_SQL cls_SQL = new class_SQL(class_Share.p_str_Cloud_LitesNavi_ConnectionString, 30);
			cls_SQL.p_mb_SQL = mb;
			cls_SQL.p_str_SQL = "select";
			cls_SQL.p_str_SQL = " user_company_code";
			cls_SQL.p_str_SQL = "from";
			cls_SQL.p_str_SQL = " m_user";
			cls_SQL.p_str_SQL = "where";
			// The CensNo is quoted in the same way, with single quotes doubled and null treated as
			// empty.
			cls_SQL.p_str_SQL = " censno = '" + (str_CensNo ?? "").Replace("'", "''") + "'";
			DataTable dttb = cls_SQL.dttb_SQL_Select();
			if (cls_AC.bol_DataTable_check(dttb))
			{
				// Only the first matching row is used, so if several rows share this CensNo, the
				// rest are ignored.
				return dttb.Rows[0]["user_company_code"].ToString();
			}
			return null;
		}
	}
}
