using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using welreTix.netcore.Data;

namespace welreTix.netcore.Helper
{
    public static class ArpVisibilityHelper
    {
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string TargetDisplayName = "welreTix.client";
        private const string TargetPublisher = "DORLENIX GmbH";

        public static void SetArpVisibility(AgentMode mode, ILogger logger)
        {
            // Only Basic mode shows the entry; every other mode hides it.
            bool shouldBeVisible = mode == AgentMode.Basic;

            logger.LogInformation($"SetArpVisibility --> Mode: {mode}, Visible: {shouldBeVisible}");

            // Both registry views are processed because the entry may live under either the 64-bit
            // or the 32-bit Uninstall key.
            ProcessRegistryView(RegistryView.Registry64, shouldBeVisible, logger);
            ProcessRegistryView(RegistryView.Registry32, shouldBeVisible, logger);
        }

        private static void ProcessRegistryView(
            RegistryView view,
            bool visible,
            ILogger logger)
        {
            // Any failure in one view is logged and swallowed, so the other view is still
            // processed and the caller never sees an exception.
            try
            {
                using RegistryKey baseKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    view);

                using RegistryKey? uninstallKey = baseKey.OpenSubKey(UninstallKeyPath, writable: true);
                if (uninstallKey is null)
                {
                    logger.LogWarning($"[{view}] Uninstall key not found.");
                    return;
                }

                foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                {
                    using RegistryKey? appKey = uninstallKey.OpenSubKey(subKeyName, writable: true);
                    if (appKey is null)
                        continue;

                    object? displayName = appKey.GetValue("DisplayName");
                    object? publisher = appKey.GetValue("Publisher");
                    int windowsInstaller = ReadDword(appKey, "WindowsInstaller");

                    // An entry matches only when name, publisher and WindowsInstaller=1 all agree,
                    // so a same-named non-MSI entry is left alone.
                    if (!IsTarget(displayName as string, publisher as string, windowsInstaller))
                        continue;

                    logger.LogInformation($"[{view}] Match found: {subKeyName}");

                    if (visible)
                    {
                        // Missing value is tolerated, so showing an already visible entry is a
                        // no-op.
                        appKey.DeleteValue("SystemComponent", throwOnMissingValue: false);
                        logger.LogInformation($"[{view}] Removed SystemComponent");
                    }
                    else
                    {
                        // SystemComponent=1 as a DWORD hides the entry from the installed-programs
                        // list.
                        appKey.SetValue("SystemComponent", 1, RegistryValueKind.DWord);
                        logger.LogInformation($"[{view}] Set SystemComponent=1");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError($"[{view}] Error processing registry: {ex.Message}");
            }
        }

        private static bool IsTarget(
            string? displayName,
            string? publisher,
            int windowsInstaller)
        {
            return
                string.Equals(displayName, TargetDisplayName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(publisher, TargetPublisher, StringComparison.OrdinalIgnoreCase) &&
                windowsInstaller == 1;
        }

        /// <summary>
        /// Returns 0 when the value is absent or cannot be converted, which makes IsTarget reject
        /// the entry.
        /// </summary>
        private static int ReadDword(RegistryKey key, string name)
        {
            try
            {
                object? value = key.GetValue(name, 0);
                return value is int i ? i : Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }
    }
}
