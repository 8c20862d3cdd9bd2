using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using System.Data;
using System.Text.RegularExpressions;
using System.Text;
using System.ComponentModel;
using System.Web;
using System.Net;
using System.Reflection.Emit;
using System.Security.AccessControl;
using System.Security.Principal;
using System.DirectoryServices;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using System.Reflection;
using System.Linq;
using SHDocVw;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace VALMEVIO
{
    public static partial class class_GalveVia_Aggregate
    {

        //フォルダ圧縮
        public static void gz_Dir_Compression(string str_sourceDirectoryName, string str_Output_gz_Path = null)
        {
            // Only files directly inside the folder are handled; GetFiles does not look into
            // subfolders, and a missing folder throws DirectoryNotFoundException to the caller.
            DirectoryInfo directoryinfo = new DirectoryInfo(str_sourceDirectoryName);
            foreach (FileInfo fileinfo in directoryinfo.GetFiles())
            {
                using (FileStream originalFileStream = fileinfo.OpenRead())
                {
                    // The file is opened before this check, so hidden files and files that are
                    // already .gz are opened but not compressed. Output goes into
                    // str_Output_gz_Path, or beside the source when none is given, as name + ".gz",
                    // and File.Create overwrites an existing file.
                    if ((File.GetAttributes(fileinfo.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden && fileinfo.Extension != ".gz")
                    {

                        using (FileStream sourcesFileStream = File.Create(Path.Combine(str_Output_gz_Path ?? fileinfo.DirectoryName, fileinfo.Name + ".gz")))
                        {
                            // The GZipStream sits inside the output FileStream's using block, so
                            // it is disposed first and writes the gzip trailer before the file is
                            // closed; without that order the archive would be cut short.
                            using (GZipStream compressionstream = new GZipStream(sourcesFileStream, CompressionMode.Compress))
                            {
                                // The whole source file is streamed into the compressor in chunks,
                                // so large files are not loaded into memory at once.
                                originalFileStream.CopyTo(compressionstream);
                            }
                        }
                    }
                }
            }

        }

        //フォルダ解凍
        public static void gz_Dir_deCompression(string str_Target_Path, string str_destinationDirectoryName = null)
        {
            // Only top-level *.gz files are found. An archive that fails to decompress throws out
            // of the loop, and any archives after it are left unprocessed.
            DirectoryInfo directoryinfo = new DirectoryInfo(str_Target_Path);
            foreach (FileInfo fileinfo in directoryinfo.GetFiles("*.gz"))
            {
                using (FileStream originalFileStream = fileinfo.OpenRead())
                {
                    string currentFileName = fileinfo.FullName;
                    // Only the last extension is cut off, e.g. report.txt.gz becomes report.txt, in
                    // str_destinationDirectoryName or, when none is given, beside the archive.
                    // An existing file of that name is overwritten.
                    using (FileStream decompression_sourceFileStream = File.Create(Path.Combine(str_destinationDirectoryName ?? fileinfo.DirectoryName, Path.GetFileNameWithoutExtension(currentFileName))))
                    {
                        // The GZipStream wraps the archive stream and closes it when disposed. The
                        // outer using then disposes it a second time, which FileStream permits.
                        using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                        {

                            // Decompressed bytes go straight into the output file; a file that is
                            // not valid gzip throws InvalidDataException here, after the empty
                            // output file has already been created.
                            decompressionStream.CopyTo(decompression_sourceFileStream);
                        }
                    }
                }
            }
        }

        #region gz解凍(単体)
        /// <summary>
        /// Unlike gz_Dir_Compression, the whole input is read into one byte array before
        /// compressing, so memory use equals the file size.
        /// </summary>
        public static void gz_Compression(string str_Target, string str_Output = null)
        {
            var Args = new class_ArgsCheck("gz_Compression");
            if (!Args.bol_string_check(str_Target)) return;

            if (!Args.bol_string_check(str_Output))
            {
                // When the output check fails, the archive goes beside the input, e.g.
                // C:\work\a.txt gives C:\work\a.txt.gz.
                str_Output = str_Target + ".gz";
            }

            using (FileStream Original_FileStream = new FileStream(str_Target, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized from the stream length and filled by one Read call.
                byte[] byteA_Originalbuffer = new byte[Original_FileStream.Length];
                Original_FileStream.Read(byteA_Originalbuffer, 0, byteA_Originalbuffer.Length);

                // This FileStream has no using of its own; the GZipStream below takes it over and
                // closes it when that using block ends.
                FileStream Destination_FileStream = new FileStream(str_Output, FileMode.Create);
                using (GZipStream CompressionStream = new GZipStream(Destination_FileStream, CompressionMode.Compress))
                {
                    // The trailer is written when CompressionStream is disposed at the end of this
                    // block, not by Write itself.
                    CompressionStream.Write(byteA_Originalbuffer, 0, byteA_Originalbuffer.Length);
                }


            }
        }

        /// <summary>
        /// Reverses gz_Compression by streaming in 1024-byte chunks, so the decompressed size is
        /// not limited by memory.
        /// </summary>
        public static void gz_deCompression(string str_Target, string str_Output = null)
        {
            var Args = new class_ArgsCheck("gz_deCompression");
            if (!Args.bol_string_check(str_Target)) return;

            if (!Args.bol_string_check(str_Output))
            {
                // Every ".gz" in the path is removed, not only the final one, e.g.
                // C:\work\a.txt.gz gives C:\work\a.txt.
                str_Output = str_Target.Replace(".gz", "");
            }

            // The FileStream created inline is owned by the GZipStream and is closed along with
            // it.
            using (var CompressionStream = new GZipStream(new FileStream(str_Target, FileMode.Open, FileAccess.Read), CompressionMode.Decompress))
            {
                using (var Extracted_Stream = new FileStream(str_Output, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[1024];
                    while (true)
                    {
                        int ReadCount = CompressionStream.Read(buffer, 0, buffer.Length);

                        // Read returns 0 only when the decompressed data is exhausted; a smaller
                        // positive count is normal and is written as-is.
                        if (ReadCount == 0) break;

                        Extracted_Stream.Write(buffer, 0, ReadCount);

                    }
                }
            }
        }
        #endregion
        #region Startと付くファンクション


        //Startと付くファンクション

        #region 一般プロセスでスタートする


        public static int int_ProcessStart(string str_Path, string str_Args = null)
        {
            string TryName = "int_ProcessStart";
            // -1 signals both a failed argument check and a failed start, so callers cannot tell
            // the two apart.
            if (!bol_string_check(TryName, str_Path)) return -1;

            try
            {
                // Process.Start can return null when no new process is started; the .Id access
                // then throws, the catch logs it, and the method returns -1.
                return Process.Start(str_Path, str_Args).Id;

            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(TryName, ex);
                return -1;
            }
        }
        public static int ProcessStart_Hidden1(string str_Path)
        {
            try
            {
                // Interaction.Shell returns the started program's process ID and starts it with
                // its window hidden; any failure is logged and returns -1.
                return Interaction.Shell(str_Path, AppWinStyle.Hide);
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return -1;
            }
        }
        public static int ProcessStart_Hidden2(string str_Path, string str_Args = null)
        {
            try
            {
                // Same result contract as int_ProcessStart (process ID or -1), but the window
                // style asks for the program's window to be hidden.
                return Process.Start(new ProcessStartInfo(str_Path, str_Args)
                {
                    WindowStyle = ProcessWindowStyle.Hidden
                }).Id;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                return -1;
            }
        }

        #endregion
        #region 管理者権限でスタートする
        /// <summary>
        /// 管理者権限で別プロセスを起動する
        /// </summary>
        /// <param name="str_FileName">ファイル名</param>
        /// <param name="str_Args">引数</param>
        public static bool bol_Program_AdminStart(string str_FileName, string str_Args = null, bool waitExit = true, ProcessWindowStyle _ProcessWindowStyle = ProcessWindowStyle.Normal)
        {
            ProcessStartInfo p = new ProcessStartInfo(str_FileName, str_Args);
            p.WindowStyle = _ProcessWindowStyle;
            // The "runas" verb asks Windows for elevation, which shows the consent prompt.
            p.Verb = "runas";

            //管理者権限で実行する際にユーザーが許可しなかったときに起こる例外に対処
            try
            {
                var _Process = Process.Start(p);
                // With waitExit true, which is the default, the calling thread blocks until the
                // elevated program ends; true is returned only after that.
                if (waitExit) _Process.WaitForExit();
                return true;
            }
            catch (Exception)
            {
                // Any exception lands here, not only a declined prompt, so false can also mean the
                // file was not found.
                class_Developer_LorviDor.DosFLDM("管理者権限で実行する事を拒否");
                return false;
            }
        }
        #endregion
        #region クライアントのエクスプローラーを通してインターネット閲覧
        /// <summary>
        /// クライアントのエクスプローラー を通してインターネット閲覧
        /// </summary>
        /// <param name="str_URL">指定URL</param>
        /// <param name="bol_FullScreen">全画面にするか</param>
        public static bool InternetExplorer_Show(string str_URL, bool bol_FullScreen = false)
        {
            try
            {
                // A failed IExplore.exe start falls through to the COM automation object below. If
                // that also fails, the outer catch logs the message and returns false.
                try
                {
                    ProcessStartInfo p;
                    p = new ProcessStartInfo("IExplore.exe");
                    p.Arguments = str_URL;
                    // Maximized only stands in for full screen on this path; otherwise the default
                    // window style is kept.
                    if (bol_FullScreen) p.WindowStyle = ProcessWindowStyle.Maximized;

                    Process.Start(p);

                    return true;

                }
                catch
                {
                    // ブラウザオブジェクトの作成
                    SHDocVw.InternetExplorer Iebrowser = new SHDocVw.InternetExplorer();

                    // The COM browser is created invisible, so it must be made visible for the
                    // user to see it.
                    Iebrowser.Visible = true;

                    // ToolBar takes an int in this COM interface; 0 hides the toolbar, while the
                    // menu and address bars are shown.
                    Iebrowser.ToolBar = 0;
                    Iebrowser.MenuBar = true;
                    Iebrowser.AddressBar = true;

                    // 全画面ブラウズ
                    Iebrowser.FullScreen = bol_FullScreen;

                    Iebrowser.Navigate(str_URL); // 最後に指定したページを開く
                    return true;

                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex.Message);
                return false;
            }

        }
        #endregion

        #region Dynamicロード
        /// <summary>
        /// CSdll動的ロード
        /// </summary>
        /// <param name="str_DLL_Path">dllのパスを指定</param>
        /// <param name="str_NameSpace">namespaceを指定</param>
        /// <param name="str_ClassName">クラスを指定</param>
        /// <returns></returns>
        public static object CS_DLL_Load(string str_DLL_Path, string str_NameSpace, string str_ClassName)
        {
            // LoadFrom loads the assembly into the current AppDomain; a missing or invalid file
            // throws straight to the caller, because this method catches nothing.
            Assembly assembly = Assembly.LoadFrom(str_DLL_Path);
            // The type is looked up as "namespace.class", e.g. "Tools" and "Runner" give
            // "Tools.Runner". An unknown name makes GetType return null, and CreateInstance then
            // throws ArgumentNullException. The class needs a public parameterless constructor.
            return Activator.CreateInstance(assembly.GetType(str_NameSpace + "." + str_ClassName));
        }
        #endregion

        #region コンソールアプリケーションを実行する
        /// <summary>
        /// コンソールアプリケーションを実行する
        /// </summary>
        /// <param name="str_Path"></param>
        /// <returns></returns>
        public static bool bol_ConsoleExe_Run(string str_Path)
        {
            try
            {
                // The file is read whole into memory and handed to the byte[] overload. A read
                // error is logged here under the string overload's name.
                return bol_ConsoleExe_Run(File.ReadAllBytes(str_Path));
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("bol_ConsoleExe_Run(string str_Path)", ex);
                return false;
            }
        }
        /// <summary>
        /// コンソールアプリケーションを実行する
        /// </summary>
        /// <param name="byteA_exe">コンソールアプリケーションを格納したByte配列</param>
        public static bool bol_ConsoleExe_Run(byte[] byteA_exe)
        {
            try
            {
                // Main(string[] args) is given an empty argument list and Main() no arguments.
                // The assembly runs inside the current process. Any exception makes the method
                // return false.
                var _EntryPoint = Assembly.Load(byteA_exe).EntryPoint;
                // The entry point is static, so Invoke gets a null target. The call runs on the
                // current thread and returns only when the program's Main returns.
                _EntryPoint.Invoke(null, _EntryPoint.GetParameters().Length == 0 ? null : new object[1] { new string[0] });
                return true;
            }
            catch (Exception ex)
            {

                class_Developer_LorviDor.Console_Write("bol_ConsoleExe_Run(byte[] byteA_exe)", ex);
                return false;
            }
        }
        #endregion

        #region コマンド実行 str_CommandExecute
        /// <summary>
        /// コマンド実行
        /// </summary>
        /// <param name="str_Command">コマンド</param>
        /// <param name="bol_Wait">完了まで待つ</param>
        /// <param name="_ProcessWindowStyle">ウィンドウスタイル</param>
        /// <returns>コマンドの出力結果文字列</returns>
        public static string str_CommandExecute(string str_Command, bool bol_Wait = true, ProcessWindowStyle _ProcessWindowStyle = ProcessWindowStyle.Hidden)
        {
            // Stays empty if anything fails before the output is read, so the caller gets
            // string.Empty, not null, on error.
            string str_Stdout = string.Empty;
            using (var process = new System.Diagnostics.Process())
            {


                try
                {
                    // The ComSpec environment variable names the command interpreter; "/c" below
                    // makes it run one command and exit.
                    process.StartInfo.FileName = System.Environment.GetEnvironmentVariable("ComSpec");
                    // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = _ProcessWindowStyle;
                    process.StartInfo.RedirectStandardInput = false;
                    process.StartInfo.RedirectStandardOutput = true;

                    // str_Command is appended as-is, so shell syntax such as >> or | in it is
                    // handled by the interpreter. Output_SettingsFile relies on that.
                    process.StartInfo.Arguments = "/c " + str_Command;
                    process.Start();

                    // ReadToEnd returns only when the child closes its standard output, normally
                    // at exit, so the text is complete even when bol_Wait is false. Reading before
                    // WaitForExit also keeps a full output pipe from stalling the child. Standard
                    // error is not redirected and is not part of the result.
                    str_Stdout = process.StandardOutput.ReadToEnd();

                    //processの完了まで待つ
                    if (bol_Wait)
                    {
                        // By now the output stream has already ended, so this wait is usually
                        // short.
                        process.WaitForExit();

                    }

                }
                catch (Exception ex)
                {
                    // The error is logged and whatever was captured so far is returned.
                    class_Developer_LorviDor.Console_Write("str_CommandExecute", ex);

                }
            }
            return str_Stdout;
        }
        #endregion
        #endregion

        #region サービス系

        #region スタートストップ
        #region bol_StartService
        /// <summary>
        /// str_DisplayName OR str_ServiceName でサービスを検索し、実行中にする
        /// </summary>
        /// <param name="str_DisplayName">表示名</param>
        /// <param name="str_ServiceName">サービス名</param>
        /// <param name="int_Timeout">SecondsActionに対するタイムアウト　secondで指定</param>
        /// <returns>実行に成功した場合 true</returns>
        public static bool bol_StartService(string str_DisplayName = null, string str_ServiceName = null, int int_Timeout = 15)
        {
            // Returns true only if a matching service is, or becomes, Running within int_Timeout
            // seconds.
            return bol_ActionService(ServiceControllerStatus.Running, str_DisplayName, str_ServiceName, int_Timeout);
        }
        #endregion
        #region bol_StopService
        /// <summary>
        /// str_DisplayName OR str_ServiceName でサービスを検索し、停止中にする
        /// </summary>
        /// <param name="str_DisplayName"></param>
        /// <param name="str_ServiceName"></param>
        /// <param name="int_Timeout"></param>
        /// <returns>停止に成功した場合 true</returns>
        public static bool bol_StopService(string str_DisplayName = null, string str_ServiceName = null, int int_Timeout = 15)
        {
            // Returns true only if a matching service is, or becomes, Stopped within int_Timeout
            // seconds.
            return bol_ActionService(ServiceControllerStatus.Stopped, str_DisplayName, str_ServiceName, int_Timeout);
        }
        #endregion
        #region void bol_ActionService
        /// <summary>
        /// Scans every service on this machine and acts on the first one whose display name or
        /// service name contains the given text. The action runs on a worker task so the scan can
        /// give up after int_Timeout seconds. For example, str_ServiceName "Spool" matches any
        /// service whose name contains "Spool"; the match is case-sensitive. If both names are
        /// null, nothing matches and the result is false.
        /// </summary>
        private static bool bol_ActionService(ServiceControllerStatus _Status, string str_DisplayName, string str_ServiceName, int int_Timeout)
        {
            //もしサービスを制御できない場合は、サービスのプロパティを開き、「スタートアップの種類」を「自動」に、
            //またサービスの「ログオン」を、「ローカルシステムアカウント」に設定してください。

            // 全サービスを取得する
            var services = ServiceController.GetServices(System.Environment.MachineName);
            // Writes the number of services found to the console every time, independent of any
            // debug flag.
            Console.WriteLine("ServiceCount : " + services.Length);

            // 名前が指定されていないことを示すフラグ
            bool bol_NoDisplayName = str_DisplayName == null;
            bool bol_NoServiceName = str_ServiceName == null;
            // Written by the worker task below and read here only after Wait reports that the task
            // has finished.
            bool bol_Result = false;
            foreach (var _Element in services)
            {
                //部分マッチするサービスがある場合、サービスを操作する
                if ((!bol_NoDisplayName && _Element.DisplayName.IndexOf(str_DisplayName) >= 0) || (!bol_NoServiceName && _Element.ServiceName.IndexOf(str_ServiceName) >= 0))
                {
                    //結果が出ない場合はタイムアウト
                    if (System.Threading.Tasks.Task.Run(new Action(() =>
                    {
                        // Services already in the target state are not touched; only the current
                        // status is checked and reported.
                        switch (_Status)
                        {
                            case ServiceControllerStatus.Stopped:
                                {
                                    //サービスが停止中でない場合
                                    if (_Element.Status != ServiceControllerStatus.Stopped)
                                    {
                                        //サービスを停止する
                                        _Element.Stop();
                                        // Waits up to int_Timeout seconds for the service to reach
                                        // Stopped, the same limit the outer Wait uses.
                                        _Element.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, int_Timeout));
                                    }
                                    // The result is read from the service's Status property after
                                    // the wait, not assumed from the Stop call.
                                    bol_Result = _Element.Status == ServiceControllerStatus.Stopped;
                                }
                                break;
                            case ServiceControllerStatus.Running:
                                {
                                    //サービスが実行中でない場合
                                    if (_Element.Status != ServiceControllerStatus.Running)
                                    {
                                        //サービスを開始する
                                        _Element.Start();
                                        // Same wait-then-check pattern as the stop case, with
                                        // Running as the target.
                                        _Element.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, int_Timeout));
                                    }
                                    bol_Result = _Element.Status == ServiceControllerStatus.Running;
                                }
                                break;
                        }
                        return;
                    })).Wait(int_Timeout * 1000))
                    {
                        // Wait returns true only when the task finished within int_Timeout * 1000
                        // ms, e.g. 15 s by default. That match's result is returned at once, and
                        // later matching services are not touched.
                        return bol_Result;
                    }
                }
                else
                {
                    // A service that does not match is skipped. A match whose task timed out also
                    // falls through to the next service, while that task keeps running in the
                    // background.
                    continue;
                }
            }

            // Reached when no service matched or every matching service's task ran past the
            // timeout.
            return false;
        }
        #endregion
        #endregion
        #region ServiceStutsを返す
        /// <summary>
        /// Uses the same partial, case-sensitive matching as bol_ActionService and reports the
        /// status of the first matching service. If both names are null, nothing can match.
        /// </summary>
        public static ServiceControllerStatus e_GetServiceStuts(string str_DisplayName, string str_ServiceName)
        {
            // 全サービスを取得する
            var services = ServiceController.GetServices(System.Environment.MachineName);
            Console.WriteLine("ServiceCount : " + services.Length);

            // 名前が指定されていないことを示すフラグ
            bool bol_NoDisplayName = str_DisplayName == null;
            bool bol_NoServiceName = str_ServiceName == null;
            // The first match wins, so a short search text can report the status of an unintended
            // service.
            foreach (var _Element in services)
            {
                //部分マッチするサービスがある場合、その状態を返す
                if ((!bol_NoDisplayName && _Element.DisplayName.IndexOf(str_DisplayName) >= 0) || (!bol_NoServiceName && _Element.ServiceName.IndexOf(str_ServiceName) >= 0))
                {
                    return _Element.Status;
                }
            }
            //サービスが見当たらない場合はPausePendingを返す
            return ServiceControllerStatus.PausePending;
        }
        #endregion
        #endregion
        #region 関数タイマー
        /// <summary>
        /// 引数で指定したプロシージャの実行時間をコンソールに表示する
        /// FunctionWatch(() => { }, MethodBase.GetCurrentMethod());
        /// </summary>
        /// <param name="str_Title">Action名</param>
        /// <param name="_Action">アクションを渡す</param>
        public static void FunctionWatch(Action _Action, string str_Title, int int_LoopCount = 1)
        {
            // A count of zero or less returns without running the action at all, whatever the flag
            // says.
            if (int_LoopCount <= 0) return;

            // With timing switched off, the action runs exactly once, even when int_LoopCount is
            // larger.
            if (class_Developer_LorviDor.bol_FunctionWatch)
            {

                // The result is used only as the number format for the counter in the single-run
                // line.
                string str_IntegerFormat = str_GetNumericDigit(int_LoopCount);
                 
                long Show_ms = 0;

                // For repeated runs, a lone marker starts the progress line; the summary line
                // follows after the loop.
                if (int_LoopCount != 1) Console.Write("●");

                // Each progress step for more than 100 runs is printed once, tracked by these
                // flags.
                bool past25_flag = false;
                bool past50_flag = false;
                bool past75_flag = false;

                for (int i = 0; i < int_LoopCount; ++i)
                {
                    // A new stopwatch for each run, so every iteration is timed on its own.
                    var sw = Stopwatch.StartNew();
                    _Action();
                    // Single run: one line with title, counter "1/1" in the formatted width, and
                    // the elapsed milliseconds.
                    if (int_LoopCount == 1)
                    {
                        Console.WriteLine("●" + str_Title + "\t" + (i + 1).ToString(str_IntegerFormat) + "/" + int_LoopCount.ToString() + "\t{0}ms", sw.ElapsedMilliseconds);
                    }

                    else if (int_LoopCount > 100)
                    {
                        // For example, with 200 runs Rate is i / 200, so "25%.." first prints at i
                        // = 51 (0.255), because 0.25 itself is not greater than 0.25. "50%.."
                        // prints at i = 101 and "75%.." at i = 151.
                        double Rate = (double)i / int_LoopCount;

                        if (Rate > 0.25 && past25_flag == false)
                        {
                            past25_flag = true;
                            Console.Write("25%..");
                        }
                        if (Rate > 0.50 && past50_flag == false)
                        {
                            past50_flag = true;
                            Console.Write("50%..");
                        }
                        if (Rate > 0.75 && past75_flag == false)
                        {
                            past75_flag = true;
                            Console.Write("75%..");
                        }
                    }
                    else
                    {
                        // For 2 to 100 runs, the run numbers are listed, e.g. 3 runs print
                        // "1,2,3", followed by a line break.
                        Console.Write((i + 1).ToString());
                        if (i < int_LoopCount - 1)
                        {
                            Console.Write(",");
                        }
                        else
                        {
                            Console.WriteLine();
                        }
                    }
                    // ElapsedMilliseconds is read after the console output above, so each run's
                    // time includes that output.
                    Show_ms += sw.ElapsedMilliseconds;

                }
                // Average in whole-millisecond units, e.g. runs of 10, 12 and 14 ms give 12.000.
                double Show_ms_Ave = (double)Show_ms / int_LoopCount;
                if (int_LoopCount != 1) class_Developer_LorviDor.Console_Write("●●" + str_Title + "\t平均\t" + Show_ms_Ave.ToString("0.000") + "ms");

            }
            else
            {
                // Without the flag, the action runs once and nothing is written.
                _Action();
            }
        }
        /// <summary> 引数で指定したプロシージャの実行時間をコンソールに表示する
        /// FunctionWatch(() => { }, MethodBase.GetCurrentMethod());
        /// </summary>
        /// <param name="TryName">Action名を取得するメソッド</param>
        /// <param name="_Action">アクションを渡す</param>
        public static void FunctionWatch(Action _Action, MethodBase TryName, int int_LoopCount = 1)
        {
            // fnInfo turns the method into the title text, and this overload then delegates to the
            // string version.
            FunctionWatch(_Action, class_Developer_LorviDor.fnInfo(TryName), int_LoopCount);
        }


        /// <summary>
        /// 返値がある場合のファンクションウォッチ
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_Action"></param>
        /// <param name="str_Title"></param>
        /// <returns></returns>
        public static T T_FunctionWatch<T>(T_Action<T> _Action, string str_Title)
        {
            // Timed path: the same single-run line as FunctionWatch, but without a counter, and
            // the action's value is passed back.
            if (class_Developer_LorviDor.bol_FunctionWatch)
            {
                var sw = Stopwatch.StartNew();
                // The stopwatch covers only the action, because the console write happens after _t
                // is taken.
                T _t = _Action();
                Console.WriteLine("●" + str_Title + "\t{0}ms", sw.ElapsedMilliseconds);
                return _t;
            }
            else
            {
                // Untimed path: the action's result is returned unchanged.
                return _Action();
            }
        }
        /// <summary>
        /// 返値がある場合のファンクションウォッチ
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_Action"></param>
        /// <param name="TryName"></param>
        /// <returns></returns>
        public static T T_FunctionWatch<T>(T_Action<T> _Action, MethodBase TryName)
        {
            // Same as the string overload, with the title taken from fnInfo.
            return T_FunctionWatch(_Action, class_Developer_LorviDor.fnInfo(TryName));
        }

        #endregion


        #region プレビュー機能系
        /// <summary>
        /// Snapshots the control's client area, previews it, and disposes the bitmap once the modal
        /// preview closes.
        /// </summary>
        public static void PrintPreviewShow(Control _Control, bool bol_Landscape = true)
        {
            // The bitmap must stay alive until the preview dialog is closed; the using block ends
            // only after the dialog has returned.
            using (Bitmap _Bitmap = CreateBitmapFromControl(_Control))
            {
                PrintPreviewShow(_Bitmap, bol_Landscape);
            }
        }
        /// <summary>
        /// A null, empty or missing path returns silently; a file that cannot be read as an image
        /// is logged.
        /// </summary>
        public static void PrintPreviewShow(string str_PicturePath, bool bol_Landscape = true)
        {
            if (string.IsNullOrEmpty(str_PicturePath) || !File.Exists(str_PicturePath)) return;
            try
            {
                // Image.FromFile keeps the file locked until the image is disposed at the end of
                // this block.
                using (Image _Image = Image.FromFile(str_PicturePath))
                {
                    PrintPreviewShow(_Image, bol_Landscape);
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("PrintPreviewShow(string str_PicturePath)", ex);
            }
        }
        #region PrintPreviewShow バインド
        /// <summary>
        /// Shows a modal print preview with a single page that holds the image at its pixel size,
        /// drawn from the top-left corner. The time logged by FunctionWatch includes how long the
        /// dialog stayed open.
        /// </summary>
        private static void PrintPreviewShow(Image _Image, bool bol_Landscape)
        {
            FunctionWatch(() =>
            {
                using (PrintDocument printDocument = new PrintDocument())
                {
                    // Orientation applies only to this document's default page, landscape unless
                    // the caller says otherwise.
                    printDocument.DefaultPageSettings.Landscape = bol_Landscape;
                    printDocument.PrintPage += (o, ee) =>
                    {
                        // Drawn at 0,0 with the image's own width and height; an image larger than
                        // the page is cut off, not scaled.
                        ee.Graphics.DrawImage(_Image, 0, 0, _Image.Width, _Image.Height);
                        // Every render prints exactly one page.
                        ee.HasMorePages = false;
                    };
                    // The dialog renders pages by raising PrintPage, which draws the captured
                    // _Image; that is why the image must not be disposed before ShowDialog
                    // returns.
                    using (PrintPreviewDialog previewDialog = new PrintPreviewDialog())
                    {
                        previewDialog.ShowIcon = false;
                        // Places the preview window at the top-left of the desktop.
                        previewDialog.SetDesktopLocation(0, 0);
                        previewDialog.Document = printDocument;
                        // ShowDialog blocks until the user closes the preview, so the enclosing
                        // using blocks run after that.
                        previewDialog.ShowDialog();
                    }
                }
            }, "PrintPreviewShow");
        }
        #endregion
        #region Control オブジェクトからビットマップ取得

        /// <summary>
        /// Returns a new bitmap that the caller must dispose, as PrintPreviewShow(Control) does.
        /// </summary>
        public static Bitmap CreateBitmapFromControl(Control _Control)
        //空のBitmapオブジェクトを作成(Graphicsから出来る限り互換性のあるものが良い)
        {
            return T_FunctionWatch(() =>
            {
                // The control's Graphics provides the source device context and the bitmap's
                // resolution; it is disposed before the bitmap is returned.
                using (Graphics FormgraphicsObj = _Control.CreateGraphics())
                {
                    // Sized to the client area, without borders or title bar; a zero-size client
                    // area makes the Bitmap constructor throw ArgumentException.
                    var _Bitmap = new Bitmap(_Control.ClientRectangle.Width, _Control.ClientRectangle.Height, FormgraphicsObj);
                    using (Graphics BitmapgraphicsObj = Graphics.FromImage(_Bitmap))
                    {
                        //DCを取得 
                        IntPtr hdcFormGraphic = FormgraphicsObj.GetHdc();
                        // While a Graphics object has its HDC out, it cannot be used for drawing,
                        // so both handles are released right after the copy and before the objects
                        // are disposed.
                        IntPtr hdcBitmapGraphic = BitmapgraphicsObj.GetHdc();

                        // 転送 (コントロールから抽出したハードコピーをBitmapに貼り付ける)
                        BitBlt(hdcBitmapGraphic, 0, 0, _Bitmap.Width, _Bitmap.Height, hdcFormGraphic, 0, 0, SRCCOPY);

                        //DCを解放
                        FormgraphicsObj.ReleaseHdc(hdcFormGraphic);
                        // Releasing the bitmap's HDC applies the copied pixels to the bitmap
                        // before its Graphics is disposed.
                        BitmapgraphicsObj.ReleaseHdc(hdcBitmapGraphic);
                    }
                    // The bitmap is created outside the inner using block, so it survives the
                    // disposal of both Graphics objects.
                    return _Bitmap;
                }
            }, "CreateBitmapFromControl");
        }
        #endregion


        #endregion
        #region システム情報
        /// <summary>
        /// Runs shell commands that append their output to text files in str_DirectoryPath: one
        /// file per command by default, or one SettingsFile.txt when bol_OneFile is true. Because
        /// every redirect is &gt;&gt;, running it again adds to the existing files.
        /// </summary>
        public static void Output_SettingsFile(string str_DirectoryPath, bool bol_OneFile = false)
        {
            // Each entry is {command, base file name}.
            var str_Fileds = new List<string[]>();
            // When no file name is given, the command itself names the file, e.g. "systeminfo"
            // writes systeminfo.txt.
            Action<string, string> AddField = (Command, FileName) => { str_Fileds.Add(new string[] { Command, FileName ?? Command }); };
            // On a 64-bit OS the query reads the Wow6432Node branch of the Uninstall key, and find
            // keeps only the DisplayName lines.
            AddField("reg query \"HKEY_LOCAL_MACHINE\\SOFTWARE" + (Environment.Is64BitOperatingSystem ? @"\Wow6432Node" : "") + "\\Microsoft\\Windows\\CurrentVersion\\Uninstall\" /s | find \"DisplayName\"", "ProgramList");
            AddField("systeminfo", null);
            AddField("wmic logicaldisk", "logicaldisk");
            AddField("wmic csproduct", "csproduct");
            foreach (var str_FieldS in str_Fileds)
            {
                // The command, ">>" and the quoted target path are passed through
                // str_CommandExecute, so the shell performs the redirect. Each call waits for its
                // command to finish before the next starts.
                str_CommandExecute(str_FieldS[0] + @" >> """ + Path.Combine(str_DirectoryPath, bol_OneFile ? "SettingsFile" : str_FieldS[1]) + @".txt""");
            }
            // dxdiag /t writes its text report itself and replaces the file. In one-file mode it
            // writes into the temporary folder, and that report is then appended to
            // SettingsFile.txt.
            str_CommandExecute(@"dxdiag /t """ + Path.Combine(bol_OneFile ? Path.GetTempPath() : str_DirectoryPath, "dxdiag") + @".txt""");
            // In one-file mode, type appends the temporary dxdiag report to SettingsFile.txt; the
            // temporary file is left in place.
            if (bol_OneFile) str_CommandExecute(@"type """ + Path.Combine(Path.GetTempPath(), "dxdiag") + @".txt"" >> """ + Path.Combine(str_DirectoryPath, "SettingsFile") + @".txt""");
        }
        #region 環境変数
        /// <summary>
        /// システム環境変数に代入
        /// </summary>
        /// <param name="Variable"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool bol_SetSystemEnvironmentVariable(string Variable, string Value)
        {
            // Writes at Machine scope; without the needed rights, the exception is reported and
            // false is returned.
            return bol_SetEnvironmentVariable(Variable, Value, EnvironmentVariableTarget.Machine);
        }
        public static bool bol_SetSystemEnvironmentVariable(string Variable, string Value, ref string str_Error)
        {
            // Same as the overload above, but also passes the exception message back through
            // str_Error.
            return bol_SetEnvironmentVariable(Variable, Value, EnvironmentVariableTarget.Machine, ref str_Error);
        }
        /// <summary>
        /// ユーザー環境変数に代入
        /// </summary>
        /// <param name="Variable"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static bool bol_SetUserEnvironmentVariable(string Variable, string Value)
        {
            // Writes at User scope for the current user.
            return bol_SetEnvironmentVariable(Variable, Value, EnvironmentVariableTarget.User);
        }

        /// <summary>
        /// 指定した環境変数に代入
        /// </summary>
        /// <param name="Variable"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        private static bool bol_SetEnvironmentVariable(string Variable, string Value, EnvironmentVariableTarget e)
        {
            try
            {
                // For Machine and User targets, the value is stored persistently, not just in this
                // process.
                Environment.SetEnvironmentVariable(Variable, Value, e);
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.DosFLDM("[" + e.ToString() + "]" + ex.Message);
                return false;
            }
        }

        private static bool bol_SetEnvironmentVariable(string Variable, string Value, EnvironmentVariableTarget e, ref string str_Error)
        {
            try
            {
                Environment.SetEnvironmentVariable(Variable, Value, e);
                return true;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.DosFLDM("[" + e.ToString() + "]" + ex.Message);
                // str_Error is changed only on failure; on success it keeps the caller's value.
                str_Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// システム環境変数を削除する
        /// </summary>
        public static bool bol_DeleteSystemEnvironmentVariable(string Variable)
        {
            // Setting a variable to string.Empty deletes it, which is how all of these delete
            // methods work.
            return bol_SetEnvironmentVariable(Variable, string.Empty, EnvironmentVariableTarget.Machine);
        }
        public static bool bol_DeleteSystemEnvironmentVariable(string Variable, ref string str_Error)
        {
            return bol_SetEnvironmentVariable(Variable, string.Empty, EnvironmentVariableTarget.Machine, ref str_Error);
        }

        /// <summary>
        /// ユーザー環境変数を削除する
        /// </summary>
        public static bool bol_DeleteUserEnvironmentVariable(string Variable)
        {
            // Deletes the user-scope variable by setting it to string.Empty.
            return bol_SetEnvironmentVariable(Variable, string.Empty, EnvironmentVariableTarget.User);
        }

        /// <summary>
        /// Despite the bol_ prefix, returns the value string, or null when the variable does not
        /// exist or reading fails.
        /// </summary>
        public static string bol_GetSystemEnvironmentVariable(string Variable)
        {
            return bol_GetEnvironmentVariable(Variable, EnvironmentVariableTarget.Machine);
        }
        public static string bol_GetUserEnvironmentVariable(string Variable)
        {
            return bol_GetEnvironmentVariable(Variable, EnvironmentVariableTarget.User);
        }
        /// <summary>
        /// Both a missing variable and a failed read give null, so callers cannot tell the two
        /// apart.
        /// </summary>
        private static string bol_GetEnvironmentVariable(string Variable, EnvironmentVariableTarget e)
        {
            try
            {
                return Environment.GetEnvironmentVariable(Variable, e);
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.DosFLDM(ex.Message);
                return null;
            }
        }
        #endregion
        #region ImageのOpacity 透明度変更
        /// <summary>
        /// Returns a new bitmap with every pixel's alpha multiplied by opacity; the source image is
        /// left untouched. On error it shows a message box and returns null.
        /// </summary>
        public static System.Drawing.Image SetImageOpacity(System.Drawing.Image image, float opacity)
        {
            try
            {
                //Image の 透過画像を生成
                System.Drawing.Bitmap clipImg = new System.Drawing.Bitmap(image.Width, image.Height);
                // The new bitmap uses the default 32-bit ARGB format, so the scaled alpha is
                // stored.
                using (System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(clipImg))
                {
                    //カラーマトリックス
                    System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix();
                    // A new ColorMatrix is the identity, and Matrix33 is the alpha scale, e.g. 0.5
                    // turns alpha 255 into about 128 while leaving colours unchanged.
                    cm.Matrix33 = opacity;	//透過
                    System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
                    // The matrix applies to bitmap drawing, which is what DrawImage below does.
                    ia.SetColorMatrix(cm, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
                    // The whole source rectangle is drawn onto a destination of the same size, so
                    // nothing is scaled.
                    gp.DrawImage(image, new System.Drawing.Rectangle(0, 0, clipImg.Width, clipImg.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, ia);
                }
                return clipImg;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user directly, not through the logger used elsewhere in
                // this file.
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        #endregion


        #region 短縮URL 正規URL 相互変換

        /// <summary>
        /// 短縮URLでなければ false　を返し、　r_str_ShortUrl に エラーメッセージを 代入する
        /// </summary>
        /// <param name="r_str_ShortUrl"></param>
        /// <param name="int_Timeout">msで指定 指定時間を過ぎたら r_str_ShortUrlにエラーメッセージを代入してfalse</param>
        /// <returns></returns>
        public static bool bol_GetToURL_FromShortUrl(ref string r_str_ShortUrl, int int_Timeout = 8000)
        {
            // r_str_ShortUrl is both input and output: it goes in as the short URL and comes back
            // as either the target address or an error text.
            string url = r_str_ShortUrl;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                // With automatic redirects off, a 3xx response is returned as-is, so its Location
                // header, which holds the target, can be read.
                req.AllowAutoRedirect = false;
                // Timeout is in milliseconds; 8000 by default.
                req.Timeout = int_Timeout;
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                {
                    if (class_Developer_LorviDor.bol_Debug)
                    {
                        Console.WriteLine(res.ResponseUri);
                        Console.WriteLine(res.StatusCode);
                        Console.WriteLine(res.StatusDescription);
                    }
                    // Any response without a Location header, such as a plain 200, counts as not
                    // shortened.
                    if (res.Headers["Location"] == null)
                    {
                        r_str_ShortUrl = "ShortURLではありません。";
                        return false;
                    }
                    else
                    {
                        // The raw header value is returned unchanged, so it may be a relative
                        // path.
                        r_str_ShortUrl = res.Headers["Location"];
                        return true;
                    }
                }
            }
            catch (UriFormatException ex)
            {
                // The text could not be parsed as a URI; the parse message becomes the output.
                r_str_ShortUrl = ex.Message;
                return false;
            }
            catch (WebException ex)
            {
                // Network failures, timeouts and 4xx or 5xx responses raise WebException; its
                // message becomes the output.
                r_str_ShortUrl = ex.Message;
                return false;
            }
        }
        #endregion
        #endregion


        #region 解析系
        #region 文字列解析

        #region HTMLタグを消去する

        /// <summary>
        /// HTMLタグを消去する
        /// </summary>
        /// <param name="str_ML"></param>
        /// <returns></returns>
        public static string str_No_HTML_XML_Tags(string str_ML)
        {
            // The replacement pairs come from a table; each row's "tag" text is replaced by its
            // "text" value. A null str_ML throws NullReferenceException on the next line.
            DataTable dt_m_tags = class_GetDefaultDB.GetData_m_tags();
            // <br> is turned into a line break first. Then every space is removed, including
            // spaces between words in the text.
            var _Result = new StringBuilder(str_ML.Replace("<br>", System.Environment.NewLine).Replace(" ", ""));
            foreach (DataRow _Row in dt_m_tags.Rows)
            {
                // Rows are applied in table order, and each one works on the result of the earlier
                // ones. After the loop, any remaining <...> span and every "&nbsp;" are deleted.
                // Example with no matching row: "<p>a b</p><br>c" becomes "ab" + NewLine + "c".
                _Result = _Result.Replace(_Row.Field<string>("tag"), _Row.Field<string>("text"));
            }

            //文字列から"<"と">"で囲まれたものを削除
            return Regex.Replace(_Result.ToString(), @"<[^>]+>|&nbsp;", "");
        }
        #endregion
        #endregion

        #region 比較系
        #region bol_NumericComparison


        /// <summary>
        /// 指定した値がNumeric1以上かつ Numeric2以下であれば True
        /// 指定した値がNumeric1より大きくかつ Numeric2より小さい場合であれば True
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="x"></param>
        /// <param name="Numeric1"></param>
        /// <param name="Numeric2"></param>
        /// <param name="bol_LessThanOrEqual">以上、以下 </param>
        /// <returns></returns>
        public static bool bol_NumericComparison<T>(this T x, T Numeric1, T Numeric2, bool bol_LessThanOrEqual = true) where T : struct, IComparable
        {
            // x.CompareTo(x) is always 0, so the tests reduce to Numeric1 <= x && x <= Numeric2
            // (inclusive) or Numeric1 < x && x < Numeric2 (exclusive). Example:
            // 5.bol_NumericComparison(1, 5) is true, and with false passed it is false.
            if (bol_LessThanOrEqual)
            {
                return x.CompareTo(x) >= Numeric1.CompareTo(x) && x.CompareTo(x) <= Numeric2.CompareTo(x);

            }
            else
            {
                return x.CompareTo(x) > Numeric1.CompareTo(x) && x.CompareTo(x) < Numeric2.CompareTo(x);
            }

        }
        #endregion
        #region NumericComparison
        /// <summary>    
        /// 値がNumeric1以下ならNumeric1、Numeric2以上ならNumeric2を返す
        /// </summary>
        /// <param name="x"></param>
        /// <param name="Numeric1"></param>
        /// <param name="Numeric2"></param>
        /// <returns></returns>
        public static T NumericComparison<T>(this T x, T Numeric1, T Numeric2) where T : struct, IComparable
        {
            // Clamps x into the range. Since x.CompareTo(x) is 0, this tests Numeric1 >= x, e.g.
            // 0.NumericComparison(1, 10) returns 1.
            if (x.CompareTo(x) <= Numeric1.CompareTo(x))
            {
                return Numeric1;
            }
            else if (x.CompareTo(x) >= Numeric2.CompareTo(x))
            {
                // Here Numeric2 <= x, e.g. 12.NumericComparison(1, 10) returns 10.
                return Numeric2;
            }

            // A value strictly between the bounds comes back unchanged, e.g. 7 with bounds 1 and
            // 10.
            return x;

        }
        #endregion
        #endregion

        #region 指定した桁より下を0にした値を返す

        /// <summary>    
        /// 先頭から指定した桁より下を0にした値を返す
        /// </summary>
        /// <param name="x"></param>
        /// <param name="int_HeadNumber"></param>
        /// <returns></returns>
        public static T NumericHeadNumberRound<T>(this T x, int int_HeadNumber = 1) where T : struct
        {
            int int_DigitCount = 0;
            var sb = new StringBuilder();

            // The value is rewritten as text. Every character except '.' and '-' counts as a position,
            // and positions after int_HeadNumber become 0. Example: 12345 with 2 gives 12000, and
            // 3.14159 with 3 gives 3.14000.
            string _Num = Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture);
            for (int i = 0; i < _Num.Length; i++)
            {
                char s = _Num[i];

                // The sign and the decimal point are copied without being counted, but a leading
                // zero is counted. Example: -0.5678 with int_HeadNumber 2 counts 0 and 5, and the
                // result is -0.5000.
                if (s == '.' || s == '-')//小数点・符号
                {
                    sb.Append(s);
                }
                else
                {
                    int_DigitCount++;
                    if (int_HeadNumber < int_DigitCount)
                    {
                        sb.Append(0);
                    }
                    else
                    {
                        // With int_HeadNumber 0, no digit is kept and every digit becomes 0.
                        sb.Append(s);
                    }
                }
            }
            // The text is written and converted back to T in the invariant culture, so the
            // decimal point is always '.'.
            return (T)(Convert.ChangeType(sb.ToString(), typeof(T), System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion

        /// <summary>
        /// 指定した値と一致する要素の数を返す
        /// </summary>
        /// <param name="list_Target"></param>
        /// <returns></returns>
        public static int List_WhereCount<T>(this List<T> list_Target, T Where) where T : IComparable
        {
            // Where.CompareTo(Where) is 0, so this counts the elements that compare equal to
            // Where, e.g. {1, 2, 1} with 1 gives 2.
            return list_Target.Count(_hoge =>
            {
                return _hoge.CompareTo(Where) == Where.CompareTo(Where);
            });
        }
        #endregion

        #region Replace
        /// <summary>
        /// Replaceのstringバージョン 指定文字列を置換する
        /// </summary>
        /// <param name="str_New">置換後の文字列</param>
        /// <param name="strA_Old">置換する前文字列</param>
        /// <returns>置換後の文字列</returns>
        public static string str_Replace<T>(this T toReplaceTarget, string str_New, params string[] strA_Old)
        {
            try
            {
                // The target is turned into text with ToString; a null target throws here, the
                // catch logs it, and null is returned.
                string Input = toReplaceTarget.ToString();
                foreach (string Old in strA_Old)
                {
                    // Replacements run one after another on the growing result, so order matters:
                    // "abc" with new "x" and olds "a", "xb" gives "xbc" and then "xc".
                    Input = Input.Replace(Old, str_New);
                }
                return Input;
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write(ex);
                // An empty old string also ends up here, because String.Replace throws
                // ArgumentException for it.
                return null;

            }
        }
        #endregion

        #region enum スイング
        /// <summary>
        /// enum値を次の要素にする ただし Lastの次は Firstになる
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e_Target"></param>
        /// <returns></returns>
        public static T enum_rotation<T>(T e_Target)
        {
            // GetValues returns the values sorted, so Last() is the largest and First() the
            // smallest.
            var enums = Enum.GetValues(typeof(T)).Cast<T>();
            // Unboxing to int requires the enum's underlying type to be int; other underlying
            // types throw InvalidCastException.
            var ConvertNum = (int)(object)(e_Target);
            // With values A=0, B=1, C=2: C gives A, and A gives B.
            if (ConvertNum == (int)(object)enums.Last()) e_Target = (T)(object)enums.First();
            else
            {
                // The next value is always the current number plus one, whether or not that number
                // is a defined member.
                ConvertNum++;
                e_Target = (T)(object)ConvertNum;
            }
            return e_Target;
        }
        #endregion

        #region オブジェクト To enum
        public static T enum_ObjectToEnum<T>(object obj_Target)
        {
            // Enum.Parse accepts a member name or a numeric string, case-sensitively; an unknown
            // name throws ArgumentException, and a null object throws on ToString.
            return (T)Enum.Parse(typeof(T), obj_Target.ToString());
        }
        #endregion

        #region Or And
        /// <summary>
        /// 指定した要素のどれか１つでも一緒であればtrue Orとして動く
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="CompareElement"></param>
        /// <returns></returns>
        public static bool Or<T>(this T Target, params T[] CompareElement) where T : IComparable
        {
            foreach (T _CompareElement in CompareElement)
            {
                // Returns at the first element that compares equal, so an empty list gives false.
                if (Target.CompareTo(_CompareElement) == 0) return true;
            }
            return false;
        }

        /// <summary>
        /// 指定した要素がすべて一緒であればtrue Andとして動く
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="CompareElement"></param>
        /// <returns></returns>
        public static bool And<T>(this T Target, params T[] CompareElement) where T : IComparable
        {
            foreach (T _CompareElement in CompareElement)
            {
                // Returns at the first element that differs, so an empty list gives true.
                if(Target.CompareTo(_CompareElement) != 0) return false;
            }
            return true;
        }

        public static string Join<T>(this T[] Target, string separator)
        {
            // Each element's ToString is joined with separator, e.g. {1, 2, 3} with ", " gives "1,
            // 2, 3".
            return string.Join(separator, Target.Select(s => s.ToString()));
        }
        #endregion
    }
}
