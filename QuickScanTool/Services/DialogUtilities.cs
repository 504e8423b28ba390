/*
 * Shows the application's message boxes, folder pickers and profile-name prompts, and turns their
 * results into plain values. Yes/no questions map to YES or NO, and a cancelled folder picker
 * gives an empty string. The save-as and new-profile flows ask for a name until it is valid and
 * unused, then save through the profiles service. After saving, they send a refresh of the profile
 * list and then the selection of the new name, so the name is listed before it is selected.
 */
using QuickScanTool.Messages;
using QuickScanTool.ViewModels;
using QuickScanTool.Views;
using QuickScanToolModels.Dialog;
using QuickScanToolModels.Profile;
using QuickScanToolResources.Properties;
using System.Windows;
using Forms = System.Windows.Forms;

namespace QuickScanToolServices
{
    public partial class DialogUtilities : IDialogUtilities
    {
        private readonly IProfilesServices _profilesServices;
        private readonly ITwainSettingsServices _twainSettingsServices;

        public DialogUtilities(IProfilesServices profilesServices, ITwainSettingsServices twainSettingsServices)
        {
            _profilesServices = profilesServices;
            _twainSettingsServices = twainSettingsServices;
        }

        public void ShowErrorMessageBoxDialog(string message)
        {
            MessageBox.Show(message, Resource.APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public DialogResult ShowConfirmationDialog(string message)
        {
            return Ask(message, MessageBoxImage.Warning);
        }

        public DialogResult ShowSaveConfirmationDialog(string message)
        {
            return Ask(message, MessageBoxImage.Question);
        }

        public DialogResult ShowSaveAsConfirmationDialog(string message)
        {
            return Ask(message, MessageBoxImage.Question);
        }

        public string ShowFolderBrowserDialog(string selectedPath)
        {
            return BrowseFolder(Resource.SELECT_FOLDER, selectedPath);
        }

        public string ShowNetworkFolderBrowserDialog()
        {
            return BrowseFolder(Resource.SELECT_NETWORK_FOLDER, "");
        }

        public void ShowSaveAsProfileDialog(Profile profile)
        {
            var name = AskProfileName(Resource.SAVE_AS_PROFILE, profile.ProfileName);
            // A null name means the user cancelled, so nothing is saved or sent.
            if (name == null) return;
            // SaveProfile writes the new name into the profile before writing the file, so the
            // passed object is renamed as well.
            _profilesServices.SaveProfile(profile, name);
            // The edits now live in the new profile: the one they were made on keeps its saved state.
            ViewModelLocator.Instance.ScanSettingViewModel.DiscardChanges();
            CommonMessages.SendRefreshProfilesMessage();
            CommonMessages.SendSetSelectedProfileMessage(name);
        }

        public void ShowNewProfileDialog(string profileName)
        {
            var name = AskProfileName(Resource.NEW_PROFILE, profileName);
            if (name == null) return;
            // A fresh Profile carries the constructor defaults, including the region-based sizes.
            _profilesServices.SaveProfile(new Profile(), name);
            CommonMessages.SendRefreshProfilesMessage();
            CommonMessages.SendSetSelectedProfileMessage(name);
        }

        private static DialogResult Ask(string message, MessageBoxImage image)
        {
            // Any answer other than Yes becomes NO, so CANCEL is never returned here.
            return MessageBox.Show(message, Resource.APP_TITLE, MessageBoxButton.YesNo, image) == MessageBoxResult.Yes ? DialogResult.YES : DialogResult.NO;
        }

        private static string BrowseFolder(string description, string selectedPath)
        {
            using (var dialog = new Forms.FolderBrowserDialog { Description = description, SelectedPath = selectedPath })
            {
                // Cancel gives an empty string, not the starting path, so callers must treat "" as
                // no choice.
                return dialog.ShowDialog() == Forms.DialogResult.OK ? dialog.SelectedPath : "";
            }
        }

        /// <summary>
        /// Asks until the name is free and valid; null when cancelled.
        /// </summary>
        private string AskProfileName(string title, string profileName)
        {
            while (true)
            {
                // A new dialog is made on each round, prefilled with the last entry, because a
                // closed WPF window cannot be shown again.
                var dialog = new ProfileNameDialog(title, profileName) { Owner = Application.Current.MainWindow };
                if (dialog.ShowDialog() != true) return null;
                // Trimmed before the checks, so "  Scans " is checked and saved as "Scans".
                profileName = dialog.ProfileName.Trim();
                // An empty name fails here, because IsProfileNameInvalid lets it pass.
                if (profileName.Length == 0 || Profile.IsProfileNameInvalid(profileName))
                {
                    ShowErrorMessageBoxDialog(Resource.ERR_PROFILE_NAME);
                }
                else if (_profilesServices.ProfileExists(profileName))
                {
                    // ProfileExists also matches built-in names, ignoring case, so a built-in name
                    // is refused as taken.
                    ShowErrorMessageBoxDialog(Resource.ERR_PROFILE_NAME_ALREADY_EXISTS);
                }
                else
                {
                    return profileName;
                }
            }
        }
    }
}
