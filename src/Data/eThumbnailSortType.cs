/*
 * Keys that thumbnails can be sorted by, numbered from 1 in the order declared.
 */
namespace RenvaRen.Data
{
    /// <summary>
    /// サムネイルのソート種類を表す値.
    /// </summary>
    internal enum eThumbnailSortType
    {
        FileName = 1,
        ShootingDate,
        UpdateDate,
        Label,
        Rating,
        SortedFolder,
    }
}
