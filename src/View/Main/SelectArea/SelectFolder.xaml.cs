/*
 * A WPF user control that shows one folder's thumbnails in a list box and lets the user drag the
 * selected photos to another folder, resize the list with a thumb, and rename the folder in place.
 * Scroll position and list height are mirrored through the SelectFolderViewModel: the copy hosted
 * in MainWindow (SyncOwner) writes its values into the view model, and other copies apply them
 * when PropertyChanged fires. A drag is armed on left-button-down, started in PreviewMouseMove
 * once the system drag distance is passed, and completed by a Drop that runs a Move
 * SelectPhotoOperation through RenvaRenManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using RenvaRen.Data;
using RenvaRen.Data.Image;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using RenvaRen.Util.Extension;
using RenvaRen.View.Drag;
using RenvaRen.ViewModel.Main;
using RenvaRen.ViewModel.Main.SelectArea;

namespace RenvaRen.View.Main.SelectArea
{
    /// <summary>
    /// SelectFolder.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectFolder : UserControl
    {
        /// <summary>
        /// Set to true in the constructor; when false, a double-click on the name does not open the
        /// rename box.
        /// </summary>
        public bool ItemHitTestVisible { get; set; }

        /// <summary>
        /// Defaults to false; when true, in-place renaming is refused.
        /// </summary>
        public static readonly DependencyProperty IsPresetFolderProperty =
            DependencyProperty.Register("IsPresetFolder", typeof(bool), typeof(SelectFolder),
                new PropertyMetadata(false));
        public bool IsPresetFolder
        {
            get { return (bool)GetValue(IsPresetFolderProperty); }
            set { SetValue(IsPresetFolderProperty, value); }
        }

        /// <summary>
        /// Defaults to false; when true, in-place renaming is refused, the same as a preset folder.
        /// </summary>
        public static readonly DependencyProperty IsAbmTemplateFolderProperty =
            DependencyProperty.Register("IsAbmTemplateFolder", typeof(bool), typeof(SelectFolder),
                new PropertyMetadata(false));
        public bool IsAbmTemplateFolder
        {
            get { return (bool)GetValue(IsAbmTemplateFolderProperty); }
            set { SetValue(IsAbmTemplateFolderProperty, value); }
        }

        /// <summary>
        /// True when the hosting window is MainWindow. Decides the sync direction: the owner
        /// publishes scroll and height to the view model, and the others follow it.
        /// </summary>
        public bool SyncOwner { get; set; }

        public SelectFolder()
        {
            ItemHitTestVisible = true;
            InitializeComponent();
            Loaded += SelectFolder_Loaded;
            DataContextChanged += SelectFolder_DataContextChanged;
        }

        /// <summary>
        /// The ancestor window and the list box's inner ScrollViewer both come from the visual
        /// tree, so they are looked up after loading rather than in the constructor.
        /// </summary>
        private void SelectFolder_Loaded(object sender, RoutedEventArgs e)
        {
            var window = this.FindAncestor<Window>();
            SyncOwner = window is MainWindow;
            var sv = listBox.GetDescendantByType<ScrollViewer>();
            // If the template holds no ScrollViewer, this control never publishes scroll changes.
            if (sv != null)
            {
                sv.ScrollChanged += Sv_ScrollChanged;
            }
        }

        private void Sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only the owner publishes, so a follower's programmatic scroll does not write back
            // into the shared view model.
            if (!SyncOwner)
            {
                return;
            }
            var vm = this.DataContext as SelectFolderViewModel;
            if (vm == null)
            {
                return;
            }
            var sv = listBox.GetDescendantByType<ScrollViewer>();
            if (sv != null)
            {
                // Raw values are stored, and followers turn them into a ratio because their
                // scrollable height may differ.
                vm.ContentVerticalOffset = sv.ContentVerticalOffset;
                vm.ScrollableHeight = sv.ScrollableHeight;
            }
        }

        private void SelectFolder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unhooked so that a control rebound to another folder stops
            // reacting to the previous one.
            if (e.OldValue is SelectFolderViewModel oldVm)
            {
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            }
            var vm = this.DataContext as SelectFolderViewModel;
            if (vm == null)
            {
                return;
            }
            vm.PropertyChanged += Vm_PropertyChanged;
            // Dispatcher.BeginInvokeを使うことで、
            // リストボックスのスクロールが実行される前にレンダリングが完了するのを待つことができる
            DispatcherExtension.BeginInvoke(this.Dispatcher, new Action(() =>
            {
                // 空の処理をRender優先度で実行し、レンダリングが完了するのを待つ
                this.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Render);
                // After the render pass the list content is laid out and the ScrollViewer's
                // ScrollableHeight is meaningful, so the stored scroll and height can be applied
                // to the new binding. This runs for the owner too.
                UpdateScrollPosition(vm);
                UpdateListBoxHeight(vm);
            }));
        }

        /// <summary>
        /// ViewModelのプロパティが変更されたときの処理
        /// 現在はスクロール位置と高さのみ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The owner is the source of these values, so applying them back would only echo its
            // own changes.
            if (SyncOwner)
            {
                // 所有者の場合は何もしない
                return;
            }
            var vm = this.DataContext as SelectFolderViewModel;
            if (vm == null)
            {
                return;
            }

            // Property names are matched as strings, so renaming the view model properties stops
            // the sync without any error.
            if (e.PropertyName == "ContentVerticalOffset" || e.PropertyName == "ScrollableHeight")
            {
                UpdateScrollPosition(vm);
            }
            else if (e.PropertyName == "ListBoxHeight")
            {
                UpdateListBoxHeight(vm);
            }
        }

        /// <summary>
        /// ListBoxの高さをViewModelのListBoxHeightに合わせる
        /// </summary>
        /// <param name="vm"></param>
        private void UpdateListBoxHeight(SelectFolderViewModel vm)
        {
            listBox.Height = vm.ListBoxHeight;
        }

        /// <summary>
        /// ListBoxのスクロール位置をViewModelのContentVerticalOffsetに合わせる
        /// </summary>
        /// <param name="vm"></param>
        private void UpdateScrollPosition(SelectFolderViewModel vm)
        {
            var sv = listBox.GetDescendantByType<ScrollViewer>();
            if (sv != null)
            {
                // Scrolls by ratio, not by pixels. For example, if the owner stored offset 150 of
                // scrollable height 300, the rate is 0.5, and a follower with scrollable height
                // 800 scrolls to 400. A stored height of 0 gives rate 0 (the top), which avoids
                // dividing by zero.
                var rate = vm.ScrollableHeight == 0 ? 0 : vm.ContentVerticalOffset / vm.ScrollableHeight;
                sv.ScrollToVerticalOffset(sv.ScrollableHeight * rate);
            }
        }

        private void listBox_DragOver(object sender, DragEventArgs e)
        {
            // The drop is rejected if every dragged photo is already in this folder (a drag back
            // onto its source) or if any photo has no image data in ImageDataManager. Any other
            // data format is always rejected. Handled is set so the chosen effect is kept.
            if (e.Data.GetDataPresent(Defines.ThumbnailDragDataFormatString) == true)
            {
                var dragData = e.Data.GetData(Defines.ThumbnailDragDataFormatString) as ThumbnailDragData;
                var vm = this.DataContext as SelectFolderViewModel;
                IEnumerable<PhotoData> photoDataArray = vm.Thumbnails.Select(t => t.PhotoData);
                // All returns true for an empty photo array, so an empty drag is also rejected.
                if (dragData.PhotoData.All(t => photoDataArray.Contains(t)))
                {
                    e.Effects = DragDropEffects.None;
                }

                if (dragData.PhotoData.Any(t => ImageDataManager.SharedManager().GetImageData(t.FilePath) == null))
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void listBox_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(Defines.ThumbnailDragDataFormatString) == true)
            {
                // The payload's FromFolderName becomes the source of the move and this view
                // model's Name becomes the target.
                var data = e.Data.GetData(Defines.ThumbnailDragDataFormatString) as ThumbnailDragData;
                if (data == null)
                {
                    return;
                }
                var vm = this.DataContext as SelectFolderViewModel;
                if (vm != null)
                {
                    // フォルダ振り分けを開始
                    var operation = new SelectPhotoOperation(data.PhotoData, data.FromFolderName, vm.Name, SelectPhotoOperation.eOperationType.Move);
                    RenvaRenManager.SharedManager().DoOperation(operation);
                }
            }
        }

        /// <summary>
        /// The start point and the pressed item are recorded on button-down. Positions use
        /// GetPosition(null) both there and in PreviewMouseMove, so the distance check compares
        /// like with like.
        /// </summary>
        Point _startPoint;
        ListBoxItem _startItem;
        /// <summary>
        /// Non-null only while a drag is in progress. It is the floating image that follows the
        /// cursor.
        /// </summary>
        DragGhost ghost;

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(null);
                // Either axis passing the system threshold starts the drag. BeginDrag returns at
                // once if no list item was pressed.
                if (Math.Abs(position.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginDrag(e);
                }
            }
        }

        /// <summary>
        /// True from a no-modifier press on an already selected item until the button is released
        /// or the drag ends. It keeps SelectionChanged from collapsing a multi-selection before the
        /// user can drag it.
        /// </summary>
        bool WillItemsDrag;

        /// <summary>
        /// DoDragDrop blocks until the drop or cancel, so the ghost cleanup and the AllowDrop
        /// restore after it run only when the drag is over. AllowDrop is off during the drag so the
        /// list is not a target for its own items.
        /// </summary>
        private void BeginDrag(MouseEventArgs e)
        {
            var listView = this.listBox;
            var listViewItem = _startItem;
            if (listViewItem == null) return;

            var currentItem = listViewItem.DataContext as ThumbnailImageViewModel;
            if (currentItem == null) return;

            listView.AllowDrop = false;

            var vm = this.DataContext as SelectFolderViewModel;
            // The payload is every selected thumbnail in the view model, not only the pressed one.
            var selectedItemArray =
                vm.Thumbnails.Where(t => t.IsSelected).Select(t => t.PhotoData).ToArray();

            if (ghost == null)
            {
                UIElement parent = this.FindAncestor<Window>();
                parent = parent.GetDescendantByType<Grid>();
                var image = listViewItem.GetDescendantByType<Image>();
                var ghostView = new GhostView(image.Source, selectedItemArray.Count());
                // The ghost view is not part of any layout, so it is measured and arranged by hand
                // at 100×100 before being shown on the window's first Grid.
                ghostView.Measure(new Size(100, 100));
                ghostView.Arrange(new Rect(0, 0, 100, 100));
                ghost = new DragGhost(parent, ghostView, 0.8, GhostAlignment.MiddleCenter, new Point(0, 20));
                ghost.Show();
            }

            var dataObj = new DataObject(Defines.ThumbnailDragDataFormatString, new ThumbnailDragData(vm.Name, selectedItemArray));
            DragDrop.DoDragDrop(listView, dataObj, DragDropEffects.Move);

            if (ghost != null)
                ghost.Remove();
            ghost = null;

            listView.AllowDrop = true;
            // Clears the flag so that selection changes are forwarded again.
            WillItemsDrag = false;
        }

        /// <summary>
        /// Fires repeatedly during the blocking drag, which keeps the ghost under the cursor.
        /// </summary>
        private void listBox_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (ghost != null)
                ghost.Position = CursorInfo.GetNowPosition(this);
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
            _startItem = ((DependencyObject)e.OriginalSource).FindAncestor<ListBoxItem>();
            if (_startItem == null)
            {
                return;
            }

            var item = _startItem.DataContext as ThumbnailImageViewModel;
            if (item == null)
            {
                return;
            }

            // Arming only for an already selected item with no modifiers leaves Ctrl/Shift clicks
            // and clicks on unselected items to normal selection handling.
            WillItemsDrag = item.IsSelected && Keyboard.Modifiers == ModifierKeys.None;
        }

        /// <summary>
        /// A plain click that did not become a drag narrows the selection to the clicked photo.
        /// This completes the selection change that SelectionChanged skipped while WillItemsDrag
        /// was set.
        /// </summary>
        private void listBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WillItemsDrag = false;
            var item = ((DependencyObject)e.OriginalSource).FindAncestor<ListBoxItem>();
            if (item == null)
            {
                return;
            }

            var thumbnailImage = item.DataContext as ThumbnailImageViewModel;
            if (thumbnailImage == null)
            {
                return;
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                var listBox = this.DataContext as SelectFolderViewModel;
                listBox.ThumbnailSelectionChanged(new[] {thumbnailImage.PhotoData});
            }
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WillItemsDrag)
            {
                return;
            }
            // The whole current selection of the list box is forwarded, not just the added and
            // removed items.
            var newSelectedItems = (sender as ListBox).SelectedItems.OfType<ThumbnailImageViewModel>().Select(t => t.PhotoData);
            var selectFolder = this.DataContext as SelectFolderViewModel;
            if (selectFolder == null)
            {
                return;
            }
            selectFolder.ThumbnailSelectionChanged(newSelectedItems);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // For example, ActualHeight 200 with a VerticalChange of -250 gives -50, which is
            // clamped to MinHeight.
            var newHeight = this.listBox.ActualHeight + e.VerticalChange;
            var newListBoxHeight = newHeight < listBox.MinHeight ? listBox.MinHeight : newHeight;
            listBox.Height = newListBoxHeight;
            // Only the owner writes to the view model; followers get the new height through
            // PropertyChanged and UpdateListBoxHeight.
            if (SyncOwner)
            {
                var vm = this.DataContext as SelectFolderViewModel;
                if (vm != null)
                {
                    vm.ListBoxHeight = newListBoxHeight;
                }
            }
        }

        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeNS;
        }

        private void Thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the rename box.
            if (e.ClickCount == 2)
            {
                if (IsPresetFolder || IsAbmTemplateFolder || !ItemHitTestVisible)
                {
                    return;
                }
                // 編集モード開始
                tbInputName.Visibility = Visibility.Visible;
                // レンダリングが完了してからフォーカスを当てる
                // これをしないと、うまくフォーカスが当たらない
                DispatcherExtension.BeginInvoke(this.Dispatcher, new Action(() =>
                {
                    tbInputName.Focus();
                }));
            }
        }

        /// <summary>
        /// Losing focus ends editing and commits, just as Enter does.
        /// </summary>
        private void tbInputName_LostFocus(object sender, RoutedEventArgs e)
        {
            // 編集モード終了
            this.CommitInputName();
        }

        /// <summary>
        /// 編集モードを終了し、入力した名前への変更をViewModelのコマンドで行う（1回の編集で1回だけ）
        /// </summary>
        private void CommitInputName()
        {
            // This guard makes the commit happen once per edit. For example, Enter hides the box
            // and commits, and the LostFocus that follows then finds it hidden and returns.
            if (tbInputName.Visibility != Visibility.Visible)
            {
                return;
            }
            // The box is hidden before the command runs, so a focus change during the command
            // cannot commit a second time.
            tbInputName.Visibility = Visibility.Hidden;
            (this.DataContext as SelectFolderViewModel)?.FolderNameChangedCommand.Execute(tbInputName.Text);
        }

        private void tbInputName_GotFocus(object sender, RoutedEventArgs e)
        {
            // 文字列に全選択する
            tbInputName.SelectAll();
        }

        private void tbInputName_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Only Return is handled; other keys go to the text box as normal input.
                case Key.Return:
                    // 編集モード終了
                    this.CommitInputName();
                    break;
            }
        }
    }

    /// <summary>
    /// The payload stored in the DataObject under Defines.ThumbnailDragDataFormatString. BeginDrag
    /// creates it, and DragOver and Drop read it back.
    /// </summary>
    internal class ThumbnailDragData
    {
        /// <summary>
        /// The Name of the source folder's view model, used as the origin of the Move operation.
        /// </summary>
        public string FromFolderName { get; }

        /// <summary>
        /// The selected photos, stored as the array that was passed in.
        /// </summary>
        public PhotoData[] PhotoData { get; }

        public ThumbnailDragData(string fromFolderName, PhotoData[] photoDataArray)
        {
            this.FromFolderName = fromFolderName;
            this.PhotoData = photoDataArray;
        }
    }
}
