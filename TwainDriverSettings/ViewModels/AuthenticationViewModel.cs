/*
 * Edits a scanner's authentication settings received through a WizardMessage. Incoming scanner
 * values are pushed through the property setters, which validate fields and keep Authentication
 * and Account exclusive: setting either to "1" forces the other to "0". CanSubmit is recomputed
 * from HasErrors after each change. OK copies the properties back onto the received ScannerModel,
 * sends it out in a new WizardMessage, unregisters and raises Close; Cancel only unregisters and
 * raises Close.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using TwainDriverSettings.Messages;
using TwainDriverSettings.Models;
using TwainDriverSettings.Services;

namespace TwainDriverSettings.ViewModels;

public partial class AuthenticationViewModel : BaseViewModel, IClose
{
    #region Fields
    private string authentication;
    private string username;
    private string password;
    private string account;
    private string id;
    private bool isAccountEnabled;
    private bool canSubmit;
    private readonly IDeviceModelService _deviceModelService = App.Current.Services.GetService<IDeviceModelService>();
    /// <summary>
    /// Replaced by the message's scanner in HandleWizardMessage; InitializeScannerObject writes the
    /// edited values into whichever object this holds when OK runs.
    /// </summary>
    private ScannerModel Scanner = new ScannerModel();
    #endregion Fields
    public AuthenticationViewModel() 
    {
        RegisterMessengers();
        // Sets CanSubmit from the current error state before any scanner has been loaded.
        EnableSave();
    }
    public void RegisterMessengers()
    {
        // Registration lasts until OK or Cancel unregisters, so each WizardMessage received before
        // then reloads every field from its scanner.
        WeakReferenceMessenger.Default.Register<WizardMessage>(this, (r, m) =>
        {
            this.HandleWizardMessage(m);
        });
    }
    public void HandleWizardMessage(WizardMessage m)
    {
        Scanner = m.Value;
        InitializeProperties(m.Value);
        // Runs after InitializeProperties, so the "0" default goes to the Authentication property
        // as well, and OK writes it back.
        if (Scanner.Auth == null || Scanner.Auth == string.Empty)
            Authentication = Scanner.Auth = "0";

        // Box models lock Account at "0" and disable the account controls; other models set
        // IsAccountEnabled back to true explicitly.
        if (_deviceModelService.IsDeviceTwainBox(Scanner.Model))
            DeviceIsBox();
        else
            IsAccountEnabled = true;
    }
    /// <summary>
    /// ID here is the last value that passed the ID setter's numeric filter, not necessarily the
    /// last text typed.
    /// </summary>
    private void InitializeScannerObject()
    {
        Scanner.Auth = Authentication;
        Scanner.Account = Account;
        Scanner.Id = ID;
        Scanner.Username = Username;
        Scanner.Password = Password;
    }

    #region Properties
    public string Authentication
    {
        get { return authentication; }
        set
        {
            authentication = value;
            // "1" switches to credential mode: ID errors are cleared, Username and Password are
            // validated at once, and Account is forced to "0" through its setter. Any other value
            // only clears the Username and Password errors.
            if (authentication == "1") 
            { 
                ClearAccountFields();
                ValidateAuthenticationFields();
                Account = "0";
            }
            else
                ClearAuthenticationFields();

            // Runs after the error set has changed, so CanSubmit reflects the errors just cleared
            // or added.
            EnableSave();
            OnPropertyChanged("Authentication");
        }
    }
    /// <summary>
    /// The return value is always true, and no caller in this class uses it.
    /// </summary>
    private bool ClearAccountFields()
    {
        ClearErrors("ID");
        return true;
    }
    private bool ValidateAuthenticationFields()
    {
        ValidateProperty(Username, "Username");
        ValidateProperty(Password, "Password");
        return true;
    }

    /// <summary>
    /// The ValidateNullField check runs only while Authentication is "1"; in other modes, edits are
    /// stored without validation.
    /// </summary>
    [CustomValidation(typeof(BaseViewModel), "ValidateNullField")]
    public string Username
    {
        get { return username; }
        set
        {
            username = value;
            if (Authentication == "1")
            {
                ValidateProperty(username, "Username");
                EnableSave();
            }
            OnPropertyChanged("Username");

        }
    }
    
    public string Password
    {
        get { return password; }
        set
        {
            password = value;
            // Null is stored as an empty string, so the field never holds null after assignment.
            if (string.IsNullOrEmpty(password))
                password = "";
            if (Authentication == "1")
            {
                ValidateProperty(password, "Password");
                EnableSave();
            }
            OnPropertyChanged("Password");
        }
    }

    public string Account
    {
        get { return account; }
        set
        {
            account = value;
            // "1" mirrors the Authentication rule: Username and Password errors are cleared,
            // Authentication is forced to "0", and the current ID is validated.
            if (account == "1")
            {
                ClearAuthenticationFields();
                Authentication = "0";
                ValidateProperty(ID, "ID");
            }
            else
                ClearAccountFields();

            EnableSave();
            OnPropertyChanged("Account");
        }
    }
    private bool ClearAuthenticationFields()
    {
        ClearErrors("Username");
        ClearErrors("Password");
        return true;
    }

    [CustomValidation(typeof(BaseViewModel), "ValidateNullField")]
    public string ID
    {
        get { return id; }
        set
        {
            // Null or empty is stored without a change notification, a numeric string such as "42"
            // is stored and notified, and a non-numeric string such as "4a" is dropped, keeping
            // the previous id.
            if (string.IsNullOrEmpty(value))
                id = value;

            if (int.TryParse(value, out int result))
            {
                id = value;
                OnPropertyChanged("ID");
            }
            // Validates the stored id, not the incoming value, so after a rejected input like "4a"
            // the old ID is checked again.
            if (Account == "1")
                ValidateProperty(id, "ID");

            EnableSave();
        }
    }

    public bool IsAccountEnabled
    {
        get { return isAccountEnabled; }
        set
        {
            isAccountEnabled = value;
            OnPropertyChanged("IsAccountEnabled");
        }
    }
    private bool DeviceIsBox()
    {
        // Going through the Account setter also clears ID errors and recomputes CanSubmit.
        Account = "0";
        IsAccountEnabled = false;
        return true;
    }

    public bool CanSubmit
    {
        get { return canSubmit; }
        set
        {
            canSubmit = value;
            OnPropertyChanged("CanSubmit");
        }
    }
    private void EnableSave()
    {
        // This is the only place CanSubmit is set in this class; it becomes true exactly when
        // HasErrors is false at the time of the call.
        CanSubmit = !HasErrors;
    }
    #endregion Properties

    /// <summary>
    /// The order matters because the setters interact. With Auth "1" and Account "1",
    /// Authentication first forces Account to "0". Account = "1" then forces Authentication back to
    /// "0", so Account wins.
    /// </summary>
    private void InitializeProperties(ScannerModel scanner)
    {
        Authentication = scanner.Auth;
        Username = scanner.Username;
        Password = scanner.Password;
        Account = scanner.Account;
        ID = scanner.Id;
    }
    #region Commands

    [RelayCommand]
    private void OK()
    {
        InitializeScannerObject();
        // The edited scanner goes out before this view model unregisters. Unregistering stops
        // further WizardMessages from reaching this instance.
        WeakReferenceMessenger.Default.Send(new WizardMessage(Scanner));

        WeakReferenceMessenger.Default.Unregister<WizardMessage>(this);
        Close.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes without copying the edited properties back to Scanner.
        WeakReferenceMessenger.Default.Unregister<WizardMessage>(this);
        Close.Invoke();
    }
    #endregion Commands
}
