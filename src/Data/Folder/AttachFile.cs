/*
 * Holds an attachment's path, together with whether the file exists and its size as of the last
 * refresh; both are read once in the constructor and again on each Update.
 */
using System.IO;

namespace RenvaRen.Data.Folder
{
    /// <summary>
    /// 添付ファイル（存在とサイズはUpdateで取り直す）
    /// </summary>
    internal class AttachFile
    {
        public AttachFile(string filePath)
        {
            this.FilePath = filePath;
            this.Update();
        }

        public string FilePath { get; private set; }

        public string FileName => Path.GetFileName(this.FilePath);

        public bool FileExists { get; private set; }

        public long FileSizeInBytes { get; private set; }

        /// <summary>
        /// Integer division truncates: 1,500,000 bytes gives 1464 and shows "1,464 KB", and any
        /// file under 1024 bytes shows "0 KB".
        /// </summary>
        public string FormattedFileSize => string.Format("{0:#,0} KB", this.FileSizeInBytes / 1024);

        /// <summary>
        /// Only the path changes; FileExists and the size keep their old values until Update is
        /// called.
        /// </summary>
        public void ChangeFilePath(string filePath)
        {
            this.FilePath = filePath;
        }

        public void Update()
        {
            var info = new FileInfo(this.FilePath);
            this.FileExists = info.Exists;
            this.FileSizeInBytes = info.Exists ? info.Length : 0;
        }
    }
}
