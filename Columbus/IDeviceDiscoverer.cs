/*
 * Declares device discovery: devices and network devices streamed asynchronously and cancellably
 * using SNMP settings, and USB devices returned as a plain sequence.
 */
using Columbus.Models;
using System.Collections.Generic;
using System.Threading;

namespace Columbus
{
    public interface IDeviceDiscoverer
    {
        IAsyncEnumerable<Device> GetDevices(SNMPSettings snmpSettings, CancellationToken ct);
        IEnumerable<USBDeviceInfo> GetUSBDevices();
        IAsyncEnumerable<NetworkDeviceInfo> GetNetworkDevices(SNMPSettings snmpSettings, CancellationToken ct);
    }
}
