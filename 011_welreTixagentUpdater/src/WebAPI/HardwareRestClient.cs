/*
 * Talks to the agent service for the updater: it picks a base URL from
 * GlobalData.CurrentEnviroment, gets a device bearer token, asks which agent version to install,
 * and streams a package to disk. Callers normally go through the lazily created Instance. Every
 * authenticated call first runs CheckToken, which calls GetAuthToken when the shared static
 * CurrentToken is missing or past its expiry. A 401 from the version endpoints clears
 * CurrentToken, so the next call logs in again. Failures are logged and returned as null or false
 * rather than thrown.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using welreTix.agent_Updater.Data;
using welreTix.agent_Updater.ServiceModels;
using Newtonsoft.Json;
using RestSharp;

namespace welreTix.agent_Updater.WebAPI
{
    public class HardwareRestClient
    {
        /// <summary>
        /// InitRestClient, GetRestClientUrl and InitDownloadClient all switch on
        /// GlobalData.CurrentEnviroment to choose among these base URLs.
        /// </summary>
        private const string BaseUrlLocal = "https://linux-agentservices.vendor-test.example/";
        private const string BaseUrlPreView = "https://agentservice.vendor-preview.example/";
        private const string BaseUrlProductiv = "https://agentservice.vendor-production.example/";

        /// <summary>
        /// Static, so one token is shared by all instances; CheckToken fills it and the version
        /// calls clear it after a 401.
        /// </summary>
        public static AuthResponse CurrentToken;
        private RestClient _client;

        private static HardwareRestClient _instance;

        public HardwareRestClient()
        {
            InitRestClient();
        }

        /// <summary>
        /// An unrecognised environment falls back to the local URL. _client keeps the URL chosen
        /// here, so a later change to GlobalData.CurrentEnviroment takes effect only after this is
        /// called again.
        /// </summary>
        public bool InitRestClient()
        {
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
                default:
                    _client = new RestClient(BaseUrlLocal);
                    break;
            }

            return _client != null;
        }

        /// <summary>
        /// Gives the same URL that InitRestClient would use, except that an unrecognised
        /// environment yields an empty string here rather than the local URL.
        /// </summary>
        public string GetRestClientUrl()
        {
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentSate.Local:
                    return BaseUrlLocal;
                case EnviromentSate.Preview:
                    return BaseUrlPreView;
                case EnviromentSate.Productiv:
                    return BaseUrlProductiv;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; the constructor stays public, so other
        /// instances can exist, and they share CurrentToken.
        /// </summary>
        public static HardwareRestClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HardwareRestClient();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Posts the login challenge and returns the token on 200. When the call throws or any
        /// other status comes back, it logs the reason and returns null.
        /// </summary>
        public AuthResponse GetAuthToken()
        {
            AuthResponse result = null;

            var request = new RestRequest("api/auth/deviceupdatertoken", Method.Post);

            // SID string of the Windows account running the process, sent in clear and also folded
            // into the hash.
            var user = WindowsIdentity.GetCurrent().User.Value;

            var loginChallenge = new DeviceLoginChallenge();

            // The hash covers the fixed prefix, then the device ID, then the SID, so swapping the
            // arguments changes the result.
            var hash = GetSha512CompareString(GlobalData.DeviceId, user);
            loginChallenge.AuthHash = hash;
            loginChallenge.DeviceID = GlobalData.DeviceId;
            loginChallenge.CurrentLoggedInDeviceUser = user;

            request.AddJsonBody(loginChallenge);

            RestResponse response = null;

            try
            {
                response = _client.Execute(request);
            }
            catch (Exception ex)
            {
                GlobalData.logger.Warn("GetAuthToken - "+ ex);
            }

            // response is still null when Execute threw; that case was already logged and ends in
            // a null result.
            if (response != null)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    GlobalData.logger.Warn("GetAuthToken - HttpStatusCode: " + response.StatusCode.ToString()
                                           + "DeviceId: " + GlobalData.DeviceId.ToString());
                }
                else
                {
                    result = JsonConvert.DeserializeObject<AuthResponse>(response.Content);
                }
            }

            return result;
        }

        /// <summary>
        /// Makes sure CurrentToken is usable and refreshes it when needed; returns false only when
        /// a refresh was needed and GetAuthToken returned null.
        /// </summary>
        private bool CheckToken()
        {
            var now = DateTime.UtcNow;
            // Starting at 1 makes a missing token count as expired, so the first call always
            // fetches one.
            var result = 1;

            if (CurrentToken != null)
            {
                // Compare looks only at ticks, so Expiration is treated as a UTC time. Example:
                // with Expiration 10:00, a call at 10:01 gives 1 and a refresh, while a call at
                // exactly 10:00 gives 0 and the token is still used.
                result = DateTime.Compare(now, CurrentToken.Expiration);
            }


            if (result > 0)
            {
                AuthResponse token = GetAuthToken();

                if (token != null)
                {
                    CurrentToken = token;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same flow as GetAgentVersionState, but it asks for the dev-preview build with
        /// devPreview=true and sends no productiv or godmode flags.
        /// </summary>
        internal AgentVersionState GetDevPreviewVersionState()
        {
            if (CheckToken())
            {
                var restApiRequest = new RestRequest("api/device/GetAgentVersion?deviceOs=" + GlobalData.OperationSystem + "&runtimeType=" + GlobalData.RuntimeType + "&devPreview=true");

                restApiRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    RestResponse response = _client.Execute(restApiRequest);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<AgentVersionState>(response.Content);
                    }
                    // Dropping the token makes the next CheckToken fetch a new one; this call
                    // still returns null.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        CurrentToken = null;
                    }

                    GlobalData.logger.Info("GetDevPreviewVersionState StatusCode > " + response.StatusCode);

                    return null;
                }
                catch (Exception _ex)
                {
                    GlobalData.logger.Error("GetDevPreviewVersionState" + _ex);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Asks which agent release this device should get. Returns the deserialized state on 200,
        /// and null on a token failure, any other status or an exception.
        /// </summary>
        internal AgentVersionState GetAgentVersionState(AgentMode mode)
        {
           var agentMode = false;

           // Only AgentMode.GodMode sets the godmode query flag; every other mode sends false.
           if (mode == AgentMode.GodMode)
           {
               agentMode = true;

            }

            if (CheckToken())
            {
                // Values are joined in without encoding, and the bools appear as True or False.
                var restApiRequest = new RestRequest("api/device/GetAgentVersion?deviceOs=" + GlobalData.OperationSystem + "&runtimeType=" + GlobalData.RuntimeType + "&productiv=" + GlobalData.IsProductiv + "&godmode=" + agentMode);

                restApiRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    RestResponse response = _client.Execute(restApiRequest);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<AgentVersionState>(response.Content);
                    }
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        CurrentToken = null;
                    }

                    GlobalData.logger.Info("GetAgentVersionState StatusCode > " + response.StatusCode);
                    
                    return null;
                }
                catch (Exception _ex)
                {
                    GlobalData.logger.Error("GetAgentVersionState" + _ex);
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the hex SHA-512 of a fixed prefix followed by each parameter's text, in the order
        /// given. Null parameters add nothing, so (null, x) and (x) hash alike.
        /// </summary>
        public static string GetSha512CompareString(params object[] parameters)
        {
            var compareString = "<HASH_SALT>";
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    compareString += string.Empty;
                    continue;
                }
                // Guids, nullable or not, are appended in their default hyphenated lowercase form.
                if (parameter is Guid?)
                {
                    var parameterValue = (Guid?) parameter;
                    compareString += parameterValue.HasValue ? parameterValue.Value.ToString() : string.Empty;
                }
                else if (parameter is Guid)
                {
                    var parameterValue = (Guid) parameter;
                    compareString += parameterValue.ToString();
                }
                else
                {
                    compareString += parameter.ToString();
                }
            }

            var cryptoService = new System.Security.Cryptography.SHA512CryptoServiceProvider();
            // BitConverter gives uppercase byte pairs joined by hyphens; removing the hyphens
            // leaves 128 hex characters for the 64-byte digest.
            return BitConverter.ToString(cryptoService.ComputeHash(Encoding.UTF8.GetBytes(compareString))).Replace("-", "");
        }
        /// <summary>
        /// Downloads package name from server location path into localPath. The result has three
        /// states: true when the file was written; null when the old file can't be deleted, writing
        /// fails, or the server answers 401 or a 400 whose error is "directory not found"; false
        /// when no token can be had or on any other failed status.
        /// </summary>
        public async Task<bool?> DownloadAsync(string localPath, string name, string path)
        {
            if (CheckToken())
            {
                // A new client per call, built by InitDownloadClient, with no timeout and
                // redirects followed.
                var client = InitDownloadClient();
                RestResponse response;

                // Any earlier file at localPath is removed first, so a failed request leaves no
                // old copy there.
                if (System.IO.File.Exists(localPath))
                {
                    try
                    {
                        System.IO.File.Delete(localPath);
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Error("DownloadAsync ddelete " + ex.Message);
                        return null;
                    }
                }

                // The true arguments make RestSharp URL-encode both name and location.
                var req = new RestRequest("api/download/download/{name}")
                    .AddUrlSegment("name", name, true)
                    .AddQueryParameter("location", path, true)
                    .AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                response = await client.ExecuteAsync(req, Method.Get);
                if (response.IsSuccessful)
                {
                    // Uses the body already held in RawBytes; only when RawBytes is null is a
                    // second request made to stream the content.
                    using (var stream = (response.RawBytes != null) ? new System.IO.MemoryStream(response.RawBytes) : await client.DownloadStreamAsync(req))
                    {
                        try
                        {
                            await WriteData(stream, localPath);

                            return true;
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.Error("DownloadAsync download " +  ex.Message);
                            return null;
                        }
                    }
                }

                // && binds tighter than ||, so this reads as 401, or 400 with a "directory not
                // found" error. Example: a 400 with any other error goes to the else branch and
                // returns false.
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.BadRequest && IsReallyBad(response.ErrorException))
                {
                    GlobalData.logger.Error("not at time " + response.StatusCode + (response.ErrorException != null ? " ex:" + response.ErrorException?.ToString() : " ex null"));

                    return null;
                }
                else
                {
                    GlobalData.logger.Error("not at time " + response.StatusCode);

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the environment the same way as InitRestClient; with ThrowOnAnyError off,
        /// failures stay in the response for DownloadAsync to inspect.
        /// </summary>
        private RestClient InitDownloadClient()
        {
            RestClientOptions client;
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentSate.Local:
                    client = new RestClientOptions(BaseUrlLocal);
                    break;

                case EnviromentSate.Preview:
                    client = new RestClientOptions(BaseUrlPreView);
                    break;

                case EnviromentSate.Productiv:
                    client = new RestClientOptions(BaseUrlProductiv);
                    break;

                default:
                    client = new RestClientOptions(BaseUrlLocal);
                    break;
            }

            client.ThrowOnAnyError = false;
            client.FollowRedirects = true;
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            return new RestClient(client);
        }

        /// <summary>
        /// Exact, case-sensitive match on the message text; a null exception or any other message
        /// gives false.
        /// </summary>
        private bool IsReallyBad(Exception errorException)
        {
            if (errorException != null && errorException.Message == "directory not found")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies stream to localPath in 1 MiB chunks; FileMode.Create truncates an existing file,
        /// and FileShare.None blocks other openers until the file is closed.
        /// </summary>
        async Task WriteData(System.IO.Stream stream, string localPath)
        {
            using (var file = new System.IO.FileStream(localPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 1048576, true))
            {
                var buffer = new byte[1048576];
                var read = 0;
                var total = 0;
                // ReadAsync returns 0 only at end of stream, which ends the loop; a read may fill
                // less than the buffer, so only the bytes read are written.
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await file.WriteAsync(buffer, 0, read);
                    total += read;
                    // Integer division rounds the running total down: 1,500,000 bytes logs 1 MB,
                    // and anything under 1,048,576 logs 0.
                    GlobalData.logger.Debug(string.Format("Downloaded {0} MB", total / 1024 / 1024));
                }
            }
        }

    
    }
}
