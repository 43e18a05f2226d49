/*
 * A secondary window that shows a view model passed in from outside. It lays out preview,
 * thumbnail and select panes, a minimized strip and two splitters in one grid by applying one of
 * seven fixed layout presets. Pane buttons call SetPaneLayout, which copies the chosen preset onto
 * the grid elements, the button groups and the minimized strip's icon. Window placement is read
 * from the shared preferences in OnSourceInitialized and written back in Closing. A view model
 * property change and the thumbnail pane's size changes both decide whether the thumbnail panel
 * scrolls vertically.
 */
using RenvaRen.Manager;
using RenvaRen.Util.Extension;
using RenvaRen.ViewModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using static RenvaRen.View.MainWindow;

namespace RenvaRen.View
{
    /// <summary>
    /// MirrorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MirrorWindow : Window
    {
        /// <summary>
        /// Default arrangement: all three panes and both splitters are visible, the minimized strip
        /// is collapsed, and every pane offers minimize and maximize but not restore.
        /// </summary>
        private MainWindowLayout NormalLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Visible),
            ThumbnailPaneSetting = new PaneSetting(2, 1, 1, 3, Visibility.Visible),
            SelectPaneSetting = new PaneSetting(0, 3, 1, 1, Visibility.Visible),
            MinimizedPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            HSplitterSetting = new PaneSetting(1, 1, 1, 3, Visibility.Visible),
            VSplitterSetting = new PaneSetting(0, 2, 1, 1, Visibility.Visible),
            MinimizeButtonVisibility = Visibility.Visible,
            MaximizeButtonVisibility = Visibility.Visible,
            RestoreButtonVisibility = Visibility.Collapsed,
            MinimizedPanelIconType = eMinimizedPanelIcon.None
        };

        /// <summary>
        /// In each of the three maximized presets one pane gets the large span, every other pane
        /// and both splitters are collapsed, and only the restore buttons are shown.
        /// </summary>
        private MainWindowLayout PreviewMaximizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 3, 3, Visibility.Visible),
            ThumbnailPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            SelectPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            MinimizedPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            HSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            VSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Collapsed,
            RestoreButtonVisibility = Visibility.Visible,
            MinimizedPanelIconType = eMinimizedPanelIcon.None
        };

        private MainWindowLayout ThumbnailMaximizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            ThumbnailPaneSetting = new PaneSetting(0, 1, 3, 3, Visibility.Visible),
            SelectPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            MinimizedPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            HSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            VSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Collapsed,
            RestoreButtonVisibility = Visibility.Visible,
            MinimizedPanelIconType = eMinimizedPanelIcon.None
        };

        private MainWindowLayout SelectMaximizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            ThumbnailPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            SelectPaneSetting = new PaneSetting(0, 1, 3, 3, Visibility.Visible),
            MinimizedPaneSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            HSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            VSplitterSetting = new PaneSetting(0, 1, 1, 1, Visibility.Collapsed),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Collapsed,
            RestoreButtonVisibility = Visibility.Visible,
            MinimizedPanelIconType = eMinimizedPanelIcon.None
        };

        /// <summary>
        /// In each of the three minimized presets the named pane is collapsed and the minimized
        /// strip is shown with an icon type naming that pane. Minimize buttons are hidden, maximize
        /// buttons are shown and restore buttons are hidden.
        /// </summary>
        private MainWindowLayout PreviewMinimizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 3, 1, Visibility.Collapsed),
            ThumbnailPaneSetting = new PaneSetting(0, 1, 3, 1, Visibility.Visible),
            SelectPaneSetting = new PaneSetting(0, 3, 3, 1, Visibility.Visible),
            MinimizedPaneSetting = new PaneSetting(0, 0, 3, 1, Visibility.Visible),
            HSplitterSetting = new PaneSetting(1, 1, 1, 3, Visibility.Collapsed),
            VSplitterSetting = new PaneSetting(0, 2, 3, 1, Visibility.Visible),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Visible,
            RestoreButtonVisibility = Visibility.Collapsed,
            MinimizedPanelIconType = eMinimizedPanelIcon.Preview
        };

        /// <summary>
        /// Like the preview-minimized preset, this one hides the horizontal splitter and keeps the
        /// vertical one.
        /// </summary>
        private MainWindowLayout ThumbnailMinimizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 3, 1, Visibility.Visible),
            ThumbnailPaneSetting = new PaneSetting(2, 1, 1, 3, Visibility.Collapsed),
            SelectPaneSetting = new PaneSetting(0, 3, 3, 1, Visibility.Visible),
            MinimizedPaneSetting = new PaneSetting(0, 0, 3, 1, Visibility.Visible),
            HSplitterSetting = new PaneSetting(1, 1, 1, 3, Visibility.Collapsed),
            VSplitterSetting = new PaneSetting(0, 2, 3, 1, Visibility.Visible),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Visible,
            RestoreButtonVisibility = Visibility.Collapsed,
            MinimizedPanelIconType = eMinimizedPanelIcon.Thumbnail
        };

        /// <summary>
        /// Unlike the other two minimized presets, this one keeps the horizontal splitter and
        /// collapses the vertical one, since the remaining preview and thumbnail panes sit side by
        /// side.
        /// </summary>
        private MainWindowLayout SelectMinimizedLayout = new MainWindowLayout()
        {
            PreviewPaneSetting = new PaneSetting(0, 1, 1, 3, Visibility.Visible),
            ThumbnailPaneSetting = new PaneSetting(2, 1, 1, 3, Visibility.Visible),
            SelectPaneSetting = new PaneSetting(0, 3, 1, 1, Visibility.Collapsed),
            MinimizedPaneSetting = new PaneSetting(0, 0, 3, 1, Visibility.Visible),
            HSplitterSetting = new PaneSetting(1, 1, 1, 3, Visibility.Visible),
            VSplitterSetting = new PaneSetting(0, 2, 1, 1, Visibility.Collapsed),
            MinimizeButtonVisibility = Visibility.Collapsed,
            MaximizeButtonVisibility = Visibility.Visible,
            RestoreButtonVisibility = Visibility.Collapsed,
            MinimizedPanelIconType = eMinimizedPanelIcon.Select
        };

        public MirrorWindow(object dataContext)
        {
            DataContext = dataContext;

            // Any other kind of data context leaves vm null, so the window then never reacts to
            // thumbnail height changes from the model.
            var vm = DataContext as MainWindowViewModel;
            if (vm != null)
            {
                // The subscription is made before InitializeComponent and removed when the window
                // closes.
                vm.PropertyChanged += Vm_PropertyChanged;
                // The lambda captures vm, so the same instance that was subscribed is unsubscribed
                // even if DataContext is replaced later.
                Closed += (s, e) => vm.PropertyChanged -= Vm_PropertyChanged;
            }

            // SetPaneLayout below writes to named elements created here, so it has to come after
            // this call.
            InitializeComponent();
            SetPaneLayout(LayoutMode.Normal);
            // Placement is saved on Closing rather than Closed, while the window handle still
            // exists for GetWindowPlacement.
            Closing += MirrorWindow_Closing;
            Util.Extension.WindowExtension.OverrideDefaultFontToMeiryoUIifWin7(this);
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications whose sender is not the main view model are ignored.
            if (!(sender is MainWindowViewModel))
            {
                return;
            }

            if (e.PropertyName == "ThumbnailAreaMinHeight")
            {
                // The check is queued on the window's dispatcher, so it runs on the UI thread
                // after the notification has returned instead of inside it.
                this.Dispatcher.BeginInvoke(() =>
                {
                    CheckThumbnailHeight();
                });
            }
        }

        private void MirrorWindow_Closing(object sender, CancelEventArgs e)
        {
            Util.Win32API.WINDOWPLACEMENT placement;
            // normalPosition holds the restored bounds even when the window is maximized or
            // minimized, so a maximized window still saves its normal size.
            Util.Win32API.GetWindowPlacement(new System.Windows.Interop.WindowInteropHelper(this).Handle, out placement);
            var x = placement.normalPosition.Left;
            var y = placement.normalPosition.Top;
            // The Win32 rectangle stores edges, so width and height are edge differences; left
            // 100, top 50, right 900, bottom 650 becomes a Rect at (100, 50) of 800 by 600.
            var w = placement.normalPosition.Right - placement.normalPosition.Left;
            var h = placement.normalPosition.Bottom - placement.normalPosition.Top;
            var rect = new Rect(x, y, w, h);

            PreferenceManager.SharedPreference().MirrorWindowPosition = rect;
            // The show state is stored as an int and cast back to SW in OnSourceInitialized.
            PreferenceManager.SharedPreference().MirrorWindowState = (int)placement.showCmd;
            PreferenceManager.SharedPreference().Save();
        }

        #region イベントハンドラ

        // プレビュー
        private void btnPreviewMinimize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.PreviewMinimized);
        }

        private void btnPreviewMaximize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.PreviewMaximized);
        }

        // png/拡張子
        private void btnSelectMinimize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.SelectMinimized);
        }

        private void btnSelectMaximize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.SelectMaximized);
        }

        // サムネイル
        private void btnThumbnailMinimize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.ThumbnailMinimized);
        }

        private void btnThumbnailMaximize_Click(object sender, RoutedEventArgs e)
        {
            SetPaneLayout(LayoutMode.ThumbnailMaximized);
        }

        // プレビュー、png/拡張子、サムネイル共通
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // All three panes' restore buttons share this handler and return to the normal layout.
            SetPaneLayout(LayoutMode.Normal);
        }

        /// <summary>
        /// ペインの状態に応じたレイアウト設定
        /// </summary>
        /// <param name="mode">ペイン状態</param>
        private void SetPaneLayout(MainWindow.LayoutMode mode)
        {
            MainWindowLayout layout;
            // Any mode without its own case falls back to the normal layout.
            switch (mode)
            {
                case LayoutMode.Normal:
                    layout = NormalLayout;
                    break;
                case LayoutMode.PreviewMaximized:
                    layout = PreviewMaximizedLayout;
                    break;
                case LayoutMode.SelectMaximized:
                    layout = SelectMaximizedLayout;
                    break;
                case LayoutMode.ThumbnailMaximized:
                    layout = ThumbnailMaximizedLayout;
                    break;
                case LayoutMode.PreviewMinimized:
                    layout = PreviewMinimizedLayout;
                    break;
                case LayoutMode.SelectMinimized:
                    layout = SelectMinimizedLayout;
                    break;
                case LayoutMode.ThumbnailMinimized:
                    layout = ThumbnailMinimizedLayout;
                    break;
                default:
                    layout = NormalLayout;
                    break;
            }
            // Each grid element gets its row, column, spans and visibility from the preset, so
            // switching modes fully overwrites the previous arrangement.
            SetPaneSetting(PreviewPane, layout.PreviewPaneSetting);
            SetPaneSetting(ThumbnailPane, layout.ThumbnailPaneSetting);
            SetPaneSetting(SelectPane, layout.SelectPaneSetting);
            SetPaneSetting(MinimizedPane, layout.MinimizedPaneSetting);
            SetPaneSetting(gridSplitterH, layout.HSplitterSetting);
            SetPaneSetting(gridSplitterV, layout.VSplitterSetting);
            // Buttons are switched as groups of three, so every pane header shows the same kind of
            // button at a time.
            SetButtonSetting(new FrameworkElement[] { btnPreviewMinimize, btnSelectMinimize, btnThumbnailMinimize }, layout.MinimizeButtonVisibility);
            SetButtonSetting(new FrameworkElement[] { btnPreviewMaximize, btnSelectMaximize, btnThumbnailMaximize }, layout.MaximizeButtonVisibility);
            SetButtonSetting(new FrameworkElement[] { btnPreviewRestore, btnSelectRestore, btnThumbnailRestore }, layout.RestoreButtonVisibility);

            // For the None icon type the style stays null, which clears the icon image's style,
            // and the background brush keeps its last value.
            Style iconStyle = null;
            switch (layout.MinimizedPanelIconType)
            {
                case eMinimizedPanelIcon.Preview:
                    iconStyle = Application.Current.Resources["MinimizedPanelPreviewIconImageStyle"] as Style;
                    // The brush is written into application-level resources, so it changes for
                    // everything that resolves that key, not only this window.
                    Application.Current.Resources["MirrorMinimizedPanelBackgroundBrush"] = Application.Current.Resources["PreviewPanelBackgroundBrush"];
                    break;
                case eMinimizedPanelIcon.Select:
                    iconStyle = Application.Current.Resources["MinimizedPanelSelectIconImageStyle"] as Style;
                    Application.Current.Resources["MirrorMinimizedPanelBackgroundBrush"] = Application.Current.Resources["SelectPanelBackgroundBrush"];
                    break;
                case eMinimizedPanelIcon.Thumbnail:
                    iconStyle = Application.Current.Resources["MinimizedPanelThumbnailIconImageStyle"] as Style;
                    Application.Current.Resources["MirrorMinimizedPanelBackgroundBrush"] = Application.Current.Resources["ThumbnailPanelBackgroundBrush"];
                    break;
            }
            imgMinimizedPanelIcon.Style = iconStyle;
        }
        private void SetPaneSetting(FrameworkElement elem, PaneSetting setting)
        {
            // Grid placement is set through the Grid attached properties on the element itself.
            Grid.SetColumn(elem, setting.GridSetting.Column);
            Grid.SetRow(elem, setting.GridSetting.Row);
            Grid.SetColumnSpan(elem, setting.GridSetting.ColumnSpan);
            Grid.SetRowSpan(elem, setting.GridSetting.RowSpan);
            elem.Visibility = setting.Visibility;
        }
        private void SetButtonSetting(FrameworkElement[] buttons, Visibility visibility)
        {
            foreach (var button in buttons)
            {
                button.Visibility = visibility;
            }
        }
        #endregion

        private void ThumbnailPane_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CheckThumbnailHeight();
        }

        private void CheckThumbnailHeight()
        {
            // Scrolling is turned off only when the pane's height exactly equals the row's
            // minimum; with a minimum of 120, a height of 120 disables it and 121 enables it.
            var visible = ThumbnailPane.ActualHeight != rdThumbnailRow.MinHeight;
            ThumbnailPanel.ScrollVertically = visible;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The thumbnail row and the preview column each leave at least 350 pixels for the
            // other panes. On a window smaller than that the max values stay at zero.
            rdThumbnailRow.MaxHeight = Math.Max(0, grid.ActualHeight - 350);
            cdPreviewColumn.MinWidth = 350;
            // For a 1000 by 700 grid the thumbnail row can grow to 350 and the preview column
            // ranges from 350 to 650 pixels wide.
            cdPreviewColumn.MaxWidth = Math.Max(0, grid.ActualWidth - 350);
        }

        private void btnSelectImageSize_Click(object sender, RoutedEventArgs e)
        {
            // The click opens the button's context menu directly, anchored to the button and
            // dropped below it.
            var btn = sender as Button;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Same behaviour as the image size button, shared by other buttons wired to this handler.
        /// </summary>
        private void Button_ContextMenuOpen(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// SourceInitialized runs after the window handle is created and before the window is
        /// shown, so the placement applies without a visible jump.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The stored position is nullable; null means no position has been saved yet.
            var rct = PreferenceManager.SharedPreference().MirrorWindowPosition;

            Util.Win32API.WINDOWPLACEMENT placement = new Util.Win32API.WINDOWPLACEMENT();
            // SetWindowPlacement requires length to hold the structure's size.
            placement.length = Marshal.SizeOf(typeof(Util.Win32API.WINDOWPLACEMENT));
            placement.flags = 0;
            placement.showCmd = (Util.Win32API.SW)PreferenceManager.SharedPreference().MirrorWindowState;

            // Without a saved position, the window is centred on the first non-primary screen, or
            // on the primary one if none exists.
            if (rct == null)
            {
                var screen = Util.WpfScreen.AllScreens().Where(t => t != Util.WpfScreen.Primary).FirstOrDefault();
                var workArea = screen?.WorkingArea ?? Util.WpfScreen.Primary.WorkingArea;
                // The percentage is divided by 100.0 so the ratio stays fractional; with 80 and a
                // 1920 by 1040 work area at (0, 0) the rectangle is 1536 by 832 at (192, 104).
                var screenRatio = ConfigManager.GetIntValue("DEFAULT_WINDOW_AREA_RATIO") / 100.0;
                rct = new Rect()
                {
                    Width = workArea.Width * screenRatio,
                    Height = workArea.Height * screenRatio,
                    X = workArea.Left + workArea.Width * ((1 - screenRatio) / 2),
                    Y = workArea.Top + workArea.Height * ((1 - screenRatio) / 2),
                };
            }

            // Every saved state other than maximized, including minimized, becomes normal, so the
            // window never reopens minimized.
            if (placement.showCmd != Util.Win32API.SW.SHOWMAXIMIZED)
            {
                placement.showCmd = Util.Win32API.SW.SHOWNORMAL;
            }

            // Coordinates are truncated to int, and right and bottom come from the Rect's X plus
            // Width and Y plus Height.
            placement.normalPosition =
                new Util.Win32API.RECT((int)rct.Value.X, (int)rct.Value.Y, (int)rct.Value.Right, (int)rct.Value.Bottom);

            Util.Win32API.SetWindowPlacement(new System.Windows.Interop.WindowInteropHelper(this).Handle, ref placement);
        }
    }
}
