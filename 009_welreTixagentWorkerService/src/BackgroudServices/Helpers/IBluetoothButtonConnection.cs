using System.Net.WebSockets;
using System.Text.Json;
using System.Threading.Tasks;

using welreTix.netcore;
using welreTix.netcore.Controller.Agent;
using welreTix.netcore.Data.Dto;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.Enums;
using welreTix.netcore.Data.Utils;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Service.Agent.Helper;
using welreTix.netcore.Service.Rest;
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
