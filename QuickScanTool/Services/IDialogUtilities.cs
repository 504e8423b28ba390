using QuickScanTool.ViewModels;
using QuickScanToolModels.Dialog;
using QuickScanToolModels.Profile;

namespace QuickScanToolServices
{
    public interface IDialogUtilities
    {
        void ShowErrorMessageBoxDialog(string message);
        DialogResult ShowConfirmationDialog(string message);
        DialogResult ShowSaveConfirmationDialog(string message);
        DialogResult ShowSaveAsConfirmationDialog(string message);
        /// <summary>
        /// The folder chosen, or "" when cancelled.
        /// </summary>
        string ShowFolderBrowserDialog(string selectedPath);
        string ShowNetworkFolderBrowserDialog();
        /// <summary>
        /// Asks a name for the profile, saves it under that name and selects it.
        /// </summary>
        void ShowSaveAsProfileDialog(Profile profile);
        /// <summary>
        /// Asks a name for a new profile of default settings, saves it and selects it.
        /// </summary>
        void ShowNewProfileDialog(string profileName);
        DialogResult ShowScanWindow(Profile profile, bool preview = false);
        PreviewViewModel ShowPreviewDialog();
    }
}
