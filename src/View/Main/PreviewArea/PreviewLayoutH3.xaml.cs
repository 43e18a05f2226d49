/*
 * Code-behind for the PreviewLayoutH3 user control; it only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using RenvaRen.ViewModel.Main.PreviewArea;
using RenvaRen.Data;

namespace RenvaRen.View.Main.PreviewArea
{
	public partial class PreviewLayoutH3 : UserControl
	{
		public PreviewLayoutH3()
		{
			this.InitializeComponent();
		}
	}
}
