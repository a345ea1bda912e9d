/*
 * Backs the software panel and routes the user from it to the software catalog or to the
 * third-party apps panel. Both routes first show AGBWindow when GlobalData.AGBsAccepted is false
 * and a CurrentAGB exists. They then set HideSoftware, toggle the target view model's IsOpen,
 * await its Init and start the target control's opening animation. The catalog's cancel command
 * later resets HideSoftware.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using welreTix.client.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace welreTix.client.ViewModel
{
    public class SoftwareViewModel : ObservableObject
    {
        private bool _isOpen;

        public bool IsOpen
        {
            get { return _isOpen; }
            set { SetProperty(ref _isOpen, value); }
        }

        private bool _hideSoftware;

        public bool HideSoftware
        {
            get { return _hideSoftware; }
            set { SetProperty(ref _hideSoftware, value); }
        }


        ICommand _showSoftwareCatalogCommand;
        public ICommand ShowSoftwareCatalogCommand => _showSoftwareCatalogCommand ?? (_showSoftwareCatalogCommand = new RelayCommand<object>(async (element) =>
        {
            // The dialog is skipped when AGBs are already accepted or no CurrentAGB is set; a
            // false dialog result ends the command before any state changes.
            if (!GlobalData.AGBsAccepted && GlobalData.CurrentAGB != null)
            {
                var form = new AGBWindow();
                if (!form.ShowDialog().Value)
                {
                    return;
                }
            }

            HideSoftware = true;

            // IsOpen is toggled, not forced to true, and Init is awaited before the animation
            // starts, so the list is filled by the time the panel animates in.
            ViewModelLocator.Current.SoftwareCatalog.IsOpen = !ViewModelLocator.Current.SoftwareCatalog.IsOpen;
            await ViewModelLocator.Current.SoftwareCatalog.Init();
            if (element is SoftwareCatalogControl control)
            {
                control.OpenSoftwareCatalogAnimation();
            }

        }));

        ICommand _showThirdPartyAppsCommand;
        public ICommand ShowThirdPartyAppsCommand => _showThirdPartyAppsCommand ?? (_showThirdPartyAppsCommand = new RelayCommand<object>(async (element) =>
        {
            if (!GlobalData.AGBsAccepted && GlobalData.CurrentAGB != null)
            {
                var form = new AGBWindow();
                if (!form.ShowDialog().Value)
                {
                    return;
                }
            }

            HideSoftware = true;

            ViewModelLocator.Current.ThirdPartyApp.IsOpen = !ViewModelLocator.Current.ThirdPartyApp.IsOpen;
            await ViewModelLocator.Current.ThirdPartyApp.Init();
            if (element is ThirdPartyAppsControl control)
            {
                control.OpenThirdPartyAppsAnimation();
            }

        }));

        ICommand _cancelSoftware;
        /// <summary>
        /// Only starts the close animation on the control passed in; this view model's IsOpen is
        /// left unchanged.
        /// </summary>
        public ICommand CancelSoftware => _cancelSoftware ?? (_cancelSoftware = new RelayCommand<object>(async (element) =>
        {
            if (element is SoftwareControl control)
            {
                control.CloseSoftwareAnimation();
            }
        }));
    }
}
