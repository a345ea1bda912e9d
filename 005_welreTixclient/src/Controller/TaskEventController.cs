using System;
using System.Threading;
using System.Threading.Tasks;
using welreTix.client.ServiceModels;

namespace welreTix.client.Controller
{
    /// <summary>
    /// Polls the backend for the device's new events since the last lookup and raises TaskEvent
    /// with the List&lt;TaskEventDto&gt; as the sender when there are any.
    /// </summary>
    public static class TaskEventController
    {
        private static int _started;

        public static event EventHandler TaskEvent;

        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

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
                    await CheckForEvents();
                }
            });
        }

        public static async Task CheckForEvents()
        {
            try
            {
                var events = await GlobalData.Connection.GetDeviceEvents(new DeviceTaskEventRequestModel()
                {
                    DeviceId = GlobalData.DeviceId,
                    LastLookup = GlobalData.LastEventLookup
                });
                // The REST client moves GlobalData.LastEventLookup on success.
                if (events != null && events.Count > 0)
                {
                    TaskEvent?.Invoke(events, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("TaskEventController CheckForEvents: " + ex);
            }
        }
    }
}
