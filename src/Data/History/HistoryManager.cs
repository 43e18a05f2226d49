/*
 * Keeps undo and redo stacks of HistoryItem, with the undo stack capped at the size passed to the
 * constructor. Undo and redo move the newest item between the two stacks and return the operations
 * the caller must run, and any new push clears the redo stack.
 */
using RenvaRen.Data.Operation;
using System.Collections.Generic;
using System.Linq;

namespace RenvaRen.Data.History
{
    /// <summary>
    /// 元に戻す・やり直すの履歴（保持数はコンストラクタで指定）
    /// </summary>
    internal class HistoryManager
    {
        private readonly int mMaxCount;
        private readonly List<HistoryItem> mUndoList = new List<HistoryItem>();
        private readonly List<HistoryItem> mRedoList = new List<HistoryItem>();

        public HistoryManager(int maxCount)
        {
            this.mMaxCount = maxCount;
        }

        public bool CanUndo => this.mUndoList.Any();

        public bool CanRedo => this.mRedoList.Any();

        /// <summary>
        /// 履歴を追加する（やり直しの履歴は破棄する）
        /// </summary>
        public void PushHistory(HistoryItem item)
        {
            // With a cap of 3, a fourth push removes the oldest entry at index 0; with a cap of 0,
            // every pushed item is dropped at once.
            this.mUndoList.Add(item);
            if (this.mUndoList.Count > this.mMaxCount)
            {
                this.mUndoList.RemoveAt(0);
            }
            this.mRedoList.Clear();
        }

        public void ClearHistory()
        {
            this.mUndoList.Clear();
            this.mRedoList.Clear();
        }

        /// <summary>
        /// 元に戻す操作を取り出す
        /// </summary>
        public OperationItem[] UndoOperation()
        {
            // An empty array, not null, lets callers loop over the result without a check.
            if (!this.CanUndo)
            {
                return new OperationItem[0];
            }

            var item = this.mUndoList.Last();
            this.mUndoList.Remove(item);
            // Moving the item to the redo list lets a later RedoOperation replay it.
            this.mRedoList.Add(item);
            return item.UndoOperations;
        }

        /// <summary>
        /// やり直す操作を取り出す
        /// </summary>
        public OperationItem[] RedoOperation()
        {
            if (!this.CanRedo)
            {
                return new OperationItem[0];
            }

            var item = this.mRedoList.Last();
            this.mRedoList.Remove(item);
            this.mUndoList.Add(item);
            // Only the single redo step is returned, wrapped in an array to match UndoOperation.
            return new OperationItem[] { item.RedoOperation };
        }

        /// <summary>
        /// 履歴内の操作が持つファイルパスを置き換える
        /// </summary>
        public void ReplaceFilePath(string oldPath, string newPath)
        {
            // Covers both stacks and both directions of every item, so a renamed file stays
            // correct whichever way the user later steps; operations that do not implement
            // IReplaceFilePath are skipped.
            var operations = this.mUndoList.Concat(this.mRedoList).SelectMany(t => t.UndoOperations.Concat(new[] { t.RedoOperation }));
            foreach (IReplaceFilePath operation in operations.OfType<IReplaceFilePath>())
            {
                operation.ReplaceFilePath(oldPath, newPath);
            }
        }
    }
}
