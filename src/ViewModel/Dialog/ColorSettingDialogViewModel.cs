/*
 * Holds the five panel and border colors edited in a color settings dialog and exposes them to the
 * view as solid brushes. InitializeColorSetting loads each color from a string config value and
 * the theme from an integer config value, then rebuilds the brushes. Each Change…Color command
 * opens a Windows Forms color dialog seeded with the current color, stores the chosen color and
 * rebuilds all five brushes; if the dialog is cancelled, nothing changes. The Color properties
 * raise no change notification, so bindings see a new color only after UpdateBrushes replaces the
 * brush objects. Custom colors from the dialog are kept in a field and offered again on the next
 * open.
 */
using RenvaRen.Data;
using RenvaRen.Manager;
using System.Windows.Input;
using System.Windows.Media;

namespace RenvaRen.ViewModel.Dialog
{
    internal class ColorSettingDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Plain auto-properties with no notification; a change made here is invisible to bindings
        /// until UpdateBrushes runs.
        /// </summary>
        public Color PreviewPanelColor { get; set; }
        public Color SelectPanelColor { get; set; }
        public Color ThumbnailPanelColor { get; set; }
        public Color PanelBorderColor { get; set; }
        public Color SelectBorderColor { get; set; }

        /// <summary>
        /// The brush setters compare by reference, and UpdateBrushes always builds new
        /// SolidColorBrush instances, so every UpdateBrushes call raises a change for every brush,
        /// even when the color is the same.
        /// </summary>
        private Brush _PreviewPanelBackgroundBrush;
        public Brush PreviewPanelBackgroundBrush
        {
            set
            {
                if (_PreviewPanelBackgroundBrush == value) return;
                _PreviewPanelBackgroundBrush = value;
                RaisePropertyChanged("PreviewPanelBackgroundBrush");
            }
            get { return _PreviewPanelBackgroundBrush; }
        }

        private Brush _SelectPanelBackgroundBrush;
        public Brush SelectPanelBackgroundBrush
        {
            set
            {
                if (_SelectPanelBackgroundBrush == value) return;
                _SelectPanelBackgroundBrush = value;
                RaisePropertyChanged("SelectPanelBackgroundBrush");
            }
            get { return _SelectPanelBackgroundBrush; }
        }

        private Brush _ThumbnailPanelBackgroundBrush;
        public Brush ThumbnailPanelBackgroundBrush
        {
            set
            {
                if (_ThumbnailPanelBackgroundBrush == value) return;
                _ThumbnailPanelBackgroundBrush = value;
                RaisePropertyChanged("ThumbnailPanelBackgroundBrush");
            }
            get { return _ThumbnailPanelBackgroundBrush; }
        }

        private Brush _PanelBorderBrush;
        public Brush PanelBorderBrush
        {
            set
            {
                if (_PanelBorderBrush == value) return;
                _PanelBorderBrush = value;
                RaisePropertyChanged("PanelBorderBrush");
            }
            get { return _PanelBorderBrush; }
        }

        private Brush _SelectBorderBrush;
        public Brush SelectBorderBrush
        {
            set
            {
                if (_SelectBorderBrush == value) return;
                _SelectBorderBrush = value;
                RaisePropertyChanged("SelectBorderBrush");
            }
            get { return _SelectBorderBrush; }
        }


        /// <summary>
        /// Starts as GreenIconBlackChara until InitializeColorSetting overwrites it from config.
        /// </summary>
        private eColorTheme _AppColorThemeType = eColorTheme.GreenIconBlackChara;
        public eColorTheme AppColorThemeType
        {
            set
            {
                if (_AppColorThemeType == value) return;
                _AppColorThemeType = value;
                RaisePropertyChanged("AppColorThemeType");
            }
            get
            {
                return _AppColorThemeType;
            }
        }

        /// <summary>
        /// The command is created on the first get and cached in its field, so later gets return
        /// the same instance.
        /// </summary>
        public ICommand ChangePreviewBackgroundColor
        {
            get
            {
                return _ChangePreviewBackgroundColor ??
                (_ChangePreviewBackgroundColor = CreateCommand(_ =>
                {
                    var newColor = ShowColorDialog(PreviewPanelColor);
                    // Null means the dialog did not end with OK; the stored color and the brushes
                    // stay as they were.
                    if (newColor == null) return;
                    PreviewPanelColor = newColor.Value;
                    UpdateBrushes();
                }));
            }
        }

        public ICommand ChangeSelectBackgroundColor
        {
            get
            {
                return _ChangeSelectBackgroundColor ??
                (_ChangeSelectBackgroundColor = CreateCommand(_ =>
                {
                    var newColor = ShowColorDialog(SelectPanelColor);
                    if (newColor == null) return;
                    SelectPanelColor = newColor.Value;
                    UpdateBrushes();
                }));
            }
        }

        public ICommand ChangeThumbnailBackgroundColor
        {
            get
            {
                return _ChangeThumbnailBackgroundColor ??
                (_ChangeThumbnailBackgroundColor = CreateCommand(_ =>
                {
                    var newColor = ShowColorDialog(ThumbnailPanelColor);
                    if (newColor == null) return;
                    ThumbnailPanelColor = newColor.Value;
                    UpdateBrushes();
                }));
            }
        }

        public ICommand ChangePanelBorderColor
        {
            get
            {
                return _ChangePanelBorderColor ??
                (_ChangePanelBorderColor = CreateCommand(_ =>
                {
                    var newColor = ShowColorDialog(PanelBorderColor);
                    if (newColor == null) return;
                    PanelBorderColor = newColor.Value;
                    UpdateBrushes();
                }));
            }
        }

        public ICommand ChangeSelectBorderColor
        {
            get
            {
                return _ChangeSelectBorderColor ??
                (_ChangeSelectBorderColor = CreateCommand(_ =>
                {
                    var newColor = ShowColorDialog(SelectBorderColor);
                    if (newColor == null) return;
                    SelectBorderColor = newColor.Value;
                    UpdateBrushes();
                }));
            }
        }

        public ICommand InitializeColorSetting
        {
            get
            {
                return _InitializeColorSetting ??
                (_InitializeColorSetting = CreateCommand(_ =>
                {
                    // Each stored string is parsed by the WPF ColorConverter, so a value such as
                    // "#FF336699" becomes a Color with A=255, R=0x33, G=0x66, B=0x99.
                    PreviewPanelColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ConfigManager.GetStringValue("PREVIEW_PANEL_COLOR"));
                    SelectPanelColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ConfigManager.GetStringValue("SELECT_PANEL_COLOR"));
                    ThumbnailPanelColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ConfigManager.GetStringValue("THUMBNAIL_PANEL_COLOR"));
                    PanelBorderColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ConfigManager.GetStringValue("PANEL_BORDER_COLOR"));
                    SelectBorderColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ConfigManager.GetStringValue("SELECT_BORDER_COLOR"));
                    // The theme is stored as an integer and cast directly to the enum.
                    AppColorThemeType = (eColorTheme)ConfigManager.GetIntValue("APP_COLOR_THEME_TYPE");
                    // Brushes are rebuilt after all five colors are loaded, so every brush
                    // reflects the loaded colors together.
                    UpdateBrushes();
                }));
            }
        }
        #region 内部処理

        /// <summary>
        /// Returns the picked color, or null if the dialog was not confirmed with OK. Only the RGB
        /// channels are exchanged with the dialog, and the input's alpha is kept. For example, an
        /// input with A=128, R=10, G=20, B=30 and a pick of R=200, G=0, B=0 returns A=128, R=200,
        /// G=0, B=0.
        /// </summary>
        private Color? ShowColorDialog(Color color)
        {
            // FromArgb with three arguments gives the dialog an opaque color, because the Windows
            // Forms dialog works only with RGB.
            var initialColor = System.Drawing.Color.FromArgb(color.R, color.G, color.B);

            var dialog = new System.Windows.Forms.ColorDialog();
            dialog.Color = initialColor;
            // Passes back the custom colors saved from the previous open.
            dialog.CustomColors = ColorDialogCustomColors;
            dialog.FullOpen = true;

            var result = dialog.ShowDialog();
            // Saved before the result is checked, so custom colors added in the dialog are kept
            // even when the user cancels.
            ColorDialogCustomColors = dialog.CustomColors;

            if (result != System.Windows.Forms.DialogResult.OK) return null;

            // Color is a struct, so these assignments change only the local copy; the caller
            // writes the returned value into its own property.
            color.R = dialog.Color.R;
            color.G = dialog.Color.G;
            color.B = dialog.Color.B;

            return color;
        }

        /// <summary>
        /// Public so the view can also refresh the brushes; every color change in this class ends
        /// with a call to it.
        /// </summary>
        public void UpdateBrushes()
        {
            this.PreviewPanelBackgroundBrush = new SolidColorBrush(this.PreviewPanelColor);
            this.SelectPanelBackgroundBrush = new SolidColorBrush(this.SelectPanelColor);
            this.ThumbnailPanelBackgroundBrush = new SolidColorBrush(this.ThumbnailPanelColor);
            this.PanelBorderBrush = new SolidColorBrush(this.PanelBorderColor);
            this.SelectBorderBrush = new SolidColorBrush(this.SelectBorderColor);
        }
        #endregion

        #region ColorDialogItem
        /// <summary>
        /// One array is shared by all five change commands, so custom colors carry over between
        /// dialogs for the lifetime of this view model.
        /// </summary>
        private int[] ColorDialogCustomColors;

        private ICommand _ChangePreviewBackgroundColor;
        private ICommand _ChangeSelectBackgroundColor;
        private ICommand _ChangeThumbnailBackgroundColor;
        private ICommand _ChangePanelBorderColor;
        private ICommand _ChangeSelectBorderColor;
        private ICommand _InitializeColorSetting;
        #endregion
    }
}
