/*
 * Keeps the profile list box in step with the profile service and with messages from elsewhere in
 * the app. On load it fills the list, falls back to the first profile if the stored favourite no
 * longer exists, announces the favourite and selects it. A user's selection is kept in
 * _selectedProfile and broadcast, while incoming selection messages set the list without
 * broadcasting again. Generic action messages switch the Save and Preview buttons on and off, and
 * each action button sends the message named by its Tag.
 */
using GalaSoft.MvvmLight.Messaging;
using QuickScanTool.Messages;
using QuickScanTool.ViewModels;
using QuickScanToolServices;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuickScanTool.Views
{
    /// <summary>
    /// The profile list and the scan settings of the selected profile.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IProfilesServices _profilesServices = ViewModelLocator.Instance.ProfilesServices;

        // The name selected in the list; a refresh selects it again.
        private string _selectedProfile;
        /// <summary>
        /// True while the code itself changes the selection, so OnProfileSelected ignores those
        /// changes and sends no message.
        /// </summary>
        private bool _refreshing;

        public MainWindow()
        {
            InitializeComponent();

            // Messages may come from the thread that reloads a profile.
            Messenger.Default.Register<GenericActionMessage>(this, m => Dispatcher.BeginInvoke((Action)(() => HandleGenericMessage(m))));
            // The window also receives the SetSelectedProfileMessage it sends from
            // OnProfileSelected; SelectInList then selects the same name with _refreshing set, so
            // no loop starts.
            Messenger.Default.Register<SetSelectedProfileMessage>(this, m => Dispatcher.BeginInvoke((Action)(() => SelectInList(m.ProfileName))));
            Messenger.Default.Register<SetFavoriteProfileMessage>(this, m => Dispatcher.BeginInvoke((Action)(() => ShowFavorite(m.ProfileName))));

            Loaded += OnLoaded;
            Closing += OnClosing;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var favorite = _profilesServices.FavoriteProfile;
            RefreshProfiles();
            if (!_profilesServices.ProfileExists(favorite))
            {
                // Needs at least one profile in the list; with none, Items[0] throws.
                favorite = (string)ProfilesList.Items[0];
            }
            Messenger.Default.Send(new SetFavoriteProfileMessage(favorite));
            // The match ignores case and takes the list's own spelling, and First throws if no
            // name matches. This selection goes through OnProfileSelected, which broadcasts it.
            ProfilesList.SelectedItem = ProfilesList.Items.Cast<string>().First(n => n.Equals(favorite, StringComparison.OrdinalIgnoreCase));
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            Messenger.Default.Send(GenericActionMessage.WINDOWCLOSING);
        }

        private void HandleGenericMessage(GenericActionMessage message)
        {
            switch (message)
            {
                case GenericActionMessage.REFRESHPROFILES:
                    RefreshProfiles();
                    break;
                case GenericActionMessage.HASCHANGESINPROFILE:
                    // A built-in profile is never written over: its changes go through Save as.
                    SaveButton.IsEnabled = !ViewModelLocator.Instance.ScanSettingViewModel.IsProfileDefault;
                    break;
                case GenericActionMessage.NOCHANGESINPROFILE:
                case GenericActionMessage.PROFILELOADED:
                    SaveButton.IsEnabled = false;
                    break;
                case GenericActionMessage.PREVIEWENABLE:
                    PreviewButton.IsEnabled = true;
                    break;
                case GenericActionMessage.PREVIEWDISABLE:
                    PreviewButton.IsEnabled = false;
                    break;
            }
        }

        private void RefreshProfiles()
        {
            _refreshing = true;
            // Replacing ItemsSource changes the selection; the guard keeps those changes from
            // being broadcast, and the saved name is then selected again.
            ProfilesList.ItemsSource = _profilesServices.GetProfilesName();
            ProfilesList.SelectedItem = _selectedProfile;
            _refreshing = false;

            var full = _profilesServices.IsProfileSlotsFull();
            NewButton.IsEnabled = SaveAsButton.IsEnabled = !full;
            // Sent on every refresh, so listeners learn the slot state each time the list reloads.
            Messenger.Default.Send(full ? GenericActionMessage.FULLSLOTPROFILE : GenericActionMessage.VACANTSLOTPROFILE);
        }

        private void SelectInList(string profileName)
        {
            _selectedProfile = profileName;
            _refreshing = true;
            ProfilesList.SelectedItem = profileName;
            _refreshing = false;
        }

        private void OnProfileSelected(object sender, SelectionChangedEventArgs e)
        {
            if (_refreshing || ProfilesList.SelectedItem == null) return;
            _selectedProfile = (string)ProfilesList.SelectedItem;
            Messenger.Default.Send(new SetSelectedProfileMessage(_selectedProfile));
        }

        private void ShowFavorite(string profileName)
        {
            // Besides showing the name, each favourite message also updates the service's
            // FavoriteProfile.
            _profilesServices.FavoriteProfile = profileName;
            FavoriteText.Text = "Favourite: " + profileName;
        }

        private void OnSetFavorite(object sender, RoutedEventArgs e)
        {
            if (_selectedProfile != null)
            {
                Messenger.Default.Send(new SetFavoriteProfileMessage(_selectedProfile));
            }
        }

        private void OnAction(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be the exact, case-sensitive name of a GenericActionMessage
            // member, or Enum.Parse throws.
            Messenger.Default.Send((GenericActionMessage)Enum.Parse(typeof(GenericActionMessage), (string)((Button)sender).Tag));
        }
    }
}
