using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IncrementalLoadingTest.ISupportIncrementalLoading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using welreTix.client.Controller;
using welreTix.client.Controls;
using welreTix.client.ServiceModels;
using welreTix.client.WebAPI;

namespace welreTix.client.ViewModel
{
    /// <summary>
    /// The side panel: signs in, loads the UI settings, the terms and the device's tickets page by page, and
    /// starts the ticket and event polling.
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        private bool _isOpen = true;
        private bool _faceDetectionRunning;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        public TicketCollection IncrementalTicketList { get; } = new TicketCollection();

        /// <summary>
        /// Whether face detection with the camera chosen in the detection settings is on.
        /// </summary>
        public bool FaceDetectionRunning
        {
            get { return _faceDetectionRunning; }
            set { SetProperty(ref _faceDetectionRunning, value); }
        }

        ICommand _showPatchNotesCommand;
        public ICommand ShowPatchNotesCommand => _showPatchNotesCommand ?? (_showPatchNotesCommand = new RelayCommand<object>((element) =>
        {
            new PatchNotesWindow().ShowDialog();
        }));

        public async Task Init()
        {
            if (await welreTixRestClient.InitRestClient())
            {
                GlobalData.UiSettings = await GlobalData.Connection.GetClientUiSettings() ?? GlobalData.UiSettings;
                // The terms the software panels ask the user to accept first.
                GlobalData.CurrentAGB = await GlobalData.Connection.GetAgbData();
                await IncrementalTicketList.Initialize();
            }
            TicketController.Start();
            TaskEventController.Start();
        }

        public void StartFaceDetection()
        {
            FaceDetectionRunning = true;
        }

        public void StopFaceDetection()
        {
            FaceDetectionRunning = false;
        }
    }

    /// <summary>
    /// The device's tickets, in the states the filters show, fetched a page at a time. Nothing is
    /// fetched before the REST client has signed in.
    /// </summary>
    public class TicketCollection : IncrementalCollection<galrinorTicketDto>
    {
        public override async Task Initialize()
        {
            if (welreTixRestClient.Instance == null)
            {
                return;
            }
            Clear();
            FullItemCount = await GlobalData.Connection.GetDeviceTicketListFullCount(CreateRequest(0)) ?? 0;
            await LoadMoreItems();
        }

        public override async Task LoadMoreItems()
        {
            IsLoadingIncrementally = true;
            var tickets = await GlobalData.Connection.GetDeviceTicketList(CreateRequest(Count));
            if (tickets != null)
            {
                foreach (var ticket in tickets)
                {
                    Add(ticket);
                }
            }
            IsLoadingIncrementally = false;
        }

        private DeviceTicketRequestModel CreateRequest(int offset)
        {
            return new DeviceTicketRequestModel()
            {
                DeviceId = GlobalData.DeviceId,
                CustomerId = GlobalData.CustomerId,
                CurrentUser = GlobalData.CurrentUserId,
                FilteredStates = GlobalData.TaskStatesFiltersData?.Where(y => y.ShowState).Select(y => y.TaskState).ToList(),
                DescendingSort = GlobalData.Settings.OrderTicketsDescending,
                Ticketcount = PageSize,
                Offset = offset
            };
        }
    }
}
