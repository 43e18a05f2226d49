/*
 * Ascending or descending order for thumbnails, numbered from 1.
 */
namespace RenvaRen.Data
{
    /// <summary>
    /// サムネイルのソート順を表す値.
    /// </summary>
    internal enum eThumbnailSortOrder
    {
        Asc = 1,
        Desc = 2,
    }
}
