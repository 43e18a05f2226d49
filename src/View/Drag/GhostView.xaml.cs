using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenvaRen.View.Drag {
	/// <summary>
	/// GhostView.xaml の相互作用ロジック
	/// </summary>
	public partial class GhostView : UserControl {
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="source"></param>
		/// <param name="count"></param>
		public GhostView(ImageSource source, int count) {
			InitializeComponent();

			image.Source = source;

			// Dragging a single photo shows no badge. Hidden keeps the badge's layout space,
			// unlike Collapsed.
			if (count < 2) {
				borderFilesCount.Visibility = Visibility.Hidden;
			} else {
				tbFilesCount.Text = count.ToString();
			}
		}
	}
}
