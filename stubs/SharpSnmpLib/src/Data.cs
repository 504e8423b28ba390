// Stand-in for Lextm.SharpSnmpLib (namespace Lextm.SharpSnmpLib): the SNMP data types, PDUs and
// message parts that Columbus builds and reads, with their BER encoding (RFC 1157, RFC 3412).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    public enum SnmpType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        Counter32 = 0x41,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        ResponsePdu = 0xA2,
        ReportPdu = 0xA8
    }

    /// <summary>
    /// Error status of a response PDU (RFC 1157 4.1.1, RFC 3416 3).
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Only six statuses exist here. SharpSnmpLib's ErrorCode also has the SNMPv2 ones, such as
        /// NoAccess and WrongType.
        /// </summary>
        NoError,
        TooBig,
        NoSuchName,
        BadValue,
        ReadOnly,
        GenError
    }

    /// <summary>
    /// msgFlags of an SNMPv3 message (RFC 3412 6.4).
    /// </summary>
    [Flags]
    public enum Levels
    {
        None = 0,
        Authentication = 1,
        Privacy = 2,
        Reportable = 4
    }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        /// <summary>
        /// The whole TLV.
        /// </summary>
        byte[] ToBytes();
    }

    public sealed class Integer32 : ISnmpData
    {
        public static readonly Integer32 Zero = new Integer32(0);
        private readonly int _value;

        public Integer32(int value)
        {
            _value = value;
        }

        public SnmpType TypeCode => SnmpType.Integer32;
        public int ToInt32() => _value;
        public byte[] ToBytes() => Ber.Integer(_value);
        public override string ToString() => _value.ToString();
    }

    public sealed class Counter32 : ISnmpData
    {
        private readonly uint _value;

        public Counter32(uint value)
        {
            _value = value;
        }

        public SnmpType TypeCode => SnmpType.Counter32;
        public byte[] ToBytes() => Ber.Tlv(0x41, Ber.Unsigned(_value));
        public override string ToString() => _value.ToString();
    }

    public sealed class OctetString : ISnmpData
    {
        public static readonly OctetString Empty = new OctetString(Array.Empty<byte>());
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text ?? ""))
        {
        }

        public OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public SnmpType TypeCode => SnmpType.OctetString;
        public byte[] GetRaw() => _raw;
        public byte[] ToBytes() => Ber.Tlv(0x04, _raw);
        public override string ToString() => Encoding.UTF8.GetString(_raw);
    }

    /// <summary>
    /// NULL, and the SNMPv2 exception values noSuchObject, noSuchInstance and endOfMibView,
    /// whose text is their name.
    /// </summary>
    public sealed class Null : ISnmpData
    {
        public Null() : this(SnmpType.Null)
        {
        }

        /// <summary>
        /// SharpSnmpLib has separate NoSuchObject, NoSuchInstance and EndOfMibView classes. In this
        /// stub they are Null instances told apart only by TypeCode.
        /// </summary>
        internal Null(SnmpType type)
        {
            TypeCode = type;
        }

        public SnmpType TypeCode { get; }
        public byte[] ToBytes() => Ber.Tlv((byte)TypeCode, Array.Empty<byte>());
        public override string ToString() => TypeCode.ToString();
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] _ids;

        public ObjectIdentifier(params uint[] ids)
        {
            _ids = ids;
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();
            stream.WriteByte((byte)(_ids[0] * 40 + _ids[1]));
            foreach (var id in _ids.Skip(2))
            {
                for (var shift = 28; shift > 0; shift -= 7)
                {
                    if (id >> shift != 0)
                        stream.WriteByte((byte)(0x80 | (id >> shift) & 0x7F));
                }
                stream.WriteByte((byte)(id & 0x7F));
            }
            return Ber.Tlv(0x06, stream.ToArray());
        }

        internal static ObjectIdentifier Decode(byte[] value)
        {
            var ids = new List<uint> { value[0] < 80u ? value[0] / 40u : 2u };
            ids.Add(value[0] - ids[0] * 40);
            uint current = 0;
            foreach (var b in value.Skip(1))
            {
                current = (current << 7) | (uint)(b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    ids.Add(current);
                    current = 0;
                }
            }
            return new ObjectIdentifier(ids.ToArray());
        }

        public override string ToString() => string.Join(".", _ids);
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }

        internal byte[] ToBytes() => Ber.Tlv(0x30, Id.ToBytes(), Data.ToBytes());
    }

    /// <summary>
    /// BER: tag, definite length, value (X.690 8.1).
    /// </summary>
    internal static class Ber
    {
        public static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var value = parts.SelectMany(p => p).ToArray();
            var length = new List<byte>();
            if (value.Length < 0x80)
            {
                length.Add((byte)value.Length);
            }
            else
            {
                for (var n = value.Length; n > 0; n >>= 8)
                    length.Insert(0, (byte)n);
                length.Insert(0, (byte)(0x80 | length.Count));
            }
            return new[] { tag }.Concat(length).Concat(value).ToArray();
        }

        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80 || value == -1 && bytes[0] >= 0x80));
            return Tlv(0x02, bytes.ToArray());
        }

        public static byte[] Unsigned(uint value) => Integer(value).Skip(2).ToArray();

        public static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    /// <summary>
    /// Walks BER bytes: Read takes a tag and length and stays at the value, the other members take
    /// the value too.
    /// </summary>
    internal sealed class BerReader
    {
        private readonly byte[] _bytes;

        public BerReader(byte[] bytes, int position = 0)
        {
            _bytes = bytes;
            Position = position;
        }

        public int Position { get; set; }
        public bool AtEnd => Position >= _bytes.Length;

        public int Read(out byte tag)
        {
            tag = _bytes[Position++];
            int length = _bytes[Position++];
            if ((length & 0x80) != 0)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                    length = (length << 8) | _bytes[Position++];
            }
            if (length < 0 || length > _bytes.Length - Position)
                throw new ArgumentException("BER length beyond the data");
            return length;
        }

        public int Read(SnmpType expected)
        {
            var length = Read(out var tag);
            if (tag != (byte)expected)
                throw new ArgumentException($"BER tag {tag:X2} where {expected} was expected");
            return length;
        }

        public byte[] Take(int length)
        {
            var value = _bytes.AsSpan(Position, length).ToArray();
            Position += length;
            return value;
        }

        public void Skip()
        {
            var length = Read(out _);
            Position += length;
        }

        public int Int() => (int)ToLong(Take(Read(SnmpType.Integer32)));
        public OctetString Octets() => new OctetString(Take(Read(SnmpType.OctetString)));

        public ISnmpData Data()
        {
            var length = Read(out var tag);
            var value = Take(length);
            switch ((SnmpType)tag)
            {
                case SnmpType.Integer32:
                    return new Integer32((int)ToLong(value));
                case SnmpType.OctetString:
                    return new OctetString(value);
                case SnmpType.ObjectIdentifier:
                    return ObjectIdentifier.Decode(value);
                case SnmpType.Counter32:
                    return new Counter32((uint)value.Aggregate(0L, (n, b) => (n << 8) | b));
                case SnmpType.Null:
                case SnmpType.NoSuchObject:
                case SnmpType.NoSuchInstance:
                case SnmpType.EndOfMibView:
                    return new Null((SnmpType)tag);
                default:
                    // Only the types above decode here; SharpSnmpLib also reads IpAddress,
                    // Gauge32, TimeTicks, Counter64 and Opaque, which throw in this stub.
                    throw new NotSupportedException($"SNMP type {tag:X2} is not supported");
            }
        }

        public ISnmpPdu Pdu()
        {
            Read(out var tag);
            var requestId = Int();
            var errorStatus = Int();
            var errorIndex = Int();
            var end = Read(SnmpType.Sequence) + Position;
            var variables = new List<Variable>();
            while (Position < end)
            {
                Read(SnmpType.Sequence);
                var id = (ObjectIdentifier)Data();
                variables.Add(new Variable(id, Data()));
            }
            return new Pdu((SnmpType)tag, requestId, errorStatus, errorIndex, variables);
        }

        private static long ToLong(byte[] value) => value.Skip(1).Aggregate((long)(sbyte)value[0], (n, b) => (n << 8) | b);
    }
}
