/*
 * Holds ini templates as fixed strings, each a set of sections and keys with defaults under
 * C:\LitesNavi. The two EDITRL properties share one builder and differ only in the ETRADE folder
 * it substitutes, while MSDE_DBTOOL returns an empty template.
 */
namespace LitesNaviCommon
{
    /// <summary>
    /// ini ファイルの雛形。fn_set_ini / fn_set_ini_mail が既存の ini へマージします(既存の値が優先、無いキーと空の値だけ埋まります)。
    /// 各雛形は、このプロジェクトのコードがそのファイルで読み書きするセクションとキーを持ちます。
    /// パスのキーはマージの直後に fn_set_ini がインストール先で上書きします。
    /// </summary>
    public static class class_Rsources
    {
        /// <summary>CinetAPI.ini</summary>
        public static string str_CinetAPI_ini
        {
            get
            {
                // The verbatim string starts with a line break, so the first line of this template
                // is empty, as in every non-empty template here.
                return @"
[Folder]
RootPath=C:\LitesNavi\EasyEDI
";
            }
        }

        /// <summary>CONTRACT\EDITRL.ini</summary>
        public static string str_CONTRACT_EDITRL_ini
        {
            // Same layout as EDITRL.ini, but the ETRADE folder sits under CONTRACT.
            get { return str_EDITRL(@"C:\LitesNavi\CONTRACT\ETRADE"); }
        }

        /// <summary>CONTRACT\RSMail.ini</summary>
        public static string str_CONTRACT_RSMail_ini
        {
            get
            {
                return @"
[folder]
ReceiveFolder=C:\LitesNavi\Temp\RecvMail
[keymanage]
LogDir=C:\LitesNavi\CONTLOG
";
            }
        }

        /// <summary>EDITRL.ini</summary>
        public static string str_EDITRL_ini
        {
            get { return str_EDITRL(@"C:\LitesNavi\ETRADE"); }
        }

        private static string str_EDITRL(string str_Etrade)
        {
            // In a verbatim format string a doubled quote gives one literal quote, so each value
            // is written inside quotes, e.g. OWN="C:\LitesNavi\ETRADE" for str_EDITRL_ini; {0}
            // fills the first seven keys, while the rest are fixed Temp paths.
            return string.Format(@"
[DIRECTORY]
OWN=""{0}""
USR=""{0}""
SMC=""{0}""
TPC=""{0}""
PIC=""{0}""
PICLIST=""{0}""
PICHEAD=""{0}""
ACKNOWLEDGE=""C:\LitesNavi\Temp""
LOCAL=""C:\LitesNavi\Temp""
STANDARD=""C:\LitesNavi\Temp""
STAT=""C:\LitesNavi\Temp""
WORK=""C:\LitesNavi\Temp""
LOG=""C:\LitesNavi\Temp\Logfile""
", str_Etrade);
        }

        /// <summary>EuUcw.ini (PASSWORD は暗号化して別途設定します)</summary>
        public static string str_EuUcw_ini
        {
            get
            {
                // SERVER_NAME points at the named instance LITESNAVI on the local machine; CensNo
                // starts empty and HardEDI_DeleteCount starts at 30.
                return @"
[DATABASE]
SERVER_NAME=(local)\LITESNAVI
DB_NAME=LITESNAVI
USER_NAME=LITESNAVI
PASSWORD=
[LITESNAVI]
PATH=C:\LitesNavi
SENDROOT=C:\LitesNavi\EasyEDI
GENPONRIREKIOUTPATH=C:\LitesNavi\原本アクセス履歴
[GIJYUTU]
PATH=C:\LitesNavi\技術資料
[Agreement]
CensNo=
[EUUCW_M_LAUNCHER]
HardEDI_DeleteCount=30
";
            }
        }

        /// <summary>MSDE_DBTOOL.INI (このプロジェクトのコードが読み書きするキーはありません)</summary>
        public static string str_MSDE_DBTOOL_ini
        {
            get { return ""; }
        }

        /// <summary>RSMail.ini</summary>
        public static string str_RSMail_ini
        {
            get
            {
                return @"
[folder]
SendFolder=C:\LitesNavi\Temp\SendMail
ReceiveFolder=C:\LitesNavi\Temp\RecvMail
CmdbFolder=C:\LitesNavi\_swpkiadk\cmdb
WorkFolder=C:\LitesNavi
[keymanage]
KeyRoot=C:\LitesNavi\KEYMANAGE
LogDir=C:\LitesNavi\CONTLOG
[LITESNAVI]
EasyEDIPath=C:\LitesNavi\EasyEDI
[network]
UseAPOP=0
VerifyAlgorithm=PLAIN
";
            }
        }

        /// <summary>MailCheck.ini (MComp1 と件数は fn_set_ini_mail が自社M・他社Mから書きます)</summary>
        public static string str_MailCheck_ini
        {
            get
            {
                // Both counts start at 0 and the MComp1 fields start empty; APOP=0 and
                // VerifyAlgorithm=PLAIN match the [network] defaults in str_RSMail_ini.
                return @"
[MailCheck]
MCompCount=0
OCompCount=0
[MComp1]
Name=
Address=
PopServer=
Account=
Password=
[Auth]
APOP=0
VerifyAlgorithm=PLAIN
";
            }
        }
    }
}
