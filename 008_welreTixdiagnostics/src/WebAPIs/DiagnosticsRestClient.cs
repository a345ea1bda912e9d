/*
 * Lazily created singleton that posts a diagnostics report to the environment's diagnostics
 * endpoint without a bearer token. Before sending it signs the report by hashing the mail content
 * with a fixed prefix and stamps the device, customer and reseller IDs from GlobalData. The base
 * URL is fixed when the singleton is first built from GlobalData.CurrentEnviroment.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

using welreTix.diagnostics;
using welreTix.diagnostics.Data;

namespace welreTix.diagnostics.WebAPIs
{
    class DiagnosticsRestClient
    {
        #region BaseSettings
        //Testing or other enviroments
        private const string BaseUrlLocal = "https://local.diagnostics.example";

        //Preview enviroments
        private const string BaseUrlPreView = "https://preview.diagnostics.example";

        //Productiv enviroments
        private const string BaseUrlProductiv = "https://diagnostics.example";
        #endregion

        #region Init WebApiClient
        private RestClient _client;

        private static DiagnosticsRestClient _instance;
        public DiagnosticsRestClient()
        {
            this.InitRestClient();
        }
        /// <summary>
        /// Created on first access; later accesses reuse the same client and base URL.
        /// </summary>
        public static DiagnosticsRestClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DiagnosticsRestClient();
                }
                return _instance;
            }
        }
        public bool InitRestClient()
        {
            // Any unlisted environment value falls back to the local URL.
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

        #region POST

        #region DeviceTicket POST
        public bool SendDeviceDiagnosticsReport(SendDiagnosticsReportDto _reportData, bool silent = true)
        {
            // The hash covers only MailContent and is set before the IDs are stamped, so the IDs
            // are not part of it.
            _reportData.AuthHash = GetSha512CompareString(_reportData.MailContent);
            _reportData.DeviceId = GlobalData.DeviceId;
            _reportData.CustomerId = GlobalData.CustomerId;
            _reportData.ResellerId = GlobalData.ResellerId;

            var request = new RestRequest("Diagnostics/SendDeviceDiagnosticsReport", Method.Post);
            var content = JsonConvert.SerializeObject(_reportData);
            request.AddJsonBody(content);
            request.RequestFormat = RestSharp.DataFormat.Json;

            try
            {
                var res = this._client.Execute(request);
                // Silent only hides the status box; an exception is shown in a message box either
                // way.
                if (!silent)
                {
                    MessageBox.Show(res.StatusCode.ToString());
                }
                // Only 202 Accepted counts as success; any other status, 200 included, returns
                // false.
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

        #region Helper
        /// <summary>
        /// Appends each argument's string form to a fixed prefix with no separator, adding nothing
        /// for nulls, and returns the SHA-512 digest as uppercase hex without dashes.
        /// </summary>
        private string GetSha512CompareString(params object[] parameters)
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
            // BitConverter gives e.g. "0A-1B-..."; removing the dashes leaves the 64-byte digest
            // as 128 hex digits.
            return BitConverter.ToString(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(package))).Replace("-", "");
        }
        #endregion


        #endregion
    }
}
