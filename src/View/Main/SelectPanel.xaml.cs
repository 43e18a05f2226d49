/*
 * Keeps this panel's folder list scrolled to the same relative position as other panels that share
 * a SelectPanelViewModel. When SyncOwner is true, scrolling svFolderList writes its offset and
 * scrollable height into the view model. Otherwise the panel follows the view model and scrolls to
 * the same fraction of its own scrollable height. Mouse-wheel input that reaches the top or bottom
 * of an inner scroll viewer is passed on to the outer list one line at a time.
 */
using RenvaRen.Util.Extension;
using RenvaRen.View.Drag;
using RenvaRen.ViewModel.Main;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenvaRen.View.Main
{
    /// <summary>
    /// SelectPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectPanel : UserControl
    {



        public SelectPanel()
        {
            InitializeComponent();
            DataContextChanged += SelectPanel_DataContextChanged;

        }


        /// <summary>
        /// Moves the subscription from the old context to the new one; the first sync is deferred
        /// so the scroll viewer has laid out before it is moved.
        /// </summary>
        private void SelectPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first means a replaced view model can no longer move this panel.
            if (e.OldValue is SelectPanelViewModel oldVm) oldVm.PropertyChanged -= Vm_PropertyChanged;
            var vm = DataContext as SelectPanelViewModel;
            if (vm == null) return;
            vm.PropertyChanged += Vm_PropertyChanged;


            // Deferred through the dispatcher so svFolderList has a scrollable height by the time
            // the fraction is applied.
            this.Dispatcher.BeginInvoke(() =>
            {
                UpdateScrollPosition();
            });
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The owner wrote these values itself in svFolderList_ScrollChanged, so reacting here
            // would scroll it again from its own output.
            if (SyncOwner) return;
            if (e.PropertyName == nameof(SelectPanelViewModel.ContentVerticalOffset) ||
               e.PropertyName == nameof(SelectPanelViewModel.ScrollableHeight))
            {
                UpdateScrollPosition();
            }
        }

        public bool ShowMenuButtons
        {
            set
            {
                panelMenuButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

            }
        }

        public bool SyncOwner
        {
            get;set;
        }

        void UpdateScrollPosition()
        {
            var vm = DataContext as SelectPanelViewModel;
            if (vm == null) return;
            // For example, an owner offset of 150 over a scrollable height of 300 gives 0.5, and a
            // local scrollable height of 800 then scrolls to 400. A zero height yields 0 instead
            // of dividing by zero.
            var percent = vm.ScrollableHeight == 0 ? 0 : vm.ContentVerticalOffset / vm.ScrollableHeight;
            svFolderList.ScrollToVerticalOffset(svFolderList.ScrollableHeight * percent);
        }

        /// <summary>
        /// An inner scroll viewer that has hit its end would swallow the wheel, so the outer list
        /// is stepped instead. A negative Delta means the wheel turned down.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {

            var obj = e.OriginalSource;
            // Wheel input aimed at svFolderList itself is left to its normal scrolling.
            if (obj == sender)
            {
                return;
            }
            ScrollViewer sv = null;
            if (obj is ScrollViewer)
            {
                sv = obj as ScrollViewer;
            }
            else
            {
                sv = (obj as DependencyObject).FindAncestor<ScrollViewer>();

            }
            if (sv == null) return;
            if (sv.VerticalOffset == sv.ScrollableHeight && e.Delta < 0)
            {
                svFolderList.LineDown();
            }
            else if (sv.VerticalOffset == 0 && e.Delta >= 0)
            {
                svFolderList.LineUp();
            }
        }

        private bool ShowDialog(Window dialog)
        {

            dialog.Owner = Application.Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return dialog.ShowDialog().Value;
        }

        private void svFolderList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A follower reapplies the shared fraction after any local scroll change, so it snaps
            // back to the owner's position.
            if (!SyncOwner)
            {
                UpdateScrollPosition();
                return;
            }
            var vm = DataContext as SelectPanelViewModel;
            if (vm == null) return;

            vm.ContentVerticalOffset = svFolderList.ContentVerticalOffset;
            vm.ScrollableHeight = svFolderList.ScrollableHeight;
        }
    }
}
