/*
 * Shows either version information or version-up release notes, chosen by the constructor flag
 * that picks the localized title and note text. A hyperlink opens the license dialog modally over
 * this window.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Util;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// VersionInfoDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class VersionInfoDialog : Window
    {
        public VersionInfoDialog(bool isVersionInfo)
        {
            InitializeComponent();

            // True gives the version-info strings and false the version-up strings; both branches
            // set the same two controls.
            if (isVersionInfo)
            {
                this.Title = AppWords.GetString("IDS_VERSION_INFO_TITLE");
                this.tbReleaseNote.Text = AppWords.GetString("IDS_VERSION_INFO_RELEASE_NOTE_WIN");
            }
            else
            {
                this.Title = AppWords.GetString("IDS_VERSION_UP_TITLE");
                this.tbReleaseNote.Text = AppWords.GetString("IDS_VERSION_UP_RELEASE_NOTE_WIN");
            }

            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            new LicenseDialog()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            }.ShowDialog();
        }
    }
}
