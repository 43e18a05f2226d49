/*
 * Backs the dialog that creates or edits a user-defined folder template: a template name plus an
 * ordered list of folder rows. The constructor seeds the rows according to the dialog mode.
 * Commands then add, rename, delete and reorder rows, and structural changes renumber the row
 * labels by position. Registering builds a FolderData from the rows, validates it through the
 * shared manager, asks for confirmation, and runs an add or edit operation before closing. Dialogs
 * are shown through ShowDialogFunc and the window is closed through CloseDialogAction, both set
 * from outside.
 */
using RenvaRen.Data;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using RenvaRen.View.Dialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RenvaRen.ViewModel.Dialog
{
    internal class EditUserDefTemplateViewModel : ViewModelBase, IShowDialog
    {
        /// <summary>
        /// The mode decides how the constructor seeds the rows and which operation
        /// RegisterTemplateCommand issues.
        /// </summary>
        internal enum DialogMode
        {
            NewUserFolder,
            EditUserFolder,
            PresetToUserFolder
        }

        public const string TemplateNamePropertyName = "TemplateName";
        string _templateName;
        public string TemplateName
        {
            get
            {
                return _templateName;
            }

            set
            {
                // Notifies only on an actual change, so assigning the same text does not refresh
                // bindings.
                if (_templateName == value)
                {
                    return;
                }

                _templateName = value;
                RaisePropertyChanged(TemplateNamePropertyName);
            }
        }

        FolderListItem _selectedFolder;
        public FolderListItem SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }

            set
            {
                if (_selectedFolder == value)
                    return;
                _selectedFolder = value;
                RaisePropertyChanged(nameof(SelectedFolder));
            }
        }
        /// <summary>
        /// Order matters. RegisterTemplateCommand adds folders in this order, and
        /// UpdateFolderItemLabel numbers the labels by position.
        /// </summary>
        public ObservableCollection<FolderListItem> FolderItems { get; private set; }

        public string PageCount { get; set; }

        /// <summary>
        /// Copied into the FolderData that RegisterTemplateCommand builds.
        /// </summary>
        private FolderData.Type TemplateType { get; set; }

        public bool IsEditMode { get; set; }

        public bool IsPresetToUser { get; set; }

        /// <summary>
        /// Turned off when rows come from a preset name list, or when the edited template reports
        /// IsAbmTemplateFolder.
        /// </summary>
        public bool IsFolderDataEditable { get; set; }

        /// <summary>
        /// When false, a newly added template is asked to be selected, through
        /// SelectTemplateIfPossible.
        /// </summary>
        private bool FromUserDefTemplateDialog { get; set; }
        /// <summary>
        /// Set only in EditUserFolder mode. It keeps the template's identity on register and is
        /// used to look up the name for deletion.
        /// </summary>
        private Guid FolderGuid;
        private DialogMode Mode;

        public int MaxFolderNameLength
        {
            get
            {
                return 40;
            }
        }

        private ICommand _addFolderCommand;
        public ICommand AddFolderCommand
        {
            get
            {
                return _addFolderCommand ?? (_addFolderCommand = CreateCommand(_ =>
                {
                    // The configured limit is read on every execution and every CanExecute query.
                    // It is re-checked here because the command can run while its last CanExecute
                    // answer is stale.
                    var maxFolders = ConfigManager.GetIntValue("USER_DEF_FOLDER_MAX_FOLDERS");
                    if (FolderItems.Count >= maxFolders)
                    {
                        return;
                    }

                    // Numbered from the current count plus one. With 2 rows, the new row's default
                    // name is formatted with 3.
                    var name = string.Format(AppWords.GetString("IDS_EDIT_TEMPLATE_DEFAULT_FOLDER_NAME"), FolderItems.Count + 1);
                    // The formatted text becomes the Name. The label argument is empty, and this
                    // command does not call UpdateFolderItemLabel.
                    FolderItems.Add(new FolderListItem(name, ""));
                },
                _ =>
                {
                    var maxFolders = ConfigManager.GetIntValue("USER_DEF_FOLDER_MAX_FOLDERS");
                    return FolderItems.Count < maxFolders;
                }));
            }
        }

        private ICommand _folderNameChangedCommand;
        public ICommand FolderNameChangedCommand
        {
            get
            {
                return _folderNameChangedCommand ?? (_folderNameChangedCommand = CreateCommand(param =>
                {
                    // Expects the row whose name was just edited. Its Name setter has already
                    // stored the prior value in PreviousName.
                    var folderItem = param as FolderListItem;
                    if (folderItem == null)
                        return;

                    var hasError = false;
                    // Duplicates are found by comparing the count of non-blank names with the
                    // count of distinct ones. Names "A", "A", "" give 2 against 1, which is a
                    // duplicate. Blank rows never count as duplicates, and "A" and "a" are
                    // distinct under the default ordinal comparison.
                    var distinctFolderNameList = FolderItems.Select(t => { return t.Name; }).Where(t => !string.IsNullOrWhiteSpace(t)).Distinct();
                    if (FolderItems.Where(t => !string.IsNullOrWhiteSpace(t.Name)).Count() != distinctFolderNameList.Count())
                    {
                        ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NAME_DUPLICATE"));
                        hasError = true;
                    }
                    else if (folderItem.Name.ContainsInvalidChar())
                    {
                        ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_CONTAINS_INVALID_CHARS"));
                        hasError = true;
                    }

                    if (hasError)
                    {
                        // Writing Name back runs the setter, which sets PreviousName to the
                        // rejected text, so it is cleared next. Renaming "A" to a duplicate "B"
                        // restores "A" and leaves PreviousName null.
                        folderItem.Name = folderItem.PreviousName;
                        folderItem.PreviousName = null;
                    }
                }, null));
            }
        }

        private ICommand _templateNameChangedCommand;
        public ICommand TemplateNameChangedCommand
        {
            get
            {
                return _templateNameChangedCommand ?? (_templateNameChangedCommand = CreateCommand(param =>
                {
                    // The edited text arrives as the parameter and is copied to TemplateName only
                    // after validation, so rejected text never reaches the property.
                    var tempName = param as string;
                    if (tempName.ContainsInvalidChar())
                    {
                        ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_CONTAINS_INVALID_CHARS"));
                        // Raising the notification without changing the value makes bound views
                        // re-read the old TemplateName, which discards the typed text.
                        RaisePropertyChanged(TemplateNamePropertyName);
                        return;
                    }
                    TemplateName = tempName;
                }, null));
            }
        }

        private ICommand _deleteFolderCommand;
        public ICommand DeleteFolderCommand
        {
            get
            {
                return _deleteFolderCommand ?? (_deleteFolderCommand = CreateCommand(arg =>
                {
                    var folderItem = arg as FolderListItem;
                    if (folderItem == null)
                        return;

                    // Matches by reference. A row that is not in the list is ignored.
                    var targetFolder = FolderItems.FirstOrDefault(t => t == folderItem);
                    if (targetFolder == null)
                        return;

                    FolderItems.Remove(targetFolder);
                    // Renumbers the labels so they stay 1..n after the removal.
                    UpdateFolderItemLabel();
                }, null));
            }
        }

        /// <summary>
        /// Gives the row at index i the default-name format filled with i+1, so the third row gets
        /// 3. Names are left unchanged.
        /// </summary>
        private void UpdateFolderItemLabel()
        {
            for(var i = 0; i < FolderItems.Count; ++i)
            {
                var newName = string.Format(AppWords.GetString("IDS_EDIT_TEMPLATE_DEFAULT_FOLDER_NAME"), i + 1);

                FolderItems[i].Label = newName;
            }
        }

        private ICommand _registerTemplateCommand;
        public ICommand RegisterTemplateCommand
        {
            get
            {
                return _registerTemplateCommand ?? (_registerTemplateCommand = CreateCommand(_ =>
                {
                    // Editing keeps the existing FolderGuid, while the other modes create a new
                    // GUID.
                    var folderData = IsEditMode ? new FolderData(TemplateName, PageCount, false, false, TemplateType, FolderGuid)
                                                : new FolderData(TemplateName, PageCount, false, false, TemplateType, Guid.NewGuid());
                    foreach(var folderItem in FolderItems)
                    {
                        var targetFolder = new FolderItem(folderItem.Name);
                        // Only rows built in PresetToUserFolder mode carry photos. The other modes
                        // create empty folders.
                        if (folderItem.PhotoDataList != null)
                        {
                            targetFolder.PhotoList.AddRange(folderItem.PhotoDataList);
                        }
                        folderData.FolderList.Add(targetFolder);
                    }

                    // A non-null result is an error message. It is shown and registration stops,
                    // with the dialog left open.
                    var errMessage = RenvaRenManager.SharedManager().CheckSaveUserDefFolder(folderData, IsEditMode);
                    if (errMessage != null)
                    {
                        ShowMessageDialog(errMessage);
                        return;
                    }

                    var message = IsEditMode ? AppWords.GetString("IDS_MESSAGE_CONFIRM_EDIT_USERDEF_FOLDER")
                                             : AppWords.GetString("IDS_MESSAGE_CONFIRM_ADD_USERDEF_FOLDER");
                    // The confirmation text receives TemplateName as its first placeholder.
                    // Cancelling leaves the dialog open.
                    if (!ShowConfirmDialog(string.Format(message, TemplateName)))
                    {
                        return;
                    }

                    OperationItem op = null;
                    switch (Mode)
                    {
                        case DialogMode.NewUserFolder:
                            // New templates are selected after adding unless the dialog was opened
                            // from the user-defined template dialog.
                            op = new AddUserDefTemplateOperation(folderData)
                            {
                                SelectTemplateIfPossible = !FromUserDefTemplateDialog
                            };
                            break;
                        case DialogMode.PresetToUserFolder:
                            // Copies the current folder's attachment list so the new template
                            // keeps those attachments.
                            folderData.AttachFileList.AddRange(RenvaRenManager.SharedManager().Folder.AttachFileList);
                            op = new AddUserDefTemplateOperation(folderData, true);
                            break;
                        case DialogMode.EditUserFolder:
                            // The GUID is captured before RenewGuid, so the edit operation
                            // receives both the previous identity and the renewed one carried by
                            // folderData.
                            var prevGuid = folderData.GUID;
                            folderData.RenewGuid();
                            op = new EditUserDefTemplateOperation(folderData, prevGuid);
                            break;
                    }

                    if (op != null)
                    {
                        // Lets the operation show its dialogs through this view model.
                        op.ShowDialogObject = this;
                        RenvaRenManager.SharedManager().DoOperation(op);
                    }

                    // Runs after the operation has been executed. CloseDialogAction is invoked
                    // without a null check, so it must be set by then.
                    CloseDialogAction();
                }, null));
            }
        }

        private ICommand _deleteTemplateCommand;
        public ICommand DeleteTemplateCommand
        {
            get
            {
                return _deleteTemplateCommand ?? (_deleteTemplateCommand = CreateCommand(_ =>
                {
                    // Looks the template up by FolderGuid, which only EditUserFolder mode sets.
                    // The delete operation itself is identified by the name found here.
                    var folderName = RenvaRenManager.SharedManager().FolderManager.GetFolderData(FolderGuid).Name;
                    if (!ShowConfirmDialog(string.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_DELETE_USERDEF_FOLDER"), folderName)))
                    {
                        return;
                    }

                    var op = new DeleteUserDefTemplateOperation(folderName);
                    RenvaRenManager.SharedManager().DoOperation(op);
                    CloseDialogAction();
                }, null));
            }
        }

        /// <summary>
        /// In NewUserFolder mode, a non-null folderName or presetFolderNameList selects the preset
        /// branch, which iterates presetFolderNameList, so that list must be non-null there.
        /// EditUserFolder requires folderName to resolve to a template.
        /// </summary>
        public EditUserDefTemplateViewModel(DialogMode mode, bool fromUserDefTemplateDialog, string pageCount, FolderData.Type type, string folderName = null, List<string> presetFolderNameList = null)
        {
            FolderItems = new ObservableCollection<FolderListItem>();
            Mode = mode;
            IsEditMode = mode == DialogMode.EditUserFolder;
            IsPresetToUser = mode == DialogMode.PresetToUserFolder;
            FromUserDefTemplateDialog = fromUserDefTemplateDialog;
            PageCount = pageCount;
            TemplateType = type;
            IsFolderDataEditable = true;

            switch (mode)
            {
                case DialogMode.NewUserFolder:
                    if(folderName == null && presetFolderNameList == null)
                    {
                        // A single blank row. Its empty label is filled by the
                        // UpdateFolderItemLabel call at the end.
                        FolderItems.Add(new FolderListItem("", ""));
                    }
                    else
                    {
                        TemplateName = folderName;
                        foreach(var presetFolderName in presetFolderNameList)
                        {
                            FolderItems.Add(new FolderListItem("", presetFolderName));
                        }
                        // Rows taken from preset names are marked as not editable.
                        IsFolderDataEditable = false;
                    }
                    break;
                case DialogMode.EditUserFolder:
                    {
                        // The lookup is by name. The first argument is false here, and its meaning
                        // is left to FolderManager.
                        var folderData = RenvaRenManager.SharedManager().FolderManager.GetFolderData(false, folderName);
                        IsFolderDataEditable = !folderData.IsAbmTemplateFolder;
                        TemplateName = folderData.Name;
                        foreach (var folder in folderData.FolderList)
                        {
                            FolderItems.Add(new FolderListItem("", folder.Name));
                        }
                        FolderGuid = folderData.GUID;
                    }
                    break;
                case DialogMode.PresetToUserFolder:
                    {
                        var folderData = RenvaRenManager.SharedManager().Folder;
                        TemplateName = folderData.Name;
                        foreach (var folder in folderData.FolderList)
                        {
                            // Passes each folder's photo list so that registering copies the
                            // photos into the new template.
                            FolderItems.Add(new FolderListItem("", folder.Name, folder.PhotoList));
                        }
                    }
                    break;
            }

            // Runs in every mode, so the labels start out as 1..n.
            UpdateFolderItemLabel();
        }

        private ICommand _moveTopCommand;
        public ICommand MoveTopCommand
        {
            get
            {
                return _moveTopCommand ?? (_moveTopCommand = CreateCommand(_ =>
                {
                    // MoveTop and MoveUp share a CanExecute that rejects the first row, so idx is
                    // at least 1 here and idx-1 stays in range.
                    var idx = FolderItems.IndexOf(SelectedFolder);
                    FolderItems.Move(idx, 0);
                    UpdateFolderItemLabel();
                },
                _ =>
                {
                    return (SelectedFolder != null && FolderItems.First() != SelectedFolder);
                }));
            }
        }

        private ICommand _moveUpCommand;
        public ICommand MoveUpCommand
        {
            get
            {
                return _moveUpCommand ?? (_moveUpCommand = CreateCommand(_ =>
                {
                    var idx = FolderItems.IndexOf(SelectedFolder);
                    // For example, a selection at index 2 moves to index 1 and the labels are
                    // renumbered.
                    FolderItems.Move(idx, idx - 1);
                    UpdateFolderItemLabel();
                },
                _ =>
                {
                    return (SelectedFolder != null && FolderItems.First() != SelectedFolder);
                }));
            }
        }

        private ICommand _moveDownCommand;
        public ICommand MoveDownCommand
        {
            get
            {
                return _moveDownCommand ?? (_moveDownCommand = CreateCommand(_ =>
                {
                    // MoveDown and MoveBottom share a CanExecute that rejects the last row, so
                    // idx+1 stays below Count.
                    var idx = FolderItems.IndexOf(SelectedFolder);
                    FolderItems.Move(idx, idx + 1);
                    UpdateFolderItemLabel();
                },
                _ =>
                {
                    return (SelectedFolder != null && FolderItems.Last() != SelectedFolder);
                }));
            }
        }

        private ICommand _moveBottomCommand;
        public ICommand MoveBottomCommand
        {
            get
            {
                return _moveBottomCommand ?? (_moveBottomCommand = CreateCommand(_ =>
                {
                    var idx = FolderItems.IndexOf(SelectedFolder);
                    FolderItems.Move(idx, FolderItems.Count - 1);
                    UpdateFolderItemLabel();
                },
                _ =>
                {
                    return (SelectedFolder != null && FolderItems.Last() != SelectedFolder);
                }));
            }
        }

        #region UI

        /// <summary>
        /// Relies on ShowDialogFunc showing the dialog modally and leaving DialogResult set. If the
        /// result is still null, Value throws.
        /// </summary>
        public bool ShowConfirmDialog(string message)
        {
            var d = new OkCancelDialog();
            d.Message = message;
            RequestShowDialog(d);
            return d.DialogResult.Value;
        }

        public void ShowMessageDialog(string message)
        {
            var d = new OkCancelDialog();
            d.Message = message;
            // Hides Cancel, which makes it an OK-only notice.
            d.ShowCancel = false;
            RequestShowDialog(d);
        }

        /// <summary>
        /// This and the other progress and file-selection members do nothing here and return false
        /// or null.
        /// </summary>
        public void ShowProgressDialog(string message, bool guardDialogClose)
        {
        }

        public bool UpdateProgressDialog(long total, long current)
        {
            return false;
        }

        public void CloseProgressDialog()
        {
        }

        public string ShowDirectorySelectDialog()
        {
            return null;
        }

        public string ShowFileSelectDialog(string filePath, FileSelectDialogType type)
        {
            return null;
        }

        public void ShowCustomDialog(Window dialog)
        {
            RequestShowDialog(dialog);
        }

        public bool IsDialogOpen { get; set; }
        public Func<Window, bool> ShowDialogFunc { get; set; }
        /// <summary>
        /// Without ShowDialogFunc set, no dialog is shown.
        /// </summary>
        private void RequestShowDialog(Window dialog)
        {
            ShowDialogFunc?.Invoke(dialog);
        }

        // GUI上のダイアログを閉じさせるための Action
        public Action CloseDialogAction { get; set; }
        #endregion
    }
}
