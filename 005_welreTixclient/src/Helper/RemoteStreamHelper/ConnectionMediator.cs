/*
 * Sends each backend request the client makes either to a REST client or, as a fallback, over a
 * socket connection, and keeps two flags that choose the route. While IsOffline is false, a method
 * calls the agent-service or ticket REST client. If that call throws, most methods set IsOffline
 * and, when IsInit shows the socket was set up, repeat the request through SocketInstance. Once
 * offline, requests go straight to the socket path until SetOnline clears the flag. A caught
 * socket failure clears IsInit, which keeps the fallback off until Init succeeds again, and
 * failures come back as null, false, -4 or TimeSpan.Zero except in the few methods noted below.
 */
using welreTix.client.Models;
using welreTix.client.ServiceModels;
using welreTix.client.WebAPI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Windows.System;

namespace welreTix.client.Helper.RemoteStreamHelper
{
    /// <summary>
    /// Both flags are public settable properties, so outside code can force every later request
    /// onto the socket path by setting IsOffline, or mark the socket as ready without going through
    /// Init.
    /// </summary>
    public class ConnectionMediator
    {
        private CancellationToken _token;
        private int _port;
        /// <summary>
        /// Socket used as the fallback transport. Only the token-and-port constructor creates it,
        /// so Init and every fallback branch rely on that constructor having been used.
        /// </summary>
        private SocketInstance _client2;
        private int _selfCount = 900000;
        /// <summary>
        /// True once a REST request has failed. While it is true, each method skips its own REST
        /// request, and only SetOnline or a direct set clears it again.
        /// </summary>
        public bool IsOffline { get; set; }
        /// <summary>
        /// True only after a successful SocketInstance.Init through Init. A caught exception from
        /// any socket fallback resets it, and later calls then stop trying the socket until Init
        /// runs again.
        /// </summary>
        public bool IsInit { get; set; }
        private int count;
        private List<byte[]> _tasks = new List<byte[]>();

        public ConnectionMediator()
        {

        }

        /// <summary>
        /// Starts online with no usable fallback. Token and port are only stored here, and the
        /// socket becomes usable through Init.
        /// </summary>
        public ConnectionMediator(CancellationToken token, int port)
        {
            _client2 = new SocketInstance();
            IsOffline = false;
            IsInit = false;
            _token = token;
            _port = port;
        }

        /// <summary>
        /// The REST call is awaited, so both a synchronous throw and a faulted task land in the
        /// catch below and switch the mediator offline.
        /// </summary>
        public async Task<bool> SetMaintenace(MaintenanceDto dto)
        {
            if (!IsOffline)
            {
                try
                {
                    return await welreTix.client.WebAPI.agentServiceRestClient.Instance.SetMaintenace(dto);
                }
                catch
                {
                    // The flag is set before the socket is tried. Even when the fallback also
                    // fails, the next request goes straight to the offline branch and returns
                    // false at once if IsInit has been cleared.
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.SetMaintenace(dto);
                        }
                        catch
                        {
                            // With IsInit cleared, later calls return false without touching the
                            // socket until Init succeeds again.
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                // REST is not retried on this branch; only SetOnline lets requests reach it again.
                if (IsInit)
                {
                    try
                    {
                        return await _client2.SetMaintenace(dto);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                // Being offline without a prepared socket yields the same false as a failed
                // request, so callers cannot tell the two cases apart.
                return false;
            }
        }

        /// <summary>
        /// Takes the same route as SetMaintenace, with an awaited REST call and then the socket
        /// fallback. False is either the backend's own answer or the result of a failure along the
        /// way.
        /// </summary>
        public async Task<bool> SetDeploymentMapping(DeploymentMappingDto dto)
        {
            if (!IsOffline)
            {
                try
                {
                    return await welreTix.client.WebAPI.agentServiceRestClient.Instance.SetDeploymentMapping(dto);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.SetDeploymentMapping(dto);
                        }
                        catch
                        {
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.SetDeploymentMapping(dto);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The REST call is synchronous and its list is returned directly. A null result therefore
        /// means every available path failed, unless the REST client itself handed back null.
        /// </summary>
        public async Task<List<Service>> GetServices()
        {
            if (!IsOffline)
            {
                try
                {
                    return agentServiceRestClient.Instance.GetServices();
                }
                catch
                {
                    // A throw here marks the whole mediator offline, not just this request, so
                    // every other method also moves to the socket path from now on.
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            // The socket call takes no arguments, the same as the REST call, so
                            // nothing has to be carried over from the failed attempt.
                            return await _client2.GetServices();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetServices();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same fallback shape as GetServices. Null covers a REST failure with no prepared socket,
        /// a socket failure, and the offline case without Init.
        /// </summary>
        public async Task<AgbDataDto> GetAgbData()
        {
            if (!IsOffline)
            {
                try
                {
                    // Not awaited, so the call blocks until the REST client returns, and the
                    // method completes synchronously on the online path.
                    return welreTix.client.WebAPI.agentServiceRestClient.Instance.GetAgbData();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetAgbData();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetAgbData();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Detects REST failure by return code, not by exception: -4 from the REST client triggers
        /// the offline switch and the socket retry. The same -4 comes back when no fallback works,
        /// and because the REST call sits outside any try, an exception from it reaches the caller
        /// without setting IsOffline.
        /// </summary>
        internal async Task<int> TriggerDeviceSettingsConfigurationCode(Guid assignmentGuid)
        {
            if (!IsOffline)
            {
                var result = welreTix.client.WebAPI.agentServiceRestClient.Instance.TriggerDeviceSettingsConfigurationCode(assignmentGuid);
                // Example: REST returns 0, so 0 is returned and IsOffline stays false. REST
                // returns -4 with IsInit true, so the socket result is returned instead.
                if(result == -4)
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.TriggerDeviceSettingsConfigurationCode(assignmentGuid);
                        }
                        catch
                        {
                            IsInit = false;
                            // Keeps the same -4 so callers see one failure code, whichever path
                            // failed.
                            return -4;
                        }
                    }
                    else
                    {
                        return -4;
                    }
                }
                return result;
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.TriggerDeviceSettingsConfigurationCode(assignmentGuid);
                    }
                    catch
                    {
                        IsInit = false;
                        return -4;
                    }
                }
                // Offline without a prepared socket also maps to -4, so the caller cannot tell
                // this case from a REST failure.
                return -4;
            }
        }

        /// <summary>
        /// The REST path passes GlobalData.DeviceId, while the socket call is made without it, so
        /// the device id does not travel through this method on the fallback.
        /// </summary>
        public async Task<List<ServiceDto>> GetServiceToWatch()
        {
            if (!IsOffline)
            {
                try
                {
                    // Synchronous call inside the try, so any exception it raises during the
                    // request is caught here and flips the mediator offline.
                    return agentServiceRestClient.Instance.GetServiceToWatch(GlobalData.DeviceId);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            // Called with no arguments, unlike the REST request above.
                            return await _client2.GetServiceToWatch();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetServiceToWatch();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same fallback pattern as the other getters. Null stands for every failure, and an empty
        /// list can only come from a path that actually answered.
        /// </summary>
        public async Task<List<AgentVersionInfo>> GetAllAgentVersionInfo()
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.agentServiceRestClient.Instance.GetAllAgentVersionInfo();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetAllAgentVersionInfo();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetAllAgentVersionInfo();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The same dto instance is forwarded to whichever path runs, so on a REST failure the
        /// socket receives exactly the object the caller passed in.
        /// </summary>
        public async Task<CustomizingDataDto> GetCustomizing(CustomizingDataDto dto)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.agentServiceRestClient.Instance.GetCustomizing(dto);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetCustomizing(dto);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetCustomizing(dto);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A null result here is also what an offline mediator without a prepared socket returns,
        /// with no separate signal.
        /// </summary>
        public async Task<MaintenanceDto> GetMaintenance()
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.agentServiceRestClient.Instance.GetMaintenance();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetMaintenance();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetMaintenance();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Has no socket fallback. A REST exception is swallowed without setting IsOffline, and
        /// while offline the method returns null at once. It contains no await, so it completes
        /// synchronously even though it returns a Task.
        /// </summary>
        public async Task<List<CustomerThirdpartyAppDto>?> GetThirdPartyApps()
        {
            if (!IsOffline)
            {
                try
                {
                    return agentServiceRestClient.Instance.GetThirdPartyApps();
                }
                catch
                {

                }
            }
            return null;
        }

        /// <summary>
        /// Same shape as GetThirdPartyApps. Null covers being offline, a REST throw or a null REST
        /// result, and a failure leaves the online flag alone, so other methods still try REST.
        /// </summary>
        public async Task<List<DeploymentDataDto>?> GetSoftwareCatalog()
        {
            if (!IsOffline)
            {
                try
                {
                    return agentServiceRestClient.Instance.GetSoftwareCatalog();
                }
                catch
                {

                }
            }
            return null;
        }

        /// <summary>
        /// A heartbeat that throws switches the mediator offline like any other request. Because
        /// REST is not retried while offline, SetOnline must be called before a heartbeat can reach
        /// REST again.
        /// </summary>
        public async Task<bool> SendHeartBeat()
        {
            if (!IsOffline)
            {
                try
                {
                    // The bool from the REST client is passed through unchanged, so false can mean
                    // the backend answered negatively without any switch to offline.
                    return welreTix.client.WebAPI.agentServiceRestClient.Instance.SendHeartBeat();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            // Tries the heartbeat over the socket once; there is no retry loop.
                            return await _client2.SendHeartBeat();
                        }
                        catch
                        {
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.SendHeartBeat();
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only clears IsOffline and leaves IsInit as it is, so the socket stays ready as the
        /// fallback for the next REST failure. Nothing here checks that REST is actually reachable.
        /// </summary>
        internal void SetOnline()
        {
            IsOffline = false;
        }

        /// <summary>
        /// Ticket calls from here on go to welreTixRestClient instead of agentServiceRestClient,
        /// but they share the same IsOffline flag. A failure on either client therefore moves both
        /// groups of calls to the socket path.
        /// </summary>
        public async Task<bool> DeleteTicketById(Guid ticketId)
        {
            if (!IsOffline)
            {
                try
                {
                    // Synchronous REST call. Its bool is returned as is, while exceptions divert
                    // the call to the socket.
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.DeleteTicketById(ticketId);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.DeleteTicketById(ticketId);
                        }
                        catch
                        {
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.DeleteTicketById(ticketId);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Each part passes through the mediator on its own. If the flag flips between parts, the
        /// remaining parts of one upload go over the socket while earlier ones went over REST.
        /// </summary>
        public async Task<PartialUploadInfoModel> UploadAttachmentPartial(PartialAttachmentPackageModel uploadModel)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.UploadAttachmentPartial(uploadModel);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.UploadAttachmentPartial(uploadModel);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.UploadAttachmentPartial(uploadModel);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Null means neither path started the upload, whether because REST threw and no socket was
        /// ready or because the socket call failed.
        /// </summary>
        public async Task<PartialUploadInfoModel> InitAttachmentUpload(UploadAttachmentModel uploadModel)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.InitAttachmentUpload(uploadModel);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.InitAttachmentUpload(uploadModel);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.InitAttachmentUpload(uploadModel);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// False covers both a negative answer from a backend and any failure, and a failure also
        /// switches every later request to the offline route.
        /// </summary>
        public async Task<bool> AddDeviceEvent(TaskEventCreationModel creationModel)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.AddDeviceEvent(creationModel);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.AddDeviceEvent(creationModel);
                        }
                        catch
                        {
                            IsInit = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.AddDeviceEvent(creationModel);
                    }
                    catch
                    {
                        IsInit = false;
                        return false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The nullable list type allows null, which this method uses for every failure case.
        /// </summary>
        public async Task<List<ResellerCustomerClientGroupDto>?> GetClientTicketGroups()
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.GetClientTicketGroups();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetClientTicketGroups();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetClientTicketGroups();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The request model is forwarded unchanged to the socket when REST fails.
        /// </summary>
        public async Task<List<TaskEventDto>> GetDeviceEvents(DeviceTaskEventRequestModel dtrm)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.GetDeviceEvents(dtrm);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetDeviceEvents(dtrm);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetDeviceEvents(dtrm);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The model is adjusted only on the online path, before REST is called. When REST throws,
        /// that same instance goes to the socket, while the offline branch forwards the caller's
        /// model as it arrived.
        /// </summary>
        public async Task<CheckDeviceTicketsResult> CheckDeviceTicketsChanged(CheckDeviceTicketRequestModel model)
        {
            if (!IsOffline)
            {
                model.LastLookup.Add(GlobalData.ServerTimeDifference);
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.CheckDeviceTicketsChanged(model);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.CheckDeviceTicketsChanged(model);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.CheckDeviceTicketsChanged(model);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The REST result is awaited, so a faulted task as well as a synchronous throw leads to
        /// the socket retry.
        /// </summary>
        public async Task<ObservableCollection<CommentDto>> GetPublicTicketCommentList(CommentRequestModel model)
        {
            if (!IsOffline)
            {
                try
                {
                    // Awaiting inside the try is what lets an asynchronous failure be caught here
                    // rather than surfacing to the caller.
                    return await welreTix.client.WebAPI.welreTixRestClient.Instance.GetPublicTicketCommentList(model);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetPublicTicketCommentList(model);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetPublicTicketCommentList(model);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns int?, so null can mark failure while a real count of 0 stays distinct from it.
        /// </summary>
        public async Task<int?> GetPublicTicketCommentCount(Guid taskId, bool includeRelpies)
        {
            if (!IsOffline)
            {
                try
                {
                    // Awaited inside the try for the same reason as the comment list request.
                    return await welreTix.client.WebAPI.welreTixRestClient.Instance.GetPublicTicketCommentCount(taskId, includeRelpies);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetPublicTicketCommentCount(taskId, includeRelpies);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetPublicTicketCommentCount(taskId, includeRelpies);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike its neighbours, the online REST call has no try, so an exception reaches the
        /// caller and IsOffline stays false. On the offline path the filter states come from
        /// GetTaskStates and are written into the model before it goes to the socket, so the
        /// caller's model is changed.
        /// </summary>
        public async Task<ObservableCollection<galrinorTicketDto>> GetDeviceTicketList(DeviceTicketRequestModel model)
        {
            if (!IsOffline)
            {
                // Any exception from this awaited call propagates out of the method.
                return await welreTix.client.WebAPI.welreTixRestClient.Instance.GetDeviceTicketList(model);
            }
            else
            {
                IsOffline = true;
                if (IsInit)
                {
                    // This call runs before the try, so an exception from GetTaskStates is not
                    // caught and IsInit stays true.
                    model.FilteredStates = welreTix.client.WebAPI.welreTixRestClient.Instance.GetTaskStates();
                    try
                    {
                        return await _client2.GetDeviceTicketList(model);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Both socket branches first fill FilteredStates from GetTaskStates, the same way the
        /// offline ticket list does, so the count request and the list request send the same filter
        /// over the socket.
        /// </summary>
        public async Task<int?> GetDeviceTicketListFullCount(DeviceTicketRequestModel model)
        {
            if (!IsOffline)
            {
                try
                {
                    return await welreTix.client.WebAPI.welreTixRestClient.Instance.GetDeviceTicketListFullCount(model);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        // Sits outside the inner try, so a throw from GetTaskStates escapes the
                        // catch block and reaches the caller with IsOffline already set to true.
                        model.FilteredStates = welreTix.client.WebAPI.welreTixRestClient.Instance.GetTaskStates();
                        try
                        {
                            return await _client2.GetDeviceTicketListFullCount(model);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    // Overwrites whatever FilteredStates the caller set before the socket request
                    // is made.
                    model.FilteredStates = welreTix.client.WebAPI.welreTixRestClient.Instance.GetTaskStates();
                    try
                    {
                        return await _client2.GetDeviceTicketListFullCount(model);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Same fallback route as the other ticket calls. The nullable CommentDto lets null report
        /// a failure on every path.
        /// </summary>
        public async Task<CommentDto?> SendDeviceReplyComment(CommentReplyDto myComment)
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTix.client.WebAPI.welreTixRestClient.Instance.SendDeviceReplyComment(myComment);
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.SendDeviceReplyComment(myComment);
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.SendDeviceReplyComment(myComment);
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Has no try blocks. A REST exception reaches the caller without setting IsOffline, and a
        /// socket exception does not clear IsInit. Null comes back only when offline without a
        /// prepared socket, or when a client itself returns null.
        /// </summary>
        public async Task<CommentDto?> SendDeviceComment(CreateCommentDto myComment)
        {
            if (!IsOffline)
            {
                // The synchronous REST result is returned directly; the method only awaits on the
                // socket path.
                return welreTix.client.WebAPI.welreTixRestClient.Instance.SendDeviceComment(myComment);
            }
            if (IsInit)
            {
                // Any exception here propagates, and IsInit keeps its value for later calls.
                return await _client2.SendDeviceComment(myComment);
            }
            return null;
        }

        /// <summary>
        /// Exceptions from either client are not caught, so a REST failure leaves IsOffline false
        /// and reaches the caller.
        /// </summary>
        public async Task<bool> UpdateTicketAccessState(ChangeDeviceTicketAccessState editTicket)
        {
            if (!IsOffline)
            {
                return welreTix.client.WebAPI.welreTixRestClient.Instance.UpdateTicketAccessState(editTicket);
            }
            // The && short-circuits: with IsInit false, the socket is never called and false is
            // returned.
            return IsInit && await _client2.UpdateTicketAccessState(editTicket);
        }

        /// <summary>
        /// Uses the same uncaught pattern as SendDeviceComment. The online path never falls back to
        /// the socket, and null appears only when offline without Init or when a client returns it.
        /// </summary>
        public async Task<galrinorTicketDto?> SendDeviceTicket(CreateDeviceTicketDto myTicket)
        {
            if (!IsOffline)
            {
                // A REST exception here is not turned into an offline switch.
                return welreTix.client.WebAPI.welreTixRestClient.Instance.SendDeviceTicket(myTicket);
            }
            if (IsInit)
            {
                return await _client2.SendDeviceTicket(myTicket);
            }
            return null;
        }

        /// <summary>
        /// Reads the settings through agentServiceRestClient.GetUiSettings online and through the
        /// socket's GetClientUiSettings as the fallback, with null for every failure.
        /// </summary>
        public async Task<ClientUiSettings?> GetClientUiSettings()
        {
            if (!IsOffline)
            {
                try
                {
                    // Synchronous call, so an exception thrown during the request is caught by the
                    // catch below.
                    return agentServiceRestClient.Instance.GetUiSettings();
                }
                catch (Exception ex) 
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            return await _client2.GetClientUiSettings();
                        }
                        catch
                        {
                            IsInit = false;
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetClientUiSettings();
                    }
                    catch
                    {
                        IsInit = false;
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Calls GetServerTimeDifference statically on welreTixRestClient, not through Instance.
        /// TimeSpan.Zero is the failure value, which cannot be told apart from a server clock that
        /// matches exactly, so a caller that adds the result to times gets those times unchanged on
        /// failure.
        /// </summary>
        public async Task<TimeSpan> GetServerTimeDifference()
        {
            if (!IsOffline)
            {
                try
                {
                    return welreTixRestClient.GetServerTimeDifference();
                }
                catch
                {
                    IsOffline = true;
                    if (IsInit)
                    {
                        try
                        {
                            // The socket's time difference is returned unchanged, with no check
                            // against the last value seen over REST.
                            return await _client2.GetServerTimeDifference();
                        }
                        catch
                        {
                            IsInit = false;
                            return TimeSpan.Zero;
                        }
                    }
                    else
                    {
                        return TimeSpan.Zero;
                    }
                }
            }
            else
            {
                if (IsInit)
                {
                    try
                    {
                        return await _client2.GetServerTimeDifference();
                    }
                    catch
                    {
                        IsInit = false;
                        return TimeSpan.Zero;
                    }
                }
                // The same zero as the failure value also comes back when offline without a
                // prepared socket.
                return TimeSpan.Zero;
            }
        }

        public async Task<bool> Init(string data)
        {
            var ipData = GetIPData(data);
            // GetIPData's rejection result carries an empty key, and on this path IsInit is left
            // unchanged.
            if (ipData.Key == "")
            {
                return false;
            }
            if (_client2.PrepareToInit == false)
            {
                // IsInit is overwritten with the outcome, so a failed re-Init turns off a fallback
                // that was working before.
                if (await _client2.Init(ipData.Key, ipData.Value))
                {
                    IsInit = true;
                }
                else
                {
                    IsInit = false;
                }
                return IsInit;
            }
            return false;
        }

        private KeyValuePair<string, int> GetIPData(string data)
        {
            // Text of null, of 4 or fewer characters, or without a colon goes straight to the
            // rejection value without parsing.
            if (data != null && data.Length > 4 && data != null && data.Contains(":"))
            {
                // Splitting on every colon means IPv6 text is broken apart, so only its first
                // segment is ever tried as the address.
                var dataSplit = data.Split(':');
                IPAddress ip;
                int port;
                if (IPAddress.TryParse(dataSplit[0], out ip) && int.TryParse(dataSplit[1], out port))
                {
                    // Only ports 80 and 443 pass; for example, 8080 parses fine but is still
                    // rejected here.
                    if (port == 80 || port == 443)
                    {
                        return new KeyValuePair<string, int>(dataSplit[0], port);
                    }
                }
            }
            // Rejection value for any unparsable input or other port. Its port 1 is never read by
            // Init, which checks only the key.
            return new KeyValuePair<string, int>("", 1);
        }
    }
}
