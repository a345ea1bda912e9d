using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices.Helpers
{
    /// <summary>
    /// The Puck.js push button on Windows. The button is reached over Bluetooth LE GATT, which the
    /// agent has through BlueZ on Linux only (BluetoothButtonConnection_Linux); the Windows service
    /// has no GATT access, so Start finds no button and the action buttons stay without one.
    /// </summary>
    public class BluetoothButtonConnection_Windows : IBluetoothButtonConnection
    {
        private readonly ILogger<BluetoothButtonConnection_Windows> _logger;
        internal bool isFullConnected;
        internal bool isDisconnected;

        public BluetoothButtonConnection_Windows(ILogger<BluetoothButtonConnection_Windows> logger)
        {
            _logger = logger;
        }

        public Task Start(bool test)
        {
            isDisconnected = false;
            isFullConnected = false;
            _logger.LogInformation("Bluetooth button: no Bluetooth LE access on Windows, no button connected.");
            return Task.CompletedTask;
        }

        public void ClearController()
        {
            isFullConnected = false;
            isDisconnected = false;
        }

        public bool IsDisconnected()
        {
            return isDisconnected;
        }

        public bool IsFullConnected()
        {
            return isFullConnected;
        }
    }
}
