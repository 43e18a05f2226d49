/*
 * Wires a UserDefTemplateViewModel data context to this window. When the context is set, the view
 * model gets a function that shows child dialogs owned by and centered on this window, and an
 * action that closes this window with a true result. When the window closes, the view model is
 * told to remove its event handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RenvaRen.ViewModel.Dialog;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog {
	/// <summary>
	/// UserDefTemplateDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class UserDefTemplateDialog : Window {
		public UserDefTemplateDialog() {
			// The handlers are attached before InitializeComponent, so a DataContext that the XAML
			// sets is handled as well.
			this.DataContextChanged += UserDefTemplateDialog_DataContextChanged;
			this.Closed += UserDefTemplateDialog_Closed;

			InitializeComponent();

			this.OverrideDefaultFontToMeiryoUIifWin7();
		}

		private void UserDefTemplateDialog_Closed(object sender, EventArgs e) {
			var model = this.DataContext as UserDefTemplateViewModel;
			if( model == null ) {
				return;
			}
			model.RemoveEventHandler();
		}

		private void UserDefTemplateDialog_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e ) {
			var model = this.DataContext as UserDefTemplateViewModel;
			if( model == null ) {
				return;
			}
			model.ShowDialogFunc = this.ShowDialog;
			model.CloseDialogAction = () => {
				this.DialogResult = true;
			};
		}

		/// <summary>
		/// ダイアログ表示処理
		/// </summary>
		/// <param name="dialog"></param>
		/// <returns></returns>
		private bool ShowDialog(Window dialog) {
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			return dialog.ShowDialog().Value;
		}
	}
}
