using System.Text;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Interfaces;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.SocketInstance
{
    /// <summary>
    /// The deployment queries of the deployment controller: mappings of the devices this agent
    /// deploys for, filtered by their status, and the job calls of DeployAsync.
    /// </summary>
    public partial class ConnectionsMediator
    {
        /// <summary>
        /// The REST client for a gateway configuration (the device's own one for all of them).
        /// </summary>
        public HardwareRestClient GetClientWithConfigurationType(GatewayConfigurationType configurationType)
        {
            return GlobalData.hardwareRestClient;
        }

        /// <summary>
        /// All mappings of the given devices; with onlyOpen those not yet deployed. Null when the
        /// backend answered for none of them.
        /// </summary>
        public async Task<List<DeploymentMappingDto>> GetDeploymentMapping(List<Guid> machineIds, bool onlyOpen, CancellationToken ct = default)
        {
            List<DeploymentMappingDto> mappings = null;
            foreach (var machineId in machineIds)
            {
                ct.ThrowIfCancellationRequested();
                List<DeploymentMappingDto> deviceMappings = null;
                try
                {
                    deviceMappings = await GlobalData.hardwareRestClient.GetDeploymentMappings(machineId);
                }
                catch (Exception)
                {
                }

                if (deviceMappings != null)
                {
                    mappings ??= new List<DeploymentMappingDto>();
                    mappings.AddRange(onlyOpen ? deviceMappings.Where(x => x.IsDeployed != true) : deviceMappings);
                }
            }

            return mappings;
        }

        /// <summary>
        /// The next mapping to deploy: not deployed, not started (or waiting for its conditions),
        /// lowest Index first.
        /// </summary>
        public async Task<DeploymentMappingDto> GetWaitingDeploymentMapping(List<Guid> machineIds, CancellationToken ct = default)
        {
            var mappings = await GetDeploymentMapping(machineIds, true, ct);

            return mappings?.Where(x => x.IsDeployed == null && (x.Status == null || x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.NullPendingTimeout))
                .OrderBy(x => x.Index).FirstOrDefault();
        }

        public async Task<List<DeploymentMappingDto>> GetRunningDeploymentMapping(List<Guid> machineIds, CancellationToken ct = default)
        {
            var mappings = await GetDeploymentMapping(machineIds, false, ct);

            return mappings?.Where(x => x.Status == DeploymentMappingDto.DeploymentMappingStatusEnum.Running).ToList();
        }

        public async Task<DeploymentMappingDto> GetRunningDeploymentMappingByMappingId(Guid mappingId, CancellationToken ct = default)
        {
            var mappings = await GetDeploymentMapping(new List<Guid> { GlobalData.DeviceId }, false, ct);

            return mappings?.FirstOrDefault(x => x.MappingID == mappingId);
        }

        /// <summary>
        /// The mapping as the backend holds it now, with its current conditions; null once it is gone.
        /// </summary>
        public async Task<DeploymentMappingDto> GetDeploymentMappingConditions(DeploymentMappingDto mapping, CancellationToken ct = default)
        {
            var mappings = await GetDeploymentMapping(new List<Guid> { mapping.DeviceID == Guid.Empty ? GlobalData.DeviceId : mapping.DeviceID }, false, ct);

            return mappings?.FirstOrDefault(x => x.MappingID == mapping.MappingID);
        }

        /// <summary>
        /// True when the mapping names a package (its package data or a package id).
        /// </summary>
        public Task<bool> CheckDeploymentPackage(DeploymentMappingDto mapping)
        {
            return Task.FromResult(mapping != null && (mapping.MappingData != null || mapping.DeploymentData != null || mapping.DeploymentDataID != Guid.Empty));
        }

        /// <summary>
        /// The mapping with its package data (MappingData) as the backend holds it; null without.
        /// </summary>
        public async Task<DeploymentMappingDto> GetDeploymentMappingToMsiPackage(DeploymentMappingDto mapping, CancellationToken ct = default)
        {
            var current = await GetDeploymentMappingConditions(mapping, ct);

            return current?.MappingData != null ? current : null;
        }

        /// <summary>
        /// The company this device belongs to, as the gateways know it (customer, else reseller).
        /// </summary>
        public string GetCompanyMarker()
        {
            return (GlobalData.CustomerId ?? GlobalData.ResellerId).ToString();
        }

        /// <summary>
        /// Hands the gateways connected to this device a task outside their schedule (message and
        /// company in the task text); the answers are not waited for.
        /// </summary>
        public Task SendToGateways_OutofSchedule(string message, string companyMarker, CancellationToken ct = default)
        {
            var connections = GlobalData.GatewaySocket?.Connections?.Where(x => x.Sockets != null && x.Sockets.Count > 0).ToList();
            if (connections == null)
                return Task.CompletedTask;

            foreach (var gateway in connections)
            {
                var task = new TaskEventDto
                {
                    TaskEventId = Guid.NewGuid(),
                    SubExtentionText = companyMarker + ";" + message,
                    Creationdate = DateTimeOffset.UtcNow
                };
                _ = gateway.SendTask(task, 4);
            }

            return Task.CompletedTask;
        }

        public async Task<DeviceInfoProvider.DevicesResult> GetDevices()
        {
            var devices = await GetMatchingDevices(new DeviceDto
            {
                ResellerId = GlobalData.ResellerId,
                CustomerId = GlobalData.CustomerId,
                CustomerGroupId = GlobalData.GroupId
            });

            return devices == null
                ? new DeviceInfoProvider.DevicesResult { Result = DeviceInfoProvider.ResultType.Error, ResultMessage = "GetMatchingDevices answered nothing" }
                : new DeviceInfoProvider.DevicesResult { Result = DeviceInfoProvider.ResultType.Success, DeviceList = devices };
        }

        public async Task<DeviceDto> GetLdapImportNeedingSourceDevice(CancellationToken ct = default)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetLdapImportNeedingSourceDevice(GlobalData.DeviceId, ct);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The reseller assignment of this device as the agent holds it.
        /// </summary>
        public Task<Reseller> GetResellerData()
        {
            return Task.FromResult(new Reseller
            {
                DeviceId = GlobalData.DeviceId,
                ResellerId = GlobalData.ResellerId,
                CustomerId = GlobalData.CustomerId,
                GroupId = GlobalData.GroupId
            });
        }

        public async Task<List<ServiceDto>> GetStartServices(ServiceStartup startup)
        {
            try
            {
                return await GlobalData.hardwareRestClient.GetStartServices(GlobalData.DeviceId, startup);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The backend can be reached: the socket connection is up or the REST client holds a token.
        /// </summary>
        public bool IsConnected()
        {
            return IsInit || HardwareRestClient.CurrentToken != null;
        }

        /// <summary>
        /// A ticket state as the device's ticket state change (Finished: Done, Error: Error).
        /// </summary>
        public async Task<bool> SendTicketState(TicketStateData stateData)
        {
            return await ChangeTicketState(new ChanceDeviceTicketStateModel
            {
                TaskId = stateData.TaskId,
                ChangedTaskState = stateData.TaskState == (int)TaskState.Finished ? ChangedTicketState.Done
                    : stateData.TaskState == (int)TaskState.Error ? ChangedTicketState.Error : ChangedTicketState.Running,
                Comment = stateData.Comment
            });
        }

        public async Task<bool> SendDevicePackageProcessTaskTask(string taskName, PackageProcessSaveDto processSave)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendDevicePackageProcessTask(taskName, processSave);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> SendDevicePackageProcessTaskResult(PackageProcessSaveDto processSave)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendDevicePackageProcessTaskResult(processSave);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<OcrDataResult> SendDeviceUsageLimitsUpdate(OcrDataResult ocrData, CancellationToken ct = default)
        {
            try
            {
                return await GlobalData.hardwareRestClient.SendDeviceUsageLimitsUpdate(ocrData, ct);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
