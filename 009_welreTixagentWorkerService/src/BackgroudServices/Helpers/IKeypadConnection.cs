/*
 * Declares the members a keypad connection exposes: a string-returning connection check, an
 * asynchronous Start with a test flag, controller clearing, checks for disconnected, fully
 * connected and running states, and an asynchronous script run that yields an integer.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32.SafeHandles;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using welreTix.netcore;
using welreTix.netcore.Data.Dto;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.Enums;
using welreTix.netcore.Interfaces;
using welreTix.timetracking.Lib;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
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
