/*
 * Hosts the user-defined template editor and connects it to its view model. When the data context
 * becomes that view model, the dialog hands it a function that shows child dialogs owned by and
 * centered on this window, and an action that closes this dialog with a true result. The template
 * and folder name text boxes push their values to the view model's commands when they lose focus.
 */
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Data;
using RenvaRen.Util.Extension;
using RenvaRen.ViewModel.Dialog;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// EditUserDefTemplateDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUserDefTemplateDialog : Window
    {
        public EditUserDefTemplateDialog()
        {
            // Subscribed before InitializeComponent so that a data context assigned while the
            // markup loads also gets wired.
            DataContextChanged += EditUserDefTemplateDialog_DataContextChanged;
            InitializeComponent();
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        private void EditUserDefTemplateDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is EditUserDefTemplateViewModel vm))
            {
                return;
            }
            vm.ShowDialogFunc = ShowDialog;
            vm.CloseDialogAction = () => DialogResult = true;
        }
        /// <summary>
        /// テンプレート名は、入力欄を離れたときにViewModelで確認してから反映する
        /// </summary>
        private void tbTemplateName_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as EditUserDefTemplateViewModel)?.TemplateNameChangedCommand.Execute((sender as TextBox).Text);
        }

        /// <summary>
        /// フォルダ名は反映後にViewModelで確認する（重複や使えない文字は元に戻す）
        /// </summary>
        private void tbFolderName_LostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as EditUserDefTemplateViewModel)?.FolderNameChangedCommand.Execute((sender as TextBox).DataContext);
        }

        private bool ShowDialog(Window dialog)
        {
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return dialog.ShowDialog().Value;
        }
    }
}
