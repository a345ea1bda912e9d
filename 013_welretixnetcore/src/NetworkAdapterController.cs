/*
 * Enables or disables Windows network interfaces by starting netsh with the interface name, either
 * for one adapter or for each adapter that AdapterInfoController returns. The bulk methods loop
 * over that list and call the single-adapter methods, catching and logging each failure so the
 * remaining adapters are still handled. The netsh process is started but not waited for, so an
 * adapter may not have changed state yet when a method returns, and netsh's own result is never
 * read.
 */
using System;
using System.Diagnostics;
using welreTix.netcore;
using welreTix.netcore.Controller;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore
{
    public static class NetworkAdapterController
    {
        /// <summary>
        /// Double quotes are stripped from the name so it stays inside the one quoted argument,
        /// giving for example: interface set interface "Ethernet" enable.
        /// </summary>
        public static void EnableAdapter(string interfaceName)
        {
            ProcessStartInfo psi = new ProcessStartInfo("netsh",
            $"interface set interface \"{interfaceName?.Replace("\"", string.Empty)}\" enable");

            using (Process p = new Process())
            {
                p.StartInfo = psi;
                p.Start();
            }
        }
        public static void DisableAdapter(string interfaceName)
        {
            ProcessStartInfo psi = new ProcessStartInfo("netsh",
            $"interface set interface \"{interfaceName?.Replace("\"", string.Empty)}\" disable");
            using (Process p = new Process())
            {
                p.StartInfo = psi;
                p.Start();
            }
        }
        /// <summary>
        /// Returns true in every case, including a null adapter list or adapters whose disable call
        /// threw.
        /// </summary>
        public static bool DisableAllNetworkAdapters()
        {
            var adapters = AdapterInfoController.GetDeviceAdapters();
            if (adapters != null)
            {
                foreach (var adapter in adapters)
                {
                    try
                    {
                        DisableAdapter(adapter.Name);
                        GlobalData.logger.LogInformation(adapter.Name + " disabled!");
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("DisableAllNetworkAdapters " + ex.ToString());
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Unlike the disable loop, only failures are logged here; successful enables leave no log
        /// entry.
        /// </summary>
        public static bool EnableAllNetworkAdapters()
        {
            var adapters = AdapterInfoController.GetDeviceAdapters();

            if (adapters != null)
            {
                foreach (var adapter in adapters)
                {
                    try
                    {
                        EnableAdapter(adapter.Name);
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("EnableAllNetworkAdapters " + ex.ToString());
                    }
                }
            }
            return true;
        }
    }
}
