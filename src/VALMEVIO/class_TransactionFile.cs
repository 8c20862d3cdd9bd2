/*
 * Wraps TxFileManager with a TransactionScope opened at construction, which stays ambient on the
 * creating thread until disposal. Call Complete before Dispose to commit; by TransactionScope
 * rules, disposing without Complete rolls the transaction back.
 */
using System;
using VALMEVIO.TxFileManager;
using System.Transactions;

namespace VALMEVIO
{
    public class class_TransactionFile : TxFileManager.TxFileManager, IDisposable
    {
        private TransactionScope _TransactionScope;

        #region メンバ変数

        private bool disposedValue; // 重複する呼び出しを検出するには
        private bool CompletedValue;

        #endregion メンバ変数

        public class_TransactionFile()
        {
            this._TransactionScope = new TransactionScope();
        }

        /// <summary>
        /// Runs once and ignores later calls. Passing false marks it done without completing the
        /// scope, so that transaction rolls back on Dispose.
        /// </summary>
        protected virtual void Complete(bool Completing)
        {
            if (!CompletedValue)
            {
                if (Completing)
                {
                    _TransactionScope.Complete();
                }
                CompletedValue = true;
            }
        }

        public void Complete()
        {
            Complete(true);
        }

        #region IDisposable Support
        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disposing the scope ends the transaction: it commits if Complete ran,
                    // otherwise it rolls back.
                    _TransactionScope.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
        }

        #endregion
    }
}
