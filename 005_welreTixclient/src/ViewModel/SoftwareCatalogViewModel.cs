/*
 * Backs the software catalog panel. Init fetches the catalog through the connection held in
 * GlobalData and refills an observable collection that the view binds to. InstallSoftware turns a
 * chosen catalog entry into a new deployment mapping and sends it back over the same connection.
 * The cancel command plays the close animation and clears HideSoftware on the software view model,
 * which that view model sets when it opens this catalog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welreTix.client.Controls;
using welreTix.client.ServiceModels;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace welreTix.client.ViewModel
{
    public class SoftwareCatalogViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }
      
        public DeploymentDataDto SelectedApp { get; set; }
        /// <summary>
        /// Starts as an empty collection, so bindings and Init can use it before any catalog has
        /// loaded.
        /// </summary>
        private ObservableCollection<DeploymentDataDto> _softwareCatalogCollection = new ObservableCollection<DeploymentDataDto>();

        public ObservableCollection<DeploymentDataDto> SoftwareCatalogCollection
        {
            get { return _softwareCatalogCollection; }
            set { SetProperty(ref _softwareCatalogCollection, value); }
        }

        ICommand _cancelSoftwareCatalog;
        public ICommand CancelSoftwareCatalog => _cancelSoftwareCatalog ?? (_cancelSoftwareCatalog = new RelayCommand<object>(async (element) =>
        {
            if (element is SoftwareCatalogControl control)
            {
                control.CloseSoftwareCatalogAnimation();
                ViewModelLocator.Current.Software.HideSoftware = false;
            }
        }));

        ICommand _installSoftware;
        /// <summary>
        /// Each call builds a fresh mapping with a new GUID and the current local time, marked as
        /// not yet deployed and not a deinstall; invoking it twice for the same entry sends two
        /// separate mappings.
        /// </summary>
        public ICommand InstallSoftware => _installSoftware ?? (_installSoftware = new RelayCommand<DeploymentDataDto>(async (softwareData) =>
        {
            var deploymentMapping = new DeploymentMappingDto()
            {
                DeviceID = GlobalData.DeviceId,
                MappingID = Guid.NewGuid(),
                Type = softwareData.Type,
                DeploymentDataID = softwareData.ID,
                WithSettings = softwareData.HasParameter,
                IsDeployed = false,
                DeploymentTimeStamp = DateTime.Now,
                IsDeinstall = false,
                DeploymentData = softwareData
            };

            await GlobalData.Connection.SetDeploymentMapping(deploymentMapping);
        }));

        public async Task Init()
        {
            var catalog = await GlobalData.Connection.GetSoftwareCatalog();

            // The collection is cleared and refilled in place rather than replaced, so views bound
            // to it see the item changes; a null catalog leaves it empty.
            if (SoftwareCatalogCollection != null)
                SoftwareCatalogCollection.Clear();

            if (catalog != null)
            {
                foreach (var data in catalog)
                {
                    SoftwareCatalogCollection.Add(data);
                }
            }
        }
    }
}
