/*
 * Holds run settings for two binary sets: gateway files on port 3001 and ZTD files on port 3000,
 * each taken from a fixed deployment directory, plus an optional request factory.
 */
using System;
using Lww.Models;
using welreTix.netcore.Data.Dto.Gateway;
using Newtonsoft.Json;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    public sealed class GatewayLwwOptions
    {
        /// <summary>
        /// Null unless assigned.
        /// </summary>
        public Func<GatewayConfiguration, LwwRunRequest>? RequestFactory { get; set; }
        public LwwRunRequest GatewayFiles { get; set; } = new LwwRunRequest
        {
            BinaryDirectory = welreTix.netcore.GlobalData.PATH_AGENT_DEPLOYMENTS_GATEWAYFILES,
            Port = 3001 // 👈 Gateway bei Port 3001
        };
        public LwwRunRequest ZtdFiles { get; set; } = new LwwRunRequest
        {
            BinaryDirectory =  welreTix.netcore.GlobalData.PATH_AGENT_DEPLOYMENTS_ZTD,
            Port = 3000
        };
    }
}
