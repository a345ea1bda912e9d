// Stands for the SNMP library's security types (…HardwareLibrary.Snmp.Security): the SNMPv3 user
// registry, message header, USM security parameters and scope. Only noAuthNoPriv is carried out here.
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Security
{
    /// <summary>A privacy (encryption) provider of SNMPv3; the stand-in has none but the plain one.</summary>
    public interface IPrivacyProvider
    {
        OctetString Name { get; }
    }

    /// <summary>No encryption: the scoped PDU travels in clear (noAuthNoPriv, authNoPriv).</summary>
    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public OctetString Name => new OctetString("none");
    }

    public sealed class User
    {
        public User(OctetString name, IPrivacyProvider privacy = null)
        {
            Name = name;
            Privacy = privacy ?? new DefaultPrivacyProvider();
        }

        public OctetString Name { get; }
        public IPrivacyProvider Privacy { get; }
    }

    /// <summary>The users whose SNMPv3 messages can be read.</summary>
    public sealed class UserRegistry
    {
        private readonly List<User> _users;

        public UserRegistry(User[] users = null)
        {
            _users = (users ?? Array.Empty<User>()).Where(y => y != null).ToList();
        }

        public int Count => _users.Count;

        public User Find(OctetString name) => _users.FirstOrDefault(y => y.Name == name);
    }

    /// <summary>SNMPv3 message header (msgGlobalData).</summary>
    public sealed class Header
    {
        public Header(int messageId, int maxSize, byte flags)
        {
            MessageId = messageId;
            MaxSize = maxSize;
            Flags = flags;
        }

        public int MessageId { get; }
        public int MaxSize { get; }
        /// <summary>Bit 0 auth, bit 1 priv, bit 2 reportable.</summary>
        public byte Flags { get; }

        internal byte[] Encode() => Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(new Integer32(MessageId)).Concat(Ber.Encode(new Integer32(MaxSize)))
            .Concat(Ber.Encode(new OctetString(new[] { Flags }))).Concat(Ber.Encode(new Integer32(3))).ToArray());
    }

    /// <summary>USM security parameters.</summary>
    public sealed class SecurityParameters
    {
        public SecurityParameters(OctetString engineId, int engineBoots, int engineTime, OctetString userName)
        {
            EngineId = engineId;
            EngineBoots = engineBoots;
            EngineTime = engineTime;
            UserName = userName;
        }

        public OctetString EngineId { get; }
        public int EngineBoots { get; }
        public int EngineTime { get; }
        public OctetString UserName { get; }

        internal byte[] Encode() => Ber.Tlv((byte)SnmpDataType.OctetString, Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(EngineId).Concat(Ber.Encode(new Integer32(EngineBoots)))
            .Concat(Ber.Encode(new Integer32(EngineTime))).Concat(Ber.Encode(UserName))
            .Concat(Ber.Encode(OctetString.Empty)).Concat(Ber.Encode(OctetString.Empty)).ToArray()));
    }

    /// <summary>The context of a scoped PDU.</summary>
    public sealed class Scope
    {
        public Scope(OctetString contextEngineId, OctetString contextName)
        {
            ContextEngineId = contextEngineId;
            ContextName = contextName;
        }

        public OctetString ContextEngineId { get; }
        public OctetString ContextName { get; }
    }
}
