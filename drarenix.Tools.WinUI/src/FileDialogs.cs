using Windows.Storage;
using Windows.Storage.Pickers;

namespace drarenix.Tools
{
    public static class FileDialogs
    {
        /// <summary>
        /// Shows a Save As file picker. Must be called from the UI thread.
        /// </summary>
        public static async Task<string?> ShowFileSavePickerAsync(nint ownerWindowHandle, string filename, string fileType = "JSON file", string extension = ".json")
        {
            var savePicker = new FileSavePicker();
            // The picker needs at least one file type choice before PickSaveFileAsync is called.
            savePicker.FileTypeChoices.Add(fileType, [extension]);
            savePicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            savePicker.SuggestedFileName = filename;
            savePicker.DefaultFileExtension = extension;

            // Set the owner window so the picker is modal to the correct window
            WinRT.Interop.InitializeWithWindow.Initialize(savePicker, ownerWindowHandle);
            // Null when the user cancels, so callers get a null path rather than an exception.
            StorageFile? file = await savePicker.PickSaveFileAsync();
            return file?.Path;
        }

        /// <summary>
        /// Shows an Open file picker. Must be called from the UI thread.
        /// </summary>
        public static async Task<string?> ShowFileOpenPickerAsync(nint ownerWindowHandle, string extension = ".json")
        {
            var openPicker = new FileOpenPicker();
            openPicker.ViewMode = PickerViewMode.Thumbnail;
            openPicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            // FileOpenPicker needs at least one filter entry, and only files with this extension
            // are offered.
            openPicker.FileTypeFilter.Add(extension);

            WinRT.Interop.InitializeWithWindow.Initialize(openPicker, ownerWindowHandle);
            StorageFile? file = await openPicker.PickSingleFileAsync();
            return file?.Path;
        }

        /// <summary>
        /// Shows a folder picker. Must be called from the UI thread.
        /// </summary>
        public static async Task<string?> ShowFolderPickerAsync(nint ownerWindowHandle)
        {
            var folderPicker = new FolderPicker();
            folderPicker.SuggestedStartLocation = PickerLocationId.Desktop;
            // A filter entry is still needed for the folder picker; "*" leaves every file type
            // visible while browsing.
            folderPicker.FileTypeFilter.Add("*");

            WinRT.Interop.InitializeWithWindow.Initialize(folderPicker, ownerWindowHandle);
            // Null when the user cancels.
            StorageFolder? folder = await folderPicker.PickSingleFolderAsync();
            return folder?.Path;
        }
    }
}
