/*
 * Hosts the project history list and wires its view model when the data context changes. Child
 * dialogs open owned by and centered on this window and stay out of the taskbar. The view model's
 * close action ends this dialog with a true result, and double-clicking a list item passes that
 * item's content to the view model's load command.
 */
using RenvaRen.Util.Extension;
using RenvaRen.ViewModel.Dialog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// ProjectHistoryDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ProjectHistoryDialog : Window
    {
        public ProjectHistoryDialog()
        {
            DataContextChanged += ProjectHistoryDialog_DataContextChanged;
            InitializeComponent();
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        private void ProjectHistoryDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is ProjectHistoryDialogViewModel vm))
            {
                return;
            }
            vm.ShowDialogFunc = ShowDialog;
            // Added with += rather than assigned, so any handlers already on the view model also
            // run.
            vm.CloseDialogAction += CloseDialog;
        }

        private bool ShowDialog(Window dialog)
        {
            dialog.Owner = this;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowInTaskbar = false;
            return dialog.ShowDialog().Value;
        }
        private void CloseDialog()
        {
            DialogResult = true;
        }

        protected void ItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listBoxItem = e.Source as ListBoxItem;
            (DataContext as ProjectHistoryDialogViewModel)?.LoadProjectCommand?.Execute(listBoxItem?.Content);
        }
    }
}
