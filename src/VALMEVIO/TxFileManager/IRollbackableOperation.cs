/*
 * Contract for a file operation that can run and later be undone.
 */
namespace VALMEVIO.TxFileManager
{
	/// <summary>
	/// 実行と取り消しができるファイル操作
	/// </summary>
	public interface IRollbackableOperation
	{
		void Execute();

		void Rollback();
	}
}
