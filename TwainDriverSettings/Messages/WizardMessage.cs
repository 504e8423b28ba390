/*
 * Carries a scanner through the messenger before the authentication or network discovery dialog
 * opens.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Messages;

public class WizardMessage
    : ValueChangedMessage<ScannerModel>
{
    public WizardMessage(ScannerModel value) : base(value)
    {
    }
}
