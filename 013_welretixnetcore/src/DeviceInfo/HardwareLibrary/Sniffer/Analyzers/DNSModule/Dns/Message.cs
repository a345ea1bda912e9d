using System.Net;
using System.Text;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns.ResourceRecord;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns
{
    public enum RecordType
    {
        A = 1,
        NS = 2,
        CNAME = 5,
        SOA = 6,
        PTR = 12,
        MX = 15,
        TXT = 16,
        AAAA = 28,
        SRV = 33,
        ANY = 255
    }

    /// <summary>A domain name as its labels, read from a message (compression pointers followed).</summary>
    public class Domain
    {
        private readonly string[] _labels;

        public Domain(string[] labels)
        {
            _labels = labels;
        }

        public override string ToString() => string.Join(".", _labels);

        internal static Domain Read(byte[] message, ref int offset)
        {
            var labels = new List<string>();
            int position = offset;
            bool jumped = false;
            for (int guard = 0; guard < 128; guard++)
            {
                int length = message[position];
                if ((length & 0xC0) == 0xC0)
                {
                    int pointer = (length & 0x3F) << 8 | message[position + 1];
                    if (!jumped)
                    {
                        offset = position + 2;
                    }
                    jumped = true;
                    position = pointer;
                    continue;
                }
                position++;
                if (length == 0)
                {
                    break;
                }
                labels.Add(Encoding.ASCII.GetString(message, position, length));
                position += length;
            }
            if (!jumped)
            {
                offset = position;
            }
            return new Domain(labels.ToArray());
        }
    }

    /// <summary>The 12-byte header of a DNS message.</summary>
    public class Header
    {
        public int Id { get; set; }
        public bool Response { get; set; }
        public OperationCode OperationCode { get; set; }
        public int ResponseCode { get; set; }
        public int QuestionCount { get; set; }
        public int AnswerRecordCount { get; set; }
        public int AuthorityRecordCount { get; set; }
        public int AdditionalRecordCount { get; set; }

        public static Header FromArray(byte[] message)
        {
            if (message == null || message.Length < 12)
            {
                throw new ArgumentException("a DNS header has 12 bytes");
            }
            return new Header
            {
                Id = message[0] << 8 | message[1],
                Response = (message[2] & 0x80) != 0,
                OperationCode = (OperationCode)((message[2] >> 3) & 0x0F),
                ResponseCode = message[3] & 0x0F,
                QuestionCount = message[4] << 8 | message[5],
                AnswerRecordCount = message[6] << 8 | message[7],
                AuthorityRecordCount = message[8] << 8 | message[9],
                AdditionalRecordCount = message[10] << 8 | message[11]
            };
        }
    }

    public class Question : IMessageEntry
    {
        public Domain Name { get; set; }
        public RecordType Type { get; set; }
        public RecordClass Class { get; set; }
    }

    /// <summary>A DNS answer message: its questions and answer records.</summary>
    public class Response
    {
        public Header Header { get; set; }
        public IList<Question> Questions { get; set; } = new List<Question>();
        public IList<IResourceRecord> AnswerRecords { get; set; } = new List<IResourceRecord>();

        public static Response FromArray(byte[] message)
        {
            var response = new Response { Header = Header.FromArray(message) };
            int offset = 12;
            for (int i = 0; i < response.Header.QuestionCount; i++)
            {
                var name = Domain.Read(message, ref offset);
                response.Questions.Add(new Question { Name = name, Type = (RecordType)(message[offset] << 8 | message[offset + 1]), Class = (RecordClass)(message[offset + 2] << 8 | message[offset + 3]) });
                offset += 4;
            }
            for (int i = 0; i < response.Header.AnswerRecordCount; i++)
            {
                response.AnswerRecords.Add(ResourceRecord.ResourceRecord.Read(message, ref offset));
            }
            return response;
        }
    }
}

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns.ResourceRecord
{
    public interface IMessageEntry
    {
        Domain Name { get; }
        RecordType Type { get; }
        RecordClass Class { get; }
    }

    public class ResourceRecord : IResourceRecord
    {
        public Domain Name { get; protected set; }
        public RecordType Type { get; protected set; }
        public RecordClass Class { get; protected set; }
        public TimeSpan TimeToLive { get; protected set; }
        public int DataLength => Data.Length;
        public byte[] Data { get; protected set; }

        public override string ToString() => Name + " " + Type + " " + Convert.ToHexString(Data);

        /// <summary>Reads one record at offset, as the record class its type has.</summary>
        internal static ResourceRecord Read(byte[] message, ref int offset)
        {
            var name = Domain.Read(message, ref offset);
            var type = (RecordType)(message[offset] << 8 | message[offset + 1]);
            var recordClass = (RecordClass)(message[offset + 2] << 8 | message[offset + 3]);
            var ttl = TimeSpan.FromSeconds((uint)(message[offset + 4] << 24 | message[offset + 5] << 16 | message[offset + 6] << 8 | message[offset + 7]));
            int length = message[offset + 8] << 8 | message[offset + 9];
            int dataOffset = offset + 10;
            var data = message.Skip(dataOffset).Take(length).ToArray();
            offset = dataOffset + length;
            ResourceRecord record = type switch
            {
                RecordType.A or RecordType.AAAA => new IPAddressResourceRecord { IPAddress = new IPAddress(data) },
                RecordType.CNAME => new CanonicalNameResourceRecord { CanonicalDomainName = Domain.Read(message, ref dataOffset) },
                RecordType.PTR => new PointerResourceRecord { PointerDomainName = Domain.Read(message, ref dataOffset) },
                _ => new ResourceRecord()
            };
            record.Name = name;
            record.Type = type;
            record.Class = recordClass;
            record.TimeToLive = ttl;
            record.Data = data;
            return record;
        }
    }

    public class IPAddressResourceRecord : ResourceRecord
    {
        public IPAddress IPAddress { get; set; }
    }

    public class CanonicalNameResourceRecord : ResourceRecord
    {
        public Domain CanonicalDomainName { get; set; }
    }

    public class PointerResourceRecord : ResourceRecord
    {
        public Domain PointerDomainName { get; set; }
    }
}
