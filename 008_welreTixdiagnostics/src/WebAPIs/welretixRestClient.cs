/*
 * Wraps a RestSharp client for the diagnostics backend and requests a device token. InitRestClient
 * picks the base address from GlobalData.CurrentEnviroment and falls back to the local address for
 * unknown values. Instance lazily creates one shared client. GetAuthToken builds a login challenge
 * from the device id and two SHA-512 hashes from GetSha512CompareString, posts it as JSON, and
 * returns either the parsed TokenResponse or the collected error text. The trailing classes are
 * the JSON shapes of the request and response.
 */
using welreTix.netcore.Controller;
using welreTix.netcore.WebAPI;
using welreTix.diagnostics.Data;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Text;

namespace welreTix.diagnostics.WebAPIs
{
    public class welretixRestClient
    {
        private const string BaseUrlLocal = "https://local.diag-backend.example/";
        private const string BaseUrlPreView = "https://preview.diag-backend.example/";
        private const string BaseUrlProductiv = "https://diag-backend.example/";
        private const string UserAgent = "welretix.netcore Agent";

        private TokenResponse CurrentToken;

        RestClient _client;

        public welretixRestClient()
        {
            InitRestClient();
        }

        static welretixRestClient _instance;
        /// <summary>
        /// Creates the shared client on first access; the public constructor still allows separate
        /// instances.
        /// </summary>
        public static welretixRestClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new welretixRestClient();
                }
                return _instance;
            }
        }


        /// <summary>
        /// Replaces _client on every call, so calling it again after the environment changes
        /// redirects later requests. Every branch assigns a client, so it returns true unless a
        /// constructor throws.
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
            if (_client == null)
                return false;

            return true;
        }

        /// <summary>
        /// Errors are collected as text in welreTixTokenErrors instead of being thrown.
        /// welreTixTokenResponse is set only on a 200 OK. Empty serial numbers are only recorded,
        /// and the request is still sent.
        /// </summary>
        public CheckTokenResult GetAuthToken(Guid deviceId)
        {
            CheckTokenResult result = new CheckTokenResult();
            result.welreTixTokenErrors = string.Empty;

            TokenResponse response = null;

            // The serial numbers are checked here only to record a warning. They are read again
            // below for the hash.
            if (String.IsNullOrEmpty(SecurityController.GetMotherBoardSerialNumber()))
            {
                result.welreTixTokenErrors += "MotherBoardSerialNumber is Empty!\\n";
            }

            if (String.IsNullOrEmpty(SecurityController.GetCPUSerialNumber()))
            {
                result.welreTixTokenErrors += "CpuSerialNUmber is Empty!\\n";
            }

            var request = new RestRequest("api/auth/deviceforceAsync", Method.Post);
            var postBody = new CheckDeviceLoginChallenge();
            // DoubleCheckAuthHash depends only on the device id and the fixed user agent. AuthHash
            // also includes the motherboard and CPU serial numbers, so changed hardware alters
            // AuthHash but not DoubleCheckAuthHash.
            postBody.DoubleCheckAuthHash = GetSha512CompareString(deviceId, UserAgent);
            postBody.AuthHash = GetSha512CompareString(deviceId, SecurityController.GetMotherBoardSerialNumber(), SecurityController.GetCPUSerialNumber());
            postBody.DeviceID = deviceId;
            postBody.CurrentLoggedInDeviceUser = UserAgent;
            request.AddJsonBody(postBody);

            RestResponse apiResponse = null;
            try
            {
                // An exception here is recorded as text and leaves apiResponse null, which also
                // adds the "response is NULL!" line below.
                apiResponse = _client.Execute(request);
            }
            catch (Exception ex)
            {
                result.welreTixTokenErrors += ex.Message + "\\n";
            }

            if (apiResponse != null)
            {
                if (apiResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    // Only the status name is kept, for example Unauthorized; the body is
                    // discarded.
                    result.welreTixTokenErrors += apiResponse.StatusCode.ToString() + "\\n";
                 }
                else
                {
                    // Deserialized only on 200 OK; a body of JSON null yields a null response
                    // object.
                    response = JsonConvert.DeserializeObject<TokenResponse>(apiResponse.Content);
                    result.welreTixTokenResponse = response;
                }
            }
            else
            {
                result.welreTixTokenErrors += "response is NULL!\\n";
            }

            return result;
        }

        /// <summary>
        /// Appends each argument's string form to a fixed prefix, in order and without separators,
        /// then returns the SHA-512 of the UTF-8 bytes as 128 uppercase hex digits. Null arguments
        /// add nothing, so (id, null, x) hashes the same as (id, x).
        /// </summary>
        public string GetSha512CompareString(params object[] parameters)
        {
            String returnString = "<HASH_SALT>";
            foreach (var p in parameters)
            {
                if (p == null)
                {
                    returnString += String.Empty;
                }
                else if (p is Guid?)
                {
                    Guid? g = (Guid?)p;
                    returnString += g.HasValue ? g.Value.ToString() : String.Empty;
                }
                else if (p is Guid)
                {
                    Guid g = (Guid)p;
                    returnString += (g).ToString();
                }
                else
                {
                    returnString += p.ToString();
                }
            }

            System.Security.Cryptography.SHA512CryptoServiceProvider sha512 = new System.Security.Cryptography.SHA512CryptoServiceProvider();

            return BitConverter.ToString(sha512.ComputeHash(Encoding.UTF8.GetBytes(returnString))).Replace("-", "");
        }
    }

    #region -------- classes --------

    /// <summary>
    /// Property names match the JSON fields for Newtonsoft. CheckTokenResult reads Session.Token to
    /// decide whether a token is active.
    /// </summary>
    public class TokenResponse
    {
        public SessionDto Session { get; set; }
        public DateTime Expiration { get; set; }
        public bool FirstLogin { get; set; }
        public bool PasswordReset { get; set; }
    }
    public class SessionDto
    {
        public Guid AccountId { get; set; }
        public string CurrentPosition { get; set; }
        public DateTime? LastActivity { get; set; }
        public DateTime? LastLogIn { get; set; }
        public string NotificationChannelDroid { get; set; }
        public string NotificationChanneliOS { get; set; }
        public string NotificationChannelUWP { get; set; }
        public SessionState Status { get; set; }
        public string Token { get; set; }
        public string TwoLetterISOLanguageName { get; set; }
    }
    /// <summary>
    /// Sent as the JSON body of the device token request; DeviceID and both hashes are computed
    /// from the same device id.
    /// </summary>
    public class CheckDeviceLoginChallenge
    {
        public Guid DeviceID { get; set; }
        public string AuthHash { get; set; }
        public string DoubleCheckAuthHash { get; set; }
        public string CurrentLoggedInDeviceUser { get; set; }
    }

    #endregion
}
