/*
 * Edits a ScannerModel that arrives through MainWindowMessage. It turns the scanner's string
 * fields into typed properties: "1"/"0" for unit and location, "True" for SSL, and numbers for
 * compression. The name is validated as required, limited to letters, digits, '_', '.' and '-',
 * and unique within its location; the model is validated as required. ApplyToScanner writes the
 * properties back into the same object. It runs before the authentication and discovery dialogs
 * open, and the discovery result returns through DeviceDiscoveryMessage. OK validates everything,
 * then creates the scanner when OldDirectory is null and updates it otherwise. It then tells the
 * service which location to show and closes.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TwainDriverSettings.Messages;
using TwainDriverSettings.Models;
using TwainDriverSettings.Resources;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.ViewModels;

/// <summary>
/// Adds (no OldDirectory) or edits the scanner that MainWindowMessage delivers; nothing is written
/// before OK.
/// </summary>
public partial class WizardViewModel : BaseViewModel, IClose
{
    /// <summary>
    /// Only the step commands clamp to this range; compression values loaded from the scanner are
    /// used as parsed.
    /// </summary>
    public const int MinCompression = 1;
    public const int MaxCompression = 5;

    private readonly IScannerService _scannerService = App.Current.Services.GetService<IScannerService>();
    private readonly IDialogService _dialogService = App.Current.Services.GetService<IDialogService>();
    private readonly IDeviceModelService _deviceModelService = App.Current.Services.GetService<IDeviceModelService>();
    private ScannerModel Scanner = new ScannerModel();
    /// <summary>
    /// Name at load time, which lets ValidateDuplicateName skip an edited scanner that keeps its
    /// own name.
    /// </summary>
    private string originalName;

    public WizardViewModel()
    {
        Models = _deviceModelService.GetDeviceModels();
        WeakReferenceMessenger.Default.Register<MainWindowMessage>(this, (r, m) => HandleMainWindowMessage(m.Value));
        WeakReferenceMessenger.Default.Register<DeviceDiscoveryMessage>(this, (r, m) =>
        {
            Address = m.Value.Address;
            // Assigning Model validates it and raises IsAuthenticationSupported again.
            Model = m.Value.Model;
        });
    }

    public List<ScannerModelModel> Models { get; }

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(BaseViewModel), nameof(ValidateNullField))]
    [RegularExpression(@"^[A-Za-z0-9_.\-]*$", ErrorMessageResourceType = typeof(Resource), ErrorMessageResourceName = nameof(Resource.TLTP_WIZARD_NAME_TXTBX))]
    [CustomValidation(typeof(WizardViewModel), nameof(ValidateDuplicateName))]
    private string name;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [NotifyPropertyChangedFor(nameof(IsAuthenticationSupported))]
    [CustomValidation(typeof(BaseViewModel), nameof(ValidateNullField))]
    private string model;

    [ObservableProperty]
    private string address;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsMetric))]
    private bool isInch;

    [ObservableProperty]
    private bool ssl;

    [ObservableProperty]
    private int compression;

    [ObservableProperty]
    private int compressionGray;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShared))]
    private bool isPrivate;

    public bool IsMetric { get => !IsInch; set => IsInch = !value; }

    public bool IsShared { get => !IsPrivate; set => IsPrivate = !value; }

    /// <summary>
    /// Asks the model service on every read. Changes to Model announce this property.
    /// </summary>
    public bool IsAuthenticationSupported => _deviceModelService.IsDeviceSupported(Model);

    private void HandleMainWindowMessage(ScannerModel scanner)
    {
        Scanner = scanner;
        // originalName is set before Name is assigned, because assigning Name runs
        // ValidateDuplicateName, which compares against it.
        originalName = scanner.Name;
        // An edited scanner uses its saved location (OldDirectory). A new one, with OldDirectory
        // null, uses NewDirectory. "1" means private, and any other value means shared. IsPrivate
        // is set before Name because its change re-validates the Name currently shown; ClearErrors
        // then drops that result.
        IsPrivate = (scanner.OldDirectory ?? scanner.NewDirectory) == "1";
        // Filling the wizard checks no name yet: a new scanner's empty name is reported on typing,
        // a location change or OK.
        ClearErrors(nameof(Name));
        Name = scanner.Name;
        Model = scanner.Model;
        Address = scanner.Address;
        // Only "1" means metric; any other Unit, null included, counts as inch. SSL is on only for
        // the exact text "True", the form bool.ToString writes back.
        IsInch = scanner.Unit != "1";
        Ssl = scanner.Ssl == "True";
        // int.Parse throws on a null or non-numeric compression string.
        Compression = int.Parse(scanner.Compression);
        CompressionGray = int.Parse(scanner.CompressionGray);
    }

    // The name is checked against the chosen location; an edited scanner keeping its name and
    // location is not its own duplicate.
    public static ValidationResult ValidateDuplicateName(string name, ValidationContext context)
    {
        var vm = (WizardViewModel)context.ObjectInstance;

        // Example: "scan1" loaded from shared storage (OldDirectory "0") and still shared passes
        // without asking the service. Switching to private makes "0" differ from "1", so the
        // service checks "scan1" among private scanners.
        if (!string.IsNullOrEmpty(name)
            && !(name == vm.originalName && vm.Scanner.OldDirectory == (vm.IsPrivate ? "1" : "0"))
            && vm._scannerService.CheckIfNameIsDuplicate(name, vm.IsPrivate))
        {
            return new ValidationResult(Resource.ERR_DUPLICATE_SCANNER);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Uniqueness is per location, so changing location re-checks the name.
    /// </summary>
    partial void OnIsPrivateChanged(bool value) => ValidateProperty(Name, nameof(Name));

    private void ApplyToScanner()
    {
        Scanner.Name = Name;
        Scanner.Model = Model;
        Scanner.Address = Address;
        // Inverse of the mapping on load: inch writes "0", metric writes "1". OldDirectory is left
        // as loaded, so OK can still tell a new scanner from an edited one.
        Scanner.Unit = IsInch ? "0" : "1";
        Scanner.Ssl = Ssl.ToString();
        Scanner.Compression = Compression.ToString();
        Scanner.CompressionGray = CompressionGray.ToString();
        Scanner.NewDirectory = IsPrivate ? "1" : "0";
    }

    #region Commands

    [RelayCommand]
    private void IncreaseCompression() => Compression = Math.Min(Compression + 1, MaxCompression);

    [RelayCommand]
    private void DecreaseCompression() => Compression = Math.Max(Compression - 1, MinCompression);

    [RelayCommand]
    private void IncreaseCompressionGray() => CompressionGray = Math.Min(CompressionGray + 1, MaxCompression);

    [RelayCommand]
    private void DecreaseCompressionGray() => CompressionGray = Math.Max(CompressionGray - 1, MinCompression);

    [RelayCommand]
    private void OpenAuthentication()
    {
        // The dialog edits the credentials on this same scanner.
        ApplyToScanner();
        _dialogService.DisplayAuthentication(Scanner);
    }

    [RelayCommand]
    private void OpenNetworkDiscovery()
    {
        // The discovery dialog gets this same object with the current edits. Its choice comes back
        // through DeviceDiscoveryMessage.
        ApplyToScanner();
        _dialogService.DisplayNetworkDiscovery(Scanner);
    }

    [RelayCommand]
    private void OK()
    {
        // Runs every validator, including the required-name check for a name never typed.
        ValidateAllProperties();
        if (HasErrors)
            return;

        ApplyToScanner();
        // OldDirectory is null only for a scanner opened for adding.
        if (Scanner.OldDirectory == null)
            _scannerService.CreateScanner(Scanner);
        else
            _scannerService.UpdateScanner(Scanner);

        // The main window shows the location the scanner was saved to.
        _scannerService.UpdateDirectoryPath(IsPrivate);
        Close.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Only closes the dialog. Values that OpenAuthentication or OpenNetworkDiscovery already
        // applied remain on the scanner object.
        Close.Invoke();
    }

    #endregion Commands
}
