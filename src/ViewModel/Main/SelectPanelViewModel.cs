/*
 * Backs the selection panel with three views of the manager's state: a template list, the current
 * folder's sub-folders with their thumbnails, and the attached drawing files. Update rebuilds all
 * of these from RenvaRenManager's current folder, and UpdateItem refreshes a single sub-folder in
 * place. User actions go either to dialogs shown through ShowDialogObject or to operations passed
 * to the shared manager's DoOperation. The commands themselves never modify Templates or Folders.
 * Their enabled checks read IsPresetFolder, IsAbmTemplateFolder and IsIndexFolder, which Update
 * sets from the manager's folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using RenvaRen.ViewModel.Main.SelectArea;
using RenvaRen.Data.Operation;
using RenvaRen.Data;
using RenvaRen.Data.Folder;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.View.Dialog;
using RenvaRen.ViewModel.Dialog;
using System.Windows.Threading;
using System.Windows;

namespace RenvaRen.ViewModel.Main
{
    internal class SelectPanelViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Update fills the list in this order: preset names (IsPreset true), then, only if
        /// user-defined names exist, a separator entry with a null Name, then the user-defined
        /// names.
        /// </summary>
        public ObservableCollection<TemplateListItem> Templates { get; }

        public const string SelectedTemplatePropertyName = "SelectedTemplate";
        private TemplateListItem _selectedTemplate = null;
        public TemplateListItem SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }

            set
            {
                if (_selectedTemplate == value)
                {
                    return;
                }

                // A null value is still stored and announced, but it returns before any folder
                // change is requested.
                _selectedTemplate = value;
                RaisePropertyChanged(SelectedTemplatePropertyName);

                if (value == null)
                {
                    return;
                }

                // If the manager is already on this folder, nothing is requested. This matters
                // because Update assigns SelectedTemplate from manager.Folder, and without the
                // check each rebuild would start another folder change.
                if (RenvaRenManager.SharedManager().Folder != null
                    && RenvaRenManager.SharedManager().Folder.Name == value.Name
                    && RenvaRenManager.SharedManager().Folder.IsPresetFolder == value.IsPreset)
                {
                    return;
                }

                // Preset and user-defined templates may share a name, so both the name and the
                // preset flag identify the folder to switch to.
                var op = new ChangeSelectFolderOperation(value.Name, value.IsPreset);
                op.ShowDialogObject = ShowDialogObject;
                RenvaRenManager.SharedManager().DoOperation(op, false, false);

                // ShowAttachFolder is computed from SelectedTemplate and has no setter, so its
                // change must be raised by hand here.
                RaisePropertyChanged("ShowAttachFolder");
            }
        }

        public const string IsPresetFolderPropertyName = "IsPresetFolder";
        private bool _isPresetFolder = false;
        public bool IsPresetFolder
        {
            get
            {
                return _isPresetFolder;
            }

            set
            {
                if (_isPresetFolder == value)
                {
                    return;
                }

                _isPresetFolder = value;
                RaisePropertyChanged(IsPresetFolderPropertyName);
            }
        }

        public const string IsAbmTemplateFolderPropertyName = "IsAbmTemplateFolder";
        private bool _isAbmTemplateFolder = false;
        public bool IsAbmTemplateFolder
        {
            get
            {
                return _isAbmTemplateFolder;
            }

            set
            {
                if (_isAbmTemplateFolder == value)
                {
                    return;
                }

                _isAbmTemplateFolder = value;
                RaisePropertyChanged(IsAbmTemplateFolderPropertyName);
            }
         }

        /// <summary>
        /// This is true only when a template is selected, the folder is not an index folder, and
        /// the user preference to show attached files is on. The setter, Update and the toggle
        /// command raise its change explicitly.
        /// </summary>
        public bool ShowAttachFolder
        {
            get
            {
                if (SelectedTemplate == null)
                {
                    return false;
                }
                else if (IsIndexFolder)
                {
                    return false;
                }
                else
                {
                    if (!PreferenceManager.SharedPreference().ShowAttachFileView)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        public const string IsContextMenuEnabledPropertyName = "IsContextMenuEnabled";
        private bool _isContextMenuEnabled = false;
        public bool IsContextMenuEnabled
        {
            get
            {
                return _isContextMenuEnabled;
            }

            set
            {
                if (_isContextMenuEnabled == value)
                {
                    return;
                }

                _isContextMenuEnabled = value;
                RaisePropertyChanged(IsContextMenuEnabledPropertyName);
            }
        }


        public ObservableCollection<SelectFolderViewModel> Folders { get; }

        public const string SelectedFolderPropertyName = "SelectedFolder";
        private SelectFolderViewModel _selectedFolder;

        public SelectFolderViewModel SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }

            set
            {
                if (_selectedFolder == value)
                {
                    return;
                }

                _selectedFolder = value;
                RaisePropertyChanged(SelectedFolderPropertyName);
            }
        }

        public const string TotalPicsPropertyName = "TotalPics";
        /// <summary>
        /// This sums the thumbnail counts of all folders; for example, folders holding 3 and 5
        /// thumbnails give 8. Because it is computed, Update and UpdateItem raise
        /// TotalPicsPropertyName after changing thumbnails.
        /// </summary>
        public int TotalPics
        {
            get
            {
                int count = 0;
                if (Folders != null)
                {
                    foreach (var selectFolder in Folders)
                    {
                        count += selectFolder.Thumbnails.Count;
                    }
                }

                return count;
            }
        }

        public AttachFileViewModel AttachFileData { get; }

        /// <summary>
        /// Only Update sets this flag, and it raises no change notification of its own. Its
        /// readers, ShowAttachFolder and SwitchAttachViewVisibility, are refreshed by the
        /// notifications Update raises at its end.
        /// </summary>
        private bool IsIndexFolder { get; set; }

        public bool IsShowAttachFileView
        {
            get { return PreferenceManager.SharedPreference().ShowAttachFileView; }
        }

        /// <summary>
        /// This scroll value and ScrollableHeight are stored and announced for binding only. The
        /// equality check keeps a repeated value from raising redundant notifications.
        /// </summary>
        private double _ContentVerticalOffset = 0.0;
        public double ContentVerticalOffset
        {
            get
            {
                return _ContentVerticalOffset;
            }

            set
            {
                if (_ContentVerticalOffset == value)
                {
                    return;
                }


                _ContentVerticalOffset = value;
                RaisePropertyChanged("ContentVerticalOffset");
            }
        }

        private double _ScrollableHeight = 0.0;
        public double ScrollableHeight
        {
            get
            {
                return _ScrollableHeight;
            }

            set
            {
                if (_ScrollableHeight == value)
                {
                    return;
                }


                _ScrollableHeight = value;
                RaisePropertyChanged("ScrollableHeight");
            }
        }

        #endregion

        #region Commands

        private ICommand _selectAbmSetCommand;
        public ICommand SelectAbmSetCommand
        {
            get
            {
                return _selectAbmSetCommand ?? (_selectAbmSetCommand = CreateCommand(_ =>
                {
                    // The user first picks an ABM template and a page. A false DialogResult ends
                    // the command before the editor dialog opens.
                    var dialog = new SelectAbmTemplateDialog(RenvaRenManager.SharedManager().AbmTemplateManager.TemplateList);
                    ShowDialogObject.ShowCustomDialog(dialog);

                    if (dialog.DialogResult == false)
                    {
                        return;
                    }

                    var data = dialog.SelectedItemData;
                    var page = dialog.SelectedPageNum;

                    // The editor is prefilled with the folder names for the chosen page. Page 0
                    // gives an empty title, while page 3 gives the title "3".
                    var userList = data.GetFolderNames(page);
                    string title = (page == 0 ? "" : page.ToString());

                    var editUserDef = new EditUserDefTemplateDialog();
                    editUserDef.DataContext = new EditUserDefTemplateViewModel(EditUserDefTemplateViewModel.DialogMode.NewUserFolder,
                                                        false,
                                                        title,
                                                        FolderData.Type.AbmTemplate,
                                                        data.Name,
                                                        userList);
                    ShowDialogObject.ShowCustomDialog(editUserDef);

                }));
            }
        }

        private ICommand _addSelectCommand;
        public ICommand AddSelectCommand
        {
            get {
                return _addSelectCommand ?? (_addSelectCommand = CreateCommand(_ =>
                {
                    // This opens the template editor for a brand-new user folder of
                    // EraviewTemplate type, with no title and no source names. The command has no
                    // enabled check, so it is always available.
                    var editUserDef = new EditUserDefTemplateDialog();
                    editUserDef.DataContext = new EditUserDefTemplateViewModel(EditUserDefTemplateViewModel.DialogMode.NewUserFolder,
                                                                        false,
                                                                        "",
                                                                        FolderData.Type.EraviewTemplate,
                                                                        null,
                                                                 null);

                    ShowDialogObject.ShowCustomDialog(editUserDef);

                })); }
        }

        private ICommand _deleteFolderCommand;
        public  ICommand DeleteFolderCommand
        {
            get
            {
                return _deleteFolderCommand ?? (_deleteFolderCommand = CreateCommand(_ =>
                {
                    // Confirmation is asked only when the folder holds thumbnails; an empty folder
                    // is deleted without a prompt.
                    if (SelectedFolder.Thumbnails.Any() &&
                        !ShowDialogObject.ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CONFIRM_DELETE_USER_FOLDER")))
                    {
                        return;
                    }

                    var operation = new DeleteSelectFolderOperation(SelectedFolder.Name);
                    RenvaRenManager.SharedManager().DoOperation(operation, false, false);

                }, _ =>
                {
                    // Deleting requires a selected folder in a user-defined, non-ABM template, and
                    // more than one folder, so the last remaining folder cannot be removed.
                    return ((IsPresetFolder == false) 
                                && SelectedFolder != null 
                                && Folders.Count() > 1
                                && (!IsAbmTemplateFolder));
                })); 
            }
        }

        private ICommand _renameFolderCommand;
        public ICommand RenameFolderCommand
        {
            get
            {
                return _renameFolderCommand ?? (_renameFolderCommand = CreateCommand(_ =>
                {
                    var editFolderNameDialog = new EditNameDialog();
                    editFolderNameDialog.Label = AppWords.GetString("IDS_EDIT_FOLDER_DIALOG_FOLDER_NAME");
                    editFolderNameDialog.Text = SelectedFolder.Name;
                    // Folder names are limited to 20 characters in the dialog.
                    editFolderNameDialog.MaxLength = 20;

                    ShowDialogObject.ShowCustomDialog(editFolderNameDialog);

                    if (editFolderNameDialog.DialogResult == false)
                    {
                        return;
                    }

                    // A name that is empty or only spaces, such as "  ", shows an error message
                    // and is not applied.
                    if (String.IsNullOrWhiteSpace(editFolderNameDialog.Text))
                    {
                        ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NAME_EMPTY"));
                        return;
                    }

                    // An unchanged name returns here, so no rename operation is issued when there
                    // is nothing to change.
                    if (editFolderNameDialog.Text == SelectedFolder.Name)
                    {
                        return;
                    }

                    var renameOp = new RenameSelectFolderOperation(SelectedFolder.Name, editFolderNameDialog.Text);
                    renameOp.ShowDialogObject = ShowDialogObject;
                    RenvaRenManager.SharedManager().DoOperation(renameOp, false, false);
                }, _ => 
                {
                    // Renaming has the same conditions as deleting, except that a single folder
                    // may still be renamed.
                    return ((IsPresetFolder == false)
                                && SelectedFolder != null
                                && (!IsAbmTemplateFolder));
                }));
             }
        }

        private ICommand _AddFolderCommand;

        public ICommand AddFolderCommand
        {
            get
            {
                return _AddFolderCommand ?? (_AddFolderCommand = CreateCommand(_ =>
                {
                    // The new folder starts with a localized default name; the operation receives
                    // ShowDialogObject so it can report problems to the user.
                    var op = new AddSelectFolderOperation(AppWords.GetString("IDS_USER_DEF_NEW_FOLDER_NAME"));
                    op.ShowDialogObject = ShowDialogObject;
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);
                }, _ =>
                {
                    // The limit is read from configuration on each check. For example, with a
                    // maximum of 10, having 10 folders disables the command, while 9 folders allow
                    // one more.
                    var maxFolders = ConfigManager.GetIntValue("USER_DEF_FOLDER_MAX_FOLDERS");
                    return ((SelectedTemplate != null) && (IsPresetFolder == false) && (Folders.Count() < maxFolders) && (!IsAbmTemplateFolder));
                })); 
            }
        }

        private ICommand _EditPresetFolderCommand;
        public ICommand EditPresetFolderCommand
        {
            get
            {
                return _EditPresetFolderCommand ?? (_EditPresetFolderCommand = CreateCommand(_ =>
                {
                    var editUserDef = new EditUserDefTemplateDialog();

                    // Folder is read here without a null check. IsPresetFolder, which enables the
                    // command, is set false by Update whenever the manager has no folder. The
                    // folder's PageCount is passed in the editor's third argument.
                    editUserDef.DataContext = new EditUserDefTemplateViewModel(EditUserDefTemplateViewModel.DialogMode.PresetToUserFolder,
                                                                        false,
                                                                        RenvaRenManager.SharedManager().Folder.PageCount,
                                                                        FolderData.Type.EraviewTemplate,
                                                                        null,
                                                                 null);

                    ShowDialogObject.ShowCustomDialog(editUserDef);

                }, _ => IsPresetFolder));
            }
        }

        private ICommand _SwitchAttachViewVisibility;
        public ICommand SwitchAttachViewVisibility
        {
            get
            {
                return _SwitchAttachViewVisibility ?? (_SwitchAttachViewVisibility = CreateCommand(_ =>
                {
                    // 添付図面ファイル表示非表示の切り替え
                    PreferenceManager sharedPreference = PreferenceManager.SharedPreference();
                    // The toggled preference is saved at once, so the choice persists beyond this
                    // view model.
                    sharedPreference.ShowAttachFileView = !PreferenceManager.SharedPreference().ShowAttachFileView;
                    sharedPreference.Save();

                    // view 更新
                    RaisePropertyChanged("ShowAttachFolder");
                    RaisePropertyChanged("IsShowAttachFileView");
                },
                _ =>
                {
                    // The toggle is offered only when ShowAttachFolder could become true, that is,
                    // when a template is selected and the folder is not an index folder.
                    return SelectedTemplate != null && IsIndexFolder == false;
                }));
            }
        }

        private ICommand _clearAllCommand;
        public ICommand ClearAllCommand
        {
            get
            {
                return _clearAllCommand ?? (_clearAllCommand = CreateCommand(_ =>
                {
                    // ToArray takes a snapshot of the photos, so the list handed to the operation
                    // does not depend on the Thumbnails collection, which may change later. All
                    // photos are removed in one Remove operation.
                    var photos = SelectedFolder.Thumbnails.Select(t => t.PhotoData).ToArray();

                    var operation = new SelectPhotoOperation(photos,
                                                            SelectedFolder.Name,
                                                            null,
                                                            SelectPhotoOperation.eOperationType.Remove);

                    RenvaRenManager.SharedManager().DoOperation(operation, false, false);

                }, _ =>
                {
                    // The command is enabled only when the selected folder has at least one
                    // thumbnail.
                    return (SelectedFolder != null && SelectedFolder.Thumbnails.Any());
                }));
            }
        }

        #endregion

        /// <summary>
        /// This object is handed to the dialogs, operations, folder view models and
        /// AttachFileViewModel that this class creates; the constructor sets it.
        /// </summary>
        public IShowDialog ShowDialogObject { get; set; }

        public SelectPanelViewModel(IShowDialog showDialogObj)
        {
            this.ShowDialogObject = showDialogObj;
            Templates = new ObservableCollection<TemplateListItem>();
            Folders = new ObservableCollection<SelectFolderViewModel>();

            AttachFileData = new AttachFileViewModel(showDialogObj);
        }

        internal void Update(RenvaRenManager manager)
        {
            // update templates
            Templates.Clear();
            // The template list is rebuilt from scratch on every Update, so the selection is
            // restored below by matching name and preset flag.
            foreach (var presetName in manager.FolderManager.PresetFolderNames)
            {
                Templates.Add(new TemplateListItem(presetName, true));
            }
            if (manager.FolderManager.UserDefFolderNames.Any())
            {
                // insert separator
                Templates.Add(new TemplateListItem(null, false));

                foreach (var userDefName in manager.FolderManager.UserDefFolderNames)
                {
                    Templates.Add(new TemplateListItem(userDefName, false));
                }
            }

            // 現在選択されているファイルを記憶
            // （後で選択を復元する）
            var lastSelectedAttachFile = AttachFileData.SelectedAttachFile;

            // 図面リストアイテムを一掃
            AttachFileData.AttachFileNames.Clear();

            Folders.Clear();

            if (manager.Folder != null)
            {
                // This assignment goes through the SelectedTemplate setter. Since the manager's
                // folder already matches, the setter issues no folder change. If no entry matches,
                // the selection becomes null.
                SelectedTemplate = Templates.FirstOrDefault(t => (t.Name == manager.Folder.Name && t.IsPreset == manager.Folder.IsPresetFolder));

                IsPresetFolder = manager.Folder.IsPresetFolder;
                IsIndexFolder = manager.Folder.IsIndexFolder;
                IsAbmTemplateFolder = manager.Folder.IsAbmTemplateFolder;

                // Each sub-folder gets a new view model, and FolderItem keeps the reference that
                // UpdateItem later uses to find it.
                foreach (var folderItem in manager.Folder.FolderList)
                {
                    var selectFolder = new SelectFolderViewModel(ShowDialogObject);
                    selectFolder.Name = folderItem.Name;
                    selectFolder.FolderItem = folderItem; 

                    // index folder の時だけ height 最大を指定して、サムネイルの拡大機能を有効にする
                    if (manager.Folder.IsIndexFolder)
                    {
                        selectFolder.ListBoxHeight = 440d;
                    }

                    foreach (var photoData in folderItem.PhotoList)
                    {
                        selectFolder.Thumbnails.Add(new ThumbnailImageViewModel(photoData));
                    }

                    Folders.Add(selectFolder);
                }

                // 図面リストのアップデート
                foreach (var attachFile in manager.Folder.AttachFileList)
                {
                    AttachFileData.AttachFileNames.Add(new AttachFileItem(attachFile.FilePath, attachFile.FileExists));
                }
                // 以前に選択されていた図面があればそれを選択状態にする
                var newSelectedAttachFile = AttachFileData.AttachFileNames.FirstOrDefault(t => (t.FilePath == lastSelectedAttachFile?.FilePath));
                AttachFileData.SelectedAttachFile = newSelectedAttachFile;
            }
            else
            {
                // With no current folder, all three flags are reset, which disables the preset,
                // delete, rename and attach toggle commands.
                IsPresetFolder = false;
                IsIndexFolder = false;
                IsAbmTemplateFolder = false;
            }

            // The context menu is enabled only when the manager has a current folder.
            IsContextMenuEnabled = (manager.Folder != null);

            // These computed properties have no setters, so their changes are raised once after
            // the whole rebuild.
            RaisePropertyChanged(TotalPicsPropertyName);
            RaisePropertyChanged("IsShowAttachFileView");
            RaisePropertyChanged("ShowAttachFolder");
        }

        internal void UpdateItem(FolderItem folderItem)
        {
            // The folder is matched by FolderItem reference, not by name, so a renamed item is
            // still found. An item with no matching view model is ignored.
            var target = Folders.FirstOrDefault(t => t.FolderItem == folderItem);

            if (target == null)
            {
                return;
            }

            target.Name = folderItem.Name;

            // The thumbnails are rebuilt from the item's PhotoList rather than diffed, so any
            // added, removed or reordered photos all show up.
            target.Thumbnails.Clear();

            foreach (var photoData in folderItem.PhotoList)
            {
                target.Thumbnails.Add(new ThumbnailImageViewModel(photoData));
            }

            RaisePropertyChanged(TotalPicsPropertyName);
        }
    }

    /// <summary>
    /// An immutable pair of name and preset flag for one template entry. An entry with a null Name
    /// and a false flag serves as the separator between preset and user-defined templates.
    /// </summary>
    internal class TemplateListItem
    {
        public string Name { get; }
        public Boolean IsPreset { get; }
        public TemplateListItem(string name, bool isPreset)
        {
            this.Name = name;
            this.IsPreset = isPreset;
        }
    }
}
