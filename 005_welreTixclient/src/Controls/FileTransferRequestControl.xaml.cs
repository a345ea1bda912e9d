/*
 * Provides a window that answers a file transfer request. Either button builds a device task event
 * that copies the reference and task ids from TaskEventData and adds the current user name, sends
 * it, and closes the window.
 */
using welreTix.client.ServiceModels;
using welreTix.client.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für FileTransferRequestControl.xaml
    /// </summary>
    public partial class FileTransferRequestControl : Window
    {
        public TaskEventDto TaskEventData { get; set; }

        public FileTransferRequestControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Accept and deny differ only in the sub-type they pass, 18 or 19.
        /// </summary>
        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            SendDeviceEvent(18);
        }

        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            SendDeviceEvent(19);
        }

        /// <summary>
        /// TaskEventData must be set before a button is clicked; the send starts on a background
        /// task and the window closes without waiting for it.
        /// </summary>
        private void SendDeviceEvent(int type)
        {
            var taskEvent = new TaskEventCreationModel
            {
                EventReferenceId = TaskEventData.EventReferenceId,
                RefTaskId = TaskEventData.RefTaskId,
                UserName = GlobalData.CurrentUserName,
                TaskEventType = TaskEventType.Device,
                TaskEventSubType = type
            };

            Task.Factory.StartNew(async () => await GlobalData.Connection.AddDeviceEvent(taskEvent));

            Close();
        }
    }
}
