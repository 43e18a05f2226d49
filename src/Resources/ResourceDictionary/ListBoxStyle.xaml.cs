/*
 * Code-behind for a list box item style. When the left mouse button is pressed on an item, a
 * double click runs the DoubleClickCommand of the item's ThumbnailImageViewModel, if the item's
 * data context is one.
 */
using System.Windows.Controls;
using System.Windows.Input;
using RenvaRen.ViewModel.Main;

namespace RenvaRen.Resources.ResourceDictionary
{
    /// <summary>
    /// ListBoxStyle.xaml の相互作用ロジック
    /// </summary>
    public partial class ListBoxStyle
    {
        private void ThumbnailPreviewLeftButtonClickHandler( object sender, MouseButtonEventArgs e )
        {
            var target = (sender as ListBoxItem)?.DataContext as ThumbnailImageViewModel;
            if( e.ClickCount == 2 ) {
                target?.DoubleClickCommand.Execute( null );
            }
        }
    }
}
