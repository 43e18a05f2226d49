/*
 * Records one undoable change: a sequence of undo steps paired with a single redo step.
 */
using RenvaRen.Data.Operation;

namespace RenvaRen.Data.History
{
    /// <summary>
    /// 1回の操作の履歴（元に戻す操作と、やり直す操作）
    /// </summary>
    internal class HistoryItem
    {
        /// <summary>
        /// Wraps a single undo operation in a one-element array so both constructors store the same
        /// shape.
        /// </summary>
        public HistoryItem(OperationItem undoOperation, OperationItem redoOperation) : this(new OperationItem[] { undoOperation }, redoOperation)
        {
        }

        public HistoryItem(OperationItem[] undoOperations, OperationItem redoOperation)
        {
            this.UndoOperations = undoOperations;
            this.RedoOperation = redoOperation;
        }

        /// <summary>
        /// 元に戻すときに順に実行する操作
        /// </summary>
        public OperationItem[] UndoOperations { get; }

        /// <summary>
        /// やり直すときに実行する操作
        /// </summary>
        public OperationItem RedoOperation { get; }
    }
}
