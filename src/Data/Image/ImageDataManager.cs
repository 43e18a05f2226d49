/*
 * A process-wide registry of loaded images keyed by file path, guarded by a lock on the
 * dictionary. Adding decodes the image outside the lock and then stores it, so a later add for the
 * same path replaces the earlier entry. Refreshing works on a snapshot: it drops entries whose
 * files have vanished and reloads changed files, dropping any that no longer decode.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace RenvaRen.Data.Image
{
    /// <summary>
    /// 読み込んだ画像をパスごとに保持する（ワーカースレッドからも呼ばれる）
    /// </summary>
    internal class ImageDataManager
    {
        private static readonly ImageDataManager sManager = new ImageDataManager();

        /// <summary>
        /// Keys use the default ordinal string comparison, so the same path written with different
        /// letter case makes two entries.
        /// </summary>
        private readonly Dictionary<string, ImageData> mImages = new Dictionary<string, ImageData>();

        public enum AddImageResult
        {
            Success,
            InvalidImage,   // ファイルはあるが画像として読めない
            FileNotFound,   // ファイルがない（写真はリンク切れとして残る）
        }

        private ImageDataManager()
        {
        }

        public static ImageDataManager SharedManager()
        {
            return sManager;
        }

        public AddImageResult AddImage(string path)
        {
            // The file check comes first, so a missing file is reported as FileNotFound rather
            // than InvalidImage.
            if (!File.Exists(path))
            {
                return AddImageResult.FileNotFound;
            }

            // Decoding happens before taking the lock, so slow reads do not block other threads
            // using the registry.
            var data = new ImageData(path);
            if (!data.Update())
            {
                return AddImageResult.InvalidImage;
            }

            lock (this.mImages)
            {
                this.mImages[path] = data;
            }
            return AddImageResult.Success;
        }

        /// <summary>
        /// 読み込み済みの画像情報（未読み込みならnull）
        /// </summary>
        public ImageData GetImageData(string path)
        {
            lock (this.mImages)
            {
                // A null path returns null instead of letting TryGetValue throw.
                return path != null && this.mImages.TryGetValue(path, out ImageData data) ? data : null;
            }
        }

        public ImageSource GetThumbnailImage(string path)
        {
            return this.GetImageData(path)?.Thumbnail;
        }

        public void RemoveImage(string path)
        {
            lock (this.mImages)
            {
                this.mImages.Remove(path);
            }
        }

        public void ClearAllImages()
        {
            lock (this.mImages)
            {
                this.mImages.Clear();
            }
        }

        /// <summary>
        /// 読み込み済みの画像を確認し、無くなったものと読めなくなったものを外す
        /// </summary>
        public RefreshImageResultData RefreshImages()
        {
            KeyValuePair<string, ImageData>[] images;
            lock (this.mImages)
            {
                // The snapshot lets the slow file checks and reloads below run without holding the
                // lock.
                images = this.mImages.ToArray();
            }

            var notFound = new List<string>();
            var invalid = new List<string>();
            foreach (var pair in images)
            {
                if (!File.Exists(pair.Key))
                {
                    notFound.Add(pair.Key);
                    this.RemoveImage(pair.Key);
                }
                else if (pair.Value.IsUpdated() && !pair.Value.Update())
                {
                    invalid.Add(pair.Key);
                    this.RemoveImage(pair.Key);
                }
            }

            return new RefreshImageResultData { NotFoundFileNames = notFound.ToArray(), InvalidFileNames = invalid.ToArray() };
        }
    }
}
