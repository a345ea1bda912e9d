// Stands for the SNMP library's data types (…HardwareLibrary.Snmp.Base): the BER-encoded SNMP values,
// the variable binding and its sequence.
using System.Net;
using System.Text;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base
{
    /// <summary>BER tags of the SNMP data types.</summary>
    public enum SnmpDataType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        Counter64 = 0x46,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82
    }

    /// <summary>An SNMP value. ToBytes gives the value's content octets (no tag, no length).</summary>
    public interface ISnmpData
    {
        SnmpDataType TypeCode { get; }

        byte[] ToBytes();
    }

    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>, IComparable<ObjectIdentifier>
    {
        private readonly uint[] _ids;

        public ObjectIdentifier(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("empty object identifier", nameof(text));
            }
            _ids = text.Trim().TrimStart('.').Split('.').Select(uint.Parse).ToArray();
            if (_ids.Length < 2)
            {
                throw new ArgumentException("an object identifier needs two arcs at least", nameof(text));
            }
        }

        public ObjectIdentifier(uint[] ids)
        {
            _ids = ids;
        }

        public SnmpDataType TypeCode => SnmpDataType.ObjectIdentifier;

        public uint[] ToNumerical() => (uint[])_ids.Clone();

        public bool StartsWith(ObjectIdentifier root)
        {
            return root._ids.Length <= _ids.Length && root._ids.SequenceEqual(_ids.Take(root._ids.Length));
        }

        public byte[] ToBytes()
        {
            var result = new List<byte> { (byte)(_ids[0] * 40 + _ids[1]) };
            for (int i = 2; i < _ids.Length; i++)
            {
                uint value = _ids[i];
                var stack = new Stack<byte>();
                stack.Push((byte)(value & 0x7F));
                value >>= 7;
                while (value > 0)
                {
                    stack.Push((byte)(0x80 | (value & 0x7F)));
                    value >>= 7;
                }
                result.AddRange(stack);
            }
            return result.ToArray();
        }

        internal static ObjectIdentifier FromBytes(byte[] content)
        {
            var ids = new List<uint>();
            if (content.Length > 0)
            {
                ids.Add((uint)(content[0] / 40));
                ids.Add((uint)(content[0] % 40));
            }
            uint value = 0;
            for (int i = 1; i < content.Length; i++)
            {
                value = (value << 7) | (uint)(content[i] & 0x7F);
                if ((content[i] & 0x80) == 0)
                {
                    ids.Add(value);
                    value = 0;
                }
            }
            return new ObjectIdentifier(ids.ToArray());
        }

        public override string ToString() => string.Join(".", _ids);

        public bool Equals(ObjectIdentifier other) => other is not null && _ids.SequenceEqual(other._ids);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => ToString().GetHashCode();

        public int CompareTo(ObjectIdentifier other)
        {
            for (int i = 0; i < Math.Min(_ids.Length, other._ids.Length); i++)
            {
                if (_ids[i] != other._ids[i])
                {
                    return _ids[i].CompareTo(other._ids[i]);
                }
            }
            return _ids.Length.CompareTo(other._ids.Length);
        }

        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !(left == right);
    }

    public sealed class OctetString : ISnmpData, IEquatable<OctetString>
    {
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty))
        {
        }

        public OctetString(byte[] raw)
        {
            _raw = raw ?? Array.Empty<byte>();
        }

        public static OctetString Empty => new OctetString(Array.Empty<byte>());

        public SnmpDataType TypeCode => SnmpDataType.OctetString;

        public byte[] GetRaw() => _raw;

        public byte[] ToBytes() => (byte[])_raw.Clone();

        /// <summary>Printable text as text, other octets as hex pairs (as agents send MAC addresses).</summary>
        public override string ToString()
        {
            bool printable = _raw.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t' || b == 0);
            return printable ? Encoding.UTF8.GetString(_raw).TrimEnd('\0') : ToHexString();
        }

        public string ToHexString() => Convert.ToHexString(_raw);

        public bool Equals(OctetString other) => other is not null && _raw.SequenceEqual(other._raw);

        public override bool Equals(object obj) => Equals(obj as OctetString);

        public override int GetHashCode() => ToHexString().GetHashCode();

        public static bool operator ==(OctetString left, OctetString right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(OctetString left, OctetString right) => !(left == right);
    }

    /// <summary>The integer types: Integer32, Counter32, Gauge32, TimeTicks, Counter64.</summary>
    public abstract class SnmpNumber : ISnmpData
    {
        protected SnmpNumber(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public abstract SnmpDataType TypeCode { get; }

        public byte[] ToBytes()
        {
            var bytes = new List<byte>();
            long value = Value;
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            } while (!(value == 0 && (bytes[0] & 0x80) == 0) && !(value == -1 && (bytes[0] & 0x80) != 0));
            return bytes.ToArray();
        }

        public override string ToString() => Value.ToString();

        public override bool Equals(object obj) => obj is SnmpNumber n && n.TypeCode == TypeCode && n.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();
    }

    public sealed class Integer32 : SnmpNumber
    {
        public Integer32(int value) : base(value) { }
        public int ToInt32() => (int)Value;
        public override SnmpDataType TypeCode => SnmpDataType.Integer32;
    }

    public sealed class Counter32 : SnmpNumber
    {
        public Counter32(uint value) : base(value) { }
        public uint ToUInt32() => (uint)Value;
        public override SnmpDataType TypeCode => SnmpDataType.Counter32;
    }

    public sealed class Gauge32 : SnmpNumber
    {
        public Gauge32(uint value) : base(value) { }
        public uint ToUInt32() => (uint)Value;
        public override SnmpDataType TypeCode => SnmpDataType.Gauge32;
    }

    public sealed class Counter64 : SnmpNumber
    {
        public Counter64(ulong value) : base(unchecked((long)value)) { }
        public ulong ToUInt64() => unchecked((ulong)Value);
        public override SnmpDataType TypeCode => SnmpDataType.Counter64;
        public override string ToString() => ToUInt64().ToString();
    }

    /// <summary>Hundredths of a second; prints as a time span.</summary>
    public sealed class TimeTicks : SnmpNumber
    {
        public TimeTicks(uint value) : base(value) { }
        public uint ToUInt32() => (uint)Value;
        public TimeSpan ToTimeSpan() => TimeSpan.FromMilliseconds(Value * 10);
        public override SnmpDataType TypeCode => SnmpDataType.TimeTicks;
        public override string ToString() => ToTimeSpan().ToString();
    }

    public sealed class IP : ISnmpData
    {
        private readonly IPAddress _address;

        public IP(IPAddress address)
        {
            _address = address;
        }

        public SnmpDataType TypeCode => SnmpDataType.IPAddress;
        public IPAddress ToIPAddress() => _address;
        public byte[] ToBytes() => _address.GetAddressBytes();
        public override string ToString() => _address.ToString();
    }

    /// <summary>Null and the v2 exception values (noSuchObject, noSuchInstance, endOfMibView).</summary>
    public sealed class Null : ISnmpData
    {
        public Null() : this(SnmpDataType.Null) { }

        internal Null(SnmpDataType type)
        {
            TypeCode = type;
        }

        public SnmpDataType TypeCode { get; }
        public byte[] ToBytes() => Array.Empty<byte>();
        public override string ToString() => TypeCode == SnmpDataType.Null ? "Null" : TypeCode.ToString();
    }

    /// <summary>Opaque and any other tag: the raw content octets.</summary>
    public sealed class RawData : ISnmpData
    {
        private readonly byte[] _raw;

        public RawData(SnmpDataType type, byte[] raw)
        {
            TypeCode = type;
            _raw = raw;
        }

        public SnmpDataType TypeCode { get; }
        public byte[] ToBytes() => (byte[])_raw.Clone();
        public override string ToString() => Convert.ToHexString(_raw);
    }

    public sealed class Sequence : ISnmpData
    {
        private readonly List<ISnmpData> _items;

        public Sequence(IEnumerable<ISnmpData> items)
        {
            _items = items.ToList();
        }

        public Sequence(params ISnmpData[] items) : this((IEnumerable<ISnmpData>)items)
        {
        }

        public SnmpDataType TypeCode => SnmpDataType.Sequence;
        public int Length => _items.Count;
        public ISnmpData this[int index] => _items[index];
        public byte[] ToBytes() => _items.SelectMany(Ber.Encode).ToArray();
    }

    /// <summary>A variable binding: an object identifier and its value (Null in requests).</summary>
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

        public Variable(uint[] id) : this(new ObjectIdentifier(id))
        {
        }

        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }

        public override string ToString() => "Variable: Id: " + Id + "; Data: " + Data;
    }

    /// <summary>BER encoding and decoding of the values above and of PDUs (tags 0xA0-0xA8).</summary>
    public static class Ber
    {
        public static byte[] Encode(ISnmpData data)
        {
            return Tlv((byte)data.TypeCode, data.ToBytes());
        }

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var result = new List<byte> { tag };
            int length = content.Length;
            if (length < 0x80)
            {
                result.Add((byte)length);
            }
            else
            {
                var lengthBytes = new List<byte>();
                while (length > 0)
                {
                    lengthBytes.Insert(0, (byte)(length & 0xFF));
                    length >>= 8;
                }
                result.Add((byte)(0x80 | lengthBytes.Count));
                result.AddRange(lengthBytes);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        /// <summary>Reads one TLV at offset; returns its tag and content and moves offset past it.</summary>
        public static (byte Tag, byte[] Content) Read(byte[] buffer, ref int offset)
        {
            byte tag = buffer[offset++];
            int length = buffer[offset++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | buffer[offset++];
                }
            }
            if (length < 0 || offset + length > buffer.Length)
            {
                throw new FormatException("truncated BER value");
            }
            var content = new byte[length];
            Array.Copy(buffer, offset, content, 0, length);
            offset += length;
            return (tag, content);
        }

        /// <summary>Decodes every TLV of a constructed value's content.</summary>
        public static List<(byte Tag, byte[] Content)> ReadAll(byte[] content)
        {
            var items = new List<(byte, byte[])>();
            int offset = 0;
            while (offset < content.Length)
            {
                items.Add(Read(content, ref offset));
            }
            return items;
        }

        public static long ToInteger(byte[] content, bool unsigned = false)
        {
            long value = (!unsigned && content.Length > 0 && (content[0] & 0x80) != 0) ? -1 : 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        public static ISnmpData Decode(byte tag, byte[] content)
        {
            switch ((SnmpDataType)tag)
            {
                case SnmpDataType.Integer32: return new Integer32((int)ToInteger(content));
                case SnmpDataType.OctetString: return new OctetString(content);
                case SnmpDataType.Null:
                case SnmpDataType.NoSuchObject:
                case SnmpDataType.NoSuchInstance:
                case SnmpDataType.EndOfMibView: return new Null((SnmpDataType)tag);
                case SnmpDataType.ObjectIdentifier: return ObjectIdentifier.FromBytes(content);
                case SnmpDataType.Sequence: return new Sequence(ReadAll(content).Select(x => Decode(x.Tag, x.Content)));
                case SnmpDataType.IPAddress: return new IP(new IPAddress(content));
                case SnmpDataType.Counter32: return new Counter32((uint)ToInteger(content, true));
                case SnmpDataType.Gauge32: return new Gauge32((uint)ToInteger(content, true));
                case SnmpDataType.TimeTicks: return new TimeTicks((uint)ToInteger(content, true));
                case SnmpDataType.Counter64: return new Counter64((ulong)ToInteger(content, true));
                default: return new RawData((SnmpDataType)tag, content);
            }
        }
    }
}
