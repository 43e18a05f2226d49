/*
 * Draws a semi-transparent copy of a dragged element at the pointer, as an adorner over the
 * adorned element. The caller builds it, calls Show to place it in that element's adorner layer,
 * sets Position as the pointer moves, and calls Remove at the end. Each Position change asks the
 * layer to update, and the layer then reads the pointer's new spot back through
 * GetDesiredTransform.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenvaRen.View.Drag
{
    /// <summary>
    /// ドラッグ中にカーソルの下へ半透明のゴーストを描くアドーナー
    /// </summary>
    internal class DragGhost : Adorner
    {
        private readonly UIElement mGhost;
        private readonly Size mSize;
        private readonly Point mAlignmentOffset;
        private AdornerLayer mLayer;
        private Point mPosition;

        public DragGhost(UIElement adornedElement, UIElement ghost, double opacity, GhostAlignment alignment, Point offset)
            : base(adornedElement)
        {
            this.mGhost = ghost;
            this.Opacity = opacity;
            this.IsHitTestVisible = false;

            // 配置位置に応じて、カーソル位置からゴースト左上までのずれを決める
            Size size = ghost.RenderSize;
            // The size is read once here, so the ghost must already be laid out; later layout does
            // not resize it.
            this.mSize = size;
            // The alignment is read from its name. Example: a 80 by 60 ghost with a name starting
            // with Bottom and ending with Right gets -80, -60, and any other name part centres it
            // on that axis.
            double x = alignment.ToString().EndsWith("Left") ? 0 : alignment.ToString().EndsWith("Right") ? -size.Width : -size.Width / 2;
            double y = alignment.ToString().StartsWith("Top") ? 0 : alignment.ToString().StartsWith("Bottom") ? -size.Height : -size.Height / 2;
            this.mAlignmentOffset = new Point(x + offset.X, y + offset.Y);

            // Makes the ghost this adorner's only visual child, which VisualChildrenCount and
            // GetVisualChild report.
            this.AddVisualChild(ghost);
        }

        /// <summary>
        /// カーソル位置（ウインドウ内の座標）
        /// </summary>
        public Point Position
        {
            set
            {
                this.mPosition = value;
                // Before Show, or when no adorner layer was found, the position is only stored.
                this.mLayer?.Update(this.AdornedElement);
            }
        }

        public void Show()
        {
            // Without an adorner layer above the element the ghost is never displayed.
            this.mLayer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
            this.mLayer?.Add(this);
        }

        public void Remove()
        {
            this.mLayer?.Remove(this);
            this.mLayer = null;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => this.mGhost;

        protected override Size MeasureOverride(Size constraint)
        {
            // 渡された時の大きさのまま測る（ウインドウ全体では測らない）
            this.mGhost.Measure(this.mSize);
            // Returning the stored size keeps the adorner from taking the adorned element's full
            // size.
            return this.mSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.mGhost.Arrange(new Rect(this.mSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            // ウインドウ内の座標を装飾対象の座標に直して、ゴーストを移動する
            var window = Window.GetWindow(this.AdornedElement);
            // With no window the position is used as it is, in the adorned element's coordinates.
            Point position = window == null ? this.mPosition : window.TranslatePoint(this.mPosition, this.AdornedElement);
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is added after the base transform, so it moves the ghost inside the
            // adorned element's space.
            result.Children.Add(new TranslateTransform(position.X + this.mAlignmentOffset.X, position.Y + this.mAlignmentOffset.Y));
            return result;
        }
    }
}
