namespace RenvaRen.Data
{
    /// <summary>
    /// メインウィンドウのパネルの種類を表す値.
    /// </summary>
    internal enum ePanelType
    {
        /// <summary>
        /// プレビューパネル.
        /// </summary>
        PreviewPanel,

        /// <summary>
        /// セレクトフォルダパネル.
        /// </summary>
        SelectFolderPanel,

        /// <summary>
        /// サムネイルパネル.
        /// </summary>
        ThumbnailPanel,
    }
}
