/*
 * Builds a plain-text receipt for an order and appends it to a log file through the shared log
 * base class. One instance is created in a static field and reached through SharedManager.
 * AppendReceiptString writes the header fields, then walks each sub-folder and its photos, looking
 * up each photo's file size through the image data manager. It then lists the attached files and
 * the book name, and hands the whole block to AppendLog in one call. The overrides give the file
 * name from the word resources, the directory and storage term from configuration, and a fixed on
 * switch.
 */
using System;
using System.Linq;
using System.Text;
using RenvaRen.Data.Folder;
using RenvaRen.Properties;
using RenvaRen.Data.Image;
using RenvaRen.Util;

namespace RenvaRen.Manager
{
    class OrderDigitalReceiptFileManager : LogFileManagerBase
    {
        // -------
        // メンバ
        // -------
        private static OrderDigitalReceiptFileManager sManager = new OrderDigitalReceiptFileManager();

        // ---------------
        // メソッド
        // ---------------
        private OrderDigitalReceiptFileManager()
        {
            
        }

        public static OrderDigitalReceiptFileManager SharedManager()
        {
            return sManager;
        }

        public void AppendReceiptString(FolderData folder, string loginUser, string bookName)
        {
            StringBuilder sb = new StringBuilder();
            ImageDataManager imgMgr = ImageDataManager.SharedManager();
            // The dashed rule opens every receipt, so receipts appended one after another stay
            // visibly apart in the same file.
            sb.AppendLine("-----------------------------------------------------------------");
            // The order date is the local clock at the moment the text is built, not when the
            // order was made elsewhere.
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_DATE"), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_LOGIN_USER"), loginUser));
            sb.AppendLine(string.Format("■{0}:{1}", AppWords.GetString("IDS_ORDER_RECEIPT_SELECT_FOLDER_NAME"), folder.Name));
            sb.AppendLine("■" + AppWords.GetString("IDS_ORDER_RECEIPT_SELECT_FOLDERS"));
            foreach (FolderItem item in folder.FolderList)
            {
                sb.AppendLine(item.Name + ":");
                // A sub-folder with no photos still gets its heading, followed by one placeholder
                // line instead of an empty section.
                if(item.PhotoList.Any())
                {
                    foreach(var photo in item.PhotoList)
                    {
                        ImageData imgData = imgMgr.GetImageData(photo.FilePath);
                        // This stays as the size text when the image manager has no data for the
                        // path, so every photo still gets its line.
                        string strFileSize = "- KB";
                        if(imgData != null)
                        {
                            // Dividing by 1024 gives kilobytes: 2,048,000 bytes prints "2,000 KB".
                            // With the "#,#" pattern a result of zero prints no digits, giving "
                            // KB".
                            strFileSize = string.Format("{0:#,#} KB", imgData.FileSizeInBytes / 1024);
                        }
                        sb.AppendLine(string.Format("  {0} {1}", photo.FilePath, strFileSize));
                    }
                }
                else
                {
                    sb.AppendLine("  " + AppWords.GetString("IDS_ORDER_RECEIPT_NO_FILES"));
                }
            }
            sb.AppendLine(string.Format("■{0}:", AppWords.GetString("IDS_ORDER_RECEIPT_ATTACH_FILE")));
            if(folder.AttachFileList.Any())
            {
                foreach(var attachFile in folder.AttachFileList)
                {      
                    sb.AppendLine(string.Format("  {0} {1}", attachFile.FilePath, attachFile.FormattedFileSize));
                }
            }
            else
            {
                // Unlike the empty sub-folder line, this placeholder is written with no leading
                // indent.
                sb.AppendLine(AppWords.GetString("IDS_ORDER_RECEIPT_NO_FILES"));
            }
            sb.AppendLine("■" + AppWords.GetString("IDS_ORDER_RECEIPT_BOOKNAME"));
            sb.AppendLine("  " + bookName);
            // The receipt goes to AppendLog as one string, so its lines are appended together.
            AppendLog(sb.ToString());
        }

        // -------------
        // オーバーライド
        // -------------
        internal override string GetFileName()
        {            
            return AppWords.GetString("IDS_DIGITAL_RECEIPT_TEXT_FILE_NAME");
        }
        internal override string GetLogDirName()
        {            
            return ConfigManager.GetStringValue("LOG_OUTPUT_PATH");
        }
        internal override bool GetLogOutputEnabled()
        {            
            // Returns true with no configuration check, so receipts are written on every call.
            return true;
        }
        internal override int GetStorageTermYear()
        {            
            // The retention term has its own configuration key, separate from the index-book
            // receipt's key.
            return ConfigManager.GetIntValue("DIGITAL_RECEIPT_TEXT_STORAGE_TERM_YEAR");
        }
    }
}
