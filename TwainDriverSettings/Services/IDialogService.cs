/*
 * Opens the wizard, metadata, network discovery, authentication and confirmation dialogs; all but
 * the metadata one take a ScannerModel.
 */
using TwainDriverSettings.Messages;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services
{
    public interface IDialogService
    {
        void DisplayWizard(ScannerModel scanner);

        void DisplayMetaData();
       
        void DisplayNetworkDiscovery(ScannerModel scanner);

        void DisplayAuthentication(ScannerModel scanner);

        void DisplayConfirmation(ConfirmType confirmType, ScannerModel scanner);
    }
}
