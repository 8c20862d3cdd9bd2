/*
 * Builds absolute paths for the LitesNavi installation by prefixing names with the InstallPath
 * value read from the 32-bit HKEY_LOCAL_MACHINE registry view. The paths are grouped into nested
 * static classes by kind: folders, executables, ini, mak and def files, and so on.
 * Install-relative paths go through AddMiddleDirectory, which places an optional subfolder between
 * InstallPath and the name. str_File can then return null for a missing file, while str_Folder
 * creates a missing folder before returning it. Nothing is cached, so each property get reads the
 * registry again and repeats the file-system check or creation.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using VALMEVIO;

namespace LitesNaviCommon
{
    /// <summary>このクラスを使い、一切変更を行わないでください。</summary>
    public static class class_Path_And_Name
    {
        /// <summary>
        /// Resolves an install-relative file path. With the default bol_IsNotExists_ReturnNull =
        /// true a missing file gives null, so callers must null-check; passing false returns the
        /// composed path whether or not the file exists. Example: str_File("CCCom.dll") returns
        /// InstallPath + "CCCom.dll" only if File.Exists finds it.
        /// </summary>
        private static string str_File(string str_FileName, string str_MiddleDirectory = null, bool bol_IsNotExists_ReturnNull = true)
        {
            AddMiddleDirectory(ref str_FileName, str_MiddleDirectory);

            if (bol_IsNotExists_ReturnNull && !File.Exists(str_FileName))
                return null;

            return str_FileName;
        }

        /// <summary>
        /// Composes the path and, if the file is absent, tries to create it empty using code page
        /// 932. A failure is only logged, so the path is returned even when the file still does not
        /// exist.
        /// </summary>
        private static string str_File_Restore(string str_FileName, string str_MiddleDirectory = null)
        {
            AddMiddleDirectory(ref str_FileName, str_MiddleDirectory);

            if (!File.Exists(str_FileName))
            {
                try
                {
                    // Opening with append set to true creates a missing file and writes no bytes,
                    // so a file that appeared in the meantime keeps its content.
                    using (StreamWriter rec_StreamWriter = new StreamWriter(str_FileName, true, Encoding.GetEncoding(932)))
                    {
                        rec_StreamWriter.Write("");
                    }
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(str_FileName + "が見当たらず再作成を試みましたが失敗しました。", ex);
                }
            }

            return str_FileName;
        }

        /// <summary>
        /// Resolves an install-relative folder and tries to create it through bol_CreateDirectory
        /// when it is missing. Creation errors are caught and logged, not thrown, so the returned
        /// path may name a folder that does not exist. Because the Dir properties call this on
        /// every get, merely reading them can create folders.
        /// </summary>
        private static string str_Folder(string str_FolderName, string str_MiddleDirectory = null)
        {
            AddMiddleDirectory(ref str_FolderName, str_MiddleDirectory);

            if (!Directory.Exists(str_FolderName))
            {
                try
                {
                    class_GalveVia_Aggregate.bol_CreateDirectory(str_FolderName, true);
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(str_FolderName + "が見当たらず再作成を試みましたが失敗しました。", ex);
                }
            }

            // Folder results go through str_EndBackSlash, unlike file results. Callers such as
            // Exe.LitesNavi_VerUp_Installer append a file name straight onto them.
            return class_GalveVia_Aggregate.str_EndBackSlash(str_FolderName);
        }

        /// <summary>
        /// Rewrites str_FileName in place to InstallPath + name. With a middle directory it becomes
        /// InstallPath + str_EndBackSlash(middle with backslashes trimmed from both ends) + name.
        /// Example: name "Etrade" with middle "\CONTRACT\" trims to "CONTRACT", giving InstallPath
        /// + str_EndBackSlash("CONTRACT") + "Etrade". InstallPath is read from the registry on each
        /// call.
        /// </summary>
        private static void AddMiddleDirectory(ref string str_FileName, string str_MiddleDirectory = null)
        {
            // An empty middle string is not null, so it still takes this branch.
            if (str_MiddleDirectory != null)
            {
                str_FileName = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath + class_GalveVia_Aggregate.str_EndBackSlash(str_MiddleDirectory.Trim('\\')) + str_FileName;
            }
            else
            {
                str_FileName = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath + str_FileName;
            }
        }

        /// <summary>レジストリ取得</summary>
        /// <remarks>レジストリ参照の為、一部権限が不要でもビット数権限が必要です。</remarks>
        public static class GetRegistory
        {
            ///<summary>LitesNavi_Reg</summary>
            public const string strC_LitesNavi = @"SOFTWARE\GarroBex Corp.\LitesNavi";
            ///<summary>Contract_Reg</summary>
            public const string strC_Contract = @"SOFTWARE\NEC Soft, Ltd.\Contract";
            ///<summary>SecureWare_Reg</summary>
            public const string strC_SecureWare = @"SOFTWARE\NEC\SecureWare/PKIｱﾌﾟﾘｹｰｼｮﾝ開発ｷｯﾄ";

            /// <summary>
            /// Shared reader for the three nested registry classes. It reads str_Key under str_Path
            /// in HKEY_LOCAL_MACHINE through the 32-bit registry view, so a 64-bit process sees the
            /// same redirected keys a 32-bit one would. A null value is logged with its path and
            /// key and turned into "", which callers cannot tell apart from a value that is really
            /// empty.
            /// </summary>
            private static string str_GetRegistory(string str_Path, string str_Key, bool bool_EndBackSlash)
            {
                string str_Value = class_GalveVia_Aggregate.str_Get_RegistryValue__HKEY_LOCAL_MACHINE(str_Path, str_Key, RegistryView.Registry32);

                if (str_Value != null)
                {
                    // Only the folder-valued keys InstallPath, InstallPathName and installdir ask
                    // for this; the failure branch returns "" without it.
                    return bool_EndBackSlash ? class_GalveVia_Aggregate.str_EndBackSlash(str_Value) : str_Value;
                }
                else
                {
                    class_Developer_LorviDor.DosFLDM("取得失敗," + str_Path + "," + str_Key);
                    return "";
                }
            }

            /// <summary>LitesNavi_Reg</summary>
            public static class LitesNavi
            {
                /// <summary>
                /// Binds the LitesNavi key path so each property only names its value;
                /// trailing-backslash handling is off unless requested.
                /// </summary>
                private static string str_GetRegistory(string str_Key, bool bool_EndBackSlash = false)
                {
                    return class_Path_And_Name.GetRegistory.str_GetRegistory(strC_LitesNavi, str_Key, bool_EndBackSlash);
                }

                /// <summary>ライタスナビがインストールされているフォルダの場所。</summary>
                /// <remarks>これを使いCloudやEasyEDIなどの場所を決定してください。</remarks>
                public static string InstallPath
                {
                    // Asked for with bool_EndBackSlash true because AddMiddleDirectory and the
                    // Path.Combine callers attach names directly after it. Each use performs a
                    // fresh registry read, including inside every path property below.
                    get { return str_GetRegistory("InstallPath", true); }
                }

                /// <summary>スタートメニューにある「ライタスナビ」フォルダの名称。</summary>
                /// <remarks>C:\ProgramData\Microsoft\Windows\Start Menu\Programs直下にあるフォルダを指定してください。</remarks>
                public static string ProgramFolder
                {
                    get { return str_GetRegistory("ProgramFolder"); }
                }

                /// <summary>インストールしたバージョンを示す文字列。</summary>
                public static string Version
                {
                    get { return str_GetRegistory("Version"); }
                }
            }

            /// <summary>Contract_See_Reg</summary>
            public static class Contract
            {
                /// <summary>
                /// Same pattern as LitesNavi but under the Contract key; only InstallPathName is
                /// exposed.
                /// </summary>
                private static string str_GetRegistory(string str_Key, bool bool_EndBackSlash = false)
                {
                    return class_Path_And_Name.GetRegistory.str_GetRegistory(strC_Contract, str_Key, bool_EndBackSlash);
                }

                public static string InstallPathName
                {
                    get { return str_GetRegistory("InstallPathName", true); }
                }
            }

            /// <summary>See_SecureWare_Reg。</summary>
            public static class SecureWare
            {
                /// <summary>
                /// Same pattern under the SecureWare key: installdir gets the trailing-backslash
                /// treatment, while swpenv_getenv is returned as stored.
                /// </summary>
                private static string str_GetRegistory(string str_Key, bool bool_EndBackSlash = false)
                {
                    return class_Path_And_Name.GetRegistory.str_GetRegistory(strC_SecureWare, str_Key, bool_EndBackSlash);
                }

                public static string installdir
                {
                    get { return str_GetRegistory("installdir", true); }
                }

                public static string swpenv_getenv
                {
                    get { return str_GetRegistory("swpenv_getenv"); }
                }
            }
        }

        /// <summary>See_MakContent。</summary>
        public static class GetMakContent
        {
            public static string KikinMyPage
            {
                // KikinMyPage and Remote both resolve through Mak, meaning NecessaryFile under the
                // install folder.
                get { return GetMak(class_Path_And_Name.Mak.KikinMyPage); }
            }

            public static string Remote
            {
                get { return GetMak(class_Path_And_Name.Mak.Remote); }
            }

            /// <summary>
            /// Reads the whole .mak file as UTF-8 text. Mak properties return null for a missing
            /// file, which makes the StreamReader constructor throw; that and any read error are
            /// caught and logged, and "" is returned. An absent file and an empty file therefore
            /// look the same to callers.
            /// </summary>
            private static string GetMak(string str_Path)
            {
                try
                {
                    using (StreamReader rec_StreamReader = new StreamReader(str_Path, Encoding.UTF8))
                    {
                        return rec_StreamReader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write("GetMakContent.Remote", ex);
                    return "";
                }
            }
        }

        /// <summary>See_Directory。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Dir
        {
            /// <summary>
            /// Resolves a folder inside InstallPath\Cloud by passing "Cloud" as the middle
            /// directory, so the subfolder goes through str_Folder's create-if-missing step.
            /// </summary>
            private static string str_Cloud(string str_Dir)
            {
                return class_Path_And_Name.str_Folder(str_Dir, "Cloud");
            }

            /// <summary>C:\ProgramData\Microsoft\Windows\Start Menu\Programs\....</summary>
            public static string ProgramFolder
            {
                // Joins the all-users Start Menu Programs folder with the registry ProgramFolder
                // name and appends a backslash. Nothing is checked or created here. If the
                // registry read fails, Path.Combine with an empty name leaves just the Programs
                // folder followed by "\".
                get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), class_Path_And_Name.GetRegistory.LitesNavi.ProgramFolder) + @"\"; }
            }

            public static string Cloud
            {
                get { return class_Path_And_Name.str_Folder("Cloud"); }
            }

            public static string Certs
            {
                get { return str_Cloud("Certs"); }
            }

            public static string GeneConFolders
            {
                get { return str_Cloud("GeneConFolders"); }
            }

            public static string Cloud_Installer
            {
                get { return str_Cloud("Installer"); }
            }

            public static string PatchFile
            {
                get { return str_Cloud("PatchFile"); }
            }

            public static string UpdateFiles
            {
                get { return str_Cloud("UpdateFiles"); }
            }

            public static string CONTRACT
            {
                get { return class_Path_And_Name.str_Folder("CONTRACT"); }
            }

            public static string CONTRACT_Etrade
            {
                // Nested case: "Etrade" with middle "CONTRACT" gives InstallPath + CONTRACT +
                // Etrade, a folder separate from the top-level Etrade below.
                get { return class_Path_And_Name.str_Folder("Etrade", "CONTRACT"); }
            }

            public static string Etrade
            {
                get { return class_Path_And_Name.str_Folder("Etrade"); }
            }

            public static string GeneCon
            {
                get { return class_Path_And_Name.str_Folder("GeneCon"); }
            }

            public static string NecessaryFile
            {
                get { return class_Path_And_Name.str_Folder("NecessaryFile"); }
            }

            public static string KEYMANAGE
            {
                get { return class_Path_And_Name.str_Folder("KEYMANAGE"); }
            }

            public static string EasyEDI
            {
                get { return class_Path_And_Name.str_Folder("EasyEDI"); }
            }

            public static string HardEDI
            {
                get { return class_Path_And_Name.str_Folder("HardEDI"); }
            }

            /// <summary>
            /// Makes a new timestamped folder under HardEDI on each call. The name follows
            /// yyyyMMdd(ddd)HHmmss.fffff, with the current culture's abbreviated day name and five
            /// fractional-second digits, and ends in a backslash. Null is returned if
            /// bol_CreateDirectory reports false.
            /// </summary>
            public static string CreateHardEDI()
            {
                // Reading HardEDI here also runs its create-if-missing step for the parent folder.
                string str_Dir = HardEDI + DateTime.Now.ToString(@"yyyyMMdd(ddd)HHmmss.fffff") + @"\";
                if (class_GalveVia_Aggregate.bol_CreateDirectory(str_Dir, true)) return str_Dir;
                else return null;
            }

            public static string ENCNTLOG
            {
                get { return class_Path_And_Name.str_Folder("ENCNTLOG"); }
            }

            public static string CONTLOG
            {
                get { return class_Path_And_Name.str_Folder("CONTLOG"); }
            }

            public static string Setup
            {
                get { return class_Path_And_Name.str_Folder("Setup"); }
            }

            public static string Setup_Installer
            {
                // Setup_Installer and logs both resolve under the Setup subfolder, not directly
                // under InstallPath.
                get { return class_Path_And_Name.str_Folder("Installer", "Setup"); }
            }

            public static string logs
            {
                get { return class_Path_And_Name.str_Folder("logs", "Setup"); }
            }

            public static string Temp
            {
                get { return class_Path_And_Name.str_Folder("Temp"); }
            }

            public static string Temp_Logfile
            {
                // The three Temp_ properties are subfolders of Temp, each created on demand like
                // Temp itself.
                get { return class_Path_And_Name.str_Folder("Logfile", "Temp"); }
            }

            public static string Temp_RecvMail
            {
                get { return class_Path_And_Name.str_Folder("RecvMail", "Temp"); }
            }

            public static string Temp_SendMail
            {
                get { return class_Path_And_Name.str_Folder("SendMail", "Temp"); }
            }

            public static string _SecureWare
            {
                get { return class_Path_And_Name.str_Folder("_SecureWare"); }
            }

            public static string _swpkiadk
            {
                get { return class_Path_And_Name.str_Folder("_swpkiadk"); }
            }

            public static string PKIWORK
            {
                get { return class_Path_And_Name.str_Folder("PKIWORK"); }
            }

            public static string Attach
            {
                // The property name Attach maps to the folder 技術資料, not to a folder called Attach.
                get { return class_Path_And_Name.str_Folder("技術資料"); }
            }
        }

        /// <summary>See_ApplicationExecutableFile。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Exe
        {
            /// <summary>
            /// Most executables use the default existence check and come back null when the file is
            /// missing, so callers must handle null before launching.
            /// </summary>
            public static string EUUCW_M_MAIN
            {
                get { return class_Path_And_Name.str_File(@"EUUCW_M_MAIN.exe"); }
            }

            public static string EUUCW_M_LAUNCHER
            {
                // The three launchers pass false, so their path is returned even if the executable
                // is absent.
                get { return class_Path_And_Name.str_File(@"EUUCW_M_LAUNCHER.exe", null, false); }
            }

            public static string EUUCW_R_LAUNCHER
            {
                get { return class_Path_And_Name.str_File(@"EUUCW_R_LAUNCHER.exe", null, false); }
            }

            public static string EUUCW_C_LAUNCHER
            {
                get { return class_Path_And_Name.str_File(@"EUUCW_C_LAUNCHER.exe", null, false); }
            }

            public static string EUUCW_M_WRAPPER
            {
                get { return class_Path_And_Name.str_File(@"EUUCW_M_WRAPPER.exe"); }
            }

            public static string ENCNT_C_SENDRECIEVE
            {
                get { return class_Path_And_Name.str_File(@"ENCNT_C_SENDRECIEVE.EXE"); }
            }

            public static string ENCRT_C_AUTOALTERCHECK
            {
                get { return class_Path_And_Name.str_File(@"ENCRT_C_AUTOALTERCHECK.exe"); }
            }

            public static string SCHEDULEBACKUP
            {
                get { return class_Path_And_Name.str_File(@"SCHEDULEBACKUP.exe"); }
            }

            public static string EnCnt_MailCheck
            {
                get { return class_Path_And_Name.str_File(@"EnCnt_MailCheck.exe"); }
            }

            public static string rsl_cens_
            {
                get { return class_Path_And_Name.str_File(@"rsl_cens_.exe"); }
            }

            public static string LitesNavi_VerUp_Installer
            {
                // Built from Dir.Cloud_Installer, so reading it runs the create-if-missing step
                // for Cloud\Installer. The executable itself is not checked for existence.
                get { return class_Path_And_Name.Dir.Cloud_Installer + @"LitesNavi_VerUp_Installer.exe"; }
            }
        }

        /// <summary>See_Dynamic_Link_Library。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Dll
        {
            public static string CCCom
            {
                get { return class_Path_And_Name.str_File(@"CCCom.dll"); }
            }
        }

        /// <summary>See_PortableDocumentFormat。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Pdf
        {
            public static string Manual
            {
                // Existence-checked like the executables: null when the PDF is missing.
                get { return class_Path_And_Name.str_File(@"操作ガイド(総合).pdf"); }
            }
        }

        /// <summary>See_Ini。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Ini
        {
            public static string EuUcw
            {
                // Ini files are looked up directly in the install folder and return null when
                // missing, except CensLimit.
                get { return class_Path_And_Name.str_File(@"EuUcw.ini"); }
            }

            public static string EDITRL
            {
                get { return class_Path_And_Name.str_File(@"EDITRL.ini"); }
            }

            public static string RSMail
            {
                get { return class_Path_And_Name.str_File(@"RSMail.ini"); }
            }

            public static string MailCheck
            {
                get { return class_Path_And_Name.str_File(@"MailCheck.ini"); }
            }

            public static string CensLimit
            {
                // Uses Path.Combine instead of str_File, so it skips the existence check and
                // yields a path even when the file is absent.
                get { return Path.Combine(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath, @"CensLimit.ini"); }
            }

            public static string CinetAPI
            {
                get { return class_Path_And_Name.str_File(@"CinetAPI.ini"); }
            }

            public static string MSDE_DBTOOL
            {
                get { return class_Path_And_Name.str_File(@"MSDE_DBTOOL.INI"); }
            }

            public static string CONTRACT_EDITRL
            {
                // Uses the same file names as EDITRL and RSMail above, but inside the CONTRACT
                // subfolder, so the two sets are separate files.
                get { return class_Path_And_Name.str_File(@"EDITRL.ini", "CONTRACT"); }
            }

            public static string CONTRACT_RSMail
            {
                get { return class_Path_And_Name.str_File(@"RSMail.ini", "CONTRACT"); }
            }
        }

        /// <summary>See_Makfile。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Mak
        {
            public static string EuUcw
            {
                // Each .mak file lives in NecessaryFile and comes back null when missing;
                // GetMakContent depends on that.
                get { return class_Path_And_Name.str_File(@"EuUcw.mak", "NecessaryFile"); }
            }

            public static string KikinMyPage
            {
                get { return class_Path_And_Name.str_File(@"KikinMyPage.mak", "NecessaryFile"); }
            }

            public static string Remote
            {
                get { return class_Path_And_Name.str_File(@"Remote.mak", "NecessaryFile"); }
            }

            public static string LMIS
            {
                get { return class_Path_And_Name.str_File(@"LMIS.mak", "NecessaryFile"); }
            }
        }

        /// <summary>See_ExtensibleMarkupLanguage。</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Xml
        {
            public static string Failure_UpdateFiles
            {
                // Going through Dir.UpdateFiles runs the create-if-missing step for
                // Cloud\UpdateFiles. The XML file itself is not checked.
                get { return Path.Combine(class_Path_And_Name.Dir.UpdateFiles, @"Failure_UpdateFiles.xml"); }
            }
        }

        /// <summary>See_Defileくらい。</summary>
        public class Def
        {
            public static string RSMailCert
            {
                // The .def files sit in KEYMANAGE and return null when missing.
                get { return class_Path_And_Name.str_File(@"RSMailCert.def", "KEYMANAGE"); }
            }

            public static string RSMailCustomer
            {
                get { return class_Path_And_Name.str_File(@"RSMailCustomer.def", "KEYMANAGE"); }
            }

            public static string RSMailOwner
            {
                get { return class_Path_And_Name.str_File(@"RSMailOwner.def", "KEYMANAGE"); }
            }

            public static string RSMailPass
            {
                get { return class_Path_And_Name.str_File(@"RSMailPass.def", "KEYMANAGE"); }
            }
        }

        /// <summary>See_Comma-SeparatedValues_LMIS</summary>
        /// <remarks>プロパティをStringPath化。</remarks>
        public class Csv
        {
            private static string strC_LMIS(string str_Target)
            {
                // Builds the desktop path + "LMIS出力\" + name + ".csv", outside InstallPath;
                // neither the folder nor the file is checked or created here. Example:
                // strC_LMIS("Account") ends in LMIS出力\Account.csv.
                return class_GalveVia_Aggregate.p_str_GetPath_DeskTop + @"LMIS出力\" + str_Target + ".csv";
            }

            public static string User
            {
                // User maps to LmisUser.csv, not User.csv.
                get { return strC_LMIS("LmisUser"); }
            }

            public static string Account
            {
                get { return strC_LMIS("Account"); }
            }

            public static string Contact
            {
                get { return strC_LMIS("Contact"); }
            }

            public static string Incident
            {
                get { return strC_LMIS("Incident"); }
            }

            public static string Event
            {
                get { return strC_LMIS("Event"); }
            }

            public static string Task
            {
                get { return strC_LMIS("Task"); }
            }

            public static string Step2
            {
                get { return strC_LMIS("Step2"); }
            }
        }

        /// <summary>See_Microsoft_AccessFile</summary>
        public class mdb
        {
            public static string LITESNAVI_Compact
            {
                // Resolved under NecessaryFile with the existence check, so it is null when the
                // database file is missing.
                get { return class_Path_And_Name.str_File(@"LITESNAVI_Compact.mdb", "NecessaryFile"); }
            }
        }

        /// <summary>See_MasterFile。</summary>
        public class Mst
        {
            public static string CUSTM
            {
                // Path.Combine skips the existence check. With an empty InstallPath after a failed
                // registry read, the result is just the relative EasyEDI\SYSTEM\CUSTM.MST.
                get { return Path.Combine(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath, @"EasyEDI\SYSTEM\CUSTM.MST"); }
            }
        }

        /// <summary>See_Configuration。</summary>
        public class Conf
        {
            public static string swp
            {
                // Like CUSTM, this is combined without an existence check.
                get { return Path.Combine(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath, @"swp.conf"); }
            }
        }

        /// <summary>
        /// Adds no members, so it exposes everything inherited from VALMEVIO.assembly under
        /// class_Path_And_Name.
        /// </summary>
        public class assembly : VALMEVIO.assembly
        {
        }
    }
}
