namespace RenvaRen.Data
{
    /// <summary>
    /// カラーラベルの種類を表す値.
    /// </summary>
    internal enum eColorLabel
    {
        /// <summary>
        /// 赤.
        /// </summary>
        Red = 1,

        /// <summary>
        /// 黄色.
        /// </summary>
        Yellow,

        /// <summary>
        /// 緑.
        /// </summary>
        Green,

        /// <summary>
        /// 青.
        /// </summary>
        Blue,

        /// <summary>
        /// 無し.
        /// </summary>
        None,
    }
}
