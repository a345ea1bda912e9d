using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32.SafeHandles;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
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
using welreTix.netcore.Data.Enums;
using welreTix.timetracking.Lib;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    /// <summary>
    /// Contract for a keypad connection; besides start and status checks it can run a keypad script
    /// and returns that script's integer result.
    /// </summary>
    public interface IKeypadConnection
    {
        string IsKeypadConnected();
        Task Start(bool test);
        void ClearController();
        bool IsDisconnected();
        bool IsFullConnected();
        bool IsRunning();
        Task<int> RunKeypadScriptAsync();
    }
}
