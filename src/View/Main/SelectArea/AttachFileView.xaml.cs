/*
 * Code-behind for a list of attached files that accepts files dragged in from outside and turns a
 * double-click on an item into a view model command. During drag-over it offers a copy only when
 * the data context is an AttachFileViewModel and no dialog is open. On drop, the existing file
 * paths are passed to an AddAttachFilesOperation, which the shared manager runs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.IO;
using RenvaRen.Util.Extension;
using RenvaRen.Data;
using System.Windows.Threading;
using RenvaRen.Data.Operation;
using System.Windows.Media.Animation;
using RenvaRen.Util;
using RenvaRen.ViewModel.Main.SelectArea;

namespace RenvaRen.View.Main.SelectArea
{
	/// <summary>
	/// AttachFileView.xaml の相互作用ロジック
	/// </summary>
	public partial class AttachFileView : UserControl
	{
		public AttachFileView()
		{
			this.InitializeComponent();
		}

        private void listBox_DragOver( object sender , DragEventArgs e )
        {
            AttachFileViewModel vm = DataContext as AttachFileViewModel;
            if (vm == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            IDataObject dataObject = e.Data;
            // The second argument also accepts data that can be converted into the file-drop
            // format.
            if ( dataObject.GetDataPresent( DataFormats.FileDrop , true ) )
            {
                // While the view model reports an open dialog, the effect is None, so the drop is
                // refused.
                e.Effects = (vm.ShowDialogObject.IsDialogOpen == false) ? DragDropEffects.Copy : DragDropEffects.None; ;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void listBox_Drop( object sender , DragEventArgs e )
        {
            string[] paths = (e.Data.GetData( DataFormats.FileDrop ) as string[]).
                                                    Where( (string t) => File.Exists( t ) ).ToArray<string>();
            if ( !paths.Any<string>() ) return;

            // The dialog host is taken from the enclosing MainWindow's data context, not this
            // view's, and is null if there is no such window.
            var showDialogObject = this.FindAncestor<MainWindow>()?.DataContext as IShowDialog;
            var op = new AddAttachFilesOperation( paths );
            op.ShowDialogObject = showDialogObject;
            RenvaRenManager.SharedManager().DoOperation( op , false , false );
        }

        private void AttachFilePreviewLeftButtonClickHandler( object sender , MouseButtonEventArgs e )
        {
            ListBoxItem fileItem = sender as ListBoxItem;
            AttachFileViewModel vm = DataContext as AttachFileViewModel;
            // Only a double-click runs the command, with the clicked item's data as the parameter.
            if ( e.ClickCount == 2 )
            {
                vm?.DoubleClickCommand.Execute( fileItem.DataContext );
            }
        }
    }
}
