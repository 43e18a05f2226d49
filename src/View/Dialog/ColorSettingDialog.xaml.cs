/*
 * Code-behind for a modal color settings window: it applies the Windows 7 font override after the
 * XAML loads, and OK closes the window with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using RenvaRen.Util.Extension;
using RenvaRen.Manager;

namespace RenvaRen.View.Dialog {
	/// <summary>
	/// ColorSettingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class ColorSettingDialog : Window {
		public ColorSettingDialog() {
			InitializeComponent();
			this.OverrideDefaultFontToMeiryoUIifWin7();
		}

		private void btnOK_Click( object sender, RoutedEventArgs e ) {
			this.DialogResult = true;
		}
	}
}
