/*
 * Asks the user to approve a request and reports the answer to the server as a device task event.
 * With the int constructor, the events are remote-process accepted or refused. A background loop
 * then waits up to one minute for an answer and, if none comes, sends a refusal tagged with the OS
 * caption and " Timeout". The parameterless constructor yields device-details events and has no
 * timeout. The accept and deny buttons clear _isBusy, which ends the wait, then send their event
 * and close the window.
 */
using welreTix.client.ServiceModels;
using System;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace welreTix.client.Controls
{
    public partial class RemoteRequestWindow : System.Windows.Window
    {
        /// <summary>
        /// Only whether this has a value matters, since that picks remote-process event types over
        /// device-details ones.
        /// </summary>
        private int? _type;
        public TaskEventDto TaskEventData { get; set; }
        /// <summary>
        /// Stays true until a button is clicked, and the background wait loop reads it to learn
        /// that an answer was given.
        /// </summary>
        private bool _isBusy = true;
        string version = "";

        public RemoteRequestWindow()
        {
            InitializeComponent();
        }

        public RemoteRequestWindow(int type)
        {
            InitializeComponent();
            _type = type;

            RemoteUser.Text = RemoteUser.Text + " .Bitte, schließen Ihre Arbeit Sie bevor das zu zustimmen.";
            version = GetOsVersion();

            ThreadPool.QueueUserWorkItem(async (x) =>
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                GlobalData.logger.Error("request founded" + DateTime.Now.ToString("hh:mm:ss"));
                // Polls every 10 ms. A click after, say, 20 seconds breaks the loop before the
                // one-minute cancel, so no timeout event is sent.
                while (!tokenSource.Token.IsCancellationRequested)
                {
                    await Task.Delay(10);

                    if (!_isBusy) break;
                }
                GlobalData.logger.Error("request founded" + DateTime.Now.ToString("hh:mm:ss") + " " + _type.HasValue.ToString());
                if (tokenSource.Token.IsCancellationRequested)
                {
                    await SendDeviceEvent(_type.HasValue ? (int)EventTypes.RemoteTypes.RemoteProcessRefused : (int)EventTypes.DeviceTypes.DeviceDetailsRefused, version + " Timeout");
                }
            });

        }

        #region [Events]
        private async void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            _isBusy = false;
            await SendDeviceEvent(_type.HasValue ? (int)EventTypes.RemoteTypes.RemoteProcessAccepted : (int)EventTypes.DeviceTypes.DeviceDetailsAccepted);
            this.Close();
        }

        private async void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            _isBusy = false;
            await SendDeviceEvent(_type.HasValue ? (int)EventTypes.RemoteTypes.RemoteProcessRefused : (int)EventTypes.DeviceTypes.DeviceDetailsRefused);
            this.Close();
        }
        #endregion

        #region [Methods]
        private async Task<bool> SendDeviceEvent(int type, string subText = null)
        {
            // TaskEventData must be set before either button or the timeout fires, since its
            // reference and task ids are read here.
            var taskEvent = new TaskEventCreationModel()
            {
                EventReferenceId = TaskEventData.EventReferenceId,
                RefTaskId = TaskEventData.RefTaskId,
                UserName = GlobalData.CurrentUserName,
                TaskEventType = TaskEventType.Device,
                TaskEventSubType = type,
                SubExtentionText = subText
            };

            return await GlobalData.Connection.AddDeviceEvent(taskEvent);
        }
        #endregion

        #region [Get Version]

        private string GetOsVersion()
        {
            string s = string.Empty;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
                using (var collection = searcher.Get())
                {
                    // Takes the first operating system's caption, or Unknown if the query returns
                    // none, while an exception leaves the result empty.
                    var result = collection.OfType<ManagementObject>().FirstOrDefault()?
                               .GetPropertyValue("Caption").ToString() ?? "Unknown";
                    s += result;
                }

                return s;
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("GetWindowsVersion ERROR: " + e);
                return s;
            }
        }
        #endregion
    }
}
