// Stand-in for Lextm.SharpSnmpLib (namespace Lextm.SharpSnmpLib.Messaging): SNMP v1 and v3
// messages (RFC 1157 4, RFC 3412 6) built, encoded and parsed with USM (RFC 3414), and the UDP
// request/response helpers Messenger and SnmpMessageExtension.
using Lextm.SharpSnmpLib.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        /// <summary>
        /// SNMPv3 only.
        /// </summary>
        Header Header { get; }
        /// <summary>
        /// SNMPv3 only.
        /// </summary>
        SecurityParameters Parameters { get; }
        Scope Scope { get; }
        IPrivacyProvider Privacy { get; }
        byte[] ToBytes();
    }

    public abstract class SnmpMessage : ISnmpMessage
    {
        private readonly OctetString _community;
        private byte[] _bytes;

        /// <summary>
        /// A v1 or v2c message here has a null Header, Parameters and Privacy. In SharpSnmpLib,
        /// such a message has Header.Empty, security parameters that carry the community as user
        /// name, and DefaultPrivacyProvider.DefaultPair.
        /// </summary>
        internal SnmpMessage(VersionCode version, OctetString community, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy, byte[] bytes)
        {
            Version = version;
            _community = community;
            Header = header;
            Parameters = parameters;
            Scope = scope;
            Privacy = privacy;
            _bytes = bytes;
        }

        public VersionCode Version { get; }
        public Header Header { get; }
        public SecurityParameters Parameters { get; }
        public Scope Scope { get; }
        public IPrivacyProvider Privacy { get; }

        /// <summary>
        /// The bytes as received, or else encoded once (encryption salt and MAC included).
        /// </summary>
        public byte[] ToBytes() => _bytes ??= Version == VersionCode.V3
            ? EncodeV3()
            : Ber.Tlv(0x30, Ber.Integer((int)Version), _community.ToBytes(), Scope.Pdu.ToBytes());

        private byte[] EncodeV3()
        {
            var privacyParameters = Array.Empty<byte>();
            var data = Scope.ToBytes();
            if ((Header.SecurityLevel & Levels.Privacy) != 0)
                data = Ber.Tlv(0x04, Privacy.Encrypt(data, Parameters, out privacyParameters));
            var auth = (Header.SecurityLevel & Levels.Authentication) != 0 ? Privacy.AuthenticationProvider : DefaultAuthenticationProvider.Instance;
            var security = Ber.Tlv(0x30, Parameters.EngineId.ToBytes(), Parameters.EngineBoots.ToBytes(), Parameters.EngineTime.ToBytes(),
                Parameters.UserName.ToBytes(), Ber.Tlv(0x04, new byte[auth.DigestLength]), Ber.Tlv(0x04, privacyParameters));
            var bytes = Ber.Tlv(0x30, Ber.Integer(3), Header.ToBytes(), Ber.Tlv(0x04, security), data);

            // The MAC is computed over the message with zeros in its place (RFC 3414 6.3.1).
            var reader = new BerReader(bytes);
            reader.Read(SnmpType.Sequence);
            reader.Skip();
            reader.Skip();
            reader.Read(SnmpType.OctetString);
            reader.Read(SnmpType.Sequence);
            for (var i = 0; i < 4; i++)
                reader.Skip();
            reader.Read(SnmpType.OctetString);
            auth.ComputeHash(bytes, Parameters.EngineId.GetRaw()).CopyTo(bytes, reader.Position);
            return bytes;
        }

        internal static Levels LevelsOf(IPrivacyProvider privacy) =>
            (privacy.AuthenticationProvider is DefaultAuthenticationProvider ? Levels.None : Levels.Authentication)
            | (privacy is DefaultPrivacyProvider ? Levels.None : Levels.Privacy);
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        /// <summary>
        /// SNMP v1 / v2c.
        /// </summary>
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, null, null, new Scope(OctetString.Empty, OctetString.Empty, new GetRequestPdu(requestId, variables)), null, null)
        {
        }

        /// <summary>
        /// SNMPv3 for the engine (ID, boots, time) that report names.
        /// </summary>
        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : this(version, messageId, requestId, userName, OctetString.Empty, variables, privacy, maxMessageSize, report)
        {
        }

        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(version, null,
                new Header(new Integer32(messageId), new Integer32(maxMessageSize), Levels.Reportable | LevelsOf(privacy)),
                new SecurityParameters(report.Parameters.EngineId, report.Parameters.EngineBoots, report.Parameters.EngineTime, userName, OctetString.Empty, OctetString.Empty),
                new Scope(report.Parameters.EngineId, contextName, new GetRequestPdu(requestId, variables)),
                privacy, null)
        {
        }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        internal ResponseMessage(VersionCode version, OctetString community, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy, byte[] bytes)
            : base(version, community, header, parameters, scope, privacy, bytes)
        {
        }
    }

    public sealed class ReportMessage : SnmpMessage
    {
        /// <param name="bytes">The message as received; null to encode it from the parts.</param>
        public ReportMessage(VersionCode version, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy, byte[] bytes)
            : base(version, null, header, parameters, scope, privacy, bytes)
        {
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Decodes the messages in buffer; authenticated or encrypted ones need their user in registry.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, UserRegistry registry)
        {
            var reader = new BerReader(buffer);
            var messages = new List<ISnmpMessage>();
            while (!reader.AtEnd)
                messages.Add(Parse(buffer, reader, registry));
            return messages;
        }

        private static ISnmpMessage Parse(byte[] buffer, BerReader reader, UserRegistry registry)
        {
            var start = reader.Position;
            var end = reader.Read(SnmpType.Sequence) + reader.Position;
            var bytes = buffer[start..end];
            var version = (VersionCode)reader.Int();
            if (version != VersionCode.V3)
            {
                var community = reader.Octets();
                return Create(version, community, null, null, new Scope(OctetString.Empty, OctetString.Empty, reader.Pdu()), null, bytes);
            }

            reader.Read(SnmpType.Sequence);
            var header = new Header(new Integer32(reader.Int()), new Integer32(reader.Int()), (Levels)reader.Octets().GetRaw()[0]);
            reader.Int();
            reader.Read(SnmpType.OctetString);
            reader.Read(SnmpType.Sequence);
            var engineId = reader.Octets();
            var engineBoots = new Integer32(reader.Int());
            var engineTime = new Integer32(reader.Int());
            var userName = reader.Octets();
            var authLength = reader.Read(SnmpType.OctetString);
            var authPosition = reader.Position - start;
            var authentication = reader.Take(authLength);
            var parameters = new SecurityParameters(engineId, engineBoots, engineTime, userName, new OctetString(authentication), reader.Octets());

            var privacy = DefaultPrivacyProvider.DefaultPair;
            if ((header.SecurityLevel & Levels.Authentication) != 0)
            {
                privacy = registry.Find(userName) ?? throw new ArgumentException($"Unknown user {userName}");
                var zeroed = bytes.ToArray();
                Array.Clear(zeroed, authPosition, authLength);
                if (!privacy.AuthenticationProvider.ComputeHash(zeroed, engineId.GetRaw()).SequenceEqual(authentication))
                    throw new ArgumentException("Message authentication failed");
            }

            var scopeReader = (header.SecurityLevel & Levels.Privacy) != 0
                ? new BerReader(privacy.Decrypt(reader.Octets().GetRaw(), parameters))
                : reader;
            scopeReader.Read(SnmpType.Sequence);
            var scope = new Scope(scopeReader.Octets(), scopeReader.Octets(), scopeReader.Pdu());
            reader.Position = end;
            return Create(version, null, header, parameters, scope, privacy, bytes);
        }

        /// <summary>
        /// Every PDU other than a report becomes a ResponseMessage here. SharpSnmpLib's factory
        /// instead builds the message class that matches each PDU type, such as GetRequestMessage
        /// or TrapV2Message.
        /// </summary>
        private static ISnmpMessage Create(VersionCode version, OctetString community, Header header, SecurityParameters parameters, Scope scope, IPrivacyProvider privacy, byte[] bytes) =>
            scope.Pdu.TypeCode == SnmpType.ReportPdu
                ? new ReportMessage(version, header, parameters, scope, privacy, bytes)
                : new ResponseMessage(version, community, header, parameters, scope, privacy, bytes);
    }

    public static class SnmpMessageExtension
    {
        /// <summary>
        /// msgID for SNMPv3, the request ID otherwise.
        /// </summary>
        public static int MessageId(this ISnmpMessage message) => message.Header?.MessageId ?? message.Pdu().RequestId.ToInt32();
        public static SnmpType TypeCode(this ISnmpMessage message) => message.Pdu().TypeCode;
        public static ISnmpPdu Pdu(this ISnmpMessage message) => message.Scope.Pdu;
        public static Socket GetSocket(this IPEndPoint endpoint) => new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

        /// <summary>
        /// Sends request to receiver and waits up to timeout milliseconds for the message that
        /// answers it; throws TimeoutException.
        /// </summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver, Socket socket)
        {
            var deadline = Environment.TickCount64 + timeout;
            socket.Connect(receiver);
            socket.Send(request.ToBytes());
            var buffer = new byte[65536];
            while (true)
            {
                try
                {
                    socket.ReceiveTimeout = (int)Math.Max(1, deadline - Environment.TickCount64);
                    var response = Match(request, buffer, socket.Receive(buffer));
                    if (response != null)
                        return response;
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                {
                    throw new TimeoutException($"Request to {receiver} timed out after {timeout} ms");
                }
            }
        }

        /// <summary>
        /// As GetResponse, with no time limit; cancelling token ends the wait.
        /// </summary>
        public static async Task<ISnmpMessage> GetResponseAsync(this ISnmpMessage request, IPEndPoint receiver, Socket socket, CancellationToken token = default)
        {
            await socket.ConnectAsync(receiver, token).ConfigureAwait(false);
            await socket.SendAsync(request.ToBytes().AsMemory(), SocketFlags.None, token).ConfigureAwait(false);
            var buffer = new byte[65536];
            while (true)
            {
                var response = Match(request, buffer, await socket.ReceiveAsync(buffer.AsMemory(), SocketFlags.None, token).ConfigureAwait(false));
                if (response != null)
                    return response;
            }
        }

        private static ISnmpMessage Match(ISnmpMessage request, byte[] buffer, int count)
        {
            var registry = new UserRegistry();
            if (request.Parameters != null)
                registry.Add(request.Parameters.UserName, request.Privacy);
            var response = MessageFactory.ParseMessages(buffer[..count], registry)[0];
            // Here an answer with another message ID is dropped and the wait goes on, and an
            // answer of any PDU type is accepted. SharpSnmpLib throws an OperationException for an
            // answer with the wrong ID or for one that is neither a response nor a report.
            return response.MessageId() == request.MessageId() ? response : null;
        }
    }

    public static class Messenger
    {
        private static int _requestId = RandomNumberGenerator.GetInt32(int.MaxValue);
        private static int _messageId = RandomNumberGenerator.GetInt32(int.MaxValue);

        public static int NextRequestId => Interlocked.Increment(ref _requestId) & int.MaxValue;
        public static int NextMessageId => Interlocked.Increment(ref _messageId) & int.MaxValue;

        /// <summary>
        /// The largest UDP payload over IPv4.
        /// </summary>
        public static int MaxMessageSize => 65507;

        /// <summary>
        /// Gets the variables from an SNMP v1/v2c agent; throws TimeoutException after timeout
        /// milliseconds and ErrorException when the agent answers with an error status.
        /// </summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            using var socket = endpoint.GetSocket();
            return Check(new GetRequestMessage(NextRequestId, version, community, variables).GetResponse(timeout, endpoint, socket), endpoint);
        }

        public static async Task<IList<Variable>> GetAsync(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, CancellationToken token)
        {
            using var socket = endpoint.GetSocket();
            return Check(await new GetRequestMessage(NextRequestId, version, community, variables).GetResponseAsync(endpoint, socket, token).ConfigureAwait(false), endpoint);
        }

        private static IList<Variable> Check(ISnmpMessage response, IPEndPoint endpoint)
        {
            var pdu = response.Pdu();
            if (pdu.ErrorStatus.ToInt32() != 0)
                throw new ErrorException($"Error in response from {endpoint}; status: {(ErrorCode)pdu.ErrorStatus.ToInt32()}; index: {pdu.ErrorIndex}");
            return pdu.Variables;
        }
    }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An agent answered with an error status, named in the message.
    /// </summary>
    public class ErrorException : Exception
    {
        public ErrorException(string message) : base(message)
        {
        }
    }
}
