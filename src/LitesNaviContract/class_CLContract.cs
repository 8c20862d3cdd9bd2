/*
 * Wraps a COM component behind static helpers that check the signatures of data files and read
 * their contents. Each public method creates a UseCryptCtrl, which makes a fresh working
 * directory, instantiates and initialises the COM object, and deletes that directory on dispose.
 * The COM call itself runs through Execute, which turns any exception into a logged default value.
 * Methods that get a data object back pass it to CryptObjectExecute, which writes each of its
 * fields to the class_HardEDI log and then calls Terminate. A separate export method writes every
 * stored clear-signed image from the database to its own file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

namespace LitesNaviContract
{
    public class class_CLContract
    {
        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below receive corrupted-state
        /// exceptions such as access violations raised inside the COM object. Without it, .NET
        /// Framework would not deliver those to a managed catch.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        static void CryptObjectExecute(dynamic v
            , [System.Runtime.CompilerServices.CallerMemberName]
            string caller = null)
        {
            try
            {

                // The compiler fills caller with the calling method's name, for example
                // GetCIDataFromExpFile, so the log shows which read produced each entry.
                var hardEDI = new LitesNaviCommon.class_HardEDI();
                hardEDI.Write("MethodInfo={0}", args: caller);
                // Each getter is resolved at run time on the dynamic object and runs in this
                // order. If one throws, every later one, including Terminate, is skipped, and the
                // failure only reaches the console.
                hardEDI.Write("get_info={0}", args: v.get_info());
                hardEDI.Write("get_data={0}", args: v.get_data());
                hardEDI.Write("get_header={0}", args: v.get_header());
                hardEDI.Write("get_recvdate={0}", args: v.get_recvdate());
                hardEDI.Write("get_writedate={0}", args: v.get_writedate());
                hardEDI.Write("get_outputdate={0}", args: v.get_outputdate());
                hardEDI.Write("get_fromaddress={0}", args: v.get_fromaddress());
                hardEDI.Write("get_toaddress={0}", args: v.get_toaddress());
                hardEDI.Write("get_createdate={0}", args: v.get_createdate());
                hardEDI.Write("get_bpid={0}", args: v.get_bpid());
                hardEDI.Write("get_sender={0}", args: v.get_sender());
                hardEDI.Write("get_receiver={0}", args: v.get_receiver());
                hardEDI.Write("get_tecfolder={0}", args: v.get_tecfolder());
                hardEDI.Write("get_clearfile ={0}", args: v.get_clearfile());
                // Terminate runs only after all fields have been read, and its return value is
                // logged like theirs.
                hardEDI.Write("Terminate={0}", args: v.Terminate());

            }
            catch (Exception er)
            {
                Console.WriteLine("Exception! ({0})", er.HResult);
                Console.WriteLine(er.Message);
                Console.WriteLine(er.StackTrace);
            }
        }
        /// <summary>
        /// Parameterless delegate whose result type lets Execute return the COM call's own value or
        /// a typed default.
        /// </summary>
        private delegate T dl_T_CryptCtrl<T>();
        /// <summary>
        /// Owns one COM instance and its working directory for the span of a using block. Each
        /// public method builds and disposes its own instance.
        /// </summary>
        class UseCryptCtrl : IDisposable
        {
            string tempDir;
            /// <summary>
            /// Chooses whether Dispose deletes tempDir. Every caller here takes the default of
            /// true.
            /// </summary>
            bool cls_bol_tempDirDelete;

            public CLCONTRACTLib.CryptCtrl _CryptCtrl;
            public UseCryptCtrl(bool bol_tempDirDelete = true)
            {
                cls_bol_tempDirDelete = bol_tempDirDelete;
                // Each instance gets its own directory, which Init receives as its working
                // directory, so concurrent calls do not share temporary files.
                tempDir = LitesNaviCommon.class_Path_And_Name.Dir.CreateHardEDI();
                // Activation and Init run outside Execute, so a failure here propagates to the
                // caller of the public method instead of becoming a default value.
                _CryptCtrl = (CLCONTRACTLib.CryptCtrl)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B334A80E-E2CC-11D5-9B41-00004C97C718")));
                _CryptCtrl.Init(LitesNaviCommon.class_Path_And_Name.GetRegistory.LitesNavi.InstallPath, tempDir, LitesNaviCommon.class_Path_And_Name.Dir.Etrade);
            }
            #region IDisposable Support
            public void Dispose()
            {
                Dispose(true);
            }
            #region オーバーライドして使用
            protected virtual void Dispose(bool disposing)
            {
                
                // disposedValue makes any second Dispose call a no-op, so the directory delete is
                // attempted at most once.
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        _CryptCtrl = null;
                        if (cls_bol_tempDirDelete  == true)
                        {
                            VALMEVIO.class_GalveVia_Aggregate.bol_File_And_Directory_Delete(tempDir);
                        }
                    }

                    disposedValue = true;
                }
            }
            #endregion
            #endregion

            #region IDisposable Support
            private bool disposedValue = false; // 重複する呼び出しを検出するには
            /// <summary>
            /// Runs the COM call and returns Default on any exception. Callers use -1 for status
            /// codes and null for objects or strings, so a failure can be told apart from success.
            /// </summary>
            [HandleProcessCorruptedStateExceptions]
            public T Execute<T>(dl_T_CryptCtrl<T> func, T Default)
            {
                try
                {
                    return func.Invoke();
                }
                catch (AccessViolationException er)
                {
                    System.Console.WriteLine("【AccessViolationException】");
                    System.Console.WriteLine("Exception! ({0})", er.HResult);
                    // Logs the name of the method behind the delegate to identify which call
                    // crashed.
                    System.Console.WriteLine(" *** ERROR:{0} ***", func.GetMethodInfo().Name);
                    System.Console.WriteLine(er.Message);
                    System.Console.WriteLine(er.StackTrace);
                    return Default;
                }
                catch (Exception er)
                {
                    Console.WriteLine("Exception! ({0})", er.HResult);
                    Console.WriteLine(er.Message);
                    Console.WriteLine(er.StackTrace);
                    // If ErrorMes itself throws, that is ignored, so Default is still returned.
                    try
                    {
                        Console.WriteLine("_CryptCtrl.ErrorMes():{0}", _CryptCtrl.ErrorMes());
                    }
                    catch
                    {
                    }
                    return Default;
                }
            }
            #endregion
        }
        /// <summary>
        /// True only when the COM call returns 0. Any nonzero status is false, and so is an
        /// exception, which Execute turns into -1.
        /// </summary>
        static public bool CheckData(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                return 0 == _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.CheckData(Target);
                }, -1);
            }
        }
        static public void GetCIDataFromClearFile(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // v is null when the call failed, and then nothing is logged.
                dynamic v = _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.GetCIDataFromClearFile(Target);
                }, null);
                if (v != null)
                {
                    CryptObjectExecute(v);
                }
            }
        }
        /// <summary>
        ///  バイト配列をテンポラリファイルにして、設定します
        /// </summary>
        static public string GetCIDataFromClearFile(byte[] Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // Sends the bytes through GetCIDataFromInterFile and returns only the clear-file
                // text, or null if the call failed.
                return _UseCryptCtrl.Execute<string>(() =>
               {
                   dynamic v = _UseCryptCtrl._CryptCtrl.GetCIDataFromInterFile(Target); return v.get_clearfile();
               }, null);
            }
        }
        static public byte[] get_clearfile_FromInterFile(string FilePath)
        {
            try
            {

                string str_Text;
                using (StreamReader SR = new StreamReader(FilePath))
                {
                    // Each Replace makes one non-overlapping pass, so runs of blank lines are
                    // halved rather than fully collapsed. For example, a\r\n\r\n\r\nb becomes
                    // a\r\n\r\nb.
                    str_Text = SR.ReadToEnd().Replace("\r\n\r\n", "\r\n").Replace("\r\r", "\r").Replace("\n\n", "\n");
                }

                using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
                {
                    // The text is sent as UTF-8 bytes, and the clear-signed result below is
                    // encoded as UTF-8 too.
                    byte[] TEXT = Encoding.UTF8.GetBytes(str_Text);
                    string str_ClearFile= _UseCryptCtrl.Execute<string>(() =>
                    {
                        return _UseCryptCtrl._CryptCtrl.GetCIDataFromInterFile(TEXT).get_clearfile();
                    },null);
                    // If Execute returned null, GetBytes throws ArgumentNullException. The outer
                    // catch then turns that into a null result, after the using block has already
                    // deleted the temp directory.
                    return Encoding.UTF8.GetBytes(str_ClearFile);
                }

            }
            catch (Exception er)
            {
                // Any failure, including a missing file, is logged and reported to the caller as
                // null.
                VALMEVIO.class_Developer_LorviDor.Console_Write(er);
                return null;
            }
        }
        /// <summary>
        ///  署名検証済みの見読性化データファイルが存在するかどうか確認します
        /// </summary>
        static public bool CheckDataExpFile(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // Same status mapping as CheckData: 0 gives true, while a nonzero status or an
                // exception gives false.
                return 0 == _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.CheckDataExpFile(Target);
                }, -1);
            }
        }
        /// <summary>
        ///  見読性化データファイル名を元に検証済みの見読性化データファイルを読み込みます。
        ///  当メソッドでは署名検証を行わないので、必要に応じてCheckData メソッドを使用してください。
        /// </summary>
        static public void GetCIDataFromExpFile(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // The object is logged only when the call succeeded.
                dynamic v = _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.GetCIDataFromExpFile(Target);
                }, null);
                if (v != null)
                {
                    CryptObjectExecute(v);
                }
            }
        }
        /// <summary>
        /// 中間フォーマットファイルの署名確認を行います。
        /// 中間フォーマットファイルのみ検証した場合、フォーマットチェックは行いません。
        /// （フォーマットチェックを行うには clearファイル単位での検証を行ってください。）
        /// </summary>
        static public bool CheckDataInterFile(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // Same status mapping as CheckData, applied to the intermediate-format file check.
                return 0 == _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.CheckDataInterFile(Target);
                }, -1);
            }
        }
        /// <summary>
        ///  テンポラリファイルを元に検証済みの見読性化データファイルを読み込みます。
        ///  当メソッドでは署名検証を行うので、CheckDataInterFile メソッドを使用した場合は不要になります。
        /// </summary>
        static public void GetCIDataFromInterFile(string Target)
        {
            using (UseCryptCtrl _UseCryptCtrl = new UseCryptCtrl())
            {
                // The object is logged only when the call succeeded.
                dynamic v = _UseCryptCtrl.Execute(() =>
                {
                    return _UseCryptCtrl._CryptCtrl.GetCIDataFromInterFile(Target);
                }, null);
                if (v != null)
                {
                    CryptObjectExecute(v);
                }
            }
        }

        /// <summary>
        /// 全てのクリア署名部ファイルイメージファイルを出力する。
        /// </summary>
        static public void GENPON_ClearFile_ALL_Export(string str_DirPath = null)
        {
            // With no directory given, output goes under the desktop.
            if (str_DirPath == null)
            {
                str_DirPath = VALMEVIO.class_GalveVia_Aggregate.p_str_GetPath_DeskTop;
            }
            // The millisecond timestamp gives each run its own output folder.
            string str_DirPath_Outupt = Path.Combine(str_DirPath, "GENPON_ClearFile_ALL_Export_" + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            VALMEVIO.class_GalveVia_Aggregate.bol_CreateDirectory(str_DirPath_Outupt);
            // 30 is class_SQL's command timeout in seconds.
            var sql = new VALMEVIO.class_SQL(LitesNaviCommon.class_Share.p_str_Local_LitesNavi_ConnectionString, 30);
            // Loads every row of the table into memory at once, then writes one file per row named
            // after its ID.
            foreach (System.Data.DataRow _System_Data_DataRow in sql.dttb_SQL_Select("select * from 原本").Rows)
            {
                try
                {
                    // A row whose image column cannot be cast to byte[], such as a DBNull, or
                    // whose file cannot be written is skipped silently, and the loop continues
                    // with the next row.
                    VALMEVIO.class_GalveVia_Aggregate.Save_byteA_To_BinaryFile((byte[])_System_Data_DataRow["クリア署名部ファイルイメージ"], str_DirPath_Outupt + "\\" + _System_Data_DataRow["原本ＩＤ"].ToString() + ".txt");
                }
                catch (Exception)
                {

                }
            }
        }

    }
}
