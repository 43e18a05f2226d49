/*
 * Backs a dialog that lists previously used project files, newest update first, read from the
 * shared preferences. Loading only closes the dialog, and only when it is given a history entry.
 * Deleting asks for confirmation, tries to delete the file, then removes the entry from
 * preferences, saves them and reloads the list. The entry disappears even if the file could not be
 * deleted. Of the dialog members, only the confirmation dialog shows anything.
 */
using RenvaRen.Data.Operation;
using RenvaRen.Data.Project;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.View.Dialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RenvaRen.ViewModel.Dialog
{
    internal class ProjectHistoryDialogViewModel : ViewModelBase, IShowDialog
    {
        /// <summary>
        /// UpdateProjectHistory refills this same collection in place, so bindings to it see the
        /// changes.
        /// </summary>
        public ObservableCollection<ProjectHistory> ProjectHistories { get; set; }

        private ProjectHistory _selectedProject;
        public ProjectHistory SelectedProject
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                if (_selectedProject == value)
                {
                    return;
                }

                _selectedProject = value;
                RaisePropertyChanged("SelectedProject");
            }
        }

        // GUI上のダイアログを閉じさせるための Action
        public Action CloseDialogAction { get; set; }

        private ICommand _menuLoadProjectCommand;
        public ICommand LoadProjectCommand
        {
            get
            {
                // The execute handler only closes the dialog. CanExecute is true only for a
                // ProjectHistory parameter, so other items disable the command.
                return _menuLoadProjectCommand ?? (_menuLoadProjectCommand = CreateCommand(param =>
                {
                    if (!(param is ProjectHistory))
                    {
                        return;
                    }

                    CloseDialogAction?.Invoke();
                },
                param =>
                {
                    if (!(param is ProjectHistory))
                    {
                        return false;
                    }

                    return true;
                }));
            }
        }

        private ICommand _menuDeleteProjectCommand;
        public ICommand DeleteProjectCommand
        {
            get
            {
                return _menuDeleteProjectCommand ?? (_menuDeleteProjectCommand = CreateCommand(param =>
                {
                    var targetProj = param as ProjectHistory;
                    if (targetProj == null)
                    {
                        return;
                    }

                    // The confirmation shows only the file name, not the full path.
                    var message = string.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_DELETE_PROJECT_FILE"), Path.GetFileName(targetProj.Path));
                    if (!ShowConfirmDialog(message))
                    {
                        return;
                    }

                    try
                    {
                        // Failures are ignored so that the history entry is still removed. A file
                        // that is already gone does not throw.
                        File.Delete(targetProj.Path);
                    }
                    catch(Exception)
                    {
                        // delete failed
                    }

                    // Built from the displayed list, so the saved history is stored newest first.
                    var projs = ProjectHistories.ToList();
                    projs.Remove(targetProj);
                    PreferenceManager.SharedPreference().ProjectHistory = projs;
                    PreferenceManager.SharedPreference().Save();
                    // Reloads from preferences so the list matches what was saved.
                    UpdateProjectHistory();
                }, null));
            }
        }


        public ProjectHistoryDialogViewModel()
        {
            ProjectHistories = new ObservableCollection<ProjectHistory>();
            UpdateProjectHistory();
        }

        private void UpdateProjectHistory()
        {
            // Ties in UpdateDate keep their stored order, because OrderByDescending is stable. The
            // query runs after Clear, which is harmless since it reads preferences, not
            // ProjectHistories.
            var histories = PreferenceManager.SharedPreference().ProjectHistory.OrderByDescending(t => t.UpdateDate);

            ProjectHistories.Clear();
            foreach(var h in histories)
            {
                ProjectHistories.Add(h);
            }
        }

        #region UI
        public Func<Window, bool> ShowDialogFunc { get; set; }
        private void RequestShowDialog(Window dialog)
        {
            ShowDialogFunc?.Invoke(dialog);
        }

        public bool ShowConfirmDialog(string message)
        {
            var d = new OkCancelDialog();
            d.Message = message;
            RequestShowDialog(d);
            // Throws if the dialog returns without DialogResult set, or if ShowDialogFunc is
            // missing so no dialog is shown.
            return d.DialogResult.Value;
        }

        public void ShowMessageDialog(string message)
        {
        }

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
        }

        public bool IsDialogOpen { get; set; }
        #endregion
    }
}
