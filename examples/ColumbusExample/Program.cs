// One SNMP discovery over the /24 of an address, e.g.
//   ColumbusExample 127.0.0.255 v1 public
//   ColumbusExample 127.0.0.255 v3 user sha256 authpassword aes privpassword
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Columbus;
using Columbus.Models;
using Dasync.Collections;
using Serilog;

// && binds tighter than ||, so fewer than three arguments fails for any version, and "v3" needs
// seven. The usage error exits with 2.
if (args.Length < 3 || args[1] == "v3" && args.Length < 7)
{
    Console.Error.WriteLine("usage: ColumbusExample ADDRESS v1 COMMUNITY\n       ColumbusExample ADDRESS v3 USER HASH AUTHPASSWORD ENCRYPTION PRIVPASSWORD");
    return 2;
}

// Any version argument other than "v1", "v2" included, builds v3 settings with both authentication
// and privacy on.
var settings = args[1] == "v1"
    ? new SNMPSettings { IsV1V2 = true, ReadCommunity = args[2] }
    : new SNMPSettings
    {
        Username = args[2],
        IsAuthenticationEnabled = true,
        Hash = args[3],
        AuthenticationPassword = args[4],
        IsPrivacyEnabled = true,
        Encryption = args[5],
        PrivacyPassword = args[6],
        Timeout = 3000
    };
var logger = new LoggerConfiguration().CreateLogger();
// The service is chosen by the version flag of the settings just built.
ISNMPDiscoveryService service = settings.IsV1V2 ? new SNMPV1DiscoveryService(logger) : new SNMPV3DiscoveryService(logger);

var found = 0;
// Each device is printed as the enumeration yields it, and found counts them for the closing
// summary.
await service.DiscoverAllAsync(IPAddress.Parse(args[0]), settings, CancellationToken.None).ForEachAsync(device =>
{
    found++;
    Console.WriteLine($"{device.IPAddress}  model: {device.ModelName}  host: {device.HostName}  serial: {device.SerialNumber}  wifi: {device.IsWifiSupported}");
    return Task.CompletedTask;
});
Console.WriteLine($"{found} device(s) found");
return 0;
