/*
 * Wraps a ScannerModel like AuthenticationMessage does, but as a separate type so the messenger
 * delivers it to separate subscribers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Messages
{
    public class DeviceDiscoveryMessage(ScannerModel value) : ValueChangedMessage<ScannerModel>(value)
    {
    }
}
