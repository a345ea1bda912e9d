using System;
using System.Threading;
using System.Threading.Tasks;
using welreTix.client.ServiceModels;

namespace welreTix.client.Controller
{
    /// <summary>
    /// Polls the backend for changes of the device's tickets since the last check and raises
    /// TicketChanges with the CheckDeviceTicketsResult as the sender when there are any.
    /// </summary>
    public static class TicketController
    {
        private static int _started;

        public static event EventHandler TicketChanges;

        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

        public static void Start()
        {
            if (Interlocked.Exchange(ref _started, 1) == 1)
            {
                return;
            }
            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(Interval);
                    await CheckForChanges();
                }
            });
        }

        public static async Task CheckForChanges()
        {
            try
            {
                var lookup = DateTimeOffset.Now;
                var result = await GlobalData.Connection.CheckDeviceTicketsChanged(new CheckDeviceTicketRequestModel()
                {
                    DeviceId = GlobalData.DeviceId,
                    CustomerId = GlobalData.CustomerId,
                    LastLookup = GlobalData.LastCheckForChanges
                });
                if (result != null)
                {
                    GlobalData.LastCheckForChanges = lookup;
                    if (result.HasNewChanges || result.HasNewComments || result.HasNewTickets)
                    {
                        TicketChanges?.Invoke(result, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("TicketController CheckForChanges: " + ex);
            }
        }
    }
}
