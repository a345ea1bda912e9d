using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using welreTix.client.Helper;
using welreTix.client.Models.RemoteModel;

namespace welreTix.client.ViewModel
{
    /// <summary>
    /// One device shown in a gateway room: its web view address and its state.
    /// </summary>
    public class DeviceGatewayViewModel : ObservableObject
    {
        private bool _isActiv;

        public string Url { get; set; }

        public bool ToRemove { get; set; }

        public bool IsActiv
        {
            get { return _isActiv; }
            set { SetProperty(ref _isActiv, value); }
        }
    }

    /// <summary>
    /// The devices of one gateway.
    /// </summary>
    public class DeviceGatewayOverViewViewModel : ObservableObject
    {
        public ObservableCollection<DeviceGatewayViewModel> Devices { get; set; } = new ObservableCollection<DeviceGatewayViewModel>();
    }

    /// <summary>
    /// The gateway room the agent opens in the client (CreateGatewayRoom). IsViewStarted is null
    /// while no room exists, true while the window shows and false once it ended; the outcome of
    /// each device's web view is reported to the agent on 127.0.0.1:10001.
    /// </summary>
    public class GatewayViewModel : ObservableObject
    {
        private ObservableCollection<DeviceGatewayOverViewViewModel> _overViewDevices = new ObservableCollection<DeviceGatewayOverViewViewModel>();
        private ObservableCollection<DeviceGatewayViewModel> _waitingDevices = new ObservableCollection<DeviceGatewayViewModel>();
        private DeviceGatewayViewModel _selectedGatewayView;
        private Size _viewSize;

        public GatewayViewModel()
        {
            Events.EndGatewayHandle += Events_EndGatewayHandle;
        }

        public bool? IsViewStarted { get; set; } = null;

        public bool IsEndStart { get; set; }

        public ObservableCollection<DeviceGatewayOverViewViewModel> OverViewDevices
        {
            get { return _overViewDevices; }
            set { SetProperty(ref _overViewDevices, value); }
        }

        public ObservableCollection<DeviceGatewayViewModel> WaitingDevices
        {
            get { return _waitingDevices; }
            set { SetProperty(ref _waitingDevices, value); }
        }

        public DeviceGatewayViewModel SelectedGatewayView
        {
            get { return _selectedGatewayView; }
            set { SetProperty(ref _selectedGatewayView, value); }
        }

        public Size ViewSize
        {
            get { return _viewSize; }
            private set { SetProperty(ref _viewSize, value); }
        }

        public async Task Started(DeviceGatewayViewModel device)
        {
            device.IsActiv = true;
            Application.Current.Dispatcher.Invoke(() => WaitingDevices.Remove(device));
            TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.StartedDevice, Data = device.Url }));
        }

        public async Task NotStarted(DeviceGatewayViewModel device, string error)
        {
            device.IsActiv = false;
            Application.Current.Dispatcher.Invoke(() => WaitingDevices.Remove(device));
            GlobalData.logger.Error($"Gateway device not started {device.Url}: {error}");
            TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.RejectGatewayRoom, Data = device.Url }));
        }

        public void Removed(DeviceGatewayViewModel device)
        {
            WaitingDevices.Remove(device);
            foreach (var overview in OverViewDevices.Where(y => y.Devices.Contains(device)).ToList())
            {
                overview.Devices.Remove(device);
            }
        }

        public void NotRemoved(DeviceGatewayViewModel device, string error)
        {
            GlobalData.logger.Error($"Gateway device not removed {device.Url}: {error}");
        }

        public void SendChanges(Size newSize)
        {
            ViewSize = newSize;
        }

        /// <summary>
        /// Ends the room: the devices are dropped and the agent is told the room ended. Returns
        /// the new IsViewStarted, false.
        /// </summary>
        public async Task<bool?> Close()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                WaitingDevices.Clear();
                OverViewDevices.Clear();
            });
            TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.EndedGatewayRoom, Data = "" }));
            return false;
        }

        public async void Events_EndGatewayHandle(object sender, EventArgs e)
        {
            IsViewStarted = await Close();
        }
    }
}
