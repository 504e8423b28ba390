/*
 * Finds scanners on the network with the Columbus device discoverer and streams each one as a
 * DeviceModel while discovery is still running. It also exposes fixed lists of hash and encryption
 * choices as label and lowercase value pairs.
 */
using Columbus;
using Columbus.Models;
using Dasync.Collections;
using TwainDriverSettings.Models;

namespace TwainDriverSettings.Services;

internal class NetworkDiscoveryService : INetworkDiscoveryService
{
    public List<KeyValuePair<string, string>> HashTypes = new()
    {
        new("SHA1", "sha1"),
        new("SHA224", "sha224"),
        new("MD5", "md5"),
        new("SHA256", "sha256"),
        new("SHA384", "sha384"),
        new("SHA512", "sha512"),
    };

    public List<KeyValuePair<string, string>> EncryptTypes = new()
    {
        new("AES", "aes"),
        new("DES", "des"),
    };

    /// <summary>
    /// Returns the field itself, so a caller that changes the list changes it here too.
    /// </summary>
    public List<KeyValuePair<string, string>> ReturnHashTypes() => this.HashTypes;
    public List<KeyValuePair<string, string>> ReturnEncryptTypes() => this.EncryptTypes;

    public IAsyncEnumerable<DeviceModel> Discover(SNMPSettings settings, CancellationToken ct) => new AsyncEnumerable<DeviceModel>(async yield =>
    {
        //Start the discovery process using the Columbus Nuget package.
        //Instantiate the models of this package inside this method to only load it conditionally.
        await new DeviceDiscoverer()
            .GetNetworkDevices(settings, ct)
            .ForEachAsync(async device =>
            {
                // Every device found is marked as replying to TWAIN network detection; Series,
                // Image and the other unmapped fields stay null.
                var mappedDevice = new DeviceModel()
                {
                    Address = device.IPAddress,
                    HostName = device.HostName,
                    IsWifiSupported = device.IsWifiSupported,
                    IsDeviceTwainNetwork = true,
                    Name = device.ModelName,
                    SerialNumber = device.SerialNumber,
                };

                // Each device is yielded as soon as it is mapped, so consumers see results before
                // the scan ends.
                await yield.ReturnAsync(mappedDevice);
            });
    });
}
