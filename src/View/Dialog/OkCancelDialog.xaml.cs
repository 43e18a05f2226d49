/*
 * Message box with OK, Cancel and an optional neutral button whose texts and visibility callers
 * set before ShowDialog; after it closes, Result tells which button closed it.
 */
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Util.Extension;
using static RenvaRen.View.Dialog.OkCancelDialog;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// OkCancelDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class OkCancelDialog : Window
    {
        public enum eResult { Ok, Cancel, Neutral };

        public OkCancelDialog()
        {
            InitializeComponent();
            // The neutral button starts hidden. Result starts at Cancel, so closing from the title
            // bar reads as Cancel.
            ShowNeutral = false;
            Result = eResult.Cancel;
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }


        public string Message
        {
            set
            {
                tbMessage.Text = value;
            }
        }

        /// <summary>
        /// Cancel has no default set here, so its visibility stays as the markup sets it unless
        /// ShowCancel is assigned.
        /// </summary>
        public bool ShowCancel
        {
            set
            {
                btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool ShowNeutral
        {
            set
            {
                btnNeutral.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string OkText
        {
            set
            {
                btnOK.Content = value;
            }
        }

        public string CancelText
        {
            set
            {
                btnCancel.Content = value;
            }
        }

        public string NeutralText
        {
            set
            {
                btnNeutral.Content = value;
            }
        }

        /// <summary>
        /// Needed to tell Neutral from Cancel, since both close with DialogResult false; only OK
        /// yields true.
        /// </summary>
        public eResult Result { get; private set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Ok;
            DialogResult = true;
        }

        private void btnNeutral_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Neutral;
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = eResult.Cancel;
            DialogResult = false;
        }
    }
}
