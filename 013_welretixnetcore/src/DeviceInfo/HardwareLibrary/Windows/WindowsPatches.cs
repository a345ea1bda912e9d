/*
 * Lists installed Windows hotfixes by querying WMI's Win32_QuickFixEngineering class and turning
 * each result into a SoftwareData entry, with the install date stored as Unix seconds. When
 * savetoDB is true, each entry also becomes an "Added" software history item, and all of them are
 * written in a single call. Errors during the query or the iteration are logged and swallowed, so
 * callers get whatever was collected before the failure.
 */
using welreTix.netcore.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management; //for WMI
using Microsoft.Extensions.Logging;


namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    public class WindowsPatches
    {
        /// <summary>
        /// Never returns null; a failed query yields an empty or partial list.
        /// </summary>
        public static List<SoftwareData> GetInstalledWindowsUpdates(bool savetoDB)
        {

            List<SoftwareData> listSoftware = new List<SoftwareData>();
            try
            {
                using (ManagementObjectSearcher win32_quickfix_engineering = new ManagementObjectSearcher("Select * from Win32_QuickFixEngineering"))
                using (var win32QuickFixEngCollection = win32_quickfix_engineering.Get())
                {

                    // An exception midway through enumeration ends the loop but keeps the rows
                    // already added; the outer catch handles failures creating or running the
                    // searcher.
                    try
                    {
                        foreach (ManagementObject win32QuickFixEngReturn in win32QuickFixEngCollection)
                        {
                            var mo = (ManagementBaseObject)win32QuickFixEngReturn;
                            // An empty Description or HotFixId is read as null, so the row is still
                            // added.
                            string desc = mo["Description"]?.ToString();
                            string hotfix = mo["HotFixId"]?.ToString();
                            // A missing InstalledOn gives null here, which TryParse rejects.
                            string dateString = mo["InstalledOn"]?.ToString();
                            SoftwareData sd = new SoftwareData();
                            // The hotfix id serves as both the key name and the version.
                            sd.RegKeyName = hotfix;
                            sd.DisplayVersion = hotfix;
                            sd.DisplayName = desc;
                            
                            // InstalledOn comes in the fixed month/day/year form, whatever the machine's culture.
                            if (DateTimeOffset.TryParse(dateString, CultureInfo.InvariantCulture, out DateTimeOffset res))
                            {
                                sd.InstallDate = res.ToUnixTimeSeconds();
                            }
                            else
                            {
                                // Fallback: an unparsable or missing date is stamped with the
                                // query time, so such patches look freshly installed.
                                sd.InstallDate = DateTimeOffset.Now.ToUnixTimeSeconds();
                            }

                            listSoftware.Add(sd); 
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError("GetInstalledWindowsUpdates object error:" + e.Message);
                    }
                }

            }
            catch(Exception e)
            {
                GlobalData.logger.LogError("GetInstalledWindowsUpdates function error:" + e.Message);
            }
            
            // History is built from listSoftware, so after a failed query the insert below still
            // runs, with an empty list.
            if(savetoDB)
            {
             
                List<DeviceChangeHistoryItem> history= new List<DeviceChangeHistoryItem>();
                foreach (SoftwareData patch in listSoftware)
                {
                    try
                    {
                        DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                        item.HistoryItemChangeType = HistoryItemChangeType.Added;
                        item.HistoryItemType = HistoryItemType.Software;
                        // FromUnixTimeSeconds yields a UTC offset, and sub-second precision was
                        // already dropped when the date was stored.
                        item.InsertDate = DateTimeOffset.FromUnixTimeSeconds(patch.InstallDate);
                        item.Annotation = patch.DisplayName;
                        item.VersionInfo = patch.DisplayVersion;

                        history.Add(item);
                    }
                    catch (Exception)
                    {
                      
                    }
                }
                // Every history item goes to the database in one batch after the loop.
                GlobalData.Connection.InsertDeviceChangeHistory(history);
            }

            return listSoftware;
        }

    }
}
