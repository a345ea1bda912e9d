using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using welreTix.client.Controls;
using welreTix.client.ServiceModels;

namespace welreTix.client.ViewModel
{
    /// <summary>
    /// The assignment panel: the assignment code read from the registry.
    /// </summary>
    public class AssignmentCtrlViewModel : ObservableObject
    {
        private bool _isOpen;
        private string _assignmentCode;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public string AssignmentCode
        {
            get { return _assignmentCode; }
            set { SetProperty(ref _assignmentCode, value); }
        }
    }

    public class BackupViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }
    }

    public class ServicesViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }
    }

    public class ServiceManagerViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }
    }

    /// <summary>
    /// The maintenance panel: the device's maintenance window.
    /// </summary>
    public class MaintenanceViewModel : ObservableObject
    {
        private bool _isOpen;
        private MaintenanceDto _maintenance;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public MaintenanceDto Maintenance
        {
            get { return _maintenance; }
            set { SetProperty(ref _maintenance, value); }
        }

        public async Task Init()
        {
            Maintenance = await GlobalData.Connection.GetMaintenance();
        }
    }

    /// <summary>
    /// The third-party apps panel: the launcher entries for this device.
    /// </summary>
    public class ThirdPartyAppViewModel : ObservableObject
    {
        private bool _isOpen;
        private ObservableCollection<CustomerThirdpartyAppDto> _apps = new ObservableCollection<CustomerThirdpartyAppDto>();

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public ObservableCollection<CustomerThirdpartyAppDto> Apps
        {
            get { return _apps; }
            set { SetProperty(ref _apps, value); }
        }

        public async Task Init()
        {
            var apps = await GlobalData.Connection.GetThirdPartyApps();
            Apps = new ObservableCollection<CustomerThirdpartyAppDto>(apps ?? new List<CustomerThirdpartyAppDto>());
        }
    }

    /// <summary>
    /// The edit-ticket panel and the control it drives.
    /// </summary>
    public class EditTicketViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public EditTicketControl Control { get; private set; }

        public void UIInit(EditTicketControl control)
        {
            Control = control;
        }
    }
}
