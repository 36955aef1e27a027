/*
 * Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog (the package is not served here).
 * It keeps the settings the app makes and, as the app only picks folders, hands on to WPF's own
 * Microsoft.Win32.OpenFolderDialog.
 */
using System.IO;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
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
        /// The chosen folder after ShowDialog answered Ok.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = Title,
                InitialDirectory = Directory.Exists(InitialDirectory) ? InitialDirectory : null,
                AddToRecent = AddToMostRecentlyUsedList,
                ValidateNames = EnsureValidNames,
                Multiselect = Multiselect
            };

            if (dialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}
