/*
 * Checks that the bounded history replays undo operations newest first and redo operations in push
 * order. It also checks that the oldest entry is dropped past the bound and that a push after an
 * undo clears redo. A file path rename must reach the operations already stored.
 */
using RenvaRen.Data.History;
using RenvaRen.Data.Operation;
using Xunit;

namespace RenvaRen.Tests
{
    public class HistoryManagerTests
    {
        /// <summary>
        /// Each item carries delete-folder operations labelled "undo" or "redo" plus a name, so a
        /// test can tell which one it got back.
        /// </summary>
        private static HistoryItem Item(string name) =>
            new HistoryItem(new DeleteSelectFolderOperation("undo " + name), new DeleteSelectFolderOperation("redo " + name));

        /// <summary>
        /// Reads the label of the first operation returned.
        /// </summary>
        private static string Name(OperationItem[] operations) => ((DeleteSelectFolderOperation)operations[0]).FolderName;

        [Fact]
        public void UndoAndRedoReplayInReverseAndForwardOrder()
        {
            var history = new HistoryManager(10);
            // With nothing to undo an empty array comes back, not null.
            Assert.Empty(history.UndoOperation());
            history.PushHistory(Item("1"));
            history.PushHistory(Item("2"));

            Assert.Equal("undo 2", Name(history.UndoOperation()));
            Assert.Equal("undo 1", Name(history.UndoOperation()));
            Assert.False(history.CanUndo);
            Assert.Equal("redo 1", Name(history.RedoOperation()));
            Assert.Equal("redo 2", Name(history.RedoOperation()));
            Assert.False(history.CanRedo);
            Assert.True(history.CanUndo);
        }

        [Fact]
        public void TheOldestItemIsDroppedPastTheBound()
        {
            var history = new HistoryManager(2);
            history.PushHistory(Item("1"));
            history.PushHistory(Item("2"));
            // With a bound of 2, the third push drops item 1, so only 3 and 2 can be undone.
            history.PushHistory(Item("3"));

            Assert.Equal("undo 3", Name(history.UndoOperation()));
            Assert.Equal("undo 2", Name(history.UndoOperation()));
            Assert.False(history.CanUndo);
        }

        [Fact]
        public void APushAfterAnUndoDropsWhatCouldBeRedone()
        {
            var history = new HistoryManager(10);
            history.PushHistory(Item("1"));
            history.UndoOperation();
            Assert.True(history.CanRedo);

            // A new push after an undo discards the item that could have been redone.
            history.PushHistory(Item("2"));

            Assert.False(history.CanRedo);
            Assert.Empty(history.RedoOperation());
        }

        [Fact]
        public void ReplaceFilePathReachesStoredOperations()
        {
            var history = new HistoryManager(10);
            var remove = new RemovePhotoOperation(new[] { "/old/a.jpg", "/old/b.jpg" });
            var add = new FileAddOperation(new[] { "/old/a.jpg" });
            history.PushHistory(new HistoryItem(add, remove));

            history.ReplaceFilePath("/old/a.jpg", "/new/a.jpg");

            // Only matching paths change, and the arrays in the stored operations are updated in
            // place.
            Assert.Equal(new[] { "/new/a.jpg", "/old/b.jpg" }, remove.TargetPhotos);
            Assert.Equal(new[] { "/new/a.jpg" }, add.FilePathArray);
        }
    }
}
