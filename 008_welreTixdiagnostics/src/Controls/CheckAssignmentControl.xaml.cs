/*
 * Reads device, customer and reseller ids from the local machine registry on a background thread
 * and shows the outcome on three colour indicators. StartRegistryCheck starts a new
 * BackgroundWorker. Its DoWork handler runs CheckRegistryIds off the UI thread and publishes the
 * device id. The completion handler chooses the positive or error indicator and hands the
 * formatted text to DiagnosticEvents. Registry failures are not thrown out of the check; they are
 * appended to the result's error text, and an empty error text counts as success.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using welreTix.diagnostics.Data;

namespace welreTix.diagnostics.Controls
{
    /// <summary>
    /// Interaction logic for CheckAssignmentControl.xaml
    /// </summary>
    public partial class CheckAssignmentControl : UserControl
    {
        /// <summary>
        /// A fresh worker replaces this field on every StartRegistryCheck call.
        /// </summary>
        BackgroundWorker checkWorker;
        public CheckAssignmentControl()
        {
            InitializeComponent();
        }

        public void StartRegistryCheck()
        {
            checkWorker = new BackgroundWorker();
            checkWorker.DoWork += CheckWorker_DoWork;
            checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;
            checkWorker.RunWorkerAsync();
        }

        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                var result = e.Result as CheckRegistryResult;
                // An empty string means no registry read threw. It is replaced by "none" so the
                // ERRORS section produced by ToString is not blank.
                if (result.RegistryError == string.Empty)
                {
                    result.RegistryError = "none";
                    SetPositivColor();
                }
                else
                {
                    SetErrorColor();
                }
                DiagnosticEvents.CallFinishedAssignmentCheck(result.ToString());
            }
        }

        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckRegistryResult result = CheckRegistryIds();
            // Set on the worker thread before completion. It stays Guid.Empty when HardwareGuid
            // was missing or could not be parsed, because DeviceId is a non-nullable Guid.
            DiagnosticEvents.DeviceId = result.DeviceId;
            e.Result = result;
        }

        /// <summary>
        /// Opens HKLM\Software\ServiceClient read-only and fills one Guid per value name. Each read
        /// is guarded separately, so one failing value does not stop the others. Values that are
        /// missing, not strings, empty or not valid Guid text leave their id at Guid.Empty and add
        /// no error.
        /// </summary>
        private CheckRegistryResult CheckRegistryIds()
        {
            CheckRegistryResult result = new CheckRegistryResult();
            // Starts empty rather than null, so the appends below and the string.Empty comparison
            // in the completion handler work.
            result.RegistryError = string.Empty;

            RegistryKey regKey = null;
#pragma warning disable CA1416 // Validiere Plattformkompatibilität
            try
            {
                // A missing ServiceClient key makes OpenSubKey return null without an exception.
                // That leaves regKey null and no error text, so all three ids stay Guid.Empty.
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software", RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey(@"ServiceClient", RegistryKeyPermissionCheck.ReadSubTree);
            }
            catch (Exception ex)
            {
                result.RegistryError += ex.Message + "\\n";
            }
            if (regKey != null)
            {
                string hardwareGuidString = null;
                try
                {
                    // The as cast gives null for non-string value kinds such as a DWORD, which is
                    // then handled like a missing value.
                    hardwareGuidString = regKey.GetValue("HardwareGuid") as string;
                }
                catch (Exception ex)
                {
                    result.RegistryError += ex.Message + "\\n";
                }
                if (!string.IsNullOrEmpty(hardwareGuidString))
                {
                    Guid tempHardwareId;
                    if (Guid.TryParse(hardwareGuidString, out tempHardwareId))
                    {
                        result.DeviceId = tempHardwareId;
                    }
                }

                string customerGuidString = null;
                try
                {
                    customerGuidString = regKey.GetValue("CustomerGuid") as string;
                }
                catch (Exception ex)
                {
                    result.RegistryError += ex.Message + "\\n";
                }
                if (!string.IsNullOrEmpty(customerGuidString))
                {
                    Guid tempCustomerGuid;
                    if (Guid.TryParse(customerGuidString, out tempCustomerGuid))
                    {
                        result.CustomerId = tempCustomerGuid;
                    }
                }

                string resellerGuidString = null;
                try
                {
                    resellerGuidString = regKey.GetValue("ResellerGuid") as string;
                }
                catch (Exception ex)
                {
                    result.RegistryError += ex.Message + "\\n";
                }
                if (!string.IsNullOrEmpty(resellerGuidString))
                {
                    Guid tempResellerGuid;
                    if (Guid.TryParse(resellerGuidString, out tempResellerGuid))
                    {
                        result.ResellerId = tempResellerGuid;
                    }
                }
                regKey.Close();
            }
            return result;
        }

        /// <summary>
        /// Exactly one of the three indicators is Visible at a time. The others are Hidden, not
        /// Collapsed, so they keep their layout space.
        /// </summary>
        private void SetErrorColor()
        {
            this.neutralColor.Visibility = Visibility.Hidden;
            this.positivColor.Visibility = Visibility.Hidden;
            this.errorColor.Visibility = Visibility.Visible;
        }

        private void SetPositivColor()
        {
            this.neutralColor.Visibility = Visibility.Hidden;
            this.positivColor.Visibility = Visibility.Visible;
            this.errorColor.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Public, unlike the other two, so code outside the control can reset it to neutral.
        /// </summary>
        public void SetNeutralColor()
        {
            this.neutralColor.Visibility = Visibility.Visible;
            this.positivColor.Visibility = Visibility.Hidden;
            this.errorColor.Visibility = Visibility.Hidden;
        }
    }
}
#pragma warning restore CA1416 // Validiere Plattformkompatibilität
