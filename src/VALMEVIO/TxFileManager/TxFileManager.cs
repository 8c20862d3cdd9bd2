/*
 * Routes file writes, copies and deletes through a journal tied to the current System.Transactions
 * transaction. Each operation backs up an existing target file, then runs; the first operation in
 * a transaction creates a TxEnlistment that enlists volatilely and is shared through a static
 * dictionary keyed by transaction. On rollback or in-doubt the journal is undone in reverse order,
 * and on either outcome the operations are disposed and the entry is removed.
 */
namespace VALMEVIO.TxFileManager
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Transactions;

	/// <summary>
	/// ファイル操作をアンビエントトランザクション（TransactionScope）に参加させる。
	/// スコープが Complete されずに終われば、操作前の状態へ戻す。トランザクションが無ければそのまま実行する
	/// </summary>
	public class TxFileManager
	{
		/// <summary>
		/// Static and locked on every access, so that operations from any instance or thread find
		/// the same enlistment for a transaction.
		/// </summary>
		private static readonly Dictionary<Transaction, TxEnlistment> enlistments = new Dictionary<Transaction, TxEnlistment>();

		public void WriteAllText(string path, string contents)
		{
			EnlistOperation(new FileOperation(path, () => File.WriteAllText(path, contents)));
		}

		public void Copy(string sourceFileName, string destFileName, bool overwrite)
		{
			EnlistOperation(new FileOperation(destFileName, () => File.Copy(sourceFileName, destFileName, overwrite)));
		}

		public void Delete(string path)
		{
			EnlistOperation(new FileOperation(path, () => File.Delete(path)));
		}

		private static void EnlistOperation(SingleFileOperation operation)
		{
			Transaction tx = Transaction.Current;
			// With no ambient transaction the operation runs and is disposed at once, so it cannot
			// be rolled back.
			if (tx == null)
			{
				operation.Execute();
				operation.Dispose();
				return;
			}
			TxEnlistment enlistment;
			lock (enlistments)
			{
				if (!enlistments.TryGetValue(tx, out enlistment))
				{
					enlistment = new TxEnlistment(tx);
					enlistments.Add(tx, enlistment);
				}
			}
			enlistment.EnlistOperation(operation);
		}

		/// <summary>
		/// 対象ファイルを退避してから操作する
		/// </summary>
		private sealed class FileOperation : SingleFileOperation
		{
			private readonly Action action;

			public FileOperation(string path, Action action) : base(path)
			{
				this.action = action;
			}

			public override void Execute()
			{
				// A file is backed up to a temp file only when it already exists; a file that is
				// newly created gets no backup.
				if (File.Exists(this.path))
				{
					FileUtils.EnsureTempFolderExists();
					this.backupPath = FileUtils.GetTempFileName(Path.GetExtension(this.path));
					File.Copy(this.path, this.backupPath);
				}
				this.action();
			}
		}

		/// <summary>
		/// 1 トランザクション分の操作。ロールバックは逆順
		/// </summary>
		private sealed class TxEnlistment : IEnlistmentNotification
		{
			private readonly Transaction tx;
			private readonly List<SingleFileOperation> journal = new List<SingleFileOperation>();

			public TxEnlistment(Transaction tx)
			{
				this.tx = tx;
				tx.EnlistVolatile(this, EnlistmentOptions.None);
			}

			public void EnlistOperation(SingleFileOperation operation)
			{
				// The operation goes into the journal before Execute, so one that throws partway
				// is still rolled back with the rest.
				this.journal.Add(operation);
				operation.Execute();
			}

			public void Prepare(PreparingEnlistment preparingEnlistment)
			{
				// The operations have already run, so Prepare always votes prepared.
				preparingEnlistment.Prepared();
			}

			public void Commit(Enlistment enlistment)
			{
				this.End();
				enlistment.Done();
			}

			public void Rollback(Enlistment enlistment)
			{
				// Reverse order matters when several operations touch one file, e.g. a write then
				// a delete: the delete is undone first, then the write.
				for (int i = this.journal.Count - 1; i >= 0; i--)
					this.journal[i].Rollback();
				this.End();
				enlistment.Done();
			}

			public void InDoubt(Enlistment enlistment)
			{
				this.Rollback(enlistment);
			}

			/// <summary>
			/// Dropping the dictionary entry stops a later lookup from reusing a finished
			/// enlistment and releases the Transaction.
			/// </summary>
			private void End()
			{
				foreach (SingleFileOperation operation in this.journal)
					operation.Dispose();
				lock (enlistments)
					enlistments.Remove(this.tx);
			}
		}
	}
}
