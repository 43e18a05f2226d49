/*
 * Presents one photo in the preview area. The constructor shows the cached thumbnail at once,
 * rotated by the photo's angle, and when a thumbnail exists it starts a BackgroundWorker that
 * decodes the image from its file, rotates it the same way and hands it to PreviewImage on
 * completion. Label, rate and lock state are copied from the shared PhotoData by Update, which can
 * be called again to refresh them. Lock, label and rate changes are not written here; the commands
 * build operations and pass them to the RenvaRenManager shared manager. Dispose only requests
 * cancellation of a running load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using RenvaRen.Data.Image;
using RenvaRen.Data;
using RenvaRen.Data.Photo;
using RenvaRen.Data.Operation;

namespace RenvaRen.ViewModel.Main.PreviewArea
{
    internal class PreviewImageViewModel : ViewModelBase
    {

        #region constructor

        public PreviewImageViewModel(PhotoData photo)
        {
            PhotoData = photo;

            // Image data may be missing from the cache, so every use below is null-propagated; a
            // missing entry gives a default UpdateDate and a null thumbnail.
            var imageData = ImageDataManager.SharedManager().GetImageData(photo.FilePath);

            Angle = photo.Angle;
            UpdateDate = imageData?.UpdateDate ?? default(DateTime);
            ThumbnailImage = RotateImage(imageData?.Thumbnail, photo.Angle);

            // No background load is started without a thumbnail, so a photo absent from the cache
            // keeps both images null.
            if (ThumbnailImage != null)
            {
                mWorker = new BackgroundWorker();
                mWorker.WorkerSupportsCancellation = true;
                mWorker.DoWork += Worker_DoWork;
                mWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // BackgroundWorker raises RunWorkerCompleted on the synchronization context of the
                // thread that started it, so when this is built on the UI thread, PreviewImage is
                // set there.
                mWorker.RunWorkerAsync();
            }
            // Copies label, rate and lock state from PhotoData while the decode is already under
            // way.
            Update();
            
        }

        #endregion constructor

        #region view model properties

        public const string PreviewImagePropertyName = "PreviewImage";
        private BitmapSource _previewImage;
        /// <summary>
        /// Stays null until the background load finishes; a cancelled, failed or null result leaves
        /// it unset.
        /// </summary>
        public BitmapSource PreviewImage
        {
            get
            {
                return _previewImage;
            }

            set
            {
                if (_previewImage == value)
                {
                    return;
                }

                _previewImage = value;

                RaisePropertyChanged(PreviewImagePropertyName);
            }
        }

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
                // RateText is derived from _rate, so it is announced together with Rate.
                RaisePropertyChanged(RateTextPropertyName);

            }
        }

        public const string RateTextPropertyName = "RateText";

        public string RateText
        {
            get
            {
                // One star per rate point: Rate 3 gives "★★★" and 0 gives an empty string. A
                // negative rate makes the string constructor throw.
                return new string('★', _rate);
            }
        }

        public const string IsLockedPropertyName = "IsLocked";
        private bool _isLocked;
        public bool IsLocked
        {
            get
            {
                // Read straight from PhotoData rather than from the backing field, which is why
                // Update raises this property's change without setting it.
                return PhotoData.Locked;
            }

            set
            {
                if (_isLocked == value)
                {
                    return;
                }

                _isLocked = value;

                RaisePropertyChanged(IsLockedPropertyName);
            }
        }

        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        public PhotoData PhotoData { get; set; }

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
                // CanZoom depends on IsSelected, so it is re-announced here.
                RaisePropertyChanged(nameof(CanZoom));
            }
        }

        public bool CanZoom
        {
             // Looks the image data up on each read, so zoom is offered only while this preview is
             // selected and its file has a cache entry.
             get => IsSelected && ImageDataManager.SharedManager().GetImageData(PhotoData.FilePath) != null;
        }
        #endregion view model properties

        #region Lock command

        private ICommand _lockCommand;
        public ICommand LockCommand
        {
            get
            {
                // The command is created on first access and cached in the field.
                return _lockCommand ?? (_lockCommand = CreateCommand((_)=> 
                {
                    var manager = RenvaRenManager.SharedManager();
                    // The full preview list is kept so each locked photo can be turned into its
                    // slot index; IndexOf gives -1 for a photo not in it.
                    var previewList = manager.GetPreviewImages().ToList();
                    // Takes the locked photos in lock order and skips null slots.
                    var photos = manager.GetPreviewImages().Where(t => t != null && t.Locked == true).OrderBy(t => t.LockOrder).ToList();

                    // Toggles this photo: an already locked one is dropped, and a newly locked one
                    // is appended so it comes last in lock order. With slots [A, B, C] and B
                    // locked, invoking on C gives [(1, B), (2, C)].
                    if (photos.Contains(PhotoData))
                    {
                        photos.Remove(PhotoData);
                    }
                    else
                    {
                        photos.Add(PhotoData);
                    }

                    var op = new ChangePreviewLockOperation( photos.Select(t=> new KeyValuePair<int,PhotoData>(previewList.IndexOf(t), t)).ToArray());
                    manager.DoOperation(op, false, false);

                }, null));
            }
        }
        private BackgroundWorker mWorker;

        /// <summary>
        /// Runs on a thread-pool thread. It checks for cancellation before and after the file
        /// decode, which is the slow step, and reports a cancel through e.Cancel.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            var photo = PhotoData;
            var image = ImageDataManager.SharedManager().GetImageData(photo.FilePath);
            // Decodes a bitmap from the file itself, passing the cached EXIF orientation, instead
            // of reusing the cached thumbnail.
            var photoImage = ImageData.GetBitmapDataFromPath(photo.FilePath, 2000, image.ExifOrientation);

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            BitmapSource result;
            if (photoImage == null)
            {
                // A failed decode gives a null result, which the completion handler ignores.
                e.Result = null;
            }
               else
            {

                eRotationAngle angle = photo.Angle;
                result = RotateImage(photoImage, angle);

                e.Result = result;
            }
        }

        /// <summary>
        /// Returns null for null input and the input unchanged for Degree0. Otherwise it returns a
        /// new rotated bitmap, frozen so it can be built on the worker thread and used on the UI
        /// thread. An angle outside the three cases rotates by 0 degrees.
        /// </summary>
        private static BitmapSource RotateImage(BitmapSource image, eRotationAngle angle)
        {
            if (image == null)
            {
                return null;
            }

            BitmapSource result;

            if (angle == eRotationAngle.Degree0)
            {
                result = image;
            }
            else
            {

                int angleDegree = 0;
                switch (angle)
                {
                    case eRotationAngle.Degree90:
                        angleDegree = 90;
                        break;
                    case eRotationAngle.Degree180:
                        angleDegree = 180;
                        break;
                    case eRotationAngle.Degree270:
                        angleDegree = 270;
                        break;
                }

                var transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = image;
                transformedBitmap.Transform = new RotateTransform(angleDegree);
                transformedBitmap.EndInit();
                transformedBitmap.Freeze();

                result = transformedBitmap;
            }

            return result;
        }

        /// <summary>
        /// Cancelled, failed or empty loads are dropped silently, leaving PreviewImage null.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == true || e.Error != null)
            {
                return;
            }

            if ((e.Result as BitmapSource) == null)
            {
                return;
            }

            PreviewImage = (BitmapSource)e.Result;
        }

        /// <summary>
        /// Only requests cancellation. The worker notices it at its next check, so a decode already
        /// under way runs to its end first and the result is then reported as cancelled.
        /// </summary>
        internal void Dispose() {
            if (mWorker!=null && mWorker.IsBusy == true) {
                mWorker.CancelAsync();
            }
        }

        #endregion

        /// <summary>
        /// A snapshot of the photo's angle taken at construction; Update does not refresh it.
        /// </summary>
        public eRotationAngle Angle { get; set; }

        /// <summary>
        /// The image data's update date at construction, or default(DateTime) when the image is not
        /// cached.
        /// </summary>
        public DateTime UpdateDate { get; set; }

        #region メニュー用のコマンドの定義

        private ICommand _menuChangeLabel;
        public ICommand MenuChangeLabel
        {
            get
            {
                // パスがガバガバだけど今のArgsではintが取れないのでできればstringで済ませる
                return _menuChangeLabel ?? (_menuChangeLabel = CreateCommand((args) => 
                {

                    // The command parameter is matched as a color name; null or any other string
                    // falls to None.
                    var index = args as string;
                    var label = eColorLabel.None;
                    switch (index)
                    {
                            case "Red":
                                label = eColorLabel.Red;
                                break;
                            case "Yellow":
                                label = eColorLabel.Yellow;
                                break;
                            case "Green":
                                label = eColorLabel.Green;
                                break;
                            case "Blue":
                                label = eColorLabel.Blue;
                                break;
                            case "None":
                                label = eColorLabel.None;
                                break;
                        
                    }

                    var op = new ChangeLabelOperation( new PhotoData[] {PhotoData}, label);
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);

                }, null));
            }
        }

        private ICommand _menuChangeRate;
        public ICommand MenuChangeRate
        {
            get
            {
                // パスがガバガバだけど今のArgsではintが取れないのでできればstringで済ませる
                return _menuChangeRate ?? (_menuChangeRate = CreateCommand((args) => 
                {
                    
                    // Convert.ToInt32 accepts a numeric string such as "3" or a boxed int. A null
                    // parameter gives 0, and non-numeric text throws FormatException.
                    int rate = Convert.ToInt32(args);

                    var op = new ChangeRateOperation( new PhotoData[] { PhotoData }, rate);
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);
                }, null));
            }
        }

        #endregion

        /// <summary>
        /// Re-reads label and rate from PhotoData; the setters skip equal values, so only real
        /// changes notify. IsLocked has no stored copy, so its change is raised every time.
        /// </summary>
        internal void Update()
        {
           
            Label = PhotoData.Label;
            Rate = PhotoData.Rate;
            RaisePropertyChanged(IsLockedPropertyName);
        }
    }
}
