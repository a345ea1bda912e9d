using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Vault;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.TestForGateway
{
    partial class AlternativePingService
    {
        private CancellationToken token;
        private List<DeviceToPing> devices = new List<DeviceToPing>();
        List<BasicDevicesState> basicDevices = new List<BasicDevicesState>();
        /// <summary>
        /// Starts the polling loop as soon as the service is built; cancelling the token stops the
        /// loop after its current delay.
        /// </summary>
        public AlternativePingService(CancellationToken token)
        {
            this.token = token;
            Task.Factory.StartNew(async () => { await StartNew(); }, token);
        }
        /// <summary>
        /// Merges by DeviceId: a known id is handed to TryToChange with the new entry, an unknown
        /// one is appended. Duplicate ids within one call are merged into the first copy.
        /// </summary>
        public async Task AddDevices(List<DeviceToPing> newdevices)
        {
            for (int i = 0; i < newdevices.Count; i++)
            {
                bool isin = false;
                for (int j = 0; j < devices.Count; j++)
                {
                    if (devices[j].DeviceId == newdevices[i].DeviceId) { await TryToChange(devices[j], newdevices[i]); isin = true; break; }
                }
                if (!isin)
                {
                    devices.Add(newdevices[i]);
                }
            }
        }
        /// <summary>
        /// Removes only the first entry with a matching DeviceId; an unknown id changes nothing.
        /// </summary>
        public async Task Remove(Guid deviceId)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i].DeviceId == deviceId)
                {
                    bool trying = true;
                    // Retries until the removal does not throw, so this call does not return while
                    // Remove keeps failing.
                    while (trying)
                    {
                        try
                        {
                            devices.Remove(devices[i]);
                            trying = false;
                        }
                        catch
                        {

                        }
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Waits one second before the first check, then checks the list once every 60000 ms (one
        /// minute) while the token is not cancelled.
        /// </summary>
        private async Task StartNew()
        {
            await Task.Delay(1000);
            while (!token.IsCancellationRequested)
            {
                // An empty list skips DoCall but still waits out the full minute.
                if (devices != null && devices.Count > 0)
                {
                    await DoCall();
                }
                await Task.Delay(60000);
            }
        }
        private async Task DoCall()
        {
        }
    }
}
