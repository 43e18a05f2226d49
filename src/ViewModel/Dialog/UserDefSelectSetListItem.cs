/*
 * Represents one row of the user-defined template list, showing a template name, the number of
 * folders in its FolderData and its page count text.
 */
using RenvaRen.Data;
using RenvaRen.Data.Folder;

namespace RenvaRen.ViewModel.Dialog
{
    internal class UserDefSelectSetListItem : ViewModelBase
    {
        /// <summary>
        /// Passed to RaisePropertyChanged by the Name setter; the other properties use nameof
        /// instead.
        /// </summary>
        public const string NamePropertyName = "Name";

        public string Name
        {
            set
            {
                if (_name == value) return;
                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
            get
            {
                return _name;
            }
        }

        private string _name;

        public int FolderCount
        {
            set
            {
                if (_folderCount == value) return;
                _folderCount = value;
                RaisePropertyChanged(nameof(FolderCount));
            }
            get
            {
                return _folderCount;
            }
        }

        /// <summary>
        /// Held as text and copied unchanged from FolderData.PageCount; it starts as an empty
        /// string.
        /// </summary>
        public string PageCount
        {
            set
            {
                if (_pageCount == value) return;
                _pageCount = value;
                RaisePropertyChanged(nameof(PageCount));
            }
            get
            {
                return _pageCount;
            }
        }

        private int _folderCount;
        private string _pageCount = "";
        public FolderData FolderData { get; set; }

        /// <summary>
        /// The counts are snapshots: FolderCount is read once from FolderList.Count and does not
        /// follow later changes to the list.
        /// </summary>
        public UserDefSelectSetListItem(string name, FolderData folderData)
        {
            this.Name = name;
            this.FolderCount = folderData.FolderList.Count;
            FolderData = folderData;
            this.PageCount = folderData.PageCount;
        }

    }
}
