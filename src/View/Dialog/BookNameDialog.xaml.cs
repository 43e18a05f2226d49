/*
 * Validates a book name typed into the dialog and closes it with a true result only when the name
 * passes every check; otherwise it shows a localized message in the error text block and stays
 * open.
 */
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Util;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// BookNameDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BookNameDialog : Window
    {
        public BookNameDialog()
        {
            InitializeComponent();
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: blank or whitespace-only, then longer
        /// than 128 characters, then invalid characters. A 129-character name reports only the
        /// length error.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            var bookName = tbBookName.Text;

            if (string.IsNullOrWhiteSpace(bookName))
            {
                tbErrorMessage.Text = AppWords.GetString("IDS_MESSAGE_ORDER_BOOK_NAME_EMPTY");
                return;
            }

            if (bookName.Length > 128)
            {
                tbErrorMessage.Text = AppWords.GetString("IDS_MESSAGE_BOOK_NAME_DIALOG_ERROR_NAME_TOO_LONG");
                return;
            }

            if (bookName.ContainsInvalidChar())
            {
                tbErrorMessage.Text = AppWords.GetString("IDS_MESSAGE_CONTAINS_INVALID_CHARS");
                return;
            }

            DialogResult = true;
        }

        private void ShowMessageDialog(string message)
        {
            new OkCancelDialog
            {
                Message = message,
                ShowCancel = false,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            }.ShowDialog();
        }
    }
}
