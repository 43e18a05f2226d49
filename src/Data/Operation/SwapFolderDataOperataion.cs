using RenvaRen.Data.Folder;

namespace RenvaRen.Data.Operation
{
    /// <summary>
    /// 仕分けフォルダの状態を入れ替える（元に戻す・やり直す用）
    /// </summary>
    class SwapFolderDataOperataion : OperationItem
    {
        public FolderData NewFolderData { get; }

        public FolderData PrevFolderData { get; }

        /// <summary>
        /// 入れ替え時にユーザー定義テンプレートも更新するか
        /// </summary>
        public bool IsUpdateUserFolder { get; }

        public SwapFolderDataOperataion(FolderData newFolderData, FolderData prevFolderData, bool isUpdateUserFolder = false)
        {
            this.NewFolderData = newFolderData;
            this.PrevFolderData = prevFolderData;
            this.IsUpdateUserFolder = isUpdateUserFolder;
        }
    }
}
