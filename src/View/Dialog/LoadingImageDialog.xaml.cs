/*
 * Shows progress through a bar and message that callers drive with Message, Total, Current and
 * IsIndeterminate. Each setter rewrites the message text and appends a rounded percentage when the
 * bar is determinate and the total is nonzero. The cancel button only raises the Cancelled flag,
 * so callers must poll it. GuardDialogClose hides that button and blocks closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// LoadingImageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class LoadingImageDialog : Window
    {
        private bool mGuardDialogClose;

        public bool GuardDialogClose
        {
            get { return mGuardDialogClose; }
            set
            {
                mGuardDialogClose = value;
                btnCancel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// キャンセルが押された
        /// </summary>
        public bool Cancelled { get; set; }

        public LoadingImageDialog()
        {
            InitializeComponent();
            GuardDialogClose = false;
            Closing += LoadingImageDialog_Closing;
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        private void LoadingImageDialog_Closing(object sender, CancelEventArgs e)
        {
            // While guarded, any close request that raises Closing is refused, so the guard must
            // be cleared before the dialog can close.
            e.Cancel = GuardDialogClose;
        }

        public string Message { get; set; }

        public long Total
        {
            set
            {
                pbProgress.IsIndeterminate = false;
                pbProgress.Maximum = value;
                UpdateMessage(pbProgress.Value, value, false);
            }
        }

        public long Current
        {
            set
            {
                pbProgress.IsIndeterminate = false;
                pbProgress.Value = value;
                UpdateMessage(value, pbProgress.Maximum, false);
            }
        }

        private void UpdateMessage(double current, double total, bool isIndeterminate)
        {
            // Message is read at each update, so set it before Total or Current for the text to
            // include it.
            string message = Message;
            if (!isIndeterminate && total != 0)
            {
                // With current 25 and total 200 this gives 12.5, which Math.Round rounds to even,
                // showing 12.
                message += $" ({Math.Round((current / total) * 100)}%)";
            }
            tbMessage.Text = message;
        }

        public bool IsIndeterminate
        {
            set
            {
                pbProgress.IsIndeterminate = value;
                UpdateMessage(pbProgress.Value, pbProgress.Maximum, value);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
        }
    }
}
