/*
 * Two message types carry a confirmation kind and its scanner, sent separately through the
 * messenger.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Messages;

public class ConfirmationMessage : ValueChangedMessage<ConfirmType>
{
    public ConfirmationMessage(ConfirmType value) : base(value)
    {
    }
}

public class ConfirmationDataMessage(ScannerModel value)
    : ValueChangedMessage<ScannerModel>(value);
