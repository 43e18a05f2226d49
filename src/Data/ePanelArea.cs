namespace RenvaRen.Data
{
    /// <summary>
    /// メインウィンドウのパネルのエリアを表す値.
    /// </summary>
    internal enum ePanelArea
    {
        /// <summary>
        /// プレビューエリア.
        /// </summary>
        Preview,

        /// <summary>
        /// セレクトエリア.
        /// </summary>
        Select,

        /// <summary>
        /// サムネイルエリア.
        /// </summary>
        Thumbnail,

        /// <summary>
        /// オーダーエリア.
        /// </summary>
        Order
    }
}
