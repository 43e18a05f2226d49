/*
 * Hosts the order screen. When its data context becomes an OrderWindowViewModel, it gives that
 * view model a close event handler and dialog delegates, so the view model can open dialogs
 * without holding window references. Each dialog opened through these delegates is owned by this
 * window and centred on it. A wheel handler passes scrolling on to the outer folder list when an
 * inner scroll viewer is already at its end.
 */
using RenvaRen.Data.Order;
using RenvaRen.View.Dialog;
using RenvaRen.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace RenvaRen.View
{
	public partial class OrderWindow : Window
	{
		public OrderWindow()
		{
			// This handler is attached before InitializeComponent so that a DataContext assigned
			// during initialization is also caught.
			DataContextChanged += OrderWindow_DataContextChanged;
			InitializeComponent();
            Util.Extension.WindowExtension.OverrideDefaultFontToMeiryoUIifWin7(this);
        }

		private void OrderWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = DataContext as OrderWindowViewModel;
			// Null and any other data context type leave the view model unwired.
			if (vm is null)
			{
				return;
			}

			vm.RequestCloseWindow += Vm_RequestCloseWindow;
			vm.ShowMyPageLoginDialog = ShowLoginDialogDelegate;
			vm.ShowBookNameDialog = ShowBookNameDialogDelegate;
			vm.ShowDialogFunc = ShowModalDialog;
			vm.ShowModelessDialogFunc = ShowModelessDialog;
		}

		private void Vm_RequestCloseWindow(object sender, EventArgs e)
		{
			Close();
		}

		private MyPageLoginInfo ShowLoginDialogDelegate(string userID, string hashedPass, bool storePassword)
		{
			var dialog = new MyPageLoginDialog();
			dialog.tbUserID.Text = userID;
			dialog.pbPassword.Password = hashedPass;
			dialog.HashedPass = hashedPass;
			dialog.cbStorePassword.IsChecked = storePassword;

			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowInTaskbar = false;
			// A cancelled dialog yields null, which the caller reads as no login; a null dialog
			// result also passes this check.
			if (dialog.ShowDialog() == false)
			{
				return null;
			}

			var result = new MyPageLoginInfo()
			{
				UserID = dialog.tbUserID.Text
			};

			// ハッシュ化しない生のパスワードが引数で与えられると失敗する（窃盗とかに有利）
			// 生のパスワードが与えられてきた場合にだけハッシュ化して引数のハッシュ化済みパスワードと照合する方式に修正
			// ただし、Web側を直にハッシュ化済みパスワードで通信するように変えられると防げないのは注意
			if(dialog.pbPassword.Password == hashedPass)
			{
				result.HashedPassword = hashedPass;
			}
			else
			{
				result.HashedPassword = Util.Extension.SHA256Hash.GetHashString(dialog.pbPassword.Password);
			}
			result.StorePassword = dialog.cbStorePassword.IsChecked.Value;
			result.Response = dialog.Response;
			
			return result;
		}

		private string ShowBookNameDialogDelegate()
		{
			var dialog = new BookNameDialog();
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			if (dialog.ShowDialog() == false)
			{
				return null;
			}

			return dialog.tbBookName.Text;
		}

		private bool ShowModalDialog(Window dialog)
		{
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			// WPF returns false when a dialog closes without setting DialogResult, so this is true
			// only on an explicit true result.
			return dialog.ShowDialog().Value;
		}

		private void ShowModelessDialog(Window dialog)
		{
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// Showing the dialog is posted to the dispatcher, so this method returns at once while
			// the dialog stays modal once it opens.
			Util.Extension.DispatcherExtension.BeginInvoke(Dispatcher, () =>
			{
				// ダイアログが閉じるまで待機
				try
				{
					dialog.ShowDialog();
				}
				catch(Exception)
				{
					// 何かで閉じられた
				}
			});
        }

    private void Button_ContextMenuOpen(object sender, RoutedEventArgs e)
    {
        var btn = sender as Button;
        // Targeting the button places the menu just below it rather than at the mouse pointer.
        btn.ContextMenu.PlacementTarget = btn;
        btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        btn.ContextMenu.IsOpen = true;
    }

    private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        var target = e.OriginalSource;
        if(target == sender)
        {
            return;
        }

        ScrollViewer scrollviewer = null;
        if(target is ScrollViewer)
        {
            scrollviewer = target as ScrollViewer;
        }
        else
        {
            scrollviewer =  Util.Extension.VisualTreeHelperExtension.FindAncestor<ScrollViewer>(target as DependencyObject);
        }
        if(scrollviewer is null)
        {
            return;
        }

        // Delta below zero means wheeling down. With content that fits (ScrollableHeight 0, offset
        // 0), wheeling down scrolls the outer list one line down and wheeling up scrolls it one
        // line up; the event is never marked handled.
        if((scrollviewer.VerticalOffset == scrollviewer.ScrollableHeight) && (e.Delta < 0))
        {// 一番下までスクロールしていて、さらに下にスクロールしようとしているときに
            svFolderList.LineDown();// 親エレメントがスクロールされるようにする
        }
        else if((scrollviewer.VerticalOffset == 0) && (e.Delta >= 0))
        {// 一番上までスクロールして、さらに上にスクロールしようとしているときに
            svFolderList.LineUp();// 親エレメントがスクロールバーされるようにする
        }
    }
  }
}
