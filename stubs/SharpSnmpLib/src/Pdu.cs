// Stand-in for Lextm.SharpSnmpLib (namespace Lextm.SharpSnmpLib): PDUs (RFC 1157 4.1, RFC 3416 3)
// and the SNMPv3 message parts, header and scoped PDU (RFC 3412 6).
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    public interface ISnmpPdu : ISnmpData
    {
        Integer32 RequestId { get; }
        Integer32 ErrorStatus { get; }
        Integer32 ErrorIndex { get; }
        IList<Variable> Variables { get; }
    }

    public class Pdu : ISnmpPdu
    {
        internal Pdu(SnmpType type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = type;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, RequestId.ToBytes(), ErrorStatus.ToBytes(), ErrorIndex.ToBytes(),
            Ber.Tlv(0x30, Variables.Select(v => v.ToBytes()).ToArray()));
    }

    public sealed class GetRequestPdu : Pdu
    {
        public GetRequestPdu(int requestId, IList<Variable> variables) : base(SnmpType.GetRequestPdu, requestId, 0, 0, variables)
        {
        }
    }

    /// <summary>
    /// msgGlobalData: message ID, maximum size, flags; the security model is always USM (3).
    /// </summary>
    public sealed class Header
    {
        public Header(Integer32 messageId, Integer32 maxMessageSize, Levels securityLevel)
        {
            MessageId = messageId.ToInt32();
            MaxMessageSize = maxMessageSize.ToInt32();
            SecurityLevel = securityLevel;
        }

        public int MessageId { get; }
        public int MaxMessageSize { get; }
        public Levels SecurityLevel { get; }

        internal byte[] ToBytes() => Ber.Tlv(0x30, Ber.Integer(MessageId), Ber.Integer(MaxMessageSize),
            Ber.Tlv(0x04, new[] { (byte)SecurityLevel }), Ber.Integer(3));
    }

    public sealed class Scope
    {
        public Scope(OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu)
        {
            ContextEngineId = contextEngineId;
            ContextName = contextName;
            Pdu = pdu;
        }

        public OctetString ContextEngineId { get; }
        public OctetString ContextName { get; }
        public ISnmpPdu Pdu { get; }

        internal byte[] ToBytes() => Ber.Tlv(0x30, ContextEngineId.ToBytes(), ContextName.ToBytes(), Pdu.ToBytes());
    }
}
