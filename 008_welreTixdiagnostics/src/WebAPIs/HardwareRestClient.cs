/*
 * Lazily created singleton for the agent service: it requests a device token and posts diagnostics
 * reports authenticated with that token. GetAuthToken signs a challenge with a SHA-512 hash of the
 * device ID and two hardware serials, posts it with the current Windows user's SID, and gathers
 * every problem as newline-ended text in CheckTokenResult.HardwareTokenErrors instead of throwing.
 * A successful reply is kept both in the result and in the static CurrentToken.
 * SendDeviceDiagnosticsReport then needs an AuthResponse to build the Bearer header.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;

using welreTix.netcore.Controller;
using welreTix.diagnostics.Data;

namespace welreTix.diagnostics.WebAPIs
{
    public class HardwareRestClient
    {
        #region BaseSettings
        //Testing or other enviroments
        private const string BaseUrlLocal = "https://local.agentservice.example/";

        //Preview enviroments
        private const string BaseUrlPreView = "https://preview.agentservice.example/";

        //Productiv enviroments
        private const string BaseUrlProductiv = "https://agentservice.example/";
        #endregion

        /// <summary>
        /// Set on every 200 reply, to null if the body could not be parsed; other failures leave it
        /// unchanged.
        /// </summary>
        public static AuthResponse CurrentToken;

        #region Init WebApiClient
        private RestClient _client;

        private static HardwareRestClient _instance;
        public HardwareRestClient()
        {
            this.InitRestClient();
        }
        /// <summary>
        /// Created on first access with the base URL of the environment current at that moment.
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
        public bool InitRestClient()
        {
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentSate.Local:
                    this._client = new RestClient(BaseUrlLocal);
                    break;
                case EnviromentSate.Preview:
                    this._client = new RestClient(BaseUrlPreView);
                    break;
                case EnviromentSate.Productiv:
                    this._client = new RestClient(BaseUrlProductiv);
                    break;
                default:
                    this._client = new RestClient(BaseUrlLocal);
                    break;
            }

            if (this._client == null)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Auth
        public CheckTokenResult GetAuthToken(Guid deviceId)
        {
            CheckTokenResult checkTokenResult = new CheckTokenResult();
            // Starts empty so callers can treat an empty string as success; each problem adds one
            // line.
            checkTokenResult.HardwareTokenErrors = string.Empty;
            AuthResponse authResponse = null;
            RestResponse response = null;

            string motherBoardSerialNumber = SecurityController.GetMotherBoardSerialNumber();
            // A missing serial is recorded but the request is still sent, hashing an empty string
            // in its place.
            if (string.IsNullOrEmpty(motherBoardSerialNumber))
            {
                checkTokenResult.HardwareTokenErrors += "MotherBoardSerialNumber is Empty!\n";
            }

            string cpuSerialNumber = SecurityController.GetCPUSerialNumber();
            if (string.IsNullOrEmpty(cpuSerialNumber))
            {
                checkTokenResult.HardwareTokenErrors += "CpuSerialNUmber is Empty!\n";
            }

            try
            {
                var request = new RestRequest("api/auth/devicetoken", Method.Post);
                // SID string of the process's Windows account; inside the try so a failure here is
                // recorded like a send error.
                string currentUserSid = WindowsIdentity.GetCurrent().User.Value;
                DeviceLoginChallenge challenge = new DeviceLoginChallenge();
                // Same concatenation as GetSha512CompareString below: prefix + device GUID + board
                // serial + CPU serial, e.g. prefix + "3f2504e0-4f89-11d3-9a0c-0305e82c3301" +
                // board + CPU.
                challenge.AuthHash = GetSha512CompareString(deviceId, motherBoardSerialNumber, cpuSerialNumber);
                challenge.DeviceID = deviceId;
                challenge.CurrentLoggedInDeviceUser = currentUserSid;
                request.AddJsonBody(challenge);
                // An exception here leaves response null, so the result gets both the exception
                // message and "response is NULL!".
                response = this._client.Execute(request);
            }
            catch (Exception exe)
            {
                checkTokenResult.HardwareTokenErrors = checkTokenResult.HardwareTokenErrors + exe.Message + "\n";
            }

            if (response != null)
            {
                // Only 200 OK is accepted; other codes add their enum name, e.g. "Unauthorized\n".
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    checkTokenResult.HardwareTokenErrors = checkTokenResult.HardwareTokenErrors + response.StatusCode.ToString() + "\n";
                }
                else
                {
                    try
                    {
                        authResponse = JsonConvert.DeserializeObject<AuthResponse>(response.Content);
                    }
                    catch (Exception exe)
                    {
                        checkTokenResult.HardwareTokenErrors = checkTokenResult.HardwareTokenErrors + exe.Message + "\n";
                    }
                    // Assigned even when parsing threw, in which case both hold null and the error
                    // text is non-empty.
                    checkTokenResult.HardwareTokenResponse = authResponse;
                    CurrentToken = authResponse;
                }
            }
            else
            {
                checkTokenResult.HardwareTokenErrors += "response is NULL!\n";
            }
            return checkTokenResult;
        }
        #endregion

        #region Helper
        /// <summary>
        /// Builds the same uppercase 128-digit hex SHA-512 string as DiagnosticsRestClient's
        /// helper, from the same prefix and each non-null argument's string form.
        /// </summary>
        public string GetSha512CompareString(params object[] parameters)
        {
            string package = "AUTH_HASH_SALT_PLACEHOLDER";
            foreach (var p in parameters)
            {
                if (p == null)
                {
                    package += string.Empty;
                }
                else if (p is Guid? && p != null)
                {
                    Guid? guid = (Guid?)p;
                    package += guid.HasValue ? guid.Value.ToString() : string.Empty;
                }
                else if (p is Guid)
                {
                    Guid guid = (Guid)p;
                    package += guid.ToString();
                }
                else
                {
                    package += p.ToString();
                }
            }
            SHA512CryptoServiceProvider sha512 = new SHA512CryptoServiceProvider();
            return BitConverter.ToString(sha512.ComputeHash(Encoding.UTF8.GetBytes(package))).Replace("-", "");
        }
        #endregion

        #region POST
        public bool SendDeviceDiagnosticsReport(AuthResponse _token, SendDiagnosticsReportDto _reportData, bool silent = true)
        {
            var request = new RestRequest("api/Report/SendDeviceDiagnosticsReport", Method.Post);
            var content = JsonConvert.SerializeObject(_reportData);
            request.AddJsonBody(content);
            // The token string from GetAuthToken is sent as the Bearer credential; the report
            // carries no content hash on this route.
            request.AddHeader("Authorization", "Bearer " + _token.Token);
            request.RequestFormat = RestSharp.DataFormat.Json;

            try
            {
                var res = this._client.Execute(request);
                if (!silent)
                {
                    MessageBox.Show(res.StatusCode.ToString());
                }
                // As with the other client, only 202 Accepted returns true.
                if (res.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exe)
            {
                MessageBox.Show(exe.ToString());
                return false;
            }
        }
        #endregion
    }
}
