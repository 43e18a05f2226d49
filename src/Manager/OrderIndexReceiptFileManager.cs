/*
 * Builds a plain-text receipt for an index-book order and appends it to its own log file, in the
 * same way as the digital receipt manager. The photo section differs: photos from every sub-folder
 * go into one flat list, with no sub-folder headings and no placeholder for empty folders. There
 * is no attachments section. The overrides choose a different file name resource and retention
 * key, while sharing the log output path.
 */
using System;
using System.Linq;
using System.Text;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Image;
using RenvaRen.Properties;
using RenvaRen.Util;

namespace RenvaRen.Manager
{
    class OrderIndexReceiptFileManager : LogFileManagerBase
    {
        // -------
        // メンバ
        // -------
        private static OrderIndexReceiptFileManager sManager = new OrderIndexReceiptFileManager();

        // ---------------
        // メソッド
        // ---------------
        private OrderIndexReceiptFileManager()
        {

        }

        public static OrderIndexReceiptFileManager SharedManager()
        {
            return sManager;
        }

        public void AppendReceiptString(FolderData folder, string loginUser, string bookName)
        {
            StringBuilder sb = new StringBuilder();
            ImageDataManager imgMgr = ImageDataManager.SharedManager();
            sb.AppendLine("-----------------------------------------------------------------");
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_DATE"), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_LOGIN_USER"), loginUser));
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_SELECT_FOLDER_NAME"), folder.Name));
            sb.AppendLine("■" + AppWords.GetString("IDS_ORDER_ORDER_DATA"));

            // SelectMany keeps sub-folder order and then photo order within each folder. When no
            // sub-folder has photos, the section is only its heading.
            var photos = folder.FolderList.SelectMany(t => t.PhotoList);
            foreach (var photo in photos)
            {                
                ImageData imgData = imgMgr.GetImageData(photo.FilePath);
                // This is the fallback text for a path the image manager has no data for.
                string strFileSize = "- KB";
                if (imgData != null)
                {
                    // Kilobytes come from bytes / 1024, so 512,000 bytes prints "500 KB". A zero
                    // result prints as " KB".
                    strFileSize = string.Format("{0:#,#} KB", imgData.FileSizeInBytes / 1024);
                }
                sb.AppendLine(string.Format("  {0} {1}", photo.FilePath, strFileSize));
            }
            sb.AppendLine("■" + AppWords.GetString("IDS_ORDER_RECEIPT_BOOKNAME"));
            sb.AppendLine("  " + bookName);
            AppendLog(sb.ToString());
        }

        // -------------
        // オーバーライド
        // -------------
        internal override string GetFileName()
        {
            return AppWords.GetString("IDS_INDEXBOOK_RECEIPT_TEXT_FILE_NAME");
        }
        internal override string GetLogDirName()
        {
            return ConfigManager.GetStringValue("LOG_OUTPUT_PATH");
        }
        internal override bool GetLogOutputEnabled()
        {
            return true;
        }
        internal override int GetStorageTermYear()
        {
            // The retention years come from a key separate from the digital receipt's key.
            return ConfigManager.GetIntValue("INDEXBOOK_RECEIPT_TEXT_STORAGE_TERM_YEAR");
        }
    }
}
