/*
 * Wraps the agent service REST API for one device. The base URL comes from
 * GlobalData.CurrentEnviroment, and a device token is fetched by posting a challenge built from
 * hardware data. Each API method first runs CheckToken, which fetches a new token when none is
 * held or the held one has expired, and then sends that token as a Bearer header. Most methods
 * clear the token on a 401, so the next call fetches a fresh one. Failures are logged through
 * GlobalData.logger and turned into null, false, -4 or a zero TimeSpan, except where a 404 with
 * the gateway active is thrown outside a try block. Every request runs synchronously through
 * Execute, including those in methods that return a Task.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;

using welreTix.client.ServiceModels;
using welreTix.client.Models;
using welreTix.client.Controller;
using welreTix.netcore.Controller;

namespace welreTix.client.WebAPI
{
	/// <summary>
	/// Token payload deserialized from the devicetoken endpoint; CheckToken compares Expiration
	/// as-is against DateTime.UtcNow, so the server's value is treated as UTC.
	/// </summary>
	public class AuthResponse
	{
		public DateTime Expiration { get; set; }
		public string Token { get; set; }    
	}
	public class agentServiceRestClient
	{
		private const string BaseUrlLocal = "https://local.agentservice.example/";
		private const string BaseUrlPreView = "https://preview.agentservice.example/";
		private const string BaseUrlProductiv = "https://agentservice.example/";
		private const string BaseUrlTest = "http://127.0.0.1:23462/";

		/// <summary>
		/// Null means no usable token: either none was ever obtained or a 401 cleared it, and
		/// CheckToken then requests a new one.
		/// </summary>
		private AuthResponse CurrentToken;
		RestClient _client;

		/// <summary>
		/// Lazily created by Instance; the constructor is public as well, so other instances can
		/// exist alongside this one.
		/// </summary>
		private static agentServiceRestClient _instance;

		/// <summary>
		/// The bool result of InitRestClient is ignored here, so an instance can exist without a
		/// token; CheckToken retries the token request on the next API call.
		/// </summary>
		public agentServiceRestClient()
		{
			InitRestClient();
		}


		/// <summary>
		/// Creates the shared instance on first access, which also performs the first token request
		/// through the constructor.
		/// </summary>
		public static agentServiceRestClient Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new agentServiceRestClient();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Returns false when no token could be obtained; the client itself is still set up, so
		/// later calls can recover through CheckToken.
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
				case EnviromentSate.Test:
					_client = new RestClient(BaseUrlTest);
					break;
				// Any unlisted environment value falls back to the local base URL.
				default:
					_client = new RestClient(BaseUrlLocal);
					break;
			}
			if (_client == null) return false;

			CurrentToken = GetAuthToken();
			if(CurrentToken == null) 
				return false;
            
			return true;
		}

		/// <summary>
		/// Posts the device challenge without any Authorization header and returns null on a
		/// transport error or a non-200 status; only a 200 body is deserialized.
		/// </summary>
		public AuthResponse GetAuthToken()
		{
			AuthResponse responseJSON = null;
			RestRequest request = new RestRequest("api/auth/devicetoken", Method.Post);

			// The SID string of the Windows account running the process is sent as the logged-in
			// device user.
			var windowsUserIdentity = WindowsIdentity.GetCurrent().User.Value;

			var challenge = new DeviceLoginChallenge();
			// The hash combines the device id with the motherboard and CPU serial numbers, so the
			// same device id from other hardware yields a different hash.
			challenge.AuthHash = GlobalData.GetSha512CompareString(GlobalData.DeviceId, SecurityController.GetMotherBoardSerialNumber(), SecurityController.GetCPUSerialNumber());
			challenge.DeviceID = GlobalData.DeviceId;
			challenge.CurrentLoggedInDeviceUser = windowsUserIdentity;
			request.AddJsonBody(challenge);

			RestResponse response = null;
			try 
			{ 
				// Exceptions from Execute are only logged; response then stays null and the method
				// returns null.
				response = _client.Execute(request); 
			}
			catch (Exception ex) 
			{ 
				GlobalData.logger.Error("GetAuthToken Execute: " + ex.Message); 
			}

			if (response != null)
			{
				if (response.StatusCode != HttpStatusCode.OK)
				{
					GlobalData.logger.Warn("GetAuthToken - HttpStatusCode:" + response.StatusCode.ToString());
				}
				else
				{
					if(response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					responseJSON = JsonConvert.DeserializeObject<AuthResponse>(response.Content);
				}
			}
			return responseJSON;
		}

		/// <summary>
		/// Returns true when a token is usable after the check, refreshing it first if needed;
		/// false means the refresh failed and the caller must not send a request.
		/// </summary>
		private bool CheckToken()
		{
			DateTime dateTime = DateTime.UtcNow;
			// Starting at 1 makes a missing token behave like an expired one, so a null
			// CurrentToken always triggers a fetch.
			int result = 1;
			if (CurrentToken != null)
				result = DateTime.Compare(dateTime, CurrentToken.Expiration);   // 0 equals, <0 lower, >0 higher than the CurrentToken.Expiration

			AuthResponse data = null;

			// Only a strictly later time counts as expired: with Expiration 12:00:00, a check at
			// 12:00:00 keeps the token and one at 12:00:01 fetches a new one.
			if (result > 0)  // The current Token is expired UtcNow > CurrentToken.Expiration
			{
				data = GetAuthToken();
				// A failed refresh leaves the old, expired token in place, so the next call tries
				// to refresh again.
				if (data != null)
				{
					CurrentToken = data;
					return true;
				}
				else
					return false;
			}
			else // The Token is valid
				return true;
		}

		/// <summary>
		/// Success is reported only for 202 Accepted; any other status, a transport error or a
		/// failed token check yields false.
		/// </summary>
		public bool SendHeartBeat()
		{
			if (CheckToken())
			{
				HeadHeartBeatData dto = new HeadHeartBeatData();
				dto.AreRemoteServicesActive = GlobalData.Settings.AreRemoteServicesActive;
				dto.IsRemoteActive = GlobalData.Settings.IsRemoteActive;
				dto.DeviceGuid = GlobalData.DeviceId;

				RestRequest request = new RestRequest("api/Availability/SetHeartbeatDataRemoteServices", Method.Post);
				request.AddJsonBody(JsonConvert.SerializeObject(dto));
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);

					if (response.StatusCode == HttpStatusCode.Accepted)
						return true;
					if (response.StatusCode == HttpStatusCode.Unauthorized)
						CurrentToken = null;

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return false;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("SendHeartBeat ERROR:" + ex.Message);
					return false;
				}
			}
			else
				return false;
		}

		/// <summary>
		/// Returns the deserialized body on 200 and null otherwise, including when no token is
		/// available.
		/// </summary>
		public MaintenanceDto GetMaintenance()
		{
			MaintenanceDto dto = null;
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/Availability/GetMaintenanceDataAgent?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						dto = JsonConvert.DeserializeObject<MaintenanceDto>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetMaintenance Error:" + ex.Message);
					return null;
				}
			}
			return dto;
		}

		/// <summary>
		/// The passed dto is serialized as the request body; the server's 200 response is returned
		/// as a new object, not merged into the argument.
		/// </summary>
		public CustomizingDataDto GetCustomizing(CustomizingDataDto dto)
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetCustomizingData", Method.Post);
				request.AddJsonBody(JsonConvert.SerializeObject(dto));
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						return JsonConvert.DeserializeObject<CustomizingDataDto>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if(response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return null;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetCustomizing ERROR:" + ex.Message);
					return null;
				}
			}
			return null;
        }

		/// <summary>
		/// Returns null for every non-200 outcome, so callers cannot tell an empty server list from
		/// a failure unless the server sends an empty array.
		/// </summary>
		public List<CustomerThirdpartyAppDto> GetThirdPartyApps()
		{
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetCustomerThirdpartyApps", Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						return JsonConvert.DeserializeObject<List<CustomerThirdpartyAppDto>>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return null;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetThirdPartyApps ERROR:" + ex.Message);
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Same request and error pattern as GetThirdPartyApps, against the deployment catalog
		/// endpoint.
		/// </summary>
		public List<DeploymentDataDto> GetSoftwareCatalog()
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetSoftareCatalogeDeploymentData", Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						return JsonConvert.DeserializeObject<List<DeploymentDataDto>>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return null;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetSoftwareCatalog ERROR:" + ex.Message);
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Both 200 and 400 return the response body parsed as an int; a 401, any other status, a
		/// failed token check or an exception yields -4.
		/// </summary>
		public int TriggerDeviceSettingsConfigurationCode(Guid assignmentCode)
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/TriggerDeviceSettingsConfigurationCode?codeId=" + assignmentCode.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					switch (response.StatusCode)
                    {
						case HttpStatusCode.OK:
							// Convert.ToInt32 throws on a non-numeric body, and the catch then
							// turns that into -4.
							return Convert.ToInt32(response.Content);
						case HttpStatusCode.Unauthorized:
							CurrentToken = null;
							// After a 401 the switch falls through to the final return of -4.
							break;
						case HttpStatusCode.BadRequest:
							return Convert.ToInt32(response.Content);
                    }
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("TriggerDeviceSettingsConfigurationCode ERROR:" + ex.Message);
					return -4;
				}
			}
			return -4;
		}

		/// <summary>
		/// The query string carries the current operating system and runtime type, so the server
		/// answers for this agent build.
		/// </summary>
		internal AgentVersionState GetAgentVersionState()
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetAgentVersion?deviceOs=" + GlobalData.OperationSystem.ToString() + "&runtimeType=" + GlobalData.RuntimeType.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						return JsonConvert.DeserializeObject<AgentVersionState>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					// Reached only for non-200 statuses; a 200 has already returned.
					GlobalData.logger.Info("GetAgentVersionState StatusCode > " + response.StatusCode.ToString());

					return null;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetAgentVersionState" + ex);
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// list stays null unless the status is 200, and any exception also returns null.
		/// </summary>
		public List<AgentVersionInfo> GetAllAgentVersionInfo()
        {
			List<AgentVersionInfo> list = null;
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetAllAgentVersionInfos", Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						list = JsonConvert.DeserializeObject<List<AgentVersionInfo>>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetAllAgentVersionInfo Error:" + ex.Message);
					return null;
				}
			}
			return list;
		}

		/// <summary>
		/// Queries the same endpoint as GetServices but for the given device id, and keeps only
		/// entries whose WatchStatus is true.
		/// </summary>
		public List<ServiceDto> GetServiceToWatch(Guid deviceId)
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/Availability/GetServicesClient?deviceId=" + deviceId.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
                    {
						// Where is deferred; the filter runs when ToList materializes it.
						var list = JsonConvert.DeserializeObject<List<ServiceDto>>(response.Content).Where((x) => x.WatchStatus);

						if (list != null)
							return list.ToList();

					}
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;

						// Inside the try, so this throw is logged by the catch and the method
						// returns null.
						if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
							throw new Exception();

						GlobalData.logger.Error("GetServiceToWatch StatusCode:" + response.StatusCode.ToString());
					}
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetServiceToWatch Error:" + ex.Message);
				}
			}

			return null;
        }

		/// <summary>
		/// The filter sends the mandant and reseller ids with a null customer id.
		/// </summary>
		public AgbDataDto GetAgbData()
        {
			AgbDataDto filter = new AgbDataDto()
            {
				AgbMandantId = GlobalData.MandantId,
				AgbResellerId = GlobalData.ResellerId,
				AgbCustomerId = null
			};

			AgbDataDto responseJSON = null;
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetAgbData", Method.Post);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.AddJsonBody(filter);

				RestResponse response = null;
				try 
				{ 
					// A transport exception is only logged, leaving response null so the method
					// returns null.
					response = _client.Execute(request); 
				}
				catch (Exception ex) 
				{ 
					GlobalData.logger.Error("GetAgbData Execute: " + ex.Message); 
				}

				if (response != null)
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;

						// This check sits outside any try, so the exception propagates to the
						// caller instead of being logged here.
						if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
							throw new Exception();

						GlobalData.logger.Warn("GetAgbData - HttpStatusCode:" + response.StatusCode.ToString());
					}
					else
					{
						responseJSON = JsonConvert.DeserializeObject<AgbDataDto>(response.Content);
					}
				}
			}
			return responseJSON;
		}

		/// <summary>
		/// Returns the unfiltered service list for GlobalData.DeviceId, deserialized as Service
		/// rather than ServiceDto.
		/// </summary>
		public List<Service> GetServices()
		{
			List<Service> dto = null;
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/Availability/GetServicesClient?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						dto = JsonConvert.DeserializeObject<List<Service>>(response.Content);
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;
					}

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetServices Error:" + ex.Message);
					return null;
				}
			}
			return dto;
		}
		/// <summary>
		/// Starts from defaults with every Disable flag false, and returns them whenever neither
		/// the server nor the cached file supplies settings.
		/// </summary>
		public ClientUiSettings GetUiSettings()
		{
			ClientUiSettingsDto uIsettings = null;

			ClientUiSettings settings = new ClientUiSettings()
			{
				DisableMainWindow = false,
				DisableCreateTickets = false,
				DisableOpenSettings = false
			};

			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/GetClientUiSettings?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
					{
						uIsettings = JsonConvert.DeserializeObject<ClientUiSettingsDto>(response.Content);
						// The raw settings JSON is cached to LOCAL_UISETTINGS_FILE before parsing,
						// so a later failed request can fall back to it.
						File.WriteAllText(GlobalData.LOCAL_UISETTINGS_FILE, uIsettings.Settings_Json);
						settings = JsonConvert.DeserializeObject<ClientUiSettings>(uIsettings.Settings_Json);
					}
					else
					{
						if (response.StatusCode == HttpStatusCode.Unauthorized)
							CurrentToken = null;

						// Thrown inside the try, so in this case the cache fallback below is
						// skipped and the defaults are returned.
						if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
							throw new Exception();

						// On a non-200 status the last cached settings are used if the file
						// exists.
						if (File.Exists(GlobalData.LOCAL_UISETTINGS_FILE))
							settings = JsonConvert.DeserializeObject<ClientUiSettings>(File.ReadAllText(GlobalData.LOCAL_UISETTINGS_FILE));
					}

				}
				catch (Exception ex)
				{
					// After an exception the method returns the defaults, or whatever settings
					// held before the failure.
					GlobalData.logger.Error("GetUiSettings Error:" + ex.Message);
				}
			}
			return settings;
		}

		/// <summary>
		/// The request runs synchronously before the Task is returned, so awaiting it adds no
		/// concurrency; success requires 202 Accepted.
		/// </summary>
		public Task<bool> SetMaintenace(MaintenanceDto dto)
		{
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/Availability/InsertOrUpdateMaintenanceData", Method.Post);
				request.AddJsonBody(JsonConvert.SerializeObject(dto));
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.Accepted)
						return Task.FromResult(true);

					if (response.StatusCode == HttpStatusCode.Unauthorized)
						CurrentToken = null;

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return Task.FromResult(false);
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("SetMaintenace ERROR:" + ex.Message);
					return Task.FromResult(false);
				}
			}
			else
				return Task.FromResult(false);
		}

		/// <summary>
		/// Unlike SetMaintenace, success here requires 200 OK; the request also completes before
		/// the returned Task.
		/// </summary>
		public Task<bool> SetDeploymentMapping(DeploymentMappingDto dto)
        {
			if (CheckToken())
			{
				RestRequest request = new RestRequest("api/device/SetDeploymentMapping", Method.Post);
				request.AddJsonBody(JsonConvert.SerializeObject(dto));
				request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
				request.RequestFormat = DataFormat.Json;

				try
				{
					var response = _client.Execute(request);
					if (response.StatusCode == HttpStatusCode.OK)
						return Task.FromResult(true);

					if (response.StatusCode == HttpStatusCode.Unauthorized)
						CurrentToken = null;

					if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
						throw new Exception();

					return Task.FromResult(false);
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("SetDeploymentMapping ERROR:" + ex.Message);
					return Task.FromResult(false);
				}
			}
			else
				return Task.FromResult(false);
        }

		/// <summary>
		/// Returns server time minus local time: a server reading of 10:00:05 against a local
		/// 10:00:00 gives +5 seconds, so a positive value means the server clock is ahead.
		/// </summary>
		public TimeSpan GetServerTimeDifference()
		{
			var request = new RestRequest("api/TaskEvent/getDate", Method.Get);
			RestResponse response = null;

			// Without a valid token the zero TimeSpan is returned.
			if (!CheckToken())
				return new TimeSpan();
			request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
			try 
			{
				response = _client.Execute(request); 
			}
			catch (Exception ex) 
			{
				GlobalData.logger.Error("GetServerTimeDifference Execute: " + ex.Message); 
			}

			if (response != null)
			{
				// This throw is outside any try, so a 404 with the gateway active propagates to
				// the caller.
				if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
					throw new Exception();

				if (response.StatusCode != HttpStatusCode.OK)
				{
					GlobalData.logger.Warn("GetServerTimeDifference - HttpStatusCode:" + response.StatusCode.ToString());
				}
				else
				{
					// The body is parsed as a JSON date with its offset, so the subtraction
					// compares absolute instants regardless of time zone.
					var dto = JsonConvert.DeserializeObject<DateTimeOffset>(response.Content);
					return dto - DateTimeOffset.Now;
				}
			}
			// A transport error or a non-200 status gives the same zero TimeSpan as a missing
			// token, which callers cannot tell apart from clocks in sync.
			return new TimeSpan();
		}
	}
}
