/*
 * Code-behind for one preview image. It shows the menu buttons only inside MainWindow and starts a
 * drag of the bound photo once the mouse moves past the system drag distance. A click either opens
 * a zoom window centered on the click point or asks the enclosing panel to select this image.
 * During a drag, a ghost image follows the cursor through QueryContinueDrag and is removed when
 * DoDragDrop returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RenvaRen.Data;
using RenvaRen.Data.Photo;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using RenvaRen.View.Drag;
using RenvaRen.View.Dialog;
using RenvaRen.View.Main.SelectArea;
using RenvaRen.ViewModel.Main;
using RenvaRen.ViewModel.Main.PreviewArea;

namespace RenvaRen.View.Main.PreviewArea {
    /// <summary>
    /// PreviewImageView.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewImageView : UserControl {

		private FrameworkElement mouseDownElement;

		private Point mStartDragPoint;

		private DragGhost ghost;

		public bool ShowLockButton {
			set {
				tbLockButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public PreviewImageView() {
			InitializeComponent();

			this.Loaded += PreviewImageView_Loaded;
		}

		/// <summary>
		/// ロード時
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PreviewImageView_Loaded(object sender, RoutedEventArgs e) {
			var w = this.FindAncestor<Window>();

			// モニタ表示の時はメニューボタンを表示しない
			if( w is MainWindow ) {
				panelMenuButtons.Visibility = Visibility.Visible;
			} else {
				panelMenuButtons.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// ドラッグ開始
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Mouse-down only records the pressed element and the start point in window
			// coordinates, and the move handler measures against them.
			this.mouseDownElement = e.Source as FrameworkElement;

			// ドラッグ開始ポイントの取得
			this.mStartDragPoint = e.GetPosition( null );
		}

		/// <summary>
		/// ドラッグ中
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_PreviewMouseMove( object sender, MouseEventArgs e ) {
			if( e.LeftButton != MouseButtonState.Pressed ) {
				return;
			}

			Point point = e.GetPosition( null );
			// A reported position of exactly (0,0) never starts a drag.
			if (point.X == 0 && point.Y == 0) {
				return;
			}

			// ドラッグ中の移動量から、ドラッグ中かどうかの判定
			if( ( Math.Abs( point.X - this.mStartDragPoint.X ) <= SystemParameters.MinimumHorizontalDragDistance )
				 && ( Math.Abs( point.Y - this.mStartDragPoint.Y ) <= SystemParameters.MinimumVerticalDragDistance ) ) {
				return;
			}

			if (this.mouseDownElement != null) {
				this.mouseDownElement.ReleaseMouseCapture();
			}

			var model = this.DataContext as PreviewImageViewModel;
			if( model == null ) {
				return;
			}

			// The ghost is built once per drag from the pressed button's image, as a 100 by 100
			// GhostView with count 1 so its file-count badge is hidden, and it is placed on a Grid
			// found in the window.
			if( this.ghost == null ) {
				var main = this.FindAncestor<Window>();
				var grid = main.GetDescendantByType<Grid>();

				var gv = new GhostView( (sender as System.Windows.Media.Visual).GetDescendantByType<Image>( ).Source, 1 );
				gv.Measure( new Size( 100, 100 ) );
				gv.Arrange( new Rect( 0, 0, 100, 100 ) );

				this.ghost = new DragGhost( grid, gv, 0.8, GhostAlignment.MiddleCenter, new Point( 0, 20 ) );
				this.ghost.Show();
			}

			var dragData = new ThumbnailDragData( null, new PhotoData[] { model.PhotoData } );
			var data = new DataObject( Defines.ThumbnailDragDataFormatString, dragData );
			// DoDragDrop blocks until the drop completes or is cancelled. The ghost is then
			// removed and cleared, so the next drag builds a new one.
			DragDrop.DoDragDrop( sender as DependencyObject, data, DragDropEffects.Move );

			if (this.ghost != null) {
				this.ghost.Remove();
			}
			this.ghost = null;
		}

		private void Button_QueryContinueDrag(object sender, QueryContinueDragEventArgs e) {
			if (this.ghost != null) {
				// Runs repeatedly while dragging and moves the ghost to the cursor position
				// relative to this control.
				this.ghost.Position = CursorInfo.GetNowPosition(this);
			}
		}

		private void Button_ContextMenuOpen(object sender, RoutedEventArgs e) {
			var b = sender as Button;
			b.ContextMenu.PlacementTarget = b;
			b.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			b.ContextMenu.IsOpen = true;
		}

		private void Button_Click( object sender, RoutedEventArgs e ) {
			var model = this.DataContext as PreviewImageViewModel;
			if( model == null ) {
				return;
			}

			if( model.IsSelected ) {
				var image = model.PreviewImage;
				if( image == null ) {
					return;
				}

				// PointToScreen returns device pixels, so both points are divided by the DPI
				// factor to match window units.
				var dpi = this.GetDpiScaleFactor();

				// プレビュー画像上のマウスクリックポイント取得
				var clickPoint = Mouse.GetPosition( this.btnPreviewImage );

				// クリックしたスクリーン上の位置を算出
				var screenPoint = this.btnPreviewImage.PointToScreen( clickPoint );
				screenPoint.X /= dpi.X;
				screenPoint.Y /= dpi.Y;

				// プレビュー画像エリアのスクリーン座標を算出
				var areaOrigin = this.btnPreviewImage.PointToScreen( new Point( 0, 0 ) );
				areaOrigin.X /= dpi.X;
				areaOrigin.Y /= dpi.Y;
				var area = new Rect(areaOrigin, this.btnPreviewImage.RenderSize);

				// 拡大画像のウインドウサイズ
				int ns = ConfigManager.GetIntValue( "PREVIEW_IMAGE_ZOOM_SIZE" );

				// 拡大表示
				var zoomDlg = new ZoomDialog() {
					Owner = Application.Current.MainWindow,
					Image = image,
					Width = ns,
					Height = ns,
					Left = screenPoint.X - ns / 2,
					Top = screenPoint.Y - ns / 2,
					ClickPointOnPreview = clickPoint,
					PreviewImageArea = area,
					ShowInTaskbar = false
				};
				// The square zoom window of side ns is centered on the click: with ns 400 and a
				// click at screen x 800, Left is 600.
				zoomDlg.ShowDialog();
			} else {
				// An unselected preview is selected through the panel's command instead of zoomed,
				// so the first click selects and a later click zooms.
				var panel = this.FindAncestor<PreviewPanel>();
				(panel.DataContext as PreviewPanelViewModel).ImageSelectedCommand.Execute(this.DataContext);
			}
		}
	}
}
