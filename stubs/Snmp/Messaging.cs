// Stands for the SNMP library's messaging (…HardwareLibrary.Snmp.Messaging): SNMP messages and their
// parsing, the Messenger's Get/GetNext/Walk over UDP, trap sending, and agent discovery by broadcast.
using System.Net;
using System.Net.Sockets;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Security;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging
{
    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        /// <summary>The PDU tag (0xA0 get … 0xA8 report).</summary>
        byte PduType { get; }
        int RequestId { get; }
        ErrorCode ErrorStatus { get; }
        int ErrorIndex { get; }
        IList<Variable> Variables { get; }
        /// <summary>v1/v2c community; for v3 the user name.</summary>
        OctetString CommunityName { get; }
        Header Header { get; }
        SecurityParameters Parameters { get; }
        Scope Scope { get; }
        byte[] ToBytes();
    }

    public class SnmpMessage : ISnmpMessage
    {
        public SnmpMessage(byte pduType, VersionCode version, OctetString community, int requestId, IList<Variable> variables,
            ErrorCode errorStatus = ErrorCode.NoError, int errorIndex = 0)
        {
            PduType = pduType;
            Version = version;
            CommunityName = community;
            RequestId = requestId;
            Variables = variables;
            ErrorStatus = errorStatus;
            ErrorIndex = errorIndex;
        }

        public VersionCode Version { get; }
        public byte PduType { get; }
        public int RequestId { get; }
        public ErrorCode ErrorStatus { get; }
        public int ErrorIndex { get; }
        public IList<Variable> Variables { get; }
        public OctetString CommunityName { get; }
        public Header Header { get; internal set; }
        public SecurityParameters Parameters { get; internal set; }
        public Scope Scope { get; internal set; }

        internal byte[] EncodePdu()
        {
            var bindings = Variables.SelectMany(v => Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(v.Id).Concat(Ber.Encode(v.Data)).ToArray())).ToArray();
            var body = Ber.Encode(new Integer32(RequestId)).Concat(Ber.Encode(new Integer32((int)ErrorStatus)))
                .Concat(Ber.Encode(new Integer32(ErrorIndex))).Concat(Ber.Tlv((byte)SnmpDataType.Sequence, bindings)).ToArray();
            return Ber.Tlv(PduType, body);
        }

        public byte[] ToBytes()
        {
            if (Version == VersionCode.V3)
            {
                var scoped = Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(Scope.ContextEngineId).Concat(Ber.Encode(Scope.ContextName)).Concat(EncodePdu()).ToArray());
                return Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(new Integer32(3)).Concat(Header.Encode()).Concat(Parameters.Encode()).Concat(scoped).ToArray());
            }
            // V2U travels as v2c on the wire.
            int version = Version == VersionCode.V1 ? 0 : 1;
            return Ber.Tlv((byte)SnmpDataType.Sequence, Ber.Encode(new Integer32(version)).Concat(Ber.Encode(CommunityName)).Concat(EncodePdu()).ToArray());
        }
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(0xA0, version, community, requestId, variables) { }
    }

    public sealed class GetNextRequestMessage : SnmpMessage
    {
        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(0xA1, version, community, requestId, variables) { }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index, IList<Variable> variables)
            : base(0xA2, version, community, requestId, variables, error, index) { }
    }

    public sealed class GetBulkRequestMessage : SnmpMessage
    {
        public GetBulkRequestMessage(int requestId, VersionCode version, OctetString community, int nonRepeaters, int maxRepetitions, IList<Variable> variables)
            : base(0xA5, version, community, requestId, variables, (ErrorCode)nonRepeaters, maxRepetitions) { }
    }

    public sealed class InformRequestMessage : SnmpMessage
    {
        public InformRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(0xA6, version, community, requestId, variables) { }
    }

    public sealed class TrapV2Message : SnmpMessage
    {
        public TrapV2Message(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(0xA7, version, community, requestId, variables) { }
    }

    public sealed class ReportMessage : SnmpMessage
    {
        public ReportMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(0xA8, version, community, requestId, variables) { }
    }

    public static class MessageExtension
    {
        public static OctetString Community(this ISnmpMessage message) => message.CommunityName;
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Parses the SNMP messages in the buffer. v3 messages are read only when their user is in the
        /// registry and they are not encrypted (the stand-in carries noAuthNoPriv/authNoPriv only).
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length, UserRegistry registry)
        {
            var result = new List<ISnmpMessage>();
            var bytes = buffer.Skip(index).Take(length).ToArray();
            int offset = 0;
            while (offset < bytes.Length)
            {
                var (tag, content) = Ber.Read(bytes, ref offset);
                if (tag != (byte)SnmpDataType.Sequence)
                {
                    break;
                }
                var message = Parse(content, registry);
                if (message != null)
                {
                    result.Add(message);
                }
            }
            return result;
        }

        internal static SnmpMessage Parse(byte[] content, UserRegistry registry)
        {
            var parts = Ber.ReadAll(content);
            int version = (int)Ber.ToInteger(parts[0].Content);
            if (version == 3)
            {
                var header = Ber.ReadAll(parts[1].Content);
                byte flags = header[2].Content.Length > 0 ? header[2].Content[0] : (byte)0;
                int offset = 0;
                var usm = Ber.ReadAll(Ber.Read(parts[2].Content, ref offset).Content);
                var user = new OctetString(usm[3].Content);
                if ((flags & 0x02) != 0 || registry != null && registry.Count > 0 && registry.Find(user) == null && user.GetRaw().Length > 0)
                {
                    return null;
                }
                var scoped = Ber.ReadAll(parts[3].Content);
                var message = Create(scoped[2].Tag, scoped[2].Content, VersionCode.V3, user);
                message.Header = new Header((int)Ber.ToInteger(header[0].Content), (int)Ber.ToInteger(header[1].Content), flags);
                message.Parameters = new SecurityParameters(new OctetString(usm[0].Content), (int)Ber.ToInteger(usm[1].Content), (int)Ber.ToInteger(usm[2].Content), user);
                message.Scope = new Scope(new OctetString(scoped[0].Content), new OctetString(scoped[1].Content));
                return message;
            }
            return Create(parts[2].Tag, parts[2].Content, version == 0 ? VersionCode.V1 : VersionCode.V2, new OctetString(parts[1].Content));
        }

        private static SnmpMessage Create(byte pduType, byte[] pdu, VersionCode version, OctetString community)
        {
            var fields = Ber.ReadAll(pdu);
            if (pduType == 0xA4)
            {
                // v1 trap: enterprise, agent address, generic, specific, timestamp, bindings.
                return new SnmpMessage(pduType, version, community, 0, ReadBindings(fields[5].Content));
            }
            int requestId = (int)Ber.ToInteger(fields[0].Content);
            var error = (ErrorCode)Ber.ToInteger(fields[1].Content);
            int index = (int)Ber.ToInteger(fields[2].Content);
            var variables = ReadBindings(fields[3].Content);
            switch (pduType)
            {
                case 0xA0: return new GetRequestMessage(requestId, version, community, variables);
                case 0xA1: return new GetNextRequestMessage(requestId, version, community, variables);
                case 0xA2: return new ResponseMessage(requestId, version, community, error, index, variables);
                case 0xA5: return new GetBulkRequestMessage(requestId, version, community, (int)error, index, variables);
                case 0xA6: return new InformRequestMessage(requestId, version, community, variables);
                case 0xA7: return new TrapV2Message(requestId, version, community, variables);
                case 0xA8: return new ReportMessage(requestId, version, community, variables);
                default: return new SnmpMessage(pduType, version, community, requestId, variables, error, index);
            }
        }

        private static List<Variable> ReadBindings(byte[] content)
        {
            return Ber.ReadAll(content).Select(binding =>
            {
                var pair = Ber.ReadAll(binding.Content);
                return new Variable((ObjectIdentifier)Ber.Decode(pair[0].Tag, pair[0].Content), Ber.Decode(pair[1].Tag, pair[1].Content));
            }).ToList();
        }
    }

    /// <summary>No answer within the timeout.</summary>
    public sealed class TimeoutException : OperationException
    {
        public TimeoutException(string message, IPEndPoint agent) : base(message)
        {
            Agent = agent;
        }

        public IPEndPoint Agent { get; }
    }

    /// <summary>The agent answered with an error status.</summary>
    public sealed class ErrorException : OperationException
    {
        public ErrorException(ISnmpMessage body) : base("error in response: " + body.ErrorStatus + " at index " + body.ErrorIndex)
        {
            Body = body;
        }

        public ISnmpMessage Body { get; }
    }

    public class OperationException : Exception
    {
        public OperationException(string message) : base(message) { }
    }

    /// <summary>Sends requests to one agent and waits for its answer.</summary>
    public static class Messenger
    {
        private static int _requestId = Environment.TickCount & 0x7FFFFF;

        public static int NextRequestId => Interlocked.Increment(ref _requestId) & 0x7FFFFFFF;

        /// <summary>Sends the request and returns the response with the same request id; TimeoutException when none comes.</summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
        {
            using var udp = new UdpClient(receiver.AddressFamily);
            udp.Client.ReceiveTimeout = timeout;
            var bytes = request.ToBytes();
            udp.Send(bytes, bytes.Length, receiver);
            var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            while (DateTime.UtcNow < deadline)
            {
                IPEndPoint from = null;
                byte[] answer;
                try
                {
                    answer = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    break;
                }
                foreach (var message in MessageFactory.ParseMessages(answer, 0, answer.Length, null))
                {
                    if (message.RequestId == request.RequestId || request.Version == VersionCode.V3 && message.PduType == 0xA8)
                    {
                        return message;
                    }
                }
            }
            throw new TimeoutException("request timed out after " + timeout + " ms", receiver);
        }

        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Request(0xA0, version, endpoint, community, variables, timeout);
        }

        public static IList<Variable> GetNext(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Request(0xA1, version, endpoint, community, variables, timeout);
        }

        /// <summary>
        /// Walks the subtree under table with GetNext requests and adds each variable to list. Both walk
        /// modes end at the first OID outside the subtree, at endOfMibView, or at v1's noSuchName.
        /// </summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
        {
            var seed = new Variable(table);
            int count = 0;
            while (true)
            {
                IList<Variable> next;
                try
                {
                    next = GetNext(version, endpoint, community, new List<Variable> { seed }, timeout);
                }
                catch (ErrorException e) when (e.Body.ErrorStatus == ErrorCode.NoSuchName)
                {
                    break;
                }
                if (next.Count == 0)
                {
                    break;
                }
                var variable = next[0];
                if (variable.Data.TypeCode == SnmpDataType.EndOfMibView || !variable.Id.StartsWith(table) || variable.Id.CompareTo(seed.Id) <= 0)
                {
                    break;
                }
                list.Add(variable);
                count++;
                seed = variable;
            }
            return count;
        }

        /// <summary>Sends a v2c trap (or, with inform, an inform request and returns the acknowledged variables).</summary>
        public static IList<Variable> SendTrapV2(VersionCode version, IPEndPoint receiver, OctetString community, IList<Variable> variables, bool inform, int timeout)
        {
            if (inform)
            {
                return Request(0xA6, version, receiver, community, variables, timeout);
            }
            var trap = version == VersionCode.V3
                ? Secure(0xA7, receiver, community, variables, timeout)
                : new TrapV2Message(NextRequestId, version, community, variables);
            using var udp = new UdpClient(receiver.AddressFamily);
            var bytes = trap.ToBytes();
            udp.Send(bytes, bytes.Length, receiver);
            return variables;
        }

        private static IList<Variable> Request(byte pduType, VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            var request = version == VersionCode.V3
                ? Secure(pduType, endpoint, community, variables, timeout)
                : new SnmpMessage(pduType, version, community, NextRequestId, variables);
            var response = request.GetResponse(timeout, endpoint);
            if (response.PduType == 0xA8)
            {
                throw new OperationException("agent reported " + string.Join(", ", response.Variables.Select(y => y.Id)));
            }
            if (response.ErrorStatus != ErrorCode.NoError)
            {
                throw new ErrorException(response);
            }
            return response.Variables;
        }

        /// <summary>
        /// A v3 request of user (noAuthNoPriv): first learns the agent's engine id, boots and time from
        /// its report to an empty request, then sends the scoped PDU.
        /// </summary>
        private static SnmpMessage Secure(byte pduType, IPEndPoint endpoint, OctetString user, IList<Variable> variables, int timeout)
        {
            var probe = Discovery(NextRequestId);
            var report = probe.GetResponse(timeout, endpoint);
            var parameters = report.Parameters;
            var message = new SnmpMessage(pduType, VersionCode.V3, user, NextRequestId, variables);
            message.Header = new Header(NextRequestId, 65507, pduType == 0xA7 ? (byte)0 : (byte)0x04);
            message.Parameters = new SecurityParameters(parameters.EngineId, parameters.EngineBoots, parameters.EngineTime, user);
            message.Scope = new Scope(parameters.EngineId, OctetString.Empty);
            return message;
        }

        internal static SnmpMessage Discovery(int requestId)
        {
            var probe = new SnmpMessage(0xA0, VersionCode.V3, OctetString.Empty, requestId, new List<Variable>());
            probe.Header = new Header(requestId, 65507, 0x04);
            probe.Parameters = new SecurityParameters(OctetString.Empty, 0, 0, OctetString.Empty);
            probe.Scope = new Scope(OctetString.Empty, OctetString.Empty);
            return probe;
        }
    }

    public sealed class AgentFoundEventArgs : EventArgs
    {
        public AgentFoundEventArgs(IPEndPoint agent, Variable variable)
        {
            Agent = agent;
            Variable = variable;
        }

        public IPEndPoint Agent { get; }
        /// <summary>sysDescr.0 for v1/v2c agents; null for v3 (its report carries no readable value).</summary>
        public Variable Variable { get; }
    }

    /// <summary>Finds agents: sends one request (v1/v2c: get sysDescr.0; v3: engine discovery) to a (broadcast) address and reports every answer during the interval.</summary>
    public sealed class Discoverer
    {
        public event EventHandler<AgentFoundEventArgs> AgentFound;

        public async Task DiscoverAsync(VersionCode version, IPEndPoint broadcastAddress, OctetString community, int interval)
        {
            int requestId = Messenger.NextRequestId;
            SnmpMessage request = version == VersionCode.V3
                ? Messenger.Discovery(requestId)
                : new GetRequestMessage(requestId, version, community, new List<Variable> { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.1.0")) });
            using var udp = new UdpClient(broadcastAddress.AddressFamily);
            udp.EnableBroadcast = true;
            var bytes = request.ToBytes();
            await udp.SendAsync(bytes, bytes.Length, broadcastAddress);
            using var source = new CancellationTokenSource(interval);
            while (!source.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udp.ReceiveAsync(source.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException)
                {
                    continue;
                }
                IList<ISnmpMessage> messages;
                try
                {
                    messages = MessageFactory.ParseMessages(result.Buffer, 0, result.Buffer.Length, null);
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var message in messages.Where(y => y.RequestId == requestId || version == VersionCode.V3 && y.PduType == 0xA8))
                {
                    AgentFound?.Invoke(this, new AgentFoundEventArgs(result.RemoteEndPoint, version == VersionCode.V3 ? null : message.Variables.FirstOrDefault()));
                }
            }
        }
    }
}
