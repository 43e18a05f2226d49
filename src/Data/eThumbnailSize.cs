namespace RenvaRen.Data
{
    /// <summary>
    /// サムネイルサイズを表す値.
    /// </summary>
    internal enum eThumbnailSize
    {
        /// <summary>
        /// 大.
        /// </summary>
        Large = 1,

        /// <summary>
        /// 中.
        /// </summary>
        Medium,

        /// <summary>
        /// 小.
        /// </summary>
        Small
    }
}
