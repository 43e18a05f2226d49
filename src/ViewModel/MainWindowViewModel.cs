/*
 * Acts as the main window's view model: it turns the shared RenvaRenManager's state into bindable
 * thumbnail, select-panel and preview data, and turns menu commands into operations passed to
 * mManager.DoOperation. Data flows one way: commands issue operations, the manager applies them
 * and raises events, and the handlers here rebuild or refresh the bound collections, marshalling
 * to the UI dispatcher where the event may come from another thread. Dialogs are never opened
 * directly; the view supplies delegates such as ShowDialogFunc, and the view model tracks open
 * dialogs in flags that IsDialogOpen combines. Window size values and brushes are written into
 * Application.Current.Resources so that XAML can pick them up by key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using RenvaRen.Data;
using RenvaRen.Data.Api;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Image;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using RenvaRen.Util.Linking;
using RenvaRen.ViewModel.Dialog;
using RenvaRen.ViewModel.Main;
using RenvaRen.ViewModel.Main.PreviewArea;
using RenvaRen.ViewModel.Main.SelectArea;
using RenvaRen.View.Dialog;

namespace RenvaRen.ViewModel
{
    /// <summary>
    /// Implements IShowDialog so operations can be given this instance as their ShowDialogObject
    /// and raise confirmation, message and progress dialogs through the same delegate-based path
    /// the menu commands use.
    /// </summary>
    internal class MainWindowViewModel : ViewModelBase, IShowDialog
    {
        #region メンバ変数

        /// <summary>
        /// The process-wide manager from RenvaRenManager.SharedManager(). Every command reads its
        /// state and every operation goes through it, so this view model never holds its own copy
        /// of the photo list or selection.
        /// </summary>
        private RenvaRenManager mManager;

        #endregion


        #region コンストラクタ


        public MainWindowViewModel()
        {
            // The manager must be assigned first because every later constructor step reads its
            // state or settings.
            mManager = RenvaRenManager.SharedManager();

            ThumbnailList = new ObservableCollection<ThumbnailImageViewModel>();
            // The select panel gets this instance so its thumbnails can report selection changes
            // back through ThumbnailSelectionChanged.
            SelectPanelData = new SelectPanelViewModel(this);
            SelectPanelData.Update(mManager);
            // Starts with an empty single-image preview; the real preview arrives later through
            // DidUpdatePreviewImage.
            PreviewPanelData = new PreviewPanelViewModel(null, ePreviewType.Single);

            ImagesInfoString = mManager.GetImagesInfoString();

            // Size resources are written before any view element needs them; SetSelectImageSize
            // follows so both panels have their keys from the first layout.
            SetThumbnailImageSize(mManager.Setting.ThumbnailImageSize);
            SetSelectImageSize(mManager.Setting.SelectImageSize);

            // Handlers are attached only after the initial state is built, so an early manager
            // event cannot reach a half-built ThumbnailList or panel.
            AddEventHandler();

            UpdateAppTheme();
            // UpdateApiStatus is async void, so the constructor does not wait for it; the API
            // flags and tooltip fill in later, when the network calls finish.
            UpdateApiStatus();
            UpdateLogoImage();

            OrderZipArchiver orderZipArchiver = new OrderZipArchiver();
            // Runs OrderZipArchiver.DeleteOrderZip once at each startup, before the user can start
            // an order.
            orderZipArchiver.DeleteOrderZip();

            if (App.OutputDebugLog) {
                DebugLog.WriteToFile("RELEASE");
            }
        }

        /// <summary>
        /// Checks that the remote API can be reached, then authenticates with the stored user ID
        /// and hashed password, and maps the two results to IsApiAvailable, IsApiAuthSuccess and
        /// LoginStatusToolTip. It is also called after a relogin and after an order window has been
        /// requested, so the status follows any change in credentials.
        /// </summary>
        private async void UpdateApiStatus()
        {
            var apiAvailable = await VelberelApi.IsApiAvailable();
            // When the API is unreachable, both flags are cleared at once, so the UI shows the
            // offline state while the authentication call below is still pending.
            if (!apiAvailable) {
                IsApiAvailable = false;
                IsApiAuthSuccess = false;
            }

            var pref = PreferenceManager.SharedPreference();
            // Authentication is attempted whatever the availability result; the flags below are
            // then set from both results together.
            var authResult = await VelberelApi.Auth(pref.AuthUserID, pref.AuthPassHashed);

            IsApiAvailable = apiAvailable;
            IsApiAuthSuccess = authResult.AuthSuccess;

            // The offline message takes precedence: an auth result is only shown in the tooltip
            // when the API was reachable. Example: available and auth succeeded gives the success
            // text with the user ID filled into its format slot.
            if (IsApiAvailable) {
                if (IsApiAuthSuccess) {
                    LoginStatusToolTip = string.Format(AppWords.GetString("IDS_TOOLTIP_API_AUTH_SUCCESS"), pref.AuthUserID);
                } else {
                    LoginStatusToolTip = AppWords.GetString("IDS_TOOLTIP_API_AUTH_FAILED");
                }
            } else {
                LoginStatusToolTip = AppWords.GetString("IDS_TOOLTIP_API_OFFLINE");
            }
        }

        /// <summary>
        /// Subscribes to seven manager events. Nothing in this file unsubscribes them, so the
        /// handlers live as long as the shared manager keeps this instance referenced.
        /// </summary>
        private void AddEventHandler()
        {
            //RenvaRenManagerのイベントHandlerを追加
            mManager.DidUpdateThumbnailList += Manager_DidUpdateThumbnailList;
            // Selection changes do not rebuild lists; they only flip IsSelected flags through
            // ChangeSelectedThumbnail.
            mManager.DidChangeSelectedThumbnail += Manager_DidChangeSelectedThumbnail;
            mManager.DidUpdatePreviewImage += Manager_DidUpdatePreviewImage;
            mManager.DidUpdateSelectFolder += Manager_DidUpdateSelectFolder;
            mManager.DidUpdateFolderItem += Manager_DidUpdateFolderItem;
            mManager.DidChangeThumbnailSize += Manager_DidChangeThumbnailSize;
            mManager.DidChangeThumbnailInfo += Manager_DidChangeThumbnailInfo;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// The bound thumbnail panel items, kept in the same order as mManager.PhotoList;
        /// UpdateThumbnailList compares the two sequence-wise to decide whether to rebuild.
        /// </summary>
        public ObservableCollection<ThumbnailImageViewModel> ThumbnailList { get; set; }

        public const string PreviewPanelDataPropertyName = "PreviewPanelData";
        private PreviewPanelViewModel _previewPanelData;
        /// <summary>
        /// Replaced as a whole by UpdatePreviewImage rather than mutated, so the view rebinds to a
        /// fresh panel on each preview update.
        /// </summary>
        public PreviewPanelViewModel PreviewPanelData {
            get {
                return _previewPanelData;
            }
            set {
                // Each notifying setter here returns early on an equal value, so bindings only get
                // PropertyChanged when something actually changed.
                if (_previewPanelData == value) {
                    return;
                }
                _previewPanelData = value;
                RaisePropertyChanged(PreviewPanelDataPropertyName);
            }
        }

        public SelectPanelViewModel SelectPanelData { get; private set; }

        public const string ThumbnailAreaMinHeightPropertyName = "ThumbnailAreaMinHeight";
        private int _thumbnailAreaMinHeight;
        /// <summary>
        /// Written together with ThumbnailAreaHeight by SetThumbnailImageSize, both as the
        /// configured image size plus 98.
        /// </summary>
        public int ThumbnailAreaMinHeight {
            get {
                return _thumbnailAreaMinHeight;
            }
            set {
                if (_thumbnailAreaMinHeight == value) {
                    return;
                }
                _thumbnailAreaMinHeight = value;
                RaisePropertyChanged(ThumbnailAreaMinHeightPropertyName);
            }
        }

        public const string ThumbnailAreaHeightPropertyName = "ThumbnailAreaHeight";
        private int _thumbnailAreaHeight;
        public int ThumbnailAreaHeight {
            get {
                return _thumbnailAreaHeight;
            }
            set {
                if (_thumbnailAreaHeight == value) {
                    return;
                }
                _thumbnailAreaHeight = value;
                RaisePropertyChanged(ThumbnailAreaHeightPropertyName);
            }
        }

        public const string SelectFolderListBoxMinHeightPropertyName = "SelectFolderListBoxMinHeight";
        private int _selectFolderListBoxMinHeight;
        /// <summary>
        /// Written together with SelectFolderListBoxHeight by SetSelectImageSize, both as the
        /// configured image size plus 60.
        /// </summary>
        public int SelectFolderListBoxMinHeight {
            get {
                return _selectFolderListBoxMinHeight;
            }
            set {
                if (_selectFolderListBoxMinHeight == value) {
                    return;
                }
                _selectFolderListBoxMinHeight = value;
                RaisePropertyChanged(SelectFolderListBoxMinHeightPropertyName);
            }
        }

        public const string SelectFolderListBoxHeightPropertyName = "SelectFolderListBoxHeight";
        private int _selectFolderListBoxHeight;
        public int SelectFolderListBoxHeight {
            get {
                return _selectFolderListBoxHeight;
            }
            set {
                if (_selectFolderListBoxHeight == value) {
                    return;
                }
                _selectFolderListBoxHeight = value;
                RaisePropertyChanged(SelectFolderListBoxHeightPropertyName);
            }
        }

        /// <summary>
        /// The sort and filter menu check states are computed from the manager on each read and
        /// have no backing field or setter; in this file only MenuFilterOptionNoneSelected gets an
        /// explicit PropertyChanged, from UpdateThumbnailList.
        /// </summary>
        public bool MenuSortingTypeFileNameSelected { get { return mManager.SortType == eThumbnailSortType.FileName; } }
        public bool MenuSortingTypeShootingDateSelected { get { return mManager.SortType == eThumbnailSortType.ShootingDate; } }
        public bool MenuSortingTypeUpdateDateSelected { get { return mManager.SortType == eThumbnailSortType.UpdateDate; } }
        public bool MenuSortingTypeLabelSelected { get { return mManager.SortType == eThumbnailSortType.Label; } }
        public bool MenuSortingTypeRatingSelected { get { return mManager.SortType == eThumbnailSortType.Rating; } }
        public bool MenuSortingTypeSortedFolderSelected { get { return mManager.SortType == eThumbnailSortType.SortedFolder; } }
        public bool MenuSortingOrderAscSelected { get { return mManager.SortOrder == eThumbnailSortOrder.Asc; } }
        public bool MenuSortingOrderDescSelected { get { return mManager.SortOrder == eThumbnailSortOrder.Desc; } }
        /// <summary>
        /// FilterOption is a flag set: each of these is true when its bit is set, regardless of the
        /// other bits. Example: with Rating5 and LabelRed both set, both entries show as checked.
        /// </summary>
        public bool MenuFilterOptionRating5Selected { get { return (mManager.FilterOption & eFilterOption.Rating5) != 0; } }
        public bool MenuFilterOptionRating4Selected { get { return (mManager.FilterOption & eFilterOption.Rating4) != 0; } }
        public bool MenuFilterOptionRating3Selected { get { return (mManager.FilterOption & eFilterOption.Rating3) != 0; } }
        public bool MenuFilterOptionRating2Selected { get { return (mManager.FilterOption & eFilterOption.Rating2) != 0; } }
        public bool MenuFilterOptionRating1Selected { get { return (mManager.FilterOption & eFilterOption.Rating1) != 0; } }
        public bool MenuFilterOptionRating0Selected { get { return (mManager.FilterOption & eFilterOption.Rating0) != 0; } }
        public bool MenuFilterOptionLabelRedSelected { get { return (mManager.FilterOption & eFilterOption.LabelRed) != 0; } }
        public bool MenuFilterOptionLabelYellowSelected { get { return (mManager.FilterOption & eFilterOption.LabelYellow) != 0; } }
        public bool MenuFilterOptionLabelGreenSelected { get { return (mManager.FilterOption & eFilterOption.LabelGreen) != 0; } }
        public bool MenuFilterOptionLabelBlueSelected { get { return (mManager.FilterOption & eFilterOption.LabelBlue) != 0; } }
        public bool MenuFilterOptionLabelNoneSelected { get { return (mManager.FilterOption & eFilterOption.LabelNone) != 0; } }
        public bool MenuFilterOptionSortedSelected { get { return (mManager.FilterOption & eFilterOption.Sorted) != 0; } }
        public bool MenuFilterOptionUnsortedSelected { get { return (mManager.FilterOption & eFilterOption.Unsorted) != 0; } }
        /// <summary>
        /// Unlike the bit tests above, this is an equality test, so it is true only when
        /// FilterOption equals None as a whole.
        /// </summary>
        public bool MenuFilterOptionNoneSelected { get { return mManager.FilterOption == eFilterOption.None; } }

        private bool _IsApiAvailable = false;
        public bool IsApiAvailable {
            get {
                return _IsApiAvailable;
            }
            set {
                if (_IsApiAvailable == value) {
                    return;
                }
                _IsApiAvailable = value;
                RaisePropertyChanged("IsApiAvailable");
            }
        }

        private bool _IsApiAuthSuccess = false;
        public bool IsApiAuthSuccess {
            get {
                return _IsApiAuthSuccess;
            }
            set {
                if (_IsApiAuthSuccess == value) {
                    return;
                }
                _IsApiAuthSuccess = value;
                RaisePropertyChanged("IsApiAuthSuccess");
            }
        }

        private string _LoginStatusToolTip = "";
        public string LoginStatusToolTip {
            get {
                return _LoginStatusToolTip;
            }
            set {
                if (_LoginStatusToolTip == value) {
                    return;
                }
                _LoginStatusToolTip = value;
                RaisePropertyChanged("LoginStatusToolTip");
            }
        }

        /// <summary>
        /// Builds a new MenuItem list on every read, one item per folder name, so the check marks
        /// reflect the manager's folder-name filter at the time the menu is opened.
        /// </summary>
        public List<MenuItem> MenuFilterFolderNames {
            get {
                var menuList = new List<MenuItem>();
                // With no folder loaded, an empty list is returned rather than null, so the bound
                // menu shows no entries.
                if (mManager.Folder == null) return menuList;

                var folderNames = mManager.Folder.FolderList.Select(t => t.Name).ToList();
                foreach (var name in folderNames) {
                    // Underscores are doubled because WPF treats a single underscore in a header
                    // as an access-key marker; "a_b" becomes "a__b" and displays as "a_b".
                    // CommandParameter keeps the raw name for the filter operation.
                    var menu = new MenuItem() {
                        Header = name.Replace("_", "__"),
                        IsChecked = mManager.FilterOptionFolderNames.Contains(name),
                        Command = MenuChangeFilterOptionByFolderName,
                        CommandParameter = name
                    };
                    menuList.Add(menu);
                }
                return menuList;
            }
        }

        /// <summary>
        /// Enables the sorted/unsorted filter entries only when a folder is loaded and it has at
        /// least one sorting folder.
        /// </summary>
        public bool MenuFilterSortedEnable { get { return mManager.Folder != null && mManager.Folder.FolderList.Any(); } }

        private string _imagesInfoString = "";
        public const string ImagesInfoStringPropertyName = "ImagesInfoString";
        public string ImagesInfoString {
            get {
                return _imagesInfoString;
            }
            set {
                if (_imagesInfoString == value) {
                    return;
                }
                _imagesInfoString = value;
                RaisePropertyChanged(ImagesInfoStringPropertyName);
            }
        }

        /// <summary>
        /// Read from the bound thumbnails' IsSelected flags, not from the manager;
        /// ChangeSelectedThumbnail raises its notification after updating those flags.
        /// </summary>
        public bool IsSelectedThumbnail {
            get {
                return ThumbnailList.Any(t => t.IsSelected == true);
            }
        }

        public bool IsSelectedAllThumbnails {
            get {
                // Without this guard, All would return true on an empty list and the select-all
                // toggle would read as fully selected with nothing shown.
                if (!ThumbnailList.Any()) {
                    return false;
                }

                return ThumbnailList.All(t => t.IsSelected == true);
            }
        }

        public eThumbnailSize ThumbnailImageSizeType { get { return mManager.Setting.ThumbnailImageSize; } }
        public eThumbnailSize SelectImageSizeType { get { return mManager.Setting.SelectImageSize; } }

        /// <summary>
        /// Resolves to the local application data folder, a subfolder named after the executing
        /// assembly, then Resources\logo with no extension. It is recomputed on each read, and the
        /// change-logo command copies the chosen image to this path.
        /// </summary>
        private string LogoImageFilePath {
            get {
                var appLocalDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name);
                var logoImageFilePath = Path.Combine(appLocalDataFolderPath, @"Resources\logo");
                return logoImageFilePath;
            }
        }

        private BitmapSource _logoImage = null;
        public BitmapSource LogoImage {
            get {
                return _logoImage;
            }
            set {
                if (_logoImage == value) {
                    return;
                }
                _logoImage = value;
                RaisePropertyChanged("LogoImage");
            }
        }

        private double _ContentScrollOffset = 0;
        /// <summary>
        /// ContentScrollOffset and ScrollableMax are plain notifying values for the view's scroll
        /// state; nothing else in this class reads or writes them.
        /// </summary>
        public double ContentScrollOffset {
            get {
                return _ContentScrollOffset;
            }
            set {
                if (_ContentScrollOffset == value) {
                    return;
                }
                _ContentScrollOffset = value;
                RaisePropertyChanged("ContentScrollOffset");
            }
        }

        private double _ScrollableMax = 0;
        public double ScrollableMax {
            get {
                return _ScrollableMax;
            }
            set {
                if (_ScrollableMax == value) {
                    return;
                }
                _ScrollableMax = value;
                RaisePropertyChanged("ScrollableMax");
            }
        }

        #endregion

        #region RenvaRenManagerイベント

        /// <summary>
        /// The manager may raise this off the UI thread; Dispatcher.Invoke runs the update
        /// synchronously on the UI thread, because ThumbnailList is bound to the view.
        /// </summary>
        private void Manager_DidUpdateThumbnailList(object sender, RenvaRenManager.OperationEventArgs args)
        {
            Application.Current.Dispatcher.Invoke(() => { UpdateThumbnailList(args); });
        }

        /// <summary>
        /// Rebuilds ThumbnailList only when its PhotoData order differs from mManager.PhotoList,
        /// carrying the selection over, then always refreshes the info text and every thumbnail's
        /// display. A change that only alters photo properties therefore skips the rebuild but
        /// still reaches each thumbnail's Update.
        /// </summary>
        private void UpdateThumbnailList(RenvaRenManager.OperationEventArgs args)
        {
            // SequenceEqual is order-sensitive, so a re-sort with the same photos also triggers a
            // rebuild.
            if (!ThumbnailList.Select(t => t.PhotoData).SequenceEqual(mManager.PhotoList))
            {
                //ThumbnailListとManager内のPhotoListに相違があれば再生成。

                //現在の選択情報を保持しておく
                var selectedItems = mManager.SelectedPhotos;
                // The selection is captured before Clear so that the rebuild works from the state
                // as it was before the list changed.
                var selectedPanel = mManager.SelectedPhotosPanel;
                var selectedFolderName = mManager.SelectedPhotosFolderName;

                ThumbnailList.Clear();
                
                //表示中サムネイルパネルの選択データだけ取得
                if (selectedPanel == ePanelType.ThumbnailPanel) {
                    // Drops selected photos that are no longer listed. Example: selected {A, B},
                    // new list {B, C} gives {B}; B's thumbnail is marked selected and the trimmed
                    // set is sent to the manager below.
                    selectedItems = selectedItems.Intersect(mManager.PhotoList).ToArray();
                }
                foreach (var p in mManager.PhotoList) {
                    var thumbnail = new ThumbnailImageViewModel(p, this);
                    // Selection flags are only restored for the thumbnail panel; if another panel
                    // owns the selection, the new thumbnails start unselected.
                    if (selectedPanel == ePanelType.ThumbnailPanel && selectedItems != null) {
                        thumbnail.IsSelected = selectedItems.Contains(p);
                    }
                    ThumbnailList.Add(thumbnail);
                }
                // Sends the possibly trimmed selection back to the manager. When the selection and
                // owning panel are unchanged, ThumbnailSelectionChanged returns without issuing an
                // operation, which is the case whenever the selection belongs to another panel.
                ThumbnailSelectionChanged(selectedItems, selectedPanel, selectedFolderName);

                //表示中のサムネイルパネルの選択状態を反映
                if (selectedPanel == ePanelType.ThumbnailPanel) {
                    // The list box keeps its own selection, so the restored set is pushed to it
                    // through the view's callback; when no callback is assigned, nothing is
                    // pushed.
                    this.ApplySelectedThumbnailsToListBox?.Invoke(selectedItems);
                }
            }

            // These run after every list event, even without a rebuild, because counts, filters or
            // photo properties may have changed while the order stayed the same.
            ImagesInfoString = mManager.GetImagesInfoString();
            RaisePropertyChanged("IsSelectedAllThumbnails");
            RaisePropertyChanged("MenuFilterOptionNoneSelected");

            foreach (var thumbnail in this.ThumbnailList) {
                thumbnail.Update();
            }


        }

        /// <summary>
        /// Marshalled synchronously to the UI thread like the list update, because it writes
        /// IsSelected flags on bound view models.
        /// </summary>
        private void Manager_DidChangeSelectedThumbnail(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => { ChangeSelectedThumbnail(); });

        }

        /// <summary>
        /// Set by the view to mirror a selection into the thumbnail list box; it is invoked with
        /// the manager's selected photos whenever the thumbnail panel owns the selection.
        /// </summary>
        public Action<PhotoData[]> ApplySelectedThumbnailsToListBox { get; set; }

        /// <summary>
        /// Clears every selection flag in the thumbnail and select panels, then re-marks only the
        /// items of the panel that owns the manager's selection. When the preview panel owns it,
        /// both lists stay cleared.
        /// </summary>
        private void ChangeSelectedThumbnail()
        {
            //選択状況を全てのサムネイルにひとまず反映
            foreach (var thumbnail in ThumbnailList) {
                thumbnail.IsSelected = false;
            }
            foreach (var thumbnail in SelectPanelData.Folders.SelectMany(t => t.Thumbnails)) {
                thumbnail.IsSelected = false;
            }
            var selectedItems = mManager.SelectedPhotos;
            switch(mManager.SelectedPhotosPanel) {
                case ePanelType.SelectFolderPanel:
                    // Folders are matched by name; if no folder matches, all select-panel items
                    // stay cleared.
                    var selectedFolder = SelectPanelData.Folders.FirstOrDefault(t => t.Name == mManager.SelectedPhotosFolderName);
                    if(selectedFolder != null) {
                        foreach (var thumbnail in selectedFolder.Thumbnails) {
                            thumbnail.IsSelected = selectedItems.Contains(thumbnail.PhotoData);
                        }
                    }
                    break;
                case ePanelType.ThumbnailPanel:
                    foreach (var thumbnail in ThumbnailList) {
                        thumbnail.IsSelected = selectedItems.Contains(thumbnail.PhotoData);
                    }
                    this.ApplySelectedThumbnailsToListBox?.Invoke(selectedItems);
                    break;
                case ePanelType.PreviewPanel:
                    break;
            }
            // Both values derive from the flags just rewritten, so they are raised after the loops
            // rather than inside them.
            RaisePropertyChanged("IsSelectedAllThumbnails");
            RaisePropertyChanged("IsSelectedThumbnail");
        }


        /// <summary>
        /// The preview rebuild creates and disposes view models, so it runs synchronously on the UI
        /// thread.
        /// </summary>
        private void Manager_DidUpdatePreviewImage(object sender, RenvaRenManager.UpdatePreviewEventArgs args)
        {
            Application.Current.Dispatcher.Invoke(() => { UpdatePreviewImage(args); });
        }

        /// <summary>
        /// Builds a new PreviewPanelViewModel for the manager's preview data, reusing an existing
        /// PreviewImageViewModel for a photo whose angle and image update date are unchanged, so an
        /// unchanged image need not be rebuilt. The old panel is disposed and the previously
        /// selected photo is reselected in the new panel.
        /// </summary>
        private void UpdatePreviewImage(RenvaRenManager.UpdatePreviewEventArgs args)
        {
            var previewData = args.PreviewData;
            var photos = new List<PreviewImageViewModel>();

            //前回の表示内容を踏襲
            foreach (var p in previewData.Photos) {
                // Null slots are kept in place so the remaining images stay in their positions
                // within the preview layout.
                if (p == null) {
                    photos.Add(null);
                    continue;
                }

                // With no existing panel there is nothing to reuse, so each photo gets a fresh
                // model.
                if (PreviewPanelData == null) {
                    photos.Add(new PreviewImageViewModel(p));
                    continue;
                }

                var model = PreviewPanelData?.PreviewImages?.FirstOrDefault(t => t?.PhotoData == p);
                if (model == null) {
                    photos.Add(new PreviewImageViewModel(p));
                    continue;
                }

                var image = ImageDataManager.SharedManager().GetImageData(p.FilePath);
                // A new model is built when the rotation or the file's update date differs; image
                // is null when the manager has no data for the path, which then differs from any
                // recorded date.
                if (model.Angle != p.Angle || model.UpdateDate != image?.UpdateDate) {
                    photos.Add(new PreviewImageViewModel(p));
                    continue;
                }

                // The reused model is taken out of the old panel's list, so it moves to the new
                // panel and is no longer part of the old one, which is disposed below.
                PreviewPanelData.PreviewImages.Remove(model);
                photos.Add(model);
            }

            // The lookup runs after reused models were removed, so it only sees models that were
            // left behind; a reused model keeps its own IsSelected state.
            var selectedImage = PreviewPanelData?.PreviewImages?.FirstOrDefault(t => t != null && t.IsSelected)?.PhotoData;

            if (PreviewPanelData != null) {
                PreviewPanelData.Dispose();
            }
            // Forces a full garbage collection right after the old panel is released.
            GC.Collect();

            var newPanel = new PreviewPanelViewModel(photos, previewData.PreviewType);
            PreviewPanelData = newPanel;
            if (selectedImage != null) {
                foreach (var p in newPanel.PreviewImages) {
                    if (p != null) {
                        // Selection is matched by PhotoData, so a photo that got a new model is
                        // still shown as selected.
                        p.IsSelected = p.PhotoData == selectedImage;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread raised the event. When the event asks for attached files to be
        /// shown, the preference is set and saved before the select panel is refreshed.
        /// </summary>
        private void Manager_DidUpdateSelectFolder(object sender, RenvaRenManager.UpdateSelectFolderEventArgs e)
        {
            if(e.RequestShowAttachFile)
            {
                var pref = PreferenceManager.SharedPreference();
                pref.ShowAttachFileView = true;
                pref.Save();
            }
            SelectPanelData.Update(mManager);
        }

        /// <summary>
        /// Refreshes a single folder item in the select panel instead of rebuilding the whole
        /// panel.
        /// </summary>
        private void Manager_DidUpdateFolderItem(object sender, RenvaRenManager.FolderItemEventArgs args)
        {
            SelectPanelData.UpdateItem(args.FolderItem);
        }

        /// <summary>
        /// Both panel sizes are reapplied, whichever one the operation changed.
        /// </summary>
        private void Manager_DidChangeThumbnailSize(object sender, RenvaRenManager.OperationEventArgs args)
        {
            SetThumbnailImageSize(mManager.Setting.ThumbnailImageSize);
            SetSelectImageSize(mManager.Setting.SelectImageSize);
        }

        /// <summary>
        /// Maps a size choice to the configured pixel size and publishes derived dimensions.
        /// Example: a configured size of 160 gives area heights 258, item width 180 and item height
        /// 204. A value outside the three cases leaves the size at 0, which gives heights of 98.
        /// </summary>
        private void SetThumbnailImageSize(eThumbnailSize thumbnailSize)
        {
            var imageSize = 0;
            switch (thumbnailSize)
            {
                case eThumbnailSize.Large:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_LARGE");
                    break;
                case eThumbnailSize.Medium:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_MEDIUM");
                    break;
                case eThumbnailSize.Small:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_SMALL");
                    break;
            }
            ThumbnailAreaMinHeight = imageSize + 98;
            ThumbnailAreaHeight = imageSize + 98;

            var thumbnailItemWidth = imageSize + 20;
            var thumbnailItemHeight = imageSize + 44;

            // Stored as double because WPF width and height values are doubles; XAML that looks
            // these keys up reads them directly.
            Application.Current.Resources["ThumbnailImageSize"] = (double)imageSize;
            Application.Current.Resources["ThumbnailItemWidth"] = (double)thumbnailItemWidth;
            Application.Current.Resources["ThumbnailItemHeight"] = (double)thumbnailItemHeight;

            // ThumbnailImageSizeType has no setter, so this notification is what makes the size
            // menu's check marks refresh.
            RaisePropertyChanged("ThumbnailImageSizeType");
        }

        /// <summary>
        /// Same mapping as SetThumbnailImageSize but for the select panel, with its own keys and a
        /// list box height of size plus 60. Example: 160 gives heights of 220, width 180 and height
        /// 204.
        /// </summary>
        private void SetSelectImageSize(eThumbnailSize thumbnailSize)
        {
            var imageSize = 0;
            switch (thumbnailSize)
            {
                case eThumbnailSize.Large:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_LARGE");
                    break;
                case eThumbnailSize.Medium:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_MEDIUM");
                    break;
                case eThumbnailSize.Small:
                    imageSize = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE_SMALL");
                    break;
            }
            SelectFolderListBoxMinHeight = imageSize + 60;
            SelectFolderListBoxHeight = imageSize + 60;

            var thumbnailItemWidth = imageSize + 20;
            var thumbnailItemHeight = imageSize + 44;

            Application.Current.Resources["SelectPanelThumbnailImageSize"] = (double)imageSize;
            Application.Current.Resources["SelectPanelThumbnailItemWidth"] = (double)thumbnailItemWidth;
            Application.Current.Resources["SelectPanelThumbnailItemHeight"] = (double)thumbnailItemHeight;

            RaisePropertyChanged("SelectImageSizeType");
        }

        /// <summary>
        /// Runs on the raising thread and calls Update on every thumbnail, select-panel item and
        /// preview image, so a change such as a label or rating appears in all three places.
        /// </summary>
        private void Manager_DidChangeThumbnailInfo(object sender, RenvaRenManager.ThumbnailInfoEventArgs args)
        {
            //各サムネイルのViewの表示を更新
            //現状表示の最小単位がViewModelのため、ViewModel==Modelに
            //対応しようと考えると、ここでViewModel更新が必要
            foreach (var thumbnail in this.ThumbnailList) {
                thumbnail.Update();
            }
            // The select panel may have no folder data yet, so the null-conditional chain yields
            // null and that loop is skipped.
            var selectPanelThumbnails = this.SelectPanelData?.Folders?.SelectMany(t => t.Thumbnails);
            if (selectPanelThumbnails != null) {
                foreach (var thumbnail in selectPanelThumbnails) {
                    thumbnail.Update();
                }
            }
            // PreviewPanelData itself is dereferenced directly; the constructor always assigns a
            // panel. Its slots can be null, hence the null-conditional Update.
            foreach (var thumbnail in this.PreviewPanelData.PreviewImages) {
                thumbnail?.Update();
            }
        }

        #endregion

        #region コマンド

        /// <summary>
        /// UndoOperation
        /// </summary>
        private ICommand _menuUndoOperation;
        /// <summary>
        /// Each command is created on first read by the base CreateCommand and cached in its
        /// backing field, so later reads return the same instance. HistoryMove's first argument
        /// chooses undo (true) or redo (false), and this instance is passed for dialogs.
        /// </summary>
        public ICommand MenuUndoOperation {
            get {
                return _menuUndoOperation ?? (_menuUndoOperation = CreateCommand(
                    _ => {
                        mManager.HistoryMove(true, this);
                    },
                    _ => mManager.HistoryManager.CanUndo
                ));
            }
        }

        /// <summary>
        /// RedoOperation
        /// </summary>
        private ICommand _menuRedoOperation;
        public ICommand MenuRedoOperation {
            get {
                return _menuRedoOperation ?? (_menuRedoOperation = CreateCommand(
                    _ => {
                        mManager.HistoryMove(false, this);
                    },
                    _ => mManager.HistoryManager.CanRedo
                ));
            }
        }

        /// <summary>
        /// LoadImageFile
        /// </summary>
        private ICommand _menuLoadImageFile;
        /// <summary>
        /// IsFileDialogOpen is set around the open-file dialog so IsDialogOpen reports it, which
        /// makes OpenProjectFileWithConfirm ignore requests while the dialog is up.
        /// </summary>
        public ICommand MenuLoadImageFile {
            get {
                return _menuLoadImageFile ?? (_menuLoadImageFile = CreateCommand(
                    _ => {
                        var ofd = new OpenFileDialog();
                        ofd.Filter = "Jpegファイル(*.jpg;*.jpeg)|*.jpg;*.jpeg";
                        ofd.Multiselect = true;
                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        ofd.RestoreDirectory = true;

                        this.IsFileDialogOpen = true;
                        var result = ofd.ShowDialog();
                        this.IsFileDialogOpen = false;

                        // Only an explicit false result aborts; the selected file names go to the
                        // manager as one add operation.
                        if (result == false)
                            return;

                        AddJpegFilesToManager(ofd.FileNames);
                    }
                ));
            }
        }

        /// <summary>
        /// LoadImageFolder
        /// </summary>
        private ICommand _menuLoadImageFolder;
        /// <summary>
        /// A null result means the picker was cancelled or returned a blank path. The folder then
        /// goes through the same path as dropped items, including the subfolder prompt.
        /// </summary>
        public ICommand MenuLoadImageFolder {
            get {
                return _menuLoadImageFolder ?? (_menuLoadImageFolder = CreateCommand(
                    _ => {
                        var dir = ShowDirectorySelectDialog();
                        if (dir == null) {
                            return;
                        }

                        addFilesAndFoldersToManager(new string[] { dir });
                    }
                ));
            }
        }


        /// <summary>
        /// AttachFiles
        /// </summary>
        private ICommand _menuAttachFiles;
        /// <summary>
        /// The selected files of any type become one AddAttachFilesOperation. The command is only
        /// enabled when a folder is loaded and it is not an index folder.
        /// </summary>
        public ICommand MenuAttachFiles {
            get {
                return _menuAttachFiles ?? (_menuAttachFiles = CreateCommand(
                    _ => {
                        var ofd = new OpenFileDialog();
                        ofd.Multiselect = true;
                        ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        ofd.RestoreDirectory = true;

                        this.IsFileDialogOpen = true;
                        var result = ofd.ShowDialog();
                        this.IsFileDialogOpen = false;

                        if (result == false)
                            return;

                        var operation = new AddAttachFilesOperation(ofd.FileNames);
                        operation.ShowDialogObject = this;
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => mManager.Folder != null && !mManager.Folder.IsIndexFolder
                ));
            }
        }

        /// <summary>
        /// RefreshImages
        /// </summary>
        private ICommand _menuRefreshImages;
        /// <summary>
        /// RefreshAttachFiles gets this instance as its dialog host only when the image refresh
        /// reported failure; after a success it gets null.
        /// </summary>
        public ICommand MenuRefreshImages {
            get {
                return _menuRefreshImages ?? (_menuRefreshImages = CreateCommand(
                    async _ => {
                        var isSuccess = await mManager.RefreshImages(this, true);
                        mManager.RefreshAttachFiles(isSuccess ? null : this);
                    }
                ));
            }
        }

        /// <summary>
        /// SaveProject
        /// </summary>
        private ICommand _menuSaveProject;
        /// <summary>
        /// Both save commands are enabled when there are unsaved changes or the project already has
        /// a file path.
        /// </summary>
        public ICommand MenuSaveProject {
            get {
                return _menuSaveProject ?? (_menuSaveProject = CreateCommand(
                    async _ => {
                        await SaveProject();
                    },
                    _ => mManager.IsProjectChanged || !string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath)
                ));
            }
        }

        /// <summary>
        /// SaveAsProject
        /// </summary>
        private ICommand _menuSaveAsProject;
        public ICommand MenuSaveAsProject {
            get {
                return _menuSaveAsProject ?? (_menuSaveAsProject = CreateCommand(
                    async _ => {
                        await SaveAsProject();
                    },
                    _ => mManager.IsProjectChanged || !string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath)
                ));
            }
        }

        /// <summary>
        /// Saves to the current project path; a null or blank path falls through to the Save As
        /// dialog inside SaveAsProject.
        /// </summary>
        internal async Task<bool> SaveProject()
        {
            return await SaveAsProject(mManager.CurrentProjectFilePath);
        }

        /// <summary>
        /// Refreshes images and attached files first, so the missing-file checks reflect the disk
        /// as it is now. The user confirms saving when links are missing, a path is chosen if none
        /// was given, and a SaveProjectOperation is issued. It returns false when the user backs
        /// out at any prompt, and true once the operation has been handed to the manager.
        /// </summary>
        internal async Task<bool> SaveAsProject(string savePath = null)
        {
            await mManager.RefreshImages(this);
            mManager.RefreshAttachFiles(null);

            var imanager = ImageDataManager.SharedManager();
            // A photo counts as unlinked when the image data manager has no data for its file
            // path; one such photo is enough to ask for confirmation.
            if (mManager.OriginalPhotoList
                    .Select(t => t.FilePath)
                    .Where(t => imanager.GetImageData(t) == null).Any())
            {
                if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_SAVE_PROJECT_CONTAINS_UNLINK_FILE")) == false)
                {
                    return false;
                }
            }
            // The null-conditional chain yields null when no folder or attachment list exists, and
            // ?? false then skips the prompt.
            if (mManager.Folder?.AttachFileList?.Where(t => !t.FileExists)?.Any() ?? false)
            {
                if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_SAVE_PROJECT_CONTAINS_UNLINK_ATTACH_FILE")) == false)
                {
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(savePath))
            {
                var sfd = new SaveFileDialog();
                sfd.FilterIndex = 1;
                // The filter shows only .evi project files under a fixed label.
                sfd.Filter = string.Format("作業データ|*{0}", ".evi");
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                sfd.InitialDirectory = desktopPath;

                if (sfd.ShowDialog() == false)
                {
                    return false;
                }
                savePath = sfd.FileName;
            }

            var operation = new SaveProjectOperation(savePath);
            operation.ShowDialogObject = this;
            mManager.DoOperation(operation, false, false);
            return true;
        }

        private ICommand _menuOpenExistingProjectByList;
        /// <summary>
        /// Asks before discarding unsaved changes, then shows the project history dialog. A project
        /// is opened only when the dialog returns true and its selected entry has a path.
        /// </summary>
        public ICommand MenuOpenExistingProjectByList {
            get {
                return _menuOpenExistingProjectByList ?? (_menuOpenExistingProjectByList = CreateCommand(
                    _ =>
                    {
                        if (mManager.IsProjectChanged)
                        {
                            if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_OPEN_PROJECT")) == false)
                            {
                                return;
                            }
                        }

                        var dialog = new ProjectHistoryDialog();
                        var viewModel = new ProjectHistoryDialogViewModel();
                        dialog.DataContext = viewModel;
                        RequestShowDialog(dialog);
                        if (dialog.DialogResult == true)
                        {
                            var filePath = viewModel.SelectedProject?.Path;
                            if (filePath != null)
                            {
                                var operation = new OpenProjectOperation(filePath);
                                operation.ShowDialogObject = this;
                                mManager.DoOperation(operation, false, false);
                            }
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// OpenExistingProject
        /// </summary>
        private ICommand _menuOpenExistingProjectByFile;
        /// <summary>
        /// Same unsaved-changes prompt as the history variant, but the user picks the .evi file
        /// directly; opening goes through OpenProjectFile and its reentry guard.
        /// </summary>
        public ICommand MenuOpenExistingProjectByFile {
            get {
                return _menuOpenExistingProjectByFile ?? (_menuOpenExistingProjectByFile = CreateCommand(
                    _ => {
                        if (mManager.IsProjectChanged)
                        {
                            if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_OPEN_PROJECT")) == false)
                            {
                                return;
                            }
                        }
                        var ofd = new OpenFileDialog();
                        ofd.FilterIndex = 1;
                        ofd.Filter = string.Format("作業データ|*{0}", ".evi");

                        IsFileDialogOpen = true;
                        // ShowDialog returns a nullable bool, and .Value reads it as a plain bool
                        // here.
                        var result = ofd.ShowDialog().Value;
                        IsFileDialogOpen = false;
                        if (!result)
                            return;
                        OpenProjectFile(ofd.FileName);
                    }
                ));
            }
        }

        /// <summary>
        /// mIsProjectOpening is true while OpenProjectFile is running an open operation;
        /// mLockProjectOpening only guards the check-and-set of that flag.
        /// </summary>
        bool mIsProjectOpening = false;
        object mLockProjectOpening = new object();

        /// <summary>
        /// Ignores a second open while one is already running. The flag is tested and set inside
        /// the lock, but the operation runs outside it, and the flag is cleared once DoOperation
        /// returns.
        /// </summary>
        internal void OpenProjectFile(string fileName)
        {
            lock (mLockProjectOpening)
            {
                if (mIsProjectOpening)
                {
                    return;
                }

                mIsProjectOpening = true;
            }

            var operation = new OpenProjectOperation(fileName);
            operation.ShowDialogObject = this;
            mManager.DoOperation(operation, false, false);

            lock (mLockProjectOpening)
            {
                mIsProjectOpening = false;
            }
        }

        /// <summary>
        /// Opens a project handed in from outside the menus. The request is dropped while a project
        /// is opening or any dialog, file dialog, progress dialog or order window is open, and
        /// unsaved changes need confirmation first. The flag is read here without the lock;
        /// OpenProjectFile checks it again under the lock.
        /// </summary>
        internal void OpenProjectFileWithConfirm(string fileName)
        {
            if (mIsProjectOpening) return;
            if (this.IsDialogOpen) return;
            if (mManager.IsProjectChanged)
            {
                if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_OPEN_PROJECT")) == false)
                {
                    return;
                }
            }

            OpenProjectFile(fileName);
        }

        /// <summary>
        /// CreateNewProject
        /// </summary>
        private ICommand _menuCreateNewProject;
        /// <summary>
        /// After the unsaved-changes prompt, a CreateNewProjectOperation is issued; what it resets
        /// is up to that operation.
        /// </summary>
        public ICommand MenuCreateNewProject {
            get {
                return _menuCreateNewProject ?? (_menuCreateNewProject = CreateCommand(
                    _ => {
                        if(mManager.IsProjectChanged) {
                            if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_CREATE_NEW_PROJECT")) == false) {
                                return;
                            }
                        }

                        var operation = new CreateNewProjectOperation();
                        operation.ShowDialogObject = this;
                        mManager.DoOperation(operation, false, false);
                    }
                ));
            }
        }

        /// <summary>
        /// Set for as long as an order window request is being handled, so a second order command
        /// returns at once instead of opening another. It also counts toward IsDialogOpen.
        /// </summary>
        public bool IsOrderWindowOpened { get; set; } = false;

        /// <summary>
        /// OrderMyPage
        /// </summary>
        private ICommand _menuOrderMyPage;
        /// <summary>
        /// Opens the order window in my-page mode (true). Enabled only for a loaded folder that is
        /// not an index folder, the opposite of the index-book command.
        /// </summary>
        public ICommand MenuOrderMyPage {
            get {
                return _menuOrderMyPage ?? (_menuOrderMyPage = CreateCommand(
                    async _ => {
                        if (this.IsOrderWindowOpened) {
                            return;
                        }
                        // The flag is cleared only after OpenOrderWindow completes.
                        this.IsOrderWindowOpened = true;
                        await OpenOrderWindow(true);
                        this.IsOrderWindowOpened = false;
                    },
                    _ => mManager.Folder != null && !mManager.Folder.IsIndexFolder
                ));
            }
        }

        /// <summary>
        /// AbmLinking
        /// </summary>
        private ICommand _menuAbmLinking;
        /// <summary>
        /// Hands the current project file to the external program found by AbmUtility. Checks that
        /// the project file still exists, refreshes and validates the selected files, builds one
        /// confirmation message, saves unsaved changes (Save As when there is no path yet), then
        /// checks availability again and starts the program with the project path as its argument.
        /// </summary>
        public ICommand MenuAbmLinking {
            get {
                return _menuAbmLinking ?? (_menuAbmLinking = CreateCommand(
                    async _ => {
                        // The existence check only applies when a path is set; an unsaved new
                        // project continues and is saved further down.
                        if (!string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath))
                        {
                            if (!File.Exists(mManager.CurrentProjectFilePath))
                            {
                                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_PROJECT_FILE_NOT_FOUND"));
                                return;
                            }
                        }

                        await mManager.RefreshImages(this);
                        mManager.RefreshAttachFiles(null);

                        // CheckSelectedFileExists is given this as its dialog host, so a failure
                        // here returns quietly at this level.
                        if (!mManager.CheckSelectedFileExists(this, false))
                        {
                            return;
                        }

                        var sb = new StringBuilder();

                        // The confirmation text is assembled from parts. Example: unsaved changes
                        // with a path and attached files produce the overwrite note, the launch
                        // question, the overwrite guide and the attached-file note, in that order.
                        if (mManager.Folder.FolderList.Any(t => !t.PhotoList.Any()))
                        {
                            sb.AppendLine(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_CONFIRM_NO_PHOTO_FOLDER_EXISTS"));
                        }

                        // An overwrite happens only when there are unsaved changes and the project
                        // already has a file to write to.
                        var isOverWrite = mManager.IsProjectChanged && !string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath);
                        if (isOverWrite)
                        {
                            sb.Append(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_CONFIRM_OVERWRITE"));
                        }

                        sb.AppendLine(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_CONFIRM_LAUNCH"));

                        if (isOverWrite)
                        {
                            sb.Append(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_CONFIRM_OVERWRITE_GUIDE"));
                        }
                        if (mManager.Folder?.AttachFileList?.Any() ?? false)
                        {
                            sb.AppendLine(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_CONFIRM_ATTACH_FILE_EXISTS"));
                        }


                        if (!ShowConfirmDialog(sb.ToString()))
                        {
                            return;
                        }

                        // Saving happens after the user confirmed; if the save is cancelled or
                        // declined, the program is not launched.
                        if (mManager.IsProjectChanged)
                        {
                            if (!string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath))
                            {
                                if (!await this.SaveProject())
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (!await this.SaveAsProject())
                                {
                                    return;
                                }
                            }
                        }

                        // Checked again after saving, because the user may have spent time in the
                        // save dialog since the command was enabled.
                        if (!AbmUtility.IsAbmLinkingAvailable())
                        {
                            ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_ABM_NOT_EXISTS"));
                            return;
                        }

                        // A failure to start the external program shows the not-found message.
                        try
                        {
                            var processStartInfo = new ProcessStartInfo();
                            processStartInfo.FileName = AbmUtility.GetAbmExecutablePath();
                            // The path is wrapped in quotes so a path with spaces reaches the
                            // program as a single argument.
                            processStartInfo.Arguments = $"\"{mManager.CurrentProjectFilePath}\"";
                            Process.Start(processStartInfo);
                        }
                        catch (Exception)
                        {
                            ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ABM_LINKING_ABM_NOT_EXISTS"));
                        }
                    },
                    _ =>
                    {
                        // Disabled with no folder; for index folders, the config switch
                        // DISABLE_ABM_LINKING_IF_INDEX_FOLDER decides.
                        if (mManager.Folder == null) {
                            return false;
                        }
                        var disableAbmLinkingIfIndexFolder = ConfigManager.GetBooleanValue("DISABLE_ABM_LINKING_IF_INDEX_FOLDER");
                        var isIndexFolder = mManager.Folder?.IsIndexFolder ?? false;
                        if (disableAbmLinkingIfIndexFolder && isIndexFolder) {
                            return false;
                        }
                        // A project with no changes and no file path has nothing to hand over, so
                        // the command stays disabled.
                        if (!mManager.IsProjectChanged && string.IsNullOrWhiteSpace(mManager.CurrentProjectFilePath))
                        {
                            return false;
                        }
                        return AbmUtility.IsAbmLinkingAvailable();
                    }
                ));
            }
        }

        /// <summary>
        /// OrderIndexBook
        /// </summary>
        private ICommand _menuOrderIndexBook;
        /// <summary>
        /// Same guard as MenuOrderMyPage, but opens the index-book order (false) and is enabled
        /// only when the loaded folder is an index folder.
        /// </summary>
        public ICommand MenuOrderIndexBook {
            get {
                return _menuOrderIndexBook ?? (_menuOrderIndexBook = CreateCommand(
                    async _ => {
                        if (this.IsOrderWindowOpened) {
                            return;
                        }
                        this.IsOrderWindowOpened = true;
                        await OpenOrderWindow(false);
                        this.IsOrderWindowOpened = false;
                    },
                    _ => mManager.Folder != null && mManager.Folder.IsIndexFolder
                ));
            }
        }

        /// <summary>
        /// ReloginMyPage
        /// </summary>
        private ICommand _menuReloginMyPage;
        /// <summary>
        /// When logged in, the user first confirms logging out, which clears and saves the stored
        /// ID and password hash. A login dialog follows either way, and on OK the new ID and a
        /// SHA256Hash.GetHashString hash of the password are stored, never the password itself. The
        /// API status is checked again at the end.
        /// </summary>
        public ICommand MenuReloginMyPage {
            get {
                return _menuReloginMyPage ?? (_menuReloginMyPage = CreateCommand(
                    _ => {
                        var pref = PreferenceManager.SharedPreference();
                        if (IsApiAuthSuccess) {
                            var message = string.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_LOGOUT"), pref.AuthUserID);
                            var isContinue = ShowConfirmDialog(message);
                            if (!isContinue) return;

                            pref.AuthUserID = "";
                            pref.AuthPassHashed = "";
                            pref.Save();
                        }

                        var dialog = new MyPageLoginDialog();
                        // The store-password checkbox is hidden because this path always stores
                        // the password hash on success.
                        dialog.cbStorePassword.Visibility = Visibility.Collapsed;
                        // After a logout the preference was just cleared, so the ID field starts
                        // empty.
                        dialog.tbUserID.Text = pref.AuthUserID;
                        ShowCustomDialog(dialog);

                        // DialogResult is read with .Value. On cancel, only SaveAuthPassword is
                        // cleared, and no Save call follows on this branch.
                        if (dialog.DialogResult.Value) {
                            pref.SaveAuthPassword = true;
                            pref.AuthUserID = dialog.tbUserID.Text;
                            pref.AuthPassHashed = SHA256Hash.GetHashString(dialog.pbPassword.Password);
                            pref.Save();
                        } else {
                            pref.SaveAuthPassword = false;
                        }

                        // Called without await; the tooltip and flags update when authentication
                        // completes.
                        UpdateApiStatus();
                    },
                    _ => IsApiAvailable
                ));
            }
        }

        /// <summary>
        /// Mirroring
        /// </summary>
        private ICommand _menuMirroring;
        /// <summary>
        /// Enabled only when the view has supplied CanShowMirrorWindow and it returns true.
        /// </summary>
        public ICommand MenuMirroring {
            get {
                return _menuMirroring ?? (_menuMirroring = CreateCommand(
                    _ => {
                        RequestShowMirrorWindow();
                    },
                    _ => this.CheckMirrorWindowAvailable()
                ));
            }
        }

        /// <summary>
        /// ChagneColorSetting
        /// </summary>
        private ICommand _menuChangeColorSetting;
        /// <summary>
        /// The dialog edits a copy of the current colours and theme; the preferences are written
        /// back, saved and applied only when the dialog does not return false.
        /// </summary>
        public ICommand MenuChangeColorSetting {
            get {
                return _menuChangeColorSetting ?? (_menuChangeColorSetting = CreateCommand(
                    _ => {
                        var pref = PreferenceManager.SharedPreference();
                        var viewModel = new ColorSettingDialogViewModel();
                        viewModel.PreviewPanelColor = pref.PreviewPanelColor;
                        viewModel.SelectPanelColor = pref.SelectPanelColor;
                        viewModel.ThumbnailPanelColor = pref.ThumbnailPanelColor;
                        viewModel.PanelBorderColor = pref.PanelBorderColor;
                        viewModel.SelectBorderColor = pref.SelectBorderColor;
                        viewModel.AppColorThemeType = pref.AppColorTheme;
                        // Refreshes the dialog's preview brushes from the copied colours before
                        // the dialog is shown.
                        viewModel.UpdateBrushes();

                        var dialog = new ColorSettingDialog();
                        dialog.DataContext = viewModel;

                        RequestShowDialog(dialog);
                        if (dialog.DialogResult == false) {
                            return;
                        }

                        pref.PreviewPanelColor = viewModel.PreviewPanelColor;
                        pref.SelectPanelColor = viewModel.SelectPanelColor;
                        pref.ThumbnailPanelColor = viewModel.ThumbnailPanelColor;
                        pref.PanelBorderColor = viewModel.PanelBorderColor;
                        pref.SelectBorderColor = viewModel.SelectBorderColor;
                        pref.AppColorTheme = viewModel.AppColorThemeType;
                        pref.Save();

                        UpdateAppTheme();

                    }
                ));
            }
        }

        /// <summary>
        /// Replaces the panel background and border brushes in the application resources with new
        /// brushes from the saved colours, then asks the App to switch its colour theme. Elements
        /// that look these keys up dynamically pick up the new brushes.
        /// </summary>
        private void UpdateAppTheme()
        {
            var pref = PreferenceManager.SharedPreference();
            Application.Current.Resources["PreviewPanelBackgroundBrush"] = new SolidColorBrush(pref.PreviewPanelColor);
            Application.Current.Resources["SelectPanelBackgroundBrush"] = new SolidColorBrush(pref.SelectPanelColor);
            Application.Current.Resources["ThumbnailPanelBackgroundBrush"] = new SolidColorBrush(pref.ThumbnailPanelColor);
            Application.Current.Resources["WindowBackgroundBrush"] = new SolidColorBrush(pref.PanelBorderColor);
            Application.Current.Resources["SelectBorderBrush"] = new SolidColorBrush(pref.SelectBorderColor);

            var app = (App)Application.Current;
            app.ChangeThemeColor(pref.AppColorTheme);
        }

        /// <summary>
        /// ChagneSystemName
        /// </summary>
        private ICommand _menuChangeSystemName;
        /// <summary>
        /// Edits the application's display name. A blank stored name shows the localized default,
        /// and the init button resets the field to that default. A blank result is refused with a
        /// message and nothing is saved.
        /// </summary>
        public ICommand MenuChangeSystemName {
            get {
                return _menuChangeSystemName ?? (_menuChangeSystemName = CreateCommand(
                    _ => {
                        var current = string.IsNullOrWhiteSpace(PreferenceManager.SharedPreference().AppSystemName) ? AppWords.GetString("IDS_COMMON_APP_NAME") : PreferenceManager.SharedPreference().AppSystemName;
                        var dialog = new EditNameDialog();
                        dialog.Label = AppWords.GetString("IDS_CHANGE_APP_SYSTEM_NAME_TITLE");
                        dialog.Text = current;
                        // Entries are limited to 40 characters; WidthSensitive is a dialog option
                        // whose effect lives in EditNameDialog.
                        dialog.MaxLength = 40;
                        dialog.ShowInitButton = true;
                        dialog.WidthSensitive = true;
                        dialog.InitAction = () => {
                            dialog.Text = AppWords.GetString("IDS_COMMON_APP_NAME");
                        };

                        ShowCustomDialog(dialog);
                        if (dialog.DialogResult == false) {
                            return;
                        }
                        var newName = dialog.Text;
                        if (string.IsNullOrWhiteSpace(newName)) {
                            ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_SYSTEM_NAME_EMPTY"));
                            return;
                        }
                        PreferenceManager.SharedPreference().AppSystemName = newName;
                        // The App is asked to refresh the name only after the preference has been
                        // saved.
                        PreferenceManager.SharedPreference().Save();
                        ((App)Application.Current).UpdateAppSystemName();
                    }
                ));
            }
        }

        /// <summary>
        /// ChagneLogoImage
        /// </summary>
        private ICommand _menuChangeLogoImage;
        /// <summary>
        /// When a logo file already exists, a three-way prompt offers change, cancel or delete;
        /// delete (the neutral button) removes the file and clears the logo. Otherwise, or after
        /// choosing change, a PNG or JPG is copied over the logo path, and UpdateLogoImage loads
        /// it.
        /// </summary>
        public ICommand MenuChangeLogoImage {
            get {
                return _menuChangeLogoImage ?? (_menuChangeLogoImage = CreateCommand(
                    _ => {
                        if (File.Exists(LogoImageFilePath)) {
                            var result = ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_CHANGE_LOGO_IMAGE"),
                                AppWords.GetString("IDS_BUTTON_CHANGE"),
                                AppWords.GetString("IDS_BUTTON_CANCEL"),
                                AppWords.GetString("IDS_BUTTON_DELETE"));
                            if (result == OkCancelDialog.eResult.Cancel) {
                                return;
                            } else if (result == OkCancelDialog.eResult.Neutral) {
                                File.Delete(LogoImageFilePath);
                                UpdateLogoImage();
                                return;
                            }
                        }

                        var ofd = new OpenFileDialog();
                        ofd.FilterIndex = 1;
                        ofd.Filter = "画像データ|*.png;*.jpg";

                        this.IsFileDialogOpen = true;
                        var isFileSelected = ofd.ShowDialog().Value;
                        this.IsFileDialogOpen = false;

                        if (!isFileSelected)
                            return;

                        // The third argument overwrites an existing logo; the copy keeps the logo
                        // file name without an extension whatever the source format was.
                        File.Copy(ofd.FileName, LogoImageFilePath, true);
                        UpdateLogoImage();
                    }
                ));
            }
        }

        /// <summary>
        /// OpenUserDefTemplateDialog
        /// </summary>
        private ICommand _menuOpenUserDefTemplateDialog;
        public ICommand MenuOpenUserDefTemplateDialog {
            get {
                return _menuOpenUserDefTemplateDialog ?? (_menuOpenUserDefTemplateDialog = CreateCommand(
                    _ => {
                        var dialog = new UserDefTemplateDialog();
                        dialog.DataContext = new UserDefTemplateViewModel();
                        RequestShowDialog(dialog);
                    }
                ));
            }
        }

        /// <summary>
        /// ExitApplication
        /// </summary>
        private ICommand _menuExitApplication;
        /// <summary>
        /// Passing null as the can-execute predicate, as here, leaves enabling to CreateCommand;
        /// the actual shutdown is left to the view's ExitApplicationAction.
        /// </summary>
        public ICommand MenuExitApplication {
            get {
                return _menuExitApplication ?? (_menuExitApplication = CreateCommand(
                    _ => {
                        this.ExitApplicationAction?.Invoke();
                    },
                    null
                ));
            }
        }

        /// <summary>
        /// Large Thumbnail Size
        /// </summary>
        private ICommand _menuThumbnailSizeLarge;
        /// <summary>
        /// The six size commands differ only in panel area and size; each issues a
        /// SetThumbnailSizeOperation that is recorded in history, and DidChangeThumbnailSize
        /// reapplies the sizes afterwards.
        /// </summary>
        public ICommand MenuThumbnailSizeLarge {
            get {
                return _menuThumbnailSizeLarge ?? (_menuThumbnailSizeLarge = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Thumbnail, eThumbnailSize.Large);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// Medium Thumbnail Size
        /// </summary>
        private ICommand _menuThumbnailSizeMedium;
        public ICommand MenuThumbnailSizeMedium {
            get {
                return _menuThumbnailSizeMedium ?? (_menuThumbnailSizeMedium = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Thumbnail, eThumbnailSize.Medium);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// Small Thumbnail Size
        /// </summary>
        private ICommand _menuThumbnailSizeSmall;
        public ICommand MenuThumbnailSizeSmall {
            get {
                return _menuThumbnailSizeSmall ?? (_menuThumbnailSizeSmall = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Thumbnail, eThumbnailSize.Small);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// Large Select Image Size
        /// </summary>
        private ICommand _menuSelectImageSizeLarge;
        public ICommand MenuSelectImageSizeLarge {
            get {
                return _menuSelectImageSizeLarge ?? (_menuSelectImageSizeLarge = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Select, eThumbnailSize.Large);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// Medium Select Image Size
        /// </summary>
        private ICommand _menuSelectImageSizeMedium;
        public ICommand MenuSelectImageSizeMedium {
            get {
                return _menuSelectImageSizeMedium ?? (_menuSelectImageSizeMedium = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Select, eThumbnailSize.Medium);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// Small Select Image Size
        /// </summary>
        private ICommand _menuSelectImageSizeSmall;
        public ICommand MenuSelectImageSizeSmall {
            get {
                return _menuSelectImageSizeSmall ?? (_menuSelectImageSizeSmall = CreateCommand(
                    _ => {
                        SetThumbnailSize(ePanelArea.Select, eThumbnailSize.Small);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// SelectCompareType
        /// </summary>
        private ICommand _menuSelectCompareType;
        public ICommand MenuSelectCompareType {
            get {
                return _menuSelectCompareType ?? (_menuSelectCompareType = CreateCommand(
                    args => {
                        // The parameter is a short code from the menu; null or unknown codes keep
                        // the Single default.
                        var param = args as String;
                        var type = ePreviewType.Single;
                        switch (param) {
                            case "1":
                                type = ePreviewType.Single;
                                break;
                            case "V2":
                                type = ePreviewType.Vertical_2;
                                break;
                            case "V3":
                                type = ePreviewType.Vertical_3;
                                break;
                            case "H2":
                                type = ePreviewType.Horizontal_2;
                                break;
                            case "H3":
                                type = ePreviewType.Horizontal_3;
                                break;
                            case "S4":
                                type = ePreviewType.Square_4;
                                break;
                        }
                        SetPreviewType(type);
                    }
                ));
            }
        }

        /// <summary>
        /// ignoreHistory lets callers change the layout without an undo entry; the menu path always
        /// records one.
        /// </summary>
        internal void SetPreviewType(ePreviewType type, bool ignoreHistory = false)
        {
            var operation = new ChangePreviewTypeOperation(type);
            mManager.DoOperation(operation, ignoreHistory, false);
        }

        /// <summary>
        /// TogglePreviewFullScreen
        /// </summary>
        private ICommand _menuTogglePreviewFullScreen;
        public ICommand MenuTogglePreviewFullScreen {
            get {
                return _menuTogglePreviewFullScreen ?? (_menuTogglePreviewFullScreen = CreateCommand(
                    _ => {
                        RequestTogglePreviewFullScreen();
                    },
                    _ => true
                ));
            }
        }


        /// <summary>
        /// ChangeLabel
        /// </summary>
        private ICommand _menuChangeLabel;
        public ICommand MenuChangeLabel {
            get {
                return _menuChangeLabel ?? (_menuChangeLabel = CreateCommand(
                    args => {
                        // Unknown parameters map to None, the same as the explicit "None" code.
                        var param = args as String;
                        var label = eColorLabel.None;
                        switch (param) {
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
                        var selectedItems = this.ThumbnailList
                                            .Where(t => t.IsSelected == true)
                                            .Select(t => t.PhotoData)
                                            .ToArray();
                        //すべてのラベルが同一の場合は、None状態を押下した場合の動作同様、ラベルを全て消去する
                        if (selectedItems.All(t => t.Label == label)) {
                            label = eColorLabel.None;
                        }

                        var operation = new ChangeLabelOperation(selectedItems, label);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => this.ThumbnailList.Any(t => t.IsSelected == true)
                ));
            }
        }

        /// <summary>
        /// ChangeRate
        /// </summary>
        private ICommand _menuChangeRate;
        public ICommand MenuChangeRate {
            get {
                return _menuChangeRate ?? (_menuChangeRate = CreateCommand(
                    args => {
                        // Convert.ToInt32 accepts the menu's parameter as a string or a number; a
                        // command parameter "3" becomes 3.
                        var rate = Convert.ToInt32(args);
                        var selectedItems = this.ThumbnailList
                                            .Where(t => t.IsSelected == true)
                                            .Select(t => t.PhotoData)
                                            .ToArray();
                        //すべての数値が同一の場合は、OFF状態を押下した場合の動作同様、0に初期化する。
                        if (selectedItems.All(t => t.Rate == rate)) {
                            rate = 0;
                        }

                        var operation = new ChangeRateOperation(selectedItems, rate);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => this.ThumbnailList.Any(t => t.IsSelected == true)
                ));
            }
        }

        /// <summary>
        /// ChangeSortingOption
        /// </summary>
        private ICommand _menuChangeSortingOption;
        public ICommand MenuChangeSortingOption {
            get {
                return _menuChangeSortingOption ?? (_menuChangeSortingOption = CreateCommand(
                    args => {
                        var param = args as String;
                        // Type and order are independent: each parameter changes one and keeps the
                        // other at the manager's current value. An unknown parameter still issues
                        // an operation with both unchanged.
                        var sortType = mManager.SortType;
                        var sortOrder = mManager.SortOrder;
                        switch (param) {
                            case "FileName":
                                sortType = eThumbnailSortType.FileName;
                                break;
                            case "ShootingDate":
                                sortType = eThumbnailSortType.ShootingDate;
                                break;
                            case "UpdateDate":
                                sortType = eThumbnailSortType.UpdateDate;
                                break;
                            case "Label":
                                sortType = eThumbnailSortType.Label;
                                break;
                            case "Rating":
                                sortType = eThumbnailSortType.Rating;
                                break;
                            case "SortedFolder":
                                sortType = eThumbnailSortType.SortedFolder;
                                break;
                            case "OrderAsc":
                                sortOrder = eThumbnailSortOrder.Asc;
                                break;
                            case "OrderDesc":
                                sortOrder = eThumbnailSortOrder.Desc;
                                break;
                        }

                        var operation = new ChangeSortOptionOperation(sortType, sortOrder);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// ChangeFilterOption
        /// </summary>
        private ICommand _menuChangeFilterOption;
        public ICommand MenuChangeFilterOption {
            get {
                return _menuChangeFilterOption ?? (_menuChangeFilterOption = CreateCommand(
                    args => {
                        // Only the single clicked flag goes to ChangeFilterOptionOperation; how it
                        // merges with the current flags is up to that operation. Unknown
                        // parameters map to None.
                        var param = args as String;
                        var filter = eFilterOption.None;
                        switch (param) {
                            case "Rating5":
                                filter = eFilterOption.Rating5;
                                break;
                            case "Rating4":
                                filter = eFilterOption.Rating4;
                                break;
                            case "Rating3":
                                filter = eFilterOption.Rating3;
                                break;
                            case "Rating2":
                                filter = eFilterOption.Rating2;
                                break;
                            case "Rating1":
                                filter = eFilterOption.Rating1;
                                break;
                            case "Rating0":
                                filter = eFilterOption.Rating0;
                                break;
                            case "LabelRed":
                                filter = eFilterOption.LabelRed;
                                break;
                            case "LabelYellow":
                                filter = eFilterOption.LabelYellow;
                                break;
                            case "LabelGreen":
                                filter = eFilterOption.LabelGreen;
                                break;
                            case "LabelBlue":
                                filter = eFilterOption.LabelBlue;
                                break;
                            case "LabelNone":
                                filter = eFilterOption.LabelNone;
                                break;
                            case "Sorted":
                                filter = eFilterOption.Sorted;
                                break;
                            case "Unsorted":
                                filter = eFilterOption.Unsorted;
                                break;
                            case "None":
                                filter = eFilterOption.None;
                                break;
                        }

                        var operation = new ChangeFilterOptionOperation(filter);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// ChangeFilterOptionByFolderName
        /// </summary>
        private ICommand _menuChangeFilterOptionByFolderName;
        public ICommand MenuChangeFilterOptionByFolderName {
            get {
                return _menuChangeFilterOptionByFolderName ?? (_menuChangeFilterOptionByFolderName = CreateCommand(
                    args => {

                        // The raw folder name from MenuFilterFolderNames' CommandParameter is
                        // passed through, not the escaped header text.
                        var operation = new ChangeFilterOptionOperation(args as String);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => true
                ));
            }
        }

        /// <summary>
        /// MenuCopyImage
        /// </summary>
        private ICommand _menuCopyImage;
        public ICommand MenuCopyImage {
            get {
                return _menuCopyImage ?? (_menuCopyImage = CreateCommand(
                    args => {
                        // The copy uses the manager's selection, while enabling checks the
                        // thumbnail list's flags.
                        var operation = new CopyImageOperation(mManager.SelectedPhotos);
                        operation.ShowDialogObject = this;
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => {
                        var selectedItems = this.ThumbnailList
                                    .Where(t => t.IsSelected == true);
                        // Enabled only when at least one thumbnail is selected and every selected
                        // one has image data loaded; one unlinked file disables the command.
                        return selectedItems.Any() && selectedItems.All(t => ImageDataManager.SharedManager().GetImageData(t.FilePath) != null);
                    }
                ));
            }
        }

        /// <summary>
        /// SelectAllThumbnails
        /// </summary>
        private ICommand _menuSelectAllThumbnails;
        public ICommand MenuSelectAllThumbnails {
            get {
                return _menuSelectAllThumbnails ?? (_menuSelectAllThumbnails = CreateCommand(
                    _ => {
                        // Acts as a toggle: with everything selected it issues an empty selection,
                        // otherwise it selects every photo in the list. Either way the thumbnail
                        // panel becomes the owner.
                        if (IsSelectedAllThumbnails) {
                            var operation = new SelectThumbnailOperation(new PhotoData[0], ePanelType.ThumbnailPanel, null);
                            mManager.DoOperation(operation, false, false);
                        } else {
                            var operation = new SelectThumbnailOperation(mManager.PhotoList.ToArray(), ePanelType.ThumbnailPanel, null);
                            mManager.DoOperation(operation, false, false);
                        }
                    },
                    _ => ThumbnailList.Any()
                ));
            }
        }

        /// <summary>
        /// DeleteThumbnails
        /// </summary>
        private ICommand _menuDeleteThumbnails;
        public ICommand MenuDeleteThumbnails {
            get {
                return _menuDeleteThumbnails ?? (_menuDeleteThumbnails = CreateCommand(
                    _ => {
                        if (ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_REMOVE_PHOTO_FROM_THUMBNAIL_WIN")) == false) {
                            return;
                        }

                        // Removal is by file path, taken from the manager's selection, and only
                        // after the user confirms.
                        var operation = new RemovePhotoOperation(mManager.SelectedPhotos.Select(t => t.FilePath).ToArray());
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => ThumbnailList.Any(t => t.IsSelected == true)
                ));
            }
        }

        /// <summary>
        /// ImageRotateCommand
        /// </summary>
        private ICommand _menuImageRotateCommand;
        public ICommand MenuImageRotateCommand {
            get {
                return _menuImageRotateCommand ?? (_menuImageRotateCommand = CreateCommand(
                    args => {
                        var param = args as String;
                        if (param == null) {
                            return;
                        }

                        // Only "Right" rotates clockwise; any other non-null parameter rotates
                        // left.
                        var orientation = param == "Right" ? eRotateOrientation.Right : eRotateOrientation.Left;
                        var operation = new RotateImageOperation(ThumbnailList.Where(t => t.IsSelected == true).Select(t => t.PhotoData).ToArray(), orientation);
                        mManager.DoOperation(operation, false, false);
                    },
                    _ => ThumbnailList.Any(t => t.IsSelected == true)
                ));
            }
        }

        /// <summary>
        /// HelpLink
        /// </summary>
        private ICommand _menuHelpLink;
        public ICommand MenuHelpLink {
            get {
                return _menuHelpLink ?? (_menuHelpLink = CreateCommand(
                    _ => {
                        // The localized string is passed to Process.Start as it is, and the shell
                        // opens it.
                        Process.Start(AppWords.GetString("IDS_HELP_HOWTO_URL"));
                    }
                ));
            }
        }
        /// <summary>
        /// VersionDialog
        /// </summary>
        private ICommand _menuVersionDialog;
        public ICommand MenuVersionDialog {
            get {
                return _menuVersionDialog ?? (_menuVersionDialog = CreateCommand(
                    _ => {
                        var dialog = new VersionInfoDialog(true);
                        ShowCustomDialog(dialog);
                    }
                ));
            }
        }

        /// <summary>
        /// SelectNextThumbnailImage
        /// </summary>
        private ICommand _menuSelectNextThumbnailImage;
        public ICommand MenuSelectNextThumbnailImage {
            get {
                return _menuSelectNextThumbnailImage ?? (_menuSelectNextThumbnailImage = CreateCommand(
                    _ => {
                        // Does nothing on an empty list; otherwise it moves the first selected
                        // photo one step forward, stopping at the end.
                        if (!mManager.PhotoList.Any()) {
                            return;
                        }
                        var selectedPhoto = mManager.SelectedPhotos.FirstOrDefault();
                        if (selectedPhoto == null) {
                            //何も選択されて無ければ先頭を選択
                            var first = mManager.PhotoList.FirstOrDefault();
                            mManager.DoOperation(new SelectThumbnailOperation(new PhotoData[] { first }, ePanelType.ThumbnailPanel, null), false, false);
                        } else {
                            // If the selected photo is not in the list, IndexOf gives -1 and the
                            // next index is 0, so the first photo is selected. Example: five
                            // photos with index 4 selected gives 5, which fails the bound check,
                            // so nothing changes.
                            var nextIndex = mManager.PhotoList.IndexOf(selectedPhoto) + 1;
                            if (nextIndex < mManager.PhotoList.Count) {
                                var next = mManager.PhotoList[nextIndex];
                                mManager.DoOperation(new SelectThumbnailOperation(new PhotoData[] { next }, ePanelType.ThumbnailPanel, null), false, false);
                            }
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// SelectPrevThumbnailImage
        /// </summary>
        private ICommand _menuSelectPrevThumbnailImage;
        public ICommand MenuSelectPrevThumbnailImage {
            get {
                return _menuSelectPrevThumbnailImage ?? (_menuSelectPrevThumbnailImage = CreateCommand(
                    _ => {
                        // Mirror of the next command, one step backward and stopping at the start.
                        if (!mManager.PhotoList.Any()) {
                            return;
                        }
                        var selectedPhoto = mManager.SelectedPhotos.FirstOrDefault();
                        if (selectedPhoto == null) {
                            //何も選択されて無ければ先頭を選択
                            var first = mManager.PhotoList.FirstOrDefault();
                            mManager.DoOperation(new SelectThumbnailOperation(new PhotoData[] { first }, ePanelType.ThumbnailPanel, null), false, false);
                        } else {
                            // A selected photo missing from the list gives -2 here, so nothing is
                            // selected in that case, unlike the next command.
                            var prevIndex = mManager.PhotoList.IndexOf(selectedPhoto) - 1;
                            if (prevIndex >= 0) {
                                var prev = mManager.PhotoList[prevIndex];
                                mManager.DoOperation(new SelectThumbnailOperation(new PhotoData[] { prev }, ePanelType.ThumbnailPanel, null), false, false);
                            }
                        }
                    }
                ));
            }
        }


        /// <summary>
        /// ChangeLogOutputMode
        /// </summary>
        private ICommand _menuChangeLogOutputMode;
        public ICommand MenuChangeLogOutputMode {
            get {
                return _menuChangeLogOutputMode ?? (_menuChangeLogOutputMode = CreateCommand(
                    _ => {
                        // Enabling is one-way: once on, the command returns without changes, and
                        // this file has no path that turns logging back off.
                        if (App.OutputDebugLog) {
                            return;
                        }
                        App.OutputDebugLog = true;
                        ShowMessageDialog("ログ出力を有効にしました");
                    }
                ));
            }
        }

        #endregion

        #region 注文ウインドウ表示関係

        /// <summary>
        /// The view subscribes to this to open the order window for the view model it is given.
        /// </summary>
        public event RequestOpenOrderWindowEventHandler RequestOpenOrderWindow;

        /// <summary>
        /// With no subscriber it returns without re-checking the API; otherwise the API status is
        /// refreshed once the handlers return, since an order window may change the login state.
        /// </summary>
        private void OnRequestOpenOrderWindow(bool isMyPageOrder, OrderWindowViewModel viewModel)
        {
            if (RequestOpenOrderWindow == null) {
                return;
            }
            RequestOpenOrderWindow(this, new RequestOpenOrderWindowEventArgs(isMyPageOrder, viewModel));
            UpdateApiStatus();
        }
        /// <summary>
        /// Checks, in order, that photos exist, that an index-book order is within the configured
        /// photo count limits, that no sorting folder is empty, that the API is reachable, and that
        /// the selected files still exist after a refresh. Each failure shows a message and
        /// returns. Afterwards the files are checked again and refreshed.
        /// </summary>
        private async Task OpenOrderWindow(bool isMyPageOrder)
        {
            if (mManager.Folder.TotalCount == 0) {
                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_NO_PICTURE_SELECTED"));
                return;
            }
            if (!isMyPageOrder)
            {
                var indexBookOrderMinPhotos = ConfigManager.GetIntValue("INDEX_BOOK_ORDER_MIN_PHOTOS");
                var indexBookOrderMaxPhotos = ConfigManager.GetIntValue("INDEX_BOOK_ORDER_MAX_PHOTOS");

                // Example: with limits 20 and 100, 19 photos hit the lower-limit message and 101
                // the upper one; 20 to 100 pass.
                if (mManager.Folder.TotalCount < indexBookOrderMinPhotos)
                {
                    ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_INDEX_BOOK_ORDER_LOWER_LIMIT"), indexBookOrderMinPhotos));
                    return;
                }
                if (mManager.Folder.TotalCount > indexBookOrderMaxPhotos)
                {
                    ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_INDEX_BOOK_ORDER_UPPER_LIMIT"), indexBookOrderMaxPhotos));
                    return;
                }
            }

            if (mManager.Folder.FolderList.Any(t => t.PhotoList.Count == 0)) {
                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_NO_PICTURE_FOLDER_EXISTS"));
                return;
            }

            var result = await VelberelApi.IsApiAvailable();
            if (result == false) {
                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ORDER_API_OFFLINE"));
                return;
            }

            await mManager.RefreshImages(this);
            mManager.RefreshAttachFiles(null);

            if (!mManager.CheckSelectedFileExists(this, true))
            {
                return;
            }

            var viewModel = new OrderWindowViewModel(isMyPageOrder);
            OnRequestOpenOrderWindow(isMyPageOrder, viewModel);
            // The order view model's handlers are removed once the open request has returned, so
            // it stops reacting to later events.
            viewModel.RemoveEventHandler();

            // A null host runs this check without dialogs; its result decides what the refresh
            // below reports.
            var success = mManager.CheckSelectedFileExists(null, true);
            await mManager.RefreshImages(this, success);
            mManager.RefreshAttachFiles(null);
        }



        #endregion

        #region その他

        /// <summary>
        /// All additions go through a FileAddOperation with this as its dialog host, whatever their
        /// source: the file menu, the folder menu or dropped items.
        /// </summary>
        private void AddJpegFilesToManager(string[] fileNames)
        {
            var operation = new FileAddOperation(fileNames);
            operation.ShowDialogObject = this;
            RenvaRenManager.SharedManager().DoOperation(operation, false, false);
        }

        /// <summary>
        /// Returns every file under path, depth-first, each subfolder's files before the folder's
        /// own. A missing or blank path gives an empty list. Example: root\a.jpg and root\sub\b.jpg
        /// give sub\b.jpg first, then a.jpg.
        /// </summary>
        private List<string> GetFilesRecursively(string path)
        {
            var result = new List<string>();

            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) {
                return result;
            }
            
            // Errors are swallowed per step, so a folder that cannot be listed contributes nothing
            // and the walk continues with the rest.
            try {
                var dirs = Directory.GetDirectories(path);
                foreach (var d in dirs) {
                    result.AddRange(GetFilesRecursively(d));
                }
            } catch (Exception) {

            }

            try {
                result.AddRange(Directory.GetFiles(path));
            } catch (Exception) {

            }

            return result;

        }

        /// <summary>
        /// Expands dropped or picked items into file paths: files are kept as given, and folders
        /// contribute their files. The user is asked about subfolders only when some folder
        /// actually has subfolders; Yes searches recursively, No takes top-level files only, and
        /// Cancel aborts.
        /// </summary>
        internal void addFilesAndFoldersToManager(string[] items)
        {
            // Where is lazy, so Directory.Exists is evaluated when Any runs below.
            var dirs = items.Where(t => Directory.Exists(t));
            var searchSubDir = false;

            if (dirs.Any(t => Directory.GetDirectories(t).Any())) {
                var result = ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_SEARCH_SUB_DIRECTORY"),
                    AppWords.GetString("IDS_BUTTON_YES"),
                    AppWords.GetString("IDS_BUTTON_CANCEL"),
                    AppWords.GetString("IDS_BUTTON_NO"));
                if (result == OkCancelDialog.eResult.Cancel) {
                    return;
                }
                if (result == OkCancelDialog.eResult.Ok) {
                    searchSubDir = true;
                }
            }

            var allItems = new List<string>();
            foreach (var item in items) {
                if (File.Exists(item)) {
                    allItems.Add(item);
                } else if (searchSubDir) {
                    allItems.AddRange(GetFilesRecursively(item));
                } else if (Directory.Exists(item)) {
                    allItems.AddRange(Directory.GetFiles(item));
                }
            }

            // No extension filter is applied here; every collected path goes to the add operation.
            AddJpegFilesToManager(allItems.ToArray());
        }

        /// <summary>
        /// Shared by the size menu commands and other callers; ignoreHistory skips the undo entry.
        /// </summary>
        internal void SetThumbnailSize(ePanelArea area, eThumbnailSize size, bool ignoreHistory = false)
        {
            var operation = new SetThumbnailSizeOperation(area, size);
            mManager.DoOperation(operation, ignoreHistory, false);
        }

        internal void ThumbnailSelectionChanged(IEnumerable<PhotoData> selectedItems, ePanelType panel = ePanelType.ThumbnailPanel, string folderName = null)
        {
            // Skips issuing an operation when nothing changed and the given panel already owns
            // the selection. This avoids an endless loop between the list box callback and the
            // manager event, and avoids empty history entries.
            if (mManager.SelectedPhotos.SequenceEqual(selectedItems.ToArray())
                && (mManager.SelectedPhotosPanel == panel))
            {
                return;
            }
            // The folder name tells the manager which select-panel folder owns the selection; it
            // is null for the thumbnail panel.
            var operation = new SelectThumbnailOperation(selectedItems.ToArray(), panel, folderName);
            operation.ShowDialogObject = this;
            mManager.DoOperation(operation, false, false);
        }

        /// <summary>
        /// Loads the logo into a frozen bitmap. Any failure, including a missing file, sets
        /// LogoImage to null so the view shows no logo.
        /// </summary>
        private void UpdateLogoImage()
        {
            try
            {
                using (var stream = new FileStream(LogoImageFilePath, FileMode.Open))
                {
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad reads the whole image during EndInit, so the stream can be closed
                    // when the using block ends without breaking the bitmap.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                    // Freezing makes the bitmap read-only so it can be used from threads other
                    // than the one that created it.
                    bitmapImage.Freeze();
                    LogoImage = null; // Binding更新のため一度消してセットする
                    LogoImage = bitmapImage;
                }
            }
            catch (Exception)
            {
                LogoImage = null;
            }
        }

        #endregion

        #region 外部にダイアログ表示を要求する


        /// <summary>
        /// True while a modal dialog, progress dialog, order window or file dialog is up;
        /// OpenProjectFileWithConfirm uses it to drop requests arriving during any of them.
        /// </summary>
        public bool IsDialogOpen {
            get {
                return IsNormalDialogOpen || IsProgressDialogOpen || this.IsOrderWindowOpened || IsFileDialogOpen;
            }
        }

        public bool IsNormalDialogOpen { get; set; } = false;
        private bool IsProgressDialogOpen { get; set; } = false;
        private bool IsFileDialogOpen { get; set; } = false;


        /// <summary>
        /// C# overload resolution picks this one-argument version for a call with only a message,
        /// so plain calls get a bool; any extra button text selects the three-way version below.
        /// </summary>
        public bool ShowConfirmDialog(string message)
        {
            var dialog = new OkCancelDialog();
            dialog.Message = message;

            this.RequestShowDialog(dialog);
            return dialog.DialogResult.Value;
        }

        /// <summary>
        /// Blank or null texts keep the dialog's default labels, and the neutral button is shown
        /// only when its text is given. The caller gets Ok, Cancel or Neutral from the dialog's
        /// Result.
        /// </summary>
        public OkCancelDialog.eResult ShowConfirmDialog(string message, string okText = null, string cancelText = null, string neutralText = null)
        {
            var dialog = new OkCancelDialog();
            dialog.Message = message;
            if (!string.IsNullOrWhiteSpace(okText)) {
                dialog.OkText = okText;
            }
            if (!string.IsNullOrWhiteSpace(cancelText)) {
                dialog.CancelText = cancelText;
            }
            if (!string.IsNullOrWhiteSpace(neutralText)) {
                dialog.NeutralText = neutralText;
                dialog.ShowNeutral = true;
            }


            this.RequestShowDialog(dialog);
            return dialog.Result;
        }



        /// <summary>
        /// A single-button dialog; the result is not read.
        /// </summary>
        public void ShowMessageDialog(string message)
        {
            var dialog = new OkCancelDialog();
            dialog.Message = message;
            dialog.ShowCancel = false;

            this.RequestShowDialog(dialog);
        }

        /// <summary>
        /// Only one progress dialog exists at a time. A call from a thread other than the existing
        /// dialog's is marshalled to that dialog's dispatcher before the old dialog is replaced.
        /// </summary>
        public void ShowProgressDialog(string message, bool guardDialogClose)
        {
            IsProgressDialogOpen = true;
            if ((progressDialog != null) && !progressDialog.CheckAccess()) {
                progressDialog.Dispatcher.Invoke(() => {
                    ShowProgressDialogInner(message, guardDialogClose);
                });
                return;
            }
            ShowProgressDialogInner(message, guardDialogClose);
        }

        /// <summary>
        /// The close guard is lifted before closing the previous dialog, so its close is not
        /// blocked. The new dialog is modeless, so the caller keeps running while it shows.
        /// </summary>
        private void ShowProgressDialogInner(string message, bool guardDialogClose)
        {
            if (progressDialog != null) {
                progressDialog.GuardDialogClose = false;
                progressDialog.Close();
            }
            progressDialog = new LoadingImageDialog();
            progressDialog.GuardDialogClose = guardDialogClose;
            progressDialog.Message = message;
            this.RequestShowModelessDialog(progressDialog);
        }

        private LoadingImageDialog progressDialog = null;

        /// <summary>
        /// Can be called from any thread: the values are set on the dialog's dispatcher, and the
        /// dialog's cancel state is returned. With no dialog, false is returned, so callers keep
        /// going.
        /// </summary>
        public bool UpdateProgressDialog(long total, long current)
        {
            if (progressDialog != null) {

                progressDialog.Dispatcher.Invoke(new Action(() => {
                    progressDialog.Total = total;
                    progressDialog.Current = current;
                }));

                return progressDialog.Cancelled;
            }
            return false;
        }

        /// <summary>
        /// Like ShowProgressDialog, the close is marshalled to the dialog's thread when needed, and
        /// the open flag is cleared on the same thread as the close.
        /// </summary>
        public void CloseProgressDialog()
        {
            if ((progressDialog != null) && !progressDialog.CheckAccess()) {
                progressDialog.Dispatcher.Invoke(() => {
                    CloseProgressDialogInner();
                    IsProgressDialogOpen = false;
                });
                return;
            }
            CloseProgressDialogInner();
            IsProgressDialogOpen = false;
        }

        /// <summary>
        /// Lifts the close guard first so the dialog accepts the programmatic close.
        /// </summary>
        public void CloseProgressDialogInner()
        {
            if (progressDialog != null) {
                progressDialog.GuardDialogClose = false;
                progressDialog.Close();
            }
        }

        /// <summary>
        /// Uses a folder picker rather than a file dialog. Cancel, an error result or a blank path
        /// all return null, which callers treat as no selection.
        /// </summary>
        public string ShowDirectorySelectDialog()
        {
            var dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.EnsureReadOnly = false;
            dialog.AllowNonFileSystemItems = false;

            this.IsFileDialogOpen = true;
            var result = dialog.ShowDialog();
            this.IsFileDialogOpen = false;
            if (result != CommonFileDialogResult.Ok) {
                return null;
            }
            if (string.IsNullOrWhiteSpace(dialog.FileName)) {
                return null;
            }
            return dialog.FileName;
        }

        /// <summary>
        /// Pre-fills only the file name, not the folder. The JPEG filter applies only to
        /// FileSelectDialogType.Image; a cancel returns null.
        /// </summary>
        public string ShowFileSelectDialog(string filePath, FileSelectDialogType type)
        {
            var dialog = new OpenFileDialog();
            if (type == FileSelectDialogType.Image) {
                dialog.Filter = "Jpegファイル(*.jpg;*.jpeg)|*.jpg;*.jpeg";
            }
            dialog.Multiselect = false;
            dialog.RestoreDirectory = false;
            if (!string.IsNullOrWhiteSpace(filePath)) {
                dialog.FileName = Path.GetFileName(filePath);
            }

            this.IsFileDialogOpen = true;
            var result = dialog.ShowDialog();
            this.IsFileDialogOpen = false;

            if (result == false) {
                return null;
            }
            return dialog.FileName;
        }

        public void ShowCustomDialog(Window dialog)
        {
            this.RequestShowDialog(dialog);
        }

        /// <summary>
        /// The view assigns these delegates to actually show windows; when one is unset, the
        /// matching request does nothing. The bool returned by ShowDialogFunc is ignored, and
        /// callers read the dialog's own result instead.
        /// </summary>
        public Func<Window, bool> ShowDialogFunc { get; set; }

        public Action<Window> ShowModelessDialogFunc { get; set; }

        public Action ShowMirrorWindowFunc { get; set; }

        public Action TogglePreviewFullScreenFunc { get; set; }

        /// <summary>
        /// IsNormalDialogOpen is true for the duration of the call, so IsDialogOpen covers the
        /// whole time the modal dialog is shown.
        /// </summary>
        private void RequestShowDialog(Window dialog)
        {
            this.IsNormalDialogOpen = true;
            ShowDialogFunc?.Invoke(dialog);
            this.IsNormalDialogOpen = false;
        }

        private void RequestShowModelessDialog(Window dialog)
        {
            ShowModelessDialogFunc?.Invoke(dialog);
        }

        private void RequestShowMirrorWindow()
        {
            ShowMirrorWindowFunc?.Invoke();
        }
        /// <summary>
        /// A public field set by the view; when it is unset, the mirroring command stays disabled.
        /// </summary>
        public Func<bool> CanShowMirrorWindow;
        private bool CheckMirrorWindowAvailable()
        {
            if (CanShowMirrorWindow == null) return false;
            return CanShowMirrorWindow();
        }

        private void RequestTogglePreviewFullScreen()
        {
            TogglePreviewFullScreenFunc?.Invoke();
        }

        public Action ExitApplicationAction { get; set; }

        #endregion

        #region イベント

        public delegate void RequestOpenOrderWindowEventHandler(Object sender, RequestOpenOrderWindowEventArgs args);

        /// <summary>
        /// Carries the order mode and its OrderWindowViewModel to the view's handler, both fixed at
        /// construction and exposed read-only.
        /// </summary>
        public class RequestOpenOrderWindowEventArgs : EventArgs
        {
            private readonly bool mIsMyPageOrder;
            private readonly OrderWindowViewModel mViewModel;

            public bool IsMyPageOrder { get { return mIsMyPageOrder; } }
            public OrderWindowViewModel ViewModel { get { return mViewModel; } }

            public RequestOpenOrderWindowEventArgs(bool isMyPageOrder, OrderWindowViewModel viewModel)
            {
                mIsMyPageOrder = isMyPageOrder;
                mViewModel = viewModel;
            }
        }

        #endregion


    }
}
