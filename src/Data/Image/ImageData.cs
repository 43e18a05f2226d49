/*
 * Loads one image file's size, pixel dimensions, EXIF orientation, shooting date and a small
 * oriented thumbnail, and keeps the file's write time and length so a later change can be
 * detected. Update reads everything first and assigns the properties only after the thumbnail
 * succeeds. The static loader reads the file into memory, decodes it reduced along its longer
 * side, applies the EXIF rotation or flip, and freezes the result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RenvaRen.Data.Image
{
    /// <summary>
    /// 読み込んだ画像の情報とサムネイル
    /// </summary>
    internal class ImageData
    {
        /// <summary>
        /// サムネイルの長辺の大きさ
        /// </summary>
        private const int THUMBNAIL_SIZE = 320;

        private readonly string mFilePath;

        /// <summary>
        /// 撮影日時（不明な場合はDateTime.MinValue）
        /// </summary>
        public DateTime ShootDate { get; private set; }

        public DateTime UpdateDate { get; private set; }

        public long FileSizeInBytes { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int ExifOrientation { get; private set; }

        public BitmapSource Thumbnail { get; private set; }

        /// <summary>
        /// コンストラクタ（情報はUpdateで読み込む）
        /// </summary>
        public ImageData(string filePath)
        {
            this.mFilePath = filePath;
        }

        /// <summary>
        /// 読み込み後にファイルが変更されたか
        /// </summary>
        public bool IsUpdated()
        {
            var info = new FileInfo(this.mFilePath);
            // A missing file reports false, not true, so callers must check existence separately;
            // otherwise any change to the write time or the length counts as an update.
            return info.Exists && (info.LastWriteTime != this.UpdateDate || info.Length != this.FileSizeInBytes);
        }

        /// <summary>
        /// ファイルから情報を読み直す（画像として読めない場合はfalseを返し、前の情報を残す）
        /// </summary>
        public bool Update()
        {
            try
            {
                var info = new FileInfo(this.mFilePath);
                // Reading the bytes into memory releases the file at once, and DelayCreation lets
                // metadata and pixel size be read without decoding the full image.
                var frame = BitmapFrame.Create(new MemoryStream(File.ReadAllBytes(this.mFilePath)), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                var metadata = frame.Metadata as BitmapMetadata;
                // A missing orientation tag, or a failed query, defaults to 1, which applies no
                // transform.
                int orientation = Convert.ToInt32(QueryMetadata(metadata, "/app1/ifd/{ushort=274}") ?? 1);
                var thumbnail = GetBitmapDataFromPath(this.mFilePath, THUMBNAIL_SIZE, orientation);
                // Returning before any property is set keeps the earlier values intact when the
                // file can no longer be decoded.
                if (thumbnail == null)
                {
                    return false;
                }

                // These are the stored pixel dimensions before orientation, so for orientation 6
                // or 8 the width and height are not swapped.
                this.Width = frame.PixelWidth;
                this.Height = frame.PixelHeight;
                this.ExifOrientation = orientation;
                // The EXIF original-date text must match "yyyy:MM:dd HH:mm:ss" exactly; anything
                // else, or no tag at all, gives DateTime.MinValue.
                this.ShootDate = DateTime.TryParseExact(QueryMetadata(metadata, "/app1/ifd/exif/{ushort=36867}") as string, "yyyy:MM:dd HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : DateTime.MinValue;
                this.Thumbnail = thumbnail;
                this.UpdateDate = info.LastWriteTime;
                this.FileSizeInBytes = info.Length;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Some formats throw when queried for a path they do not contain, so any exception is
        /// treated the same as an absent value.
        /// </summary>
        private static object QueryMetadata(BitmapMetadata metadata, string query)
        {
            try
            {
                return metadata?.GetQuery(query);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 長辺をmaxSize以下に縮小し、EXIFの向きを反映した画像を読み込む（失敗時はnull）
        /// </summary>
        public static BitmapSource GetBitmapDataFromPath(string path, int maxSize, int exifOrientation)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                var frame = BitmapFrame.Create(new MemoryStream(bytes), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes fully at EndInit, so the stream is no longer needed afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                image.StreamSource = new MemoryStream(bytes);
                // Only the longer side is set, so WPF keeps the aspect ratio: a 4000×3000 image
                // with maxSize 320 decodes to 320×240, and a 200×100 image stays 200×100 because
                // of Math.Min; a square uses the width.
                if (frame.PixelWidth >= frame.PixelHeight)
                {
                    image.DecodePixelWidth = Math.Min(maxSize, frame.PixelWidth);
                }
                else
                {
                    image.DecodePixelHeight = Math.Min(maxSize, frame.PixelHeight);
                }
                image.EndInit();

                // EXIF向き: 2,4,5,7は左右反転を伴う。3=180度、6,7=右90度、5,8=左90度（反転の後）
                var transform = new TransformGroup();
                // The flip is added first and the rotation second, so the flip is applied before
                // the turn.
                if (exifOrientation == 2 || exifOrientation == 4 || exifOrientation == 5 || exifOrientation == 7)
                {
                    transform.Children.Add(new ScaleTransform(-1, 1));
                }
                switch (exifOrientation)
                {
                    case 3: case 4: transform.Children.Add(new RotateTransform(180)); break;
                    // Continuing the example, orientation 6 turns the 320×240 thumbnail into
                    // 240×320.
                    case 6: case 7: transform.Children.Add(new RotateTransform(90)); break;
                    case 5: case 8: transform.Children.Add(new RotateTransform(270)); break;
                }

                // With no transform (orientation 1 or any unlisted value), the decoded image is
                // returned as it is.
                BitmapSource result = transform.Children.Count == 0 ? (BitmapSource)image : new TransformedBitmap(image, transform);
                // Freezing makes the bitmap usable on threads other than the one that created it.
                result.Freeze();
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
