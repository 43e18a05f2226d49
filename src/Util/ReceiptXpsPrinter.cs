/*
 * Builds an order receipt as a WPF FlowDocument, lays it out on A4 pages and writes it into an XPS
 * file, reporting progress through a callback supplied by the caller. OutputReceiptXps picks one
 * of two document builders, fixes the page size and counts the pages. It then writes through
 * CustomPaginator so memory is collected between pages. mPageCount and mPrevPageNumber are reset
 * for each output and read by the progress handler, so one instance should write only one file at
 * a time. Dispose only drops the callback.
 */
using System;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Data.Folder;
using System.Text;
using System.Linq;
using RenvaRen.Data.Image;
using RenvaRen.Data.Photo;

// =============================================
// パッケージ名称：ReceiptXpsPrinter
// 作 成 日    ：2016/09/27
// 記 事       ：印刷時帳票XPS作成クラス
// =============================================
namespace RenvaRen.Util
{
    /// <summary>
    /// XPSデバイスをエミュレートする出力形式を定義します。
    /// </summary>
    internal class ReceiptXpsPrinter : IDisposable
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="UpdateProgress">進捗更新コールバック</param>
        public ReceiptXpsPrinter(Func<long, long, bool> UpdateProgress)
        {
            // The callback is called with the total page count and the current progress while the
            // XPS writer reports progress; it may be null.
            mUpdateProgress = UpdateProgress;
        }
        #endregion


        #region Fields

        /// <summary>
        /// 進捗更新コールバック
        /// </summary>
        private Func<long, long, bool> mUpdateProgress;

        /// <summary>
        /// ページ数
        /// </summary>
        private int mPageCount;

        /// <summary>
        /// 前回通知した進捗
        /// </summary>
        private int mPrevPageNumber;

        #endregion


        #region Publics

        /// <summary>
        /// 注文控えをA4のXPSファイルに出力する
        /// </summary>
        /// <param name="xpsPath">出力先</param>
        /// <param name="folderData">納品データ</param>
        /// <param name="loginUser">ログインユーザ</param>
        /// <param name="bookName">製本型名</param>
        /// <param name="thumbnailSize">サムネイルのサイズ</param>
        /// <param name="orderDate">注文日</param>
        /// <param name="isIndex">インデックスブックの注文か</param>
        public void OutputReceiptXps(string xpsPath, FolderData folderData, string loginUser, string bookName, int thumbnailSize, DateTime orderDate, bool isIndex)
        {
            // isIndex selects the builder: the index layout lists only the first folder and no
            // attachments, while the digital layout lists every folder and the attached files.
            var doc = isIndex ? CreateFlowDocumentForIndex(folderData, loginUser, bookName, orderDate, thumbnailSize)
                              : CreateFlowDocumentForDigital(folderData, loginUser, bookName, orderDate, thumbnailSize);
            // Converts A4 millimetres to 96-per-inch device-independent units: 210 / 25.4 * 96 ≈
            // 793.7 wide and 297 / 25.4 * 96 ≈ 1122.5 high.
            doc.PageWidth = A4_WIDTH_MM / MM_PER_INCH * DOCUMENT_DPI;
            doc.PageHeight = A4_HEIGHT_MM / MM_PER_INCH * DOCUMENT_DPI;
            // A column as wide as the page keeps the FlowDocument from splitting its text into
            // several columns.
            doc.ColumnWidth = doc.PageWidth;

            // ページ数を確定させてから書き出す（進捗の分母に使う）
            var source = ((IDocumentPaginatorSource)doc).DocumentPaginator;
            // ComputePageCount lays out the whole document synchronously, so PageCount is final
            // before writing starts.
            source.ComputePageCount();
            mPageCount = source.PageCount;
            // Reset on each call so the last page number from a previous output does not suppress
            // the new output's reports.
            mPrevPageNumber = 0;

            // The using block closes the package after Write returns, which completes the file.
            using (var xps = new XpsDocument(xpsPath, System.IO.FileAccess.ReadWrite))
            {
                var writer = XpsDocument.CreateXpsDocumentWriter(xps);
                // Subscribed before Write because the synchronous Write raises the progress events
                // while it runs.
                writer.WritingProgressChanged += Writer_WritingProgressChanged;
                // Pages are written through CustomPaginator instead of the document's own
                // paginator, so a garbage collection runs before each page.
                writer.Write(new CustomPaginator(doc));
            }
        }

        #endregion


        #region Privates

        /// <summary>
        /// 書込進捗状態更新イベント処理
        /// 2014/7/16 check
        /// </summary>
        void Writer_WritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
        {
            // Optional debug trace of each progress event's writing level and number.
            if (App.OutputDebugLog)
            {
                DebugLog.WriteToFile($"{e.WritingLevel} number = {e.Number}", null);
            }
            // Events with a lower number than the last one seen are ignored, so reported progress
            // never moves backwards.
            if (mPrevPageNumber > e.Number)
            {
                return;
            }
            mPrevPageNumber = e.Number;
            // The number is halved before reporting, so an event number of 6 is reported as 3 out
            // of mPageCount; integer division drops the remainder, so 7 also gives 3.
            mUpdateProgress?.Invoke((long)mPageCount, (long)(e.Number / 2));
        }

        #endregion


        #region Privates 注文書印刷用のドキュメント作成
        /// <summary>
        /// Inputs for the page size in OutputReceiptXps: A4 in millimetres, millimetres per inch,
        /// and the 96 units per inch WPF uses.
        /// </summary>
        private const int A4_WIDTH_MM = 210;
        private const int A4_HEIGHT_MM = 297;
        private const double MM_PER_INCH = 25.4;
        private const int DOCUMENT_DPI = 96;
        /// <summary>
        /// ドキュメントを生成(デジタルコースのみ)
        /// </summary>
        /// <param name="folderData">納品データ</param>
        /// <param name="loginUser">ログインユーザ</param>
        /// <param name="bookName">製本型名</param>
        /// <param name="orderDate">注文日</param>
        /// <param name="thumbnailSize">サムネイルのサイズ</param>
        /// <returns>生成したドキュメント</returns>
        static FlowDocument CreateFlowDocumentForDigital
            (
            FolderData folderData, // 通常注文種別の場合に表示する注文情報
            string loginUser, // 通常注文種別の場合に表示するログインユーザ
            string bookName, //印刷する製本型名
            DateTime orderDate, //注文日
            int thumbnailSize // 納品写真の一覧に表示するサムネイルのサイズ
            )
        {
            var doc = new FlowDocument();
           // Centered title: the book name followed by the localized order-info label.
           var p  = new Paragraph(new Run(string.Format("{0} {1}", bookName, AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_INFO"))));
            p.TextAlignment = TextAlignment.Center;
            doc.Blocks.Add(p);
            var text = new StringBuilder();
            // The header lists the user, the order time (year, month and day followed by 24-hour
            // time), the folder name and the total photo count, one per line.
            text.AppendLine(string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_LOGIN_USER"), loginUser));
            text.AppendLine(
                string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_DATE"), orderDate.ToString("yyyyMMdd HH:mm:ss")));
            text.AppendLine(string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_SELECT_FOLDER_NAME"), folderData.Name));
            // Append rather than AppendLine, so the header paragraph does not end with an empty
            // line.
            text.Append(string.Format("{0}: {1}{2}", AppWords.GetString("IDS_ORDER_RECEIPT_TOTAL_PICS"), folderData.TotalCount, AppWords.GetString("IDS_ORDER_RECEIPT_PICS")));
            doc.Blocks.Add(new Paragraph(new Run(text.ToString())));

            // Thumbnails for every photo come from the shared image data manager.
            var imgDataManager = ImageDataManager.SharedManager();
            // 納品データの内容を印刷
            foreach (var folderItem in folderData.FolderList)
            {
                // Feature[画像データ管理の変更] 全写真数に変更
                doc.Blocks.Add(
                    new Paragraph(
                        new Run(
                            $"{folderItem.Name} {folderItem.PhotoList.Count}{AppWords.GetString("IDS_ORDER_RECEIPT_PICS")}"))
                );

                // One paragraph per folder holds all its thumbnails inline, so they flow across
                // lines and pages as the width allows.
                var imgParagraph = new Paragraph();
                // 従来の納品一覧は2フォルダ1ページで印刷していたが、複数ページになる可能性もあるので、連結したまま印刷させることにした

                // サムネイルリストを作成
                foreach (var pa in folderItem.PhotoList)
                {
                    // Each thumbnail is a stack of a square image and its wrapped file name, with
                    // the stack as wide as thumbnailSize; the 10-unit left and bottom margins
                    // space the grid.
                    var imageSp = new StackPanel { Width = thumbnailSize, Margin = new Thickness(10, 0, 0, 10) };
                    var image = new Image
                    {
                        Width = thumbnailSize,
                        Height = thumbnailSize,
                        Source = imgDataManager.GetThumbnailImage(pa.FilePath)
                    };
                    imageSp.Children.Add(image);
                    var tb = new TextBlock(new Run(pa.FileName)) { TextWrapping = TextWrapping.Wrap };
                    imageSp.Children.Add(tb);

                    // Top baseline alignment lines up the tops of thumbnails whose file names wrap
                    // to different numbers of lines.
                    var uc = new InlineUIContainer(imageSp) { BaselineAlignment = BaselineAlignment.Top };
                    imgParagraph.Inlines.Add(uc);
                }
                doc.Blocks.Add(imgParagraph);

            }

            // 納品物の付属ファイル内容を表示
            var attachText = new StringBuilder();
            attachText.AppendLine(AppWords.GetString("IDS_ORDER_RECEIPT_ATTACH_FILE"));
            // With no attachments, a localized no-files line is printed instead of an empty list.
            if (folderData.AttachFileList.Any())
            {
                // 付属ファイルの表示
                foreach (var a in folderData.AttachFileList)
                {
                    // Each attachment line is indented three spaces and shows the file's formatted
                    // size.
                    attachText.AppendLine($@"   {a.FileName} ({a.FormattedFileSize})");
                }
            }
            else
            {
                attachText.AppendLine(
                    $@"   {AppWords.GetString("IDS_ORDER_RECEIPT_NO_FILES")}");
            }
            doc.Blocks.Add(new Paragraph(new Run(attachText.ToString())));

            return doc;
        }

        /// <summary>
        /// ドキュメントを生成(インデックスページ用)
        /// </summary>
        /// <param name="folderData">納品データ</param>
        /// <param name="loginUser">ログインユーザ</param>
        /// <param name="bookName">製本型名</param>
        /// <param name="orderDate">注文日</param>
        /// <param name="thumbnailSize">サムネイルのサイズ</param>
        /// <returns>生成したドキュメント</returns>
        static FlowDocument CreateFlowDocumentForIndex
            (
            FolderData folderData, // 通常注文種別の場合に表示する注文情報
            string loginUser, // 通常注文種別の場合に表示するログインユーザ
            string bookName, //印刷する製本型名
            DateTime orderDate, //注文日
            int thumbnailSize // 納品写真の一覧に表示するサムネイルのサイズ
            )
        {
            var doc = new FlowDocument();
            var p = new Paragraph(new Run(string.Format("{0} {1}", bookName, AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_INFO"))));
            p.TextAlignment = TextAlignment.Center;
            doc.Blocks.Add(p);
            var text = new StringBuilder();
            text.AppendLine(string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_LOGIN_USER"), loginUser));
            text.AppendLine(
                string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_ORDER_DATE"), orderDate.ToString("yyyyMMdd HH:mm:ss")));
            text.AppendLine(string.Format("{0}: {1}", AppWords.GetString("IDS_ORDER_RECEIPT_SELECT_FOLDER_NAME"), folderData.Name));
            text.Append(string.Format("{0}: {1}{2}", AppWords.GetString("IDS_ORDER_RECEIPT_TOTAL_PICS"), folderData.TotalCount, AppWords.GetString("IDS_ORDER_RECEIPT_PICS")));
            doc.Blocks.Add(new Paragraph(new Run(text.ToString())));

            // Unlike the digital layout, only FolderList[0] is printed below, so the list must
            // hold at least one entry. Its heading uses a fixed label instead of the folder name,
            // and no attachment section follows.
            var imgDataManager = ImageDataManager.SharedManager();

            // 納品データの内容を印刷
            var item = folderData.FolderList[0];
            // Feature[画像データ管理の変更] 全写真数に変更
            doc.Blocks.Add(
                new Paragraph(
                    new Run(
                        $"{AppWords.GetString("IDS_ORDER_RECEIPT_PICTURE_FOLDER")} {item.PhotoList.Count}{AppWords.GetString("IDS_ORDER_RECEIPT_PICS")}"))
            );

            var imgParagraph = new Paragraph();
            // 従来の納品一覧は2フォルダ1ページで印刷していたが、複数ページになる可能性もあるので、連結したまま印刷させることにした

            // サムネイルリストを作成
            foreach (var pa in item.PhotoList)
            {
                var imageSp = new StackPanel { Width = thumbnailSize, Margin = new Thickness(10, 0, 0, 10) };
                var image = new Image
                {
                    Width = thumbnailSize,
                    Height = thumbnailSize,
                    Source = imgDataManager.GetThumbnailImage(pa.FilePath)
                };
                imageSp.Children.Add(image);
                var tb = new TextBlock(new Run(pa.FileName)) { TextWrapping = TextWrapping.Wrap };
                imageSp.Children.Add(tb);

                var uc = new InlineUIContainer(imageSp) { BaselineAlignment = BaselineAlignment.Top };
                imgParagraph.Inlines.Add(uc);
            }
            doc.Blocks.Add(imgParagraph);

            return doc;
        }

        #endregion


        #region IDisposable Support
        /// <summary>
        /// リソース解放
        /// </summary>
        public void Dispose()
        {
            // Only the callback reference is released; OutputReceiptXps has already closed the XPS
            // package.
            mUpdateProgress = null;
        }

        #endregion

    }//class ReceiptXpsPrinter

}//namespace RenvaRen.Util
