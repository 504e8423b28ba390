/*
 * Finds SNMP version 1 agents and streams each one that reports a model name as a
 * NetworkDeviceInfo. DiscoverAllAsync stores the settings in _snmpSettings, which every probe
 * reads for its read community, and then picks a path. For most addresses, SendAllAsync sweeps the
 * 255 addresses that share the first three octets, firing one model probe per address and
 * enriching hits as they finish. For an IPv6 multicast group, one request goes out and
 * ReceiveAllAsync reads replies until ReceiveAsync hands back a loopback sentinel on timeout. Each
 * probe is bounded by DiscoveryTimeout.
 */
using Columbus.Models;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Dasync.Collections;

namespace Columbus
{
    public class SNMPV1DiscoveryService : ISNMPDiscoveryService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Standard SNMP agent port; every request, unicast or multicast, is sent to it.
        /// </summary>
        public const int UDPPort = 161;
        /// <summary>
        /// Port carried by the loopback sentinel result from ReceiveAsync; ReceiveAllAsync stops
        /// when a received result has this port.
        /// </summary>
        public const int UnusedPort = 8;
        public const int UselessBytes = 48;
        /// <summary>
        /// Milliseconds each probe or receive waits before giving up; sweep probes run
        /// concurrently, so the model phase of a sweep takes about this long rather than once per
        /// address.
        /// </summary>
        public const int DiscoveryTimeout = 3000;
        /// <summary>
        /// Assigned by DiscoverAllAsync and read by every probe method, so probes depend on a
        /// discovery call having set it first; it is null before that.
        /// </summary>
        private SNMPSettings _snmpSettings;

        public SNMPV1DiscoveryService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns a lazy stream in which nothing is sent until the caller enumerates it, although
        /// _snmpSettings is assigned at the call itself. Socket errors end the stream quietly with
        /// a warning, and cancellation ends it with an information log. Any other exception is
        /// logged and rethrown to the enumerating caller.
        /// </summary>
        public IAsyncEnumerable<NetworkDeviceInfo> DiscoverAllAsync(IPAddress address, SNMPSettings snmpSettings, CancellationToken ct)
        {
            _logger.Debug($"Discover All via SNMPv2: {address}...");
            _snmpSettings = snmpSettings;

            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                try
                {
                    // Stops the producer before any packet is sent if cancellation was already
                    // requested.
                    if (ct.IsCancellationRequested)
                    {
                        yield.Break();
                    }

                    if (!address.IsIPv6Multicast)
                    {
                        // Devices are forwarded in the order their probes finish; the token is
                        // checked again per device because SendAllAsync only checks it between
                        // completions.
                        await SendAllAsync(address, DiscoveryTimeout, ct).ForEachAsync(async device =>
                        {
                            if (ct.IsCancellationRequested)
                            {
                                yield.Break();
                            }

                            await yield.ReturnAsync(device);
                        });
                        return;
                    }

                    // Created with the group's address family so an IPv6 group can be addressed;
                    // disposed once the receive loop has ended.
                    using (var udpClient = new UdpClient(address.AddressFamily))
                    {
                        var groupEndpoint = new IPEndPoint(address, UDPPort);
                        udpClient.EnableBroadcast = true;

                        // A single GET for one OID goes to the group; any agent that answers
                        // reveals its address, and the reply contents are not parsed.
                        var variables = new List<Variable>
                        {
                            new Variable(
                                new ObjectIdentifier(1, 3, 6, 1, 2, 1, 43, 5, 1, 1, 3, 1))
                        };

                        // Messenger.NextRequestId gives the request a fresh id; the community
                        // comes from the settings argument, which holds the same value just stored
                        // in the field.
                        var request = new GetRequestMessage(Messenger.NextRequestId, VersionCode.V1,
                            new OctetString(snmpSettings.ReadCommunity), variables);

                        var data = request.ToBytes();

                        // Sent once as a raw datagram, so replies arrive on this same client's
                        // socket, where ReceiveAllAsync reads them.
                        await udpClient.SendAsync(data, data.Length, groupEndpoint);

                        // With waitAll set, it reads reply after reply until DiscoveryTimeout
                        // passes with no datagram, so the stream lasts at least three seconds
                        // after the last reply.
                        await ReceiveAllAsync(address, udpClient, DiscoveryTimeout, waitAll: true, ct).ForEachAsync(async device =>
                        {
                            await yield.ReturnAsync(device).ConfigureAwait(false);
                        });
                        return;
                    }
                }
                catch (OperationCanceledException)
                {
                    // We are good, this is an expected exception
                    _logger.Information("Cancelling discovery on {IPAddress}", address);
                }
                catch (SocketException se)
                {
                    // Socket failures end the stream without error, so the caller sees whatever
                    // was yielded before them.
                    _logger.Warning(se, "There's a problem with socket {IPAddress} port {Port}, we will just continue though", address, UDPPort);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Error when sending broadcast to this address {IPAddress} port {Port}", address, UDPPort);

                    // Other failures reach the enumerating caller after being logged.
                    throw e;
                }
            });
        }

        /// <summary>
        /// Yields one NetworkDeviceInfo per replying sender that reports a non-empty model name.
        /// With waitAll false the body runs once and reads a single datagram.
        /// </summary>
        private IAsyncEnumerable<NetworkDeviceInfo> ReceiveAllAsync(IPAddress address, UdpClient udpClient, int millisecondsTimeout, bool waitAll, CancellationToken ct)
        {
            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                try
                {
                    do
                    {
                        if (ct.IsCancellationRequested)
                        {
                            yield.Break();
                        }

                        // ReceiveAsync never returns null: on timeout, disposal or cancellation it
                        // returns a sentinel whose endpoint is loopback port UnusedPort.
                        var udpReceiveResult = await ReceiveAsync(address, udpClient, millisecondsTimeout, ct);

                        // End of the line
                        if (udpReceiveResult.RemoteEndPoint.Port == UnusedPort)
                        {
                            // Reaching the sentinel means no datagram arrived in time, so the
                            // stream ends here.
                            yield.Break();
                        }
                        // The datagram's payload is ignored; only the sender's address is used,
                        // and that sender is then queried directly by unicast.
                        var remoteAddress = udpReceiveResult.RemoteEndPoint.Address;
                        var modelName = "";
                        var serialNumber = "";
                        var isWifiSupported = false;


                        string hostName;

                        // The four queries run one after another, each waiting up to
                        // millisecondsTimeout, so one silent sender can hold the loop for roughly
                        // four timeouts before the next datagram is read.
                        try
                        {
                            // GetModelName returns null on timeout or error; reading ModelName
                            // then throws, and the catch below treats that sender as not a device
                            // and skips it.
                            modelName = GetModelName(remoteAddress, millisecondsTimeout).ModelName;
                            hostName = GetHostName(remoteAddress, millisecondsTimeout);
                            serialNumber = GetSerialNumber(remoteAddress, millisecondsTimeout);
                            isWifiSupported = await IsWifiSupported(remoteAddress, millisecondsTimeout);
                        }
                        catch
                        {
                            _logger.Warning($"Unable to get modelname for endpoint {remoteAddress}, this is not a printing device");
                            // Inside a do-while, continue jumps to the waitAll test, so with
                            // waitAll true the next datagram is read.
                            continue;
                        }

                        // An empty model string also counts as no device, so such senders are
                        // logged and not yielded.
                        if (string.IsNullOrEmpty(modelName))
                        {
                            _logger.Warning($"I found a probable device but it doesn't have a name {remoteAddress}");
                        }
                        else
                        {
                            await yield.ReturnAsync(new NetworkDeviceInfo
                            {
                                IPAddress = remoteAddress.ToString(),
                                HostName = hostName,
                                ModelName = modelName,
                                SerialNumber = serialNumber,
                                IsWifiSupported = isWifiSupported
                            });
                        }
                    }
                    while (waitAll);
                }
                catch (AsyncEnumerationCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Errors end the stream after logging and are not passed on to the consumer.
                    _logger.Error(e, "Error on receiving all results on address {IPAddress}", address);
                }
            });
        }

        /// <summary>
        /// All model probes start at once, and results are drained in completion order, so fast
        /// responders appear first regardless of their address order.
        /// </summary>
        private IAsyncEnumerable<NetworkDeviceInfo> SendAllAsync(IPAddress address, int millisecondsTimeout, CancellationToken ct)
        {
            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                // Yields 254 addresses for a typical IPv4 input; see GetAllAddresses.
                var addresses = GetAllAddresses(address);
                var tasks = new List<Task<NetworkDeviceInfo>>();

                foreach (var hostAddress in addresses)
                {
                    if (ct.IsCancellationRequested)
                    {
                        yield.Break();
                    }

                    // Probes start immediately without being awaited; GetModelNameAsync catches
                    // its own errors and returns null, so these tasks do not fault.
                    var task = GetModelNameAsync(hostAddress, millisecondsTimeout);
                    tasks.Add(task);
                }

                while (tasks.Any())
                {
                    if (ct.IsCancellationRequested)
                    {
                        yield.Break();
                    }

                    // WhenAny returns the first finished task; awaiting it again only unwraps the
                    // result that is already available.
                    Task<NetworkDeviceInfo> completedTask = await Task.WhenAny(tasks);
                    NetworkDeviceInfo result = await completedTask;

                    // Null means a timeout or error, and an empty model string is treated the same
                    // way: the host is dropped.
                    if (result != null && !string.IsNullOrEmpty(result.ModelName))
                    {
                        // The three follow-up queries are awaited one at a time, so each hit can
                        // delay handling of the next completed probe by up to three timeouts.
                        result.IsWifiSupported = await IsWifiSupported(IPAddress.Parse(result.IPAddress), millisecondsTimeout);
                        result.HostName = await GetHostNameAsync(IPAddress.Parse(result.IPAddress), millisecondsTimeout);
                        result.SerialNumber = await GetSerialNumberAsync(IPAddress.Parse(result.IPAddress), millisecondsTimeout);
                        await yield.ReturnAsync(result);
                    }

                    // Removing the finished task keeps WhenAny from returning it again and lets
                    // the loop end once the list is empty.
                    tasks.Remove(completedTask);
                }
            });
        }

        /// <summary>
        /// Races the receive against a delay. Task.Delay is not tied to the token, so cancellation
        /// is only noticed once a datagram arrives or the delay expires.
        /// </summary>
        private async Task<UdpReceiveResult> ReceiveAsync(IPAddress address, UdpClient udpClient, int millisecondsTimeout, CancellationToken ct)
        {
            try
            {
                _logger.Debug($"ReceiveAsync: {address} - Starting...");

                var receiveTask = udpClient.ReceiveAsync();
                // When the delay wins, the receive task is not awaited and control falls through
                // to the sentinel return at the end.
                if (await Task.WhenAny(receiveTask, Task.Delay(millisecondsTimeout)) == receiveTask)
                {
                    if (ct.IsCancellationRequested)
                    {
                        // A datagram that arrives after cancellation is discarded and the sentinel
                        // is returned instead, which makes ReceiveAllAsync stop.
                        return new UdpReceiveResult(new byte[1], new IPEndPoint(IPAddress.Loopback, UnusedPort));
                    }
                    _logger.Debug($"ReceiveAsync: {address} - Finished");
                    return await receiveTask;
                }
            }
            catch (ObjectDisposedException)
            {
                // Socket disposed because of request cancellation.
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on receiving UDP Receive result on address {IPAddress}", address);
                // Other receive errors are logged here and propagate to ReceiveAllAsync, whose
                // catch logs them again and ends the stream.
                throw e;
            }

            // The sentinel is a one-byte buffer from loopback port UnusedPort; it is used for both
            // timeout and disposal.
            return new UdpReceiveResult(new byte[1], new IPEndPoint(IPAddress.Loopback, UnusedPort));
        }

        /// <summary>
        /// Blocking GET used by the multicast path; the library call waits up to
        /// millisecondsTimeout. It returns a result with only IPAddress and ModelName filled, or
        /// null when nothing usable came back.
        /// </summary>
        private NetworkDeviceInfo GetModelName(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                    {
                        new Variable(
                            new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 1, 1))
                    };

                // Only the first response variable is read, and its Data is turned into text with
                // ToString.
                var found = Messenger.Get(version, remote, community, variables, millisecondsTimeout);
                _logger.Debug($"Received model response: {address} - Finished {found.First().Data}");
                var foundModel = found.First().Data.ToString();
                return new NetworkDeviceInfo { IPAddress = address.ToString(), ModelName = foundModel };
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on retrieving model name of address {IPAddress}", address);
            }

            return null;
        }

        /// <summary>
        /// Same request shape as GetModelName but for a different OID; it returns the value's text,
        /// or null on timeout or error.
        /// </summary>
        private string GetHostName(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                    {
                        new Variable(
                            new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 40, 10, 1, 1, 5, 1))
                    };

                var found = Messenger.Get(version, remote, community, variables, millisecondsTimeout);
                _logger.Debug($"Received host name response: {address} - Finished {found.First().Data}");
                var foundHostName = found.First().Data.ToString();
                return foundHostName;
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on retrieving host name of address {IPAddress}", address);
            }

            return null;
        }

        /// <summary>
        /// Asynchronous model probe used by the sweep. When the timeout wins, the GetAsync task is
        /// cancelled, which closes its socket.
        /// </summary>
        private async Task<NetworkDeviceInfo> GetModelNameAsync(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                {
                    new Variable(
                        new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 1, 1))
                };

                using var cts = new CancellationTokenSource();
                var foundTask = Messenger.GetAsync(version, remote, community, variables, cts.Token);

                // Example: with 3000 ms, an agent that answers after 1 s returns its model, while
                // a silent address returns null after 3 s.
                if (await Task.WhenAny(foundTask, Task.Delay(millisecondsTimeout)) == foundTask)
                {
                    var found = await foundTask;
                    _logger.Debug($"Received model response: {address} - Finished {found.First().Data}");
                    var foundModel = found.First().Data.ToString();
                    return new NetworkDeviceInfo { IPAddress = address.ToString(), ModelName = foundModel };
                }
                // The delay won: cancelling ends the request and closes its socket.
                cts.Cancel();
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error on retrieving model name of address {address}");
            }

            return null;
        }

        /// <summary>
        /// Only the presence of a reply matters: any response within the timeout yields true
        /// whatever its value, and a timeout yields false.
        /// </summary>
        private async Task<bool> IsWifiSupported(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                    {
                        new Variable(
                            new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 40, 43, 1, 1, 1, 1))
                    };

                using var cts = new CancellationTokenSource();
                var foundTask = Messenger.GetAsync(version, remote, community, variables, cts.Token);

                if (await Task.WhenAny(foundTask, Task.Delay(millisecondsTimeout)) == foundTask)
                {
                    var found = await foundTask;
                    _logger.Debug($"Received wifi support response: {address} - Finished {found.First().Data}");
                    return true;
                }
                // The delay won: cancelling ends the request and closes its socket.
                cts.Cancel();
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                // An agent error reporting NoSuchName, recognised by the exception message text,
                // means the OID is absent; it maps to false without an error log.
                if (e.Message.Contains("NoSuchName"))
                {
                    _logger.Debug($"Received wifi support response: {address} - Finished FALSE");
                    return false;
                }

                _logger.Error(e, $"Error on checking wifi support on address {address}");
            }

            // Every path except a reply within the timeout ends here with false.
            return false;
        }

        /// <summary>
        /// Blocking counterpart of GetSerialNumberAsync, used by the multicast path; it returns
        /// null on timeout or error.
        /// </summary>
        private string GetSerialNumber(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                    {
                        new Variable(
                            new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 28, 1))
                    };

                var found = Messenger.Get(version, remote, community, variables, millisecondsTimeout);
                _logger.Debug($"Received serial number response: {address} - Finished {found.First().Data}");
                var foundSerial = found.First().Data.ToString();
                return foundSerial;
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error on retrieving serial number of address {IPAddress}", address);
            }

            return null;
        }

        /// <summary>
        /// Async counterpart of GetHostName for the sweep path, bounded by the same delay race as
        /// GetModelNameAsync.
        /// </summary>
        private async Task<string> GetHostNameAsync(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>()
                {
                    new Variable(new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 40, 10, 1, 1, 5, 1))
                };

                using var cts = new CancellationTokenSource();
                var foundTask = Messenger.GetAsync(version, remote, community, variables, cts.Token);

                if (await Task.WhenAny(foundTask, Task.Delay(millisecondsTimeout)) == foundTask)
                {
                    var found = await foundTask;
                    _logger.Debug($"Received hostname response: {address} - Finished {found.First().Data}");
                    var foundHostName = found.First().Data.ToString();
                    return foundHostName;
                }
                // The delay won: cancelling ends the request and closes its socket.
                cts.Cancel();
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error on retrieving host name of address {address}");
            }

            return null;
        }

        /// <summary>
        /// Async counterpart of GetSerialNumber; it returns null on timeout or error, which leaves
        /// SerialNumber null on the yielded device.
        /// </summary>
        private async Task<string> GetSerialNumberAsync(IPAddress address, int millisecondsTimeout)
        {
            try
            {
                var version = VersionCode.V1;
                var remote = new IPEndPoint(address, UDPPort);
                var community = new OctetString(_snmpSettings.ReadCommunity);
                var variables = new List<Variable>
                    {
                        new Variable(
                            new ObjectIdentifier(1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 28, 1))
                    };

                using var cts = new CancellationTokenSource();
                var foundTask = Messenger.GetAsync(version, remote, community, variables, cts.Token);

                if (await Task.WhenAny(foundTask, Task.Delay(millisecondsTimeout)) == foundTask)
                {
                    var found = await foundTask;
                    _logger.Debug($"Received serial number response: {address} - Finished {found.First().Data}");
                    var foundSerial = found.First().Data.ToString();
                    return foundSerial;
                }
                // The delay won: cancelling ends the request and closes its socket.
                cts.Cancel();
            }
            catch (SocketException)
            {
                // No such name, no need to log it
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error on retrieving serial number of address {address}");
            }

            return null;
        }

        /// <summary>
        /// Builds the neighbour addresses by replacing the last octet with 1 to 255. The input's
        /// text must split on dots into at least three pieces, as dotted IPv4 does.
        /// </summary>
        private IEnumerable<IPAddress> GetAllAddresses(IPAddress ipInfo)
        {
            var addresses = new HashSet<IPAddress>();

            var ipAddressPieces = ipInfo.ToString().Split('.');
            // The loop covers 255 values, including .255 but not .0.
            for (int i = 1; i <= 255; i++)
            {
                var address = string.Format("{0}.{1}.{2}.{3}", ipAddressPieces[0], ipAddressPieces[1], ipAddressPieces[2], i);
                addresses.Add(IPAddress.Parse(address));
            }
            // IPAddress compares by value, so the caller's own address is removed, leaving 254
            // entries when its last octet lies between 1 and 255.
            addresses.Remove(ipInfo);

            return addresses;
        }
    }
}
