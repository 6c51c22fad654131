// Stand-in for the Windows API Code Pack's CommonOpenFileDialog. It hands on to WPF's own
// Microsoft.Win32.OpenFolderDialog (folder picker) or OpenFileDialog.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Shows WPF's folder picker when IsFolderPicker is set, otherwise its file dialog, keeps the
    /// chosen paths only after a confirmed choice, and maps the answer to Ok or Cancel; unlike the
    /// Code Pack class, this stub never reads AllowNonFileSystemItems, EnsureValidNames or
    /// ShowPlacesList.
    /// </summary>
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        private string[] _fileNames = new string[0];

        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }
        public string InitialDirectory { get; set; }

        /// <summary>The first chosen path.</summary>
        public string FileName => _fileNames.FirstOrDefault();

        /// <summary>All chosen paths.</summary>
        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            bool? ok;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    InitialDirectory = InitialDirectory,
                    AddToRecent = AddToMostRecentlyUsedList
                };
                ok = dialog.ShowDialog();
                if (ok == true)
                {
                    _fileNames = dialog.FolderNames;
                }
            }
            else
            {
                var dialog = new OpenFileDialog
                {
                    Title = Title,
                    Multiselect = Multiselect,
                    InitialDirectory = InitialDirectory,
                    CheckFileExists = EnsureFileExists,
                    CheckPathExists = EnsurePathExists,
                    ReadOnlyChecked = EnsureReadOnly,
                    AddToRecent = AddToMostRecentlyUsedList
                };
                ok = dialog.ShowDialog();
                if (ok == true)
                {
                    _fileNames = dialog.FileNames;
                }
            }

            return ok == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
