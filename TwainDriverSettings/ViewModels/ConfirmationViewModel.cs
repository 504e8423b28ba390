/*
 * Asks the user to confirm deleting a scanner or making it the default, then does it through the
 * scanner service. ConfirmationMessage sets the kind of action and the title, and
 * ConfirmationDataMessage sets the scanner and the message text. Yes and No both end by invoking
 * Close, which the dialog wires to its own Close when it loads.
 */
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
/// Asks before deleting a scanner or making it the default; Yes carries it out.
/// </summary>
public partial class ConfirmationViewModel : BaseViewModel, IClose
{
    private readonly IScannerService _scannerService = App.Current.Services.GetService<IScannerService>();
    private ConfirmType Type;
    private ScannerModel Scanner;

    [ObservableProperty]
    private string title;

    [ObservableProperty]
    private string message;

    public ConfirmationViewModel()
    {
        WeakReferenceMessenger.Default.Register<ConfirmationMessage>(this, (r, m) =>
        {
            Type = m.Value;
            Title = Type == ConfirmType.DELETE ? Resource.DELETE_SCANNER : Resource.SET_DEFAULT_SCANNER;
        });
        WeakReferenceMessenger.Default.Register<ConfirmationDataMessage>(this, (r, m) =>
        {
            Scanner = m.Value;
            // Type is read here, so ConfirmationMessage must arrive before
            // ConfirmationDataMessage. Otherwise the text is chosen from whatever Type was set
            // before.
            Message = string.Format(Type == ConfirmType.DELETE ? Resource.DELETE_SPECIFIC_SCANNER : Resource.SET_SCANNER_AS_DEFAULT, Scanner.Name);
        });
    }

    [RelayCommand]
    private void Yes()
    {
        if (Type == ConfirmType.DELETE)
            _scannerService.DeleteScanner(Scanner);
        else
            _scannerService.SetDefaultScanner(Scanner);

        Close.Invoke();
    }

    [RelayCommand]
    private void No()
    {
        Close.Invoke();
    }
}
