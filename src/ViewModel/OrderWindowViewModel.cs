/*
 * Backs a window that lists the photos chosen for an order, shows their count and size, and then
 * runs the order itself. The constructor builds thumbnail folders from the shared RenvaRenManager,
 * subscribes to its thumbnail-size event and starts a background login check. The Order command
 * checks free disk space and then calls OrderBook. OrderBook asks for a login and a book name, and
 * uploads either a zip (digital order) or the first folder's photo files (index order). It then
 * may write a receipt as XPS and convert it to PDF. The host shows every dialog through the
 * delegates and Func properties, and closes the window when RequestCloseWindow is raised.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using RenvaRen.Data;
using RenvaRen.Data.Api;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Image;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Order;
using RenvaRen.Data.Photo;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using RenvaRen.View.Dialog;
using RenvaRen.ViewModel.Main;
using RenvaRen.ViewModel.Main.SelectArea;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace RenvaRen.ViewModel
{
    /// <summary>
    /// Holds one order session. IsDigitalOrder is fixed at construction and picks the digital or
    /// the index path in sizing, uploading and receipt output.
    /// </summary>
    class OrderWindowViewModel : ViewModelBase, IShowDialog
    {
        /// <summary>
        /// Shared manager singleton that supplies the selected folder, the settings and the
        /// thumbnail-size event. It is taken once in the constructor.
        /// </summary>
        private RenvaRenManager mManager;
        /// <summary>
        /// Guards the Order command against a second run while one is in progress. It is a plain
        /// property and raises no change notification.
        /// </summary>
        public bool IsProcessingOrder { get; set; }

        public bool IsDigitalOrder { get; }

        /// <summary>
        /// True only for digital orders, and then only when the folder has attachments or the
        /// preference asks for the attach view. Index orders never show it.
        /// </summary>
        public bool ShowAttachFolder
        {
            get
            {
                if (!IsDigitalOrder)
                {
                    return false;
                }

                if (mManager.Folder.AttachFileList.Any() || PreferenceManager.SharedPreference().ShowAttachFileView)
                {
                    return true;
                }

                return false;
            }
        }

        public string PageTitle { get; set; }

        public string SelectFolderName { get; set; }

        /// <summary>
        /// One entry per folder returned by GetFolderListForOrder, each filled with thumbnails of
        /// that folder's photos. It is built once in the constructor.
        /// </summary>
        public ObservableCollection<SelectFolderViewModel> Folders { get; private set; }
        public int TotalPics { get; set; }
        public double TotalSize { get; set; }
        /// <summary>
        /// Display labels in Large, Medium, Small order, matching the three image-size commands.
        /// </summary>
        public List<string> ImageSizeList { get; set; }


        #region SelectFolderListBoxMinHeight
        public const string SelectFolderListBoxMinHeightPropertyName = "SelectFolderListBoxMinHeight";
        private int _selectFolderListBoxMinHeight;
        /// <summary>
        /// Raises a change only when the value differs. SetThumbnailImageSize sets it to the image
        /// size plus 60.
        /// </summary>
        public int SelectFolderListBoxMinHeight
        {
            get
            {
                return _selectFolderListBoxMinHeight;
            }
            set
            {
                if (_selectFolderListBoxMinHeight == value)
                {
                    return;
                }
                _selectFolderListBoxMinHeight = value;
                RaisePropertyChanged(SelectFolderListBoxMinHeightPropertyName);
            }
        }
        #endregion

        #region SelectFolderListBoxHeight
        public const string SelectFolderListBoxHeightPropertyName = "SelectFolderListBoxHeight";
		private int _selectFolderListBoxHeight;
        /// <summary>
        /// Set alongside SelectFolderListBoxMinHeight to the same value whenever the thumbnail size
        /// changes.
        /// </summary>
        public int SelectFolderListBoxHeight
        {
            get
            {
                return _selectFolderListBoxHeight;
            }
            set
            {
                if (_selectFolderListBoxHeight == value)
                {
                    return;
                }
                _selectFolderListBoxHeight = value;
                RaisePropertyChanged(SelectFolderListBoxHeightPropertyName);
            }
        }
        #endregion

        #region UserLoginID
        string _UserLoginID = null;
        /// <summary>
        /// Null means no logged-in user is shown. UpdateApiStatus fills it after a successful
        /// background auth, and the logout command clears it.
        /// </summary>
        public string UserLoginID
        {
            get { return _UserLoginID; }
            set
            {
                if (_UserLoginID == value)
                {
                    return;
                }
                _UserLoginID = value;
                RaisePropertyChanged("UserLoginID");
            }
        }
        #endregion

        #region SelectImageSizeType
        /// <summary>
        /// Read straight from the manager's settings with no backing field. SetThumbnailImageSize
        /// raises the change for it by name.
        /// </summary>
        public eThumbnailSize SelectImageSizeType
        {
            get
            {
                return mManager.Setting.OrderWindowImageSize;
            }
        }
        #endregion

        /// <summary>
        /// Lists each attachment path with whether the file exists, copied once in the constructor.
        /// </summary>
        public AttachFileViewModel AttachFileData { get; }

        #region CancelCommand
        ICommand _cancel = null;
        /// <summary>
        /// Lazily created on first read and cached, so bindings always get the same command
        /// instance.
        /// </summary>
        public ICommand Cancel
        {
            get
            {
                return _cancel ?? (_cancel = CreateCommand(_ =>
                {
                    OnRequestCloseWindow();
                }));
            }
        }
        #endregion

        #region OrderCommand
        ICommand _order = null;
        /// <summary>
        /// The disk-space check runs before the IsProcessingOrder guard, so a second click during
        /// an order can still show the no-space message.
        /// </summary>
        public ICommand Order
        {
            get
            {
                return _order ?? (_order = CreateCommand(async _ =>
                {
                    // Free space is measured on the drive holding the temp folder, the drive where
                    // the order zip is built and where the receipt's temp XPS is written.
                    var freeSpace = (new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetTempPath()))).AvailableFreeSpace;
                    var orderSize = GetTotalOrderSizeInBytes();

                    // Digital orders need 1.2 times the order size. For example, 500 MiB of photos
                    // and attachments needs 600 MiB free. Index orders always need a fixed 1 GiB
                    // (1,073,741,824 bytes).
                    var requiredSpace = IsDigitalOrder ? (long)(orderSize * 1.2) : (long)(Math.Pow(1024, 3));

                    if (freeSpace < requiredSpace)
                    {
                        ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_NO_FREE_SPACE"));
                        return;
                    }

                    if (IsProcessingOrder)
                    {
                        return;
                    }

                    IsProcessingOrder = true;

                    await OrderBook();

                    IsProcessingOrder = false;
                }));
            }
        }
        #endregion

        /// <summary>
        /// Runs in a fixed order: check files, log in, check again, ask for the book name, check
        /// again, upload, write the receipt, report the result, open the finalize page. Cancelling
        /// the login or the name dialog returns without closing the window. A failed file check
        /// closes it.
        /// </summary>
        private async Task OrderBook()
        {
            // データ整合性チェック
            if (mManager.CheckSelectedFileExists(this, true) == false)
            {
                OnRequestCloseWindow();
                return;
            }

            // マイページへのログイン
            PreferenceManager pref = PreferenceManager.SharedPreference();
            // Prefills the dialog with the stored user ID and hash. A null result, which also
            // comes back when no login delegate is set, is treated like a failed login.
            MyPageLoginInfo loginInfo = RequestShowMyPageLoginDialog(pref.AuthUserID, pref.AuthPassHashed, pref.SaveAuthPassword);
            if (loginInfo == null || loginInfo.Response.AuthSuccess == false)
            {
                return;
            }

            pref.AuthUserID = loginInfo.UserID;
            // The hashed password is kept only when the user chose to store it. Otherwise the
            // stored hash is cleared.
            pref.AuthPassHashed = (loginInfo.StorePassword ? loginInfo.HashedPassword : null);
            pref.SaveAuthPassword = loginInfo.StorePassword;
            pref.Save();

            // データ整合性チェック
            if (mManager.CheckSelectedFileExists(this, true) == false)
            {
                OnRequestCloseWindow();
                return;
            }

            // 作品名入力
            var bookName = RequestShowBookNameDialog();
            // A null name means the dialog was cancelled or no delegate is set, and the order
            // stops there.
            if (bookName == null)
            {
                return;
            }

            // データ整合性チェック
			if (mManager.CheckSelectedFileExists(this, true) == false)
			{
                OnRequestCloseWindow();
                return;
            }

            // Taken once so the receipt's file name and its contents carry the same order time.
            var readyDate = DateTime.Now;

            UploadResponse response;
            bool uploadSuccess;

            if (IsDigitalOrder)
            {
                RenvaRen.Util.OrderZipArchiver archiver = new RenvaRen.Util.OrderZipArchiver();
                ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_ORDER_ZIP_COMPRESSING"), false);

                // 圧縮ファイルの作成
                try
                {
                    // Removes any zip left from an earlier run before building a new one.
                    archiver.DeleteOrderZip();
                    await archiver.CreateOrderZipForDigital(mManager.Folder, UpdateProgressDialog);
                }
                catch (Exception ex)
                {
                    CloseProgressDialog();
                    // A TaskCanceledException, raised when the user cancels, gets the cancelled
                    // text. Any other failure gets the compression error. In both cases the window
                    // closes.
                    var errorMessage =
                        (ex is TaskCanceledException ?
                            AppWords.GetString("IDS_MESSAGE_ZIP_ARCHIVE_CANCELLED") :
                            AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_ZIP_COMPRESS"));
                    ShowMessageDialog(errorMessage);
                    OnRequestCloseWindow();
                    return;
                }
                CloseProgressDialog();
                ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_ORDER_DATA_UPLOADING"), false);
                // UpdateProgressDialog is passed as the progress callback. Its return value
                // reports whether the dialog was cancelled.
                response = await VelberelApi.DigiUpload(loginInfo.Response.auth_key, bookName, archiver.ZipFilePath, UpdateProgressDialog);
                uploadSuccess = response.UploadSuccess;
                // The zip is deleted whether or not the upload succeeded.
                archiver.DeleteOrderZip();
                CloseProgressDialog();

                // Becomes true only when both the receipt string and the receipt file step finish
                // without throwing. Exceptions there are swallowed, so the upload result is still
                // reported.
                bool uploaded = false;
                if (uploadSuccess)
                {
                    try
                    {
                        OrderDigitalReceiptFileManager.SharedManager().AppendReceiptString(mManager.Folder, loginInfo.UserID, bookName);

                        await OutputOrderRecieptFileIfNeeds(loginInfo, bookName, readyDate, false);

                        uploaded = true;
                    }
                    catch (Exception ex)
                    {
                        CloseProgressDialog();

                        // With debug logging on, the exception type, message and stack trace are
                        // written to the log file and also shown in a message box.
                        if (App.OutputDebugLog)
                        {
                            string exceptionMessage = ex.GetType().Name + "\r\n" +
                                              "--------------------------\r\n" +
                                              ex.Message + "\r\n" +
                                              "--------------------------\r\n" +
                                              ex.StackTrace;

                            DebugLog.WriteToFile(exceptionMessage);

                            MessageBox.Show(exceptionMessage);
                        }
                    }
                }

                var messageTitles = new Tuple<String, String>("", "");
                // A transport exception takes precedence. Otherwise the server's response value
                // selects the title and message.
                if (response.Exception != null)
                {
                    messageTitles = GetExceptionMessage(response.Exception);
                }
                else
                {
                    messageTitles = VelberelApi.GetDigiUploadResponseMessage(response.value);
                }

                var title = messageTitles.Item1;
                var message = messageTitles.Item2;

                if (uploaded)
                {
                    // Config value 1 adds the saved-to-desktop note and 2 adds the saved-to-folder
                    // note. Any other value adds nothing.
                    switch (ConfigManager.GetIntValue("DIGITAL_RECEIPT_PDF_OUTPUT_ENABLED"))
                    {
                        case 1:
                            message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_UPLOAD_RECEIPT_SAVED_TO_DESKTOP");
                            break;
                        case 2:
                            message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_UPLOAD_RECEIPT_SAVED_TO_FOLDER");
                            break;
                    }
                }
                else if (uploadSuccess)
                {
                    message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_OUPTUT_PDF");
                }

                // 注文完了のアラートを表示
                ShowMessageDialog(message, title);

                if (uploadSuccess)
                {
                    // After a successful upload, the finalize address with the auth key appended
                    // is handed to Process.Start.
                    Process.Start("https://photobook.example/app/customer/api/select/finalize/" + loginInfo.Response.auth_key);
                }
            }
            else
            {
                ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_ORDER_DATA_UPLOADING"), false);
                // Index orders upload only the photo paths of FolderList[0]. Attachments and any
                // other folders are not sent.
                var pics = mManager.Folder.FolderList[0].PhotoList.Select(t => t.FilePath).ToList();
                response = await VelberelApi.IndexUpload(loginInfo.Response.auth_key, bookName, pics, UpdateProgressDialog);
                uploadSuccess = response.UploadSuccess;
                CloseProgressDialog();

                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Upload " + (uploadSuccess ? "Success" : "Failed"));
                }

                bool uploaded = false;
                if (uploadSuccess)
                {
                    try
                    {
                        OrderIndexReceiptFileManager.SharedManager().AppendReceiptString(mManager.Folder, loginInfo.UserID, bookName);

                        await OutputOrderRecieptFileIfNeeds(loginInfo, bookName, readyDate, true);

                        uploaded = true;
                    }
                    catch (Exception ex)
                    {
                        CloseProgressDialog();

                        if (App.OutputDebugLog)
                        {
                            string exceptionMessage = ex.GetType().Name + "\r\n" +
                                              "--------------------------\r\n" +
                                              ex.Message + "\r\n" +
                                              "--------------------------\r\n" +
                                              ex.StackTrace;

                            DebugLog.WriteToFile(exceptionMessage);

                            MessageBox.Show(exceptionMessage);
                        }
                    }
                }

                var messageTitles = new Tuple<String, String>("", "");
                if (response.Exception != null)
                {
                    messageTitles = GetExceptionMessage(response.Exception);
                }
                else
                {
                    // Unlike the digital branch, the failed file path is passed too so the message
                    // can name it.
                    messageTitles = VelberelApi.GetIndexUploadResponseMessage(response.value, response.FailedFilePath);
                }
                var title = messageTitles.Item1;
                var message = messageTitles.Item2;

                if (uploaded)
                {
                    switch (ConfigManager.GetIntValue("INDEXBOOK_RECEIPT_PDF_OUTPUT_ENABLED"))
                    {
                        case 1:
                            message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_UPLOAD_RECEIPT_SAVED_TO_DESKTOP");
                            break;
                        case 2:
                            message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_UPLOAD_RECEIPT_SAVED_TO_FOLDER");
                            break;
                    }
                }
                else if (uploadSuccess)
                {
                    message += System.Environment.NewLine + AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_OUPTUT_PDF");
                }

                // 注文完了のアラートを表示
                ShowMessageDialog(message, title);

                if (uploadSuccess)
                {
                    Process.Start("https://photobook.example/app/customer/api/select/finalize/" + loginInfo.Response.auth_key);
                }
            }

            // Reached after either upload branch, whether it succeeded or not.
            OnRequestCloseWindow();
        }

        /// <summary>
        /// Maps an upload exception to a title and message. The title is the common error text
        /// except for cancellation. Because &amp;&amp; binds tighter than ||, the first test means
        /// IOException, or a WebException with ReceiveFailure or ConnectFailure.
        /// </summary>
        private static Tuple<String, String> GetExceptionMessage(Exception e)
        {
            String title = AppWords.GetString("IDS_COMMON_ERROR");
            String message;

            if (e is IOException || e is WebException &&  (((WebException)e).Status == WebExceptionStatus.ReceiveFailure || ((WebException)e).Status == WebExceptionStatus.ConnectFailure))
            {
                message = AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_UPLOAD_SOCKET_EXCEPTION");
            }
            else if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ProtocolError)
            {
                // A ProtocolError status gets the server-timeout text.
                message = AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_UPLOAD_SERVER_TIMEOUT_EXCEPTION");
            }
            else if (e is WebException && (((WebException)e).Status == WebExceptionStatus.RequestCanceled || ((WebException)e).Status == WebExceptionStatus.Timeout))
            {
                message = AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_UPLOAD_TIMEOUT_EXCEPTION");
            }
            else if (e is OperationCanceledException)
            {
                // OperationCanceledException also matches TaskCanceledException, which derives
                // from it. Cancellation uses the application name as the title, not the error
                // title.
                title = Application.Current.Resources["AppSystemName"] as string;
                message = AppWords.GetString("IDS_MESSAGE_UPLOAD_CANCELLED");
            }
            else
            {
                // Any other exception inserts "TypeName: message" into the generic upload error
                // format.
                message = String.Format(AppWords.GetString("IDS_MESSAGE_ORDER_ERROR_UPLOAD_EXCEPTION"), e.GetType().Name + ": " + e.Message);
            }

            return new Tuple<String, String>(title, message);
        }

        /// <summary>
        /// Config value 1 writes to the desktop and 2 asks for a folder. Any other value, or a
        /// cancelled folder picker, writes nothing and returns normally, so the caller still counts
        /// the receipt step as done.
        /// </summary>
        private async Task OutputOrderRecieptFileIfNeeds(MyPageLoginInfo loginInfo, string bookName, DateTime orderDate, bool isIndex)
        {
            var outputType = ConfigManager.GetIntValue(isIndex ? "INDEXBOOK_RECEIPT_PDF_OUTPUT_ENABLED" : "DIGITAL_RECEIPT_PDF_OUTPUT_ENABLED");

            string prefix = bookName.GetSanitizedFileName('_');

            // The name is the sanitized book name, the receipt label, an underscore and the order
            // time as yyyyMMdd-HHmmss, with a .pdf extension.
            string fileName = prefix + AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_INFO") + "_" + orderDate.ToString("yyyyMMdd-HHmmss") + ".pdf";

            string receiptOutputPath = null;

            if (outputType == 1)
            {
                receiptOutputPath = System.IO.Path.Combine(
                                        System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                        fileName);
            }
            else if (outputType == 2)
            {
                // The message comes first so the user knows what the folder picker that follows is
                // for.
                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ORDER_SELECT_RECEIPT_FOLDER"));
                var outputFolder = ShowDirectorySelectDialog();
                if (outputFolder != null)
                {
                    receiptOutputPath = System.IO.Path.Combine(
                                         outputFolder,
                                         fileName);
                }
            }

            if (receiptOutputPath != null)
            {
                if (App.OutputDebugLog)
                {
                    DebugLog.WriteToFile("Start output receipt file");
                }

                ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_ORDER_RECEIPT_WRITING"), true);

                // The XPS and PDF work runs inside STATask.Run and is awaited. Progress reaches
                // the dialog through UpdateProgressDialog, which marshals to the dialog's
                // dispatcher.
                await STATask.Run(() =>
                {
                    // Fixed temp path under LocalApplicationData in a folder named after the
                    // executing assembly. A leftover file is deleted first so each receipt starts
                    // clean.
                    string temp = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), System.Reflection.Assembly.GetExecutingAssembly().GetName().Name), "temp.xps");

                    if (System.IO.File.Exists(temp))
                    {
                        System.IO.File.Delete(temp);
                    }

                    RenvaRen.Util.ReceiptXpsPrinter printer = new RenvaRen.Util.ReceiptXpsPrinter(UpdateProgressDialog);

                    printer.OutputReceiptXps(
                        temp,
                        mManager.Folder,
                        loginInfo.UserID,
                        bookName,
                        GetThumbnailImageSize(SelectImageSizeType),
                        orderDate,
                        isIndex);
                    // The printer is disposed before conversion so its work on the XPS file is
                    // finished before the file is read back.
                    printer.Dispose();

                    ConvertXpsToPdf(temp, receiptOutputPath);

                    // Runs after ConvertXpsToPdf has left its using block, so the XPS document is
                    // closed before the temp file is removed.
                    System.IO.File.Delete(temp);
                });

                CloseProgressDialog();

                if (App.OutputDebugLog)
                {
                    RenvaRen.Util.DebugLog.WriteToFile("Finish output receipt file");
                }
            }
        }

        /// <summary>
        /// Rasterizes each page of the XPS file to a PNG bitmap and places it on a PDF page of the
        /// same size, with the page number added at the bottom right.
        /// </summary>
        private void ConvertXpsToPdf(string temp, string receiptOutputPath)
        {
            if (App.OutputDebugLog)
            {
                DebugLog.WriteToFile("Convert to pdf Start");
            }

            using (var xpsDocument = new XpsDocument(temp, FileAccess.Read))
            {
                var paginator = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;

                PdfSharp.Pdf.PdfDocument p_doc = new PdfSharp.Pdf.PdfDocument();

                for (var i = 0; i < paginator.PageCount; i++)
                {
                    // UpdateLayout runs first so ActualWidth and ActualHeight hold measured sizes
                    // before the bitmap is sized from them.
                    var page = paginator.GetPage(i).Visual as FixedPage;

                    page.UpdateLayout();
                    // At 96 DPI one bitmap pixel matches one WPF device-independent unit, so the
                    // bitmap has the page's size in pixels.
                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)page.ActualWidth, (int)page.ActualHeight, 96, 96, PixelFormats.Default);
                    bitmap.Render(page);

                    // Before pages 10, 20, 30 and so on, the pages added so far are saved to the
                    // output file and the document is reopened from it in modify mode. For
                    // example, at i = 9 the first nine pages are written and page ten is then
                    // added to the reopened file.
                    if ((i + 1) % 10 == 0)
                    {
                        p_doc.Save(receiptOutputPath);

                        p_doc.Close();
                        p_doc.Dispose();

                        p_doc = PdfSharp.Pdf.IO.PdfReader.Open(receiptOutputPath, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify);
                    }

                    var p_page = p_doc.AddPage();

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    var pngStream = new MemoryStream();
                    encoder.Save(pngStream);
                    pngStream.Position = 0;
                    using (var p_image = PdfSharp.Drawing.XImage.FromStream(pngStream))
                    {
                        // The PDF page takes the image's size in points, so the bitmap fills it
                        // exactly when drawn at 0,0.
                        p_page.Width = p_image.PointWidth;
                        p_page.Height = p_image.PointHeight;

                        using (var p_grp = PdfSharp.Drawing.XGraphics.FromPdfPage(p_page))
                        {
                            p_grp.DrawImage(p_image, 0, 0);

                            // The rectangle starts 24 points above the bottom and ends 20 points
                            // short of the right edge. With right alignment, the number sits near
                            // the bottom-right corner.
                            PdfSharp.Drawing.XRect p_rect = new PdfSharp.Drawing.XRect(
                                0, (double)p_page.Height - 24, (double)p_page.Width - 20, 50);

                            var p_font = new PdfSharp.Drawing.XFont("Arial", 12.0);

                            PdfSharp.Drawing.Layout.XTextFormatter p_fmt = new PdfSharp.Drawing.Layout.XTextFormatter(p_grp);
                            p_fmt.Alignment = PdfSharp.Drawing.Layout.XParagraphAlignment.Right;

                            // Page numbers are 1-based, so i = 0 prints "1".
                            p_fmt.DrawString((i + 1).ToString(), p_font, PdfSharp.Drawing.XBrushes.Black, p_rect);
                        }
                    }

                    p_page.Close();

                    // Forces a full collection, runs finalizers and collects again after each
                    // page, so the finished page's bitmap and image objects are reclaimed before
                    // the next page is rendered.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    if (App.OutputDebugLog)
                    {
                        DebugLog.WriteToFile("Page number = " + (i + 1));
                    }

                    UpdateProgressDialog(paginator.PageCount, (i + paginator.PageCount) / 2);
                }

                // Writes the remaining pages after the last flush. For fewer than ten pages, this
                // is the only save.
                p_doc.Save(receiptOutputPath);
                p_doc.Close();
                p_doc.Dispose();
            }

            if (App.OutputDebugLog)
            {
                DebugLog.WriteToFile("Convert to pdf Finish");
            }
        }

        #region OrderImageSizeLarge
        ICommand _orderImageSizeLarge = null;
        /// <summary>
        /// Like the Medium and Small commands, this only requests the size change through the
        /// manager.
        /// </summary>
        public ICommand OrderImageSizeLarge
        {
            get
            {
                return _orderImageSizeLarge ?? (_orderImageSizeLarge = CreateCommand(_ =>
                {
                    SetThumbnailSize(ePanelArea.Order, eThumbnailSize.Large);
                }));
            }
        }
        #endregion

        #region OrderImageSizeMedium
        ICommand _orderImageSizeMedium = null;
        public ICommand OrderImageSizeMedium
        {
            get
            {
                return _orderImageSizeMedium ?? (_orderImageSizeMedium = CreateCommand(_ =>
                {
                    SetThumbnailSize(ePanelArea.Order, eThumbnailSize.Medium);
                }));
            }
        }
        #endregion

        #region OrderImageSizeSmall
        ICommand _orderImageSizeSmall = null;
        public ICommand OrderImageSizeSmall
        {
            get
            {
                return _orderImageSizeSmall ?? (_orderImageSizeSmall = CreateCommand(_ =>
                {
                    SetThumbnailSize(ePanelArea.Order, eThumbnailSize.Small);
                }));
            }
        }
        #endregion

        #region MyPageLogoutCommand
        ICommand _myPageLogoutCommand = null;
        public ICommand MyPageLogoutCommand
        {
            get
            {
                return _myPageLogoutCommand ?? (_myPageLogoutCommand = CreateCommand(_ =>
                {
                    // Asks for confirmation with the stored user ID in the text. On OK, clears the
                    // stored ID and hash, saves, and clears UserLoginID so the view shows no
                    // login.
                    var pref = PreferenceManager.SharedPreference();
                    var message = String.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_LOGOUT"), pref.AuthUserID);
                    if (!ShowConfirmDialog(message))
                    {
                        return;
                    }
                    pref.AuthUserID = "";
                    pref.AuthPassHashed = "";
                    pref.Save();
                    UserLoginID = null;
                }));
            }
        }
        #endregion

        #region IShowDialog

        public bool ShowConfirmDialog(string message)
        {
            var _dlg = new OkCancelDialog();
            _dlg.Message = message;
            RequestShowDialog(_dlg);
            return _dlg.DialogResult.Value;
        }

        public bool ShowConfirmDialog(string message, string okText = null, string cancelText = null)
        {
            var _dlg = new OkCancelDialog();
            _dlg.Message = message;
            if (!string.IsNullOrWhiteSpace(okText))
            {
                _dlg.OkText = okText;
            }

            if (!string.IsNullOrWhiteSpace(cancelText))
            {
                _dlg.CancelText = cancelText;
            }

            RequestShowDialog(_dlg);
            return _dlg.DialogResult.Value;
        }

        public void ShowMessageDialog(string message)
        {
            ShowMessageDialog(message, null);
        }

        /// <summary>
        /// Shown modally with no Cancel button. A null title leaves the dialog's own title in
        /// place.
        /// </summary>
        public void ShowMessageDialog(string message, String title)
        {
            var _dlg = new OkCancelDialog();
            _dlg.Message = message;
            _dlg.ShowCancel = false;
            if (title != null)
            {
                _dlg.Title = title;
            }
            RequestShowDialog(_dlg);
        }

        /// <summary>
        /// The one progress dialog this view model tracks. A new ShowProgressDialog replaces it.
        /// </summary>
        private LoadingImageDialog progressDialog = null;

        /// <summary>
        /// Any dialog already shown is closed first, with GuardDialogClose cleared before Close.
        /// The new dialog then opens modeless, so the awaited work keeps running.
        /// </summary>
        public void ShowProgressDialog(String message, bool guardDialogClose)
        {
            if (progressDialog != null)
            {
                progressDialog.GuardDialogClose = false;
                progressDialog.Close();
            }

            progressDialog = new LoadingImageDialog();

            progressDialog.GuardDialogClose = guardDialogClose;
            progressDialog.Message = message;

            RequestShowModelessDialog(progressDialog);
        }

        public void SetProgressDialogToIndeterminate()
        {
            if (progressDialog != null)
            {
                progressDialog.Dispatcher.Invoke(() =>
                {
                    progressDialog.IsIndeterminate = true;
                });
            }
        }

        /// <summary>
        /// Used as the progress callback for zipping, uploading and receipt writing. It may be
        /// called off the UI thread, so the values are set through the dialog's dispatcher. It
        /// returns the dialog's Cancelled flag, or false when no dialog exists.
        /// </summary>
        public bool UpdateProgressDialog(long total, long current)
        {
            if (progressDialog != null)
            {
                progressDialog.Dispatcher.Invoke(() =>
                {
                    progressDialog.Total = total;
                    progressDialog.Current = current;
                });
            }
            return (progressDialog != null) ? progressDialog.Cancelled : false;
        }

        /// <summary>
        /// Clears GuardDialogClose before Close, the same order ShowProgressDialog uses when
        /// replacing a dialog.
        /// </summary>
        public void CloseProgressDialog()
        {
            if (progressDialog != null)
            {
                progressDialog.GuardDialogClose = false;
                if (progressDialog != null)
                {
                    progressDialog.Close();
                }
            }
        }

        /// <summary>
        /// Returns null when the picker is cancelled or gives a blank path, and the chosen folder
        /// path otherwise.
        /// </summary>
        public string ShowDirectorySelectDialog()
        {
            var _dlg = new CommonOpenFileDialog();
            _dlg.IsFolderPicker = true;
            _dlg.EnsureReadOnly = false;
            _dlg.AllowNonFileSystemItems = false;
            if (_dlg.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(_dlg.FileName))
            {
                return null;
            }
            return _dlg.FileName;
        }

        public string ShowFileSelectDialog(string filePath, FileSelectDialogType type)
        {
            return null;
        }

        public void ShowCustomDialog(Window dialog)
        {
            RequestShowDialog(dialog);
        }

        public bool IsDialogOpen { get; set; }

        /// <summary>
        /// Assigned by the host. When a Func is unset, the Request methods below show nothing.
        /// </summary>
        public Func<Window, bool> ShowDialogFunc { get; set; }
        public Action<Window> ShowModelessDialogFunc { get; set; }

        private void RequestShowDialog(Window dialog)
        {
            ShowDialogFunc?.Invoke(dialog);
        }

        private void RequestShowModelessDialog(Window dialog)
        {
            ShowModelessDialogFunc?.Invoke(dialog);
        }

        #endregion

        /// <summary>
        /// Raised to ask the host to close the window. It is silently skipped when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler RequestCloseWindow;
        void OnRequestCloseWindow()
        {
            if (RequestCloseWindow == null)
            {
                return;
            }
            RequestCloseWindow(this, new EventArgs());
        }

        /// <summary>
        /// Host-supplied dialogs for login and the book name. When a delegate is unset, the
        /// matching Request method returns null, which OrderBook treats as a cancel.
        /// </summary>
        internal delegate MyPageLoginInfo ShowLoginDialogDelegate(string userID, string hashedPass, bool storePassword);
        internal ShowLoginDialogDelegate ShowMyPageLoginDialog;

        private MyPageLoginInfo RequestShowMyPageLoginDialog(string userID, string hashedPass, bool storePassword)
        {
            return ShowMyPageLoginDialog?.Invoke(userID, hashedPass, storePassword);
        }

        internal delegate String ShowBookNameDialogDelegate();
        internal ShowBookNameDialogDelegate ShowBookNameDialog;

        private String RequestShowBookNameDialog()
        {
            return ShowBookNameDialog?.Invoke();
        }

        /// <summary>
        /// Builds the folder list, applies the saved thumbnail size, computes the totals and lists
        /// attachments. It then subscribes to the manager and starts the login check, which
        /// finishes later.
        /// </summary>
        public OrderWindowViewModel(bool isDigitalOrder)
        {
            IsDigitalOrder = isDigitalOrder;

            mManager = RenvaRenManager.SharedManager();

            PageTitle = isDigitalOrder ?
                AppWords.GetString("IDS_ORDER_WINDOW_TITLE_MYPAGE") :
                AppWords.GetString("IDS_ORDER_WINDOW_TITLE_INDEXBOOK");

            ImageSizeList = new List<string>();
            ImageSizeList.Add(AppWords.GetString("IDS_MENU_SETTING_SORTINGSIZE_LARGE"));
            ImageSizeList.Add(AppWords.GetString("IDS_MENU_SETTING_SORTINGSIZE_MEDIUM"));
            ImageSizeList.Add(AppWords.GetString("IDS_MENU_SETTING_SORTINGSIZE_SMALL"));

            // Folders
            SelectFolderName = mManager.Folder.Name;

            // The flag is passed through, so the folders offered depend on the order type.
            FolderItem[] allSelectableFolders = mManager.Folder.GetFolderListForOrder(isDigitalOrder);

            Folders = new ObservableCollection<SelectFolderViewModel>();
            foreach (FolderItem item in allSelectableFolders)
            {
                var folder = new SelectFolderViewModel(null)
                {
                    Name = item.Name,
                };

                // 納品データのみ高さを固定
                if (mManager.Folder.IsIndexFolder)
                {
                    folder.ListBoxHeight = 330.0;
                }

                foreach (PhotoData pd in item.PhotoList)
                {
                    folder.Thumbnails.Add(new ThumbnailImageViewModel(pd, null));
                }
                Folders.Add(folder);
            }

            // Image Size
            SetThumbnailImageSize(mManager.Setting.OrderWindowImageSize);

            // Total
            TotalPics = Folders.Sum(t => t.Thumbnails.Count);

            Int64 totalOrderSizeInByte = GetTotalOrderSizeInBytes();
            // Bytes become MiB rounded up to one decimal place. For example, 1,100,000 bytes is
            // 1.049 MiB, and 10.49 rounds up to 11, giving 1.1.
            TotalSize = Math.Ceiling((totalOrderSizeInByte) / (double)(1024 * 1024) * 10) / 10;

            AttachFileData = new AttachFileViewModel(null);
            foreach (var attachFile in mManager.Folder.AttachFileList)
            {
                AttachFileData.AttachFileNames.Add(
                    new AttachFileItem(attachFile.FilePath, attachFile.FileExists));
            }

            // Subscribes to the shared manager. RemoveEventHandler must be called when the window
            // closes, or the manager keeps this view model referenced and keeps updating it.
            AddEventHandler();

            IsProcessingOrder = false;

            // An async void call that is not awaited: the constructor returns before the API and
            // auth checks finish, and UserLoginID changes later through property change.
            UpdateApiStatus();
        }

        #region methods

        private void AddEventHandler()
        {
            mManager.DidChangeThumbnailSize += Manager_DidChangeThumbnailSize;
        }

        internal void RemoveEventHandler()
        {
            mManager.DidChangeThumbnailSize -= Manager_DidChangeThumbnailSize;
        }

        private void Manager_DidChangeThumbnailSize(object sender, RenvaRenManager.OperationEventArgs args)
        {
            SetThumbnailImageSize(mManager.Setting.OrderWindowImageSize);
        }

        /// <summary>
        /// Does not resize directly. The new size is applied in Manager_DidChangeThumbnailSize when
        /// the manager raises DidChangeThumbnailSize.
        /// </summary>
        private void SetThumbnailSize(ePanelArea area, eThumbnailSize size)
        {
            SetThumbnailSizeOperation operation = new SetThumbnailSizeOperation(area, size);
            mManager.DoOperation(operation, true, false);
        }

        /// <summary>
        /// Derives list and item sizes from the configured pixel size. For example, a size of 100
        /// gives list heights of 160, item width 120 and item height 144. The values are written to
        /// application-wide resources that the view's templates read.
        /// </summary>
        private void SetThumbnailImageSize(eThumbnailSize thumbnailSize)
        {
            int imgSize = GetThumbnailImageSize(thumbnailSize);

            SelectFolderListBoxMinHeight = imgSize + 60;
            SelectFolderListBoxHeight = imgSize + 60;

            int itemWidth = imgSize + 20;
            int itemHeight = imgSize + 44;

			Application.Current.Resources["OrderWindowThumbnailImageSize"] = (double)imgSize;
			Application.Current.Resources["OrderWindowThumbnailItemWidth"] = (double)itemWidth;
            Application.Current.Resources["OrderWindowThumbnailItemHeight"] = (double)itemHeight;
            RaisePropertyChanged("SelectImageSizeType");
        }

        /// <summary>
        /// Reads the pixel size for the enum value from config. A value outside the three cases
        /// returns 0.
        /// </summary>
        private static int GetThumbnailImageSize(eThumbnailSize thumbnailSize)
        {
            int imgSize = 0;
            switch (thumbnailSize)
            {
                case eThumbnailSize.Large:
                    imgSize = ConfigManager.GetIntValue("SORTING_IMAGE_SIZE_LARGE");
                    break;

                case eThumbnailSize.Medium:
                    imgSize = ConfigManager.GetIntValue("SORTING_IMAGE_SIZE_MEDIUM");
                    break;

                case eThumbnailSize.Small:
                    imgSize = ConfigManager.GetIntValue("SORTING_IMAGE_SIZE_SMALL");
                    break;
            }
            return imgSize;
        }

        /// <summary>
        /// Clears the shown login when the API check fails. It then tries auth with the stored ID
        /// and hash, and shows the stored ID only if auth succeeds.
        /// </summary>
        private async void UpdateApiStatus()
        {
            // ログイン状態を確認
            var isApiAvailable = await VelberelApi.IsApiAvailable();
            if (!isApiAvailable)
            {
                UserLoginID = null;
            }

            PreferenceManager pref = PreferenceManager.SharedPreference();

            var authResult = await VelberelApi.Auth(pref.AuthUserID, pref.AuthPassHashed);
            if (authResult.AuthSuccess)
            {
                UserLoginID = pref.AuthUserID;
            }
        }

        /// <summary>
        /// Sums each photo's file size from the image data cache across all folders. Photos with no
        /// cached data add nothing. Attachments are added only for digital orders.
        /// </summary>
        private Int64 GetTotalOrderSizeInBytes()
        {
            var imageDataManager = ImageDataManager.SharedManager();
            Int64 totalOrderSizeInByte =
                mManager.Folder.FolderList.SelectMany(t => t.PhotoList).Sum(t => imageDataManager.GetImageData(t.FilePath)?.FileSizeInBytes) ?? 0;

            var attachSize = IsDigitalOrder ? mManager.Folder.AttachFileList.Sum(t => t.FileSizeInBytes) : 0;

            return totalOrderSizeInByte + attachSize;
        }


        #endregion
    }

}
