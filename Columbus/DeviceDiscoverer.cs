/*
 * Finds USB print devices and network devices and streams them to the caller as Device records.
 * GetDevices first yields the USB entries that GetUSBDevices reads from a WMI query. It then
 * yields the results of an SNMP discovery service, queried on each IPv4 subnet broadcast address
 * and each IPv6 link-local all-nodes multicast address of the interfaces that are up and not
 * loopback. SNMPSettings.IsV1V2 picks the v1 or v3 service. Both services share the logger built
 * in the constructor.
 */
using Columbus.Models;
using Dasync.Collections;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Columbus
{
    public class DeviceDiscoverer : IDeviceDiscoverer
    {
        /// <summary>
        /// Of these masks, only the class C mask is used here, as the fallback when an interface
        /// reports a single-host mask.
        /// </summary>
        public static readonly IPAddress SubnetMaskClassA = IPAddress.Parse("255.0.0.0");
        public static readonly IPAddress SubnetMaskClassB = IPAddress.Parse("255.255.0.0");
        public static readonly IPAddress SubnetMaskClassC = IPAddress.Parse("255.255.255.0");

        private readonly SNMPV1DiscoveryService _snmpV1DiscoveryService;
        private readonly SNMPV3DiscoveryService _snmpV3DiscoveryService;
        private readonly ILogger _logger;

        public DeviceDiscoverer()
        {
            // Logs Debug level and above to the debug output, and this one instance is handed to
            // both SNMP services.
            _logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Debug()
                .CreateLogger();
            _snmpV1DiscoveryService = new SNMPV1DiscoveryService(_logger);
            _snmpV3DiscoveryService = new SNMPV3DiscoveryService(_logger);
        }

        /// <summary>
        /// Every USB device is yielded before any network device. Cancellation ends the stream
        /// quietly because OperationCanceledException is caught and only logged. Any other
        /// exception is logged and rethrown, so the consumer keeps the devices it has already
        /// received.
        /// </summary>
        public IAsyncEnumerable<Device> GetDevices(SNMPSettings snmpSettings, CancellationToken ct)
        {
            _logger.Information("Retrieving devices");
            return AsyncEnumerable.CreateEnumerable<Device>(async @yield =>
            {
                try
                {
                    foreach (var usbDevice in GetUSBDevices())
                    {
                        var device = new Device
                        {
                            DeviceID = usbDevice.DeviceID,
                            Location = usbDevice.Location
                        };
                        await @yield.ReturnAsync(device).ConfigureAwait(false);
                        _logger.Information("Added USB device {USBDevice} in the discovered list.", usbDevice);
                    }

                    await GetNetworkDevices(snmpSettings, ct).ForEachAsync(async networkDevice =>
                    {
                        var device = new Device
                        {
                            Name = networkDevice.ModelName,
                            Location = networkDevice.IPAddress,
                            SerialNumber = networkDevice.SerialNumber
                        };
                        // Drops an IPv6 zone index, so "fe80::1%12" becomes "fe80::1". IPv4 text
                        // has no '%' and passes through unchanged. This replaces the Location set
                        // in the initializer above.
                        var location = networkDevice.IPAddress;
                        var scopeIndex = networkDevice.IPAddress.IndexOf('%');
                        if (scopeIndex != -1)
                        {
                            location = networkDevice.IPAddress.Substring(0, scopeIndex);
                        }

                        device.Location = location;
                        await @yield.ReturnAsync(device).ConfigureAwait(false);
                        _logger.Information("Added Network device {NetworkDevice} in the discovered list.", networkDevice);
                    }).ConfigureAwait(false);

                    _logger.Information("Finished retrieving devices");
                }
                catch (OperationCanceledException ex)
                {
                    _logger.Information(ex, "Device Discovery is canceled.");
                }
                catch (Exception ex)
                {
                    //If some devices were finding - they should still be passed back.
                    _logger.Error(ex, "There was an error while discovering the devices.");
                    throw;
                }
            });

        }

        /// <summary>
        /// As an iterator, this runs the WMI query only when enumeration starts, not when the
        /// method is called. The searcher is disposed right after Get. The collection is disposed
        /// when the loop finishes or the enumerator is disposed early.
        /// </summary>
        public IEnumerable<USBDeviceInfo> GetUSBDevices()
        {
            _logger.Information("Starting USB device discovery");

            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
            {
                collection = searcher.Get();
            }

            using (collection)
            {
                foreach (var result in collection)
                {
                    var deviceId = result.GetPropertyValue("DeviceID") as string;
                    if (deviceId.StartsWith("USBPRINT\\"))
                    {
                        // For "USBPRINT\ABC\7&1&0&USB001" the lazy group takes "ABC" as DeviceID
                        // and the trailing pattern takes "USB001" as Location. When a pattern does
                        // not match, Groups[1].Value gives an empty string, not null.
                        var extractedDeviceID = Regex.Match(deviceId, @"^USBPRINT\\(.*?)\\").Groups[1].Value;
                        var extractedLocation = Regex.Match(deviceId, @"(USB\d+)$").Groups[1].Value;
                        yield return new USBDeviceInfo
                        {
                            DeviceID = extractedDeviceID,
                            Location = extractedLocation
                        };
                    }
                }
            }

            _logger.Information("Finished USB device discovery");
        }

        public IAsyncEnumerable<NetworkDeviceInfo> GetNetworkDevices(SNMPSettings snmpSettings, CancellationToken ct)
        {
            _logger.Information("Starting Network device discovery");
            // These addresses are gathered when GetNetworkDevices is called, not when the returned
            // stream is iterated, so interface changes made in between are not seen.
            var v4BroadcastAddresses = GetBroadcastAddresses();
            var v6BroadcastAddresses = GetIPv6BroadcastAddresses();
            var broadcastAddresses = v4BroadcastAddresses.Concat(v6BroadcastAddresses);

            return AsyncEnumerable.CreateEnumerable<NetworkDeviceInfo>(async @yield =>
            {
                foreach (var broadcastAddress in broadcastAddresses)
                {
                    // The service is chosen on every pass, but the settings do not change inside
                    // the loop, so each address uses the same service.
                    ISNMPDiscoveryService snmpDiscoveryService = snmpSettings.IsV1V2 ? _snmpV1DiscoveryService : _snmpV3DiscoveryService;
                    await snmpDiscoveryService.DiscoverAllAsync(broadcastAddress, snmpSettings, ct).ForEachAsync(async device =>
                   {
                       // The token is checked before each device is handed on. Once cancellation
                       // is requested, Break ends the stream so that this device and later ones
                       // are not returned.
                       if (ct.IsCancellationRequested)
                       {
                           _logger.Information("Cancelling network discovery");
                           @yield.Break();
                       }
                       await @yield.ReturnAsync(device).ConfigureAwait(false);
                   }).ConfigureAwait(false);
                }
                _logger.Information("Finished Network device discovery");
            });
        }

        /// <summary>
        /// Keeps only IPv4 unicast addresses that carry a mask, because GetBroadcastAddresses needs
        /// the mask to build a broadcast address.
        /// </summary>
        private IEnumerable<UnicastIPAddressInformation> GetNetworkInterfaceInformation()
        {
            var result = new HashSet<UnicastIPAddressInformation>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.IPv4Mask != null)
                    {
                        result.Add(ip);
                    }
                }
            }
            return result;
        }

        private IEnumerable<IPAddress> GetBroadcastAddresses()
        {
            var broadcastAddresses = new HashSet<IPAddress>();
            var unicastAddresses = GetNetworkInterfaceInformation();
            foreach (var unicastAddress in unicastAddresses)
            {
                var broadcastSubnetMask = unicastAddress.IPv4Mask.ToString().Equals("255.255.255.255")
                    ? SubnetMaskClassC
                    : unicastAddress.IPv4Mask;
                var broadcastIPAddress = GetBroadcastAddress(unicastAddress.Address, broadcastSubnetMask);
                broadcastAddresses.Add(broadcastIPAddress);
            }
            return broadcastAddresses;
        }

        private IEnumerable<IPAddress> GetIPv6BroadcastAddresses()
        {
            var broadcastAddresses = new HashSet<IPAddress>();

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ni.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                foreach (var mip in ni.GetIPProperties().MulticastAddresses)
                {
                    // Matches the scoped all-nodes group, such as "ff02::1%3". Each interface
                    // contributes its own zone-qualified address, and the zone is later stripped
                    // from device locations in GetDevices.
                    if (mip.Address.AddressFamily == AddressFamily.InterNetworkV6 && mip.Address.ToString().Contains("ff02::1%"))
                    {
                        broadcastAddresses.Add(mip.Address);
                    }
                }
            }
            return broadcastAddresses;
        }

        private IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
        {
            if (address is null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (mask is null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            var ipAdressBytes = address.GetAddressBytes();
            var subnetMaskBytes = mask.GetAddressBytes();

            var broadcastAddress = new byte[ipAdressBytes.Length];

            for (var i = 0; i < broadcastAddress.Length; i++)
            {
                // XOR with 255 inverts the mask byte, so network bits become 0 and host bits
                // become 1.
                broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }
    }
}
