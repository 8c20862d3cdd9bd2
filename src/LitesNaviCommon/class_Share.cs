/*
 * Static helpers for an installed desktop application that keeps its state in a local SQL Server
 * database, in ini files under the install folder and in registry values. Connection strings are
 * rebuilt from the EuUcw ini or from small encrypted files on every read, and most database
 * routines here connect through p_str_Local_LitesNavi_ConnectionString. Setup routines take the
 * registry install path and append names to it directly, so that value must be set and must end
 * with a backslash. Maintenance routines rebuild certificate master rows from key files, restore
 * attachment rows, prune temp and log folders, export tables and analyse legacy VB6 source into
 * desktop reports.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using VALMEVIO;
using System.IO;
using LitesNaviCommon.DB;
using LitesNaviCommon.DB.LITESNAVI_CompactTableAdapters;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace LitesNaviCommon
{
    /// <summary>
    /// Holds no static fields of its own; its members read their inputs from class_Path_And_Name,
    /// ini files, the registry or the database at call time, so results follow whatever those
    /// sources hold at that moment.
    /// </summary>
    public static class class_Share
    {
        /// <summary>
        /// Builds the local database connection string on each read. The DATABASE section of the
        /// EuUcw ini supplies the server, database and user, and the stored PASSWORD value is
        /// decrypted before use. Nothing is cached, so an ini change takes effect on the next read,
        /// and a method that reads this property several times also reads the ini several times.
        /// </summary>
        public static string p_str_Local_LitesNavi_ConnectionString
        {
            get
            {
                // The ini object is bound to the DATABASE section, so the single-argument
                // str_getValue calls below read keys from that section only.
                class_ini ini = new class_ini(class_Path_And_Name.Ini.EuUcw, "DATABASE");
                return VALMEVIO.class_SQL.str_SQL_Server_ConnectionString(ini.str_getValue("SERVER_NAME")
                                                                    , ini.str_getValue("DB_NAME")
                                                                    , ini.str_getValue("USER_NAME")
                                                                    , class_LitesNavi_DLL_Declare.str_Decryption_S(ini.str_getValue("PASSWORD")));
            }
        }

        /// <summary>
        /// Reads the first line of the file at class_Path_And_Name.Mak.EuUcw, decrypts it with
        /// Rijndael and returns the plain text. Any exception, such as a missing file, unreadable
        /// content or a failed decryption, is written to the developer console and becomes null, so
        /// callers must check for null before connecting.
        /// </summary>
        public static string p_str_Cloud_LitesNavi_ConnectionString
        {
            get
            {
                try
                {
                    // Only the first line is used; any further lines in the file are ignored.
                    using (StreamReader sr = new StreamReader(class_Path_And_Name.Mak.EuUcw))
                    {
                        class_Decrypt_FromByteOrBase64String_ToPlainText clsDFBAorBOPTP = new class_Decrypt_FromByteOrBase64String_ToPlainText(sr.ReadLine());
                        return clsDFBAorBOPTP.Rijndael(null, Encoding.UTF8.GetBytes("<DECRYPTION_KEY>"));
                    };
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Follows the same scheme as the cloud string but reads the file at
        /// class_Path_And_Name.Mak.LMIS. It returns null on any failure rather than throwing.
        /// </summary>
        public static string p_str_Local_LMIS_ConnectionString
        {
            get
            {
                try
                {
                    using (StreamReader sr = new StreamReader(class_Path_And_Name.Mak.LMIS))
                    {
                        class_Decrypt_FromByteOrBase64String_ToPlainText clsDFBAorBOPTP = new class_Decrypt_FromByteOrBase64String_ToPlainText(sr.ReadLine());
                        return clsDFBAorBOPTP.Rijndael(null, Encoding.UTF8.GetBytes("<DECRYPTION_KEY>"));
                    };
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// 実行場所の実行直下にフォルダが無いと同時に起動できてしまう。
        /// その防御の為に。
        /// </summary>
        /// <returns></returns>
        public static bool bol_SetCurrentDirectory()
        {
            // When bol_string_check fails on the registry install path, the method logs a registry
            // error and stops before touching the disk. The two failure messages therefore tell a
            // bad registry value apart from a missing folder.
            class_ArgsCheck clsAC = new class_ArgsCheck("bol_SetCurrentDirectory");
            if (!clsAC.bol_string_check(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath))
            {
                class_Developer_LorviDor.Console_Write("bol_SetCurrentDirectory \r\n カレントディレクトリ設定失敗(レジストリ不正)");
                return false;
            }
            else if (!Directory.Exists(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath.TrimEnd('\\')))
            {
                class_Developer_LorviDor.Console_Write("bol_SetCurrentDirectory \r\n カレントディレクトリ設定失敗(参照先無し) \r\n " + class_Path_And_Name.GetRegistory.LitesNavi.InstallPath.TrimEnd('\\'));
                return false;
            }
            else
            {
                // p_CurrentDirectory is shared state in class_GalveVia_Aggregate. It is set only
                // when both checks pass, so a false return leaves the previous value in place.
                class_GalveVia_Aggregate.p_CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;
                return true;
            }
        }

        /// <summary>
        /// バックアップスケジュールの存在確認に使用するファイルを生成します。
        /// </summary>
        public static void fn_CensLimit_Create()
        {
            // The marker file is written only when it is absent. An existing file is left
            // untouched even if its keys differ, and an I/O error is logged and swallowed so the
            // caller carries on.
            try
            {
                if (!File.Exists(class_Path_And_Name.Ini.CensLimit))
                {
                    using (StreamWriter sw = new StreamWriter(class_Path_And_Name.Ini.CensLimit, false))
                    {
                        // The three lines form an ini file: section LIMIT with BackUp and
                        // BukkenDisp both set to 1.
                        sw.WriteLine("[LIMIT]");
                        sw.WriteLine("BackUp=1");
                        sw.WriteLine("BukkenDisp=1");
                    }
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("fn_CensLimit_Create", ex);
            }
        }

        /// <summary>バックアップスケジュールの存在判定に使用するファイルを削除します。</summary>
        public static void fn_CensLimit_Delete()
        {
            // The existence check keeps the delete helper from running when the marker was never
            // created.
            if (File.Exists(class_Path_And_Name.Ini.CensLimit))
            {
                class_GalveVia_Aggregate.bol_File_And_Directory_Delete(class_Path_And_Name.Ini.CensLimit, false, true);
            }
        }

        /// <summary>
        /// Merges the bundled default content of seven ini files into the installed copies, then
        /// rewrites their folder settings to point under the registry install path. The
        /// concatenations assume the path ends with a backslash: C:\LitesNavi\ gives
        /// C:\LitesNavi\EasyEDI for SENDROOT, while the PATH keys use the trimmed C:\LitesNavi.
        /// Call it only after the install path is registered.
        /// </summary>
        public static void fn_set_ini()
        {
            // _a marks the first argument of str_Merge as ini text and _f marks the second as a
            // file path, so each call merges a resource string into the file named beside it.
            class_ini.e_ArgsType _a = class_ini.e_ArgsType.Content;
            class_ini.e_ArgsType _f = class_ini.e_ArgsType.FilePath;
            class_ini.str_Merge(class_Rsources.str_CinetAPI_ini, _a, class_Path_And_Name.Ini.CinetAPI, _f);
            class_ini.str_Merge(class_Rsources.str_CONTRACT_EDITRL_ini, _a, class_Path_And_Name.Ini.CONTRACT_EDITRL, _f);
            class_ini.str_Merge(class_Rsources.str_CONTRACT_RSMail_ini, _a, class_Path_And_Name.Ini.CONTRACT_RSMail, _f);
            class_ini.str_Merge(class_Rsources.str_EDITRL_ini, _a, class_Path_And_Name.Ini.EDITRL, _f);
            class_ini.str_Merge(class_Rsources.str_EuUcw_ini, _a, class_Path_And_Name.Ini.EuUcw, _f);
            class_ini.str_Merge(class_Rsources.str_MSDE_DBTOOL_ini, _a, class_Path_And_Name.Ini.MSDE_DBTOOL, _f);
            class_ini.str_Merge(class_Rsources.str_RSMail_ini, _a, class_Path_And_Name.Ini.RSMail, _f);
            string str_CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;

            // One class_ini object serves all the files. Each assignment to p_str_ini_FullPath
            // retargets the fn_setValue calls that follow, so the order of these blocks decides
            // which file receives each key.
            class_ini obj = new class_ini("", null);
            obj.p_str_ini_FullPath = class_Path_And_Name.Ini.EuUcw;
            obj.fn_setValue("LITESNAVI", "PATH", str_CurrentDirectory.TrimEnd('\\'));
            obj.fn_setValue("LITESNAVI", "SENDROOT", str_CurrentDirectory + @"EasyEDI");
            obj.fn_setValue("LITESNAVI", "GENPONRIREKIOUTPATH", str_CurrentDirectory + @"原本アクセス履歴");
            obj.fn_setValue("GIJYUTU", "PATH", str_CurrentDirectory + @"技術資料");


            obj.p_str_ini_FullPath = class_Path_And_Name.Ini.RSMail;
            obj.fn_setValue("folder", "SendFolder", str_CurrentDirectory + @"Temp\SendMail");
            obj.fn_setValue("folder", "ReceiveFolder", str_CurrentDirectory + @"Temp\RecvMail");
            obj.fn_setValue("folder", "CmdbFolder", str_CurrentDirectory + @"_swpkiadk\cmdb");
            obj.fn_setValue("folder", "WorkFolder", str_CurrentDirectory.TrimEnd('\\'));
            obj.fn_setValue("keymanage", "KeyRoot", str_CurrentDirectory + @"KEYMANAGE");//KEYPathに相当
            obj.fn_setValue("keymanage", "LogDir", str_CurrentDirectory + @"CONTLOG");

            // p_str_ini_FullPath still points at the RSMail file here, so EasyEDIPath goes into
            // the LITESNAVI section of that file, not into EuUcw.
            obj.fn_setValue("LITESNAVI", "EasyEDIPath", str_CurrentDirectory + @"EasyEDI");

            obj.p_str_ini_FullPath = class_Path_And_Name.Ini.CinetAPI;
            obj.fn_setValue("Folder", "RootPath", str_CurrentDirectory + @"EasyEDI");

            obj.p_str_ini_FullPath = class_Path_And_Name.Ini.CONTRACT_RSMail;
            obj.fn_setValue("folder", "ReceiveFolder", str_CurrentDirectory + @"Temp\RecvMail");
            obj.fn_setValue("keymanage", "LogDir", str_CurrentDirectory + @"CONTLOG");

            // Pass 0 writes the EDITRL file and pass 1 writes the CONTRACT_EDITRL file. The only
            // difference between them is the ETRADE folder, which becomes CONTRACT\ETRADE in the
            // second pass.
            for (int i = 0; i <= 1; i++)
            {
                string str_FilePath = (i == 0) ? class_Path_And_Name.Ini.EDITRL : class_Path_And_Name.Ini.CONTRACT_EDITRL;
                obj.p_str_ini_FullPath = str_FilePath;
                foreach (string str_Key in new string[] { "OWN", "USR", "SMC", "TPC", "PIC", "PICLIST", "PICHEAD" })
                {
                    // Every DIRECTORY value in these two files passes through str_DoubleQuart,
                    // unlike the plain paths written to the other files above.
                    obj.fn_setValue("DIRECTORY", str_Key, class_GalveVia_Aggregate.str_DoubleQuart(str_CurrentDirectory + ((i == 0) ? "ETRADE" : @"CONTRACT\ETRADE")));
                }
                foreach (string str_Key in new string[] { "ACKNOWLEDGE", "LOCAL", "STANDARD", "STAT", "WORK" })
                {
                    obj.fn_setValue("DIRECTORY", str_Key, class_GalveVia_Aggregate.str_DoubleQuart(str_CurrentDirectory + @"Temp"));
                }
                obj.fn_setValue("DIRECTORY", "LOG", class_GalveVia_Aggregate.str_DoubleQuart(str_CurrentDirectory + @"Temp\Logfile"));
            }
        }

        /// <summary>
        /// Rebuilds the MailCheck ini from scratch. It deletes the file, writes an empty one in
        /// code page 932 and merges the bundled defaults. It then fills the own-company section
        /// MComp1 and one OComp section per partner from the database, and records both counts in
        /// the MailCheck section.
        /// </summary>
        public static void fn_set_ini_mail()
        {
            class_GalveVia_Aggregate.bol_File_And_Directory_Delete(class_Path_And_Name.Ini.MailCheck, false, true);
            // The empty line creates the file in code page 932 before the merge. Its path is the
            // registry install path plus MailCheck.ini, which assumes the path ends with a
            // backslash.
            using (StreamWriter sw = new StreamWriter(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath + "MailCheck.ini", false, Encoding.GetEncoding(932))) { sw.WriteLine(); }
            class_ini.e_ArgsType _a = class_ini.e_ArgsType.Content;
            class_ini.e_ArgsType _f = class_ini.e_ArgsType.FilePath;
            class_ini.str_Merge(class_Rsources.str_MailCheck_ini, _a, class_Path_And_Name.Ini.MailCheck, _f);
            // Each assignment to p_str_SQL below adds one fragment to the statement started by
            // Init_SQL, so the lines that follow read as a single query.
            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
            class_ini ini = new class_ini(class_Path_And_Name.Ini.MailCheck, "MComp1");
            sql.Init_SQL(); sql.p_str_SQL = "select";
            sql.p_str_SQL = " 自社名,";
            // The query reads 受信サーバー under the alias 送信サーバー and the reverse. The later read of
            // column 受信サーバー therefore returns the stored 送信サーバー value, and that is what PopServer
            // receives.
            sql.p_str_SQL = " 受信サーバー as 送信サーバー,";
            sql.p_str_SQL = " 送信サーバー as 受信サーバー,";
            sql.p_str_SQL = " 受信ポート,";
            sql.p_str_SQL = " メールアカウント,";
            sql.p_str_SQL = " メールパスワード,";
            sql.p_str_SQL = " 自社メールアドレス";
            sql.p_str_SQL = "from";
            sql.p_str_SQL = " 自社M";
            sql.p_str_SQL = "where";
            sql.p_str_SQL = "  自社ＣＤ <> '0'";
            sql.p_str_SQL = " and";
            sql.p_str_SQL = "  削除区分 = '0'";
            DataTable dttb_Jisha = sql.dttb_SQL_Select();
            // MComp1 is filled only when exactly one own-company row exists. With zero or several
            // rows its keys keep the merged defaults, yet MCompCount below still records the
            // actual row count.
            if (dttb_Jisha != null && dttb_Jisha.Rows.Count == 1)
            {
                // strConv reads a named column of the single row and trims it, which keeps the
                // five setValue calls short.
                Func<string, string> strConv = s => { return dttb_Jisha.Rows[0][s].ToStr().Trim(); };
                ini.fn_setValue("Name", strConv("自社名"));
                ini.fn_setValue("Address", strConv("自社メールアドレス"));
                ini.fn_setValue("PopServer", strConv("受信サーバー"));
                ini.fn_setValue("Account", strConv("メールアカウント"));
                ini.fn_setValue("Password", strConv("メールパスワード"));
            }

            // Old partner sections are removed first so that a shorter partner list leaves no
            // stale entries: with five partners before and three now, OComp4 and OComp5 would
            // otherwise remain. IndexOf matches OComp anywhere in a section name, not only at the
            // start.
            foreach (string _s in ini.strA_getSectionList()) { if (_s.IndexOf("OComp") >= 0) { ini.fn_Section_Delete(_s); } }
            sql.Init_SQL(); sql.p_str_SQL = "select";
            sql.p_str_SQL = " *";
            sql.p_str_SQL = "from";
            sql.p_str_SQL = " 他社M";
            sql.p_str_SQL = "where";
            sql.p_str_SQL = "  他社CD <> '0'";
            sql.p_str_SQL = " and";
            sql.p_str_SQL = "  削除区分 = '0'";
            sql.p_str_SQL = "order by";
            sql.p_str_SQL = " 他社CD";
            // Partners are numbered from 1 in 他社CD order, so OComp1 is the partner with the lowest
            // code among the non-deleted rows.
            DataTable dttb_Tasya = sql.dttb_SQL_Select();
            if (dttb_Tasya != null) for (int i = 0; i < dttb_Tasya.Rows.Count; i++)
                {
                    ini.fn_setValue("OComp" + (i + 1).ToString(), "Name", dttb_Tasya.Rows[i]["他社名"].ToString());
                    ini.fn_setValue("OComp" + (i + 1).ToString(), "Address", dttb_Tasya.Rows[i]["他社メールアドレス"].ToString());
                }
            // Switching p_str_Section makes the two-argument fn_setValue calls below write to
            // MailCheck instead of MComp1. A null table from a failed query is recorded as a count
            // of 0.
            ini.p_str_Section = "MailCheck";
            ini.fn_setValue("MCompCount", (dttb_Jisha != null) ? dttb_Jisha.Rows.Count.ToString() : "0");
            ini.fn_setValue("OCompCount", (dttb_Tasya != null) ? dttb_Tasya.Rows.Count.ToString() : "0");
        }

        /// <summary>
        /// Writes a one-line marker file into the logs folder, but only when that folder exists or
        /// can be created. The file is deleted first, so the writer's append mode never adds to an
        /// older copy. The text is encoded as UTF-32.
        /// </summary>
        public static void fn_MoveFileDataComplete_CreateFile()
        {
            if (class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.logs))
            {
                string str_FileName = class_Path_And_Name.Dir.logs + "MoveFileDataComplete_CreateFile";
                if (File.Exists(str_FileName)) { File.Delete(str_FileName); }

                using (StreamWriter sw = new StreamWriter(str_FileName, true, Encoding.UTF32))
                {
                    sw.WriteLine(
                        class_Developer_LorviDor.GetFLDM("このファイルは「EUUCW_M_WRAPPER.exe」によって作成されました。")
                        );
                }
            }

        }

        /// <summary>指定された年数分、データを冗長させます。</summary>
        public static bool bol_Insert_NendoM(int int_Year, int int_StartMonth, int int_Add = 4)
        {
            // Inserts int_Add consecutive fiscal-year rows into 年度M, starting at int_Year and
            // taking IDs from the ID管理 counter; the bool from class_Developer_LorviDor.Try is
            // returned. Example: with a counter of 10, int_Year 2030 and the default int_Add of 4,
            // IDs 11 to 14 cover years 2030 to 2033, and the counter ends at 14.
            return class_Developer_LorviDor.Try(() =>
            {
                VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
                // The next free ID is the stored counter plus one. If the lookup yields null, the
                // nullable int stays null through the increments below.
                int? int_NendoID = sql.SQL_Result_OneCell<int>("select IDカウンタ + 1 from ID管理 where テーブル名称 = '年度M'");
                for (int i = 1; i <= int_Add; i++)
                {
                    // Columns are staged by the Insert_Update calls and written when
                    // Insert_Update_from names the table. The form with a condition targets the
                    // matching ID管理 row.
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "devuser", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "LitesNaviCommon", SqlDbType.NVarChar);
                    sql.Insert_Update("更新カウンタ", 0, SqlDbType.SmallInt);
                    sql.Insert_Update("削除区分", "0", SqlDbType.Char);
                    sql.Insert_Update("年度ID", int_NendoID, SqlDbType.Int);
                    // 年度名称 receives the year number itself, stored as Char.
                    sql.Insert_Update("年度名称", int_Year, SqlDbType.Char);
                    sql.Insert_Update("年度From", new DateTime(int_Year, int_StartMonth, 1), SqlDbType.DateTime);
                    // 年度To is the end of the month before the start month, one year on. Example:
                    // year 2017 with start month 4 gives 2017-04-01 to 2018-03-31; start month 1
                    // gives 2017-01-01 to 2017-12-31.
                    sql.Insert_Update("年度To", new DateTime(int_Year + ((int_StartMonth == 1) ? 0 : 1), (int_StartMonth == 1) ? 12 : int_StartMonth - 1, 1).dtt_End_Of_Month(), SqlDbType.DateTime);
                    sql.Insert_Update_from("年度M");
                    // After every row, the counter is set to the ID just used, rather than once
                    // after the loop.
                    sql.Insert_Update("IDカウンタ", int_NendoID, SqlDbType.Int);
                    sql.Insert_Update_from("ID管理", "テーブル名称 = '年度M'");
                    // One dot per year shows progress on the console, but only outside debug mode.
                    if (!class_Developer_LorviDor.bol_Debug)
                    {
                        Console.Write(".");
                    }
                    int_NendoID++;
                    int_Year++;
                }
            }, "bol_Insert_NendoM"
            );
        }

        /// <summary>
        /// Removes the application from the desktop session. It kills processes flagged task_app
        /// and deletes both spellings of the program-menu folder. It then removes .lnk shortcuts
        /// pointing into the install path from the all-users and current-user Startup and Desktop
        /// folders, removes matching URL shortcuts, and refreshes the desktop.
        /// </summary>
        public static void fn_DelShortcut_and_taskkill()
        {
            // Kill mode compares process names, lower-cased, against the file names of rows whose
            // task_app column is true.
            fn_KILL_LitesNaviAPP("task_app", true);

            // The cast lambda runs at once with the folder name. The printed bool is the result of
            // deleting that folder under the all-users Programs menu.
            Console.WriteLine("CommonPrograms 1 : {0}",
                ((Func<string, bool>)(name =>
                {
                    return
                    class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), name)
                    );
                }))("LitesNavi")
                );

            Console.WriteLine("CommonPrograms 2 : {0}",
                ((Func<string, bool>)(name =>
                {
                    return
                    class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), name)
                    );
                }))("Lites Navi")
                );

            Console.WriteLine("[A]Startup : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup_AllUsers, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
            Console.WriteLine("[U]Startup : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
            Console.WriteLine("[A]Desktop lnk : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
            Console.WriteLine("[U]Desktop lnk : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));

            string str_Remote = class_Path_And_Name.GetMakContent.Remote.Substring(class_Path_And_Name.GetMakContent.Remote.IndexOf("//"));
            Console.WriteLine("[A]Desktop url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers, str_Remote));
            Console.WriteLine("[U]Desktop url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop, str_Remote));
            // A second, fixed address is also removed from both desktops.
            str_Remote = "remote.example/support";
            Console.WriteLine("[A]url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers, str_Remote));
            Console.WriteLine("[U]url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop, str_Remote));

            // The refresh is sent last, after all deletions, so the desktop it shows reflects
            // them.
            class_Standard_Win32API.fn_Desktop_PressKey_F5();
        }

        /// <summary>プログラムフォルダ</summary>
        public static void fn_set_shortcut_ProgramFolder()
        {
            // Rebuilds the program-menu folder. It removes both old folder names, creates
            // class_Path_And_Name.Dir.ProgramFolder and deletes the files directly inside it, then
            // adds shortcuts to the launcher, the manual and the remote support URL. The bool from
            // class_Developer_LorviDor.Try selects the Success or Failure line.
            if (class_Developer_LorviDor.Try(() =>
            {
                Console.WriteLine("CommonPrograms 1 : {0}",
                    ((Func<string, bool>)(name =>
                    {
                        return
                        class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), name)
                        );
                    }))("LitesNavi")
                    );

                Console.WriteLine("CommonPrograms 2 : {0}",
                    ((Func<string, bool>)(name =>
                    {
                        return
                        class_GalveVia_Aggregate.bol_File_And_Directory_Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), name)
                        );
                    }))("Lites Navi")
                    );

                Console.WriteLine("CreateDir : {0}", class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.ProgramFolder));

                Console.WriteLine("[P] → " + class_Path_And_Name.Dir.ProgramFolder);
                // Only top-level files are removed, so subfolders inside the program folder
                // survive. The shortcuts are recreated on every run.
                foreach (string str_FilePath in Directory.EnumerateFiles(class_Path_And_Name.Dir.ProgramFolder, "*.*", SearchOption.TopDirectoryOnly))
                {
                    class_GalveVia_Aggregate.bol_File_And_Directory_Delete(str_FilePath, false, true, false);
                }
                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_Path_And_Name.Dir.ProgramFolder + "LitesNavi.lnk", class_Path_And_Name.Exe.EUUCW_R_LAUNCHER);
                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_Path_And_Name.Dir.ProgramFolder + "操作ガイド.lnk", class_Path_And_Name.Pdf.Manual);
                class_GalveVia_Aggregate.bol_CreateUrlShortCut(class_Path_And_Name.Dir.ProgramFolder + "遠隔サポートサービス.url", class_Path_And_Name.GetMakContent.Remote);
            }, "ProgramFolder"))
            {
                Console.WriteLine("Success.");
            }
            else
            {
                Console.WriteLine("Failure.");
            }
        }

        /// <summary>スタートアップ</summary>
        public static void fn_set_shortcut_Startup()
        {
            // Cleans and refills the Startup folders. .lnk entries pointing into the install path
            // are removed from both the all-users and current-user Startup folders, along with an
            // old shortcut identified by the sqlmangr.exe path. Three new shortcuts are then
            // created in the current-user Startup folder only.
            if (class_Developer_LorviDor.Try(() =>
            {
                Console.WriteLine("[A] → " + class_GalveVia_Aggregate.p_str_GetPath_Startup_AllUsers);
                Console.WriteLine("[A]Startup : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup_AllUsers, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));

                Console.WriteLine("[U] → " + class_GalveVia_Aggregate.p_str_GetPath_Startup);
                Console.WriteLine("[U]Startup : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
                Console.WriteLine("[旧]ServiceManager : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup_AllUsers, @"80\Tools\Binn\sqlmangr.exe"));

                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup + "自動改ざんチェック.lnk", class_Path_And_Name.Exe.ENCRT_C_AUTOALTERCHECK);
                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup + "スケジュールバックアップ.lnk", class_Path_And_Name.Exe.SCHEDULEBACKUP);
                // The extra argument passes the install path without its trailing backslash; the
                // other two shortcuts are created without it.
                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_Startup + "新着メールチェック.lnk", class_Path_And_Name.Exe.EnCnt_MailCheck, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath.TrimEnd('\\'));
            }, "Startup"))
            {
                Console.WriteLine("Success.");
            }
            else
            {
                Console.WriteLine("Failure.");
            }
        }

        /// <summary>デスクトップ</summary>
        public static void fn_set_shortcut_Desktop()
        {
            // Applies the same clean-then-create pattern to both Desktops. .lnk shortcuts into the
            // install path and URL shortcuts for the remote address are deleted from the all-users
            // and current-user desktops. New shortcuts are created on the current-user desktop
            // only, followed by a desktop refresh.
            if (class_Developer_LorviDor.Try(() =>
            {
                // This is computed before any deletion, so a Remote value without // throws here,
                // before anything has been removed.
                string str_Remote = class_Path_And_Name.GetMakContent.Remote.Substring(class_Path_And_Name.GetMakContent.Remote.IndexOf("//"));
                Console.WriteLine("[A] → " + class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers);
                Console.WriteLine("[A]lnk : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
                Console.WriteLine("[A] → " + class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers);
                Console.WriteLine("[A]url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop_AllUsers, str_Remote));

                Console.WriteLine("[U] → " + class_GalveVia_Aggregate.p_str_GetPath_DeskTop);
                Console.WriteLine("[U]lnk : " + class_GalveVia_Aggregate.int_DeleteLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop, class_Path_And_Name.GetRegistory.LitesNavi.InstallPath));
                Console.WriteLine("[U] → " + class_GalveVia_Aggregate.p_str_GetPath_DeskTop);
                Console.WriteLine("[U]url : " + class_GalveVia_Aggregate.int_DeleteUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop, str_Remote));

                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "LitesNavi.lnk", class_Path_And_Name.Exe.EUUCW_R_LAUNCHER);
                class_GalveVia_Aggregate.fn_CreateLnkShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "操作ガイド.lnk", class_Path_And_Name.Pdf.Manual);
                // The URL shortcut is created from the full Remote value, scheme included, while
                // the deletions above match the scheme-less form.
                class_GalveVia_Aggregate.bol_CreateUrlShortCut(class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "(LitesNavi)遠隔サポートサービス.url", class_Path_And_Name.GetMakContent.Remote);
                class_Standard_Win32API.fn_Desktop_PressKey_F5();
            }, "Desktop"))
            {
                Console.WriteLine("Success.");
            }
            else
            {
                Console.WriteLine("Failure.");
            }
        }

        /// <summary>
        /// Runs the SSP_AddUser stored procedure as the sa login against the server and database
        /// named in EuUcw.ini. It returns the current time, a blank line and the class_SQL error
        /// text, for display.
        /// </summary>
        public static string str_ssp_adduser()
        {
            string str_SQL = "exec SSP_AddUser 'LITESNAVI', 'LITESNAVI', 'LITESNAVI'";
            // This ini is read from Environment.CurrentDirectory rather than from
            // class_Path_And_Name, so the process must already be running in the install folder.
            class_ini ini = new class_ini(Environment.CurrentDirectory + @"\EuUcw.ini", "DATABASE");
            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(VALMEVIO.class_SQL.str_SQL_Server_ConnectionString(ini.str_getValue("SERVER_NAME")
                                                                               , ini.str_getValue("DB_NAME")
                                                                               , "sa"
                                                                               , "<SA_PASSWORD>"));
            sql.bol_SQL(str_SQL);
            return DateTime.Now.ToString() + "\r\n\r\n" + sql.p_str_Error;
        }

        /// <summary>
        /// Lists every .EXP file below the current directory and sorts them by the number embedded
        /// in their names. The names are then written one per line, in Shift_JIS, to
        /// ●CI-NET原本Sort.txt in that directory.
        /// </summary>
        public static void fn_EXPfileNameConv()
        {
            string str_Ext1 = ".EXP";
            string str_Ext2 = ".txt";

            string currentDir = Directory.GetCurrentDirectory();

            //resultには、指定したフォルダを含む全てのファイル名がフルパスで格納される
            string[] result = Directory.GetFiles(currentDir, "*" + str_Ext1, SearchOption.AllDirectories);

            // a sizes both parallel arrays, so each file gets exactly one name and one sort key.
            int a = result.Length;
            // From here on, currentDir holds the output file path instead of the folder.
            currentDir = currentDir + @"\●CI-NET原本Sort" + str_Ext2;
            int num = 0;

            string[] list = new string[a];
            int[] nums = new int[a];

            for (int i = 0; i < a; i++)
            {
                // File names are expected as three characters followed by a five-digit number from
                // position 4. The list is sorted by that number after the loop, so gaps in the
                // numbers or a first number above one leave no empty line.
                num = int.Parse(class_GalveVia_Aggregate.Mid(Path.GetFileName(result[i]), 4, 5));
                // The name is rebuilt with the number zero-padded to five digits. Example:
                // "ABC00012.EXP" is listed by 12 as "ABC00012.EXP".
                nums[i] = num;
                // Only the first three characters and the parsed number survive. Any characters
                // after the five digits, and the subfolder of a nested file, are dropped:
                // sub\ABC00012x.EXP is listed as ABC00012.EXP. int.Parse throws FormatException
                // when those five characters are not digits.
                list[i] = class_GalveVia_Aggregate.Left(Path.GetFileName(result[i]), 3) + num.ToString("00000") + str_Ext1;//ファイル名
            }
            // Array.Sort with a key array reorders list to match nums. Equal numbers from
            // different folders keep no fixed relative order, because this sort is not stable.
            Array.Sort(nums, list);

            using (StreamWriter sw = new StreamWriter(currentDir, false, Encoding.GetEncoding("Shift_JIS")))
            {
                foreach (string str in list)
                {
                    sw.WriteLine(str);
                }
            }
        }

        /// <summary>
        /// Prints registry-derived paths and versions to the console for diagnosis; nothing is
        /// changed.
        /// </summary>
        public static void fn_GetRegistryList()
        {
            Console.WriteLine("LitesNavi.InstallPath:{0}", class_Path_And_Name.GetRegistory.LitesNavi.InstallPath);
            Console.WriteLine("LitesNavi.ProgramFolder:{0}", class_Path_And_Name.GetRegistory.LitesNavi.ProgramFolder);
            Console.WriteLine("LitesNavi.Version:{0}", class_Path_And_Name.GetRegistory.LitesNavi.Version);
            Console.WriteLine("Contract.InstallPathName:{0}", class_Path_And_Name.GetRegistory.Contract.InstallPathName);
            Console.WriteLine("SecureWare.installdir:{0}", class_Path_And_Name.GetRegistory.SecureWare.installdir);
            Console.WriteLine("SecureWare.swpenv_getenv:{0}", class_Path_And_Name.GetRegistory.SecureWare.swpenv_getenv);
        }

        /// <summary>
        /// Returns false as soon as one of four registry values is null or empty. The two
        /// SecureWare values that fn_GetRegistryList prints are not checked.
        /// </summary>
        public static bool IsRegistryReady()
        {
            List<string> lstReg = new List<string>();
            lstReg.Add(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath);
            lstReg.Add(class_Path_And_Name.GetRegistory.LitesNavi.ProgramFolder);
            lstReg.Add(class_Path_And_Name.GetRegistory.LitesNavi.Version);
            lstReg.Add(class_Path_And_Name.GetRegistory.Contract.InstallPathName);
            foreach (string reg in lstReg)
            {
                if (string.IsNullOrEmpty(reg))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The list holds the single value returned by bol_GetSystemEnvironmentVariable for SWPENV;
        /// a null or empty value makes the result false.
        /// </summary>
        public static bool IsEnvironmentVariableReady()
        {
            List<string> envVal = new List<string>();
            envVal.Add(class_GalveVia_Aggregate.bol_GetSystemEnvironmentVariable("SWPENV"));
            foreach (string reg in envVal)
            {
                if (string.IsNullOrEmpty(reg))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the install path, program folder and version to the product's HKLM key and the
        /// Contract install path to a second key, then deletes a third subtree. It returns null on
        /// success or the exception message on failure. Empty registry values fall back to
        /// C:\LitesNavi and LitesNavi, and C:\LitesNavi yields C:\LitesNavi\Contract.
        /// </summary>
        public static string SetRegistry()
        {
            try
            {
                string tmpInstallPath = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath.TrimEnd('\\');
                string tmpProgramFolder = class_Path_And_Name.GetRegistory.LitesNavi.ProgramFolder;
                string tmpVersion = class_Developer_LorviDor.APP_Version;
                if (string.IsNullOrWhiteSpace(tmpInstallPath))
                    tmpInstallPath = @"C:\LitesNavi";
                if (string.IsNullOrWhiteSpace(tmpProgramFolder))
                    tmpProgramFolder = @"LitesNavi";
                // Registry.SetValue creates missing keys. Writing under HKEY_LOCAL_MACHINE needs
                // administrative rights, and a refusal arrives as an exception that the catch
                // below turns into the returned message.
                Microsoft.Win32.Registry.SetValue(
                                    @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi",
                                     "InstallPath",
                                     tmpInstallPath,
                                     Microsoft.Win32.RegistryValueKind.String);
                Microsoft.Win32.Registry.SetValue(
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi",
                                 "ProgramFolder",
                                 tmpProgramFolder,
                                 Microsoft.Win32.RegistryValueKind.String);
                Microsoft.Win32.Registry.SetValue(
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\GarroBex Corp.\LitesNavi",
                                 "Version",
                                 tmpVersion,
                                 Microsoft.Win32.RegistryValueKind.String);
                Microsoft.Win32.Registry.SetValue(
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\NEC Soft, Ltd.\Contract",
                                 "InstallPathName",
                                 Path.Combine(tmpInstallPath, "Contract"),
                                 Microsoft.Win32.RegistryValueKind.String);

                // DeleteSubKeyTree throws ArgumentException when the subkey does not exist. On a
                // machine without that subtree, the method therefore returns that message even
                // though the four values above were already written.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Baltimore-Technologies");
                return null;
            }
            catch (Exception e)
            {

                class_Developer_LorviDor.DosFLDM(e.Message);
                return e.Message;
            }
        }

        /// <summary>LitesNavi系アプリケーションを再起動します。</summary>
        public static void fn_rerun_TaskApp()
        {
            // Kill and restart use the same task_app flag: the first call ends the matching
            // processes, and the second starts each listed file from the install folder.
            fn_KILL_LitesNaviAPP("task_app", true);
            fn_KILL_LitesNaviAPP("task_app", false);
        }

        /// <summary>指定されたLitesNavi系アプリケーションを終了させます。</summary>
        public static void fn_KILL_LitesNaviAPP()
        {
            fn_KILL_LitesNaviAPP("kill_flag", true);
        }

        /// <summary>すべてのLitesNavi系アプリケーションを終了させます。</summary>
        public static void fn_KILL_ALL_LitesNaviAPP()
        {
            fn_KILL_LitesNaviAPP("kill_all_flag", true);
        }

        /// <summary>フラグによって起動アプリケーションを終了させます。</summary>
        private static void fn_KILL_LitesNaviAPP(string str_ColumnName, bool bol_Kill = true)
        {
            // File names come from the m_kill_list rows whose str_ColumnName column is true. In
            // kill mode they become lower-case names without extension so they compare with
            // Process.ProcessName; Task.EXE becomes task, for example. In start mode the full
            // file_name is kept and appended to the install path.
            List<string> FileNames = new m_kill_listTableAdapter().GetData()
                                                            .AsEnumerable()
                                                            .Where(w => w.Field<bool>(str_ColumnName) == true)
                                                            .Select(s => (bol_Kill)
                                                                        ? Path.GetFileNameWithoutExtension(s.Field<string>("file_name")).ToLower()
                                                                        : s.Field<string>("file_name")).ToList();

            if (bol_Kill)
            {
                // Every process on this machine is checked. Kill can throw if a process exits
                // first or access is denied, and nothing here catches that.
                Process[] ps = Process.GetProcesses(Environment.MachineName);
                foreach (Process p in ps)
                {
                    if (FileNames.Contains(p.ProcessName.ToLower()))
                    {
                        p.Kill();
                    }
                }
            }
            else
            {
                foreach (string FileName in FileNames)
                {
                    // InstallPath + FileName assumes the install path ends with a backslash.
                    Process.Start(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath + FileName);
                }
            }
        }

        /// <summary>
        /// 秘密鍵の為のパスのみの取得
        /// </summary>
        /// <param name="bol_WriteCompanyName">名称を１行目に書き込む</param>
        /// <returns></returns>
        public static string[] strA_GetPrivateKeyPassword(bool bol_WriteCompanyName = false)
        {
            // Returns the decrypted passphrases of certificates linked to own-company rows. It
            // returns null when the registry path is empty, when EuUcw.ini is missing or when the
            // query fails. Only the empty string is tested here; a null path reaches
            // SetCurrentDirectory, which throws ArgumentNullException. As a side effect, the
            // process current directory becomes the install path.
            if (class_Path_And_Name.GetRegistory.LitesNavi.InstallPath == "")
            {
                class_Developer_LorviDor.Console_Write("レジストリが登録されていません。");
                return null;
            }
            Directory.SetCurrentDirectory(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath);
            Environment.CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;

            if (!File.Exists(class_Path_And_Name.Ini.EuUcw))
            {
                class_Developer_LorviDor.Console_Write("EuUcw.iniの読み込みに失敗しました。");
                return null;
            }

            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
            sql.int_SQL();

            // The left join keeps own-company rows that have no certificate; their パス value is
            // then empty or null before decryption.
            DataTable dttb_Jisha = sql.dttb_SQL_Select("select a.自社名, rtrim(b.パスフレーズ) as パス from 自社M a left join 証明書M b on a.証明書MID = b.証明書MID where a.自社CD <> '0'");
            if (dttb_Jisha == null)
            {
                class_Developer_LorviDor.Console_Write("データベースに接続できませんでした。");
                return null;
            }

            // Having more than one row is only reported. Every row is still returned, and callers
            // that read index 0 get the first one.
            if (dttb_Jisha.Rows.Count > 1)
            {
                class_Developer_LorviDor.Console_Write("秘密鍵の登録が2つ以上あります。");
            }

            List<string> lst_Pass = new List<string>();
            foreach (DataRow dr in dttb_Jisha.Rows)
            {
                string passDec = class_LitesNavi_DLL_Declare.str_Decryption_S(dr["パス"].ToStr());
                // With the flag set, each entry reads name:passphrase. KEYMANAGE_p12_ReImports
                // splits that at the first colon so it can log the name alone.
                if (bol_WriteCompanyName)
                {
                    lst_Pass.Add(dr["自社名"].ToStr() + ":" + passDec);
                }
                else
                {
                    lst_Pass.Add(passDec);
                }
            }
            return lst_Pass.ToArray();
        }

        /// <summary>
        /// KEYMANAGE内のp12をログフォルダへ移動し、再インポートします。
        /// </summary>
        public static bool KEYMANAGE_p12_ReImports()
        {
            // Moves every .p12 in KEYMANAGE into the log folder of a new class_HardEDI, then
            // imports each .p12 found there using the first passphrase. It returns true at the
            // first import whose result is null. It returns false when no passphrase exists or no
            // import returns null. The moved files stay in the log folder.
            string[] strA_Pass = strA_GetPrivateKeyPassword();
            if (strA_Pass == null || !strA_Pass.Any()) return false;

            class_HardEDI clsHE = new class_HardEDI();
            // The database is queried a second time, with names included, only to log each company
            // name with its passphrase masked.
            foreach (string s in strA_GetPrivateKeyPassword(true))
                clsHE.Write(s.Split(':')[0] + ":********");

            clsHE.Write("From:" + class_Path_And_Name.Dir.KEYMANAGE);
            clsHE.Write("To:" + clsHE.DirName);
            clsHE.WriteLMO("==move=========================================================");
            foreach (string file in Directory.EnumerateFiles(class_Path_And_Name.Dir.KEYMANAGE, "*.p12"))
            {
                string nfile = clsHE.DirName + Path.GetFileName(file);
                clsHE.Write("p12:" + Path.GetFileName(file));
                File.Move(file, nfile);
            }

            clsHE.WriteLMO("==reg==========================================================");
            // The whole log folder is enumerated, not only the files just moved, so any .p12
            // already there is tried too.
            foreach (string file in Directory.EnumerateFiles(clsHE.DirName, "*.p12"))
            {
                var result = class_RSMail_DLL_Declare.RSMailImportPKCS12(file, strA_Pass[0]);
                clsHE.Write(Path.GetFileName(file) + ":" + result.ToStr());
                clsHE.Write("Result:" + (result == null));
                if (result == null) return true;
            }

            return false;
        }

        /// <summary>
        /// Backs up the local database to str_SavePath through class_SQL.bol_BackUp and returns its
        /// result.
        /// </summary>
        public static bool bol_DataBase_BackUp(string str_SavePath)
        {
            VALMEVIO.class_SQL sql = new class_SQL(p_str_Local_LitesNavi_ConnectionString);
            return sql.bol_BackUp(str_SavePath);
        }

        /// <summary>
        /// Builds one SQL script that copies four tables from the local Access file into SQL
        /// Server. Each table block optionally starts with a delete, followed by one insert per
        /// row. The script is returned, not executed.
        /// </summary>
        public static string str_mdb_To_SQLserver(bool bol_Delete = true)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(str_mdb_To_SQLserver("m_notification", bol_Delete));
            sb.AppendLine(str_mdb_To_SQLserver("m_notification_type", bol_Delete));
            sb.AppendLine(str_mdb_To_SQLserver("m_kill_list", bol_Delete));
            sb.AppendLine(str_mdb_To_SQLserver("m_program_type", bol_Delete));
            return sb.ToString();
        }

        private static string str_mdb_To_SQLserver(string str_TableName, bool bol_Delete)
        {
            // A new Access object is created for each table. Values are written by position, so
            // the target columns must be in the same order as the Access columns.
            class_MicrosoftOffice_Access acss = new class_MicrosoftOffice_Access(class_Path_And_Name.mdb.LITESNAVI_Compact);
            DataTable dt = acss.dttb_SQL_Execute("select * from " + str_TableName);

            StringBuilder sb = new StringBuilder();

            if (bol_Delete)
                sb.AppendLine("delete from " + str_TableName + ";");

            // Example: a row (5, A'B, null) whose second column is a string becomes insert into t
            // values('5', N'A''B', null);
            for (int recordCount = 0; recordCount < dt.Rows.Count; recordCount++)
            {
                sb.Append("insert into " + str_TableName + " values(");
                for (int itemCount = 0; itemCount < dt.Columns.Count; itemCount++)
                {
                    // String columns get the N prefix so non-ASCII text survives in SQL Server.
                    // Every value but null, including numbers, is written inside quotes, its own
                    // quotes doubled.
                    if (dt.Rows[recordCount][itemCount] is DBNull)
                        sb.Append("null");
                    else
                    {
                        if (dt.Columns[itemCount].DataType == typeof(string))
                            sb.Append("N");

                        sb.Append("'");
                        sb.Append(dt.Rows[recordCount][itemCount].ToString().Replace("'", "''"));
                        sb.Append("'");
                    }
                    // The separator is skipped after the last column, so each statement closes
                    // with );
                    if (itemCount < dt.Columns.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }
                sb.AppendLine(");");
            }
            return sb.ToString();
        }

        /// <summary>上の帳票データを展開しテキストファイルにします。</summary>
        public static void fn_GENPON_output_ALL()
        {
            // Asks for a folder, then writes each 原本 row's clear-signature image to its own .txt
            // file under GENPON\timestamp in that folder. If the dialog is cancelled and returns
            // null, nothing happens.
            string str_SavePath = class_GalveVia_Aggregate.str_OpenFolderDialog(class_GalveVia_Aggregate.p_str_GetPath_DeskTop);
            if (str_SavePath != null)
            {
                // The yyyyMMddHHmmss folder keeps repeated exports apart, at one-second
                // resolution.
                str_SavePath = Path.Combine(str_SavePath, "GENPON", DateTime.Now.ToString("yyyyMMddHHmmss"));
                class_GalveVia_Aggregate.bol_CreateDirectory(str_SavePath);
                str_SavePath = str_SavePath + @"\";
                VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
                sql.p_str_SQL = "select";
                sql.p_str_SQL = " a.原本ＩＤ,";
                sql.p_str_SQL = " a.原本インデックスＩＤ,";
                sql.p_str_SQL = " b.データ作成日,";
                sql.p_str_SQL = " b.情報区分コード,";
                sql.p_str_SQL = " b.工事コード,";
                sql.p_str_SQL = " b.帳票No,";
                sql.p_str_SQL = " b.データ処理No,";
                sql.p_str_SQL = " a.クリア署名部ファイルイメージ";
                sql.p_str_SQL = "from";
                sql.p_str_SQL = " 原本 a left join";
                sql.p_str_SQL = " 原本インデックス b";
                sql.p_str_SQL = "  on a.原本インデックスＩＤ = b.原本インデックスＩＤ";
                foreach (DataRow dr in sql.dttb_SQL_Select().Rows)
                {
                    // The image column is cast to byte[], which throws InvalidCastException on
                    // DBNull and stops the export. Columns from the left-joined index table may be
                    // DBNull; they then add nothing to the name. IDs 7 and 3 with データ作成日 d and
                    // 情報区分コード 0301 give 7_3_d_0301.txt.
                    class_GalveVia_Aggregate.Save_byteA_To_BinaryFile((byte[])dr["クリア署名部ファイルイメージ"]
                                        , (str_SavePath +
                                            dr["原本ＩＤ"] + "_" +
                                            dr["原本インデックスＩＤ"] + "_" +
                                            dr["データ作成日"] + "_" +
                                            dr["情報区分コード"] + ".txt"));
                }
            }

        }

        /// <summary>起動時に一時フォルダ内のファイルを削除します。</summary>
        /// <returns>削除に失敗したファイルを格納しています。Keyは失敗コードです。</returns>
        public static Dictionary<int, string> DeleteTemporary()
        {
            // Keys 35 (a file) and 16 (a folder) are the only codes set. An empty dictionary means
            // every enumerated item was deleted.
            Dictionary<int, string> dic_Error = new Dictionary<int, string>();

            // Six folders are emptied, files first and then subfolders. Each item is deleted on
            // its own, so one locked file does not stop the rest, and the six folders themselves
            // are kept.
            foreach (string target in new string[] { class_Path_And_Name.Dir.CONTLOG, class_Path_And_Name.Dir.UpdateFiles, class_Path_And_Name.Dir.Certs, class_Path_And_Name.Dir.GeneConFolders, class_Path_And_Name.Dir.PatchFile, class_Path_And_Name.Dir.PKIWORK })
            {
                if (Directory.Exists(target))
                {
                    foreach (string file in Directory.EnumerateFiles(target, "*.*", SearchOption.AllDirectories))
                    {
                        try { if (!class_GalveVia_Aggregate.bol_File_And_Directory_Delete(file, false, true, false)) dic_Error[35] = file; }
                        catch (Exception ex)
                        {
                            class_Developer_LorviDor.Console_Write("fn_MT_FolderSetUp", ex);
                            // The dictionary key is the failure code, not a counter, so it keeps
                            // the last file that failed with that code.
                            dic_Error[35] = file;
                        }//ファイルの使用中
                    }
                }
                if (Directory.Exists(target))
                foreach (string dir in Directory.EnumerateDirectories(target, "*.*", SearchOption.AllDirectories))
                {
                    try { if (!class_GalveVia_Aggregate.bol_File_And_Directory_Delete(dir, false, true, false)) dic_Error[16] = dir; }
                    catch (Exception ex)
                    {
                        class_Developer_LorviDor.Console_Write("fn_MT_FolderSetUp", ex);
                        dic_Error[16] = dir;
                    }//ファイルの使用中
                }
            }
            // Temp is removed as a whole and three of its subfolders are then recreated, so
            // nothing else under Temp survives a call. Failures in these steps are not recorded in
            // the result.
            class_GalveVia_Aggregate.bol_File_And_Directory_Delete(class_Path_And_Name.Dir.Temp, false, true, false);
            class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.Temp_Logfile, true);
            class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.Temp_RecvMail, true);
            class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.Temp_SendMail, true);

            // Log pruning is the last step and runs on every call.
            DeleteHardEDI();
            return dic_Error;
        }

        /// <summary>Logフォルダ内のExeCom5バックアップフォルダをINIに設定された数だけを残して消去します</summary>
        public static void DeleteHardEDI()
        {
            // Keeps the newest HardEDI log folders by name. The count comes from
            // HardEDI_DeleteCount in EuUcw.ini, and 30 is used when that value is zero or
            // negative. With 35 folders and a count of 30, the 5 names that sort first are
            // deleted.
            if (!Directory.Exists(class_Path_And_Name.Dir.HardEDI)) return;
            class_ini ini = new class_ini(class_Path_And_Name.Ini.EuUcw, "EUUCW_M_LAUNCHER");
            int int_Count = ini.int_getValue("HardEDI_DeleteCount");
            if (int_Count <= 0) int_Count = 30;
            List<string> lst_DirectoryNames = Directory.EnumerateDirectories(class_Path_And_Name.Dir.HardEDI).ToList();
            // Sort uses culture-aware string order. Removing the first entries keeps the latest
            // folders only when folder names sort by time, as fixed-width timestamp names do.
            lst_DirectoryNames.Sort();
            if (lst_DirectoryNames.Count > int_Count)
            {
                for (int i = 0; i < lst_DirectoryNames.Count - int_Count; i++)
                {
                    class_GalveVia_Aggregate.bol_File_And_Directory_Delete(lst_DirectoryNames[i], false, true, false);
                }
            }
        }

        public static void bol_Set_p12(string str_p12_Path)
        {
        }

        private enum e_Set_p12_Result
        {
            Success_PublicKeyTransfer = 0,
            Success_PublicKeyNotTransfer = 1,
            Suucess_PublicKeyTransferError = 2,
            p12_DataFileError = 3,
            p12_PasswordError = 4,
            p12_RSMailError = 5
        }

        /// <summary>
        /// 処理完了時に完了報告メールを送信します。
        /// </summary>
        /// <param name="str_Title">メールの件名</param>
        /// <param name="str_Context">メールの本文</param>
        /// <param name="str_MailTo">送信先</param>
        /// <param name="bol_Message">成否に応じてメッセージボックスを表示するかどうか</param>
        public static void fn_SendCompleteMail(string str_Title, string str_Context, string str_MailTo, bool bol_Message)
        {
            // Sends a completion report by mail. With an install path and an own-company row, the
            // report goes out through that company's mail settings and its body gains a sender
            // line. Otherwise, or when that send fails, follow sends it through a fixed account.
            // Any exception is caught and shown only when bol_Message is true.
            try
            {
                VALMEVIO.class_Mail Mail = new VALMEVIO.class_Mail();
                // follow overrides only the send server, port and credentials. When it runs after
                // the database branch, the receive settings from the row stay on Mail, and
                // str_Context already carries the sender prefix.
                Action follow = new Action(() =>
                {
                    Mail.Send.Server = "mail.example";
                    Mail.Send.PORT = 587;
                    Mail.Account = "sender%mail.example";
                    Mail.Password = "<SMTP_PASSWORD>";
                    Mail.Address = "sender@mail.example";
                    Mail.Send.SMTP.Account = "sender%mail.example";
                    Mail.Send.SMTP.Password = "<SMTP_PASSWORD>";

                    if (Mail.bol_Send_SMTP_AUTH(str_MailTo, str_Title, str_Context))
                    {
                        if (bol_Message)
                        {
                            class_GalveVia_Aggregate.MsgBox_I("完了報告をサンプル社宛に送信しました。");
                        }
                    }
                    else
                    {
                        // This error box appears whenever the fallback send fails, whatever
                        // bol_Message is; only the follow-up network warning depends on it.
                        class_GalveVia_Aggregate.MsgBox_E("完了報告の送信に失敗しました。");
                        if (!class_InformationGet.p_bol_Network)
                        {
                            if (bol_Message)
                            {
                                class_GalveVia_Aggregate.MsgBox_W("ネットワークに接続されていないため、完了報告メールを送信できませんでした。"
                                                        + "\r\n" + "お手数ですが、サンプル社までご連絡ください。");
                            }
                        }
                    }
                });

                if (string.IsNullOrWhiteSpace(class_Path_And_Name.GetRegistory.LitesNavi.InstallPath))
                {
                    follow();
                }
                else
                {

                    // Sets the shared current directory, the same state bol_SetCurrentDirectory
                    // sets, before the connection string is built.
                    class_GalveVia_Aggregate.p_CurrentDirectory = class_Path_And_Name.GetRegistory.LitesNavi.InstallPath;
                    VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
                    sql.p_str_SQL = "select";
                    sql.p_str_SQL = " 自社CD,";
                    sql.p_str_SQL = " 自社名,";
                    // The aliases swap the two server columns, so Recv.Server below takes the
                    // stored 送信サーバー and Send.Server the stored 受信サーバー. The port columns are not
                    // swapped.
                    sql.p_str_SQL = " 受信サーバー as 送信サーバー,";
                    sql.p_str_SQL = " 受信ポート,";
                    sql.p_str_SQL = " 送信サーバー as 受信サーバー,";
                    sql.p_str_SQL = " 送信ポート,";
                    sql.p_str_SQL = " メールアカウント,";
                    sql.p_str_SQL = " メールパスワード,";
                    sql.p_str_SQL = " 自社メールアドレス as メールアドレス,";
                    sql.p_str_SQL = " POP_BEFORE_SMTP,";
                    sql.p_str_SQL = " SMTP認証,";
                    sql.p_str_SQL = " SMTPユーザID,";
                    sql.p_str_SQL = " SMTPパスワード";
                    sql.p_str_SQL = "from";
                    sql.p_str_SQL = " 自社M";
                    sql.p_str_SQL = "where";
                    sql.p_str_SQL = " 自社CD <> '0'";
                    DataTable dt = sql.dttb_SQL_Select();
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        follow();
                        return;
                    }

                    // When several own-company rows exist, only the first is used.
                    DataRow dr = dt.Rows[0];

                    Mail.Recv.Server = dr["受信サーバー"].ToStr();
                    Mail.Recv.PORT = dr["受信ポート"].int_Parse();
                    Mail.Send.Server = dr["送信サーバー"].ToStr();
                    Mail.Send.PORT = dr["送信ポート"].int_Parse();
                    Mail.Account = dr["メールアカウント"].ToStr();
                    Mail.Password = class_LitesNavi_DLL_Declare.str_Decryption_S(dr["メールパスワード"].ToStr());
                    Mail.Address = dr["メールアドレス"].ToStr();
                    Mail.Send.SMTP.Account = dr["SMTPユーザID"].ToStr();
                    Mail.Send.SMTP.Password = class_LitesNavi_DLL_Declare.str_Decryption_S(dr["SMTPパスワード"].ToStr());
                    // The body becomes 差出人 : N / code / name, a blank line, the caller's text, a
                    // blank line, then the int_POP3 header result. int_POP3 is called here, before
                    // any send attempt.
                    str_Context = string.Format("差出人 : {0} / {1} / {2}\r\n\r\n{3}\r\n\r\n{4}"
                                                , new class_ini(class_Path_And_Name.Ini.EuUcw, "Agreement").str_getValue("CensNo")
                                                , dr["自社CD"]
                                                , dr["自社名"]
                                                , str_Context
                                                , Mail.int_POP3(class_Mail.e_GetType.HEADER));

                    // An SMTP認証 value of "1" selects authenticated SMTP, and any other value uses
                    // plain SMTP. If either send fails, follow is used.
                    if (dr["SMTP認証"].ToStr() == "1")
                    {
                        if (Mail.bol_Send_SMTP_AUTH(str_MailTo, str_Title, str_Context))
                        {
                            if (bol_Message)
                            {
                                class_GalveVia_Aggregate.MsgBox_I("完了報告をサンプル社宛に送信しました。");
                            }
                        }
                        else
                        {
                            follow();
                        }
                    }
                    else
                    {
                        if (Mail.bol_Send_SMTP(str_MailTo, str_Title, str_Context))
                        {
                            if (bol_Message)
                            {
                                class_GalveVia_Aggregate.MsgBox_I("完了報告をサンプル社宛に送信しました。");
                            }
                        }
                        else
                        {
                            follow();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (bol_Message)
                {
                    class_GalveVia_Aggregate.MsgBox_E("メッセージ処理でエラーが発生しました。" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Dumps local tables as tab-separated text into Temp_Logfile, one file per table, named
        /// after it. With null, every listed table is written and a dot is printed per table.
        /// Otherwise the name must appear in the table list, by exact case-sensitive match, before
        /// it is placed into the select statement.
        /// </summary>
        public static void fn_LocalDB_OutTxt(string str_TableName = null)
        {
            VALMEVIO.class_SQL clsDBL = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
            List<string> lstTableNames = clsDBL.strL_GetTableNameList();
            if (str_TableName == null)
            {
                foreach (string tableName in lstTableNames)
                {
                    class_GalveVia_Aggregate.WriteTsv(clsDBL.dttb_SQL_Select("select * from " + tableName),
                        class_Path_And_Name.Dir.Temp_Logfile + tableName + ".txt");
                    Console.Write(".");
                }
            }
            else
            {
                if (lstTableNames.Contains(str_TableName))
                {
                    class_GalveVia_Aggregate.WriteTsv(clsDBL.dttb_SQL_Select("select * from " + str_TableName),
                        class_Path_And_Name.Dir.Temp_Logfile + str_TableName + ".txt");
                }
                else
                { Console.WriteLine("そのテーブルは存在しません。"); }

            }

        }

        /// <summary>attach_replace用列挙体</summary>
        public enum e_attach_replace_Type
        {
            AddSpace,
            DelSpase
        }

        /// <summary>
        /// Rewrites the pre-send path in every 添付技術資料情報 row between C:\LitesNavi and C:\Lites Navi.
        /// The table is logged with a timestamp before and after, and the log folder is then
        /// opened. REPLACE changes every occurrence: under AddSpace, C:\LitesNavi\技術資料\a.pdf
        /// becomes C:\Lites Navi\技術資料\a.pdf. A second AddSpace run changes nothing, since C:\Lites
        /// Navi does not contain C:\LitesNavi.
        /// </summary>
        public static void fn_attach_replace(e_attach_replace_Type e)
        {
            Action<string, string> attach_replace = new Action<string, string>((str_Before, str_After) =>
            {
                VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
                Action<string> fn_LogWrite = new Action<string>((s) =>
                {
                    // Millisecond timestamps keep the Before and After log names apart even when
                    // both are written within the same second.
                    class_GalveVia_Aggregate.WriteTsv(sql.dttb_SQL_Select("select * from 添付技術資料情報")
                                        , class_Path_And_Name.Dir.Temp_Logfile + s + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_添付技術資料情報.txt");
                });

                fn_LogWrite("1_Before");
                // The two paths are passed to bol_SQL as format arguments filling {0} and {1}.
                sql.bol_SQL("update 添付技術資料情報 set 送信前対象パス = REPLACE(送信前対象パス, '{0}', '{1}')", str_Before, str_After);
                fn_LogWrite("2_After");
            });

            switch (e)
            {
                case e_attach_replace_Type.AddSpace:

                    attach_replace(@"C:\LitesNavi", @"C:\Lites Navi");

                    break;

                case e_attach_replace_Type.DelSpase:

                    attach_replace(@"C:\Lites Navi", @"C:\LitesNavi");

                    break;
            }

            // This runs last, once both table logs exist.
            class_GalveVia_Aggregate.int_ProcessStart(class_Path_And_Name.Dir.Temp_Logfile);
        }

        /// <summary>
        /// Rebuilds missing 添付技術資料情報 rows from files under the attachment folder. Each file in a
        /// subfolder takes that subfolder's name as its 技術資料コード. It is inserted only when
        /// 送受信インデックス履歴 has that code and 添付技術資料情報 had no row for it when the run began. Counts, a
        /// progress line and two logs are written beside the executable.
        /// </summary>
        public static void fn_attach_restore()
        {
            string strPath = class_GalveVia_Aggregate.str_ExePath();
            // dt holds one row per file, with at least the RelativePath, FullName and Name columns
            // used below.
            DataTable dt = class_GalveVia_Aggregate.dttb_GetFileList_LineCount(class_Path_And_Name.Dir.Attach, SearchOption.AllDirectories);
            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
            DataTable db_SendRecv = sql.dttb_SQL_Select(@"select * from 送受信インデックス履歴 a where rtrim(a.技術資料コード) <> ''");
            DataTable db_Attach = new DataTable();
            // fn_Log reloads db_Attach sorted by code and sequence and writes it as TSV.
            // CopyToDataTable throws when the table is empty; the catch then writes the exception
            // message into the same log file and leaves db_Attach unchanged.
            Action<string> fn_Log = new Action<string>(LogType =>
            {
                try
                {
                    db_Attach =
                            sql.dttb_SQL_Select(@"select * from 添付技術資料情報")
                             .AsEnumerable()
                             .Select(s => s)
                             .OrderBy(r => r.Field<string>("技術資料コード"))
                             .ThenBy(t => t.Field<string>("データシーケンスNo"))
                             .CopyToDataTable();

                    if (db_Attach.Rows.Count > 0)
                        class_GalveVia_Aggregate.WriteTsv(db_Attach, strPath + "添付技術資料情報_" + LogType + ".txt");
                }
                catch (Exception ex)
                {
                    using (StreamWriter sw = new StreamWriter(strPath + "添付技術資料情報_" + LogType + ".txt"))
                    {
                        sw.WriteLine(ex.Message);
                    }
                }
            });
            // The Before snapshot is the only one the skip test uses, because db_Attach is not
            // refreshed inside the loop.
            fn_Log("Before");

            VALMEVIO.class_Standard_Instance.StringBuilder_MR strb = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
            strb.AppendLine("--fn_attach_restore Start-- {0}", DateTime.Now.ToString("HH:mm:ss.ffff"));
            strb.AppendLine();
            strb.AppendLine(@"添付ファイル数(技術資料フォルダ内)/EnumeraFiles：{0}", dt.Rows.Count);
            strb.AppendLine(@"全帳票件数/送受信インデックス履歴.count：{0}", sql.SQL_Result_OneCell<int>(@"select count(*) as 全帳票件数 from 送受信インデックス履歴"));
            strb.AppendLine(@"添付有り帳票件数/送受信インデックス履歴.count(添付有)：{0}", sql.SQL_Result_OneCell<int>(@"select count(*) as 添付有り帳票件数 from 送受信インデックス履歴 a where rtrim(a.技術資料コード) <> ''"));
            strb.AppendLine(@"技術資料ヘッダ件数/技術資料インデックス履歴.count：{0}", sql.SQL_Result_OneCell<int>(@"select count(*) as 技術資料ヘッダ件数 from 技術資料インデックス履歴"));
            strb.AppendLine(@"添付ファイル内訳件数_Before/添付技術資料情報.count：{0}", sql.SQL_Result_OneCell<int>(@"select count(*) as 添付ファイル内訳件数 from 添付技術資料情報"));

            strb.AppendLine("データ復旧開始");
            strb.AppendLine("「.」＝Insert成功");
            strb.AppendLine("「x」＝Insert失敗");
            strb.AppendLine("「-」＝Skip");
            strb.AppendLine();
            int InsertCount = 0;
            int int_skip_count = 0;
            VALMEVIO.class_Standard_Instance.StringBuilder_MR strbInsertResult = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
            // Only relative paths containing a backslash, meaning files inside a subfolder, are
            // processed, in path order.
            dt.AsEnumerable().Where(w => w.Field<string>("RelativePath").bol_Including(@"\"))
                             .OrderBy(r => r.Field<string>("RelativePath"))
                             .ToList()
                             .ForEach(r =>
                             {
                                 // RP is the first folder of the relative path: ABC123\sub\x.pdf
                                 // gives ABC123.
                                 string RP = r.Field<string>("RelativePath").Substring(0, r.Field<string>("RelativePath").IndexOf(@"\"));
                                 // comp is true when the table has rows and one of them has a
                                 // trimmed 技術資料コード equal to RP. The Rows.Count test keeps an
                                 // empty, column-less db_Attach from being read.
                                 Func<DataTable, bool> comp = db => db.Rows.Count > 0
                                                                    && db.AsEnumerable().Where(w => w.Field<string>("技術資料コード").Trim() == RP)
                                                                                        .Count() > 0;

                                 Action<string> ForEarchLogWrite = s => strbInsertResult.AppendLine("{0}\t:\t{1}\t{2}", s, r["FullName"], RP);

                                 Action<string> Skip = s =>
                                 {
                                     int_skip_count++;
                                     strb.Append("-");
                                     ForEarchLogWrite("Skip(" + s + ")");
                                 };

                                 // Skip 1 means no form uses this code; skip 2 means the code
                                 // already had attachment rows before the run. Because db_Attach
                                 // is the starting snapshot, several files in one new folder are
                                 // all inserted.
                                 if (!comp(db_SendRecv))
                                 { Skip("1."); return; }
                                 if (comp(db_Attach))
                                 { Skip("2."); return; }


                                 sql.Insert_Update_ReSet();
                                 // GETDATE() and NULL are passed with SqlDbType.Udt, the type
                                 // these calls also use for expressions such as 更新カウンタ + 1.
                                 sql.Insert_Update("更新日", "GETDATE()", SqlDbType.Udt);
                                 sql.Insert_Update("更新操作者", "attach_restore", SqlDbType.NVarChar);
                                 sql.Insert_Update("更新画面ＩＤ", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                                 sql.Insert_Update("更新カウンタ", 1, SqlDbType.SmallInt);
                                 sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                                 sql.Insert_Update("技術資料コード", RP, SqlDbType.NVarChar);
                                 // The sequence is the current row count for the code plus one,
                                 // read from the database for each file. Two files in a new folder
                                 // ABC get 00001 and then 00002.
                                 sql.Insert_Update("データシーケンスNo", (sql.SQL_Result_OneCell<int>(@"select count(*) from 添付技術資料情報 where 技術資料コード = '{0}'", RP.Replace("'", "''")).Value + 1).ToString("00000"), SqlDbType.NVarChar);
                                 // The stored path is the attachment folder plus the code folder,
                                 // not the file itself; the file name goes to 技術資料ファイル名.
                                 sql.Insert_Update("送信前対象パス", class_Path_And_Name.Dir.Attach + RP, SqlDbType.NVarChar);
                                 sql.Insert_Update("バイナリ使用フラグ", "0", SqlDbType.NVarChar);
                                 sql.Insert_Update("技術資料ファイル名", r["Name"], SqlDbType.NVarChar);
                                 sql.Insert_Update("バイナリデータ", "NULL", SqlDbType.Udt);
                                 bool bolResult = sql.Insert_Update_from("添付技術資料情報");
                                 if (bolResult) { InsertCount++; }
                                 strb.Append((bolResult) ? "." : "x");
                                 ForEarchLogWrite("Execute->" + bolResult);
                             });

            strb.AppendLine();
            strb.AppendLine("復旧データ件数：{0}", InsertCount);
            // The failure count is derived as total files minus inserts minus skips, so every file
            // row in dt that was neither inserted nor skipped counts here.
            strb.AppendLine("復旧失敗データ件数：{0}", dt.Rows.Count - InsertCount - int_skip_count);
            strb.AppendLine("復旧しなかったデータ件数：{0}", int_skip_count);
            strb.AppendLine(@"添付ファイル内訳件数_After/添付技術資料情報.count：{0}", sql.SQL_Result_OneCell<int>(@"select count(*) as 添付ファイル内訳件数 from 添付技術資料情報"));
            fn_Log("After");

            strb.AppendLine();
            strb.AppendLine("--fn_attach_restore End-- {0}", DateTime.Now.ToString("HH:mm:ss.ffff"));

            // The summary goes both to the console and to fn_attach_restore.log beside the
            // executable.
            Console.WriteLine(strb);
            using (StreamWriter sw = new StreamWriter(strPath + "fn_attach_restore.log"))
            {
                sw.WriteLine(strb);
            }

            // The per-file lines are sorted before writing, so InsertResult.log groups entries by
            // their leading outcome text.
            List<string> SorBox = new List<string>();
            class_GalveVia_Aggregate.strA_GetLine(strbInsertResult.ToString(), false).ToList()
                                                    .ForEach(s => SorBox.Add(s));
            SorBox.Sort();
            using (StreamWriter sw = new StreamWriter(strPath + "InsertResult.log"))
            {
                sw.WriteLine(string.Join("\r\n", SorBox));
            }
        }



        /// <summary>添付が有り、添付情報に情報が無い帳票データを生成する試験用メソッド</summary>
        public static void fn_attach_restore_TestDataCreate()
        {
            // Generates test data. For 3000 values it inserts four form-history rows with the
            // attachment flag set to 1, and creates a matching attachment folder and text file for
            // each. That gives 12000 rows and files without 添付技術資料情報 entries, the case
            // fn_attach_restore repairs.
            VALMEVIO.class_SQL sql = new VALMEVIO.class_SQL(p_str_Local_LitesNavi_ConnectionString);
            Action<string[]> fn_Insert = new Action<string[]>(s =>
            {
                // Each row takes max(ID) + 1, read again before every insert, so the inserted rows
                // are numbered consecutively.
                int? NO = sql.SQL_Result_OneCell<int>(@"select max(送受信インデックス履歴ＩＤ) + 1 from 送受信インデックス履歴");

                int No = 0;
                // No starts at 0, and the postfix increment returns the old value, so successive
                // s[...] reads take elements 0, 1, 2 and so on in call order. Each array passed in
                // has 19 entries, matching the 19 reads.
                Func<int> No_IncrementAndGetValue = () => { return No++; };

                sql.Insert_Update_ReSet();
                sql.Insert_Update("更新日", "GETDATE()", SqlDbType.Udt);
                sql.Insert_Update("更新操作者", "devuser", SqlDbType.NVarChar);
                sql.Insert_Update("更新画面ＩＤ", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                sql.Insert_Update("更新カウンタ", "1", SqlDbType.NVarChar);
                sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                sql.Insert_Update("送受信インデックス履歴ＩＤ", NO, SqlDbType.NVarChar);
                sql.Insert_Update("取引コード", "30201612000004", SqlDbType.NVarChar);
                sql.Insert_Update("送受信区分", "2", SqlDbType.NVarChar);
                sql.Insert_Update("データ処理No", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("情報区分コード", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("データ作成日", DateTime.Now.ToString("yyyyMMdd"), SqlDbType.NVarChar);
                sql.Insert_Update("発注者コード", "214090550200", SqlDbType.NVarChar);
                sql.Insert_Update("受注者コード", "211851000000", SqlDbType.NVarChar);
                sql.Insert_Update("サブセットバージョン", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("契約変更識別コード", "  ", SqlDbType.NVarChar);
                sql.Insert_Update("訂正コード", "1", SqlDbType.NVarChar);
                sql.Insert_Update("工事コード", "551094008   ", SqlDbType.NVarChar);
                sql.Insert_Update("変更工事コード", "            ", SqlDbType.NVarChar);
                sql.Insert_Update("帳票No", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("注文番号枝番", "  ", SqlDbType.NVarChar);
                sql.Insert_Update("帳票年月日", "20161213", SqlDbType.NVarChar);
                sql.Insert_Update("帳票名称", "                                                            ", SqlDbType.NVarChar);
                sql.Insert_Update("参照帳票No", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("参照帳票年月日", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("参照帳票No２", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値１", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値２", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値３", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値４", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値５", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値６", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値７", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値８", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("帳票データチェック値９", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("送受信ステータス", "S", SqlDbType.NVarChar);
                sql.Insert_Update("孫受けフラグ", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("孫受け相手取引件コード", "              ", SqlDbType.NVarChar);
                sql.Insert_Update("未送信フラグ", "0", SqlDbType.NVarChar);
                sql.Insert_Update("添付技術文書有無フラグ", "1", SqlDbType.NVarChar);
                sql.Insert_Update("技術資料コード", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("メール題名", "", SqlDbType.NVarChar);
                sql.Insert_Update("ＣＳＶシーケンス", s[No_IncrementAndGetValue()], SqlDbType.NVarChar);
                sql.Insert_Update("受信確認フラグ", "1", SqlDbType.NVarChar);
                sql.Insert_Update("注文番号", "              ", SqlDbType.NVarChar);
                sql.Insert_Update("出来高調査回数", "0", SqlDbType.NVarChar);
                sql.Insert_Update("請求回数", "0", SqlDbType.NVarChar);
                sql.Insert_Update("参照帳票No３", "              ", SqlDbType.NVarChar);
                sql.Insert_Update("請求予定年月", "      ", SqlDbType.NVarChar);
                sql.Insert_Update("請求完了区分コード", " ", SqlDbType.NVarChar);
                sql.Insert_Update("出来高・請求・立替査定結果コード", "  ", SqlDbType.NVarChar);
                sql.Insert_Update("請求確認コード", " ", SqlDbType.NVarChar);
                sql.Insert_Update("処理年月", "      ", SqlDbType.NVarChar);

                sql.Insert_Update_from("送受信インデックス履歴");
            });

            for (int i = 0; i < 3000; i++)
            {
                // sum runs from 01000 to 03999, always five digits.
                int Csum = 1000 + i;
                string sum = Csum.ToString("00000");
                string AttachName = "";

                // f captures the variable AttachName, not its value, so each call after an
                // assignment creates the folder for the code just inserted.
                Action f = new Action(() =>
                {
                    class_GalveVia_Aggregate.bol_CreateDirectory(class_Path_And_Name.Dir.Attach + AttachName);
                    using (StreamWriter sw = new StreamWriter(class_Path_And_Name.Dir.Attach + AttachName + @"\テスト資料" + sum + ".txt"))
                    {
                        sw.WriteLine("HOGE");
                    }
                });

                // Element 17 of each array is AttachName, which lands in 技術資料コード, so each folder
                // name matches its code.
                AttachName = "502017901" + sum;
                fn_Insert(new string[]{  //REQKOU02.00
		                                 sum
                                        ,"0301"
                                        ,"REQKOU02.00 "
                                        ,"000000078-085ﾋ"
                                        ,"              "
                                        ,"        "
                                        ,"              "
                                        ,"          00001"
                                        ,"000000000000025"
                                        ,"000000000000127"
                                        ,"20161213163515 "
                                        ,"              1"
                                        ,"               "
                                        ,"              0"
                                        ,"               "
                                        ,"               "
                                        ," "
                                        ,AttachName
                                        ,"00006"});
                f();

                AttachName = "802017902" + sum;
                fn_Insert(new string[]{  //QUOKOU02.00
	                                    sum
                                        ,"0302"
                                        ,"QUOKOU02.00 "
                                        ,"20201701000002"
                                        ,"000000078-085ﾋ"
                                        ,"20161213"
                                        ,"              "
                                        ,"          00001"
                                        ,"000000000000025"
                                        ,"000000000000127"
                                        ," 20161213163515"
                                        ,"201704071736  1"
                                        ,"               "
                                        ,"              1"
                                        ,"               "
                                        ,"               "
                                        ," "
                                        ,AttachName
                                        ,"00006"});
                f();

                AttachName = "802017903" + sum;
                fn_Insert(new string[]{  //ORDERS02.00
	                                    sum
                                        ,"0502"
                                        ,"ORDERS02.00 "
                                        ,"000000078-085ﾋ"
                                        ,"              "
                                        ,"        "
                                        ,"000000078-085ﾋ"
                                        ,"          00001"
                                        ,"000000000000025"
                                        ,"000000000000127"
                                        ,"20170413090414 "
                                        ,"              1"
                                        ,"               "
                                        ,"              0"
                                        ,"00001          "
                                        ,"               "
                                        ," "
                                        ,AttachName
                                        ,"00011"});
                f();

                AttachName = "802017904" + sum;
                fn_Insert(new string[]{  //ORDRSP02.00
	                                    sum
                                        ,"0506"
                                        ,"ORDRSP02.00 "
                                        ,"20201701000002"
                                        ,"000000078-085ﾋ"
                                        ,"20170406"
                                        ,"000000078-085ﾋ"
                                        ,"          00001"
                                        ,"000000000000025"
                                        ,"000000000000127"
                                        ," 20170413090414"
                                        ,"201704131729  1"
                                        ,"               "
                                        ,"              0"
                                        ,"00001          "
                                        ,"               "
                                        ,"0"
                                        ,AttachName
                                        ,"00013"});

                f();
            }
        }

        /// <summary>
        /// CertMIDの再登録を行います。
        /// </summary>
        public static void CertMID_Refresh(class_HardEDI _log = null)
        {
            // Rebuilds 証明書M from the files in KEYMANAGE. The table is truncated, own-company rows
            // are matched to .p12 files by company code and get MIDs from 0, and partner rows are
            // matched to .der files. The ID counter is then set, unlisted .der files and unknown
            // RSMail customer keys are deleted, and 備考 is copied back to both company tables.
            // Table contents are logged before and after.
            VALMEVIO.class_SQL sql = new class_SQL(p_str_Local_LitesNavi_ConnectionString);
            string strFileName = string.Format("CertMID_Refresh_{0}.log", DateTime.Now.ToString5());
            string str_FullBak = "";
            class_HardEDI log = null;
            // With a caller's log, its target file is switched to a new name for this run and
            // restored at the end from the saved file name.
            if (_log == null)
            {
                log = new class_HardEDI(strFileName);
            }
            else
            {
                str_FullBak = _log.FileName;
                log = _log;
                _log.FullPath = Path.Combine(_log.DirName, strFileName);
            }

            log.Write("'KEYMANAGE' Items...");
            foreach (string file in Directory.EnumerateFiles(class_Path_And_Name.Dir.KEYMANAGE, "*.*", SearchOption.TopDirectoryOnly))
            {
                // PadRightB pads the file name to 19 so that the write time and the load result
                // line up in the log.
                string str = class_GalveVia_Aggregate.PadRightB(Path.GetFileName(file), 19);
                str += File.GetLastWriteTime(file).ToString7() + " ";

                try
                {
                    // ○ plus the subject marks a file that X509Certificate2 can load without a
                    // password; × plus the message marks one it cannot.
                    var x = new System.Security.Cryptography.X509Certificates.X509Certificate2(file); str += "○" + x.Subject;
                }
                catch (Exception ex)
                {
                    str += "×" + ex.Message.Delete("\r", "\n");
                }
                log.Write(str);
            }

            // Passphrases of type 0 rows are collected before the truncate below, since they are
            // the only candidates for opening the .p12 files.
            DataTable dttb_Cert = sql.dttb_SQL_Select("select パスフレーズ from 証明書M where パスフレーズ <> '' and 証明書タイプ = 0");
            List<string> lst_validPass = new List<string>();
            if (dttb_Cert.Rows.Count > 0)
                foreach (DataRow dr in dttb_Cert.Rows)
                {
                    lst_validPass.Add(class_LitesNavi_DLL_Declare.str_Decryption_S(dr["パスフレーズ"].ToStr().Trim()));
                }

            log.WriteLMO(class_GalveVia_Aggregate.GetForString("*", 200));
            log.Write("既存の証明書Mレコードを削除し、再登録します。ID管理テーブルも調整します。");

            Action checkData = new Action(() =>
            {
                // Each line holds one select, and strWriteKey, the text after from, serves as the
                // heading for that result in the log.
                string[] SQLs = class_GalveVia_Aggregate.strA_GetLine(@"
select 更新日,削除区分,自社CD,自社証明書標準企業CD,自社名,証明書MID,自社メールアドレス,自社証明書メールアドレス from 自社M where 自社CD <> '0'
select 更新日,削除区分,他社CD,他社証明書標準企業CD,他社名,証明書MID,他社メールアドレス,他社証明書メールアドレス from 他社M where 他社CD <> '0'
select 更新日,証明書タイプ,証明書ＭＩＤ,所有者,証明書発行機関,証明書フィンガプリント,シリアルナンバー,開始有効期限,終了有効期限,パスフレーズ,備考 from 証明書M
select 更新日,テーブル名称,ＩＤカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'
", false);
                foreach (string str in SQLs)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        string strWriteKey = str.Substring(str.IndexOf("from ") + 5);
                        DataTable dt = sql.dttb_SQL_Select(str);
                        log.WriteLMO("\r\n【{0}】\r\n{1}", strWriteKey, class_GalveVia_Aggregate.GetMsv(dt, true));
                    }
                }
                log.WriteLMO("");
            }
            );

            log.WriteLMO("\r\n処理前：既存データの確認");
            checkData();

            //登録
            log.Write(string.Format("証明書M 削除結果:{0}", sql.bol_SQL("truncate table 証明書M")));
            log.WriteLMO("");
            // n is the last MID handed out, so starting at -1 gives the first own-company
            // certificate MID 0.
            int n = -1;

            // clsCC is left holding the last candidate tried; it holds the matched certificate
            // only when bol_Found is set.
            class_CINET_Cert clsCC = null;
            DataTable db_p12_Check = sql.dttb_SQL_Select("select 自社証明書標準企業CD from 自社M where 自社CD <> '0'");
            // Files are tried newest first, so when several .p12 files match a company, the most
            // recently written one wins.
            var lst_file = Directory.GetFiles(class_Path_And_Name.Dir.KEYMANAGE)
                .Where(w => Path.GetExtension(w).ToLower() == ".p12")
                .OrderByDescending(f => File.GetLastWriteTime(f))
                .ToArray();

            foreach (DataRow dr in db_p12_Check.Rows)
            {
                log.Write(string.Format("再登録)自社 {0} ", class_GalveVia_Aggregate.GetForString(" ", 40)));
                clsCC = null;
                bool bol_Found = false;
                string str_PassEnc = "";
                // Every file is tried with every passphrase until bol_Standby is true and the
                // company code equals the row's; both loops stop at the first match.
                foreach (string file in lst_file)
                {
                    foreach (string pass in lst_validPass)
                    {
                        clsCC = new class_CINET_Cert(file, pass);
                        if (clsCC.bol_Standby)
                        {
                            if (dr["自社証明書標準企業CD"].ToStr() == clsCC.str_company_code)
                            {
                                bol_Found = true;
                                // The matched passphrase is encrypted again for storage in the new
                                // row.
                                str_PassEnc = class_LitesNavi_DLL_Declare.str_Encryption_S(pass);
                                break;
                            }
                        }
                    }
                    if (bol_Found) break;
                }

                if (bol_Found)
                {
                    n++;
                    log.Write("OK " + "MID=" + n.ToString());

                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                    sql.Insert_Update("表示No", n, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書タイプ", 0, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書MID", n, SqlDbType.NVarChar);
                    sql.Insert_Update("パスフレーズ", str_PassEnc, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書発行機関", clsCC.p_str_LocalDB_証明書発行機関, SqlDbType.NVarChar);
                    sql.Insert_Update("所有者", clsCC.p_str_LocalDB_所有者, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書フィンガプリント", clsCC.p_str_LocalDB_証明書フィンガプリント, SqlDbType.NVarChar);
                    sql.Insert_Update("シリアルナンバー", clsCC.p_str_LocalDB_シリアルナンバー, SqlDbType.NVarChar);
                    sql.Insert_Update("開始有効期限", clsCC.p_str_LocalDB_開始有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("終了有効期限", clsCC.p_str_LocalDB_終了有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("備考", clsCC.str_publickey_algorithm, SqlDbType.NVarChar);
                    sql.Insert_Update_from("証明書M");

                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("更新カウンタ", "更新カウンタ + 1", SqlDbType.Udt);
                    sql.Insert_Update("証明書MID", n, SqlDbType.NVarChar);
                    // The own-company update selects by 自社証明書標準企業CD, so every row with that code
                    // receives the MID.
                    sql.Insert_Update_from("自社M", "自社証明書標準企業CD = '" + dr["自社証明書標準企業CD"].ToStr().Replace("'", "''") + "'");
                }
                else
                {
                    log.Write("failure.");
                }
            }
            log.WriteLMO("");

            // fn_IDCounter stores n, the last MID given in this run. The row is selected by the
            // literal '証明書Ｍ' with a full-width Ｍ, which must match the ID管理 row exactly. With no
            // match at all, n stays -1.
            Action fn_IDCounter = new Action(() =>
            {
                sql.Insert_Update_ReSet();
                sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                sql.Insert_Update("更新カウンタ", "更新カウンタ+1", SqlDbType.Udt);
                sql.Insert_Update("IDカウンタ", n, SqlDbType.Int);
                sql.Insert_Update_from("ID管理", "テーブル名称 = '証明書Ｍ'");
            });

            // Copies 備考, set above to the public key algorithm, from 証明書M to the company rows
            // linked by 証明書MID. Rows without a linked certificate get null.
            Action fn_ReferenceKeyUpdate = new Action(() =>
            {
                sql.bol_SQL("update 自社M set 備考 = (select 備考 from 証明書M where 自社M.証明書MID = 証明書M.証明書MID)");
                sql.bol_SQL("update 他社M set 備考 = (select 備考 from 証明書M where 他社M.証明書MID = 証明書M.証明書MID)");
            });

            // Partner rows are read after the own-company loop, again excluding code '0'.
            DataTable db_der_Check = sql.dttb_SQL_Select("select 他社名, 他社CD, 他社証明書標準企業CD, 他社メールアドレス, 他社証明書メールアドレス from 他社M where 他社CD <> '0'");
            var lst_der_file = Directory.GetFiles(class_Path_And_Name.Dir.KEYMANAGE)
                .Where(w => Path.GetExtension(w).ToLower() == ".der")
                .OrderByDescending(f => File.GetLastWriteTime(f))
                .ToArray();
            log.Write("*.der 読み込み(new Cert(der))");
            List<class_CINET_Cert> CertList = new List<class_CINET_Cert>();

            // .der files are loaded without a passphrase, newest first, so an earlier list entry
            // wins when several of them match.
            foreach (string der_file in lst_der_file)
            {
                CertList.Add(new class_CINET_Cert(der_file, null));
            }
            log.Write("OK " + "*.der(CertList.Count)=" + CertList.Count);
            log.WriteLMO("");
            foreach (DataRow drAokuri in db_der_Check.Rows)
            {
                log.Write(string.Format("再登録)他社 {0} ", class_GalveVia_Aggregate.PadRightB(drAokuri["他社名"], 40)));
                class_CINET_Cert clsCC_Cert = null;
                bool bol_Found = false;
                foreach (class_CINET_Cert ow in CertList)
                {
                    if (ow.bol_Standby)
                    {
                        // A partner matches a certificate by company code, by certificate mail
                        // address, or by its own mail address.
                        if (drAokuri["他社証明書標準企業CD"].ToStr() == ow.str_company_code
                            || drAokuri["他社証明書メールアドレス"].ToStr() == ow.str_mail_address
                            || drAokuri["他社メールアドレス"].ToStr() == ow.str_mail_address)
                        {
                            clsCC_Cert = ow;
                            bol_Found = true;
                            break;
                        }
                    }
                }

                if (bol_Found)
                {
                    int int_idx = -1;
                    // Because 証明書M was truncated above, this lookup finds only certificates
                    // registered earlier in this run, so partners sharing one certificate share
                    // its MID. Otherwise n advances.
                    DataTable dt_取得 = sql.dttb_SQL_Select("select 証明書MID from 証明書M where シリアルナンバー = '{0}' and 証明書タイプ = 1", clsCC_Cert.p_str_LocalDB_シリアルナンバー.ToStr().Replace("'", "''"));
                    if (dt_取得 != null && dt_取得.Rows.Count > 0)
                    {
                        int_idx = dt_取得.Rows[0]["証明書MID"].ToStr().int_Parse();
                    }
                    else
                    {
                        int_idx = ++n;
                    }
                    log.Write("OK " + "MID=" + int_idx);
                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                    sql.Insert_Update("表示No", int_idx, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書タイプ", 1, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書MID", int_idx, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書発行機関", clsCC_Cert.p_str_LocalDB_証明書発行機関, SqlDbType.NVarChar);
                    sql.Insert_Update("所有者", clsCC_Cert.p_str_LocalDB_所有者, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書フィンガプリント", clsCC_Cert.p_str_LocalDB_証明書フィンガプリント, SqlDbType.NVarChar);
                    sql.Insert_Update("シリアルナンバー", clsCC_Cert.p_str_LocalDB_シリアルナンバー, SqlDbType.NVarChar);
                    sql.Insert_Update("開始有効期限", clsCC_Cert.p_str_LocalDB_開始有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("終了有効期限", clsCC_Cert.p_str_LocalDB_終了有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("備考", clsCC_Cert.str_publickey_algorithm, SqlDbType.NVarChar);

                    sql.Insert_Update_from("証明書M");

                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("更新カウンタ", "更新カウンタ+1", SqlDbType.Udt);
                    sql.Insert_Update("証明書MID", int_idx, SqlDbType.NVarChar);
                    // The partner row also takes its company code and certificate mail address
                    // from the certificate.
                    sql.Insert_Update("他社証明書標準企業CD", clsCC_Cert.str_company_code, SqlDbType.NVarChar);
                    sql.Insert_Update("他社証明書メールアドレス", clsCC_Cert.str_mail_address, SqlDbType.NVarChar);

                    sql.Insert_Update_from("他社M", "他社CD = '" + drAokuri["他社CD"].ToStr().Replace("'", "''") + "'");
                }
                else
                {
                    log.Write("failure.");
                }
            }

            // This runs after the partner loop, so the counter includes the partner MIDs taken
            // from n.
            fn_IDCounter();

            //掃除
            string[] CheckList = VALMEVIO.class_GalveVia_Aggregate.strA_GetLineByFile(class_Path_And_Name.Def.RSMailCert, 932).AsEnumerable().Where(w => w.IndexOf("File=") == 0)
                .Select(s => s.Delete("File=")).ToArray();
            // CheckList holds the file names from lines of the RSMail certificate definition that
            // begin with File=. .der files in KEYMANAGE not listed there are deleted.
            string[] FileList = Directory.EnumerateFiles(class_Path_And_Name.Dir.KEYMANAGE, "*.der", SearchOption.TopDirectoryOnly).Select(s => Path.GetFileName(s)).ToArray();
            foreach (string File in FileList)
            {
                if (!CheckList.Contains(File))
                {
                    class_GalveVia_Aggregate.bol_File_And_Directory_Delete(class_Path_And_Name.Dir.KEYMANAGE + File, false, true);
                }
            }

            // Customer lines starting with a colon name an RSMail key. Keys whose name is not the
            // trimmed name of a current partner are deleted.
            string[] CustomerList = VALMEVIO.class_GalveVia_Aggregate.strA_GetLineByFile(class_Path_And_Name.Def.RSMailCustomer, 932);
            EnumerableRowCollection<string> CompNameList = db_der_Check.AsEnumerable().Select(s => s.Field<string>("他社名").Trim());
            foreach (string Str in CustomerList)
            {
                if (Str.IndexOf(":") == 0)
                {
                    string CompName = Str.Delete(":");
                    if (!CompNameList.Contains(CompName))
                    {
                        class_RSMail_DLL_Declare.DeleteKey(CompName);
                    }
                }
            }

            fn_ReferenceKeyUpdate();

            log.WriteLMO("\r\n処理後：調整後データの確認");
            checkData();

            // Restores the caller's log target saved at the start.
            if (_log != null) _log.FullPath = Path.Combine(_log.DirName, str_FullBak);
        }

        /// <summary>
        /// Variant that rebuilds 証明書M from files moved out of KEYMANAGE into a new log folder.
        /// Own-company .p12 files are matched and imported into RSMail again. Partner .der files
        /// are matched by serial number against the RSMail customer definition and imported as
        /// PKCS7 under each company name.
        /// </summary>
        public static void CertMID_Refresh_BaseKEYMANAGE()
        {
            class_HardEDI log = new class_HardEDI(string.Format("CertMID_Refresh_{0}.log", DateTime.Now.ToString5()));
            VALMEVIO.class_SQL sql = new class_SQL(p_str_Local_LitesNavi_ConnectionString);

            // dt_SerialNo pairs each # line's serial with the company from the closest preceding
            // non-# line. Lines :CompanyA then #01:ab-cd give CompanyA and 01ABCD.
            DataTable dt_SerialNo = new DataTable(); dt_SerialNo.Columns.Add("会社名", typeof(string)); dt_SerialNo.Columns.Add("SerialNo", typeof(string));
            string cString = "";
            foreach (string Row in VALMEVIO.class_GalveVia_Aggregate.strA_GetLineByFile(class_Path_And_Name.Def.RSMailCustomer, 932))
            {
                if (Row.bol_Including("#"))
                {
                    string sString = Row.SubstringWord_After("#").Delete(":", ";", "-", " ").ToUpper();
                    dt_SerialNo.Rows.Add(new object[] { cString.Delete(":"), sString });
                }
                else
                {
                    cString = Row;
                }
            }

            // Every top-level file leaves KEYMANAGE here, and all later file reads use
            // log.DirName.
            foreach (string file in Directory.EnumerateFiles(class_Path_And_Name.Dir.KEYMANAGE, "*.*", SearchOption.TopDirectoryOnly))
            {
                File.Move(file, log.DirName + Path.GetFileName(file));
            }

            DataTable dttb_Cert = sql.dttb_SQL_Select("select パスフレーズ from 証明書M where パスフレーズ <> '' and 証明書タイプ = 0");
            List<string> lst_validPass = new List<string>();
            if (dttb_Cert.Rows.Count > 0)
                foreach (DataRow dr in dttb_Cert.Rows)
                {
                    lst_validPass.Add(class_LitesNavi_DLL_Declare.str_Decryption_S(dr["パスフレーズ"].ToStr().Trim()));
                }

            log.WriteLMO(class_GalveVia_Aggregate.GetForString("*", 200));
            log.WriteLMO(DateTime.Now.ToString3());
            log.WriteLMO("既存の証明書Mレコードを削除し、再登録します。ID管理テーブルも調整します。");

            Action checkData = new Action(() =>
            {
                string[] SQLs = class_GalveVia_Aggregate.strA_GetLine(@"
select 更新日,削除区分,自社CD,自社証明書標準企業CD,自社名,証明書MID,自社メールアドレス,自社証明書メールアドレス from 自社M where 自社CD <> '0'
select 更新日,削除区分,他社CD,他社証明書標準企業CD,他社名,証明書MID,他社メールアドレス,他社証明書メールアドレス from 他社M where 他社CD <> '0'
select 更新日,証明書タイプ,証明書ＭＩＤ,所有者,証明書発行機関,証明書フィンガプリント,シリアルナンバー,開始有効期限,終了有効期限,パスフレーズ,備考 from 証明書M
select 更新日,テーブル名称,ＩＤカウンタ from ID管理 where テーブル名称 = '証明書Ｍ'
", false);
                foreach (string str in SQLs)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        string strWriteKey = str.Substring(str.IndexOf("from ") + 5);
                        DataTable dt = sql.dttb_SQL_Select(str);
                        log.WriteLMO("\r\n【{0}】\r\n{1}", strWriteKey, class_GalveVia_Aggregate.GetMsv(dt, true));
                    }
                }
                log.WriteLMO("");
            }
            );

            log.WriteLMO("\r\n処理前：既存データの確認");
            checkData();

            //登録
            log.WriteLMO("削除結果:{0}", sql.int_SQL("truncate table 証明書M"));

            // As in CertMID_Refresh, starting at -1 gives the first own-company certificate MID 0.
            int n = -1;
            var lst_file = Directory.GetFiles(log.DirName)
                .Where(w => Path.GetExtension(w).ToLower() == ".p12")
                .OrderByDescending(f => File.GetLastWriteTime(f))
                .ToArray();

            foreach (DataRow dr in sql.dttb_SQL_Select("select 自社証明書標準企業CD from 自社M where 自社CD <> '0'").Rows)
            {
                log.WriteLMO("再登録)自社 {0} ", class_GalveVia_Aggregate.GetForString(" ", 40));
                class_CINET_Cert clsCC = null;
                bool bol_Found = false;
                string str_PassEnc = "";
                string str_FileP12 = "";
                string str_Pass = "";
                foreach (string file in lst_file)
                {
                    foreach (string pass in lst_validPass)
                    {
                        clsCC = new class_CINET_Cert(file, pass);
                        if (clsCC.bol_Standby)
                        {
                            if (dr["自社証明書標準企業CD"].ToStr() == clsCC.str_company_code)
                            {
                                bol_Found = true;
                                str_PassEnc = class_LitesNavi_DLL_Declare.str_Encryption_S(pass);
                                str_FileP12 = file;
                                str_Pass = pass;
                                break;
                            }
                        }
                    }
                    if (bol_Found) break;
                }

                if (bol_Found)
                {
                    n++;
                    log.WriteLMO("OK " + "MID=" + n.ToString());
                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                    sql.Insert_Update("表示No", n, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書タイプ", 0, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書MID", n, SqlDbType.NVarChar);
                    sql.Insert_Update("パスフレーズ", str_PassEnc, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書発行機関", clsCC.p_str_LocalDB_証明書発行機関, SqlDbType.NVarChar);
                    sql.Insert_Update("所有者", clsCC.p_str_LocalDB_所有者, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書フィンガプリント", clsCC.p_str_LocalDB_証明書フィンガプリント, SqlDbType.NVarChar);
                    sql.Insert_Update("シリアルナンバー", clsCC.p_str_LocalDB_シリアルナンバー, SqlDbType.NVarChar);
                    sql.Insert_Update("開始有効期限", clsCC.p_str_LocalDB_開始有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("終了有効期限", clsCC.p_str_LocalDB_終了有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("備考", clsCC.str_publickey_algorithm, SqlDbType.NVarChar);
                    sql.Insert_Update_from("証明書M");

                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("更新カウンタ", "更新カウンタ + 1", SqlDbType.Udt);
                    sql.Insert_Update("証明書MID", n, SqlDbType.NVarChar);
                    sql.Insert_Update_from("自社M", "自社証明書標準企業CD = '" + dr["自社証明書標準企業CD"].ToStr().Replace("'", "''") + "'");
                    // After its rows are written, the matched .p12 is imported into RSMail with
                    // its plain passphrase.
                    class_RSMail_DLL_Declare.RSMailImportPKCS12(str_FileP12, str_Pass);
                }
                else
                {
                    log.WriteLMO("failure.");
                }
            }

            Action fn_IDCounter = new Action(() =>
            {
                sql.Insert_Update_ReSet();
                sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                sql.Insert_Update("更新カウンタ", "更新カウンタ+1", SqlDbType.Udt);
                // The highest MID registered, own-company (n) and partner (int_MID) alike.
                sql.Insert_Update("IDカウンタ", "isnull((select max(証明書MID) from 証明書M), -1)", SqlDbType.Udt);
                sql.Insert_Update_from("ID管理", "テーブル名称 = '証明書Ｍ'");
            });

            Action fn_ReferenceKeyUpdate = new Action(() =>
            {
                sql.bol_SQL("update 自社M set 備考 = (select 備考 from 証明書M where 自社M.証明書MID = 証明書M.証明書MID)");
                sql.bol_SQL("update 他社M set 備考 = (select 備考 from 証明書M where 他社M.証明書MID = 証明書M.証明書MID)");
            });

            // int_MID starts at the row count plus one and is incremented before each use. After
            // two own-company rows it starts at 3, so the first partner certificate gets MID 4.
            int? int_MID = sql.SQL_Result_OneCell<int>("select count(*) from 証明書M") + 1;
            foreach (string der_file in Directory.EnumerateFiles(log.DirName, "*.der", SearchOption.TopDirectoryOnly))
            {
                var x509 = new System.Security.Cryptography.X509Certificates.X509Certificate2(der_file);
                // GetSerialNumberString returns hexadecimal text, which is compared with the
                // upper-cased serials parsed from the definition file.
                var SerialNo = x509.GetSerialNumberString();

                // The serial is placed inside the DataTable.Select filter expression.
                DataRow[] drs = dt_SerialNo.Select("SerialNo = '" + SerialNo + "'");
                if (drs.Any())
                {
                    int_MID++;
                    log.WriteLMO("OK " + "MID=" + n);
                    class_CINET_Cert cer = new class_CINET_Cert(new System.Security.Cryptography.X509Certificates.X509Certificate2Collection(x509), null);
                    sql.Insert_Update_ReSet();
                    sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                    sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                    sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                    sql.Insert_Update("削除区分", "0", SqlDbType.NVarChar);
                    sql.Insert_Update("表示No", int_MID, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書タイプ", 1, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書MID", int_MID, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書発行機関", cer.p_str_LocalDB_証明書発行機関, SqlDbType.NVarChar);
                    sql.Insert_Update("所有者", cer.p_str_LocalDB_所有者, SqlDbType.NVarChar);
                    sql.Insert_Update("証明書フィンガプリント", cer.p_str_LocalDB_証明書フィンガプリント, SqlDbType.NVarChar);
                    sql.Insert_Update("シリアルナンバー", cer.p_str_LocalDB_シリアルナンバー, SqlDbType.NVarChar);
                    sql.Insert_Update("開始有効期限", cer.p_str_LocalDB_開始有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("終了有効期限", cer.p_str_LocalDB_終了有効期限, SqlDbType.NVarChar);
                    sql.Insert_Update("備考", cer.str_publickey_algorithm, SqlDbType.NVarChar);
                    sql.Insert_Update_from("証明書M");

                    // A certificate row is inserted once, then the certificate is imported and
                    // linked for each company that lists its serial. 他社M rows are matched by name.
                    foreach (DataRow drw in drs)
                    {
                        class_RSMail_DLL_Declare.RSMailImportPKCS7(der_file, drw["会社名"].TRIM(), true);

                        sql.Insert_Update_ReSet();
                        sql.Insert_Update("更新日", DateTime.Now, SqlDbType.DateTime);
                        sql.Insert_Update("更新操作者", "CertMID_Refresh", SqlDbType.NVarChar);
                        sql.Insert_Update("更新画面ID", "EUUCW_M_WRAPPER", SqlDbType.NVarChar);
                        sql.Insert_Update("更新カウンタ", "更新カウンタ+1", SqlDbType.Udt);
                        sql.Insert_Update("証明書MID", int_MID, SqlDbType.NVarChar);
                        sql.Insert_Update_from("他社M", "他社名 = '" + drw["会社名"].ToStr().Replace("'", "''") + "'");
                    }
                }
            }

            fn_IDCounter();
            fn_ReferenceKeyUpdate();

            log.WriteLMO("\r\n処理後：調整後データの確認");
            checkData();
        }

        /// <summary>
        /// 不要になったテーブルとビューを削除します。
        /// </summary>
        public static void Delete_UnNecessaryTableAndView_20170807()
        {
            // Drops the obsolete tables and then the obsolete views, one statement per name.
            // bol_SQL results are not checked, so each name is tried whatever happened to the one
            // before.
            VALMEVIO.class_SQL sql = new class_SQL(p_str_Local_LitesNavi_ConnectionString);
            foreach (string str in class_GalveVia_Aggregate.strA_GetLine(@"
m_ci_net_items
m_cint_items
t_cint0301
t_cint0302
t_cint0305
t_cint0306
t_cint0309
t_cint0502
t_cint0503
t_cint0504
t_cint0505
t_cint0506
t_cint0507
t_cint0508
t_cint0509
t_cint0514
t_cint0515
t_cint0902
t_cint0903
t_cint0904
t_cint1104
t_cint1108
t_cint1204
t_cint1208
t_mail
t_attach_trace_20170321
t_ci_net_clear_signature
t_ci_net_mail_attach
t_ci_net_mail_info
t_mail_breakdown
t_mail_overview
t_trace
t_trace_head
", false))
            {
                // The name fills {0} as a format argument.
                sql.bol_SQL("drop table {0};", str);
            }

            foreach (string str in class_GalveVia_Aggregate.strA_GetLine(@"
lv_t_ci_net_clear_signature
lv_t_ci_net_mail_attach
lv_t_ci_net_mail_info
lv_t_cint0301
lv_t_cint0302
lv_t_cint0305
lv_t_cint0306
lv_t_cint0309
lv_t_cint0502
lv_t_cint0503
lv_t_cint0504
lv_t_cint0505
lv_t_cint0506
lv_t_cint0507
lv_t_cint0508
lv_t_cint0509
lv_t_cint0514
lv_t_cint0515
lv_t_cint0902
lv_t_cint0903
lv_t_cint0904
lv_t_cint1104
lv_t_cint1108
lv_t_cint1204
lv_t_cint1208
lv_t_mail_breakdown
lv_t_mail_overview
v_atatch_list
v_dgv_Access_List
v_dgv_Notification_list
v_dgv_User
v_send_recv
v_send_recv_x
", false))
            {
                sql.bol_SQL("drop view {0};", str);
            }
        }

        /// <summary>
        /// 推測性能改善インデックスの作り変え
        /// </summary>
        public static bool DropCreateIndex_IX_20170807()
        {
            // Recreates two indexes on 送受信インデックス履歴 from SQL kept in the project resources, logging
            // each step. It returns false early when the registry check fails, the password is
            // empty or the server does not answer, and also on any exception. Otherwise it returns
            // true, even if a drop or create returned false, since those results are only logged.
            class_HardEDI log = new class_HardEDI(string.Format("DropCreateIndex_IX_20170807_{0}.log", DateTime.Now.ToString5()));

            // Lists the columns of the named non-primary-key index in key order. row_number over
            // partition by 1 numbers all returned rows in one sequence.
            Func<string, string> str_IndexColumnsQuery = s => string.Format(@"
select
    No = row_number() over (partition by 1 order by t.name, ind.name, ind.index_id, ic.index_column_id),
    IndexId = ic.index_column_id,
    ColumnName = col.name
from 
    sys.indexes ind 
inner join 
    sys.index_columns ic on  ind.object_id = ic.object_id and ind.index_id = ic.index_id 
inner join 
    sys.columns col on ic.object_id = col.object_id and ic.column_id = col.column_id 
inner join 
    sys.tables t on ind.object_id = t.object_id 
where
    ind.name = '{0}' --indexname
and
    ind.is_primary_key = 0
order by 
    t.name, ind.name, ind.index_id, ic.index_column_id
", s);

            try
            {
                log.Write("処理開始");

                // This comes first so that the shared current directory is set before the
                // connection string is built.
                bool bolSetCurDirResult = bol_SetCurrentDirectory();
                log.Write("レジストリチェック=" + bolSetCurDirResult);
                if (!bolSetCurDirResult)
                {
                    log.Write("レジストリが不正です。");
                    return false;
                }

                VALMEVIO.class_SQL sql = new class_SQL(p_str_Local_LitesNavi_ConnectionString);
                SqlConnectionStringBuilder cnStrBlr = new SqlConnectionStringBuilder(p_str_Local_LitesNavi_ConnectionString);
                log.Write("DataSource=" + cnStrBlr.DataSource);
                log.Write("InitialCatalog=" + cnStrBlr.InitialCatalog);
                log.Write("UserID=" + cnStrBlr.UserID);
                // Only the password length is logged, not the value; a length of zero stops the
                // run.
                log.Write("Password(len)=" + cnStrBlr.Password.Length.ToStr());
                if (cnStrBlr.Password.Length <= 0)
                {
                    log.Write("Passwordが不正です。");
                    return false;
                }

                //接続確認
                if (!sql.bol_SQL("select getdate()"))
                {
                    log.Write("SQL Serverへの接続に失敗しています。");
                    log.Write("サービスが停止している可能性があります。");
                    return false;
                }

                //事前提示
                DataTable dtt_IXS = sql.dttb_SQL_Select(str_IndexColumnsQuery("IX_送受信インデックス履歴"));
                // Listing before and after lets the log show whether each index changed.
                DataTable dtt_IXSB = sql.dttb_SQL_Select(str_IndexColumnsQuery("IX_送受信インデックス履歴Ｂ"));
                log.Write("IX_送受信インデックス履歴   確認結果:\r\n" + dtt_IXS.GetTsv(false, true));
                log.Write("IX_送受信インデックス履歴Ｂ 確認結果:\r\n" + dtt_IXSB.GetTsv(false, true));

                //元のIndex削除
                bool blb_IXS = sql.bol_SQL(Properties.Resources.IX_送受信インデックス履歴_01_Drop);
                // Both drops run before both creates, all from resources; a failed drop does not
                // prevent the create.
                bool blb_IXSB = sql.bol_SQL(Properties.Resources.IX_送受信インデックス履歴Ｂ_01_Drop);
                log.Write("IX_送受信インデックス履歴   削除結果:" + blb_IXS);
                log.Write("IX_送受信インデックス履歴Ｂ 削除結果:" + blb_IXSB);

                //新しいIndex作成
                blb_IXS = sql.bol_SQL(Properties.Resources.IX_送受信インデックス履歴_02_Create);
                blb_IXSB = sql.bol_SQL(Properties.Resources.IX_送受信インデックス履歴Ｂ_02_Create);
                log.Write("IX_送受信インデックス履歴   作成結果:" + blb_IXS);
                log.Write("IX_送受信インデックス履歴Ｂ 作成結果:" + blb_IXSB);

                //事後確認
                dtt_IXS = sql.dttb_SQL_Select(str_IndexColumnsQuery("IX_送受信インデックス履歴"));
                dtt_IXSB = sql.dttb_SQL_Select(str_IndexColumnsQuery("IX_送受信インデックス履歴Ｂ"));
                log.Write("IX_送受信インデックス履歴   確認結果:\r\n" + dtt_IXS.GetTsv(false, true));
                log.Write("IX_送受信インデックス履歴Ｂ 確認結果:\r\n" + dtt_IXSB.GetTsv(false, true));

                log.Write("処理終了");
                return true;
            }
            catch (Exception ex)
            {
                log.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// LitesNaviSQLサービスの起動判定
        /// </summary>
        public static bool IsLocalSqlServiceRunning()
        {
            // Returns false only when a service whose display name contains SQL Server (instance)
            // exists and is not running; when no service matches, it returns true. The instance is
            // the upper-cased part of SERVER_NAME after the backslash, so PC01\LNSQL gives LNSQL;
            // without a backslash, MSSQLSERVER is used.
            string SQLSVC_NAME = "MSSQLSERVER";

            string strInstance = new class_ini(class_Path_And_Name.Ini.EuUcw, null).str_getValue("DATABASE", "SERVER_NAME");
            int i = strInstance.IndexOf(@"\");
            if (i >= 0)
            {
                SQLSVC_NAME = strInstance.Substring(i + 1).ToUpper();
            }

            foreach (var svc in System.ServiceProcess.ServiceController.GetServices(System.Environment.MachineName))
            {
                if (svc.DisplayName.IndexOf("SQL Server (" + SQLSVC_NAME + ")") >= 0)
                {
                    if (svc.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Tools for examining and trimming legacy VB6 source. One removes marked comment lines in
        /// place; the other two write declaration and usage reports to the desktop.
        /// </summary>
        public static class class_VB6_Liquidation
        {
            /// <summary>
            /// 使用していない関数を削除する
            /// </summary>
            /// <param name="str_DirPath">フォルダパス</param>
            public static void 関数名削除(string str_DirPath)
            {
                // Rewrites each .frm, .bas and .cls file below str_DirPath without the comment
                // lines that mention 関数名. The removed lines, with their file paths, are collected
                // in 関数名削除.txt on the desktop. Files are rewritten in code page 932 even when
                // nothing was removed.
                VALMEVIO.class_Standard_Instance.StringBuilder_MR strb_関数名 = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
                foreach (string fPath in Directory.EnumerateFiles(str_DirPath, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        string fExt = Path.GetExtension(fPath).ToLower();
                        if (fExt == ".frm" || fExt == ".bas" || fExt == ".cls")
                        {
                            string[] str = class_GalveVia_Aggregate.strA_GetLineByFile(fPath, 932);
                            if (str == null) { continue; }
                            VALMEVIO.class_Standard_Instance.StringBuilder_MR strb = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
                            foreach (string s in str)
                            {
                                // Half-width and full-width spaces are stripped before the test,
                                // so an indented comment such as "  ' 関数名 : X" still starts with
                                // the apostrophe.
                                string sSim = s.Delete(" ", "　");
                                if (sSim.Length > 0 && sSim.Left(1) == "'" && sSim.bol_Including("関数名"))
                                {
                                    strb_関数名.AppendLine(fPath + "\t" + sSim);
                                }
                                else
                                {
                                    // Kept lines are written back unchanged, with their original
                                    // spacing.
                                    strb.AppendLine(s);
                                }
                            }

                            using (StreamWriter sw = new StreamWriter(fPath, false, Encoding.GetEncoding(932)))
                            {
                                sw.Write(strb);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        class_Developer_LorviDor.Console_Write(ex);
                    }

                }

                // The removed-lines report is written once, after all files, and replaces any
                // earlier report on the desktop.
                using (StreamWriter sw = new StreamWriter(class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "関数名削除.txt", false, Encoding.GetEncoding(932)))
                {
                    sw.Write(strb_関数名);
                }
            }

            /// <summary>
            /// VB6のsource群の中から構文(Type/Private/Public/Dim/Function)を検出し調査ファイルを出力する
            /// </summary>
            /// <param name="str_DirPath">調査するフォルダのパス</param>
            public static void 影響範囲調査(string str_DirPath)
            {
                // Reads every non-comment line of the VB6 sources and writes two desktop reports.
                // The first holds all such lines with runs of spaces collapsed. The second has one
                // line per declaration, with the declared name and how often that name occurs in
                // the collected source.
                VALMEVIO.class_Standard_Instance.StringBuilder_MR strb = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
                List<string> lst_Dim = new List<string>();

                foreach (string fPath in Directory.EnumerateFiles(str_DirPath, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        string fExt = Path.GetExtension(fPath).ToLower();
                        if (fExt == ".frm" || fExt == ".bas" || fExt == ".cls")
                        {
                            string[] str = class_GalveVia_Aggregate.strA_GetLineByFile(fPath, 932);
                            if (str == null) { continue; }

                            VALMEVIO.class_Standard_Instance.StringBuilder_MR strb2 = new VALMEVIO.class_Standard_Instance.StringBuilder_MR();
                            foreach (string s in str)
                            {
                                string sSim = s.Delete(" ", "　");
                                if (sSim.Length > 0 && sSim.Left(1) != "'")
                                {

                                    // Inyou feeds both the first report and the declaration test
                                    // below.
                                    string Inyou = class_GalveVia_Aggregate.str_ReplaceLoop(s.Trim(), "  ", " ");

                                    strb.AppendLine(Inyou);


                                    foreach (string str_Focus in new string[] { "Private Type ", "Private Const ", "Private Sub ", "Private Function "
                                                                                    , "Public Type ", "Public Const ", "Public Sub ", "Public Function "
                                                                                    , "Friend Sub ", "Friend Function "
                                                                                    , "Dim " })
                                    {

                                        // Prefixes are tested case-insensitively in list order,
                                        // and the first match ends the search. The name is cut at
                                        // the first applicable separator: Dim total As Long gives
                                        // total, Dim arr(10) As Long gives arr, and Private Const
                                        // MAX = 5 gives MAX.
                                        if (Inyou.ToLower().IndexOf(str_Focus.ToLower()) == 0)
                                        {
                                            string InyouSub = Inyou.Substring(str_Focus.Length);
                                            // item holds the original line, the text after the
                                            // keyword and the keyword, each followed by a tab. The
                                            // name is appended after the third tab, which is where
                                            // the second report reads it back.
                                            string item = s + "\t" + InyouSub + "\t" + str_Focus + "\t";

                                            if (InyouSub.IndexOf(") As ") > 0 && str_Focus == "Dim ")
                                            {
                                                lst_Dim.Add(item
                                                            + class_GalveVia_Aggregate.Substring2(InyouSub, 0, InyouSub.IndexOf("("))
                                                    );
                                            }
                                            else if (InyouSub.IndexOf(" As ") > 0 && str_Focus == "Dim ")
                                            {
                                                lst_Dim.Add(item
                                                            + class_GalveVia_Aggregate.Substring2(InyouSub, 0, InyouSub.IndexOf(" As "))
                                                    );
                                            }
                                            else if (InyouSub.IndexOf(" = ") > 0 && str_Focus.IndexOf("Const") > 0)
                                            {
                                                lst_Dim.Add(item
                                                            + class_GalveVia_Aggregate.Substring2(InyouSub, 0, InyouSub.IndexOf(" = "))
                                                    );
                                            }
                                            else if (InyouSub.IndexOf("(") > 0)
                                            {
                                                lst_Dim.Add(item
                                                            + class_GalveVia_Aggregate.Substring2(InyouSub, 0, InyouSub.IndexOf("("))
                                                    );
                                            }
                                            else if (InyouSub.IndexOf(" ") > 0)
                                            {
                                                lst_Dim.Add(item
                                                            + class_GalveVia_Aggregate.Substring2(InyouSub, 0, InyouSub.IndexOf(" "))
                                                    );
                                            }
                                            else
                                            {
                                                lst_Dim.Add(item
                                                            + InyouSub
                                                    );
                                            }
                                            break;
                                        }
                                    }


                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        class_Developer_LorviDor.Console_Write(ex);
                    }

                }

                {
                    string pth = class_GalveVia_Aggregate.p_str_GetPath_DeskTop;
                    string name = "影響範囲調査1_";

                    // Both report names carry a timestamp to the second. The second report opens
                    // in append mode, so a rerun within the same second adds to the existing file.
                    using (StreamWriter sw = new StreamWriter(pth + name + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", false, Encoding.GetEncoding(932)))
                    {
                        sw.Write(strb);
                    }
                }

                {
                    string pth = class_GalveVia_Aggregate.p_str_GetPath_DeskTop;
                    string name = "影響範囲調査2_";

                    using (StreamWriter sw = new StreamWriter(pth + name + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt", true, Encoding.GetEncoding(932)))
                    {



                        foreach (string lst in lst_Dim)
                        {
                            // i is taken as the position of the third tab, and the text after it
                            // is the declared name. It is counted across the whole first report,
                            // which also contains the declaration line itself.
                            int i = class_GalveVia_Aggregate.CountIndexOf(lst, "\t", 3);
                            string strFocus = lst.Substring(i + 1);
                            int int_V = class_GalveVia_Aggregate.int_CountString(strb.ToString(), strFocus);
                            sw.WriteLine(lst + "\t" + int_V);
                        }
                    }


                }
            }

            /// <summary>
            /// e_dotFrm tracks the header of a .frm file: before the first Attribute line, inside
            /// the run of Attribute lines, and after it. Only lines in the last state are analysed.
            /// </summary>
            private enum e_dotFrm
            {
                Attribute出現前,
                Attribute出現中,
                Attribute確認後
            }

            /// <summary>
            /// e_LineType classifies a trimmed line as blank, as a comment starting with an
            /// apostrophe, or as a statement.
            /// </summary>
            private enum e_LineType
            {
                Comment,
                Blank,
                Statement
            }

            /// <summary>
            /// Writes one row per analysed VB6 line to a typed table, holding the file, line
            /// number, keyword, extracted name and line type. For statements, 有効参照数 is then filled
            /// by counting the name across all statements. The table is saved to the desktop as TSV
            /// and XML.
            /// </summary>
            public static void 影響範囲調査2(string str_DirPath)
            {
                VALMEVIO.class_Standard_Instance.StringBuilder_MR strb_EnabledSource = new VALMEVIO.class_Standard_Instance.StringBuilder_MR(1000000);
                DB.VB6_Liquidation.db_linesDataTable db_one = new DB.VB6_Liquidation.db_linesDataTable();


                foreach (string fPath in Directory.EnumerateFiles(str_DirPath, "*.*", SearchOption.AllDirectories))
                {
                    // ff is the path relative to str_DirPath. line counts only the rows actually
                    // recorded for this file, so numbering starts at 1 after a .frm header.
                    int line = 0; string ff = fPath.Delete(str_DirPath + @"\");
                    try
                    {

                        string fExt = Path.GetExtension(fPath).ToLower();
                        if (fExt == ".frm" || fExt == ".bas" || fExt == ".cls")
                        {

                            //Attribute
                            e_dotFrm ef = (fExt == ".frm") ? e_dotFrm.Attribute出現前 : e_dotFrm.Attribute確認後;

                            string[] str = class_GalveVia_Aggregate.strA_GetLineByFile(fPath, 932);
                            if (str == null) { continue; }

                            // The state changes before the check below, so the first line after
                            // the Attribute run is itself analysed. .bas and .cls files start in
                            // Attribute確認後 and keep every line, Attribute lines included.
                            str.ToList().ForEach(x =>
                            {
                                switch (ef)
                                {
                                    case e_dotFrm.Attribute出現前:
                                        if (x.IndexOf("Attribute") == 0)
                                        {
                                            ef = e_dotFrm.Attribute出現中;
                                        }
                                        break;
                                    case e_dotFrm.Attribute出現中:
                                        if (!x.bol_Including("Attribute"))
                                        {
                                            ef = e_dotFrm.Attribute確認後;
                                        }
                                        break;
                                }

                                if (ef == e_dotFrm.Attribute確認後)
                                {
                                    //分析フラグ
                                    string keywordvalue = "";

                                    //ライン整理
                                    string str_One = x.Trim();

                                    //行タイプ
                                    e_LineType kind = e_LineType.Statement;
                                    if (str_One.Length == 0)
                                    {
                                        kind = e_LineType.Blank;
                                    }
                                    else if (str_One.Left(1) == "'")
                                    {
                                        kind = e_LineType.Comment;
                                    }

                                    string detail = "";
                                    //ソース文？
                                    if (kind == e_LineType.Statement)
                                    {
                                        //スクリプト記録
                                        strb_EnabledSource.AppendLine(str_One);

                                        //キーワード検出
                                        string[] f = class_GalveVia_Aggregate.strA_GetLine(Properties.Resources.VB6_Words, false);
                                        // The keyword list from VB6_Words is split again for each
                                        // statement line. The first keyword that prefixes the line
                                        // case-insensitively wins; its value is cut as in 影響範囲調査
                                        // and trimmed before any trailing apostrophe comment.
                                        for (int i = 0; i < f.Length; i++)
                                        {
                                            string str_Focus = f[i];
                                            if (str_One.ToLower().IndexOf(str_Focus.ToLower()) == 0)
                                            {
                                                string Inyou = str_One.Substring(str_Focus.Length);

                                                //変数宣言時の取り出し方
                                                if (Inyou.IndexOf(") As ") > 0 && str_Focus == "Dim ")
                                                {
                                                    keywordvalue = Inyou.Substring(0, Inyou.IndexOf("("));
                                                }
                                                else if (Inyou.IndexOf(" As ") > 0 && str_Focus == "Dim ")
                                                {
                                                    keywordvalue = Inyou.Substring(0, Inyou.IndexOf(" As "));
                                                }
                                                else if (Inyou.IndexOf(" = ") > 0 && str_Focus.IndexOf("Const") > 0)
                                                {
                                                    keywordvalue = Inyou.Substring(0, Inyou.IndexOf(" = "));
                                                }
                                                else if (Inyou.IndexOf("(") > 0)
                                                {
                                                    keywordvalue = Inyou.Substring(0, Inyou.IndexOf("("));
                                                }
                                                else if (Inyou.IndexOf(" ") > 0)
                                                {
                                                    keywordvalue = Inyou.Substring(0, Inyou.IndexOf(" "));
                                                }

                                                // Unlike 影響範囲調査, there is no final fallback branch,
                                                // so when the rest of the line has none of the
                                                // separators, keywordvalue stays empty.
                                                keywordvalue = keywordvalue.SubstringWord_Before("'").Trim();
                                                detail = str_Focus.Trim();
                                                break;
                                            }//キーワード出現
                                        }


                                    }//ソース文？

                                    // keywordvalue and detail stay empty for blank lines, comments
                                    // and statements that start with no keyword.
                                    db_one.Adddb_linesRow(ff, ++line, x
                                                                        , detail //なんのキーワードに分類されたか
                                                                        , keywordvalue //←あればキーワードの値
                                                                        , 0
                                                                        , kind.ToString());
                                }
                            });
                        }//fExt
                    }
                    catch (Exception ex) { class_Developer_LorviDor.Console_Write(ex); }
                }

                // Counts are taken against the collapsed text of all statements from all files
                // together.
                StringBuilder sb = new StringBuilder(class_GalveVia_Aggregate.str_ReplaceLoop(strb_EnabledSource, "  ", " "));
                Dictionary<string, int> dic = new Dictionary<string, int>();
                decimal d = 0;
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                // Select visits every row and sets 有効参照数 in place for statements, caching by
                // keyword so each distinct keyword is counted once. For each row, the console
                // prints the row index and the milliseconds since the previous row.
                // CopyToDataTable throws InvalidOperationException when no rows were recorded.
                DataTable dt = db_one.Select(r =>
                {
                    if (r.ラインタイプ == "Statement")
                    {
                        if (dic.ContainsKey(r.キーワード))
                        {
                            r.有効参照数 = dic[r.キーワード];
                        }
                        else
                        {
                            r.有効参照数 = class_GalveVia_Aggregate.int_CountString(sb, r.キーワード);
                            dic.Add(r.キーワード, r.有効参照数);
                        }
                    }
                    Console.WriteLine("{0} {1}", d++.ToString("0000000"), stopWatch.ElapsedMilliseconds);
                    stopWatch.Restart();
                    return r;
                }).CopyToDataTable();
                dt.TableName = db_one.TableName;
                class_GalveVia_Aggregate.WriteTsv(dt, class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "影響範囲調査ver2_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
                dt.WriteXml(class_GalveVia_Aggregate.p_str_GetPath_DeskTop + "影響範囲調査ver2_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
            }
        }
    }
}
