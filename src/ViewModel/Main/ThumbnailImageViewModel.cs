/*
 * Holds the displayed state of one photo thumbnail. Update copies label, rate, lock and selection
 * count from the shared PhotoData, rebuilds the possibly rotated thumbnail from the image cache
 * and composes the tooltip. FilePath and FileName read PhotoData directly on each access.
 * MenuItems starts empty and can be filled by a containing view model, as the selection folder
 * does on add. The double-click command only hands an operation to the RenvaRenManager shared
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using RenvaRen.Data;
using RenvaRen.Util;
using RenvaRen.Data.Photo;
using RenvaRen.Data.Image;
using RenvaRen.Data.Operation;
using RenvaRen.ViewModel.Common;

namespace RenvaRen.ViewModel.Main
{
    internal class ThumbnailImageViewModel: ViewModelBase
    {
        private IShowDialog ShowDialogObject;

        #region constructor

        /// <summary>
        /// The dialog object is optional and is only passed on by the double-click command. Update
        /// runs last, so the properties match photo from the start.
        /// </summary>
        public ThumbnailImageViewModel(PhotoData photo, IShowDialog showDialogObject = null)
        {
            ShowDialogObject = showDialogObject;
            PhotoData = photo;
            RaisePropertyChanged("FilePath");
            RaisePropertyChanged("FileName");
            MenuItems = new List<MenuItemViewModel>();
            Update();
        }

        #endregion	// constructor

        #region view model properties

        public const string ThumbnailImagePropertyName = "ThumbnailImage";
        private BitmapSource _thumbnailImage;
        public BitmapSource ThumbnailImage
        {
            get
            {
                return _thumbnailImage;
            }

            set
            {
                if (_thumbnailImage == value)
                {
                    return;
                }

                _thumbnailImage = value;

                RaisePropertyChanged(ThumbnailImagePropertyName);
            }
        }

        /// <summary>
        /// Gives null when the cache has no entry and the cached thumbnail itself for Degree0.
        /// Otherwise it builds a new TransformedBitmap rotated by 90, 180 or 270 degrees; any other
        /// angle value leaves the rotation at 0.
        /// </summary>
        internal void UpdateThumbnailImage()
        {
            var imageData = ImageDataManager.SharedManager().GetImageData(PhotoData.FilePath);
            if (imageData == null)
            {
                ThumbnailImage = null;
                return;
            }

            if (PhotoData.Angle == eRotationAngle.Degree0)
            {
                ThumbnailImage = imageData.Thumbnail;
                return;
            }

            int angle = 0;
            switch (PhotoData.Angle)
            {
                case eRotationAngle.Degree90:
                    angle = 90;
                    break;
                case eRotationAngle.Degree180:
                    angle = 180;
                    break;
                case eRotationAngle.Degree270:
                    angle = 270;
                    break;
                default:
                    break;
            }

            var transformedBitmap = new TransformedBitmap();
            transformedBitmap.BeginInit();
            transformedBitmap.Source = imageData.Thumbnail;
            transformedBitmap.Transform = new RotateTransform(angle);
            transformedBitmap.EndInit();
            // Freezing makes the bitmap read-only and usable from other threads.
            transformedBitmap.Freeze();

            ThumbnailImage = transformedBitmap;

        }

        public string FilePath
        {
            get
            {
                return PhotoData.FilePath;
            }
        }

        public string FileName {
            get
            {
                return PhotoData.FileName;
            }
        }

        public PhotoData PhotoData { get; set; }

        public List<MenuItemViewModel> MenuItems { get; set; }

        /// <summary>
        /// A plain auto-property with no notification, which is why Update raises its change by
        /// name.
        /// </summary>
        public string ToolTipContent { get; set; } = null;

        public const string LockedPropertyName = "Locked";
        private bool _locked;
        public bool Locked
        {
            get
            {
                return _locked;
            }

            set
            {
                if (_locked == value)
                {
                    return;
                }

                _locked = value;

                RaisePropertyChanged(LockedPropertyName);
            }
        }

        public const string SelectCountPropertyName = "SelectCount";
        private int _selectCount;
        public int SelectCount
        {
            get
            {
                return _selectCount;
            }

            set
            {
                if (_selectCount == value)
                {
                    return;
                }

                _selectCount = value;

                RaisePropertyChanged(SelectCountPropertyName);
            }
        }

        public const string LabelPropertyName = "Label";
        private eColorLabel _label = eColorLabel.None;
        public eColorLabel Label
        {
            get { return _label; }
            set
            {
                if (_label == value)
                {
                    return;
                }

                _label = value;

                RaisePropertyChanged(LabelPropertyName);
            }
        }

        public const string RatePropertyName = "Rate";
        private int _rate = 0;
        public int Rate
        {
            get { return _rate; }
            set
            {
                if (_rate == value)
                {
                    return;
                }

                _rate = value;

                RaisePropertyChanged(RatePropertyName);
                RaisePropertyChanged(RateTextPropertyName);
            }
        }

        public const string RateTextPropertyName = "RateText";
        /// <summary>
        /// One star per point, so Rate 4 gives "★★★★". It is recomputed on each read, so Rate's
        /// setter announces it too.
        /// </summary>
        public string RateText
        {
            get
            {
                return new string('★', _rate);
            }
        }

        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;

                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        private ICommand _DoubleClickCommand;
        public ICommand DoubleClickCommand
        {
            get
            {
                // Acts only when this is the single selected photo in the thumbnail panel and has
                // no thumbnail image, as when the image cache has no entry for it. Other
                // double-clicks do nothing. The operation gets the dialog object and an extra true
                // argument.
                return _DoubleClickCommand ??( _DoubleClickCommand = CreateCommand((_)=> 
                {
                    var manager = RenvaRenManager.SharedManager();
                    if (IsSelected == true &&
                        ThumbnailImage == null &&
                        manager.SelectedPhotos.Count() == 1 &&
                        manager.SelectedPhotos.First() == PhotoData &&
                        manager.SelectedPhotosPanel == ePanelType.ThumbnailPanel)
                    {
                        var op = new SelectThumbnailOperation(new PhotoData[]{PhotoData}, ePanelType.ThumbnailPanel, null, true);
                        op.ShowDialogObject = ShowDialogObject;
                        manager.DoOperation(op, false, false);
                    }
                }));
            }
        }

        #endregion view model properties

        /// <summary>
        /// The setters skip unchanged values, so repeated calls notify only real changes.
        /// </summary>
        internal void Update()
        {

            Label = PhotoData.Label;
            Rate = PhotoData.Rate;

            Locked = PhotoData.Locked;
            SelectCount = PhotoData.SelectCount;

            UpdateThumbnailImage();
            // Fetched again for the tooltip's size and dates.
            var data = ImageDataManager.SharedManager().GetImageData(FilePath);
            // A null thumbnail is reported as file not found. With data present, the tooltip lists
            // the name, the size in pixels (width 6000 and height 4000 give "6000 x 4000 px" after
            // the localized label), the shooting date and the update date. A ShootDate of
            // DateTime.MinValue counts as unknown, and its line is left out.
            if (ThumbnailImage == null) {
                ToolTipContent = string.Format(AppWords.GetString("IDS_TOOLTIP_FILE_NOT_FOUND"), FileName);
            } else if (data != null)
            {
                var sb = new StringBuilder();
                sb.AppendLine(FileName);
                sb.AppendLine(String.Format("{0}: {1} x {2} px", AppWords.GetString("IDS_TOOLTIP_DIMENSIONS"), data.Width, data.Height));
                if (data.ShootDate != System.DateTime.MinValue)
                {
                    sb.AppendLine(String.Format("{0}: {1}", AppWords.GetString("IDS_TOOLTIP_SHOOTING_DATE"), data.ShootDate));
                }
                // The last line uses Append rather than AppendLine, so the tooltip has no trailing
                // line break.
                sb.Append(String.Format("{0}: {1}", AppWords.GetString("IDS_TOOLTIP_UPDATE_DATE"), data.UpdateDate));
                ToolTipContent = sb.ToString();
            }

            RaisePropertyChanged("ToolTipContent");
            // FileName is re-announced because it reads straight from PhotoData.
            RaisePropertyChanged("FileName");
        }

    }
}
