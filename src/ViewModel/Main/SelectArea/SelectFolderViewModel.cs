/*
 * Represents one user-defined selection folder: its name, its photo thumbnails and the list box
 * scroll values the view binds to. When thumbnails are added, each receives a context menu wired
 * to this folder's remove commands, so menu actions act on the folder that owns the thumbnail.
 * Selection, removal and rename are sent as operations to the RenvaRenManager shared manager and
 * identify the folder by its current Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using RenvaRen.Data;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using RenvaRen.Util;
using RenvaRen.ViewModel.Common;
namespace RenvaRen.ViewModel.Main.SelectArea
{
    internal class SelectFolderViewModel : ViewModelBase
    {

        #region constructor

        public SelectFolderViewModel(IShowDialog showDialogObj)
        {
            Thumbnails = new ObservableCollection<ThumbnailImageViewModel>();
            Thumbnails.CollectionChanged += Thumbnails_CollectionChanged;
            ShowDialogObject = showDialogObj;
        }

        /// <summary>
        /// Only Add actions are handled. A thumbnail whose menu is already filled is left alone, so
        /// re-adding the same view model does not duplicate its entries. The first entry carries
        /// the thumbnail as its source for RemoveImageCommand; the second clears the whole folder.
        /// </summary>
        private void Thumbnails_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    var thumbnail = item as ThumbnailImageViewModel;
                    if (thumbnail != null && !thumbnail.MenuItems.Any()) {
                        thumbnail.MenuItems.Add(new MenuItemViewModel() { DisplayName = AppWords.GetString("IDS_MENU_REMOVE_PHOTO"), Command = RemoveImageCommand, Source = thumbnail });
                        thumbnail.MenuItems.Add(new MenuItemViewModel() { DisplayName = AppWords.GetString("IDS_MENU_REMOVE_ALL_PHOTO"), Command = ClearAllCommand });
                    }
                }
            }
        }

        #endregion constructor

        #region view model properties

        public FolderItem FolderItem { get; set; }

        public const string NamePropertyName = "Name";
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;

                RaisePropertyChanged(NamePropertyName);
            }
        }


        public ObservableCollection<ThumbnailImageViewModel> Thumbnails { get; set; }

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

        /// <summary>
        /// Scroll position, scrollable height and list box height are plain notifying values for
        /// the view; nothing in this class reads them.
        /// </summary>
        private double _ContentVerticalOffset;
        public double ContentVerticalOffset
        {
            get
            {
                return _ContentVerticalOffset;
            }
            set
            {
                if (_ContentVerticalOffset == value) {
                    return;
                }

                _ContentVerticalOffset = value;
                RaisePropertyChanged("ContentVerticalOffset");
            }
        }

        private double _ScrollableHeight;
        public double ScrollableHeight {
            get
            {
                return _ScrollableHeight;
            }
            set {
                if (_ScrollableHeight == value) {
                    return;
                }
                _ScrollableHeight = value;
                RaisePropertyChanged("ScrollableHeight");
            }
        }

        private double _ListBoxHeight;
        public double ListBoxHeight
        {
            get { return _ListBoxHeight; }
            set
            {
                if (_ListBoxHeight == value)
                {
                    return;
                }
                _ListBoxHeight = value;
                RaisePropertyChanged("ListBoxHeight");
            }
        }


        #endregion view model properties

        /// <summary>
        /// Reports the new selection tagged with the select-folder panel type and this folder's
        /// name.
        /// </summary>
        internal void ThumbnailSelectionChanged(IEnumerable<PhotoData> photoData)
        {
            SelectThumbnailOperation dummy = new SelectThumbnailOperation(photoData.ToArray(), ePanelType.SelectFolderPanel, Name);
            RenvaRenManager.SharedManager().DoOperation(dummy, false, false);
        }

        #region menu command

        private ICommand _removeImageCommand;
        public ICommand RemoveImageCommand
        {
            get
            {
                // The source only has to be a thumbnail view model, but the operation removes
                // every selected thumbnail in this folder, not just the one whose menu was used.
                // With three of five thumbnails selected, invoking on any of them removes those
                // three.
                return _removeImageCommand ?? (_removeImageCommand = CreateCommand(source =>
            {
                { 
                    if(!(source is ThumbnailImageViewModel))
                    {
                        return;
                    }

                    SelectPhotoOperation op = new SelectPhotoOperation(Thumbnails.Where(t=>t.IsSelected==true).Select(t => t.PhotoData).ToArray(), Name, null, SelectPhotoOperation.eOperationType.Remove);
                    op.ShowDialogObject = ShowDialogObject;
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);
                }
            }, null));
            }
        }

        private ICommand _clearAllCommand;
        public ICommand ClearAllCommand
        {
            get
            {
                return _clearAllCommand ?? (_clearAllCommand = CreateCommand((_) => {
                    // Removes every photo in the folder and is disabled while the folder is empty.
                    // Unlike the single removal, it attaches no dialog object.
                    var op = new SelectPhotoOperation(Thumbnails.Select(t => t.PhotoData).ToArray(), Name, null, SelectPhotoOperation.eOperationType.Remove);
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);
                }, (_) => Thumbnails.Any()));
            }
        }
        #endregion menu command

        #region folder name edit command

        public IShowDialog ShowDialogObject { get; set; }

        private ICommand _folderNameChangedCommand;
        public ICommand FolderNameChangedCommand {
            get
            {
                // The parameter is the edited text. Blank or whitespace text shows an error and
                // returns; an unchanged name does nothing.
                return _folderNameChangedCommand ?? (_folderNameChangedCommand = CreateCommand((param)=> {

                    var name = param as string;
                    if (string.IsNullOrWhiteSpace(name)) {
                        ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NAME_EMPTY"));
                        return;
                    }

                    if (name == Name)
                    {
                        return;
                    }

                    // Re-announces Name while it still holds the old value, so the bound editor
                    // reads the current name back before the rename operation runs.
                    RaisePropertyChanged(NamePropertyName);

                    // The operation is keyed by the old Name and receives the new one; this
                    // command does not assign Name itself.
                    var rename = new RenameSelectFolderOperation(Name, name);
                    rename.ShowDialogObject = ShowDialogObject;
                    RenvaRenManager.SharedManager().DoOperation(rename, false, false);
                }));
            }
        }


        #endregion folder name edit command
    }
}
