/*
 * Result containers for adding images and for rechecking loaded ones; every array starts empty, so
 * callers can read a count without a null check.
 */
namespace RenvaRen.Data.Image
{
    /// <summary>
    /// 画像追加の結果
    /// </summary>
    internal class AddImageResultData
    {
        public string[] AddFileNames { get; set; } = new string[0];

        public string[] FailedFileNames { get; set; } = new string[0];

        public string[] ExistFileNames { get; set; } = new string[0];

        /// <summary>
        /// 読み込み上限に達したか
        /// </summary>
        public bool LimitReached { get; set; }
    }

    /// <summary>
    /// 読み込み済み画像の再確認の結果
    /// </summary>
    internal class RefreshImageResultData
    {
        public string[] NotFoundFileNames { get; set; } = new string[0];

        public string[] InvalidFileNames { get; set; } = new string[0];
    }
}
