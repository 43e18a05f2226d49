/*
 * Backs the list of attached files. Each entry pairs a path with whether the file exists, and a
 * tooltip is built only for missing ones. The collection's change handler keeps
 * ContainsBrokenLinkFile in step with the list, while removal and relinking are not done here but
 * passed as operations to the RenvaRenManager shared manager.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Input;

using RenvaRen.Data;
using RenvaRen.Util;
using RenvaRen.Data.Operation;
using System.IO;

namespace RenvaRen.ViewModel.Main.SelectArea
{
    internal class AttachFileItem
    {
        public string FilePath { get; }

        public string FileName { get; }

        public bool Exists { get; }

        public string ToolTip { get; }

        /// <summary>
        /// ToolTip stays null for an existing file. For a missing one, the localized not-found text
        /// is formatted with the file name taken from the path.
        /// </summary>
        public AttachFileItem(string filePath, bool exists)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
            Exists = exists;
            ToolTip = (exists ? null : string.Format(AppWords.GetString("IDS_TOOLTIP_FILE_NOT_FOUND"), FileName));
        }
    }

    internal class AttachFileViewModel : ViewModelBase
    {
        public ObservableCollection<AttachFileItem> AttachFileNames { get; }

        public const string SelectedAttachFilePropertyName = "SelectedAttachFile";
        private AttachFileItem _selectedAttachFile;
        public AttachFileItem SelectedAttachFile
        {
            get
            {
                return _selectedAttachFile;
            }

            set
            {
                if (_selectedAttachFile == value)
                {
                    return;
                }

                _selectedAttachFile = value;

                RaisePropertyChanged(SelectedAttachFilePropertyName);
            }
        }

        private bool _ContainsBrokenLinkFile = false;

        public bool ContainsBrokenLinkFile
        {
            get
            {
                return _ContainsBrokenLinkFile;
            }

            set
            {
                if (_ContainsBrokenLinkFile == value) {
                    return;
                }


                _ContainsBrokenLinkFile = value;
                RaisePropertyChanged("ContainsBrokenLinkFile");
            }
        }

        private ICommand _removeAttachFileCommand;
        private ICommand _removeAllAttachFileCommand;
        private ICommand _DoubleClickCommand;

        #region constructor

        public AttachFileViewModel(IShowDialog showDialogObj) {
            ShowDialogObject = showDialogObj;

            AttachFileNames = new ObservableCollection<AttachFileItem>();
            AttachFileNames.CollectionChanged += AttachFileNames_CollectionChanged;
        }

        /// <summary>
        /// Recomputed from the whole collection on every add, remove or reset, so it turns false
        /// again once the last missing file leaves.
        /// </summary>
        private void AttachFileNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ContainsBrokenLinkFile = AttachFileNames.Any(t => t.Exists == false);
        }

        #endregion constructor

        #region menu command

        public RenvaRen.Data.Operation.IShowDialog ShowDialogObject { get; set; }

        public ICommand RemoveAttachFileCommand
        {
            get
            {
                // Removes only the selected entry; the can-execute check keeps SelectedAttachFile
                // non-null before it is dereferenced.
                return _removeAttachFileCommand ?? (_removeAttachFileCommand = CreateCommand((source) =>
                  {
                      var op = new RemoveAttachFilesOperation(new string[]{SelectedAttachFile.FilePath});
                      RenvaRenManager.SharedManager().DoOperation(op, false, false);
                  
                  },(_) => SelectedAttachFile != null));
            }
        }

        public ICommand RemoveAllAttachFileCommand
        {
            get
            {
                // Sends every listed path in one operation and is disabled while the list is
                // empty.
                return _removeAllAttachFileCommand ?? (_removeAllAttachFileCommand = CreateCommand((source)=> 
                {
                    var op = new RemoveAttachFilesOperation(AttachFileNames.Select(t => t.FilePath).ToArray());
                    RenvaRenManager.SharedManager().DoOperation(op, false, false);
                },(_)=>AttachFileNames.Any()));
            }
        }
        #endregion menu command

        public ICommand DoubleClickCommand
        {
            get
            {
                // The parameter is the clicked item. Present files and non-item parameters are
                // ignored, so only a missing file starts relinking, with the dialog object
                // attached so the operation can show dialogs.
                return _DoubleClickCommand ?? (_DoubleClickCommand=CreateCommand((source)=> {
                    AttachFileItem item = source as AttachFileItem;
                    if (item == null || item.Exists == true)
                    {
                        return;
                    }

                    var manager = RenvaRenManager.SharedManager();
                    var op = new RelinkAttachFileOperation(item.FilePath);
                    op.ShowDialogObject = ShowDialogObject;
                    manager.DoOperation(op, true, false);


                }));
            }
        }
    }
}
