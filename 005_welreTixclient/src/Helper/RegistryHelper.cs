/*
 * Reads this device's identity values from HKLM Software\ServiceClient into GlobalData, and keeps
 * a conditions-acceptance marker under HKCU Software\ServiceClient. GetIdsForDevice reads the
 * values in a fixed order and returns false at the first required ID that is missing or is not a
 * GUID; any values parsed before that point stay in GlobalData. The marker is a fixed GUID.
 * SetAGBsAccepted writes it, ClearAGBsAccepted blanks it, and CheckRegistryIfAGBsAccepted compares
 * it by reading through the path walker GetRegistryValue.
 */
using Microsoft.Win32;

using System;
using System.Windows;

namespace welreTix.client.Helper
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Returns true only when HardwareGuid, CustomerGuid, ResellerGuid and MandantGuid all
        /// parse as GUIDs. HideClientTrayIcon and CustomerGroupId are optional and are ignored when
        /// they are absent or invalid.
        /// </summary>
        public static bool GetIdsForDevice()
        {
            // The key is opened read-only. If the ServiceClient key is missing, the method returns
            // false without touching GlobalData.
            var keyService = Registry.LocalMachine.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadSubTree);
            if (keyService != null)
            {
                #region - - HideClientTrayIcon - -

                string hideTrayIconString = null;
                try
                {
                    // The as-cast gives null for a value not stored as a string, for example a
                    // DWORD. That leaves GlobalData.HideTrayIcon unchanged.
                    hideTrayIconString = keyService.GetValue("HideClientTrayIcon") as string;
                    GlobalData.logger.Info("hideTrayIconString:" + hideTrayIconString);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("GetDeviceIdFromLocalMachine: Ex = " + ex);
                }
                if (!string.IsNullOrEmpty(hideTrayIconString))
                {
                    if (int.TryParse(hideTrayIconString, out int isVisibele))
                    {
                        // Only the integer 1 hides the icon. A value such as "0" or "2" sets
                        // HideTrayIcon to false, and a non-numeric string leaves it unchanged.
                        GlobalData.HideTrayIcon = (isVisibele == 1);
                    }
                }

                #endregion

                #region - - DeviceGuid - -

                string deviceIdString = null;
                try
                {
                    deviceIdString = keyService.GetValue("HardwareGuid") as string;
                    GlobalData.logger.Info("deviceIdString:" + deviceIdString);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("GetDeviceIdFromLocalMachine: Ex = " + ex);
                    // Unlike the tray-icon read, a failure here aborts the method, because the
                    // device ID is required.
                    return false;
                }

                if (!string.IsNullOrEmpty(deviceIdString))
                {
                    // Guid.TryParse accepts the standard textual GUID formats. For HardwareGuid =
                    // "abc", parsing fails and the method returns false before CustomerGuid is
                    // read.
                    if (Guid.TryParse(deviceIdString, out Guid guid))
                    {
                        GlobalData.DeviceId = guid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                #endregion

                #region - - CustomerId - -

                string customerGuidString = null;
                try
                {
                    customerGuidString = keyService.GetValue("CustomerGuid") as string;
                    GlobalData.logger.Info("CustomerGuidString:" + customerGuidString);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("WriteHWGuidAndGetResellerAndCustomerGroup key customerGuidString open: Exception: Ex = " + ex.Message);
                    return false;
                }

                if (!string.IsNullOrEmpty(customerGuidString))
                {
                    if (Guid.TryParse(customerGuidString, out Guid guid))
                    {
                        GlobalData.CustomerId = guid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                #endregion

                #region - - ResellerId - -

                string resellerGuidString = null;
                try
                {
                    resellerGuidString = keyService.GetValue("ResellerGuid") as string;
                    GlobalData.logger.Info("ResellerGuidString:" + resellerGuidString);
                }
                catch (Exception ex)
                {
                    // When reading fails, the key is closed and resellerGuidString stays null, so
                    // the empty check below returns false.
                    GlobalData.logger.Error("WriteHWGuidAndGetResellerAndCustomerGroup key ResellerGuid open: Exception: Ex = " + ex.Message);
                    keyService.Close();
                }

                if (!string.IsNullOrEmpty(resellerGuidString))
                {
                    if (Guid.TryParse(resellerGuidString, out Guid guid))
                    {
                        GlobalData.ResellerId = guid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                #endregion

                #region - - MandantId - -

                string mandantGuidString = null;
                try
                {
                    mandantGuidString = keyService.GetValue("MandantGuid") as string;
                    GlobalData.logger.Info("MandantGuidString:" + mandantGuidString);
                }
                catch (Exception ex)
                {
                    // As with ResellerGuid, an exception leaves the string null, so the method
                    // returns false just below.
                    GlobalData.logger.Error("WriteHWGuidAndGetResellerAndCustomerGroup key MandantGuid open: Exception: Ex = " + ex.Message);
                    keyService.Close();
                }

                if (!string.IsNullOrEmpty(mandantGuidString))
                {
                    if (Guid.TryParse(mandantGuidString, out Guid guid))
                    {
                        GlobalData.MandantId = guid;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                #endregion

                #region - - CustomerGroupId - -

                // CustomerGroupId is optional. A read error is only logged, an invalid value is
                // ignored, and the method can still return true.
                string customerGroupGuidString = null;
                try
                {
                    customerGroupGuidString = keyService.GetValue("CustomerGroupId") as string;
                    GlobalData.logger.Info("CustomerGroupGuidString:" + customerGroupGuidString);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("WriteHWGuidAndGetResellerAndCustomerGroup key customerGuidString open: Exception: Ex = " + ex.Message);
                }

                if (!string.IsNullOrEmpty(customerGroupGuidString))
                {
                    if (Guid.TryParse(customerGroupGuidString, out Guid guid))
                    {
                        GlobalData.CustomerGroupId = guid;
                    }
                }

                #endregion
                // The key is closed here only on the path that reaches the end of every section.
                keyService.Close();
            }
            else
            {
                return false;
            }

            GlobalData.logger.Info("GetIdsForDevice: true");
            return true;
        }

        /// <summary>
        /// Opaque marker value; only an exact match with this GUID counts as acceptance.
        /// </summary>
        public static Guid CONDITIONS_ACCEPTED_GUID = Guid.Parse("D4CFE38B-EBAC-463F-B813-CD062ED6160D");

        public static bool CheckRegistryIfAGBsAccepted()
        {
            try
            {
                // GetRegistryValue returns an empty string when the key or value is missing.
                // Guid.Parse throws on that empty string, the catch turns it into false, and so a
                // cleared or absent marker reads as not accepted.
                if (Guid.Parse(GetRegistryValue(Registry.CurrentUser, "ConditionsAccepted", "Software", "ServiceClient")) != CONDITIONS_ACCEPTED_GUID)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch(Exception)
            {
                return false;
            }
        }

        public static bool SetAGBsAccepted()
        {
            try
            {
                // CreateSubKey opens each key for writing and creates it if it does not exist yet,
                // so this works on a first run.
                var keyService = Registry.CurrentUser.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (keyService != null)
                {
                    // A Guid is not a native registry type, so SetValue stores its string form.
                    // Guid.Parse in CheckRegistryIfAGBsAccepted reads that form back.
                    keyService.SetValue("ConditionsAccepted", CONDITIONS_ACCEPTED_GUID);
                    // The in-memory flag is set only after the registry write succeeded, so memory
                    // and registry stay in step.
                    GlobalData.AGBsAccepted = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch(Exception)
            {
                return false;
            }
        }


        public static bool ClearAGBsAccepted()
        {
            try
            {
                var keyService = Registry.CurrentUser.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (keyService != null)
                {
                    // The value is overwritten with an empty string rather than deleted. Either
                    // way CheckRegistryIfAGBsAccepted cannot parse it and reports false.
                    keyService.SetValue("ConditionsAccepted", string.Empty);
                    GlobalData.AGBsAccepted = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the keys in order below registryKeyStart and reads the string value valueKey. For
        /// example, (CurrentUser, "ConditionsAccepted", "Software", "ServiceClient") opens
        /// CurrentUser\Software, then ServiceClient, then reads the value. A missing subkey, a
        /// missing or empty value, or any exception yields an empty string.
        /// </summary>
        public static string GetRegistryValue(RegistryKey registryKeyStart, string valueKey, params string[] keys)
        {
            var stringValue = string.Empty;
            RegistryKey registryKey = null;
            try
            {
                foreach (var key in keys)
                {
                    if (registryKey == null)
                    {
                        // The first key is opened from the start key and each later key from the
                        // previous one; OpenSubKey opens them read-only.
                        registryKey = registryKeyStart.OpenSubKey(key);
                    }
                    else
                    {
                        registryKey = registryKey.OpenSubKey(key);
                    }

                    if (registryKey == null)
                    {
                        return string.Empty;
                    }
                }
                // With no keys passed, registryKey is still null here, and a non-string value
                // fails the cast. Both throw, and the catch returns an empty string.
                stringValue = (string)registryKey.GetValue(valueKey);
                if (string.IsNullOrEmpty(stringValue))
                {
                    return string.Empty;
                }
            }
            catch(Exception)
            {
                return string.Empty;
            }
            registryKey.Close();
            return stringValue;
        }
    }
}
