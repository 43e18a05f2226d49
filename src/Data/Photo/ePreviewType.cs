namespace RenvaRen.Data.Photo
{
    /// <summary>
    /// プレビュー表示の種類を表す値.
    /// </summary>
    internal enum ePreviewType
    {
        /// <summary>
        /// 単ページ.
        /// </summary>
        Single,

        /// <summary>
        /// 横見開き2ページ.
        /// </summary>
        Horizontal_2,

        /// <summary>
        /// 横見開き3ページ.
        /// </summary>
        Horizontal_3,

        /// <summary>
        /// 縦見開き2ページ.
        /// </summary>
        Vertical_2,

        /// <summary>
        /// 縦見開き3ページ.
        /// </summary>
        Vertical_3,

        /// <summary>
        /// 4分割.
        /// </summary>
        Square_4,
    }
}
