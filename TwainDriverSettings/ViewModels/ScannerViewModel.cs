/*
 * Backs the scanner list window, which shows the scanners the scanner service holds for either the
 * private or the shared directory and runs create, edit, delete, set-default, refresh and about
 * actions through the dialog service. Assigning Directory is the central step: its setter points
 * the service at the chosen directory, reloads the list and clears the selection. Each scanner
 * action tags the model with the current directory as "1" for private or "0" for shared, opens a
 * dialog, reloads, and turns the action buttons off until the selection changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using TwainDriverSettings.Models;
using TwainDriverSettings.Services;

using TwainDriverSettings.Resources;
using TwainDriverSettings.Messages;

namespace TwainDriverSettings.ViewModels
{
    public partial class ScannerViewModel : BaseViewModel
    {

        //Services
        #region services

        private readonly IScannerService _scannerService;
        private readonly IDialogService _dialogService;
        private readonly IMetaDataService _metaDataService;

        #endregion


        //Scanner List Observable
        #region scanner list

        [ObservableProperty]
        private ObservableCollection<ScannerModel> scannerList;

        #endregion


        //Buttons
        #region buttons

        [ObservableProperty]
        private bool defaultButtonState;

        [ObservableProperty]
        private bool deleteButtonState;

        [ObservableProperty]
        private bool editButtonState;

        #endregion


        //Selected Scanner
        #region selected scanner

        [ObservableProperty]
        private ScannerModel selectedScanner;

        #endregion


        //Visibility
        #region directory

        private bool _directory;
        private string _visibilityTooltip;
        private string _directoryPath;

        #endregion


        //Construcotr
        public ScannerViewModel()
        {
           
            _scannerService = App.Current.Services.GetService<IScannerService>();
            _dialogService = App.Current.Services.GetService<IDialogService>();
            _metaDataService = App.Current.Services.GetService<IMetaDataService>();

            // Overwrites the title already set by the base constructor, using the same brand value
            // from this class's own service reference.
            WindowText = _metaDataService.ReturnBrand();
            // Goes through the Directory setter, so this also loads the first scanner list;
            // ScannerList is still null here, so the setter's Clear step is skipped.
            Directory = _scannerService.ReturnDirectoryPath();
            PreSetButtonStates();
            
        }

        private void PreSetButtonStates()
        {

            EditButtonState = false;
            DeleteButtonState = false;
            DefaultButtonState = false;

        }

        //Properties
        #region properties

        public bool Directory
        {

            get => _directory;
            set
            {

                //RESET SCANNER LIST
                if (ScannerList != null)
                {
                    ScannerList.Clear();
                }

                //SET CURRENT DIRECTORY PATH
                if (value)
                {
                    // A true value means the private directory, and the label and tooltip follow
                    // it; setting DirectoryPath also turns the set-default button off through its
                    // own setter.
                    DirectoryPath = Resources.Resource.PRIVATE;
                    VisibilityToolTip = Resource.TLTP_MAIN_WINDOW_PRIVATE;
                    
                }
                else
                {
                    DirectoryPath = Resources.Resource.SHARED;
                    VisibilityToolTip = Resource.TLTP_MAIN_WINDOW_SHARED;
                }


                // The service learns the new directory before LoadScanners, so the reload reads
                // the chosen directory; _directory is stored only afterwards, so the Directory
                // getter still returns the old value during the reload.
                _scannerService.UpdateDirectoryPath(value);
                _scannerService.DirectoryPath = value;
                LoadScanners();
                // Clearing the selection fires OnSelectedScannerChanged, which disables edit and
                // delete now that the list has been replaced.
                SelectedScanner = null;

                _directory = value;
                // Notification and the reload above happen on every assignment, even when the
                // value is unchanged.
                OnPropertyChanged();
                    
            }
        }

        public string VisibilityToolTip
        {
            get => _visibilityTooltip;
            set
            {
                _visibilityTooltip = value;
                OnPropertyChanged();
            }
        }

        public string DirectoryPath
        {

            get => _directoryPath;
            set
            {
                // Any change of the directory label disables set-default; OnSelectedScannerChanged
                // enables it again for a selection that is not the default.
                DefaultButtonState = false;
                _directoryPath = value;
                OnPropertyChanged();
            }
        }

        public void LoadScanners()
        {

            _scannerService.LoadScanners();
            // ScannerList is reassigned from the service after the service reloads, so bindings
            // see the property change.
            ScannerList = _scannerService.GetScanners();


        }

        #endregion



        //Relay Commands
        #region relay commands


        [RelayCommand]
        private void SetDefaultScanner()
        {

            //CALL DIALOG SERVICE
            if (SelectedScanner != null)
            {
                SelectedScanner.OldDirectory = Directory ? "1" : "0";
                // Old and new directory are set equal, so setting the default leaves the scanner
                // where it is; in the private view both become "1".
                SelectedScanner.NewDirectory = SelectedScanner.OldDirectory;
                _dialogService.DisplayConfirmation(ConfirmType.SETASDEFAULT, SelectedScanner);
                Reload();
                PreSetButtonStates();
            }
        }

        
        [RelayCommand]
        private void DeleteScanner()
        {

            //CALL DIALOG SERVICE
            if (SelectedScanner != null)
            {
                SelectedScanner.OldDirectory = Directory ? "1" : "0";
                _dialogService.DisplayConfirmation(ConfirmType.DELETE, SelectedScanner);
                Reload();
                PreSetButtonStates();
            }

        }

        [RelayCommand]
        private void OpenUpdateWizardDlg() {

            if (SelectedScanner != null)
            {

                //CALL DIALOG SERVICE
                SelectedScanner.OldDirectory = Directory ? "1" : "0";
                _dialogService.DisplayWizard(SelectedScanner);


                //RELOAD
                Directory = _scannerService.ReturnDirectoryPath();
                Reload();
                PreSetButtonStates();

            }

        }

        [RelayCommand]
        private void RefreshScanner()
        {

            Reload();
            PreSetButtonStates();
        }


        #endregion


        //Private Methods
        #region private methods


        private void Reload()
        {
            if (ScannerList != null)
            {
                ScannerList.Clear();
                LoadScanners();
            }
        }



        #endregion


        //Toolbar
        #region toolbar


        [RelayCommand]
        private void OpenAboutDialog()
        {

            _dialogService.DisplayMetaData();

        }

        [RelayCommand]
        private void OpenCreateWizardDlg()
        {

            ScannerModel scanner = new ScannerModel();
            // A new scanner gets only NewDirectory, and its OldDirectory stays unset, unlike the
            // edit path, which fills OldDirectory.
            scanner.NewDirectory = Directory ? "1" : "0";
            _dialogService.DisplayWizard(scanner);

            Directory = _scannerService.ReturnDirectoryPath();

            //RELOAD
            Reload();
            PreSetButtonStates();

        }

        #endregion


        partial void OnSelectedScannerChanged(ScannerModel value)
        {
            if (value != null)
            {
                // A scanner whose IsDefault holds any text, for example "1", counts as the
                // default, so set-default stays off; null or empty enables it.
                if(!string.IsNullOrEmpty(value.IsDefault))
                {
                    DefaultButtonState = false;
                }
                else
                {
                    DefaultButtonState = true;
                }
                
                EditButtonState = true;
                DeleteButtonState = true;

            }
            else
            {
                
                // A cleared selection disables edit and delete but leaves DefaultButtonState as it
                // was.
                EditButtonState = false;
                DeleteButtonState = false;

            }
        }
        

    }

}
