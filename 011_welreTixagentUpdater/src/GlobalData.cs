/*
 * Holds process-wide updater state in static properties, and reads or changes values kept under
 * HKLM\SOFTWARE\ServiceClient. Every registry helper walks the views from GetRegistryViews in
 * order, so on a 64-bit OS the 64-bit view wins and the 32-bit view is the fallback. The readers
 * and the delete helper log an exception in one view and go on to the next view. The public Get,
 * Remove and Update methods each pick a value name and a helper, and some also copy the result
 * into the matching property. The helpers log through logger with null checks, so they still work
 * while no logger is assigned.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Reflection;
using welreTix.agent_Updater.Data;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace welreTix.agent_Updater
{
    public static class GlobalData
    {
        #region Global Data
        /// <summary>
        /// UpdaterService.OnStart assigns this before any of its own unguarded logging calls.
        /// </summary>
        public static NLog.Logger logger { get; set; }
        /// <summary>
        /// Set by GetDeviceIdFromLocalMachine; it holds Guid.Empty when no view has a valid
        /// HardwareGuid.
        /// </summary>
        public static Guid DeviceId { get; set; }

        public static bool ForceUpdate { get; set; }
        /// <summary>
        /// Nullable; OnStart sets it to Windows10 or Windows.
        /// </summary>
        public static AgentOsType? OperationSystem { get; set; }
        public static AgentRuntimeType RuntimeType { get; set; }
        public static string DownloadFolder { get; set; }
        public static bool CheckForUpdatesFailed { get; set; }
        public static bool IsProductiv { get; set; }
        public static DateTime LastUpdateCheck { get; set; }
        public static Version InstalledAgentVersion { get; set; }

        /// <summary>
        /// Relative to HKLM; the same path is opened in each registry view.
        /// </summary>
        private const string ServiceClientRegistryPath = @"SOFTWARE\ServiceClient";

        /// <summary>
        /// Order matters because callers stop at the first view that gives a usable value, so the
        /// 64-bit view takes priority on a 64-bit OS; a 32-bit OS has only the 32-bit view.
        /// </summary>
        private static RegistryView[] GetRegistryViews()
        {
            return Environment.Is64BitOperatingSystem
                ? new[] { RegistryView.Registry64, RegistryView.Registry32 }
                : new[] { RegistryView.Registry32 };
        }

        private static RegistryKey OpenServiceClientKey(RegistryView view, bool writable)
        {
            // The base key is disposed on exit, but the returned subkey is a separate handle that
            // the caller must dispose; OpenSubKey returns null when the key is missing, which is
            // why callers use null checks.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            {
                return hklm.OpenSubKey(ServiceClientRegistryPath, writable);
            }
        }

        /// <summary>
        /// Returns the first parsable, non-empty GUID across the views; a missing value, an
        /// unparsable string or Guid.Empty falls through to the next view, and Guid.Empty comes
        /// back when no view qualifies.
        /// </summary>
        private static Guid ReadGuid(string valueName)
        {
            foreach (var view in GetRegistryViews())
            {
                try
                {
                    using (var key = OpenServiceClientKey(view, false))
                    {
                        var raw = key?.GetValue(valueName);
                        if (raw == null) continue;

                        // Guid.Empty is rejected even though it parses, so it behaves like a
                        // missing value.
                        if (Guid.TryParse(raw.ToString(), out Guid value) && value != Guid.Empty)
                        {
                            logger?.Info($"Registry: {valueName} loaded from {view}.");
                            return value;
                        }

                        logger?.Warn($"Registry: {valueName} is invalid or empty in {view}; trying fallback.");
                    }
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, $"Registry: unable to read {valueName} in {view}.");
                }
            }

            logger?.Warn($"Registry: no valid {valueName} found in either view.");
            return Guid.Empty;
        }

        /// <summary>
        /// Accepts either a string that bool.TryParse understands, such as "True" or "false", or an
        /// integer of exactly 0 or 1, because a DWORD comes back from GetValue as int; any other
        /// value moves on to the next view, and false is returned when no view gives a valid value.
        /// </summary>
        private static bool ReadBoolean(string valueName)
        {
            foreach (var view in GetRegistryViews())
            {
                try
                {
                    using (var key = OpenServiceClientKey(view, false))
                    {
                        var raw = key?.GetValue(valueName);
                        if (raw == null) continue;

                        if (bool.TryParse(raw.ToString(), out bool value))
                        {
                            logger?.Info($"Registry: {valueName} loaded from {view}.");
                            return value;
                        }

                        // Example: a DWORD of 1 gives true and 0 gives false, while 2 is logged as
                        // invalid and the next view is tried.
                        if (raw is int intValue && (intValue == 0 || intValue == 1))
                        {
                            logger?.Info($"Registry: {valueName} loaded from {view}.");
                            return intValue == 1;
                        }

                        logger?.Warn($"Registry: invalid {valueName} in {view}; trying fallback.");
                    }
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, $"Registry: unable to read {valueName} in {view}.");
                }
            }

            // Missing value is not an error.
            return false;
        }

        /// <summary>
        /// A missing, empty or whitespace-only value in every view gives null, never an empty
        /// string, because callers test for null.
        /// </summary>
        private static string ReadString(string valueName)
        {
            foreach (var view in GetRegistryViews())
            {
                try
                {
                    using (var key = OpenServiceClientKey(view, false))
                    {
                        var value = key?.GetValue(valueName)?.ToString();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            logger?.Info($"Registry: {valueName} loaded from {view}.");
                            return value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, $"Registry: unable to read {valueName} in {view}.");
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the value from each view that has it; a missing key or value counts as success,
        /// and the result is false only if some view threw, after every view has still been tried.
        /// </summary>
        private static bool DeleteValueFromAllViews(string valueName)
        {
            bool success = true;
            foreach (var view in GetRegistryViews())
            {
                try
                {
                    using (var key = OpenServiceClientKey(view, true))
                    {
                        if (key?.GetValue(valueName) != null)
                        {
                            key.DeleteValue(valueName, false);
                            logger?.Info($"Registry: {valueName} removed from {view}.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    logger?.Error(ex, $"Registry: unable to delete {valueName} in {view}.");
                }
            }

            return success;
        }

        /// <summary>
        /// Writes in up to three stages: it overwrites the value in every view that already has it;
        /// if none has it, it sets the value in the first view whose key exists; if no key exists,
        /// it creates the key in the first view. It catches nothing, so registry errors and the
        /// null check reach the caller.
        /// </summary>
        private static void WriteString(string valueName, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            bool written = false;
            foreach (var view in GetRegistryViews())
            {
                using (var existing = OpenServiceClientKey(view, true))
                {
                    if (existing?.GetValue(valueName) != null)
                    {
                        existing.SetValue(valueName, value, RegistryValueKind.String);
                        written = true;
                        logger?.Info($"Registry: {valueName} updated in {view}.");
                    }
                }
            }

            // The second and third stages run only when no view held the value before.
            if (written) return;

            foreach (var view in GetRegistryViews())
            {
                using (var key = OpenServiceClientKey(view, true))
                {
                    if (key != null)
                    {
                        key.SetValue(valueName, value, RegistryValueKind.String);
                        logger?.Info($"Registry: {valueName} written in {view}.");
                        return;
                    }
                }
            }

            // On a 64-bit OS this is the 64-bit view, which matches the read order.
            var defaultView = GetRegistryViews()[0];
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, defaultView))
            using (var created = hklm.CreateSubKey(ServiceClientRegistryPath))
            {
                if (created == null)
                    throw new InvalidOperationException("Unable to create ServiceClient registry key.");

                created.SetValue(valueName, value, RegistryValueKind.String);
                logger?.Info($"Registry: {valueName} created in {defaultView}.");
            }
        }

        /// <summary>
        /// Stores the result in DeviceId as well as returning it.
        /// </summary>
        public static Guid GetDeviceIdFromLocalMachine()
        {
            DeviceId = ReadGuid("HardwareGuid");
            return DeviceId;
        }

        /// <summary>
        /// Stores the result in ForceUpdate; a missing or invalid value gives false.
        /// </summary>
        public static bool GetForceUpdateFromLocalMachine()
        {
            ForceUpdate = ReadBoolean("ForceUpdate");
            return ForceUpdate;
        }

        public static bool RemoveForceUpdateFromLocalMachine()
        {
            return DeleteValueFromAllViews("ForceUpdate");
        }

        /// <summary>
        /// Null means no DevPreview value; UpdaterService then runs its regular checks, and a
        /// non-null value makes it install a preview instead.
        /// </summary>
        public static string GetDevPreviewTimeFromLocalMachine()
        {
            return ReadString("DevPreview");
        }

        public static void RemoveDevPreviewTimeFromLocalMachine()
        {
            if (DeleteValueFromAllViews("DevPreview"))
                logger?.Info("RemoveDevPreviewTimeFromLocalMachine: completed.");
        }

        /// <summary>
        /// Exceptions from WriteString, including the one for a null argument, are logged here and
        /// not rethrown.
        /// </summary>
        public static void UpdateDevPreviewTimeFromLocalMachine(string devPreviewString)
        {
            try
            {
                WriteString("DevPreview", devPreviewString);
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "UpdateDevPreviewTimeFromLocalMachine failed.");
            }
        }

        /// <summary>
        /// Unlike GetDeviceIdFromLocalMachine, this does not store the result in a property.
        /// </summary>
        public static Guid GetResellerIdFromLocalMachine()
        {
            return ReadGuid("ResellerGuid");
        }


            #endregion Global Data


            /// <summary>
            /// Starts as Preview until some caller assigns it.
            /// </summary>
            public static EnviromentSate CurrentEnviroment { get; set; } = EnviromentSate.Preview;


    }

}
