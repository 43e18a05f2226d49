/*
 * One editable row in the template folder list. It holds a position label, a folder name that
 * remembers its prior value on every change so a rejected rename can be undone, and an optional
 * list of photos carried over from an existing folder.
 */
using RenvaRen.Data.Photo;
using System.Collections.Generic;

namespace RenvaRen.ViewModel.Dialog
{
    internal class FolderListItem : ViewModelBase
    {
        public const string LabelPropertyName = "Label";
        string _label;
        public string Label
        {
            get
            {
                return _label;
            }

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

        public const string NamePropertyName = "Name";
        string _name;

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
                // Stored only on a real change. Renaming "A" to "B" leaves PreviousName as "A".
                // The constructor's first assignment records null.
                PreviousName = _name;
                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        /// <summary>
        /// Written by the Name setter. Callers may clear it after reverting a name.
        /// </summary>
        public string PreviousName { get; set; }

        public List<PhotoData> PhotoDataList { get; private set; }

        public FolderListItem(string label, string name, List<PhotoData> photoDataList = null)
        {
            Label = label;
            Name = name;
            // Stays null unless the row was built from a folder that has photos.
            PhotoDataList = photoDataList;
        }
    }
}
