namespace welreTix.client.ViewModel
{
    /// <summary>
    /// The one instance of each view model; views bind to them through Current.
    /// </summary>
    public class ViewModelLocator
    {
        public static ViewModelLocator Current { get; } = new ViewModelLocator();

        public MainViewModel Main { get; } = new MainViewModel();
        public GatewayViewModel GatewayViewModel { get; } = new GatewayViewModel();
        public AssignmentCtrlViewModel Assignment { get; } = new AssignmentCtrlViewModel();
        public BackupViewModel Backup { get; } = new BackupViewModel();
        public EditTicketViewModel EditTicket { get; } = new EditTicketViewModel();
        public ServicesViewModel Services { get; } = new ServicesViewModel();
        public ServiceManagerViewModel ServiceManager { get; } = new ServiceManagerViewModel();
        public MaintenanceViewModel Maintenance { get; } = new MaintenanceViewModel();
        public SettingsViewModel Settings { get; } = new SettingsViewModel();
        public DetectionViewModel Detection { get; } = new DetectionViewModel();
        public SoftwareViewModel Software { get; } = new SoftwareViewModel();
        public SoftwareCatalogViewModel SoftwareCatalog { get; } = new SoftwareCatalogViewModel();
        public ThirdPartyAppViewModel ThirdPartyApp { get; } = new ThirdPartyAppViewModel();
    }
}
