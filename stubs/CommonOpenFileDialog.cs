// Stand-in for the folder picker of the Windows API Code Pack (no registry serves that package).
// Only the members RenvaRen calls; the folder is chosen with Windows Forms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog
    {
        /// <summary>Only folder picking is offered, so this is always used as true.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Kept for the callers; a folder browser never opens files.</summary>
        public bool EnsureReadOnly { get; set; }

        /// <summary>Kept for the callers; the folder browser shows file-system folders only.</summary>
        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>The chosen folder.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                this.FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
