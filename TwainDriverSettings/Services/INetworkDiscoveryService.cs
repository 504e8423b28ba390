/*
 * Streams discovered devices for given SNMP settings until finished or cancelled, and lists hash
 * and encryption choices as key/value pairs.
 */
using Columbus.Models;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services
{
    public interface INetworkDiscoveryService
    {
        IAsyncEnumerable<DeviceModel> Discover(SNMPSettings settings, CancellationToken ct);

        List<KeyValuePair<string, string>> ReturnHashTypes();

        List<KeyValuePair<string, string>> ReturnEncryptTypes();
    }
}
