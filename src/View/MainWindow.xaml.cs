/*
 * Main-window code-behind that lays out the preview, select and thumbnail panes and hands the view
 * model the callbacks it needs to open dialogs, the mirror window, full-screen preview and exit.
 * Pane layouts are fixed MainWindowLayout tables; SetPaneLayout copies one onto the named grid
 * children and records the current and previous mode, which full-screen toggling and window-state
 * changes use to return to the earlier layout. At startup, OnSourceInitialized restores window
 * placement, layout and pane sizes from PreferenceManager. After the view model is attached, a
 * queued pass applies stored thumbnail and preview settings and opens command-line files. On
 * close, the window may ask to save the project, then writes placement, layout, pane sizes and
 * view-model sizes back to preferences.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RenvaRen.ViewModel;
using RenvaRen.Data;
using RenvaRen.Util;
using RenvaRen.Manager;
using RenvaRen.Util.Extension;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace RenvaRen.View
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Set to true only at the end of the queued startup work in MainWindow_DataContextChanged;
		/// MessageReceived ignores every message until then.
		/// </summary>
		private bool mVmInitialized = false;

		/// <summary>
		/// The single open mirror window, or null; its Closed handler resets this to null so
		/// ShowMirrorWindow and CanShowMirrorWindow allow a new one.
		/// </summary>
		private MirrorWindow mMirrorWindow = null;

		/// <summary>
		/// Each value selects one MainWindowLayout table in SetPaneLayout; the current value is
		/// written to preferences on close and reapplied in OnSourceInitialized.
		/// </summary>
		internal enum LayoutMode
		{
			Normal,
			PreviewMaximized,
			SelectMaximized,
			ThumbnailMaximized,
			PreviewMinimized,
			SelectMinimized,
			ThumbnailMinimized,
			PreviewFullScreen,
		}

		/// <summary>
		/// Chooses which icon style and background brush SetPaneLayout puts on the minimized strip;
		/// None leaves the icon style null and the brush untouched.
		/// </summary>
		internal enum eMinimizedPanelIcon
		{
			None,
			Preview,
			Select,
			Thumbnail,
		}

		/// <summary>
		/// mCurrentLayoutMode is the applied mode and mPreviewLayoutMode the one before the latest
		/// SetPaneLayout call, since every call shifts current into previous; mPreviewWindowState
		/// holds the window state captured when full screen was entered.
		/// </summary>
		private LayoutMode mCurrentLayoutMode = LayoutMode.Normal;
		private LayoutMode mPreviewLayoutMode = LayoutMode.Normal;
		private WindowState mPreviewWindowState = WindowState.Normal;

		public MainWindow()
			: base()
		{
			// Handlers are attached before InitializeComponent so a DataContext assigned while the
			// XAML loads is also seen.
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(MainWindow_DataContextChanged);

			this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
			this.PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);
			InitializeComponent();

			// Must follow InitializeComponent, because SetPaneLayout writes to the named panes,
			// splitters and buttons it creates.
			this.SetPaneLayout(LayoutMode.Normal);

			this.OverrideDefaultFontToMeiryoUIifWin7();
		}

		/// <summary>
		/// Ctrl+Alt with a numeric-keypad digit runs a filter command, e.g. Ctrl+Alt+NumPad6
		/// executes MenuChangeFilterOption with "LabelRed" and marks the key handled. Any other
		/// Ctrl+Alt key falls through to the arrow-key check below.
		/// </summary>
		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only the Alt and Ctrl bits are tested, so a held Shift does not stop the shortcut.
			if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
			{
				var vm = this.DataContext as MainWindowViewModel;
				if (vm == null)
				{
					return;
				}

				string filter = null;
				switch (e.Key)
				{
					case Key.NumPad0:
						filter = "Rating0";
						break;
					case Key.NumPad1:
						filter = "Rating1";
						break;
					case Key.NumPad2:
						filter = "Rating2";
						break;
					case Key.NumPad3:
						filter = "Rating3";
						break;
					case Key.NumPad4:
						filter = "Rating4";
						break;
					case Key.NumPad5:
						filter = "Rating5";
						break;
					case Key.NumPad6:
						filter = "LabelRed";
						break;
					case Key.NumPad7:
						filter = "LabelYellow";
						break;
					case Key.NumPad8:
						filter = "LabelGreen";
						break;
					case Key.NumPad9:
						filter = "LabelBlue";
						break;
				}
				if (filter != null)
				{
					vm.MenuChangeFilterOption.Execute(filter);
					e.Handled = true;
					return;
				}
			}
			// Left and Right step the thumbnail selection only when the preview panel is the event
			// source; marking them handled keeps the panel from also processing those keys.
			if (e.Source is View.Main.PreviewPanel)
			{
				var vm = this.DataContext as MainWindowViewModel;
				if (vm == null)
				{
					return;
				}
				if (e.Key == Key.Right)
				{
					vm.MenuSelectNextThumbnailImage.Execute(null);
					e.Handled = true;
				}
				else if (e.Key == Key.Left)
				{
					vm.MenuSelectPrevThumbnailImage.Execute(null);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// The handler is async void, so it sets e.Cancel before its only await: the window reads
		/// Cancel when the handler first returns, and setting it afterwards would have no effect.
		/// Any answer other than Cancel or Ok falls through and the window closes without saving.
		/// </summary>
		private async void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
			if (RenvaRenManager.SharedManager().IsProjectChanged && vm != null)
			{
				var result = vm.ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_SAVE_PROJECT_WHEN_EXIT"),
					AppWords.GetString("IDS_BUTTON_YES"),
					AppWords.GetString("IDS_BUTTON_CANCEL"),
					AppWords.GetString("IDS_BUTTON_NO"));
				if (result == View.Dialog.OkCancelDialog.eResult.Cancel)
				{
					// 閉じるのをキャンセルするイベント
					e.Cancel = true;
					return;
				}
				else if (result == View.Dialog.OkCancelDialog.eResult.Ok)
				{
					// 保存を待つ間は閉じず、保存できたら閉じ直す
					e.Cancel = true;
					// If the save reports failure, the window simply stays open with Cancel
					// already set.
					if (await vm.SaveProject())
					{
						// Queued Close runs MainWindow_Closing again from the start, so the
						// unsaved-project check is repeated and the preferences below are written
						// on that pass.
						_ = this.Dispatcher.BeginInvoke(new Action(this.Close));
					}
					return;
				}
			}

			Win32API.WINDOWPLACEMENT placement;
			// The placement's normalPosition holds the restored bounds even while the window is
			// maximized, so the stored size is the one to return to. For example, Left 100 and
			// Right 1300 give a width of 1200.
			Win32API.GetWindowPlacement(new WindowInteropHelper(this).Handle, out placement);
			var left = placement.normalPosition.Left;
			var top = placement.normalPosition.Top;
			var width = placement.normalPosition.Right - placement.normalPosition.Left;
			var height = placement.normalPosition.Bottom - placement.normalPosition.Top;
			var rect = new Rect(left, top, width, height);
			PreferenceManager pref = PreferenceManager.SharedPreference();
			pref.WindowPosition = rect;
			// Stored as the raw show command; OnSourceInitialized turns every value but maximized
			// into normal, so a minimized window reopens normal.
			pref.WindowState = (int)placement.showCmd;
			pref.LayoutMode = mCurrentLayoutMode;
			pref.PreviewAreaWidth = this.cdPreviewColumn.ActualWidth;
			pref.ThumbnailAreaHeight = this.rdThumbnailRow.ActualHeight;
			// Window and pane settings are saved even without a view model; only the view-model
			// sizes and preview type depend on it.
			if (vm != null)
			{
				pref.ThumbnailAreaThumbnailSize = vm.ThumbnailImageSizeType;
				pref.SelectAreaThumbnailSize = vm.SelectImageSizeType;
				pref.PreviewType = vm.PreviewPanelData.PreviewType;
			}
			pref.Save();
		}

		/// <summary>
		/// Each MainWindowViewModel that becomes the DataContext receives this window's dialog,
		/// mirror, full-screen and exit callbacks. The remaining startup work is queued on the
		/// dispatcher so it runs after the current work finishes. Stored sizes and preview type
		/// replace the view-model defaults only when they are defined enum members.
		/// </summary>
		private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				return;
			}
			vm.RequestOpenOrderWindow += new MainWindowViewModel.RequestOpenOrderWindowEventHandler(Vm_RequestOpenOrderWindow);
			vm.ShowDialogFunc = ShowModalDialog;
			vm.ShowModelessDialogFunc = ShowModelessDialog;
			vm.ShowMirrorWindowFunc = ShowMirrorWindow;
			vm.CanShowMirrorWindow = CanShowMirrorWindow;
			vm.TogglePreviewFullScreenFunc = TogglePreviewFullScreen;
			vm.ExitApplicationAction = () =>
			{
				this.Close();
			};
			vm.PropertyChanged += Vm_PropertyChanged;

			this.Dispatcher.BeginInvoke(() =>
				{
					// VieModelのデフォルト値(サムネイル小、プレビュー画像ON)を変更する
					PreferenceManager pref = PreferenceManager.SharedPreference();
					if (Enum.IsDefined(typeof(eThumbnailSize), pref.ThumbnailAreaThumbnailSize))
					{
						vm.SetThumbnailSize(ePanelArea.Thumbnail, pref.ThumbnailAreaThumbnailSize, true);
					}
					if (Enum.IsDefined(typeof(eThumbnailSize), pref.SelectAreaThumbnailSize))
					{
						vm.SetThumbnailSize(ePanelArea.Select, pref.SelectAreaThumbnailSize, true);
					}
					if (Enum.IsDefined(typeof(RenvaRen.Data.Photo.ePreviewType), pref.PreviewType))
					{
						vm.SetPreviewType(pref.PreviewType, true);
					}

					if (App.ShowReleaseNote)
					{
						var dlg = new View.Dialog.VersionInfoDialog(false);
						this.ShowModalDialog(dlg);
					}

					// After "--Updated" is removed, only the first argument is tested for the
					// ".evi" suffix (case-sensitive). For example, {"a.evi", "b.jpg"} opens only
					// a.evi, while {"dir", "x.evi"} passes both paths to
					// addFilesAndFoldersToManager.
					string[] args = ((App)Application.Current).Args;
					args = args.Where((t) => { return t != "--Updated"; }).ToArray();
					if (args.Any())
					{
						if (args.First().EndsWith(".evi"))
						{
							vm.OpenProjectFile(args.First());
						}
						else
						{
							vm.addFilesAndFoldersToManager(args);
						}
					}

					// Reached only after the release-note dialog, if shown, has closed, because
					// ShowModalDialog blocks until then.
					this.mVmInitialized = true;
				});
		}

		/// <summary>
		/// Only ThumbnailAreaMinHeight matters here; the height check is queued so it runs after
		/// the notification returns rather than inside it.
		/// </summary>
		private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!(sender is MainWindowViewModel))
			{
				return;
			}
			if (e.PropertyName == "ThumbnailAreaMinHeight")
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.CheckThumbnailHeight();
				}));
			}
		}

		private void Vm_RequestOpenOrderWindow(object sender, MainWindowViewModel.RequestOpenOrderWindowEventArgs args)
		{
			// The order window is modal, owned by and centered on this window, and bound to the
			// view model carried in the event arguments.
			var win = new OrderWindow()
			{
				Owner = this,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				DataContext = args.ViewModel,
			};
			win.ShowDialog();
		}

		private bool ShowModalDialog(Window dialog)
		{
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowInTaskbar = false;
			// A window closed without setting DialogResult makes ShowDialog return false, so Value
			// yields false rather than throwing.
			return dialog.ShowDialog().Value;
		}

		/// <summary>
		/// Returns to its caller before the dialog appears; the queued callback then shows it with
		/// ShowDialog, and any exception it throws is discarded.
		/// </summary>
		private void ShowModelessDialog(Window dialog)
		{
			dialog.Owner = this;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			dialog.ShowInTaskbar = false;
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					dialog.ShowDialog();
				}
				catch (Exception)
				{
				}
			}));
		}

		private void ShowMirrorWindow()
		{
			// At most one mirror window exists; a second request while it is open does nothing.
			if (this.mMirrorWindow != null)
			{
				return;
			}

			// The mirror window shares this window's DataContext, so both show the same view-model
			// state.
			this.mMirrorWindow = new MirrorWindow(this.DataContext);
			this.mMirrorWindow.Owner = this;
			this.mMirrorWindow.ShowInTaskbar = false;
			this.mMirrorWindow.Closed +=
				(object s, EventArgs e) =>
				{
					this.mMirrorWindow = null;
				};
			this.mMirrorWindow.Show();
		}

		/// <summary>
		/// Only non-blank messages ending in ".evi" act, opening that project through the view
		/// model's confirming open. Messages are dropped before startup finishes, while a modal
		/// dialog runs on this thread, or without a view model.
		/// </summary>
		internal void MessageReceived(string message)
		{
			if (!this.mVmInitialized)
			{
				// ウィンドウが出る前に受け取っても動作しなくて良いの
				return;
			}
			if (ComponentDispatcher.IsThreadModal)
			{
				// ダイアログが開いているとき処理しない
				return;
			}

			var vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				return;
			}
			if (String.IsNullOrWhiteSpace(message))
			{
				return;
			}
			if (message.EndsWith(".evi"))
			{
				vm.OpenProjectFileWithConfirm(message);
			}
		}

		private bool CanShowMirrorWindow()
		{
			// Allowed only with more than one screen and no mirror window open.
			return WpfScreen.AllScreens().Count() > 1 && this.mMirrorWindow == null;
		}

		/// <summary>
		/// Leaves full screen only when the full-screen layout is active and the window is
		/// maximized; any other state enters it. Entering captures the window state before forcing
		/// Maximized, so a Normal window goes full screen and later returns to Normal with the
		/// layout it had before.
		/// </summary>
		private void TogglePreviewFullScreen()
		{
			if (this.mCurrentLayoutMode == LayoutMode.PreviewFullScreen && this.WindowState == WindowState.Maximized)
			{
				// mPreviewLayoutMode still names the layout from before full screen, because
				// entering full screen was the latest SetPaneLayout call.
				this.SetPaneLayout(this.mPreviewLayoutMode);
				this.WindowState = this.mPreviewWindowState;
			}
			else
			{
				this.SetPaneLayout(LayoutMode.PreviewFullScreen);
				this.mPreviewWindowState = this.WindowState;
				this.WindowState = WindowState.Maximized;
			}
		}

		/// <summary>
		/// Each pane button applies one fixed mode; all three restore buttons share
		/// btnRestore_Click and return to Normal.
		/// </summary>
		private void btnPreviewMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.PreviewMinimized);
		}

		private void btnPreviewMaximize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.PreviewMaximized);
		}

		private void btnSelectMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.SelectMinimized);
		}

		private void btnSelectMaximize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.SelectMaximized);
		}

		private void btnThumbnailMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.ThumbnailMinimized);
		}

		private void btnThumbnailMaximize_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.ThumbnailMaximized);
		}

		private void btnRestore_Click(object sender, RoutedEventArgs e)
		{
			this.SetPaneLayout(LayoutMode.Normal);
		}

		/// <summary>
		/// Each PaneSetting gives a grid placement and a visibility that SetPaneSetting applies;
		/// collapsed elements still receive a placement.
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
			MinimizedPanelIconType = eMinimizedPanelIcon.None,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
		};

		/// <summary>
		/// Maximized layouts leave one pane visible and collapse the other panes, the minimized
		/// strip and both splitters, showing only the restore buttons.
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
			MinimizedPanelIconType = eMinimizedPanelIcon.None,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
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
			MinimizedPanelIconType = eMinimizedPanelIcon.None,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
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
			MinimizedPanelIconType = eMinimizedPanelIcon.None,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
		};

		/// <summary>
		/// Minimized layouts show the minimized strip with that pane's icon and offer maximize but
		/// not minimize; the preview-minimized layout alone also hides the thumbnail info text.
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
			MinimizedPanelIconType = eMinimizedPanelIcon.Preview,
			ThumbnailInfoVisibility = Visibility.Collapsed,
			MenuBarVisibility = Visibility.Visible,
		};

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
			MinimizedPanelIconType = eMinimizedPanelIcon.Thumbnail,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
		};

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
			MinimizedPanelIconType = eMinimizedPanelIcon.Select,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Visible,
		};

		/// <summary>
		/// Same as PreviewMaximizedLayout except that the menu bar is collapsed as well.
		/// </summary>
		private MainWindowLayout PreviewFullScreenLayout = new MainWindowLayout()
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
			MinimizedPanelIconType = eMinimizedPanelIcon.None,
			ThumbnailInfoVisibility = Visibility.Visible,
			MenuBarVisibility = Visibility.Collapsed,
		};

		/// <summary>
		/// Every pane, splitter, button group, icon and the menu bar is written on each call, so
		/// any mode can follow any other.
		/// </summary>
		private void SetPaneLayout(LayoutMode mode)
		{
			MainWindowLayout layout;
			switch (mode)
			{
				case LayoutMode.Normal:         layout = this.NormalLayout;           break;
				case LayoutMode.PreviewMaximized:     layout = this.PreviewMaximizedLayout;     break;
				case LayoutMode.SelectMaximized:  layout = this.SelectMaximizedLayout;  break;
				case LayoutMode.ThumbnailMaximized: layout = this.ThumbnailMaximizedLayout; break;
				case LayoutMode.PreviewMinimized:     layout = this.PreviewMinimizedLayout;     break;
				case LayoutMode.SelectMinimized:  layout = this.SelectMinimizedLayout;  break;
				case LayoutMode.ThumbnailMinimized: layout = this.ThumbnailMinimizedLayout; break;
				case LayoutMode.PreviewFullScreen:    layout = this.PreviewFullScreenLayout;    break;
				default:                        layout = this.NormalLayout;           break;
			}

			this.SetPaneSetting(this.PreviewPane, layout.PreviewPaneSetting);
			this.SetPaneSetting(this.ThumbnailPane, layout.ThumbnailPaneSetting);
			this.SetPaneSetting(this.SelectPane, layout.SelectPaneSetting);
			this.SetPaneSetting(this.MinimizedPane, layout.MinimizedPaneSetting);
			this.SetPaneSetting(this.gridSplitterH, layout.HSplitterSetting);
			this.SetPaneSetting(this.gridSplitterV, layout.VSplitterSetting);

			this.SetButtonSetting(new FrameworkElement[] { this.btnPreviewMinimize, this.btnSelectMinimize, this.btnThumbnailMinimize }, layout.MinimizeButtonVisibility);
			this.SetButtonSetting(new FrameworkElement[] { this.btnPreviewMaximize, this.btnSelectMaximize, this.btnThumbnailMaximize }, layout.MaximizeButtonVisibility);
			this.SetButtonSetting(new FrameworkElement[] { this.btnPreviewRestore, this.btnSelectRestore, this.btnThumbnailRestore }, layout.RestoreButtonVisibility);

			Style style = null;
			switch (layout.MinimizedPanelIconType)
			{
				case eMinimizedPanelIcon.Preview:
					style = Application.Current.Resources["MinimizedPanelPreviewIconImageStyle"] as Style;
					// Replacing the brush in the application resources changes it for every
					// element that looks this key up dynamically, not only this window.
					Application.Current.Resources["MinimizedPanelBackgroundBrush"] = Application.Current.Resources["PreviewPanelBackgroundBrush"];
					break;
				case eMinimizedPanelIcon.Select:
					style = Application.Current.Resources["MinimizedPanelSelectIconImageStyle"] as Style;
					Application.Current.Resources["MinimizedPanelBackgroundBrush"] = Application.Current.Resources["SelectPanelBackgroundBrush"];
					break;
				case eMinimizedPanelIcon.Thumbnail:
					style = Application.Current.Resources["MinimizedPanelThumbnailIconImageStyle"] as Style;
					Application.Current.Resources["MinimizedPanelBackgroundBrush"] = Application.Current.Resources["ThumbnailPanelBackgroundBrush"];
					break;
			}
			this.imgMinimizedPanelIcon.Style = style;

			this.tbThumbnailInfo.Visibility = layout.ThumbnailInfoVisibility;

			this.panelMenuBar.Visibility = layout.MenuBarVisibility;

			// The full-screen button shows the leave-full-screen style only while full screen is
			// active, and the enter style otherwise.
			var styleKey = (mode == LayoutMode.PreviewFullScreen) ? "PreviewNormalScreenButtonStyle" : "PreviewFullScreenButtonStyle";
			this.btnPreviewFullScreen.Style = Application.Current.Resources[styleKey] as Style;

			// For example, going from Normal to PreviewFullScreen leaves previous = Normal and
			// current = PreviewFullScreen. Applying the same mode twice makes both equal.
			this.mPreviewLayoutMode = this.mCurrentLayoutMode;
			this.mCurrentLayoutMode = mode;
		}

		/// <summary>
		/// Writes the four grid attached properties and the visibility, so an element can move to
		/// any cell and span of the parent grid.
		/// </summary>
		private void SetPaneSetting(FrameworkElement elem, PaneSetting setting)
		{
			Grid.SetColumn(elem, setting.GridSetting.Column);
			Grid.SetRow(elem, setting.GridSetting.Row);
			Grid.SetColumnSpan(elem, setting.GridSetting.ColumnSpan);
			Grid.SetRowSpan(elem, setting.GridSetting.RowSpan);
			elem.Visibility = setting.Visibility;
		}

		private void SetButtonSetting(FrameworkElement[] buttons, Visibility visibility)
		{
			foreach (FrameworkElement button in buttons)
			{
				button.Visibility = visibility;
			}
		}

		private void ThumbnailPane_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			CheckThumbnailHeight();
		}

		/// <summary>
		/// Vertical scrolling is turned off only when the pane's height exactly equals the row
		/// minimum. For example, a minimum of 120 and an actual height of 120 disable it, while 121
		/// enables it.
		/// </summary>
		private void CheckThumbnailHeight()
		{
			bool is_vscroll_enable = this.ThumbnailPane.ActualHeight != this.rdThumbnailRow.MinHeight;
			this.ThumbnailPanel.ScrollVertically = is_vscroll_enable;
		}

		/// <summary>
		/// Limits follow the grid size, clamped at zero: a grid 900 high allows a thumbnail row up
		/// to 550, and one 1200 wide allows a preview column from 450 to 800. Below 850 wide the
		/// maximum falls under 450, and WPF then keeps the minimum.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.rdThumbnailRow.MaxHeight = Math.Max(0, this.grid.ActualHeight - 350);
			this.cdPreviewColumn.MinWidth = 450;
			this.cdPreviewColumn.MaxWidth = Math.Max(0, this.grid.ActualWidth - 400);
		}

		/// <summary>
		/// Both click handlers open the button's own context menu directly below the button.
		/// </summary>
		private void btnSelectImageSize_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			button.ContextMenu.IsOpen = true;
		}
		private void Button_ContextMenuOpen(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			button.ContextMenu.PlacementTarget = button;
			button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			button.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// The view model raises no change for the menus' check states, so a menu re-reads its
		/// bindings each time it opens.
		/// </summary>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			var menu = (ContextMenu)sender;
			// Clearing first guarantees a change even when the new context is the same object,
			// since reassigning an identical value raises no change. The context is null when the
			// placement target is not a FrameworkElement.
			menu.DataContext = null;
			menu.DataContext = (menu.PlacementTarget as FrameworkElement)?.DataContext;
		}

		/// <summary>
		/// Runs once the window handle exists but before the window is shown, which
		/// SetWindowPlacement needs.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			var pref = PreferenceManager.SharedPreference();

			Win32API.WINDOWPLACEMENT placement = new Win32API.WINDOWPLACEMENT();
			placement.length = Marshal.SizeOf(typeof(Win32API.WINDOWPLACEMENT));
			placement.flags = 0;
			placement.showCmd = (Win32API.SW)pref.WindowState.Value;

			var targetArea = pref.WindowPosition;
			var isArgumentsExist = targetArea != null;
			if (!isArgumentsExist)
			{
				Rect screen = WpfScreen.Primary.WorkingArea;

				// The default area is a percentage of the primary working area, centered. For
				// example, ratio 80 on 1920x1040 gives 1536x832 at X 192, Y 104.
				double size = ConfigManager.GetIntValue("DEFAULT_WINDOW_AREA_RATIO") / 100.0;

				targetArea = new Rect()
                {
                    Width = screen.Width * size,
                    Height = screen.Height * size,
                    X = screen.Width * ((1 - size) / 2.0),
                    Y = screen.Height * ((1 - size) / 2.0),
                };
			}
			
			if (placement.showCmd != Win32API.SW.SHOWMAXIMIZED)
			{
				placement.showCmd = Win32API.SW.SHOWNORMAL;
			}
			// The integer casts truncate fractional coordinates; Right and Bottom come from Rect
			// as X+Width and Y+Height.
			placement.normalPosition = new Win32API.RECT((int)targetArea.Value.X, (int)targetArea.Value.Y,
				(int)targetArea.Value.Right, (int)targetArea.Value.Bottom);

			Win32API.SetWindowPlacement(new WindowInteropHelper(this).Handle, ref placement);

			// Layout and pane sizes are restored only when a stored position exists; otherwise the
			// defaults set in the constructor remain.
			if (isArgumentsExist)
			{
				this.SetPaneLayout(pref.LayoutMode);
				// The stored preview width becomes a star weight, and the select column later gets
				// grid width minus 10 minus that width, so the pair splits the space in the saved
				// proportion. For example, a grid 1600 wide with 900 stored gives weights 900 and
				// 690.
				this.cdPreviewColumn.Width = new GridLength(pref.PreviewAreaWidth, System.Windows.GridUnitType.Star);
				// The grid has no width before its first layout, so this weight is set once it is loaded.
				this.Loaded += (s, args) => this.cdSelectColumn.Width = new GridLength(this.grid.ActualWidth - 10.0 - pref.PreviewAreaWidth, System.Windows.GridUnitType.Star);
				// The thumbnail row height is restored as a fixed pixel value.
				this.rdThumbnailRow.Height = new GridLength(pref.ThumbnailAreaHeight, System.Windows.GridUnitType.Pixel);
			}
		}

		/// <summary>
		/// Offers a copy only for file drops while no view-model dialog is open; everything else
		/// shows no-drop. Marking the event handled keeps the control's default effect from
		/// replacing this one.
		/// </summary>
		private void ThumbnailPane_DragOver(object sender, DragEventArgs e)
		{
			var vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				e.Effects = DragDropEffects.None;
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				e.Effects = !vm.IsDialogOpen ? DragDropEffects.Copy : DragDropEffects.None;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		private void ThumbnailPane_Drop(object sender, DragEventArgs e)
		{
			var vm = this.DataContext as MainWindowViewModel;
			if (vm == null)
			{
				return;
			}
			// The paths, folders included, go to the view model as they were dropped.
			var files = e.Data.GetData(DataFormats.FileDrop) as string[];
			vm.addFilesAndFoldersToManager(files);
		}

		/// <summary>
		/// When the window returns to Normal while in full screen, for instance through the title
		/// bar, the earlier layout comes back. TogglePreviewFullScreen's own state change reaches
		/// here only after it has already switched the layout, so this does nothing then.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e)
		{
			if ((this.WindowState == WindowState.Normal) && (this.mCurrentLayoutMode == LayoutMode.PreviewFullScreen))
			{
				this.SetPaneLayout(this.mPreviewLayoutMode);
			}
		}
	}
}
