using Microsoft.Win32;

namespace welreTix.netcore.Controller.PoliciesHelper
{
    /// <summary>
    /// Windows policy values a "Windows@…" deployment sets and the deployment monitoring holds in
    /// place. isDeinstall asks for the policy to be gone; otherwise it must be set.
    /// </summary>
    public static class RegistryPolicies
    {
        private const string ExplorerPolicies = @"SOFTWARE\Policies\Microsoft\Windows\Explorer";
        private const string ExplorerCurrentVersionPolicies = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";
        private const string WindowsUpdatePolicies = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
        private const string AutoUpdatePolicies = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";
        private const string SessionManagerPower = @"SYSTEM\CurrentControlSet\Control\Session Manager\Power";

        public static bool CheckInfoCenterRegistry(bool isDeinstall)
        {
            return CheckPolicy(ExplorerPolicies, "DisableNotificationCenter", 1, isDeinstall);
        }

        public static void SetInfoCenterRegistry(bool isDeinstall)
        {
            SetPolicy(ExplorerPolicies, "DisableNotificationCenter", 1, isDeinstall);
        }

        public static bool CheckHidePowerMenu(bool isDeinstall)
        {
            return CheckPolicy(ExplorerCurrentVersionPolicies, "NoClose", 1, isDeinstall);
        }

        public static void HidePowerMenu(bool isDeinstall)
        {
            SetPolicy(ExplorerCurrentVersionPolicies, "NoClose", 1, isDeinstall);
        }

        public static bool CheckCheckForUpdates(bool isDeinstall)
        {
            return CheckPolicy(WindowsUpdatePolicies, "SetDisableUXWUAccess", 1, isDeinstall);
        }

        public static void SetCheckForUpdates(bool isDeinstall)
        {
            SetPolicy(WindowsUpdatePolicies, "SetDisableUXWUAccess", 1, isDeinstall);
        }

        public static bool CheckDisableAutoUpdates(bool isDeinstall)
        {
            return CheckPolicy(AutoUpdatePolicies, "NoAutoUpdate", 1, isDeinstall);
        }

        public static void SetDisableAutoUpdates(bool isDeinstall)
        {
            SetPolicy(AutoUpdatePolicies, "NoAutoUpdate", 1, isDeinstall);
        }

        /// <summary>
        /// Fast boot (hybrid shutdown) off while the deployment is in place.
        /// </summary>
        public static bool CheckFastBoot(bool isDeinstall)
        {
            return CheckPolicy(SessionManagerPower, "HiberbootEnabled", 0, isDeinstall);
        }

        public static void SetFastBoot(bool isDeinstall)
        {
            SetPolicy(SessionManagerPower, "HiberbootEnabled", 0, isDeinstall);
        }

        /// <summary>
        /// Shows (or hides again) the tray icon of the named application outside the overflow area,
        /// for every user profile that lists it (Control Panel\NotifyIconSettings, IsPromoted).
        /// </summary>
        public static void SetTrayIconForAppVisibleRegistry(bool visible, string appName)
        {
            foreach (var sid in Registry.Users.GetSubKeyNames())
            {
                using var iconSettings = Registry.Users.OpenSubKey(sid + @"\Control Panel\NotifyIconSettings", true);
                if (iconSettings == null)
                    continue;

                foreach (var iconId in iconSettings.GetSubKeyNames())
                {
                    using var icon = iconSettings.OpenSubKey(iconId, true);
                    var executablePath = icon?.GetValue("ExecutablePath") as string;
                    if (executablePath != null && Path.GetFileNameWithoutExtension(executablePath).Equals(appName, StringComparison.OrdinalIgnoreCase))
                        icon.SetValue("IsPromoted", visible ? 1 : 0, RegistryValueKind.DWord);
                }
            }
        }

        private static bool CheckPolicy(string keyPath, string valueName, int policyValue, bool isDeinstall)
        {
            using var key = Registry.LocalMachine.OpenSubKey(keyPath, false);
            var isSet = key?.GetValue(valueName) is int value && value == policyValue;

            return isDeinstall ? !isSet : isSet;
        }

        private static void SetPolicy(string keyPath, string valueName, int policyValue, bool isDeinstall)
        {
            using var key = Registry.LocalMachine.CreateSubKey(keyPath, true);
            if (isDeinstall)
            {
                if (policyValue == 0)
                    key.SetValue(valueName, 1, RegistryValueKind.DWord);
                else
                    key.DeleteValue(valueName, false);
            }
            else
            {
                key.SetValue(valueName, policyValue, RegistryValueKind.DWord);
            }
        }
    }
}
