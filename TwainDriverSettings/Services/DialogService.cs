/*
 * Opens each modal dialog over the main window by resolving it from the app's service container,
 * setting its owner, sending any scanner or confirmation data through the weak-reference
 * messenger, then blocking in ShowDialog. Data goes out before the dialog is shown because
 * ShowDialog does not return until the dialog closes, and a freshly resolved dialog can only get
 * its data from a message.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TwainDriverSettings.Messages;
using TwainDriverSettings.Models;
using TwainDriverSettings.Views.Dialogs;

namespace TwainDriverSettings.Services;

public class DialogService : IDialogService
{

    /// <summary>
    /// Holds the most recently opened dialog; each Display call replaces it.
    /// </summary>
    public Window win;

    public DialogService()
    {
    }

    public void DisplayWizard(ScannerModel scanner)
    {
        win = App.Current.Services.GetService<WizardDlg>();
        win.Owner = App.Current.MainWindow;

        WeakReferenceMessenger.Default.Send(new MainWindowMessage(scanner));

        win?.ShowDialog();
    }

    /// <summary>
    /// No message is sent, since the About dialog takes no scanner.
    /// </summary>
    public void DisplayMetaData()
    {
        win = App.Current.Services.GetService<AboutDlg>();
        win.Owner = Application.Current.MainWindow;
        win?.ShowDialog();
    }

    public void DisplayAuthentication(ScannerModel scanner)
    {
        win = App.Current.Services.GetService<AuthenticationDlg>();
        win.Owner = Application.Current.MainWindow;

        WeakReferenceMessenger.Default.Send(new WizardMessage(scanner));

        win?.ShowDialog();
    }

    public void DisplayNetworkDiscovery(ScannerModel scanner)
    {
        win = App.Current.Services.GetService<NetworkDiscoveryDlg>();
        win.Owner = Application.Current.MainWindow;

        WeakReferenceMessenger.Default.Send(new WizardMessage(scanner));

        win?.ShowDialog();
    }

    public void DisplayConfirmation(ConfirmType confirmType, ScannerModel scanner)
    {
        win = App.Current.Services.GetService<ConfirmationDlg>();
        win.Owner = Application.Current.MainWindow;
        // The confirmation kind and the scanner travel as two separate messages, the kind first.
        WeakReferenceMessenger.Default.Send(new ConfirmationMessage(confirmType));
        WeakReferenceMessenger.Default.Send(new ConfirmationDataMessage(scanner));
        win?.ShowDialog();
    }
}
