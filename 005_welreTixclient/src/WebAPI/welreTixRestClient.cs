/*
 * Wraps an HTTP API for device tickets, comments, task events and attachment uploads behind one
 * RestSharp client whose base address depends on the current environment. InitRestClient must run
 * first: it creates the shared client and the singleton instance, gets a bearer token through
 * GetAuthToken, and then stores the server clock offset in GlobalData. Every instance method first
 * calls CheckToken, which reuses the static token until its expiration passes and otherwise asks
 * for a new one; that token is then sent as a bearer header. Each call runs Execute synchronously
 * and logs transport exceptions. It deserializes the JSON body on 200, and otherwise logs the
 * status and returns a failure value such as null, false or zero; a 404 while
 * GlobalData.IsGatewayActivated is set throws instead.
 */
using welreTix.client.Controller;
using welreTix.netcore.Controller;
using welreTix.client.ServiceModels;
using welreTix.client.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace welreTix.client.WebAPI
{
    /// <summary>
    /// All state lives in static fields, so every instance shares the same client and token;
    /// callers normally reach the methods through Instance after InitRestClient has filled it.
    /// </summary>
    public class welreTixRestClient
    {
        /// <summary>
        /// Base addresses, one per environment; InitRestClient picks one from
        /// GlobalData.CurrentEnviroment, and relative resource paths such as api/Ticket/device are
        /// resolved against it.
        /// </summary>
        private const string BaseUrlLocal = "https://local.service.example/";
        private const string BaseUrlPreView = "https://preview.service.example/";
        private const string BaseUrlProductiv = "https://service.example/";
        private const string BaseUrlTest = "http://127.0.0.1:23462/";

        /// <summary>
        /// Prefix put in front of every string that GetSha512CompareString hashes, so changing it
        /// changes every DoubleCheckAuthHash this client sends.
        /// </summary>
        private const string AuthHashSalt = "YOUR_AUTH_HASH_SALT";

        /// <summary>
        /// Shared bearer token that every request reads. CheckToken replaces it once its Expiration
        /// is past, and GetDeviceEvents sets it to null on a 401 so that the next CheckToken
        /// fetches a fresh one.
        /// </summary>
        private static TokenResponse CurrentToken;
        /// <summary>
        /// Single RestClient for all requests, created by InitRestClient; until then any Execute
        /// call on it throws a NullReferenceException, which the per-method catch blocks log.
        /// </summary>
        private static RestClient _client;
        /// <summary>
        /// Set only by InitRestClient, so Instance returns null before initialization.
        /// </summary>
        private static welreTixRestClient _instance;
        public static welreTixRestClient Instance
        { get { return _instance; } }

        public welreTixRestClient() { }


        /// <summary>
        /// Returns false when no token can be obtained, and in that case
        /// GlobalData.ServerTimeDifference is left unchanged. Calling it again creates a new
        /// instance and client and fetches a new token.
        /// </summary>
        public static async Task<bool> InitRestClient()
        {
            _instance = new welreTixRestClient();

            // Any enum value not listed here falls back to the local base address, the same as
            // EnviromentSate.Local.
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentSate.Local:
                    _client = new RestClient(BaseUrlLocal);                    
                    break;
                case EnviromentSate.Preview:

                    _client = new RestClient(BaseUrlPreView);

                    break;
                case EnviromentSate.Productiv:

                    _client = new RestClient(BaseUrlProductiv);

                    break;
                case EnviromentSate.Test:

                    _client = new RestClient(BaseUrlTest);

                    break;
                default:

                    _client = new RestClient(BaseUrlLocal);

                    break;
            }

            
            if (_client == null)
            {
                return false;
            }

            // The first token is fetched here rather than lazily, so a failed login shows up as a
            // false result from initialization.
            CurrentToken = GetAuthToken();

            if (CurrentToken == null)
            {
                return false;
            }

            // Runs only after a token exists, because the time request needs the bearer header;
            // the stored offset is later added to lookup times in CheckDeviceTicketsChanged.
            GlobalData.ServerTimeDifference = await GlobalData.Connection.GetServerTimeDifference();

            return true;
        }
        /// <summary>
        /// Logs the device in without a bearer header and returns the parsed token, or null when
        /// the request throws or the status is not 200. CheckToken and InitRestClient both depend
        /// on this null to mean failure. A 404 with the gateway flag set throws instead of
        /// returning null.
        /// </summary>
        public static TokenResponse GetAuthToken()
        {
            TokenResponse retVal = null;

            var request = new RestRequest("api/auth/deviceforceAsync", Method.Post);


            CheckDeviceLoginChallenge tmpAuthData = new CheckDeviceLoginChallenge();
            // Two independent proofs go into the challenge: a hash from GlobalData's helper over
            // the device id plus the motherboard and CPU serial numbers, and below it this class's
            // salted hash over the device id and the current user id.
            tmpAuthData.AuthHash = GlobalData.GetSha512CompareString(GlobalData.DeviceId, SecurityController.GetMotherBoardSerialNumber(), SecurityController.GetCPUSerialNumber());
            tmpAuthData.DoubleCheckAuthHash = welreTixRestClient.GetSha512CompareString(GlobalData.DeviceId, GlobalData.CurrentUserId);
            tmpAuthData.DeviceID = GlobalData.DeviceId;
            tmpAuthData.CurrentLoggedInDeviceUser = GlobalData.CurrentUserId;
            tmpAuthData.MandantId = GlobalData.MandantId;
            tmpAuthData.ResellerId = GlobalData.ResellerId;
            tmpAuthData.CustomerId = GlobalData.CustomerId;

            // The challenge object is serialized as the JSON request body; the identifying ids
            // travel both in clear fields and inside the hashes.
            request.AddJsonBody(tmpAuthData);

            RestResponse response = null;
            try
            {
                // Exceptions from Execute are caught so that a network failure leaves response
                // null and the method returns null instead of throwing.
                response = _client.Execute(request);
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("GetAuthToken Execute: " + e.Message);
            }

            if (response != null)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {                    
                    // The body is assumed to be a TokenResponse JSON object; a body that does not
                    // parse makes JsonConvert throw out of this method, since only Execute sits
                    // inside the try.
                    retVal = JsonConvert.DeserializeObject<TokenResponse>(response.Content);                    
                }
                else
                {
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // With the gateway flag on, a 404 is raised as a plain exception to the
                        // caller rather than logged, so callers must be ready for it while the
                        // gateway is active.
                        if (GlobalData.IsGatewayActivated)
                            throw new Exception();
                    }

                    GlobalData.logger.Warn("GetAuthToken - HttpStatusCode:" + response.StatusCode.ToString());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns server time minus local time, measured when the response is parsed. For example,
        /// if the server reports 10:00:05 and the local clock reads 10:00:00, the result is +5
        /// seconds. It returns TimeSpan.Zero on any failure.
        /// </summary>
        public static TimeSpan GetServerTimeDifference()
        {
            var request = new RestRequest("api/TaskEvent/getDate", Method.Get);
            RestResponse response = null;
            // CurrentToken is dereferenced before the try block, so calling this with no token
            // throws a NullReferenceException instead of returning zero.
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);

            try
            {
                response = _client.Execute(request);
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("GetServerTimeDifference Execute: " + e.Message);
            }

            if (response != null)
            {

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The response body is parsed as a JSON date with offset; the time spent
                    // receiving it is included in the difference, so the value is only as precise
                    // as the round trip.
                    return JsonConvert.DeserializeObject<DateTimeOffset>(response.Content) - DateTimeOffset.Now;
                }
                else
                {
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                    {
                        if (GlobalData.IsGatewayActivated)
                            throw new Exception();
                    }

                    GlobalData.logger.Warn("GetServerTimeDifference - HttpStatusCode:" + response.StatusCode.ToString());
                }
            }
            return new TimeSpan();
        }

        /// <summary>
        /// Returns the created ticket as sent back by the server, or null when the token check
        /// fails, the request throws or the status is not 200. The same request, log and status
        /// handling is repeated in most methods below, each with its own path and result type.
        /// </summary>
        public galrinorTicketDto SendDeviceTicket(CreateDeviceTicketDto myTicket)
        {
            galrinorTicketDto retVal = null;
            // CheckToken may itself send a login request, so one call here can mean two HTTP round
            // trips.
            if (CheckToken())
            {
                var request = new RestRequest("api/Ticket/device", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(myTicket);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("SendDeviceTicket Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<galrinorTicketDto>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("SendDeviceTicket - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only on a 200; a failed token check, an exception or any other status
        /// yields false, and the response body is ignored.
        /// </summary>
        public bool UpdateTicketAccessState(ChangeDeviceTicketAccessState editTicket)
        {            
            if (CheckToken())
            {
                var request = new RestRequest("api/Ticket/chanceTicketAccesType", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(editTicket);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("SendDeviceTicket Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("SendDeviceTicket - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Posts a new comment and returns the stored comment parsed from the response, or null on
        /// failure. Transport errors and non-200 statuses are logged at Info level here rather than
        /// Error or Warn.
        /// </summary>
        public CommentDto SendDeviceComment(CreateCommentDto myComment)
        {
            CommentDto retVal = null;
            if (CheckToken())
            {
                var request = new RestRequest("api/Comment/sendDevice", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(myComment);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("SendDeviceComment Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<CommentDto>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }
                        GlobalData.logger.Info("SendDeviceComment - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Same flow as SendDeviceComment but posts a reply model to a separate endpoint; the
        /// parsed comment comes back, or null on failure.
        /// </summary>
        public CommentDto SendDeviceReplyComment(CommentReplyDto myComment)
        {
            CommentDto retVal = null;
            if (CheckToken())
            {
                var request = new RestRequest("api/Comment/devicereply", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(myComment);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("SendDeviceReplyComment Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<CommentDto>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("SendDeviceReplyComment - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// The request runs synchronously on the calling thread before the returned task completes.
        /// A failure returns 0, while a 200 with a JSON null body returns null, so callers cannot
        /// tell an empty result from a failed call.
        /// </summary>
        public async Task<int?> GetDeviceTicketListFullCount(DeviceTicketRequestModel model)
        {
            if (CheckToken())
            {
                // Overwrites the caller's FilteredStates with the currently visible task states,
                // so any filter the caller set on the model is replaced before sending.
                model.FilteredStates = GetTaskStates();

                var request = new RestRequest("api/Ticket/deviceticketlistfullcount", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(model);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("GetDeviceTicketListFullCount Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<int?>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetDeviceTicketListFullCount - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Uses the same state filter as the count call, so a count and a page requested with the
        /// same model match. It returns null on failure, while a 200 with an empty JSON array gives
        /// an empty collection.
        /// </summary>
        public async Task<ObservableCollection<galrinorTicketDto>> GetDeviceTicketList(DeviceTicketRequestModel model)
        {

            if (CheckToken())
            {
                model.FilteredStates = GetTaskStates();

                var request = new RestRequest("api/Ticket/devicetickets", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(model);
                
                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("GetDeviceTicketList Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<ObservableCollection<galrinorTicketDto>>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetDeviceTicketList - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the state filter from GlobalData.TaskStatesFiltersData, keeping the order of that
        /// list and only entries whose ShowState is set. If nothing is shown, an empty list is sent
        /// to the server.
        /// </summary>
        public List<CurrentTaskState> GetTaskStates()
        {
            List<CurrentTaskState> retVal = new List<CurrentTaskState>();

            foreach (var myTaskStates in GlobalData.TaskStatesFiltersData)
            {
                if(myTaskStates.ShowState)
                {
                    retVal.Add(myTaskStates.TaskState);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Not async: the count is wrapped in a completed task with Task.FromResult. It returns a
        /// task holding null when the token check fails or the call fails.
        /// </summary>
        public Task<int?> GetPublicTicketCommentCount(Guid taskId, bool includeRelpies)
        {
            if (CheckToken())
            {
                var request = new RestRequest("api/Comment/publicDeviceCount", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                // Both values travel as query parameters; the bool is formatted by ToString as
                // True or False.
                request.AddQueryParameter("taskId", taskId.ToString() );
                request.AddQueryParameter("includeRelpies", includeRelpies.ToString() );

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("GetPublicTicketCommentCount Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return Task.FromResult(JsonConvert.DeserializeObject<int?>(response.Content));
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetPublicTicketCommentCount - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return Task.FromResult<int?>(null);
        }
        /// <summary>
        /// Returns a completed task holding the parsed comment list, or holding null on failure, so
        /// callers must check the awaited value for null.
        /// </summary>
        public Task<ObservableCollection<CommentDto>> GetPublicTicketCommentList(CommentRequestModel model)
        {
            if (CheckToken())
            {
                var request = new RestRequest("api/Comment/publicDevice", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(model);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("GetPublicTicketCommentList Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return Task.FromResult(JsonConvert.DeserializeObject<ObservableCollection<CommentDto>> (response.Content));
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetPublicTicketCommentList - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return Task.FromResult<ObservableCollection<CommentDto>>(null);
        }
        /// <summary>
        /// Returns the server's change summary, or null on failure.
        /// </summary>
        public CheckDeviceTicketsResult CheckDeviceTicketsChanged(CheckDeviceTicketRequestModel model)
        {
            if (CheckToken())
            {
                // Shifts the client-side lookup time onto the server clock by adding the stored
                // offset. With an offset of +5 seconds, a LastLookup of 09:59:00 local becomes
                // 09:59:05 before it is sent. The caller's model is changed in place, so reusing
                // the same model adds the offset again.
                model.LastLookup = model.LastLookup.Add(GlobalData.ServerTimeDifference);

                var request = new RestRequest("api/Ticket/checkdevicetickets", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(model);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("CheckDeviceTicketsChanged Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<CheckDeviceTicketsResult>(response.Content);                       
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Info("CheckDeviceTicketsChanged - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Fetches the latest task events for the request model and, on success, moves
        /// GlobalData.LastEventLookup forward. It returns null on failure.
        /// </summary>
        public List<TaskEventDto> GetDeviceEvents(DeviceTaskEventRequestModel dtrm)
        {
            List<TaskEventDto> retVal = null;

            if (CheckToken())
            {
                var request = new RestRequest("api/TaskEvent/getLastDeviceEventList", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(dtrm);

                RestResponse response = null;
                // The timestamp is taken before the request is sent, so events created on the
                // server while the request is in flight fall after the new lookup time and are
                // fetched again on the next poll rather than missed.
                DateTimeOffset dateTmpOld = DateTimeOffset.Now;
                try
                {                    
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("GetDeviceEvents Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A successful status with a body that does not parse throws here, and
                        // LastEventLookup then stays unchanged.
                        retVal = JsonConvert.DeserializeObject<List<TaskEventDto>>(response.Content);
                        // Eventzeit wird extra um 2 Sekunden zurückgesetzt, um kleine Differenzen zwischen geschwindigkeit der Client-Lookups und dem Server auszugleichen
                        GlobalData.LastEventLookup = dateTmpOld.AddSeconds(-2);
                    }
                    else
                    {
                        // This is the only method that drops the token on 401; CheckToken treats a
                        // null token as expired, so the next call of any method requests a new
                        // one.
                        if(response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            CurrentToken = null;
                        }

                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetDeviceEvents - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Unlike most methods, failure returns an empty list rather than null. A 200 with a JSON
        /// null body can still yield null.
        /// </summary>
        public List<ResellerCustomerClientGroupDto> GetClientTicketGroups()
        {
            List<ResellerCustomerClientGroupDto> retVal = new List<ResellerCustomerClientGroupDto>();

            if (CheckToken())
            {

                // The request is built from global identity values rather than from parameters;
                // MandantId is sent as its string form.
                GetResellerCustomerClientGroupsDto tmpModel = new GetResellerCustomerClientGroupsDto()
                {
                    MandantID = GlobalData.MandantId.ToString(),
                    ResellerId = GlobalData.ResellerId,
                    CustomerId = GlobalData.CustomerId,
                    DeviceId = GlobalData.DeviceId,
                };

                // An empty Guid means no customer group is set, and it is sent as null rather than
                // as the zero Guid.
                if(GlobalData.CustomerGroupId != Guid.Empty)
                {
                    tmpModel.CustomerGroupId = GlobalData.CustomerGroupId;
                }
                else
                {
                    tmpModel.CustomerGroupId = null;
                }

                var request = new RestRequest("api/Ticket/getClientResellerCustomerClientGroups", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(tmpModel);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("GetClientTicketGroups Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<List<ResellerCustomerClientGroupDto>>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("GetClientTicketGroups - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns true only on 200, and in that case records the current local time as the last
        /// event lookup. An exception from Execute returns false at once without the 404 and
        /// gateway check.
        /// </summary>
        public bool AddDeviceEvent(TaskEventCreationModel creationModel)
        {
            if (CheckToken())
            {
                var request = new RestRequest("api/TaskEvent/addDeviceEvent", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(creationModel);

                RestResponse response = null;
                try
                {                    
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("AddDeviceEvent Execute: " + e.Message);
                    return false;
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // This local time has no two-second margin, unlike the value
                        // GetDeviceEvents stores after a poll.
                        GlobalData.LastEventLookup = DateTimeOffset.Now;
                        return true;
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("AddDeviceEvent - HttpStatusCode:" + response.StatusCode.ToString());
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Starts an upload and returns the server's upload info, or null when the token check
        /// fails, the request throws or the status is not 200. Its log messages use the label
        /// UploadAttachment.
        /// </summary>
        public PartialUploadInfoModel InitAttachmentUpload(UploadAttachmentModel uploadModel)
        {
            PartialUploadInfoModel retVal = null;

            if (CheckToken())
            {
                var request = new RestRequest("api/Attachment/clientInitUpload", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(uploadModel);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("UploadAttachment Execute: " + e.Message);
                    return null;
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<PartialUploadInfoModel>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("UploadAttachment - HttpStatusCode:" + response.StatusCode.ToString());
                        return null;
                    }
                }
                else
                {
                    return null;
                }

            }

            return retVal;
        }
        /// <summary>
        /// Sends one package of an attachment and returns the updated upload info from the server,
        /// or null on any failure; the package content is whatever the model carries, serialized as
        /// JSON.
        /// </summary>
        public PartialUploadInfoModel UploadAttachmentPartial(PartialAttachmentPackageModel uploadModel)
        {
            PartialUploadInfoModel retVal = null;

            if (CheckToken())
            {
                var request = new RestRequest("api/Attachment/clientpartialUpload", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddJsonBody(uploadModel);

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Error("UploadAttachmentPartial Execute: " + e.Message);
                    return null;
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        retVal = JsonConvert.DeserializeObject<PartialUploadInfoModel>(response.Content);
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("UploadAttachmentPartial - HttpStatusCode:" + response.StatusCode.ToString());
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Sends a DELETE with the ticket id as a query parameter and no body. It returns true only
        /// on 200.
        /// </summary>
        public bool DeleteTicketById(Guid ticketId)
        {
            if (CheckToken())
            {
                var request = new RestRequest("api/Ticket", Method.Delete);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
                request.AddQueryParameter("ticketId", ticketId.ToString());

                RestResponse response = null;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    GlobalData.logger.Info("DeleteTicketById Execute: " + e.Message);
                }

                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                        {
                            if (GlobalData.IsGatewayActivated)
                                throw new Exception();
                        }

                        GlobalData.logger.Warn("DeleteTicketById - HttpStatusCode:" + response.StatusCode.ToString());
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reports whether a usable token exists, fetching a new one when needed. DateTime.Compare
        /// gives a positive value when now is later than Expiration; with no token, diff stays 1
        /// and forces a login. For example, with an expiration of 12:00:00 UTC a call at 12:00:01
        /// logs in again, while a call exactly at 12:00:00 reuses the old token.
        /// </summary>
        private bool CheckToken()
        {
            // Compared in UTC, so Expiration must also be a UTC value for the comparison to be
            // correct.
            DateTime now = DateTime.UtcNow;
            int diff = 1;
            if (CurrentToken != null)
            {
                diff = DateTime.Compare(now, CurrentToken.Expiration);
            }
            TokenResponse token = null;

            if (diff > 0)
            {
                token = GetAuthToken();

                if (token != null)
                {
                    // The old token is replaced only when a new one arrives; on a failed login the
                    // old token stays in CurrentToken and the next call tries again.
                    CurrentToken = token;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the salted SHA-512 used for DoubleCheckAuthHash. The salt and the string form of
        /// each argument are joined in order with no separator; null arguments add nothing, and
        /// Guids use their default hyphenated format. The result is 128 uppercase hex characters,
        /// for example bytes 0A FF would appear as 0AFF.
        /// </summary>
        private static string GetSha512CompareString(params object[] parameters)
        {
            string rawAuthString = AuthHashSalt;

            foreach (var currentParam in parameters)
            {
                // A null argument adds nothing, so a missing value and an empty string give the
                // same hash.
                if (currentParam == null)
                    rawAuthString += string.Empty;

                else if (currentParam is Guid?)
                {
                    Guid? tmpGuid = (Guid?)currentParam;

                    rawAuthString += tmpGuid.HasValue ? tmpGuid.Value.ToString() : string.Empty;
                }
                else if (currentParam is Guid)
                {
                    Guid tmpGuid = (Guid)currentParam;

                    rawAuthString += tmpGuid.ToString();
                }

                else
                    rawAuthString += currentParam.ToString();
            }
            SHA512CryptoServiceProvider sh512 = new SHA512CryptoServiceProvider();
            // BitConverter writes pairs such as 0A-FF; removing the dashes leaves a plain hex
            // string, which is in uppercase.
            return BitConverter.ToString(sh512.ComputeHash(Encoding.UTF8.GetBytes(rawAuthString))).Replace("-", string.Empty);
        }
    }
}
