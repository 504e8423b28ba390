/*
 * Carries a scanner through the messenger just before the wizard dialog opens.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Messages;

public class MainWindowMessage(ScannerModel value)
    : ValueChangedMessage<ScannerModel>(value);
