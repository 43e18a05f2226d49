/*
 * Hosts the preview area and swaps its layout control whenever the DataContext changes, choosing
 * by the view model's PreviewType. Vertical two- and three-way previews reuse the horizontal
 * layouts with their grids set to one column. Any mouse press makes the panel take focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RenvaRen.Data.Photo;
using RenvaRen.View.Main.PreviewArea;
using RenvaRen.ViewModel.Main;

namespace RenvaRen.View.Main
{
    /// <summary>
    /// プレビューパネル（表示方法に合わせてレイアウトを切り替える）
    /// </summary>
    public partial class PreviewPanel : UserControl
    {
        public PreviewPanel()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as PreviewPanelViewModel;
            UserControl layout = null;
            UniformGrid grid = null;
            // A null view model or an unlisted type leaves layout null, which empties the host.
            switch (vm?.PreviewType)
            {
                case ePreviewType.Single:
                    layout = new PreviewLayoutSingle();
                    break;
                case ePreviewType.Horizontal_2:
                case ePreviewType.Vertical_2:
                    var h2 = new PreviewLayoutH2();
                    layout = h2;
                    grid = h2.grid;
                    break;
                case ePreviewType.Horizontal_3:
                case ePreviewType.Vertical_3:
                    var h3 = new PreviewLayoutH3();
                    layout = h3;
                    grid = h3.grid;
                    break;
                case ePreviewType.Square_4:
                    layout = new PreviewLayoutS4();
                    break;
            }

            // 縦並びは横並びのレイアウトを1列にして使う
            if (grid != null && (vm.PreviewType == ePreviewType.Vertical_2 || vm.PreviewType == ePreviewType.Vertical_3))
            {
                // Rows 0 lets the UniformGrid derive the row count from its children, so the items
                // stack in one column. Only the two- and three-way layouts supply a grid, which
                // also means vm is not null here.
                grid.Columns = 1;
                grid.Rows = 0;
            }
            // A new layout instance is built for each DataContext change, replacing the previous
            // one.
            this.layoutHost.Content = layout;
        }

        /// <summary>
        /// 矢印キーで写真を送れるように、クリックでフォーカスを受け取る
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tunnelling event runs before child controls see the press, and it is not marked
            // handled, so children still get it.
            this.Focus();
        }
    }
}
