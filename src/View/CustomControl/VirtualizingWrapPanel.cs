/*
 * Lays out items of one fixed size left to right, wrapping into rows, and creates containers only
 * for the rows inside the viewport. MeasureOverride works out the column count, the extent and the
 * visible index range. It then realizes those items through the ItemContainerGenerator and drops
 * every other container. ArrangeOverride places each child from its item index and the shared
 * mColumns and mVerticalOffset. The panel acts as its own IScrollInfo for vertical scrolling only.
 * A change to the offset invalidates measure, which is how scrolling brings new rows into being.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RenvaRen.View.CustomControl
{
    /// <summary>
    /// 同じ大きさの項目を折り返して並べ、見えている行の項目だけを生成するパネル（縦スクロール）
    /// </summary>
    public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
    {
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(
            nameof(ItemWidth), typeof(double), typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(
            nameof(ItemHeight), typeof(double), typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ItemWidth
        {
            get { return (double)this.GetValue(ItemWidthProperty); }
            set { this.SetValue(ItemWidthProperty, value); }
        }

        public double ItemHeight
        {
            get { return (double)this.GetValue(ItemHeightProperty); }
            set { this.SetValue(ItemHeightProperty, value); }
        }

        private Size mExtent;
        private Size mViewport;
        private double mVerticalOffset;
        /// <summary>
        /// Set by each measure and read by arrange and MakeVisible, so those use the column count
        /// of the last measure.
        /// </summary>
        private int mColumns = 1;

        private int ItemCount => ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;

        protected override Size MeasureOverride(Size availableSize)
        {
            // WPFがジェネレーターを繋ぐのはInternalChildrenを最初に読んだ時なので、ItemContainerGeneratorより先に読む
            UIElementCollection children = this.InternalChildren;
            int itemCount = this.ItemCount;
            // Columns are whole item widths that fit, never fewer than 1; with unbounded width
            // every item goes on one row. Example: width 350 and ItemWidth 100 give 3 columns.
            this.mColumns = double.IsInfinity(availableSize.Width) ? Math.Max(1, itemCount) : Math.Max(1, (int)(availableSize.Width / this.ItemWidth));
            // Ceiling division: 10 items in 3 columns give 4 rows, so the extent is 300 by 400.
            int rows = (itemCount + this.mColumns - 1) / this.mColumns;
            // Scroll info is updated before the visible range is computed, so the range uses the
            // offset already clamped to the new extent.
            this.UpdateScrollInfo(availableSize, new Size(this.mColumns * this.ItemWidth, rows * this.ItemHeight));

            // 見えている行の項目だけを生成する
            int first = (int)(this.mVerticalOffset / this.ItemHeight) * this.mColumns;
            // Whole rows from the one at the top edge through the one at the bottom edge, capped
            // at the last item. Example: offset 150, viewport height 250, ItemHeight 100 and 3
            // columns give first 3 and last min(10, 12) - 1 = 9.
            int last = Math.Min(itemCount, (int)Math.Ceiling((this.mVerticalOffset + this.mViewport.Height) / this.ItemHeight) * this.mColumns) - 1;

            IItemContainerGenerator generator = this.ItemContainerGenerator;
            GeneratorPosition start = generator.GeneratorPositionFromIndex(first);
            // Offset 0 means the item at first is already realized at child Index; otherwise it
            // falls after child Index, so new containers go in from Index + 1.
            int childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
            // With an empty range no generation is started, and the using statement accepts the
            // null.
            using (first <= last ? generator.StartAt(start, GeneratorDirection.Forward, true) : null)
            {
                for (int i = first; i <= last; i++, childIndex++)
                {
                    var child = (UIElement)generator.GenerateNext(out bool isNewlyRealized);
                    // Only fresh containers are inserted and prepared; reused ones are already
                    // children and are only measured again.
                    if (isNewlyRealized)
                    {
                        if (childIndex >= this.InternalChildren.Count)
                        {
                            this.AddInternalChild(child);
                        }
                        else
                        {
                            this.InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }
                    child.Measure(new Size(this.ItemWidth, this.ItemHeight));
                }
            }

            // 見えなくなった項目を破棄する
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                var position = new GeneratorPosition(i, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(position);
                // Runs from the end so removing a child does not shift the ones still to be
                // checked. With no items last is -1, so every child is removed.
                if (itemIndex < first || itemIndex > last)
                {
                    generator.Remove(position, 1);
                    this.RemoveInternalChildRange(i, 1);
                }
            }

            // An unbounded side reports the content extent; a bounded side takes all the space
            // offered.
            return new Size(double.IsInfinity(availableSize.Width) ? this.mExtent.Width : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? this.mExtent.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            IItemContainerGenerator generator = this.ItemContainerGenerator;
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                int itemIndex = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
                double x = itemIndex % this.mColumns * this.ItemWidth;
                // Integer division picks the row. Example: item 7 with 3 columns and offset 150 is
                // placed at x 100, y 200 - 150 = 50.
                double y = itemIndex / this.mColumns * this.ItemHeight - this.mVerticalOffset;
                this.InternalChildren[i].Arrange(new Rect(x, y, this.ItemWidth, this.ItemHeight));
            }
            return finalSize;
        }

        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Drops the child elements at the reported position so InternalChildren stays
                    // in step with the generator's realized items.
                    this.RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
            base.OnItemsChanged(sender, args);
        }

        private void UpdateScrollInfo(Size availableSize, Size extent)
        {
            this.mExtent = extent;
            this.mViewport = availableSize;
            // Keeps the offset between 0 and extent minus viewport. When the content is shorter
            // than the viewport the upper bound is negative and the offset becomes 0.
            this.mVerticalOffset = Math.Max(0, Math.Min(this.mVerticalOffset, this.mExtent.Height - this.mViewport.Height));
            this.ScrollOwner?.InvalidateScrollInfo();
        }

        #region IScrollInfo（縦方向のみ）
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double ExtentWidth => this.mExtent.Width;
        public double ExtentHeight => this.mExtent.Height;
        public double ViewportWidth => this.mViewport.Width;
        public double ViewportHeight => this.mViewport.Height;
        public double HorizontalOffset => 0;
        public double VerticalOffset => this.mVerticalOffset;
        public ScrollViewer ScrollOwner { get; set; }

        /// <summary>
        /// Line steps are a quarter item height, wheel steps half an item height, and page steps
        /// one viewport height. The horizontal members do nothing.
        /// </summary>
        public void LineUp() => this.SetVerticalOffset(this.mVerticalOffset - this.ItemHeight / 4);
        public void LineDown() => this.SetVerticalOffset(this.mVerticalOffset + this.ItemHeight / 4);
        public void PageUp() => this.SetVerticalOffset(this.mVerticalOffset - this.mViewport.Height);
        public void PageDown() => this.SetVerticalOffset(this.mVerticalOffset + this.mViewport.Height);
        public void MouseWheelUp() => this.SetVerticalOffset(this.mVerticalOffset - this.ItemHeight / 2);
        public void MouseWheelDown() => this.SetVerticalOffset(this.mVerticalOffset + this.ItemHeight / 2);
        public void LineLeft() { }
        public void LineRight() { }
        public void PageLeft() { }
        public void PageRight() { }
        public void MouseWheelLeft() { }
        public void MouseWheelRight() { }
        public void SetHorizontalOffset(double offset) { }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, this.mExtent.Height - this.mViewport.Height));
            // Measure is invalidated only on a real change, and the new measure realizes the rows
            // now in view.
            if (offset != this.mVerticalOffset)
            {
                this.mVerticalOffset = offset;
                this.ScrollOwner?.InvalidateScrollInfo();
                this.InvalidateMeasure();
            }
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // 項目が見える位置までスクロールする
            var child = visual as UIElement;
            int index = child == null ? -1 : this.InternalChildren.IndexOf(child);
            if (index >= 0)
            {
                int itemIndex = this.ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(index, 0));
                // Computes the row top from the item index, because only realized direct children
                // can be located here.
                double top = itemIndex / this.mColumns * this.ItemHeight;
                if (top < this.mVerticalOffset)
                {
                    this.SetVerticalOffset(top);
                }
                else if (top + this.ItemHeight > this.mVerticalOffset + this.mViewport.Height)
                {
                    // Scrolls only as far as needed to bring the item's bottom edge into view.
                    // Example: ItemHeight 100, viewport 250, offset 0 and row top 300 give offset
                    // 150.
                    this.SetVerticalOffset(top + this.ItemHeight - this.mViewport.Height);
                }
            }
            return rectangle;
        }
        #endregion
    }
}
