/*
 * Stores a main window layout: settings for the panes and both splitters, the visibility of the
 * window buttons, thumbnail info and menu bar, and the minimized panel icon. As a struct, it is
 * copied whenever it is assigned.
 */
using System.Windows;

namespace RenvaRen.View
{
    internal struct MainWindowLayout
    {
        internal PaneSetting PreviewPaneSetting;
        internal PaneSetting SelectPaneSetting;
        internal PaneSetting ThumbnailPaneSetting;
        internal PaneSetting MinimizedPaneSetting;
        internal PaneSetting HSplitterSetting;
        internal PaneSetting VSplitterSetting;
        internal Visibility MinimizeButtonVisibility;
        internal Visibility MaximizeButtonVisibility;
        internal Visibility RestoreButtonVisibility;
        internal MainWindow.eMinimizedPanelIcon MinimizedPanelIconType;
        internal Visibility ThumbnailInfoVisibility;
        internal Visibility MenuBarVisibility;
    }
}
