using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;

using welretix.netcore;
using welretix.netcore.Controller.Agent;
using welretix.netcore.Data.Dto;
using welretix.netcore.Data.Dto.Gateway;
using welretix.netcore.Data.Enums;
using welretix.netcore.Data.Utils;
using welretix.netcore.Interfaces;
using welretix.netcore.Service.Agent.Helper;
using welretix.netcore.Service.Rest;
using welreTix.timetracking.Lib;
using welreTix.timetracking.Lib.Interface;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    /// <summary>
    /// Contract for a Bluetooth button connection; Start takes a test flag, and the two status
    /// checks report disconnected and fully connected states separately.
    /// </summary>
    public interface IBluetoothButtonConnection
    {
        Task Start(bool test);
        void ClearController();
        bool IsDisconnected();
        bool IsFullConnected();
    }
}
