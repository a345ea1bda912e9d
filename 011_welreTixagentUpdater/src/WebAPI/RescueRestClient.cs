/*
 * Asks a fixed diagnostics service for an emergency update that matches the installed agent
 * version. The URL does not depend on GlobalData.CurrentEnviroment, and no token is sent. A lazily
 * created Instance holds one RestClient built in the constructor.
 */
using System;
using System.Net;
using System.Net.Cache;
using welreTix.agent_Updater.Data;
using Newtonsoft.Json;
using RestSharp;

namespace welreTix.agent_Updater.WebAPI
{
    class RescueRestClient
    {
        const string RescueUrl = "https://diagnostics.vendor-preview.example";
        private RestClient _client;

        private static RescueRestClient _instance;

        public RescueRestClient()
        {
            InitRescueClient();
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static RescueRestClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RescueRestClient();
                }

                return _instance;
            }
        }

        public bool InitRescueClient()
        {
            _client = new RestClient(RescueUrl);
           
           return _client != null;
        }

        /// <summary>
        /// Returns the deserialized DTO on 200. Any other status is logged at info level and an
        /// exception at error level, and both end in null. The version goes into the query without
        /// encoding.
        /// </summary>
        internal EmergencyUpdateResponseDto GetEmergencyUpdateData()
        {
            var restApiRequest = new RestRequest("api/Emergency/CheckForEmergencyUpdate?agentVersion=" + GlobalData.InstalledAgentVersion);
            try
            {
                RestResponse response = _client.Execute(restApiRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<EmergencyUpdateResponseDto>(response.Content);
                }

                GlobalData.logger.Info("GetEmergencyUpdateData StatusCode > " + response.StatusCode);
            }
            catch (Exception _ex)
            {
                GlobalData.logger.Error("GetEmergencyUpdateData" + _ex);
            }
         

            return null;
        }

    }
}
