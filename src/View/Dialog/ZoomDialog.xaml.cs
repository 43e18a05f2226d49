/*
 * A zoom popup that follows the mouse over a preview image and shows an enlarged part of a bitmap
 * around the matching point. When activated, it captures the mouse, records the cursor's screen
 * position and applies the configured zoom ratio. Each mouse move then shifts the window by the
 * cursor's offset from that first position, kept inside the preview area, and realigns the image
 * under the window's center. The mouse wheel changes the scale, and losing focus or any click
 * closes the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using RenvaRen.Manager;
using RenvaRen.Util.Extension;
using System.Windows.Controls;

namespace RenvaRen.View.Dialog {
    public partial class ZoomDialog : Window {

        private bool mClosed = false;
        private bool activated = false;
        public Point ClickPointOnPreview { get; set; }
        public Rect PreviewImageArea { get; set; }
        private Point mFirstMousePos;

        public ZoomDialog() {
            InitializeComponent();
            // Windows7版の場合は、フォントをMeiryo UIに上書きする
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        public BitmapSource Image {
            set {
                imgZoomImage.Source = value;
                // The element is sized to the bitmap's pixel dimensions because UpdateZoomPreview
                // multiplies Width and Height by the scale to find the point to center.
                imgZoomImage.Width = value.PixelWidth;
                imgZoomImage.Height = value.PixelHeight;
            }
        }

        private void Image_MouseWheel(object sender, MouseWheelEventArgs e) {
            int delta = e.Delta > 0 ? 1 : -1;

            // Each wheel notch changes the scale by 10% of its current value, so 2.0 becomes 2.2
            // or 1.8. The result is then limited to the range 1 to 10.
            var newScaleX = scaleTransform.ScaleX + scaleTransform.ScaleX * 0.1 * delta;
            var newScaleY = scaleTransform.ScaleY + scaleTransform.ScaleY * 0.1 * delta;

            scaleTransform.ScaleX = System.Math.Min(System.Math.Max(newScaleX, 1), 10);
            scaleTransform.ScaleY = System.Math.Min(System.Math.Max(newScaleY, 1), 10);

            UpdateZoomPreview(GetMouseOffset());
        }

        private void Window_Deactivated(object sender, System.EventArgs e) {
            // The flag keeps Close from being called again once closing has started, whether by
            // click, deactivation or the Closed event.
            if (mClosed) { return; }
            mClosed = true;
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            if (mClosed) { return; }
            mClosed = true;
            Close();
        }

        private void Window_Activated(object sender, System.EventArgs e) {            
            this.CaptureMouse();

            var scaleFactor = this.GetDpiScaleFactor();
            var firstPos = Mouse.GetPosition(this);
            mFirstMousePos = PointToScreen(firstPos);
            // Dividing by the DPI factor converts physical screen pixels into the
            // device-independent units used by Left and Top.
            mFirstMousePos.X /= scaleFactor.X;
            mFirstMousePos.Y /= scaleFactor.Y;

            var zoomRatio = (double)ConfigManager.GetIntValue("PREVIEW_IMAGE_ZOOM_RATIO") / 100;
            scaleTransform.ScaleX = zoomRatio;
            scaleTransform.ScaleY = zoomRatio;

            // Until this is set, UpdateZoomWindow ignores mouse moves, because mFirstMousePos is
            // not yet recorded.
            activated = true;

            UpdateZoomWindow();
        }

        private void Window_Closed(object sender, System.EventArgs e) {
            mClosed = true;
        }

        private void Window_MouseMove(object sender, MouseEventArgs e) {
            UpdateZoomWindow();
        }

        private void UpdateZoomWindow() {
            if (!activated) { return; }
            
            var offset = GetMouseOffset();
            // ズームウインドウの大きさは固定のため幅の半分を使ってOK
            double halfSize = Width / 2;

            var left = mFirstMousePos.X + offset.X;
            var top = mFirstMousePos.Y + offset.Y;

            // ウインドウビューワの表示域内に収める
            Left = System.Math.Min(PreviewImageArea.Right, System.Math.Max(PreviewImageArea.Left, left)) - halfSize;
            Top = System.Math.Min(PreviewImageArea.Bottom, System.Math.Max(PreviewImageArea.Top, top)) - halfSize;

            UpdateZoomPreview(GetMouseOffset());
        }

        public void UpdateZoomPreview(Vector offset) {
            // ズームウインドウの大きさは固定のため幅の半分を使ってOK
            double halfSize = Width / 2;

            // ズーム表示位置調整
            var clickPoint = ClickPointOnPreview;
            clickPoint.Offset(offset.X, offset.Y);
            // These are fractions of the preview size, clamped to 0..1. A click at x 150 on a
            // 300-wide preview gives 0.5; with a 1000-pixel image at scale 2, posX is 1000, and
            // the canvas left becomes halfSize - 1000.
            double xratio = clickPoint.X / PreviewImageArea.Width;
            double yratio = clickPoint.Y / PreviewImageArea.Height;
            xratio = System.Math.Min(1, System.Math.Max(0, xratio));
            yratio = System.Math.Min(1, System.Math.Max(0, yratio));

            var posX = imgZoomImage.Width * xratio * scaleTransform.ScaleX;
            var posY = imgZoomImage.Height * yratio * scaleTransform.ScaleY;
            Canvas.SetLeft(imgZoomImage, halfSize - posX);
            Canvas.SetTop(imgZoomImage, halfSize - posY);
        }

        /// <summary>
        /// 初回マウスポジションからのオフセットを返します。
        /// </summary>
        private Vector GetMouseOffset() {
            var scaleFactor = this.GetDpiScaleFactor();
            var nowMousePos = Mouse.GetPosition(this);
            var nowScreenPos = PointToScreen(nowMousePos);
            nowScreenPos.X /= scaleFactor.X;
            nowScreenPos.Y /= scaleFactor.Y;

            // The offset is in device-independent units, matching mFirstMousePos.
            return nowScreenPos - mFirstMousePos;
        }
    }
}
