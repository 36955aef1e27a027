/*
 * Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog (the package is not served here).
 * It keeps the members the app sets and hands on to WPF's own Microsoft.Win32.OpenFolderDialog
 * (folder picker) or Microsoft.Win32.OpenFileDialog.
 */
using System.IO;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        /// <summary>
        /// The chosen folder or file after ShowDialog answered Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var initialDirectory = Directory.Exists(InitialDirectory) ? InitialDirectory : null;
            Microsoft.Win32.CommonItemDialog dialog;
            if (IsFolderPicker)
            {
                dialog = new Microsoft.Win32.OpenFolderDialog { Multiselect = Multiselect };
            }
            else
            {
                dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = Multiselect,
                    CheckFileExists = EnsureFileExists,
                    CheckPathExists = EnsurePathExists
                };
            }

            dialog.Title = Title;
            dialog.InitialDirectory = initialDirectory;
            dialog.AddToRecent = AddToMostRecentlyUsedList;
            dialog.ValidateNames = EnsureValidNames;

            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = dialog is Microsoft.Win32.OpenFolderDialog folderDialog
                ? folderDialog.FolderName
                : ((Microsoft.Win32.OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
