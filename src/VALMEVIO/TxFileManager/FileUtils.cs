/*
 * Makes random file paths in a CdFileMgr folder under the system temp directory from 16 GUID
 * characters plus an extension; EnsureTempFolderExists must create the folder first.
 */
namespace VALMEVIO.TxFileManager
{
	using System;
	using System.IO;

	internal static class FileUtils
	{
		private static readonly string tempFolder = Path.Combine(Path.GetTempPath(), "CdFileMgr");

		public static void EnsureTempFolderExists()
		{
			if (!Directory.Exists(tempFolder))
			{
				Directory.CreateDirectory(tempFolder);
			}
		}

		public static string GetTempFileName(string extension)
		{
			return Path.Combine(tempFolder, Guid.NewGuid().ToString().Substring(0, 16)) + extension;
		}
	}
}
