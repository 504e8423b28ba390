/*
 * Finds SNMPv3 agents near a given address and reads four things from each one that answers: a
 * model name, a host name, a serial number and a Wi-Fi flag. Every lookup uses the same two-step
 * exchange. First, an unauthenticated Get with an empty user and no variables is sent, and the
 * agent's Report reply is accepted if its message ID matches. Then an authenticated, optionally
 * encrypted Get for one OID is built from that report and sent straight to the replying IP on port
 * 161. For an address that is not IPv6 multicast, DiscoverAllAsync probes every host sharing its
 * first three octets in parallel through SendAllAsync; for an IPv6 multicast address it sends one
 * datagram to the group and reads replies through ReceiveAllAsync until a receive times out.
 * Credentials and timeouts come from the SNMPSettings stored by DiscoverAllAsync, and per-host
 * failures are logged or swallowed instead of ending the scan.
 */
using Columbus.Models;
using Dasync.Collections;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Columbus
{
    /// <summary>
    /// Implements ISNMPDiscoveryService. An instance keeps the settings of its latest
    /// DiscoverAllAsync call in _snmpSettings. That call has to come first, because the private
    /// receive helpers read Timeout and the credentials from that field.
    /// </summary>
    public class SNMPV3DiscoveryService : ISNMPDiscoveryService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Holds no users. ParseMessages uses it to read the first reply to the unauthenticated
        /// discovery request. That reply is checked only for its type and message ID, then handed
        /// on as the report from which the authenticated request is built.
        /// </summary>
        private static readonly UserRegistry EmptyUserRegistry = new UserRegistry();
        /// <summary>
        /// Static, so every instance and every call shares this one object. It serves as the
        /// security parameters of the report attached to each discovery request built in
        /// DiscoverAllAsync.
        /// </summary>
        private static readonly SecurityParameters DefaultSecurityParameters = new SecurityParameters(OctetString.Empty, Integer32.Zero, Integer32.Zero, OctetString.Empty, OctetString.Empty, OctetString.Empty);
        /// <summary>
        /// Agent port, used both for the discovery datagram and for every authenticated Get sent to
        /// a replying device's IP.
        /// </summary>
        public const int UDPPort = 161;
        /// <summary>
        /// Port of the fake endpoint that ReceiveAsync returns on timeout or on a socket error.
        /// Every receive helper compares RemoteEndPoint.Port with it to tell that sentinel from a
        /// real datagram, so a real datagram arriving from this port would also be treated as
        /// "nothing received".
        /// </summary>
        public const int UnusedPort = 8;
        public const int UselessBytes = 48;
        public const int DiscoveryTimeout = 3000; // In milliseconds
        /// <summary>
        /// Replaced on every DiscoverAllAsync call and read by the receive helpers for Timeout,
        /// Username, the passwords, Hash and Encryption. It is null until the first call.
        /// </summary>
        private SNMPSettings _snmpSettings;
        /// <summary>
        /// The model name object. Requests for the model name are built from this value.
        /// </summary>
        public uint[] OID_MODELNAME = new uint[] { 1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 1, 1 }; // 1.3.6.1.4.1.1347.43.5.1.1.1.1
        /// <summary>
        /// Requested by ReceiveWifiSupportedAsync. Only whether the reply's text equals
        /// NoSuchInstance is used. These OID arrays are public and not readonly, so assigning or
        /// editing one changes what every later request asks for.
        /// </summary>
        public uint[] OID_WIFISUPPORTED = new uint[] { 1, 3, 6, 1, 4, 1, 1347, 40, 43, 1, 1, 1, 1 }; // 1.3.6.1.4.1.1347.40.43.1.1.1.1
        /// <summary>
        /// Requested by ReceiveHostNameAsync; the reply text becomes NetworkDeviceInfo.HostName.
        /// </summary>
        public uint[] OID_HOSTNAME = new uint[] { 1, 3, 6, 1, 4, 1, 1347, 40, 10, 1, 1, 5, 1 }; // 1.3.6.1.4.1.1347.40.10.1.1.5.1
        /// <summary>
        /// Requested by ReceiveSerialNumberAsync; the reply text becomes
        /// NetworkDeviceInfo.SerialNumber.
        /// </summary>
        public uint[] OID_SERIALNUMBER = new uint[] { 1, 3, 6, 1, 4, 1, 1347, 43, 5, 1, 1, 28, 1 }; // 1.3.6.1.4.1.1347.43.5.1.1.28.1


        public SNMPV3DiscoveryService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns a lazy async stream: the body below runs only when the stream is enumerated, and
        /// each device is yielded as soon as its details are gathered. Cancellation is never passed
        /// to a socket. ct is only polled between steps, so a pending receive or Get still runs
        /// until its own timeout.
        /// </summary>
        public IAsyncEnumerable<NetworkDeviceInfo> DiscoverAllAsync(IPAddress address, SNMPSettings snmpSettings, CancellationToken ct)
        {
            _logger.Debug($"Discover All via SNMPv3: {address}...");

            // Stored at call time, but the stream reads the field when it is enumerated. The
            // settings in effect are therefore those of the latest call on this instance.
            _snmpSettings = snmpSettings;

            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                // General Reset Request message
                var requestId = Messenger.NextMessageId;
                // requestId actually holds a message ID from Messenger.NextMessageId, and it
                // becomes the message ID of broadcastRequest. Every receiver compares an agent's
                // Report against broadcastRequest.MessageId(), so the report must echo this value.
                var variableBindingRequestId = Messenger.NextRequestId;
                // A report with DefaultSecurityParameters and an empty Get PDU, passed as the
                // report argument of broadcastRequest. The discovery request takes its security
                // values from it, because nothing from the agent is available before the first
                // reply.
                var generalResetReport = new ReportMessage(
                    VersionCode.V3,
                    new Header(new Integer32(requestId), new Integer32(Messenger.MaxMessageSize), Levels.Reportable),
                    DefaultSecurityParameters,
                    new Scope(OctetString.Empty, OctetString.Empty, new GetRequestPdu(variableBindingRequestId, new List<Variable>())),
                    DefaultPrivacyProvider.DefaultPair, null);
                // Unauthenticated Get with an empty user, an empty context and no variables, using
                // DefaultPrivacyProvider.DefaultPair. This one object is reused for every host and
                // for every follow-up lookup, so all of them send identical bytes and share one
                // message ID.
                ISnmpMessage broadcastRequest = new GetRequestMessage(
                    VersionCode.V3,
                    requestId,
                    variableBindingRequestId,
                    OctetString.Empty,
                    OctetString.Empty,
                    new List<Variable>(),
                    DefaultPrivacyProvider.DefaultPair,
                    Messenger.MaxMessageSize,
                    generalResetReport);

                try
                {
                    // yield.Break() stops the enumeration from inside the producer; the checks
                    // repeat before each yielded device.
                    if (ct.IsCancellationRequested)
                        yield.Break();

                    // Any address that is not IPv6 multicast takes the per-host path, including an
                    // IPv4 broadcast or unicast address. SendAllAsync expands it to the addresses
                    // sharing its first three octets and queries each one directly.
                    if (!address.IsIPv6Multicast) // IPv4
                    {
                        // Devices come out of SendAllAsync in the order their probes finish and
                        // are re-yielded unchanged from this outer stream.
                        await SendAllAsync(address, broadcastRequest, ct).ForEachAsync(async device =>
                        {
                            if (ct.IsCancellationRequested)
                                yield.Break();

                            await yield.ReturnAsync(device);
                        });

                        // Ends the producer here, so the multicast block below runs only for IPv6
                        // multicast addresses.
                        return;
                    }

                    // One socket sends the discovery datagram to the group and then receives every
                    // reply, because agents answer to the port the datagram came from. The using
                    // block also disposes the client, which ends any receive still pending after
                    // the last timeout.
                    using (var udpClient = new UdpClient(address.AddressFamily))
                    {
                        var groupEndPoint = new IPEndPoint(address, UDPPort);

                        udpClient.EnableBroadcast = true;

                        var requestBytes = broadcastRequest.ToBytes();
                        // Sent once. Replies from any number of agents in the group are then read
                        // from this same socket by ReceiveAllAsync.
                        await udpClient.SendAsync(requestBytes, requestBytes.Length, groupEndPoint);

                        // Wait response datagram
                        await ReceiveAllAsync(address, broadcastRequest, udpClient, ct).ForEachAsync(async device =>
                        {
                            if (ct.IsCancellationRequested)
                                yield.Break();

                            await yield.ReturnAsync(device).ConfigureAwait(false);
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is only logged; the stream ends normally with whatever was
                    // already yielded.
                    _logger.Information("Cancelling discovery on {IPAddress}", address);
                }
                catch (SocketException sex)
                {
                    // Socket failures are logged as a warning, and the consumer sees an ordinary
                    // end of the stream rather than an exception.
                    _logger.Warning(sex, "There's a problem with socket {IPAddress} port {Port}, we will just continue though", address, UDPPort);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and rethrown to whoever is enumerating the
                    // stream.
                    _logger.Error(ex, "Error when sending broadcast to this address {IPAddress} port {Port}", address, UDPPort);
                    throw ex;
                }
            });
        }

        private IAsyncEnumerable<NetworkDeviceInfo> SendAllAsync(IPAddress address, ISnmpMessage broadcastRequest, CancellationToken ct)
        {
            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                var allAddresses = GetAllAddresses(address);
                var tasks = new List<Task<NetworkDeviceInfo>>();
                // Calling GetModelNameAsync starts each probe right away, since it runs until its
                // first incomplete await. Up to 255 sockets can therefore be open at the same
                // moment.
                foreach (var hostAddress in allAddresses)
                {
                    if (ct.IsCancellationRequested)
                        yield.Break();

                    var task = GetModelNameAsync(hostAddress, broadcastRequest, ct);

                    tasks.Add(task);
                }

                // Removing each finished task is what lets this loop end. A failed probe returns
                // null instead of throwing, so awaiting completedTask does not break the loop.
                while (tasks.Any())
                {
                    if (ct.IsCancellationRequested)
                        yield.Break();

                    // WhenAny returns the first finished task itself, not its result; awaiting it
                    // next gives the NetworkDeviceInfo or null.
                    Task<NetworkDeviceInfo> completedTask = await Task.WhenAny(tasks);
                    NetworkDeviceInfo result = await completedTask;

                    // Only devices with a non-empty model name are yielded. Each follow-up lookup
                    // opens a new socket and runs a fresh discovery exchange with the device. Each
                    // can take up to about twice Timeout: one receive wait plus one Get wait.
                    // While they run, no other finished probe is taken.
                    if (result != null && !string.IsNullOrEmpty(result.ModelName))
                    {
                        // The stored IP string is parsed back into an address. On any failure
                        // IsWifiSupported gives false and the other two lookups give null, so a
                        // device can be yielded with only some fields filled.
                        result.IsWifiSupported = await IsWifiSupported(IPAddress.Parse(result.IPAddress), broadcastRequest, ct);
                        result.HostName = await GetHostName(IPAddress.Parse(result.IPAddress), broadcastRequest, ct);
                        result.SerialNumber = await GetSerialNumber(IPAddress.Parse(result.IPAddress), broadcastRequest, ct);

                        await yield.ReturnAsync(result);
                    }

                    tasks.Remove(completedTask);
                }
            });
        }

        /// <summary>
        /// Reads the replies to one multicast discovery datagram from the shared udpClient until
        /// ReceiveAsync returns its timeout sentinel. Each Report reply is answered with an
        /// authenticated model-name Get to its sender. A valid answer leads to the host name,
        /// serial number and Wi-Fi lookups before a NetworkDeviceInfo is yielded. Devices are
        /// handled one at a time, so a slow device delays reading the next datagram. The
        /// authenticated Get here goes through the blocking GetAsync, not GetOneAsync.
        /// </summary>
        private IAsyncEnumerable<NetworkDeviceInfo> ReceiveAllAsync(IPAddress address, ISnmpMessage broadcastRequest, UdpClient udpClient, CancellationToken ct)
        {
            return new AsyncEnumerable<NetworkDeviceInfo>(async yield =>
            {
                try
                {
                    // The loop has no exit of its own. It ends only through yield.Break(), on
                    // cancellation or on the sentinel.
                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                            yield.Break();

                        // The timeout applies to each datagram, so the loop keeps going while
                        // replies arrive closer together than Timeout. Example: with a Timeout of
                        // 3000, replies 2 s apart keep it running, and the first 3 s of silence
                        // ends it.
                        var receiveResult = await ReceiveAsync(address, udpClient, _snmpSettings.Timeout);

                        // Should ignore results from "UnusedPort"
                        if (receiveResult.RemoteEndPoint.Port == UnusedPort)
                            yield.Break();

                        var remoteIP = receiveResult.RemoteEndPoint.Address;
                        try
                        {
                            // Only the first message in the datagram is used. A buffer that fails
                            // to parse throws, and the catches below handle it for this datagram
                            // alone, so the loop goes on to the next one.
                            var responseMessage = MessageFactory.ParseMessages(receiveResult.Buffer, EmptyUserRegistry)[0];

                            // Replies of any type other than Report are skipped without a log
                            // entry.
                            if (responseMessage.TypeCode() == SnmpType.ReportPdu)
                            {
                                // Validate response, e.g. Hash, Encryption, etc.
                                var requestId = broadcastRequest.MessageId();
                                var responseId = responseMessage.MessageId();
                                // A report whose message ID differs from the discovery request's
                                // throws. The generic catch below logs it and moves on to the next
                                // datagram.
                                if (requestId != responseId)
                                {
                                    _logger.Error($"ReceiveAllAsync: {address}: Report - Invalid responseId({responseId}) != requestId({requestId})");
                                    throw new Exception("Invalid responseId");
                                }

                                var report = (ReportMessage)responseMessage;

                                // Request for model name
                                IList<Variable> getVariables = new List<Variable>
                                {
                                    new Variable(new ObjectIdentifier(OID_MODELNAME))
                                };

                                // Defaults that apply no authentication. They stay in effect when
                                // IsAuthenticationEnabled is false or Hash matches none of the
                                // names below.
                                IAuthenticationProvider authenticationProvider = DefaultAuthenticationProvider.Instance;
                                IPrivacyProvider privacyProvider = new DefaultPrivacyProvider(authenticationProvider);

                                // Hash is compared with string.Equals, which is exact and
                                // case-sensitive. Only lowercase md5, sha1, sha224, sha256, sha384
                                // or sha512 select a provider, so a value like SHA256 keeps the
                                // default. A null Hash with authentication on throws, and the
                                // catch below logs it.
                                if (_snmpSettings.IsAuthenticationEnabled)
                                {
                                    if (_snmpSettings.Hash.Equals("md5"))
                                    {
                                        // Each provider is keyed from AuthenticationPassword
                                        // wrapped in an OctetString. A wrong password is not
                                        // detected here; it only shows up later as a failed or
                                        // missing reply.
                                        authenticationProvider = new MD5AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                    else if (_snmpSettings.Hash.Equals("sha1"))
                                    {
                                        authenticationProvider = new SHA1AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                    else if (_snmpSettings.Hash.Equals("sha224"))
                                    {
                                        // SHA-224 uses the provider from Columbus.Models.SNMPv3;
                                        // the other hashes use library classes.
                                        authenticationProvider = new Columbus.Models.SNMPv3.SHA224AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                    else if (_snmpSettings.Hash.Equals("sha256"))
                                    {
                                        authenticationProvider = new SHA256AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                    else if (_snmpSettings.Hash.Equals("sha384"))
                                    {
                                        authenticationProvider = new SHA384AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                    else if (_snmpSettings.Hash.Equals("sha512"))
                                    {
                                        authenticationProvider = new SHA512AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                                    }
                                }

                                // The privacy provider wraps the authentication provider chosen
                                // above, so the hash must be selected first. If privacy is on but
                                // Encryption is neither lowercase des nor aes, the provider built
                                // earlier from DefaultAuthenticationProvider is kept.
                                if (_snmpSettings.IsPrivacyEnabled)
                                {
                                    if (_snmpSettings.Encryption.Equals("des"))
                                    {
                                        privacyProvider = new DESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                                    }
                                    else if (_snmpSettings.Encryption.Equals("aes"))
                                    {
                                        privacyProvider = new AESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                                    }
                                }
                                else
                                {
                                    // With privacy off, a DefaultPrivacyProvider over the chosen
                                    // authentication provider gives authentication without
                                    // encryption.
                                    privacyProvider = new DefaultPrivacyProvider(authenticationProvider);
                                }

                                // Authenticated and encrypted Get Request message
                                var authenticatedEncryptedGetRequestMessage = new GetRequestMessage(
                                    VersionCode.V3,
                                    Messenger.NextMessageId,
                                    Messenger.NextRequestId,
                                    new OctetString(_snmpSettings.Username),
                                    getVariables,
                                    privacyProvider,
                                    Messenger.MaxMessageSize,
                                    report);
                                // Stays null when GetAsync throws, including its final TimedOut
                                // SocketException. That leads to the "not responding" log below.
                                ISnmpMessage generalResetResponse = null;
                                try
                                {
                                    // Wait for response datagram
                                    generalResetResponse = GetAsync(authenticatedEncryptedGetRequestMessage, remoteIP, UDPPort, _snmpSettings.Timeout, 1);
                                }
                                catch (SocketException)
                                {
                                    // Socket is most likely closed when we have got all data we can - e.g. We are passed the end of the network range.
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error($"ReceiveAllAsync: {address}: GetAsync(General Reset) from {remoteIP}: {ex}");
                                }

                                if (generalResetResponse != null)
                                {
                                    // Validate response, e.g. Hash, Encryption, etc.
                                    var generalResetResponseTypeCode = generalResetResponse.TypeCode();
                                    // Each check from here on logs a specific reason when it fails
                                    // and then falls through to the next datagram.
                                    if (generalResetResponseTypeCode == SnmpType.ResponsePdu)
                                    {
                                        // Match response.request_id to request.request_id
                                        var generalResetRequestId = authenticatedEncryptedGetRequestMessage.MessageId();
                                        var generalResetResponseId = generalResetResponse.MessageId();
                                        if (generalResetResponseId == generalResetRequestId)
                                        {
                                            var generalResetErrorStatus = generalResetResponse.Pdu().ErrorStatus.ToInt32();
                                            // An error status of 0 is the SNMP noError value; any
                                            // other status is logged and no device is yielded.
                                            if (generalResetErrorStatus == 0)
                                            {
                                                // Joins the text of every returned variable with ",
                                                // " and writes n/a for a null value. With the single
                                                // OID requested this is normally one value; for
                                                // example, one variable whose text is ABC gives ABC.
                                                var modelName = new StringBuilder();
                                                var variables = generalResetResponse.Pdu().Variables;
                                                for (var i = 0; i < variables.Count; i++)
                                                {
                                                    if (i != 0)
                                                        modelName.Append(", ");
                                                    var data = variables[i].Data;
                                                    if (data != null)
                                                        modelName.Append(data);
                                                    else
                                                        modelName.Append("n/a");
                                                }
                                                _logger.Information($"Discover {address} - Found {remoteIP} (General Reset: {modelName})");

                                                var modelNameResult = modelName.ToString();

                                                // Empty only when there are no variables or the
                                                // single value's text is empty. The throw is caught
                                                // and logged below, and nothing is yielded for this
                                                // device.
                                                if (string.IsNullOrEmpty(modelNameResult))
                                                    throw new Exception("No model name");

                                                // Each of these three lookups opens its own socket
                                                // and resends the discovery datagram to remoteIP, so
                                                // they do not read from udpClient. They run one
                                                // after another, each bounded by about twice
                                                // Timeout.
                                                var hostName = await GetHostName(remoteIP, broadcastRequest, ct);
                                                var serialNumber = await GetSerialNumber(remoteIP, broadcastRequest, ct);
                                                var isWifiSupported = await IsWifiSupported(remoteIP, broadcastRequest, ct);

                                                await yield.ReturnAsync(new NetworkDeviceInfo { IPAddress = remoteIP.ToString(), ModelName = modelNameResult, HostName = hostName, SerialNumber = serialNumber, IsWifiSupported = isWifiSupported });

                                                // Skips the error logs below and moves straight to
                                                // the next datagram once a device has been yielded.
                                                continue;
                                            }

                                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Error status: {generalResetErrorStatus}");
                                        }
                                        else
                                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Invalid responseId({generalResetResponseId}) != requestId({generalResetRequestId})");
                                    }
                                    else
                                        _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Response Type Code: {generalResetResponseTypeCode}");
                                }
                                else
                                    _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Device is not responding");
                            }
                        }
                        catch (SocketException)
                        {
                            // Likely an invalid response which we can ignore
                        }
                        catch (ArgumentException)
                        {
                            // Likely an invalid discovery response.
                        }
                        catch (Exception ex)
                        {
                            // Any other failure while handling one datagram is logged here,
                            // including the thrown ID and model-name checks, and the loop
                            // continues.
                            _logger.Error($"ReceiveAllAsync: {address}: Processing General Reset from {remoteIP}: {ex}");
                        }
                    }
                }
                catch (AsyncEnumerationCanceledException)
                {

                }
                catch (Exception ex)
                {
                    // Failures outside the per-datagram handling end the stream after being logged
                    // instead of reaching the consumer. One example is a non-socket exception
                    // rethrown by ReceiveAsync.
                    _logger.Error(ex, "Error on receiving all results on address {IPAddress}", address);
                }
            });
        }

        /// <summary>
        /// Handles the single reply for one probed host. It waits for the Report to the discovery
        /// datagram on udpClient, sends the authenticated model-name Get to the replying IP through
        /// GetOneAsync, and returns a NetworkDeviceInfo holding only the IP and model name. It
        /// returns null on cancellation, on timeout, on a non-Report reply, on any failed check and
        /// on every caught exception; SendAllAsync treats null as "no device here".
        /// </summary>
        private async Task<NetworkDeviceInfo> ReceiveOneAsync(IPAddress address, ISnmpMessage broadcastRequest, UdpClient udpClient, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return null;

            try
            {
                // Only one datagram is read. If nothing arrives within Timeout, ReceiveAsync
                // returns the sentinel and this method returns null without retrying.
                var receiveResult = await ReceiveAsync(address, udpClient, _snmpSettings.Timeout);
                // Should ignore results from "UnusedPort"
                if (receiveResult.RemoteEndPoint.Port == UnusedPort)
                    return null;

                var remoteIP = receiveResult.RemoteEndPoint.Address;
                // Parse errors on this buffer go to the catches at the end, which give null.
                var responseMessage = MessageFactory.ParseMessages(receiveResult.Buffer, EmptyUserRegistry)[0];

                if (responseMessage.TypeCode() == SnmpType.ReportPdu)
                {
                    // Validate response, e.g. Hash, Encryption, etc.
                    var requestId = broadcastRequest.MessageId();
                    var responseId = responseMessage.MessageId();
                    // A mismatched report ID throws; the last catch logs it, and the method
                    // returns null.
                    if (requestId != responseId)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: Report - Invalid responseId({responseId}) != requestId({requestId})");
                        throw new Exception("Invalid responseId");
                    }

                    var report = (ReportMessage)responseMessage;

                    // Request for model name
                    IList<Variable> getVariables = new List<Variable>
                    {
                            new Variable(new ObjectIdentifier(OID_MODELNAME))
                    };

                    // Same provider selection as in ReceiveAllAsync: exact lowercase names only,
                    // with the defaults kept for anything else.
                    IAuthenticationProvider authenticationProvider = DefaultAuthenticationProvider.Instance;
                    IPrivacyProvider privacyProvider = new DefaultPrivacyProvider(authenticationProvider);

                    if (_snmpSettings.IsAuthenticationEnabled)
                    {
                        if (_snmpSettings.Hash.Equals("md5"))
                        {
                            authenticationProvider = new MD5AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha1"))
                        {
                            authenticationProvider = new SHA1AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha224"))
                        {
                            authenticationProvider = new Columbus.Models.SNMPv3.SHA224AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha256"))
                        {
                            authenticationProvider = new SHA256AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha384"))
                        {
                            authenticationProvider = new SHA384AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha512"))
                        {
                            authenticationProvider = new SHA512AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                    }

                    if (_snmpSettings.IsPrivacyEnabled)
                    {
                        if (_snmpSettings.Encryption.Equals("des"))
                        {
                            privacyProvider = new DESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                        else if (_snmpSettings.Encryption.Equals("aes"))
                        {
                            privacyProvider = new AESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                    }
                    else
                    {
                        privacyProvider = new DefaultPrivacyProvider(authenticationProvider);
                    }

                    // Authenticated and encrypted Get Request message
                    var generalResetRequest = new GetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(_snmpSettings.Username),
                        getVariables,
                        privacyProvider,
                        Messenger.MaxMessageSize,
                        report);
                    // Left null when GetOneAsync throws. The method then logs "not responding" and
                    // returns null.
                    ISnmpMessage generalResetResponse = null;
                    try
                    {
                        // Wait for response datagram
                        generalResetResponse = await GetOneAsync(generalResetRequest, remoteIP, UDPPort, _snmpSettings.Timeout, 1).ConfigureAwait(false);
                    }
                    catch (SocketException)
                    {
                        // Socket is most likely closed when we have got all data we can - e.g. We are passed the end of the network range.
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: GetAsync(General Reset) from {remoteIP}: {ex}");
                    }

                    if (generalResetResponse != null)
                    {
                        // Validate response, e.g. Hash, Encryption, etc.
                        var generalResetResponseTypeCode = generalResetResponse.TypeCode();
                        if (generalResetResponseTypeCode == SnmpType.ResponsePdu)
                        {
                            // Match response.request_id to request.request_id
                            var generalResetRequestId = generalResetRequest.MessageId();
                            var generalResetResponseId = generalResetResponse.MessageId();
                            if (generalResetResponseId == generalResetRequestId)
                            {
                                var generalResetErrorStatus = generalResetResponse.Pdu().ErrorStatus.ToInt32();
                                // Only a noError reply produces a device; any other status is
                                // logged and the method returns null.
                                if (generalResetErrorStatus == 0)
                                {
                                    var modelName = new StringBuilder();
                                    var variables = generalResetResponse.Pdu().Variables;
                                    // Joins the text of every variable with ", " and uses n/a for
                                    // a null value, as in ReceiveAllAsync.
                                    for (var i = 0; i < variables.Count; i++)
                                    {
                                        if (i != 0)
                                            modelName.Append(", ");
                                        var data = variables[i].Data;
                                        if (data != null)
                                            modelName.Append(data);
                                        else
                                            modelName.Append("n/a");
                                    }
                                    _logger.Information($"Discover {address} - Found {remoteIP} (General Reset: {modelName})");

                                    var modelNameResult = modelName.ToString();

                                    // An empty name throws; the last catch logs it and null is
                                    // returned.
                                    if (string.IsNullOrEmpty(modelNameResult))
                                        throw new Exception("No model name");

                                    // HostName, SerialNumber and IsWifiSupported are left unset
                                    // here; SendAllAsync fills them in afterwards.
                                    return new NetworkDeviceInfo { IPAddress = remoteIP.ToString(), ModelName = modelNameResult };
                                }

                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Error status: {generalResetErrorStatus}");
                            }
                            else
                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Invalid responseId({generalResetResponseId}) != requestId({generalResetRequestId})");
                        }
                        else
                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Response Type Code: {generalResetResponseTypeCode}");
                    }
                    else
                        _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Device is not responding");
                }
            }
            catch (SocketException)
            {
                // Likely an invalid response which we can ignore
            }
            catch (ArgumentException)
            {
                // Likely an invalid discovery response.
            }
            catch (Exception ex)
            {
                _logger.Error($"ReceiveAllAsync: {address}: Processing General Reset: {ex}");
            }

            // Reached by every path that did not return a device, including non-Report replies,
            // which log nothing.
            return null;
        }

        /// <summary>
        /// Runs the same exchange as ReceiveOneAsync but asks for OID_WIFISUPPORTED and returns a
        /// bool. The result is true when the reply's joined text is anything other than
        /// NoSuchInstance, compared ignoring case; it is false for that value and on every failure
        /// path. Example: a variable whose text is 1 gives true, and a NoSuchInstance value gives
        /// false. A timeout also gives false, so false alone does not tell a device without the OID
        /// apart from one that did not answer.
        /// </summary>
        private async Task<bool> ReceiveWifiSupportedAsync(IPAddress address, ISnmpMessage broadcastRequest, UdpClient udpClient, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return false;

            try
            {
                // On timeout, ReceiveAsync returns the sentinel endpoint and this method returns
                // false.
                var receiveResult = await ReceiveAsync(address, udpClient, _snmpSettings.Timeout);
                // Should ignore results from "UnusedPort"
                if (receiveResult.RemoteEndPoint.Port == UnusedPort)
                    return false;

                var remoteIP = receiveResult.RemoteEndPoint.Address;
                var responseMessage = MessageFactory.ParseMessages(receiveResult.Buffer, EmptyUserRegistry)[0];

                if (responseMessage.TypeCode() == SnmpType.ReportPdu)
                {
                    // Validate response, e.g. Hash, Encryption, etc.
                    var requestId = broadcastRequest.MessageId();
                    var responseId = responseMessage.MessageId();
                    // A mismatched report ID throws and ends up in the last catch, which leads to
                    // false.
                    if (requestId != responseId)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: Report - Invalid responseId({responseId}) != requestId({requestId})");
                        throw new Exception("Invalid responseId");
                    }

                    var report = (ReportMessage)responseMessage;

                    // Request for wifi support
                    IList<Variable> getVariables = new List<Variable>
                    {
                            new Variable(new ObjectIdentifier(OID_WIFISUPPORTED))
                    };

                    // Authentication and privacy are chosen exactly as in ReceiveOneAsync.
                    IAuthenticationProvider authenticationProvider = DefaultAuthenticationProvider.Instance;
                    IPrivacyProvider privacyProvider = new DefaultPrivacyProvider(authenticationProvider);

                    if (_snmpSettings.IsAuthenticationEnabled)
                    {
                        if (_snmpSettings.Hash.Equals("md5"))
                        {
                            authenticationProvider = new MD5AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha1"))
                        {
                            authenticationProvider = new SHA1AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha224"))
                        {
                            authenticationProvider = new Columbus.Models.SNMPv3.SHA224AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha256"))
                        {
                            authenticationProvider = new SHA256AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha384"))
                        {
                            authenticationProvider = new SHA384AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha512"))
                        {
                            authenticationProvider = new SHA512AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                    }

                    if (_snmpSettings.IsPrivacyEnabled)
                    {
                        if (_snmpSettings.Encryption.Equals("des"))
                        {
                            privacyProvider = new DESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                        else if (_snmpSettings.Encryption.Equals("aes"))
                        {
                            privacyProvider = new AESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                    }
                    else
                    {
                        privacyProvider = new DefaultPrivacyProvider(authenticationProvider);
                    }

                    // Authenticated and encrypted Get Request message
                    var generalResetRequest = new GetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(_snmpSettings.Username),
                        getVariables,
                        privacyProvider,
                        Messenger.MaxMessageSize,
                        report);
                    ISnmpMessage generalResetResponse = null;
                    try
                    {
                        // Wait for response datagram
                        generalResetResponse = await GetOneAsync(generalResetRequest, remoteIP, UDPPort, _snmpSettings.Timeout, 1).ConfigureAwait(false);
                    }
                    catch (SocketException)
                    {
                        // Socket is most likely closed when we have got all data we can - e.g. We are passed the end of the network range.
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: GetAsync(General Reset) from {remoteIP}: {ex}");
                    }

                    // A null response means GetOneAsync threw; the method logs "not responding"
                    // and returns false.
                    if (generalResetResponse != null)
                    {
                        // Validate response, e.g. Hash, Encryption, etc.
                        var generalResetResponseTypeCode = generalResetResponse.TypeCode();
                        if (generalResetResponseTypeCode == SnmpType.ResponsePdu)
                        {
                            // Match response.request_id to request.request_id
                            var generalResetRequestId = generalResetRequest.MessageId();
                            var generalResetResponseId = generalResetResponse.MessageId();
                            if (generalResetResponseId == generalResetRequestId)
                            {
                                var generalResetErrorStatus = generalResetResponse.Pdu().ErrorStatus.ToInt32();
                                // A non-zero error status counts as "not supported" because the
                                // method falls through to false.
                                if (generalResetErrorStatus == 0)
                                {
                                    // The comparison below is made on the whole joined string.
                                    // With more than one variable, the text contains ", " and
                                    // would not equal NoSuchInstance.
                                    var wifiSupported = new StringBuilder();
                                    var variables = generalResetResponse.Pdu().Variables;
                                    for (var i = 0; i < variables.Count; i++)
                                    {
                                        if (i != 0)
                                            wifiSupported.Append(", ");
                                        var data = variables[i].Data;
                                        if (data != null)
                                            wifiSupported.Append(data);
                                        else
                                            wifiSupported.Append("n/a");
                                    }
                                    _logger.Information($"Discover {address} - Found {remoteIP} (General Reset: {wifiSupported})");

                                    // CurrentCultureIgnoreCase makes, for example, nosuchinstance
                                    // count the same as NoSuchInstance.
                                    return !(wifiSupported.ToString().Equals("NoSuchInstance", StringComparison.CurrentCultureIgnoreCase));
                                }

                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Error status: {generalResetErrorStatus}");
                            }
                            else
                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Invalid responseId({generalResetResponseId}) != requestId({generalResetRequestId})");
                        }
                        else
                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Response Type Code: {generalResetResponseTypeCode}");
                    }
                    else
                        _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Device is not responding");
                }
            }
            catch (SocketException)
            {
                // Likely an invalid response which we can ignore
            }
            catch (ArgumentException)
            {
                // Likely an invalid discovery response.
            }
            catch (Exception ex)
            {
                _logger.Error($"ReceiveAllAsync: {address}: Processing General Reset: {ex}");
            }

            // Every failure path, logged or not, ends here with false.
            return false;
        }

        /// <summary>
        /// Runs the same exchange with OID_HOSTNAME and returns the joined reply text. It returns
        /// null on cancellation, timeout, a non-Report reply, any failed check or any caught
        /// exception. An empty text throws and is logged, so that case also ends in null.
        /// </summary>
        private async Task<string> ReceiveHostNameAsync(IPAddress address, ISnmpMessage broadcastRequest, UdpClient udpClient, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return null;

            try
            {
                // Timeout bounds the wait for the Report; the sentinel result leads to null.
                var receiveResult = await ReceiveAsync(address, udpClient, _snmpSettings.Timeout);
                // Should ignore results from "UnusedPort"
                if (receiveResult.RemoteEndPoint.Port == UnusedPort)
                    return null;

                var remoteIP = receiveResult.RemoteEndPoint.Address;
                var responseMessage = MessageFactory.ParseMessages(receiveResult.Buffer, EmptyUserRegistry)[0];

                if (responseMessage.TypeCode() == SnmpType.ReportPdu)
                {
                    // Validate response, e.g. Hash, Encryption, etc.
                    var requestId = broadcastRequest.MessageId();
                    var responseId = responseMessage.MessageId();
                    // A report that does not echo broadcastRequest's message ID throws and is
                    // handled by the last catch.
                    if (requestId != responseId)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: Report - Invalid responseId({responseId}) != requestId({requestId})");
                        throw new Exception("Invalid responseId");
                    }

                    var report = (ReportMessage)responseMessage;

                    // Request for host name
                    IList<Variable> getVariables = new List<Variable>
                    {
                            new Variable(new ObjectIdentifier(OID_HOSTNAME))
                    };

                    // Authentication and privacy are chosen exactly as in ReceiveOneAsync.
                    IAuthenticationProvider authenticationProvider = DefaultAuthenticationProvider.Instance;
                    IPrivacyProvider privacyProvider = new DefaultPrivacyProvider(authenticationProvider);

                    if (_snmpSettings.IsAuthenticationEnabled)
                    {
                        if (_snmpSettings.Hash.Equals("md5"))
                        {
                            authenticationProvider = new MD5AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha1"))
                        {
                            authenticationProvider = new SHA1AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha224"))
                        {
                            authenticationProvider = new Columbus.Models.SNMPv3.SHA224AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha256"))
                        {
                            authenticationProvider = new SHA256AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha384"))
                        {
                            authenticationProvider = new SHA384AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha512"))
                        {
                            authenticationProvider = new SHA512AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                    }

                    if (_snmpSettings.IsPrivacyEnabled)
                    {
                        if (_snmpSettings.Encryption.Equals("des"))
                        {
                            privacyProvider = new DESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                        else if (_snmpSettings.Encryption.Equals("aes"))
                        {
                            privacyProvider = new AESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                    }
                    else
                    {
                        privacyProvider = new DefaultPrivacyProvider(authenticationProvider);
                    }

                    // Authenticated and encrypted Get Request message
                    var generalResetRequest = new GetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(_snmpSettings.Username),
                        getVariables,
                        privacyProvider,
                        Messenger.MaxMessageSize,
                        report);
                    ISnmpMessage generalResetResponse = null;
                    try
                    {
                        // Wait for response datagram
                        generalResetResponse = await GetOneAsync(generalResetRequest, remoteIP, UDPPort, _snmpSettings.Timeout, 1).ConfigureAwait(false);
                    }
                    catch (SocketException)
                    {
                        // Socket is most likely closed when we have got all data we can - e.g. We are passed the end of the network range.
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: GetAsync(General Reset) from {remoteIP}: {ex}");
                    }

                    // A null response means GetOneAsync threw; the method logs "not responding"
                    // and returns null.
                    if (generalResetResponse != null)
                    {
                        // Validate response, e.g. Hash, Encryption, etc.
                        var generalResetResponseTypeCode = generalResetResponse.TypeCode();
                        if (generalResetResponseTypeCode == SnmpType.ResponsePdu)
                        {
                            // Match response.request_id to request.request_id
                            var generalResetRequestId = generalResetRequest.MessageId();
                            var generalResetResponseId = generalResetResponse.MessageId();
                            if (generalResetResponseId == generalResetRequestId)
                            {
                                var generalResetErrorStatus = generalResetResponse.Pdu().ErrorStatus.ToInt32();
                                // Only a noError reply returns a host name.
                                if (generalResetErrorStatus == 0)
                                {
                                    // Multiple variables would be joined with ", " and null values
                                    // written as n/a.
                                    var hostNameResult = new StringBuilder();
                                    var variables = generalResetResponse.Pdu().Variables;
                                    for (var i = 0; i < variables.Count; i++)
                                    {
                                        if (i != 0)
                                            hostNameResult.Append(", ");
                                        var data = variables[i].Data;
                                        if (data != null)
                                            hostNameResult.Append(data);
                                        else
                                            hostNameResult.Append("n/a");
                                    }
                                    _logger.Information($"Discover {address} - Found {remoteIP} (General Reset: {hostNameResult})");

                                    var hostName = hostNameResult.ToString();

                                    // The throw is caught by the generic catch at the end, so the
                                    // caller gets null and a log entry.
                                    if (string.IsNullOrEmpty(hostName))
                                        throw new Exception("No host name");

                                    return hostName;
                                }

                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Error status: {generalResetErrorStatus}");
                            }
                            else
                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Invalid responseId({generalResetResponseId}) != requestId({generalResetRequestId})");
                        }
                        else
                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Response Type Code: {generalResetResponseTypeCode}");
                    }
                    else
                        _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Device is not responding");
                }
            }
            catch (SocketException)
            {
                // Likely an invalid response which we can ignore
            }
            catch (ArgumentException)
            {
                // Likely an invalid discovery response.
            }
            catch (Exception ex)
            {
                _logger.Error($"ReceiveAllAsync: {address}: Processing General Reset: {ex}");
            }

            // Every path that did not return a name ends here.
            return null;
        }

        /// <summary>
        /// Runs the same exchange with OID_SERIALNUMBER and returns the joined reply text, or null
        /// on cancellation, timeout, a non-Report reply, any failed check or any caught exception.
        /// An empty text also throws and ends in null.
        /// </summary>
        private async Task<string> ReceiveSerialNumberAsync(IPAddress address, ISnmpMessage broadcastRequest, UdpClient udpClient, CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return null;

            try
            {
                // Timeout bounds the wait for the Report; the sentinel result leads to null.
                var receiveResult = await ReceiveAsync(address, udpClient, _snmpSettings.Timeout);
                // Should ignore results from "UnusedPort"
                if (receiveResult.RemoteEndPoint.Port == UnusedPort)
                    return null;

                var remoteIP = receiveResult.RemoteEndPoint.Address;
                var responseMessage = MessageFactory.ParseMessages(receiveResult.Buffer, EmptyUserRegistry)[0];

                if (responseMessage.TypeCode() == SnmpType.ReportPdu)
                {
                    // Validate response, e.g. Hash, Encryption, etc.
                    var requestId = broadcastRequest.MessageId();
                    var responseId = responseMessage.MessageId();
                    // A report that does not echo broadcastRequest's message ID throws and is
                    // handled by the last catch.
                    if (requestId != responseId)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: Report - Invalid responseId({responseId}) != requestId({requestId})");
                        throw new Exception("Invalid responseId");
                    }

                    var report = (ReportMessage)responseMessage;

                    // Request for serial number
                    IList<Variable> getVariables = new List<Variable>
                    {
                            new Variable(new ObjectIdentifier(OID_SERIALNUMBER))
                    };

                    // Authentication and privacy are chosen exactly as in ReceiveOneAsync.
                    IAuthenticationProvider authenticationProvider = DefaultAuthenticationProvider.Instance;
                    IPrivacyProvider privacyProvider = new DefaultPrivacyProvider(authenticationProvider);

                    if (_snmpSettings.IsAuthenticationEnabled)
                    {
                        if (_snmpSettings.Hash.Equals("md5"))
                        {
                            authenticationProvider = new MD5AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha1"))
                        {
                            authenticationProvider = new SHA1AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha224"))
                        {
                            authenticationProvider = new Columbus.Models.SNMPv3.SHA224AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha256"))
                        {
                            authenticationProvider = new SHA256AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha384"))
                        {
                            authenticationProvider = new SHA384AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                        else if (_snmpSettings.Hash.Equals("sha512"))
                        {
                            authenticationProvider = new SHA512AuthenticationProvider(new OctetString(_snmpSettings.AuthenticationPassword));
                        }
                    }

                    if (_snmpSettings.IsPrivacyEnabled)
                    {
                        if (_snmpSettings.Encryption.Equals("des"))
                        {
                            privacyProvider = new DESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                        else if (_snmpSettings.Encryption.Equals("aes"))
                        {
                            privacyProvider = new AESPrivacyProvider(new OctetString(_snmpSettings.PrivacyPassword), authenticationProvider);
                        }
                    }
                    else
                    {
                        privacyProvider = new DefaultPrivacyProvider(authenticationProvider);
                    }

                    // Authenticated and encrypted Get Request message
                    var generalResetRequest = new GetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(_snmpSettings.Username),
                        getVariables,
                        privacyProvider,
                        Messenger.MaxMessageSize,
                        report);
                    ISnmpMessage generalResetResponse = null;
                    try
                    {
                        // Wait for response datagram
                        generalResetResponse = await GetOneAsync(generalResetRequest, remoteIP, UDPPort, _snmpSettings.Timeout, 1).ConfigureAwait(false);
                    }
                    catch (SocketException)
                    {
                        // Socket is most likely closed when we have got all data we can - e.g. We are passed the end of the network range.
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"ReceiveAllAsync: {address}: GetAsync(General Reset) from {remoteIP}: {ex}");
                    }

                    // A null response means GetOneAsync threw; the method logs "not responding"
                    // and returns null.
                    if (generalResetResponse != null)
                    {
                        // Validate response, e.g. Hash, Encryption, etc.
                        var generalResetResponseTypeCode = generalResetResponse.TypeCode();
                        if (generalResetResponseTypeCode == SnmpType.ResponsePdu)
                        {
                            // Match response.request_id to request.request_id
                            var generalResetRequestId = generalResetRequest.MessageId();
                            var generalResetResponseId = generalResetResponse.MessageId();
                            if (generalResetResponseId == generalResetRequestId)
                            {
                                var generalResetErrorStatus = generalResetResponse.Pdu().ErrorStatus.ToInt32();
                                // Only a noError reply returns a serial number.
                                if (generalResetErrorStatus == 0)
                                {
                                    // Multiple variables would be joined with ", " and null values
                                    // written as n/a.
                                    var serialNumber = new StringBuilder();
                                    var variables = generalResetResponse.Pdu().Variables;
                                    for (var i = 0; i < variables.Count; i++)
                                    {
                                        if (i != 0)
                                            serialNumber.Append(", ");
                                        var data = variables[i].Data;
                                        if (data != null)
                                            serialNumber.Append(data);
                                        else
                                            serialNumber.Append("n/a");
                                    }
                                    _logger.Information($"Discover {address} - Found {remoteIP} (General Reset: {serialNumber})");

                                    var serialNumberResult = serialNumber.ToString();

                                    // The throw is caught by the generic catch at the end, so the
                                    // caller gets null and a log entry.
                                    if (string.IsNullOrEmpty(serialNumberResult))
                                        throw new Exception("No host name");

                                    return serialNumberResult;
                                }

                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Error status: {generalResetErrorStatus}");
                            }
                            else
                                _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Invalid responseId({generalResetResponseId}) != requestId({generalResetRequestId})");
                        }
                        else
                            _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Response Type Code: {generalResetResponseTypeCode}");
                    }
                    else
                        _logger.Error($"ReceiveAllAsync: {address}: General Reset {remoteIP} - Device is not responding");
                }
            }
            catch (SocketException)
            {
                // Likely an invalid response which we can ignore
            }
            catch (ArgumentException)
            {
                // Likely an invalid discovery response.
            }
            catch (Exception ex)
            {
                _logger.Error($"ReceiveAllAsync: {address}: Processing General Reset: {ex}");
            }

            // Every path that did not return a serial number ends here.
            return null;
        }

        /// <summary>
        /// Waits at most millisecondsTimeout for one datagram on udpClient. When the wait runs out,
        /// or a SocketException occurs, it returns a fake result from loopback port UnusedPort with
        /// a one-byte buffer, which every caller checks for. Other exceptions are logged and
        /// rethrown. The receive started here keeps running after a timeout until the client is
        /// disposed, which happens in the callers' using blocks.
        /// </summary>
        private async Task<UdpReceiveResult> ReceiveAsync(IPAddress address, UdpClient udpClient, int millisecondsTimeout)
        {
            try
            {
                var receiveTask = udpClient.ReceiveAsync();
                // Task.WhenAny returns whichever task finished first. Comparing it with receiveTask tells
                // a real receive apart from the delay expiring.
                if (receiveTask == await Task.WhenAny(receiveTask, Task.Delay(millisecondsTimeout)))
                {
                    // Awaiting the finished task yields the datagram, or rethrows its error into
                    // the catches below.
                    return await receiveTask;
                }
            }
            catch (SocketException)
            {

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on receiving UDP Receive result on address {IPAddress}", address);
                throw ex;
            }

            return new UdpReceiveResult(new byte[1], new IPEndPoint(IPAddress.Loopback, UnusedPort));
        }

        // Copied from Messenger.cs - Modified to timeout in a shorter period rather than operator.InfiniteTimeOut
        internal static ISnmpMessage GetAsync(ISnmpMessage request, IPAddress address, int port, int millisecondsTimeout, int retry)
        {
            // Synchronous despite its name: each attempt blocks in GetResponse for up to
            // millisecondsTimeout on a fresh socket. Because it is a do-while, it runs at least
            // once; retry of 1 or less means one attempt, and retry 3 means three. Timeouts,
            // disposed sockets, cancellation, and socket errors OperationAborted or TimedOut count
            // as failed attempts, while other socket errors are rethrown. When every attempt fails
            // it throws a SocketException with TimedOut.
            var receiver = new IPEndPoint(address, port);
            do
            {
                try
                {
                    // Each attempt gets a socket from receiver.GetSocket, disposed when the attempt ends.
                    using var socket = receiver.GetSocket();
                    // The response is returned as soon as one attempt succeeds; the remaining
                    // retries are not used.
                    return request.GetResponse(millisecondsTimeout, receiver, socket);
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (OperationCanceledException)
                {
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode != SocketError.OperationAborted && ex.SocketErrorCode != SocketError.TimedOut)
                    {
                        throw;
                    }
                }
                // Every failed attempt reaches this point, and the loop stops once retry is no
                // longer positive.
                --retry;
            }
            while (retry > 0);
            // Callers catch this as "device not responding" and leave their response null.
            throw new SocketException((int)SocketError.TimedOut);
        }

        // Copied from Messenger.cs - Modified to timeout in a shorter period rather than operator.InfiniteTimeOut
        internal async static Task<ISnmpMessage> GetOneAsync(ISnmpMessage request, IPAddress address, int port, int millisecondsTimeout, int retry)
        {
            // Asynchronous form of GetAsync, with the same retry count and the same final TimedOut
            // SocketException. Each attempt starts GetResponseAsync on a fresh socket and races it
            // against a delay of millisecondsTimeout. If the delay wins, leaving the using block
            // disposes the socket and the attempt counts as failed, just like a timeout.
            var receiver = new IPEndPoint(address, port);
            do
            {
                try
                {
                    using var socket = receiver.GetSocket();
                    var requestTask = request.GetResponseAsync(receiver, socket);
                    // WhenAny returns whichever task finished first. Only when that is requestTask
                    // is the response awaited, which also sends any error it carries into the
                    // catches below.
                    if (requestTask == await Task.WhenAny(requestTask, Task.Delay(millisecondsTimeout)))
                    {
                        return await requestTask;
                    }
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (OperationCanceledException)
                {
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode != SocketError.OperationAborted && ex.SocketErrorCode != SocketError.TimedOut)
                    {
                        throw;
                    }
                }

                --retry;
            }
            while (retry > 0);

            // Reached after the last failed attempt, whether it failed by timeout or by a
            // tolerated error.
            throw new SocketException((int)SocketError.TimedOut);
        }

        /// <summary>
        /// Sends broadcastRequest to address on port 161 from a new UdpClient and lets
        /// ReceiveOneAsync read the reply on that same client, so the Report arrives on the port it
        /// was sent from. Every exception is caught and logged or ignored, so the task ends with
        /// null instead of an exception. SendAllAsync relies on this when it awaits finished
        /// probes.
        /// </summary>
        private async Task<NetworkDeviceInfo> GetModelNameAsync(IPAddress address, ISnmpMessage broadcastRequest, CancellationToken ct)
        {
            try
            {
                // another UDP client to broadcast
                using (var client = new UdpClient(address.AddressFamily))
                {
                    var remoteEndPoint = new IPEndPoint(address, UDPPort);
                    // when you reuse the same socket to send broadcast for multiple times
                    // e.g. broadcasting on both 192.168.12.255:161 and 10.0.0.255:161, socket IOException would be raised.
                    client.EnableBroadcast = true;

                    // The same broadcastRequest bytes go to every host, so every Report is checked
                    // against the one message ID.
                    var requestBytes = broadcastRequest.ToBytes();
                    await client.SendAsync(requestBytes, requestBytes.Length, remoteEndPoint);

                    // Wait response datagram
                    return await ReceiveOneAsync(address, broadcastRequest, client, ct);
                }
            }
            catch (SocketException)
            {
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception ex)
            {
                // Socket and SNMP timeout errors above are expected for empty addresses and are
                // dropped silently; anything else is logged before returning null.
                _logger.Error(ex, $"Error on retrieving model name of address {address}");
            }

            return null;
        }

        /// <summary>
        /// Same send-and-receive pattern as GetModelNameAsync, ending in ReceiveWifiSupportedAsync.
        /// Any caught exception gives false, the same value as "not supported".
        /// </summary>
        private async Task<bool> IsWifiSupported(IPAddress address, ISnmpMessage broadcastRequest, CancellationToken ct)
        {
            try
            {
                // another UDP client to broadcast
                using (var client = new UdpClient(address.AddressFamily))
                {
                    var remoteEndPoint = new IPEndPoint(address, UDPPort);
                    // when you reuse the same socket to send broadcast for multiple times
                    // e.g. broadcasting on both 192.168.12.255:161 and 10.0.0.255:161, socket IOException would be raised.
                    client.EnableBroadcast = true;

                    var requestBytes = broadcastRequest.ToBytes();
                    // The discovery datagram is sent again to this one device, so the agent
                    // answers with a new Report before the Wi-Fi Get.
                    await client.SendAsync(requestBytes, requestBytes.Length, remoteEndPoint);

                    // Wait response datagram
                    return await ReceiveWifiSupportedAsync(address, broadcastRequest, client, ct);
                }
            }
            catch (SocketException)
            {
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error on checking wifi support on address {address}");
            }

            // Reached only through a caught exception.
            return false;
        }

        /// <summary>
        /// Same send-and-receive pattern as GetModelNameAsync, ending in ReceiveHostNameAsync. Any
        /// caught exception gives null.
        /// </summary>
        private async Task<string> GetHostName(IPAddress address, ISnmpMessage broadcastRequest, CancellationToken ct)
        {
            try
            {
                // another UDP client to broadcast
                using (var client = new UdpClient(address.AddressFamily))
                {
                    var remoteEndPoint = new IPEndPoint(address, UDPPort);
                    // when you reuse the same socket to send broadcast for multiple times
                    // e.g. broadcasting on both 192.168.12.255:161 and 10.0.0.255:161, socket IOException would be raised.
                    client.EnableBroadcast = true;

                    var requestBytes = broadcastRequest.ToBytes();
                    // The discovery datagram is sent again to this one device, so the agent
                    // answers with a new Report before the host-name Get.
                    await client.SendAsync(requestBytes, requestBytes.Length, remoteEndPoint);

                    // Wait response datagram
                    return await ReceiveHostNameAsync(address, broadcastRequest, client, ct);
                }
            }
            catch (SocketException)
            {
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error on checking wifi support on address {address}");
            }

            // A null result leaves HostName unset on the device the callers yield.
            return null;
        }

        /// <summary>
        /// Same send-and-receive pattern as GetModelNameAsync, ending in ReceiveSerialNumberAsync.
        /// Any caught exception gives null.
        /// </summary>
        private async Task<string> GetSerialNumber(IPAddress address, ISnmpMessage broadcastRequest, CancellationToken ct)
        {
            try
            {
                // another UDP client to broadcast
                using (var client = new UdpClient(address.AddressFamily))
                {
                    var remoteEndPoint = new IPEndPoint(address, UDPPort);
                    // when you reuse the same socket to send broadcast for multiple times
                    // e.g. broadcasting on both 192.168.12.255:161 and 10.0.0.255:161, socket IOException would be raised.
                    client.EnableBroadcast = true;

                    var requestBytes = broadcastRequest.ToBytes();
                    // The discovery datagram is sent again to this one device, so the agent
                    // answers with a new Report before the serial-number Get.
                    await client.SendAsync(requestBytes, requestBytes.Length, remoteEndPoint);

                    // Wait response datagram
                    return await ReceiveSerialNumberAsync(address, broadcastRequest, client, ct);
                }
            }
            catch (SocketException)
            {
            }
            catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
            {
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Error on checking serial number on address {address}");
            }

            // A null result leaves SerialNumber unset on the device the callers yield.
            return null;
        }

        private IEnumerable<IPAddress> GetAllAddresses(IPAddress ipInfo)
        {
            var addresses = new HashSet<IPAddress>();

            var ip = ipInfo.ToString();
            var split = ip.Split('.');
            // Runs from 1 to 255 inclusive, so the .255 address is probed along with the others.
            for (var i = 1; i <= 255; i++)
            {
                var generatedIP = $"{split[0]}.{split[1]}.{split[2]}.{i}";

                addresses.Add(IPAddress.Parse(generatedIP));
            }

            // Relies on IPAddress equality in the HashSet, so an equal address parsed from the
            // same text is removed.
            addresses.Remove(ipInfo);

            return addresses;
        }

    }
}
