/*
 * Wraps the paginator of a FlowDocument and passes every property and page request straight to it.
 * The one exception is that each page request first forces a full garbage collection, so memory
 * held by pages already written can be reclaimed while a long document is printed.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace RenvaRen.Util
{
    /// <summary>
    /// 注文書レイアウトDocumentPaginator
    /// 印刷時のメモリー解放を実施している。
    /// (参考http://stackoverflow.com/questions/5731476/out-of-memory-when-printing-with-flowdocument)
    /// </summary>
    class CustomPaginator : DocumentPaginator
    {
        /// <summary>
        /// paginator 
        /// </summary>
        private DocumentPaginator mPaginator;
        public override bool IsPageCountValid
        {
            get
            {
                return mPaginator.IsPageCountValid;
            }
        }
        public override int PageCount
        {
            get
            {
                return mPaginator.PageCount;
            }
        }
        public override Size PageSize
        {
            get
            {
                return mPaginator.PageSize;
            }
            set
            {
                mPaginator.PageSize = value;
            }
        }
        public override IDocumentPaginatorSource Source
        {
            get
            {
                return mPaginator.Source;
            }
        }
        public override DocumentPage GetPage(int pageNumber)
        {
            // Collect, wait for finalizers, then collect again: objects whose finalizers ran
            // during the first pass are only freed by the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            return mPaginator.GetPage(pageNumber);
        }

        // コンストラクタ
        public CustomPaginator(FlowDocument doc)
        {
            // The cast is needed because FlowDocument exposes its paginator only through
            // IDocumentPaginatorSource; every other member of this class reads or writes through
            // the paginator stored here.
            this.mPaginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
        }
    }

}
