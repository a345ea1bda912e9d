// Stand-in for the product's backend server (the server that commands the devices), not rebuilt.
// Its SignalR hubs (hubs/development, UpdateHub, GatewayHub…): every call a client makes is kept
// like a REST body; what the backend sends to clients is pushed by a run through /_stub/hub/….
using System.Buffers;
using System.Text.Json;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Protocol;

namespace welreTix.backend
{
    public class StubHub : Hub
    {
        readonly Store _store;
        readonly ILogger<StubHub> _logger;

        public StubHub(Store store, ILogger<StubHub> logger)
        {
            _store = store;
            _logger = logger;
        }

        string HubKey => (string)Context.Items["hub"];

        /// <summary>Each hub path is a group, so a push reaches the clients of that hub only.</summary>
        public override async Task OnConnectedAsync()
        {
            var hub = Store.Key(Context.GetHttpContext()?.Request.Path.Value);
            Context.Items["hub"] = hub;
            _store.Connected(hub, 1);
            _store.Clients[Context] = hub;
            await Groups.AddToGroupAsync(Context.ConnectionId, hub);
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _store.Connected(HubKey, -1);
            _store.Clients.TryRemove(Context, out _);
            return Task.CompletedTask;
        }

        /// <summary>Every client call arrives here (see RecordingHubProtocol), whatever its name.</summary>
        public void Record(string method, string arguments)
        {
            _logger.LogInformation("HUB {Hub} {Method}", HubKey, method);
            _store.Receive("HUB", HubKey + "/" + method, "", "application/json", System.Text.Encoding.UTF8.GetBytes(arguments));
        }
    }

    /// <summary>
    /// The JSON hub protocol, except that a client invocation of any method is handed to
    /// StubHub.Record with the method name and the raw JSON argument array, so the stand-in
    /// needs no hub method per name and argument count.
    /// </summary>
    public class RecordingHubProtocol : IHubProtocol
    {
        const byte RecordSeparator = 0x1e;
        readonly JsonHubProtocol _inner = new();

        public string Name => _inner.Name;
        public int Version => _inner.Version;
        public TransferFormat TransferFormat => _inner.TransferFormat;
        public bool IsVersionSupported(int version) => _inner.IsVersionSupported(version);
        public void WriteMessage(HubMessage message, IBufferWriter<byte> output) => _inner.WriteMessage(message, output);
        public ReadOnlyMemory<byte> GetMessageBytes(HubMessage message) => _inner.GetMessageBytes(message);

        public bool TryParseMessage(ref ReadOnlySequence<byte> input, IInvocationBinder binder, out HubMessage message)
        {
            var end = input.PositionOf(RecordSeparator);
            if (end != null)
            {
                using var doc = JsonDocument.Parse(input.Slice(0, end.Value));
                var root = doc.RootElement;
                if (root.TryGetProperty("type", out var type) && type.GetInt32() == HubProtocolConstants.InvocationMessageType)
                {
                    var id = root.TryGetProperty("invocationId", out var i) ? i.GetString() : null;
                    var args = root.TryGetProperty("arguments", out var a) ? a.GetRawText() : "[]";
                    message = new InvocationMessage(id, nameof(StubHub.Record), new object[] { root.GetProperty("target").GetString(), args });
                    input = input.Slice(input.GetPosition(1, end.Value));
                    return true;
                }
            }
            return _inner.TryParseMessage(ref input, binder, out message);
        }
    }
}
