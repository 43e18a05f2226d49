/*
 * Builds a ZIP of an order on a background task, at one fixed path in the system temp folder. Each
 * folder's photos go under that folder's sanitized name, and attachment files go under a localized
 * folder name. After each entry is written, the stored progress callback receives the total and
 * saved counts. If it returns true, the save is aborted by throwing TaskCanceledException, which
 * awaiting CreateOrderZipForDigital rethrows. Every archive reuses the same path, so a new build
 * deletes the previous file, and DeleteOrderZip removes it afterwards.
 */
using Ionic.Zip;
using RenvaRen.Data.Folder;
using RenvaRen.Util.Extension;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace RenvaRen.Util
{
    class OrderZipArchiver
    {
        private const string TEMP_ZIP_FILE_NAME = "RenvaRenTempZip.zip";
        /// <summary>
        /// Defaults to the temp folder plus the fixed file name. It is settable, and both creation
        /// and deletion use the current value.
        /// </summary>
        public string ZipFilePath { get; set; }

        /// <summary>
        /// Kept in a field because Zip_SaveProgress is an event handler and cannot receive the
        /// callback as an argument. Each CreateOrderZipForDigital call replaces it.
        /// </summary>
        private Func<long, long, bool> mUpdateProgress;

        public OrderZipArchiver()
        {
            ZipFilePath = Path.Combine(Path.GetTempPath(), TEMP_ZIP_FILE_NAME);
        }

        public async Task CreateOrderZipForDigital(FolderData folderData, Func<long, long, bool> UpdateProgress)
        {
            mUpdateProgress = UpdateProgress;

            await Task.Run(() =>
            {
                // re-create zip file
                File.Delete(ZipFilePath);

                // File.Delete does not throw when the file is absent, so the first build also
                // reaches here. Entry names are stored as UTF-8.
                using (var zip = new ZipFile(ZipFilePath, Encoding.UTF8))
                {
                    // Zip64 extensions are written only when sizes or entry counts exceed the
                    // classic ZIP limits.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                    foreach (var folder in folderData.FolderList)
                    {
                        var folderName = folder.Name.GetSanitizedFolderName();
                        foreach (var fileData in folder.PhotoList)
                        {
                            // The second argument is the directory inside the archive, so each
                            // photo keeps its file name under its folder's sanitized name.
                            zip.AddFile(fileData.FilePath, folderName);
                        }
                    }
                    foreach (var fileData in folderData.AttachFileList)
                    {
                        zip.AddFile(fileData.FilePath, AppWords.GetString("IDS_ORDER_RECEIPT_ATTACH_FILE"));
                    }
                    // Attached just before Save because the progress events are raised while Save
                    // writes entries.
                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(Zip_SaveProgress);
                    zip.Save();
                }
            });
        }

        private void Zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Only the after-write event reports progress. With 3 entries, the callback is called
            // with (3,1), (3,2) and (3,3).
            if(e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                if(mUpdateProgress?.Invoke(e.EntriesTotal, e.EntriesSaved) ?? false)
                {
                    // Thrown from inside Save. It unwinds through the using block, which disposes
                    // the ZipFile, and ends the background task with this exception.
                    throw new TaskCanceledException();
                }
            }
        }

        /// <summary>
        /// Returns false only when deletion throws, for example when the file is in use. A file
        /// that does not exist still returns true.
        /// </summary>
        public bool DeleteOrderZip()
        {
            try
            {
                File.Delete(ZipFilePath);
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
