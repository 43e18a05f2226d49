/*
 * Code-behind for the PreviewLayoutSingle user control; it only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using RenvaRen.ViewModel.Main.PreviewArea;
using RenvaRen.Data;

namespace RenvaRen.View.Main.PreviewArea
{
	public partial class PreviewLayoutSingle : UserControl
	{
		public PreviewLayoutSingle()
		{
			this.InitializeComponent();
		}
	}
}
