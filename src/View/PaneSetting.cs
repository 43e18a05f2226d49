/*
 * Value types that describe a pane's Grid placement (row, column and spans). PaneSetting pairs a
 * GridSetting with the pane's Visibility, so one value holds both where the pane goes and whether
 * it is shown.
 */
using System.Windows;

namespace RenvaRen.View
{
    internal struct PaneSetting
    {
        internal GridSetting GridSetting;
        internal Visibility Visibility;
        public PaneSetting(int row, int column, int rowSpan, int columnSpan, Visibility visibility)
        {
            GridSetting = new GridSetting(row, column, rowSpan, columnSpan);
            Visibility = visibility;
        }
    }

    internal struct GridSetting
    {
        internal int Row;
        internal int Column;
        internal int RowSpan;
        internal int ColumnSpan;
        public GridSetting(int row, int column, int rowSpan, int columnSpan)
        {
            Row = row;
            Column = column;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
        }
    }

}
