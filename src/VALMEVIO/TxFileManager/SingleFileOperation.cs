/*
 * Base for an undoable one-file step. Execute may record a backup copy in backupPath. Rollback
 * restores that backup over path, or deletes any file at path when there is none, and Dispose or
 * the finalizer deletes the backup once. Rollback therefore must run before Dispose.
 */
namespace VALMEVIO.TxFileManager
{
	using System;
	using System.IO;

	internal abstract class SingleFileOperation : IRollbackableOperation, IDisposable
	{
		protected readonly string path;
		protected string backupPath;
		private bool disposed;

		public SingleFileOperation(string path)
		{
			this.path = path;
		}

		~SingleFileOperation()
		{
			this.InnerDispose();
		}

		public abstract void Execute();

		public void Rollback()
		{
			if (this.backupPath != null)
			{
				string directoryName = Path.GetDirectoryName(this.path);
				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
				File.Copy(this.backupPath, this.path, true);
			}
			else if (File.Exists(this.path))
			{
				File.Delete(this.path);
			}
		}

		public void Dispose()
		{
			this.InnerDispose();
			GC.SuppressFinalize(this);
		}

		private void InnerDispose()
		{
			if (!this.disposed)
			{
				if (this.backupPath != null)
				{
					FileInfo info = new FileInfo(this.backupPath);
					// File.Delete fails on read-only files, so the attribute is cleared first.
					if (info.IsReadOnly)
					{
						info.Attributes = FileAttributes.Normal;
					}
					File.Delete(this.backupPath);
				}
				this.disposed = true;
			}
		}
	}
}
