using System.Management;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    /// <summary>
    /// The USB keypad (Vaydeer) on Windows: it is found among the plug-and-play devices. Its key
    /// presses arrive as keyboard input in the user's session, which the service cannot read, so
    /// Start only records whether the keypad is there and no script result is read.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class KeypadConnection_Windows : IKeypadConnection
    {
        private readonly ILogger<KeypadConnection_Windows> _logger;

        internal bool isFullConnected;
        internal bool isDisconnected;
        internal bool isRunning;

        public KeypadConnection_Windows(ILogger<KeypadConnection_Windows> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The device id of the first plug-and-play device named Vaydeer, or null if there is none.
        /// </summary>
        public string IsKeypadConnected()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%Vaydeer%' OR Manufacturer LIKE '%Vaydeer%'");
                foreach (ManagementObject device in searcher.Get())
                {
                    var id = device["PNPDeviceID"]?.ToString();
                    _logger.LogInformation("Keypad = " + id);
                    return id;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsKeypadConnected: " + ex.Message);
            }
            return null;
        }

        public Task Start(bool test)
        {
            isDisconnected = false;
            isFullConnected = IsKeypadConnected() != null;
            isRunning = isFullConnected;
            return Task.CompletedTask;
        }

        public void ClearController()
        {
            isDisconnected = true;
            isRunning = false;
        }

        public bool IsDisconnected()
        {
            return isDisconnected;
        }

        public bool IsFullConnected()
        {
            return isFullConnected;
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        /// <summary>
        /// No key report can be read from the service: 0, no key.
        /// </summary>
        public Task<int> RunKeypadScriptAsync()
        {
            return Task.FromResult(0);
        }
    }
}
