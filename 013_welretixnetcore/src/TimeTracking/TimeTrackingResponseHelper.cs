using melraLor.timetracker.Data;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.TimeTracking
{
    /// <summary>
    /// Attendance bookings the time-tracking terminals of this gateway left for the backend
    /// (TimeTrackingRequests.json in the deployments folder), sent on through the time-tracking
    /// client.
    /// </summary>
    public class TimeTrackingResponseHelper
    {
        public TimeTrackingClients Client { get; } = new TimeTrackingClients();

        /// <summary>
        /// The REST client the bookings go through (that of the TimeTracking gateway configuration).
        /// </summary>
        public HardwareRestClient CurrentTTService { get; set; }

        private List<ChachedAutomaticAttendanceTrackingModel> _requests = new List<ChachedAutomaticAttendanceTrackingModel>();

        private static string RequestsPath => Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "TimeTrackingRequests.json");

        public Task FetchTimeTrackingRequests(CancellationToken ct)
        {
            try
            {
                if (File.Exists(RequestsPath))
                    _requests = JsonConvert.DeserializeObject<List<ChachedAutomaticAttendanceTrackingModel>>(File.ReadAllText(RequestsPath)) ?? new List<ChachedAutomaticAttendanceTrackingModel>();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("FetchTimeTrackingRequests: " + ex.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the fetched bookings; once the backend took them they leave the file.
        /// </summary>
        public Task ProcessAllRequests(CancellationToken ct)
        {
            if (_requests.Count == 0 || ct.IsCancellationRequested)
                return Task.CompletedTask;

            var results = GlobalData.welretixRestClient?.WriteAttendanceListInDatabaseByGateway(_requests);
            if (results != null)
            {
                _requests.Clear();
                File.Delete(RequestsPath);
            }

            return Task.CompletedTask;
        }
    }

    public class TimeTrackingClients
    {
        /// <summary>
        /// The client the time tracking of this gateway uses: the one of its TimeTracking
        /// configuration (the default one without such configuration).
        /// </summary>
        public Task<HardwareRestClient> InitializeClients(HardwareRestClient usedClient, GatewayConfiguration timetrackingConfig)
        {
            GlobalData.logger?.LogInformation($"TimeTracking client for gateway configuration {timetrackingConfig?.DeviceID}");
            return Task.FromResult(usedClient);
        }
    }
}
