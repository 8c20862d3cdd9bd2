using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using System.Web;
#if (Windows_Limited_Edition)
#else
using System.DirectoryServices;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Security;
using System.Collections;
using System.Diagnostics.Eventing.Reader;
using System.ServiceProcess;
using System.Transactions;
using System.Timers;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Management;
using System.Resources;
using System.IO.Compression;
using System.Net.Http;
#endif

using System.Security.Cryptography.X509Certificates;
using System.Net.Mail;
using System.CodeDom;
namespace VALMEVIO {
	public static partial class class_GalveVia_Aggregate {
		#region 統合_2013_2_8_2　由来のclass_GalveVia
		#region フォルダ、ファイルなどの操作
		/// <summary>
		/// ファイル同期。引数は同期したいパス、消したファイルは「_SyncOld」に保存される。
		/// </summary>
		public static DataTable dttb_File_Synchronization(string str_Dir1, string str_Dir2) {
			string oldDirName = "_SyncOld";
			if (!Directory.Exists(str_Dir1)) { return null; }
			if (!Directory.Exists(str_Dir2)) { return null; }
			try {
				string dir1 = Path.Combine(str_Dir1, oldDirName);
				string dir2 = Path.Combine(str_Dir2, oldDirName);
				bol_CreateDirectory(dir1, true);
				bol_CreateDirectory(dir2, true);

				// 戻り値用DataTable
				System.Data.DataTable table = new System.Data.DataTable();

				// 列の作成
				table.Columns.Add("File", typeof(string));
				table.Columns.Add("LastWriteTime1", typeof(string));
				table.Columns.Add("LastWriteTime2", typeof(string));
				table.Columns.Add("Result", typeof(string));

				// str_Dir配下にあるファイル一覧と、oldディレクトリを除いたものを取得する　※str_Dirは消す
				var NewEnumerable = new Func<string, IEnumerable<string>>((dir) => {
					return Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories)
						.Select((s) => Delete(s, TrimEnd(dir, @"\") + @"\"))
						.Where((s) => s.IndexOf(oldDirName) != 0);
				});

				// str_Dir配下にあるファイル一覧と、oldディレクトリを除いたものをListへ保存する
				List<string> fileNames = NewEnumerable(str_Dir1).ToList();

				// str_Dir配下にあるファイル一覧と、oldディレクトリを除いたものをListへ追加する
				fileNames.AddRange(NewEnumerable(str_Dir2));

				// fileNamesをIEnumerableに変換
				foreach (var file in fileNames.GroupBy((g) => g.ToLower()).Select((s) => s.First())) {
					string file1 = Path.Combine(str_Dir1, file);
					string file2 = Path.Combine(str_Dir2, file);
					class_Developer_LorviDor.Console_Write("file1=" + file1 + ", file2=" + file2);

					FileInfo fi1 = new FileInfo(file1);
					FileInfo fi2 = new FileInfo(file2);
					bol_CreateDirectory(fi1.DirectoryName, true);
					bol_CreateDirectory(fi2.DirectoryName, true);

					// DataRowの作成
					System.Data.DataRow row = table.NewRow();
					row["File"] = file;
					row["LastWriteTime1"] = (fi1.Exists ? ToString3(fi1.LastWriteTime) : @"-");
					row["LastWriteTime2"] = (fi2.Exists ? ToString3(fi2.LastWriteTime) : @"-");

					string str_Result = "";
					if (fi1.Exists && fi2.Exists) {
						if (fi1.LastWriteTime == fi2.LastWriteTime) {
							str_Result = "等しいです。";
						} else if (fi1.LastWriteTime > fi2.LastWriteTime) {
							str_Result = "1が新しいです。1を正とし、2に上書きします。";
							string str_CopyTo_FileName = fi2.FullName;
							fi2.MoveTo(Path.Combine(dir2, ToString6(DateTime.Now) + fi2.Name));
							fi1.CopyTo(str_CopyTo_FileName);
						} else {
							str_Result = "2が新しいです。2を正とし、1に上書きします。";
							string str_CopyTo_FileName = fi1.FullName;
							fi1.MoveTo(Path.Combine(dir1, ToString6(DateTime.Now) + fi1.Name));
							fi2.CopyTo(str_CopyTo_FileName);
						}
					} else if (!fi1.Exists) {
						str_Result = "1に存在しません。2から1にコピーします。";
						fi2.CopyTo(fi1.FullName);
					} else if (!fi2.Exists) {
						str_Result = "2に存在しません。1から2にコピーします。";
						fi1.CopyTo(fi2.FullName);
					}
					row["Result"] = str_Result;

					// 出力用DataTableに行を追加
					table.Rows.Add(row);
				}
				if (table.Rows.Count == 0) return table;
				return table.AsEnumerable().Select((s) => s).OrderByDescending((o) => o.Field<string>("LastWriteTime1")).CopyToDataTable();
			} catch (Exception ex) {
				class_Developer_LorviDor.Console_Write(ex);
				return null;
			}
		}


		/// <summary>
		///  move from str_Dir_From to str_Dir_To. if not Exists between. go to Delete.
		/// </summary>
		private static void DeleteNotExistFiles(string str_Dir_From, string str_Dir_To) {
			if (str_Dir_From[str_Dir_From.Length - 1] != System.IO.Path.DirectorySeparatorChar) str_Dir_From += System.IO.Path.DirectorySeparatorChar;
			foreach (var file in Directory.GetFiles(str_Dir_To)) {
				if (!File.Exists(str_Dir_From + Path.GetFileName(file))) {
					try {
						FileInfo _FileInfo = new FileInfo(file);
						if ((_FileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
							class_Developer_LorviDor.Console_Write("DeleteNotExistFiles : 読み取り専用解除\r\n" + file);
							_FileInfo.Attributes = FileAttributes.Normal;
						}
						_FileInfo.Delete();
					} catch (Exception ex) {
						class_Developer_LorviDor.Console_Write("DeleteNotExistFiles : _FileInfo.Delete\r\n" + file, ex);
					}
				}
			}
			foreach (var subDir in Directory.GetDirectories(str_Dir_To)) {
				if (!Directory.Exists(str_Dir_From + Path.GetFileName(subDir))) {
					try {
						Directory.Delete(subDir, true);
					} catch (Exception ex) {
						class_Developer_LorviDor.Console_Write("CopyDirectory : Directory.Delete\r\n" + subDir, ex);
					}
				}
			}
		}


		/// <summary>
		/// 2つのファイルを比較して、同じかどうか調べます
		/// </summary>
		/// <param name="str_FilePath_1">ファイル1のパス</param>
		/// <param name="str_FilePath_2">ファイル2のパス</param>
		/// <returns>同じ内容ならtrue</returns>
		public static bool FileCompare(string str_FilePath_1, string str_FilePath_2) {
			if (
				str_FilePath_1 == str_FilePath_2
				|| string.IsNullOrWhiteSpace(str_FilePath_1)
				|| string.IsNullOrWhiteSpace(str_FilePath_2)
				|| !File.Exists(str_FilePath_1) || !File.Exists(str_FilePath_2)
				) {
				//同じパスなら同じ、片方でも無ければ同じでない
				return str_FilePath_1 == str_FilePath_2;
			}
			using (FileStream fs1 = new FileStream(str_FilePath_1, FileMode.Open, FileAccess.Read))
			using (FileStream fs2 = new FileStream(str_FilePath_2, FileMode.Open, FileAccess.Read)) {
				//1.ファイルサイズを比較し、長さが異なれば同じでない
				if (fs1.Length != fs2.Length) {
					return false;
				}

				//2.ファイルを先頭から1バイトずつ読み込み比較して、異なっていたら終了
				int b1, b2;
				do {
					//1バイト読み込む
					b1 = fs1.ReadByte();
					b2 = fs2.ReadByte();
				} while (b1 == b2 && b1 != -1);
				return (b1 - b2) == 0;
			}
		}
		#endregion

		#region レジストリ操作
		/// <summary>
		/// レジストリを参照
		/// </summary>
		/// <param name="str_RegLoot">"Software\\width\\Materialize"やSYSTEM\\CurrentControlSet\\Services...など</param>
		/// <param name="str_RegValueName">【規定の値】や"Tag"や"Presentation_Standard(ProcessLink)"などの名前</param>
		/// <returns></returns>
		public static string str_Get_RegistryValue__HKEY_LOCAL_MACHINE(string str_RegLoot, string str_RegValueName, RegistryView? _RegistryView = null) {
			try {
				if (_RegistryView != null) {
					using (var _BaseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, _RegistryView.Value)) {
						using (var key = _BaseKey.OpenSubKey(str_RegLoot)) {
							return key.GetValue(str_RegValueName).ToString();
						}
					}
				} else {
					using (var key = Registry.LocalMachine.OpenSubKey(str_RegLoot)) {
						return key.GetValue(str_RegValueName).ToString();
					}
				}
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write("str_GetRegistory", er);
				return null;
			}
		}

		/// <summary>
		/// レジストリ値の名前の配列を取得
		/// </summary>
		/// <param name="str_RegLoot">"Software\\width\\Materialize"やSYSTEM\\CurrentControlSet\\Services...など</param>
		/// <returns></returns>
		public static string[] strA_GetRegistryValues(string str_RegLoot) {
			try {
				using (var key = Registry.LocalMachine.OpenSubKey(str_RegLoot)) {
					return key.GetValueNames();
				}
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write("str_GetRegistory", er);
				return null;
			}
		}

		/// <summary>
		/// レジストリを設定。
		/// レジストリが無かったら作成します。
		/// </summary>
		/// <param name="str_RegLoot">SYSTEM\\CurrentControlSet\\Services...など</param>
		/// <param name="name">"Start"など</param>
		/// <param name="value">RegistryValueKind.DWordは、int</param>
		/// <param name="e_dataType"></param>
		/// <returns></returns>
		public static bool bol_SetRegistry__HKEY_LOCAL_MACHINE(string str_RegLoot, string name, object value, RegistryValueKind e_dataType) {
			try {
				using (var key = Registry.LocalMachine.CreateSubKey(str_RegLoot)) {
					key.SetValue(name, value, e_dataType);
					return true;
				}
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write(string.Format(
					"str_RegLoot:{0}\r\nname:{1}\r\nvalue:{2}"
					, str_RegLoot, name, value
					), er);
				return false;
			}
		}
		/// <summary>
		/// 登録したレジストリを削除。
		/// </summary>
		/// <param name="str_RegLoot">"Software\\width\\Materialize"やSYSTEM\\CurrentControlSet\\Services...など</param>
		/// <param name="name">【規定の値】や"Tag"や"Presentation_Standard(ProcessLink)"などの名前</param>
		/// <returns></returns>
		public static bool bol_DeleteRegistry_One__HKEY_LOCAL_MACHINE(string str_RegLoot, string name) {
			try {
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(str_RegLoot, true)) {
					key.DeleteValue(name, false);
				}
				return true;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write(string.Format(
					"str_RegLoot:{0}\r\nname:{1}"
					, str_RegLoot, name
					), er);
				return false;
			}
		}
		/// <summary>
		/// 登録した【キー】を削除。
		/// </summary>
		/// <param name="str_RegLoot">"Software\\width\\Materialize"やSYSTEM\\CurrentControlSet\\Services...など</param>
		/// <returns></returns>
		public static bool bol_DeleteRegistry_All__HKEY_LOCAL_MACHINE(string str_RegLoot) {
			try {
				if (str_RegLoot.IndexOf(@"HKEY_LOCAL_MACHINE\") == 0) {
					str_RegLoot = Delete(str_RegLoot, @"HKEY_LOCAL_MACHINE\");
				}
				Registry.LocalMachine.DeleteSubKeyTree(str_RegLoot, false);
				return true;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write(string.Format(
					"str_RegLoot:{0}"
					, str_RegLoot
					), er);
				return false;
			}
		}

		/// <summary>
		/// 【すべて】ではなくサブキーのみ開く　※【ProcessLink.ini】　の編集モードで利用
		/// </summary>
		/// <param name="str_RegLoot"></param>
		/// <param name="str_Error"></param>
		/// <returns></returns>
		public static bool bol_DeleteRegistry_Key__HKEY_LOCAL_MACHINE(string str_RegLoot, ref string str_Error) {
			try {
				if (str_RegLoot.ToUpper().IndexOf(@"HKEY_LOCAL_MACHINE\") == 0) {
					str_RegLoot = Left_Delete(str_RegLoot, 19);
				}
				Registry.LocalMachine.DeleteSubKeyTree(str_RegLoot);
				return true;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write(string.Format(
					"str_RegLoot:{0}"
					, str_RegLoot
					), er);
				str_Error = er.Message;
				return false;
			}
		}

		public static bool bol_DeleteRegistry_KeyTree__HKEY_LOCAL_MACHINE(string str_RegLoot, ref string str_Error) {
			try {
				if (str_RegLoot.ToUpper().IndexOf(@"HKEY_LOCAL_MACHINE\") == 0) {
					str_RegLoot = Left_Delete(str_RegLoot, 19);
				}
				Registry.LocalMachine.DeleteSubKeyTree(str_RegLoot);
				return true;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write(string.Format(
					"str_RegLoot:{0}"
					, str_RegLoot
					), er);
				str_Error = er.Message;
				return false;
			}
		}
		#endregion

		#region ファイル操作（拡張子.lnkなど）
		/// <summary>
		/// カレントディレクトリ設定・取得
		/// Set current directory
		/// </summary>
		public static string p_CurrentDirectory {
			get {
				return Directory.GetCurrentDirectory();
			}
			set {
				// get it the directory exists or not
				if (!Directory.Exists(value)) {
					return;
				}
				// set the current directory
				System.Environment.CurrentDirectory = str_EndBackSlash(value);
				Directory.SetCurrentDirectory(str_EndBackSlash(value));
			}
		}

		/// <summary>
		/// ディレクトリ容量を取得する
		/// </summary>
		/// <param name="path">調査するディレクトリ</param>
		/// <returns>ディレクトリの合計バイト数</returns>
		public static long lng_GetDirectorySize(string str_Path) {
			//末尾の\を取る
			str_Path = str_Path.TrimEnd('\\');
			try {
				//ディレクトリの時
				if (System.IO.Directory.Exists(str_Path)) {
					return lng_GetDirectorySize(new System.IO.DirectoryInfo(str_Path));
				}
				//ファイルの時
				return -1L;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write("lng_GetDirectorySize", er);
				return -1L;
			}
		}
		private static long lng_GetDirectorySize(DirectoryInfo di_Target) {
			long lng_Size = 0;
			//ディレクトリ内のすべてのファイルのサイズを取得する
			foreach (var f in di_Target.GetFiles()) {
				lng_Size += f.Length;
			}
			//ディレクトリ内のすべてのディレクトリに対して、再帰的に調べる
			foreach (var d in di_Target.GetDirectories()) {
				lng_Size += lng_GetDirectorySize(d);
			}
			return lng_Size;
		}

		public static bool CopyDirectory(string str_Path_From, string str_Path_To) {
			str_Path_From = str_EndBackSlash(str_Path_From);
			str_Path_To = str_EndBackSlash(str_Path_To);
			if (!Directory.Exists(str_Path_From)) {
				class_Developer_LorviDor.Console_Write("str_Path_From Exists false");
				return false;
			}

			if (!Directory.Exists(str_Path_To)) {
				Directory.CreateDirectory(str_Path_To);
				File.SetAttributes(str_Path_To, File.GetAttributes(str_Path_From));
			}

			//Copy
			foreach (var files in Directory.GetFiles(str_Path_From)) {
				try {
					File.Copy(files, str_Path_To + Path.GetFileName(files), true);
				} catch (Exception ex) {
					class_Developer_LorviDor.Console_Write("CopyDirectory", ex);
					return false;
				}
			}
			foreach (var subDir in Directory.GetDirectories(str_Path_From)) {
				if (!CopyDirectory(subDir, str_Path_To + Path.GetFileName(subDir))) return false;
			}
			return true;
		}

		/// <summary>
		/// 自身の場所を取得
		/// </summary>
		public static string str_ExePath(bool bol_BackSlash = true) {
			return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + (!bol_BackSlash ? "" : System.IO.Path.DirectorySeparatorChar.ToString());
		}

		/// <summary>
		/// ショートカットファイルの作成
		/// </summary>
		/// <param name="str_CreatePath">作成するショートカットのパス</param>
		/// <param name="str_TargetPath">ターゲットのパス</param>
		/// <param name="str_WorkingDirectory">作業フォルダ</param>
		public static void fn_CreateLnkShortCut(string str_CreatePath, string str_TargetPath, string str_WorkingDirectory = null) {
			dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))); //WindowsScriptShell
			dynamic link = null;
			try {
				link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(str_CreatePath);
				link.TargetPath = str_TargetPath;
				if (str_WorkingDirectory != null) {
					link.WorkingDirectory = str_WorkingDirectory;
				}
				link.Save();
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write("fn_CreateShortCutFile", er);
			} finally {
				System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
				if (link != null) {
					System.Runtime.InteropServices.Marshal.FinalReleaseComObject(link);
				}
			}
		}

		/// <summary>
		/// ショートカットファイルの削除
		/// </summary>
		/// <param name="str_Word">視聴する可能性のある文字列</param>
		/// <returns>削除したファイル数, 処理中に例外が発生した場合は-1</returns>
		public static int int_DeleteLnkShortCut(string str_SearchDirectoryPath, string str_Word) {
			if (!System.IO.Directory.Exists(str_SearchDirectoryPath)) {
				class_Developer_LorviDor.Console_Write("int_DeleteLnkShortCut" + " \r\n\r\n " + "Directoryが見当たりません。" + "\r\n" + str_SearchDirectoryPath);
				return -1;
			}
			bool bol_64bit = class_InformationGet.p_int_Get_OS_Bit == 64;
			int recCount = 0;
			foreach (string str_Path in Directory.EnumerateFiles(str_SearchDirectoryPath, "*.lnk", SearchOption.TopDirectoryOnly)) {
				if ((bol_64bit ? GetShortcutTargetPath_x64(str_Path) : GetShortcutTargetPath_x86(str_Path)).ToLower().IndexOf(str_Word.ToLower()) >= 0) {
					bol_File_And_Directory_Delete(str_Path, false, true, false);
					recCount++;
				}
			}
			return recCount;
		}

		public static string GetShortcutTargetPath_x64(string shortcutFilename) {
			try {
				string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
				string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);
				dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"))); //Shell 
				Shell32.FolderItem folderitem = shell.NameSpace(pathOnly).ParseName(filenameOnly);
				if (folderitem != null) {
					dynamic link = (Shell32.ShellLinkObject)folderitem.GetLink;
					return link.Path;
				}
				return "";
			} catch {
				class_Developer_LorviDor.Console_Write("64bitFailure. 32bit try.");
				return GetShortcutTargetPath_x86(shortcutFilename);
			}
		}
		public static string GetShortcutTargetPath_x86(string shortcutFilename) {
			dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))); //WshShellクラスのCLSID
			IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFilename);
			if (link != null) {
				return link.TargetPath;
			}
			return "";
		}
		public static string GetShortcutWorkingDirectory_x64(string shortcutFilename) {
			try {
				string pathOnly = System.IO.Path.GetDirectoryName(shortcutFilename);
				string filenameOnly = System.IO.Path.GetFileName(shortcutFilename);
				dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"))); //Shell 
				Shell32.FolderItem folderitem = shell.NameSpace(pathOnly).ParseName(filenameOnly);
				if (folderitem != null) {
					dynamic link = (Shell32.ShellLinkObject)folderitem.GetLink;
					return link.WorkingDirectory;
				}
				return "";
			} catch {
				class_Developer_LorviDor.Console_Write("64bitFailure. 32bit try.");
				return GetShortcutWorkingDirectory_x86(shortcutFilename);
			}
		}
		public static string GetShortcutWorkingDirectory_x86(string shortcutFilename) {
			dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

			IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFilename);
			if (link != null) {
				return link.WorkingDirectory;
			}
			return "";
		}

		/// <summary>
		/// 情報取得
		/// </summary>
		/// <param name="PathLink"></param>
		/// <param name="TargetPath"></param>
		/// <param name="WorkingDirectory"></param>
		/// <param name="Description"></param>
		/// <returns></returns>
		public static bool GetShortcutProperty(string PathLink, out string TargetPath, out string WorkingDirectory, out string Description) {
			TargetPath = null;
			WorkingDirectory = null;
			Description = null;
			try {
				dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))); //WshShellクラスのCLSID
				IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(
					PathLink
				);

				TargetPath = link.TargetPath;
				WorkingDirectory = link.WorkingDirectory;
				Description = link.Description;

				return true;
			} catch (Exception ex) {
				class_Developer_LorviDor.Console_Write(ex);
				return false;
			}
		}

		/// <summary>
		/// 情報設定
		/// </summary>
		/// <param name="PathLink"></param>
		/// <param name="TargetPath"></param>
		/// <param name="WorkingDirectory"></param>
		/// <param name="Description"></param>
		/// <returns></returns>
		public static bool SetShortcutPath(string PathLink, string TargetPath = null, string WorkingDirectory = null, string Description = null) {
			dynamic shell = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"))); //WshShellクラスのCLSID
			IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(
				PathLink
			);
			try {
				if (!string.IsNullOrEmpty(TargetPath)) { link.TargetPath = TargetPath; }
				if (!string.IsNullOrEmpty(WorkingDirectory)) { link.WorkingDirectory = WorkingDirectory; }
				if (!string.IsNullOrEmpty(Description)) { link.Description = Description; }
				link.Save();
				return true;
			} catch (Exception ex) {
				class_Developer_LorviDor.Console_Write(ex);
				return false;
			} finally {
				System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
				System.Runtime.InteropServices.Marshal.FinalReleaseComObject(link);
			}
		}
		/// <summary>
		/// ショートカットの作成。
		/// </summary>
		/// <param name="str_Path">.url extension</param>
		/// <param name="str_UniformResourceLocator">URL</param>
		/// <returns></returns>
		public static bool bol_CreateUrlShortCut(string str_Path, string str_UniformResourceLocator) {
			try {
				//【すでに存在している】なら
				bol_File_And_Directory_Delete(str_Path, false, true, false);

				using (StreamWriter sw
				= new StreamWriter(str_Path)) {
					sw.WriteLine("[{000214A0-0000-0000-C000-000000000046}]");
					sw.WriteLine("Prop3=19,2");
					sw.WriteLine("[InternetShortcut]");
					sw.WriteLine("IDList=");
					sw.WriteLine("URL=" + str_UniformResourceLocator);
				}
				return true;
			} catch (Exception er) {
				class_Developer_LorviDor.Console_Write("bol_CreateUrlShortCut", er);
				return false;
			}
		}

		#endregion
		#endregion
	}
}
