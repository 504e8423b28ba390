/*
 * Declares an SNMP discovery that streams, asynchronously and cancellably, the network devices
 * found at one IP address.
 */
using Columbus.Models;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Columbus
{
    public interface ISNMPDiscoveryService
    {
        IAsyncEnumerable<NetworkDeviceInfo> DiscoverAllAsync(IPAddress address, SNMPSettings snmpSettings, CancellationToken ct);
    }
}
