/*
 * Backs a dialog that lists user-defined templates and lets the user add, pick from an ABM
 * template, edit, delete and reorder them. SelectSetItems is rebuilt from
 * FolderManager.UserDefFolderNames on construction and each time the shared manager raises
 * DidUpdateSelectFolder. The add, ABM and edit commands open an EditUserDefTemplateDialog with a
 * matching EditUserDefTemplateViewModel. The delete and move commands do not change the list
 * directly: they pass an operation to mManager.DoOperation, and the list changes only when
 * UpdateSelectSetItems runs. Every dialog goes through ShowDialogFunc, and RemoveEventHandler
 * detaches this view model from the shared manager.
 */
using RenvaRen.Data;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Operation;
using RenvaRen.Util;
using RenvaRen.View.Dialog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using static RenvaRen.Data.Photo.PhotoData;

namespace RenvaRen.ViewModel.Dialog
{
    internal class UserDefTemplateViewModel : ViewModelBase, IShowDialog
    {
        private UserDefSelectSetListItem _selectedSelectSet;

        public UserDefSelectSetListItem SelectedSelectSet
        {
            get { return _selectedSelectSet; }
            set
            {
                if (_selectedSelectSet == value) return;
                _selectedSelectSet = value;
                RaisePropertyChanged(nameof(SelectedSelectSet));
            }
        }

        /// <summary>
        /// Assigned once in the constructor; UpdateSelectSetItems clears and refills it, so the
        /// items are new objects after every refresh.
        /// </summary>
        public ObservableCollection<UserDefSelectSetListItem> SelectSetItems { get; }

        public ICommand AddSelectSetCommand
        {
            get
            {
                return _addSelectSetCommand ??
                    (_addSelectSetCommand = CreateCommand(_ =>
                    {
                        EditUserDefTemplateDialog dialog = new EditUserDefTemplateDialog();
                        // A new template starts blank: empty page text, type EraviewTemplate, and
                        // no name or folder list.
                        dialog.DataContext =
                            new EditUserDefTemplateViewModel(EditUserDefTemplateViewModel.DialogMode.NewUserFolder, true, "", FolderData.Type.EraviewTemplate, null, null);

                        RequestShowDialog(dialog);
                    }));
            }
        }
        public ICommand SelectAbmSetCommand
        {
            get
            {
                return _selectAbmSetCommand ??
                    (_selectAbmSetCommand = CreateCommand(_ =>
                    {
                        // The selection dialog is filled from the ABM template manager's template
                        // list, and its result is read right after it is shown.
                        SelectAbmTemplateDialog abmDialog = new SelectAbmTemplateDialog(mManager.AbmTemplateManager.TemplateList);
                        RequestShowDialog(abmDialog);
                        if (abmDialog.DialogResult == false) return;

                        Data.AbmLinkage.AbmItemData templateItem = abmDialog.SelectedItemData;
                        int pageNum = abmDialog.SelectedPageNum;

                        var folderNameList = templateItem.GetFolderNames(pageNum);
                        // Page number 0 becomes empty text and any other number its decimal form;
                        // for example, 12 becomes "12".
                        var pageInitialValue = pageNum == 0 ? "" : pageNum.ToString();

                        EditUserDefTemplateDialog dialog = new EditUserDefTemplateDialog();
                        // The chosen ABM template's name and its folder names for the selected
                        // page seed the new template, typed as AbmTemplate.
                        dialog.DataContext =
                            new EditUserDefTemplateViewModel(
                                EditUserDefTemplateViewModel.DialogMode.NewUserFolder, true, pageInitialValue, FolderData.Type.AbmTemplate, templateItem.Name, folderNameList);
                        RequestShowDialog(dialog);

                    }));
            }
        }
        public ICommand DeleteSelectSetCommand
        {
            get
            {

                return _deleteSelectSetCommand ??
                    (_deleteSelectSetCommand = CreateCommand(_ =>
                    {
                        UserDefSelectSetListItem selectSetData = SelectedSelectSet;
                        // CanExecute already requires a selection, but the item's FolderData is
                        // also checked here before its name is used.
                        if (selectSetData == null || selectSetData.FolderData == null) return;
                        var name = selectSetData.FolderData.Name;
                        // The currently open folder blocks deletion only if it is a user template
                        // with the same name and at least one of its folders holds a photo. For
                        // example, two folders holding 0 and 3 photos block it, while all-empty
                        // folders allow it.
                        if (mManager.Folder != null && !mManager.Folder.IsPresetFolder && mManager.Folder.Name == name)
                        {
                            if (mManager.Folder.FolderList.SelectMany(t => t.PhotoList).Any())
                            {
                                ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ERROR_CANT_DELETE_CURRENT_TEMPLATE"));
                                return;
                            }
                        }


                        // The template name is formatted into the localized confirmation text.
                        bool confirmResult = ShowConfirmDialog(string.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_DELETE_USERDEF_FOLDER"), name));
                        if (confirmResult == false) return;

                        var operation = new DeleteUserDefTemplateOperation(name);

                        // The deletion is done by the operation; this list is refreshed only
                        // through UpdateSelectSetItems.
                        mManager.DoOperation(operation, false, false);
                    }, _ => SelectedSelectSet != null));
            }
        }
        public ICommand EditSelectSetCommand
        {
            get
            {
                return _editSelectSetCommand ??
                    (_editSelectSetCommand = CreateCommand(_ =>
                    {
                        UserDefSelectSetListItem selectSetData = SelectedSelectSet;
                        if (selectSetData == null || selectSetData.FolderData == null) return;
                        var name = selectSetData.FolderData.Name;
                        // Editing the currently open user template is always refused, whereas
                        // deleting it checks first whether it holds photos.
                        if (mManager.Folder != null && !mManager.Folder.IsPresetFolder && mManager.Folder.Name == name)
                        {
                            ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ERROR_CANT_EDIT_CURRENT_TEMPLATE"));
                            return;
                        }

                        EditUserDefTemplateDialog dialog = new EditUserDefTemplateDialog();
                        // Edit mode carries over the page count, template type and name, and
                        // passes no folder list.
                        dialog.DataContext =
                            new EditUserDefTemplateViewModel(
                                EditUserDefTemplateViewModel.DialogMode.EditUserFolder,
                                true,
                                selectSetData.FolderData.PageCount,
                                selectSetData.FolderData.TemplateType,
                                selectSetData.FolderData.Name,
                                null
                                );
                        RequestShowDialog(dialog);
                    }, _ => SelectedSelectSet != null));
            }
        }

        /// <summary>
        /// Rebuilds the list and keeps the selection by name. If the selected name is gone, the
        /// item at the old index is selected, clamped to the new last index; for example, an item
        /// at index 3 removed from a list of four leaves three items, so k = Min(3, 2) = 2. With no
        /// prior selection, nothing is selected.
        /// </summary>
        private void UpdateSelectSetItems()
        {
            var selected = SelectedSelectSet;
            // The old index is read before Clear, because the old item is not in the list
            // afterward.
            var i = SelectSetItems.IndexOf(selected);

            SelectSetItems.Clear();

            // Uses SharedManager directly because the constructor calls this method before
            // mManager is assigned.
            var manager = RenvaRenManager.SharedManager();
            var folderDataList =
                from name in manager.FolderManager.UserDefFolderNames
                select manager.FolderManager.GetFolderData(false, name);

            foreach (var folderData in folderDataList)
            {
                var item = new UserDefSelectSetListItem(folderData.Name, folderData);
                SelectSetItems.Add(item);
            }


            if (selected != null)
            {
                // Matched by Name because the rebuilt items are new objects, never the old
                // instance.
                var newSelect = SelectSetItems.FirstOrDefault(t => { return t.Name == selected.Name; });
                if (newSelect == null && SelectSetItems.Count > 0)
                {
                    var k = Math.Min(i, SelectSetItems.Count - 1);
                    newSelect = SelectSetItems[k];
                }
                SelectedSelectSet = newSelect;
            }
        }

        public ICommand MoveTopCommand
        {
            get
            {
                return _moveTopCommand ??
                    (_moveTopCommand = CreateCommand(_ =>
                    {
                        // Target index 0 moves the template to the top.
                        var operation = new MoveUserDefTemplateOperation(SelectedSelectSet.FolderData.Name, 0);
                        mManager.DoOperation(operation, false, false);
                    }, _ =>
                    {
                        // Disabled when the selected item is already the first one, compared by
                        // reference.
                        return (SelectedSelectSet != null) && (SelectSetItems.First() != SelectedSelectSet);
                    }));
            }
        }

        public ICommand MoveUpCommand
        {
            get
            {
                return _moveUpCommand ??
                    (_moveUpCommand = CreateCommand(_ =>
                    {
                        int i = SelectSetItems.IndexOf(SelectedSelectSet);
                        // Moves one place up; for example, an item at index 2 goes to index 1.
                        var operation = new MoveUserDefTemplateOperation(SelectedSelectSet.FolderData.Name, i - 1);
                        mManager.DoOperation(operation, false, false);
                    }, _ =>
                    {
                        return (SelectedSelectSet != null) && (SelectSetItems.First() != SelectedSelectSet);
                    }));
            }
        }

        public ICommand MoveDownCommand
        {
            get
            {
                return _moveDownCommand ??
                    (_moveDownCommand = CreateCommand(_ =>
                    {
                        int i = SelectSetItems.IndexOf(SelectedSelectSet);
                        // Moves one place down; for example, an item at index 2 goes to index 3.
                        var operation = new MoveUserDefTemplateOperation(SelectedSelectSet.FolderData.Name, i + 1);
                        mManager.DoOperation(operation, false, false);
                    }, _ =>
                    {
                        return (SelectedSelectSet != null) && (SelectSetItems.Last() != SelectedSelectSet);
                    }));
            }
        }

        public ICommand MoveBottomCommand
        {
            get
            {
                return _moveBottomCommand ??
                    (_moveBottomCommand = CreateCommand(_ =>
                    {
                        // The last index is the count minus one; with five items, the target is
                        // index 4.
                        var operation = new MoveUserDefTemplateOperation(SelectedSelectSet.FolderData.Name, SelectSetItems.Count - 1);
                        mManager.DoOperation(operation, false, false);
                    }, _ =>
                    {
                        return (SelectedSelectSet != null) && (SelectSetItems.Last() != SelectedSelectSet);
                    }));
            }
        }

        public RenvaRenManager mManager { get; }

        #region Dialog

        /// <summary>
        /// Shows an OK/Cancel dialog and returns its DialogResult cast to bool.
        /// </summary>
        public bool ShowConfirmDialog(string message)
        {
            var dialog = new OkCancelDialog();
            dialog.Message = message;
            RequestShowDialog(dialog);
            return (bool)dialog.DialogResult;
        }

        public void ShowMessageDialog(string message)
        {
            var dialog = new OkCancelDialog();
            dialog.Message = message;
            // Hides Cancel so the user sees only an OK button.
            dialog.ShowCancel = false;
            RequestShowDialog(dialog);
        }


        /// <summary>
        /// The progress, directory and file members of the dialog interface do nothing here; the
        /// two select methods return null.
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
        /// If ShowDialogFunc is null, nothing is shown. Its bool result is discarded, so callers
        /// read DialogResult from the window itself.
        /// </summary>
        private void RequestShowDialog(Window dialog)
        {
            ShowDialogFunc?.Invoke(dialog);
        }
        public Action CloseDialogAction { get; set; }
        #endregion


        /// <summary>
        /// Order matters: the list is filled first, then mManager is assigned, and only then is the
        /// update event subscribed.
        /// </summary>
        public UserDefTemplateViewModel()
        {
            this.SelectSetItems = new ObservableCollection<UserDefSelectSetListItem>();

            UpdateSelectSetItems();

            mManager = RenvaRenManager.SharedManager();

            AddEventHandler();
        }

        private void AddEventHandler()
        {
            mManager.DidUpdateSelectFolder +=UserDefTemplateViewModel_DidUpdateSelectFolder;
        }

        /// <summary>
        /// Must be called when the dialog is done, because the shared manager's event keeps a
        /// reference to this view model and would keep rebuilding its list.
        /// </summary>
        internal void RemoveEventHandler()
        {
            mManager.DidUpdateSelectFolder -= UserDefTemplateViewModel_DidUpdateSelectFolder;
        }

        /// <summary>
        /// Every DidUpdateSelectFolder rebuilds the whole list and reapplies the selection.
        /// </summary>
        private void UserDefTemplateViewModel_DidUpdateSelectFolder(object sender, EventArgs e)
        {
            UpdateSelectSetItems();
        }

        #region ICommand
        private ICommand _addSelectSetCommand;
        private ICommand _selectAbmSetCommand;
        private ICommand _deleteSelectSetCommand;
        private ICommand _editSelectSetCommand;
        private ICommand _moveTopCommand;
        private ICommand _moveUpCommand;
        private ICommand _moveDownCommand;
        private ICommand _moveBottomCommand;
        #endregion
    }

}
