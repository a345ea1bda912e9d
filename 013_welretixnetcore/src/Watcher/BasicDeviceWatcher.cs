using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits;
using welreTix.netcore.Watcher;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore
{
    /// <summary>
    /// The gateway's watcher of its basic devices (009's BasicDeviceWatcherService runs it):
    /// loads the devices to watch, checks their power state and heartbeat (DeviceTaskFacktory),
    /// and keeps the last known state of each in <see cref="gateway"/>.
    /// </summary>
    public partial class BasicDeviceWatcher
    {
        /// <summary>
        /// Last known state of each basic device; Set() is signalled after each heartbeat pass.
        /// </summary>
        public readonly GatewayState gateway = new GatewayState();

        private readonly CancellationToken _token;
        private readonly ILogger _logger;
        private readonly DeviceTaskFacktory _facktory = new DeviceTaskFacktory();
        private readonly CustomLimitFactory _limits;

        public BasicDeviceWatcher(CancellationToken token, ILogger logger)
        {
            _token = token;
            _logger = logger;
            // The SNMP/SSH limits of the basic devices; their tickets (one, or a batch as the
            // sender) go out through the ticket queue.
            var tickets = new TicketFactory(token);
            _limits = new CustomLimitFactory(token, (batch, ticket) =>
            {
                foreach (var t in ticket != null ? new List<CreateDeviceTicketDto> { ticket } : (List<CreateDeviceTicketDto>)batch)
                {
                    tickets.AddNewTicket(t);
                }
            });
        }

        /// <summary>
        /// Loads the basic devices this gateway watches.
        /// </summary>
        public async Task InitStart()
        {
            GlobalData.BasicDevicesToSearch = await GlobalData.Connection.GetPingDevicesWithAdapters(GlobalData.DeviceId);
            _logger.LogInformation("BasicDeviceWatcher: " + (GlobalData.BasicDevicesToSearch?.Count ?? 0) + " basic devices to watch");
        }

        /// <summary>
        /// One heartbeat pass over the basic devices.
        /// </summary>
        public async Task WatchDevices()
        {
            await _facktory.WatchDevices();
        }

        /// <summary>
        /// After a heartbeat pass (or one heartbeat interval without one), reloads the devices and
        /// their limit requests from the backend, finds the SNMP version each device answers and
        /// hands them to the limit checks.
        /// </summary>
        public async Task Watch()
        {
            await Task.Run(() => gateway.Wait(_token, TimeSpan.FromSeconds(GlobalData.PingedDevicesTimeStamp)), _token);
            var devices = await GlobalData.Connection.GetPingDevicesWithAdapters(GlobalData.DeviceId);
            if (devices != null)
            {
                GlobalData.BasicDevicesToSearch = devices;
                await new DeviceDiscoverer().InitStart(devices);
                await _limits.TransformDev(devices);
            }
        }

        /// <summary>
        /// States of the basic devices and the signal of a finished heartbeat pass.
        /// </summary>
        public class GatewayState
        {
            private readonly AutoResetEvent _passed = new AutoResetEvent(false);

            public List<BasicDevicesState> BasicDevices { get; } = new List<BasicDevicesState>();

            public void Set() => _passed.Set();

            public void Wait(CancellationToken token, TimeSpan timeout) => WaitHandle.WaitAny(new[] { _passed, token.WaitHandle }, timeout);
        }
    }
}
