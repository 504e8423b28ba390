/*
 * Collects SNMP settings and searches the network for devices. The settings are either a v1/v2
 * read community or a v3 user with optional authentication and privacy. Both v3 passwords are
 * validated whenever the version or either switch changes. Search streams devices from the
 * discovery service into Devices through a cancellable command. OK writes the selected device's
 * address, and its name as model when that model is supported, into the scanner received through
 * WizardMessage, sends it back in DeviceDiscoveryMessage and closes the dialog. OK and Cancel both
 * stop a running search.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Columbus.Models;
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
/// Searches the network for the scanner that WizardMessage delivers and hands the chosen device
/// back through DeviceDiscoveryMessage.
/// </summary>
public partial class NetworkDiscoveryViewModel : BaseViewModel, IClose
{
    private readonly INetworkDiscoveryService _networkDiscoveryService = App.Current.Services.GetService<INetworkDiscoveryService>();
    private readonly IDeviceModelService _deviceModelService = App.Current.Services.GetService<IDeviceModelService>();
    /// <summary>
    /// Until a WizardMessage arrives, OK fills this empty model. After that, OK writes into the
    /// object the message carried.
    /// </summary>
    private ScannerModel Scanner = new ScannerModel();

    public NetworkDiscoveryViewModel()
    {
        // ResetToDefault takes HashTypes[0] and EncryptTypes[0], so both lists from the service
        // must be non-empty or construction throws.
        ResetToDefault();
        WeakReferenceMessenger.Default.Register<WizardMessage>(this, (r, m) => Scanner = m.Value);
    }

    /// <summary>
    /// Each read calls the service again. ResetToDefault reads the first entry's Value.
    /// </summary>
    public List<KeyValuePair<string, string>> HashTypes => _networkDiscoveryService.ReturnHashTypes();

    public List<KeyValuePair<string, string>> EncryptTypes => _networkDiscoveryService.ReturnEncryptTypes();

    public ObservableCollection<DeviceModel> Devices { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsV3))]
    private bool isV1V2;

    [ObservableProperty]
    private string readCommunity;

    [ObservableProperty]
    private string username;

    [ObservableProperty]
    private bool isAuthenticationEnabled;

    [ObservableProperty]
    private string hash;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(NetworkDiscoveryViewModel), nameof(ValidatePassword))]
    private string authenticationPassword;

    [ObservableProperty]
    private bool isPrivacyEnabled;

    [ObservableProperty]
    private string encryption;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomValidation(typeof(NetworkDiscoveryViewModel), nameof(ValidatePassword))]
    private string privacyPassword;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OKCommand))]
    private DeviceModel selectedDevice;

    [ObservableProperty]
    private bool noDevicesFound;

    /// <summary>
    /// IsV3 has no field of its own and is the negation of IsV1V2. Setting it sets IsV1V2, and the
    /// NotifyPropertyChangedFor above raises the change for IsV3 too, so both radio buttons update.
    /// </summary>
    public bool IsV3 { get => !IsV1V2; set => IsV1V2 = !value; }

    // A password counts only under SNMPv3 with its option set, and then needs 8 characters.
    public static ValidationResult ValidatePassword(string password, ValidationContext context)
    {
        var vm = (NetworkDiscoveryViewModel)context.ObjectInstance;
        // MemberName tells which password is being checked; any member other than
        // AuthenticationPassword uses the privacy switch. Example: IsV3, authentication on,
        // password "abc": length 3 < 8 gives the error. The same password under v1/v2, or with the
        // switch off, passes.
        var enabled = context.MemberName == nameof(AuthenticationPassword) ? vm.IsAuthenticationEnabled : vm.IsPrivacyEnabled;

        if (vm.IsV3 && enabled && (password ?? string.Empty).Length < 8)
        {
            return new ValidationResult(Resource.ERR_PASSWORD_MIN_CHAR);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Changing the version or a switch can make a password valid or invalid without the password
    /// changing, so both are checked again.
    /// </summary>
    partial void OnIsV1V2Changed(bool value) => ValidatePasswords();

    partial void OnIsAuthenticationEnabledChanged(bool value) => ValidatePasswords();

    partial void OnIsPrivacyEnabledChanged(bool value) => ValidatePasswords();

    private void ValidatePasswords()
    {
        ValidateProperty(AuthenticationPassword, nameof(AuthenticationPassword));
        ValidateProperty(PrivacyPassword, nameof(PrivacyPassword));
    }

    #region Commands

    [RelayCommand]
    private void ResetToDefault()
    {
        // The switches are turned off before the passwords are emptied, so the empty passwords
        // validate without error.
        IsV1V2 = true;
        ReadCommunity = "public";
        Username = string.Empty;
        IsAuthenticationEnabled = false;
        Hash = HashTypes[0].Value;
        AuthenticationPassword = string.Empty;
        IsPrivacyEnabled = false;
        Encryption = EncryptTypes[0].Value;
        PrivacyPassword = string.Empty;
    }

    /// <summary>
    /// Lists each device as it arrives; the cancel command stops the search.
    /// </summary>
    [RelayCommand(IncludeCancelCommand = true)]
    private async Task Search(CancellationToken ct)
    {
        // Checks both passwords against the current version and switches once more, so a search
        // never starts with an invalid v3 password.
        ValidatePasswords();
        if (HasErrors)
            return;

        // Earlier results are dropped, and the "none found" state is hidden while the new search
        // runs.
        Devices.Clear();
        NoDevicesFound = false;

        var settings = new SNMPSettings
        {
            IsV1V2 = IsV1V2,
            ReadCommunity = ReadCommunity,
            Username = Username,
            IsAuthenticationEnabled = IsAuthenticationEnabled,
            Hash = Hash,
            AuthenticationPassword = AuthenticationPassword,
            IsPrivacyEnabled = IsPrivacyEnabled,
            Encryption = Encryption,
            PrivacyPassword = PrivacyPassword,
            // SNMPv3 waits this long for each reply; 0 would end every wait at once.
            Timeout = Columbus.SNMPV3DiscoveryService.DiscoveryTimeout,
        };

        // Cancel or OK ends the enumeration with OperationCanceledException. It is swallowed, and
        // devices found so far stay listed.
        try
        {
            await foreach (var device in _networkDiscoveryService.Discover(settings, ct))
            {
                Devices.Add(device);
            }
        }
        catch (OperationCanceledException)
        {
        }

        // This is also reached after a cancellation, so a search cancelled before any reply shows
        // "none found".
        NoDevicesFound = Devices.Count == 0;
    }

    private bool CanOK() => SelectedDevice != null;

    [RelayCommand(CanExecute = nameof(CanOK))]
    private void OK()
    {
        // Stops a running search so no device is added after the dialog closes.
        SearchCommand.Cancel();
        Scanner.Address = SelectedDevice.Address;
        // A name the model service does not support leaves Scanner's model as it came.
        if (_deviceModelService.IsDeviceSupported(SelectedDevice.Name))
            Scanner.Model = SelectedDevice.Name;

        // WizardViewModel receives this message and copies Address and Model into its own
        // properties.
        WeakReferenceMessenger.Default.Send(new DeviceDiscoveryMessage(Scanner));
        Close.Invoke();
    }

    /// <summary>
    /// Stops a running search; with none running it closes the dialog.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // The first Cancel during a search only stops it and leaves the results. Only a Cancel
        // with no search running closes the dialog.
        if (SearchCommand.IsRunning)
            SearchCommand.Cancel();
        else
            Close.Invoke();
    }

    #endregion Commands
}
