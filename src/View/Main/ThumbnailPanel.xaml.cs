/*
 * Shows photo thumbnails in a list box that lays out either as a vertically scrolling wrap panel
 * or as a horizontally scrolling single row. The scroll fraction is kept when switching between
 * the two. The instance inside MainWindow is the sync owner: it publishes its scroll offset and
 * extent to MainWindowViewModel and handles drag and selection. Other instances only follow those
 * values. Pressing and moving on a thumbnail past the system drag distance drags every selected
 * PhotoData with a ghost image. Selection flows both ways: list changes go to
 * ThumbnailSelectionChanged, and the view model pushes selection back through the
 * ApplySelectedThumbnailsToListBox delegate.
 */
using RenvaRen.Data;
using RenvaRen.Data.Photo;
using RenvaRen.Util.Extension;
using RenvaRen.View.CustomControl;
using RenvaRen.View.Drag;
using RenvaRen.ViewModel;
using RenvaRen.ViewModel.Main;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenvaRen.View.Main
{
    /// <summary>
    /// ThumbnailPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ThumbnailPanel : UserControl
    {
        bool _scrollVertically;
        public bool ScrollVertically
        {
            get { return _scrollVertically; }
            set
            {
                // Rebuilding the items panel only on a real change avoids resetting the layout and
                // the scroll position.
                if (_scrollVertically == value) return;
                _scrollVertically = value;

                SetScrollVertically();
            }
        }

        /// <summary>
        /// Worked out on every access by walking up the visual tree, so it is false until the
        /// control is placed inside a MainWindow.
        /// </summary>
        bool SyncOwner
        {
            get { return this.FindAncestor<Window>() is MainWindow; }
        }



        void SetScrollVertically()
        {
            // Replacing ItemsPanel resets the scroll extent, so the current fraction is captured
            // first and restored by ScrollViewer_ScrollChanged.
            prevScrollPositionPercent = GetScrollPositionPercent();

            if (ScrollVertically)

            {
                var factory = new FrameworkElementFactory(typeof(VirtualizingWrapPanel));
                // Item size comes from the application resources only when the context is
                // MainWindowViewModel; UpdateItemSizeIfWrapPanel refreshes it later.
                if (DataContext is MainWindowViewModel)
                {
                    factory.SetValue(VirtualizingWrapPanel.ItemWidthProperty, (double)Application.Current.Resources["ThumbnailItemWidth"]);
                    factory.SetValue(VirtualizingWrapPanel.ItemHeightProperty, (double)Application.Current.Resources["ThumbnailItemHeight"]);
                }
                var itemsPanelTemplate = new ItemsPanelTemplate(factory);
                listBox.ItemsPanel = itemsPanelTemplate;
            }
            else
            {
                var factory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));
                factory.SetValue(VirtualizingStackPanel.OrientationProperty, Orientation.Horizontal);
                factory.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);
                var itemsPanelTemplate = new ItemsPanelTemplate(factory);
                listBox.ItemsPanel = itemsPanelTemplate;
            }
            var sv = listBox.GetDescendantByType<ScrollViewer>();
            sv.VerticalScrollBarVisibility = ScrollVertically ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            sv.HorizontalScrollBarVisibility = ScrollVertically ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            // This is a one-shot handler: each layout switch adds it, and it removes itself after
            // the first scroll change that has a scrollable extent.
            sv.ScrollChanged += ScrollViewer_ScrollChanged;

        }


        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var sv = sender as ScrollViewer;
            // Until layout produces a scrollable range, restoring would land at 0 and the handler
            // would detach too early, so it waits.
            if (sv.ScrollableHeight == 0 && sv.ScrollableWidth == 0)
            {
                return;
            }

            // A disabled horizontal bar marks the vertical wrap-panel mode set in
            // SetScrollVertically.
            if (sv.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
            {
                sv.ScrollToVerticalOffset(sv.ScrollableHeight * prevScrollPositionPercent);
            }
            else
            {
                sv.ScrollToHorizontalOffset(sv.ScrollableWidth * prevScrollPositionPercent);
            }
            sv.ScrollChanged -= ScrollViewer_ScrollChanged;
        }


        public ThumbnailPanel()
        {

            InitializeComponent();
            SetScrollVertically();
            DataContextChanged += ThumbnailPanel_DataContextChanged;

            Loaded += ThumbnailPanel_Loaded;
        }

        private void ThumbnailPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            var vm = DataContext as MainWindowViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += Vm_PropertyChanged;

                // Deferred so the list has been laid out before the shared fraction is applied.
                this.Dispatcher.BeginInvoke(() =>
                {
                    UpdateScrollPosition();
                });
                UpdateItemSizeIfWrapPanel();
            }
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These two values are published by the owner instance in Sv_ScrollChanged.
            if (e.PropertyName == nameof(MainWindowViewModel.ContentScrollOffset)
                || e.PropertyName == nameof(MainWindowViewModel.ScrollableMax))
            {
                UpdateScrollPosition();
            }
            else if (e.PropertyName == nameof(MainWindowViewModel.ThumbnailImageSizeType))
            {
                UpdateItemSizeIfWrapPanel();
            }
        }

        /// <summary>
        /// Reads the sizes from the application resources again each time ThumbnailImageSizeType
        /// changes. In horizontal mode there is no wrap panel, so nothing happens.
        /// </summary>
        private void UpdateItemSizeIfWrapPanel()
        {
            var vm = DataContext as MainWindowViewModel;
            var wrapPanel = listBox.GetDescendantByType<VirtualizingWrapPanel>();
            if (vm == null || wrapPanel == null) return;
            {
                wrapPanel.ItemWidth = (double)Application.Current.Resources["ThumbnailItemWidth"];
                wrapPanel.ItemHeight = (double)Application.Current.Resources["ThumbnailItemHeight"];
            }
        }

        double prevScrollPositionPercent = 0;
        /// <summary>
        /// Uses the view model's values rather than the local viewer, so every instance gets the
        /// owner's fraction. For example, an offset of 200 over a ScrollableMax of 800 gives 0.25.
        /// Both branches compute the same value because the view model holds whichever axis the
        /// owner scrolls on.
        /// </summary>
        double GetScrollPositionPercent()
        {

            var sv = listBox.GetDescendantByType<ScrollViewer>();
            var vm = DataContext as MainWindowViewModel;
            if (vm == null) return 0;
            if (sv.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
            {
                return vm.ScrollableMax == 0 ? 0 : vm.ContentScrollOffset / vm.ScrollableMax;
            }
            else
            {
                return vm.ScrollableMax == 0 ? 0 : vm.ContentScrollOffset / vm.ScrollableMax;
            }
        }

        /// <summary>
        /// Scales the shared fraction by this viewer's own extent, so panels of different size or
        /// orientation line up proportionally.
        /// </summary>
        void UpdateScrollPosition()
        {
            var sv = listBox.GetDescendantByType<ScrollViewer>();
            if (sv.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
            {
                sv.ScrollToVerticalOffset(sv.ScrollableHeight * GetScrollPositionPercent());
            }
            else
            {
                sv.ScrollToHorizontalOffset(sv.ScrollableWidth * GetScrollPositionPercent());
            }
        }
        private void ThumbnailPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the owner gets the drag and selection handlers, while every instance handles
            // scroll changes. This runs in Loaded because SyncOwner needs the window ancestor.
            if (SyncOwner)
            {
                // 子要素を含めたツリーにイベントハンドラを登録する
                listBox.PreviewMouseMove += ListBox_PreviewMouseMove;
                listBox.PreviewMouseLeftButtonDown += ListBox_PreviewMouseLeftButtonDown;
                listBox.PreviewMouseLeftButtonUp += listBox_PreviewMouseLeftButtonUp;

                listBox.SelectionChanged += listBox_SelectionChanged;

            }

             // Owners publish their scroll position here and followers re-sync.
             listBox.GetDescendantByType<ScrollViewer>().ScrollChanged += Sv_ScrollChanged;
        }

        private void Sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!SyncOwner)
            {
                // A follower that scrolls on its own is pulled back to the owner's fraction.
                UpdateScrollPosition();
                return;
            }
            var sv = sender as ScrollViewer;
            var vm = DataContext as MainWindowViewModel;
            // Writes the offset and extent of whichever axis is active; followers only use their
            // ratio.
            if (sv.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
            {
                vm.ContentScrollOffset = sv.ContentVerticalOffset; 
                vm.ScrollableMax =  sv.ScrollableHeight;
            }
            else
            {
                vm.ContentScrollOffset = sv.ContentHorizontalOffset;
                vm.ScrollableMax = sv.ScrollableWidth;
            }
        }

        /// <summary>
        /// 左ボタンが押されたままマウスが動いたらドラッグ＆ドロップを開始する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // ドラッグ以外のイベントのときは処理しない
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Measured with the same reference (null) as _startPoint, so the difference is the
                // distance moved since the press.
                var position = e.GetPosition(null);
                // ドラッグ＆ドロップ開始
                if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginDrag(e);
                }
            }
        }

        /// <summary>
        /// ドラッグ＆ドロップを開始する
        /// </summary>
        /// <param name="e"></param>
        private void BeginDrag(MouseEventArgs e)
        {
            ListBox listBox = this.listBox;
            ListBoxItem item = _startItem;
            // Nothing is dragged when the press was not on a list item.
            if (item == null) return;
            // ドラッグするデータが選ばれていないとき
            if (!(item.DataContext is ThumbnailImageViewModel)) return;
            // Every selected thumbnail is dragged, not only the pressed one.
            PhotoData[] draggedData = (this.DataContext as MainWindowViewModel).ThumbnailList.Where(t => t.IsSelected).Select(t => t.PhotoData).ToArray();

            // 半透明のIconイメージの表示
            if (ghost == null)
            {
                // The ghost is an overlay on the window's first Grid. GhostView is measured and
                // arranged by hand because it is not in the visual tree, and it shows the number
                // of dragged items.
                UIElement el = this.FindAncestor<Window>().GetDescendantByType<Grid>();
                // Iconイメージにターゲットにしているアイテムを設定する
                var ghostView = new GhostView(item.GetDescendantByType<Image>().Source,  draggedData.Count());

                ghostView.Measure(new Size(100, 100));
                ghostView.Arrange(new Rect(0, 0, 100, 100));
                ghost = new DragGhost(
                      el,  ghostView , 0.8, GhostAlignment.MiddleCenter, new Point(0,20));
                ghost.Show();
            }
            // The data carries the selected PhotoData under Defines.ThumbnailDragDataFormatString.
            var data = new DataObject(Defines.ThumbnailDragDataFormatString, new Main.SelectArea.ThumbnailDragData(null, draggedData));

            // DoDragDrop blocks until the drop or cancel, so the cleanup below runs after the drag
            // ends.
            DragDrop.DoDragDrop(listBox, data, DragDropEffects.Move);

            if (ghost != null)
            {
                ghost.Remove();
            }
            ghost = null;
            // Clearing the flag lets selection changes reach the view model again.
            WillItemsDrag = false;
        }
        private Point _startPoint;

        private ListBoxItem _startItem;
        /// <summary>
        /// ドラッグ＆ドロップが始まる際の座標を記録しておく
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ドラッグ開始位置を記録しておく
            _startPoint = e.GetPosition(null);
            // The pressed item is kept for BeginDrag, which drags nothing if it is null.
            _startItem = ((DependencyObject)e.OriginalSource).FindAncestor<ListBoxItem>();
            if (_startItem == null) return;
            var vm = _startItem.DataContext as ThumbnailImageViewModel;
            if (vm == null) return;
            // Pressing an already-selected item with no modifier keys suppresses
            // listBox_SelectionChanged, so a multi-selection survives long enough to be dragged.
            // Mouse-up then decides whether to narrow it.
            WillItemsDrag = vm.IsSelected && Keyboard.Modifiers == ModifierKeys.None;
        }

        

        private void listBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WillItemsDrag = false;
            var item = ((DependencyObject)e.OriginalSource).FindAncestor<ListBoxItem>();
            if (item == null) return;
            var vm = item.DataContext as ThumbnailImageViewModel;
            if (vm == null) return;
            var selects = listBox.ItemsSource.OfType<ThumbnailImageViewModel>().Where(t => t.IsSelected).ToArray();
            // True unless the clicked item is the only selection. For example, with three
            // selected, clicking one of them gives true.
            var multiSelected = !(selects.Length == 1 && selects[0] == vm);

            // A plain click on one item of a multi-selection, with no drag, narrows the selection
            // to that item. This is the step that was held back at mouse-down.
            if (Keyboard.Modifiers == ModifierKeys.None && multiSelected)
            {
                (this.DataContext as MainWindowViewModel).ThumbnailSelectionChanged(new PhotoData[] { vm.PhotoData }, Data.ePanelType.ThumbnailPanel);
                listBox.SelectedItem = vm;
            }
        }

        /// <summary>
        /// ドラッグ中のゴーストの表示位置を更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // オーバーレイ表示位置の設定
            if (ghost != null)
            {
                
                // QueryContinueDrag fires repeatedly during a drag, so the ghost follows the
                // cursor.
                ghost.Position = CursorInfo.GetNowPosition(this);
            }

        }
        DragGhost ghost;
        private bool WillItemsDrag = false;






        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Held back while a press on a selected item may still become a drag.
            if (WillItemsDrag) return;
            IEnumerable<PhotoData> sel = (sender as ListBox).SelectedItems.OfType<ThumbnailImageViewModel>().Select(t => t.PhotoData);
            var vm = this.DataContext as MainWindowViewModel;
            if (vm == null) return;
            vm.ThumbnailSelectionChanged(sel, Data.ePanelType.ThumbnailPanel);
        }

        /// <summary>
        /// Gives the view model a way to set the list selection.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm == null) return;
            vm.ApplySelectedThumbnailsToListBox = ApplySelectedThumbnails;
        }

        private void ApplySelectedThumbnails(PhotoData[] photos)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm == null) return;
            listBox.SelectedItems.Clear();
            // Each photo is matched to the first thumbnail with the same PhotoData. The query is
            // lazy, so LastOrDefault below runs the lookup again.
            var thumbnails = photos.Select(photo => vm.ThumbnailList.FirstOrDefault(t => t.PhotoData == photo));
            foreach (var thumbnail in thumbnails)
            {
                listBox.SelectedItems.Add(thumbnail);
            }
            // The last thumbnail gets focus. UpdateLayout runs first so its container can exist,
            // and the null-conditional covers items with no realized container.
            var item = thumbnails.LastOrDefault();
            if (item != null)
            {
                listBox.UpdateLayout();
                (listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem)?.Focus();
            }
        }
    }
}
