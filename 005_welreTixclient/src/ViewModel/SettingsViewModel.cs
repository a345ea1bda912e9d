/*
 * Backs the settings panel by holding its open state and notification flag and exposing commands
 * that close it or open the maintenance and detection panels through the shared
 * ViewModelLocator.Current instance. Each command is built lazily on first read and cached in its
 * field, so every binding gets the same instance. The maintenance command toggles that view
 * model's IsOpen and awaits its Init before starting the control's opening animation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welreTix.client.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace welreTix.client.ViewModel
{
    public class SettingsViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        private bool _showNotifications;

        public bool ShowNotifications
        {
            get { return _showNotifications; }
            set { SetProperty(ref _showNotifications, value); }
        }

        ICommand _cancelSettings;
        /// <summary>
        /// The command parameter is expected to be the settings control itself; any other object,
        /// or null, makes the command do nothing.
        /// </summary>
        public ICommand CancelSettings => _cancelSettings ?? (_cancelSettings = new RelayCommand<object>(async (element) =>
        {
            if (element is SettingsControl control)
            {
                control.CloseSettingsAnimation();
            }
        }));

        ICommand _showMaintenaceCommand;
        public ICommand ShowMaintenaceCommand => _showMaintenaceCommand ?? (_showMaintenaceCommand = new RelayCommand<object>(async (element) =>
        {
            // IsOpen is flipped rather than set to true, so a second call closes it again, while
            // the opening animation still runs whenever the parameter is a MaintenanceControl.
            ViewModelLocator.Current.Maintenance.IsOpen = !ViewModelLocator.Current.Maintenance.IsOpen;
            await ViewModelLocator.Current.Maintenance.Init();
            if (element is MaintenanceControl control)
            {
                control.OpenMaintenanceAnimation();
            }
        }));

        ICommand _showDetectionCommand;
        public ICommand ShowDetectionCommand => _showDetectionCommand ?? (_showDetectionCommand = new RelayCommand<object>(async (element) =>
        {
            ViewModelLocator.Current.Detection.IsOpen = !ViewModelLocator.Current.Detection.IsOpen;
            if (element is DetectionSettingsControl control)
            {
                control.OpenDetectionAnimation();
            }
        }));

        ICommand _showNotificationsCommand;
        public ICommand ShowNotificationsCommand => _showNotificationsCommand ?? (_showNotificationsCommand = new RelayCommand(() =>
        {
            // Flips the local flag, copies the new value into GlobalData.Settings, then saves the
            // settings through GlobalData.
            GlobalData.Settings.ShowNotifications = ShowNotifications = !ShowNotifications;
            GlobalData.SaveSettings();
        }));
    }
}
