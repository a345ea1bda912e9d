/*
 * Watches USB devices through WMI, records additions and removals as device change history, raises
 * incidents for watched or non-whitelisted devices, and switches removable-storage policies in the
 * registry. Init first takes a snapshot of the current device IDs and driver details into savedIds
 * and savedUsbDeviceInfo, seeding them from the local cache on the first run, and then starts two
 * event watchers. The volume watcher writes one history entry per volume arrival or removal. The
 * device watcher compares the current USB controller device IDs with savedIds, describes each
 * difference, sends incidents and history, then refreshes the snapshot. The block and check
 * methods stand apart: each maps a bool to a registry Start or policy value and writes it or
 * compares against it.
 */
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Provides functionality to monitor and manage USB device changes, storage restrictions, and audit history for
    /// the current system environment.
    /// </summary>
    /// <remarks>UsbDevicesController enables real-time detection of USB device additions and removals,
    /// applies configurable security settings to control access to removable storage and peripherals, and maintains
    /// both local and centralized history of device changes. This class is typically used in environments where USB
    /// device management and compliance monitoring are required. Interacts with the Windows Registry and WMI to
    /// enforce and monitor device policies.</remarks>
    public static class UsbDevicesController
    {
        /// <summary>
        /// Device IDs from the last snapshot. ChangesInUSBControllerDevice compares against this
        /// list and replaces it when it finds a difference, and SetActualUsbData replaces it on
        /// every successful run.
        /// </summary>
        public static List<string> savedIds { get; set; } = new List<string>();

        /// <summary>
        /// Driver details from the last snapshot. A removed device can no longer be queried through
        /// WMI, so its name and class for history and incidents come only from this list.
        /// </summary>
        public static List<USBDeviceInfo> savedUsbDeviceInfo { get; set; } = new List<USBDeviceInfo>();

        /// <summary>
        /// Set while UsbWatcher_EventArrived is running. An event that arrives during that time
        /// returns at once and is not queued; the next event's full comparison still catches the
        /// change.
        /// </summary>
        public static bool blockWatcher { get; set; }

        /// <summary>
        /// Lets the local-cache seeding in SetActualUsbData happen once, on the first call only.
        /// </summary>
        private static bool _usbInitialized;

        /// <summary>
        /// The snapshot is taken before either watcher starts. Otherwise the first device event
        /// would compare against an empty savedIds and report every connected device as added.
        /// </summary>
        public static void Init()
        {
            SetActualUsbData();
            StartCheckForUsbVolumes();
            StartCheckForUsbChanges();
        }

        private static void StartCheckForUsbVolumes()
        {
            ManagementEventWatcher watcher = new ManagementEventWatcher();
            // Only EventType 2 and 3 are delivered. The handler maps them to Added and Deleted,
            // and any other volume event never reaches it.
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 OR EventType = 3");
            watcher.EventArrived += new EventArrivedEventHandler(Watcher_EventArrived);
            watcher.Query = query;
            // Start begins asynchronous delivery, so Watcher_EventArrived runs on a WMI callback
            // thread and not on the caller's thread.
            watcher.Start();
        }

        /// <summary>
        /// Builds one history item from a volume event, with a readable drive label when the volume
        /// is still mounted, and inserts it.
        /// </summary>
        private static void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            var changeHistory = new DeviceChangeHistoryItem();
            try
            {
                // If reading EventType throws, changedType stays empty. Neither check below then
                // matches, and the Changed type set in the catch remains.
                string changedType = string.Empty;
                try
                {
                    changedType = e.NewEvent.GetPropertyValue("EventType")?.ToString() ?? string.Empty;
                }
                catch (Exception)
                {
                    changeHistory.HistoryItemChangeType = HistoryItemChangeType.Changed;
                }

                // For example, "2" becomes Added and "3" becomes Deleted. Any other value leaves
                // the item's default change type.
                if (changedType == "2")
                {
                    changeHistory.HistoryItemChangeType = HistoryItemChangeType.Added;
                }
                if (changedType == "3")
                {
                    changeHistory.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                }
                changeHistory.HistoryItemType = HistoryItemType.Hardware;
                changeHistory.InsertDate = DateTimeOffset.UtcNow;
                // DriveName is matched by substring against DriveInfo.Name. For example, "E:"
                // matches "E:\", and a volume labelled STICK yields "STICK (E:\)". A volume with
                // no label yields " (E:\)", with a leading space.
                var driveName = e.NewEvent.Properties["DriveName"].Value?.ToString() ?? string.Empty;
                var driveLabel = string.Empty;
                if (!string.IsNullOrWhiteSpace(driveName))
                {
                    foreach (DriveInfo drive in DriveInfo.GetDrives())
                    {
                        if (drive != null && !string.IsNullOrWhiteSpace(drive.Name))
                        {
                            // Every drive whose name contains driveName adds to the label, so
                            // several matches are joined into one string.
                            if (drive.Name.Contains(driveName))
                            {
                                if (!string.IsNullOrWhiteSpace(drive.VolumeLabel))
                                {
                                    driveLabel += drive.VolumeLabel;
                                }
                                driveLabel += $" ({drive.Name})";
                            }
                        }

                    }
                }

                // After a removal the drive is gone from GetDrives, so the label stays empty and
                // the annotation falls back to the bare drive name.
                if (!string.IsNullOrWhiteSpace(driveLabel))
                {
                    changeHistory.Annotation = driveLabel;
                }
                else
                {
                    changeHistory.Annotation = driveName;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"Watcher_EventArrived {ex}");
            }

            // The insert sits outside the try, so an item is still written when reading the event
            // failed partway. It then carries only the fields set before the failure.
            GlobalData.Connection.InsertDeviceChangeHistory(new List<DeviceChangeHistoryItem>() { changeHistory });
        }

        public static void StartCheckForUsbChanges()
        {
            ManagementEventWatcher watcher = new ManagementEventWatcher();
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3");
            // WMI groups matching events that arrive within ten seconds into one notification. A
            // device that registers several child devices therefore triggers the handler once, and
            // the handler compares the full device list, so it does not depend on which events
            // came in.
            query.GroupWithinInterval = new TimeSpan(0, 0, 10);

            watcher.EventArrived += new EventArrivedEventHandler(UsbWatcher_EventArrived);
            watcher.Query = query;
            watcher.Start();
        }

        /// <summary>
        /// Because this is async void, nothing awaits it; every failure is caught and logged
        /// inside. The flag is cleared in finally, so one failure does not stop later events.
        /// </summary>
        private static async void UsbWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (blockWatcher) { return; }

            blockWatcher = true;

            try
            {
                // Each key is a device ID. The value is true for a newly present ID and false for
                // one that disappeared.
                Dictionary<string, bool> changedIds = ChangesInUSBControllerDevice();

                if (changedIds.Count > 0)
                {
                    var tempUSBChanges = new List<UsbChangeHistoryItem>();

                    foreach (KeyValuePair<string, bool> idItem in changedIds)
                    {
                        var history = new DeviceChangeHistoryItem()
                        {
                            HistoryItemType = HistoryItemType.Hardware,
                            InsertDate = DateTimeOffset.Now
                        };
                        if (!idItem.Value)
                        {
                            // Removed devices are described from the saved snapshot. A device
                            // missing from it, or one named empty or "unknown", yields no history
                            // and no incident.
                            var item = savedUsbDeviceInfo?.FirstOrDefault(x => string.Equals(x.UsbDeviceID, idItem.Key, StringComparison.OrdinalIgnoreCase));
                            if (item != null)
                            {
                                history.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                                if (!string.IsNullOrEmpty(item.Name) && item.Name != "unknown")
                                {
                                    history.Annotation = item.Name;
                                    history.VersionInfo = $"{item.ProviderName} / {item.Description}";
                                    UsbChangeHistoryItem usbChange = new UsbChangeHistoryItem()
                                    {
                                        DeviceHistoryItem = history,
                                        UsbDeviceInfo = item
                                    };

                                    tempUSBChanges.Add(usbChange);
                                }
                            }
                        }
                        else
                        {
                            // Added devices are queried live, and only the first signed-driver
                            // entry describes the device.
                            var actualEntries = GetUSBDeviceInfo(idItem.Key);
                            if (actualEntries.Count > 0) //SAVE HISTORY
                            {
                                var actualItem = actualEntries.First();
                                if (actualItem.WatchDevice)
                                {
                                    var attention = new UsbDeviceDataDto()
                                    {
                                        UsbDeviceID = actualItem.UsbDeviceID,
                                        WatchDevice = actualItem.WatchDevice,
                                        Name = actualItem.Name
                                    };
                                    // Watched devices go into AttentionUsbDevices so the removal
                                    // check below finds them later. GetUSBDeviceInfo has already
                                    // added an entry for this ID when none existed.
                                    GlobalData.ActualUsbSettings?.AttentionUsbDevices?.Add(attention);
                                }
                                history.HistoryItemChangeType = HistoryItemChangeType.Added;
                                if (!string.IsNullOrEmpty(actualItem.Name) && actualItem.Name != "unknown")
                                {
                                    history.Annotation = actualItem.Name;
                                    history.VersionInfo = $"{actualItem.ProviderName} / {actualItem.Description}";
                                    UsbChangeHistoryItem usbChange = new UsbChangeHistoryItem()
                                    {
                                        DeviceHistoryItem = history,
                                        UsbDeviceInfo = actualItem
                                    };
                                    tempUSBChanges.Add(usbChange);
                                }
                            }
                        }
                    }

                    //Send History to Server
                    if (tempUSBChanges.Count > 0)
                    {
                        // Collects only the entries meant for local history. The incident checks
                        // below still run for every item, disk drives included.
                        List<DeviceChangeHistoryItem> changeHistory = new List<DeviceChangeHistoryItem>();

                        foreach (UsbChangeHistoryItem? usbItem in tempUSBChanges)
                        {
                            //Don't Save DISKDRIVE to Local History NOT together with Volumes/Letter
                            if (usbItem.UsbDeviceInfo.DeviceClass != UsbDeviceClass.DISKDRIVE)
                            {
                                changeHistory.Add(usbItem.DeviceHistoryItem);
                            }

                            // Incidents are evaluated only when USB settings are loaded. Without
                            // them, only the local history is written.
                            if (GlobalData.ActualUsbSettings != null)
                            {
                                // Matches the attention list by exact, case-sensitive device ID.
                                // The removal lookup above ignores case.
                                var attentionDevice = GlobalData.ActualUsbSettings.AttentionUsbDevices?.FirstOrDefault(x => x.UsbDeviceID == usbItem.UsbDeviceInfo.UsbDeviceID);

                                // A watched device raises this single-device incident on removal
                                // only, whether or not it is whitelisted. Adding it raises nothing
                                // here.
                                if (attentionDevice != null &&
                                    attentionDevice.WatchDevice &&
                                    usbItem.DeviceHistoryItem.HistoryItemChangeType == HistoryItemChangeType.Deleted)
                                {
                                    // The device name is appended to WarningType, so each device
                                    // produces its own warning type.
                                    await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                    {
                                        HardwareId = GlobalData.DeviceId,
                                        Name = "Single USB device monitoring status changed (" + usbItem.UsbDeviceInfo.Name + ")",
                                        Description = usbItem.UsbDeviceInfo.Name + " was removed.",
                                        WarningType = "UsbWatcherIncident" + usbItem.UsbDeviceInfo.Name
                                    }, TicketCustomNotificationType.USBWatcher);
                                }

                                // With AllChangesIncident on, every added or removed device raises
                                // a global incident unless it is a whitelisted attention device. A
                                // watched, non-whitelisted device that is removed therefore raises
                                // both this and the single-device incident.
                                if (GlobalData.ActualUsbSettings.AllChangesIncident)
                                {
                                    if (attentionDevice == null)
                                    {
                                        await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                        {
                                            Name = "Global USB device monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}.",
                                            WarningType = "UsbWatcherIncident" + usbItem.UsbDeviceInfo.Name
                                        }, TicketCustomNotificationType.USBWatcher);
                                    }
                                    else if (!attentionDevice.WhiteListed)
                                    {
                                        await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                        {
                                            Name = "Global USB device monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}.",
                                            WarningType = "UsbWatcherIncident" + usbItem.UsbDeviceInfo.Name
                                        }, TicketCustomNotificationType.USBWatcher);
                                    }
                                }

                                // Volume incidents apply only to DISKDRIVE devices. An unlisted
                                // disk drive can raise both a global device incident and a volume
                                // incident for the same change.
                                if (GlobalData.ActualUsbSettings.VolumeChangesIncident && usbItem.UsbDeviceInfo.DeviceClass == UsbDeviceClass.DISKDRIVE)
                                {
                                    if (attentionDevice == null)
                                    {
                                        await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                        {
                                            Name = "Global USB volume monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}.",
                                            WarningType = "UsbWatcherIncident" + usbItem.UsbDeviceInfo.Name
                                        }, TicketCustomNotificationType.USBWatcher);
                                    }
                                    else if (!attentionDevice.WhiteListed && attentionDevice.DeviceClass == UsbDeviceClass.DISKDRIVE)
                                    {
                                        await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto
                                        {
                                            Name = "Global USB volume monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}.",
                                            WarningType = "UsbWatcherIncident" + usbItem.UsbDeviceInfo.Name
                                        }, TicketCustomNotificationType.USBWatcher);
                                    }
                                }
                            }
                        }

                        // The history list can be empty when every change was a disk drive. In
                        // that case nothing is inserted.
                        if (changeHistory.Count > 0)
                        {
                            GlobalData.Connection.InsertDeviceChangeHistory(changeHistory);
                        }
                    }
                    // This refresh runs only when some ID changed. It re-reads WMI and replaces
                    // both savedIds and savedUsbDeviceInfo, which the description of later
                    // removals relies on.
                    SetActualUsbData();
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"UsbWatcher_EventArrived {ex}");
            }
            finally
            {
                blockWatcher = false;
            }
        }

        /// <summary>
        /// Example: savedIds [A, B] and current [B, C] give {C: true, A: false}, and savedIds
        /// becomes [B, C]. When nothing differs, the result is empty and savedIds is left as it
        /// was.
        /// </summary>
        public static Dictionary<string, bool> ChangesInUSBControllerDevice()
        {
            Dictionary<string, bool> changesInUsb = new Dictionary<string, bool>();

            // savedIds has a public setter, so it may have been set to null. It is reset to an
            // empty list so that the loops below can run.
            if (savedIds == null)
            {
                savedIds = new List<string>();
            }

            var usbIds = GetUSBDevicesIDs();

            foreach (var id in usbIds)
            {
                if (!savedIds.Contains(id))
                {
                    changesInUsb.Add(id, true);
                }
            }

            foreach (var item in savedIds)
            {
                if (!usbIds.Contains(item))
                {
                    changesInUsb.Add(item, false);
                }
            }

            // The saved list is replaced only on a difference, so calling this repeatedly with no
            // change keeps the same list instance.
            if (changesInUsb.Count > 0)
            {
                savedIds = usbIds.ToList();
            }

            return changesInUsb;
        }
        
        /// <summary>
        /// Rebuilds the snapshot from WMI. On the first call it seeds savedUsbDeviceInfo from the
        /// local cache when one exists, so the change check compares against the last persisted
        /// state. The cache is rewritten only when the details differ, and both saved fields end as
        /// copies of the current state.
        /// </summary>
        public static void SetActualUsbData()
        {
            try
            {
                var usbIds = GetUSBDevicesIDs();
                var actualUsbDeviceInfo = GetCurrentUsbDeviceInfo(usbIds);

                if (!_usbInitialized)
                {
                    var cachedUsbDevices = GlobalData.CurrentLocalCache?.LocalDeviceCache?.LocalUsbDeviceInfo;

                    if (cachedUsbDevices != null)
                    {
                        // The saved list and the cache each get their own copy, so a later change
                        // to one never shows up in the other.
                        savedUsbDeviceInfo = CloneUsbDevices(cachedUsbDevices);
                        GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
                        {
                            cache.LocalUsbDeviceInfo = CloneUsbDevices(cachedUsbDevices);
                        });
                    }
                    else
                    {
                        // With no cache, the saved details equal the current ones, so the first
                        // change check below reports no change.
                        savedUsbDeviceInfo = CloneUsbDevices(actualUsbDeviceInfo);
                        GlobalData.CurrentLocalCache!.UpdateActualCache(cache =>
                        {
                            cache.LocalUsbDeviceInfo = CloneUsbDevices(actualUsbDeviceInfo);
                        });
                    }

                    _usbInitialized = true;
                }
                // A difference found here updates only the persisted cache. No history or incident
                // comes from this path.
                if (UsbDevicesChanged(savedUsbDeviceInfo, actualUsbDeviceInfo))
                {
                    GlobalData.logger.LogInformation("SetActualUsbData USB changes detected.");
                    GlobalData.CurrentLocalCache!.UpdateActualCache(cache =>
                    {
                        cache.LocalUsbDeviceInfo = CloneUsbDevices(actualUsbDeviceInfo);
                    });
                }
                else
                {
                    GlobalData.logger.LogInformation("SetActualUsbData No USB changes detected.");
                }
                // Both fields are overwritten whether or not a change was found. An exception
                // earlier in the try leaves both fields unchanged.
                savedIds = usbIds.ToList();
                savedUsbDeviceInfo = CloneUsbDevices(actualUsbDeviceInfo);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"SetActualUsbData {ex}");
            }
        }

        /// <summary>
        /// One ID can return several signed-driver rows, so the result may hold more entries than
        /// there are IDs. Blank IDs are skipped, and a null input gives an empty list.
        /// </summary>
        private static List<USBDeviceInfo> GetCurrentUsbDeviceInfo(IEnumerable<string> usbIds)
        {
            var currentUsbDeviceInfo = new List<USBDeviceInfo>();

            if (usbIds == null)
            {
                return currentUsbDeviceInfo;
            }

            foreach (var usbId in usbIds)
            {
                if (string.IsNullOrWhiteSpace(usbId))
                {
                    continue;
                }

                var usbInfo = GetUSBDeviceInfo(usbId);
                if (usbInfo != null && usbInfo.Count > 0)
                {
                    currentUsbDeviceInfo.AddRange(usbInfo);
                }
            }

            return currentUsbDeviceInfo;
        }

        /// <summary>
        /// Counts are compared first. Each current device is then found by case-insensitive ID and
        /// its fields compared. Example: saved [A, B] and current [A, C] have equal counts, but C
        /// is not found, so the result is true.
        /// </summary>
        private static bool UsbDevicesChanged(List<USBDeviceInfo>? savedDevices, List<USBDeviceInfo> actualDevices)
        {
            if (savedDevices == null && actualDevices == null)
            {
                return false;
            }

            if (savedDevices == null || actualDevices == null)
            {
                return true;
            }

            if (savedDevices.Count != actualDevices.Count)
            {
                return true;
            }

            foreach (var actualDevice in actualDevices)
            {
                var savedDevice = savedDevices.FirstOrDefault(x => string.Equals(x.UsbDeviceID, actualDevice.UsbDeviceID, StringComparison.OrdinalIgnoreCase));
                if (savedDevice == null)
                {
                    return true;
                }

                // Only these five fields count as a change; any other property of USBDeviceInfo
                // can differ without effect.
                if (savedDevice.Name != actualDevice.Name ||
                    savedDevice.Description != actualDevice.Description ||
                    savedDevice.ProviderName != actualDevice.ProviderName ||
                    savedDevice.DeviceClass != actualDevice.DeviceClass ||
                    savedDevice.WatchDevice != actualDevice.WatchDevice)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip, so only members that Json.NET serializes
        /// carry over. A null input gives an empty list.
        /// </summary>
        private static List<USBDeviceInfo> CloneUsbDevices(IEnumerable<USBDeviceInfo> devices)
        {
            if (devices == null)
            {
                return new List<USBDeviceInfo>();
            }

            var json = JsonConvert.SerializeObject(devices);

            return JsonConvert.DeserializeObject<List<USBDeviceInfo>>(json) ?? new List<USBDeviceInfo>();
        }

        /// <summary>
        /// Each Win32_USBControllerDevice row links a USB controller to a dependent device through
        /// a WMI object path. The text after the first "DeviceID=" is kept as the ID, including the
        /// quoting and escaped backslashes from the path, and GetUSBDeviceInfo places it straight
        /// into its WQL WHERE clause.
        /// </summary>
        public static List<string> GetUSBDevicesIDs()
        {
            List<string> usbIds = new List<string>();
            using (var usbDevices = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_USBControllerDevice"))
            {
                using (var usbDevicesCollection = usbDevices.Get())
                {
                    foreach (ManagementBaseObject? usbController in usbDevicesCollection)
                    {
                        try
                        {
                            string deviceIdStr = (string)usbController.GetPropertyValue("Dependent");
                            // When the path lacks "DeviceID=", the split has one element and [1]
                            // throws. That row is logged and skipped, and the rest continue.
                            usbIds.Add(deviceIdStr.Split(new string[] { "DeviceID=" }, 2, StringSplitOptions.None)[1]);
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError($"GetUSBDevicesIDs {ex}");
                        }
                    }
                }
            }
            return usbIds;
        }

        /// <param name="usbDeviceId">Id like USB\VID_18D1&amp;PID_4EE7&amp;MI_01\6&amp;22748DC1&amp;0&amp;0001</param>
        /// <returns>The signed driver entries found for the requested usbDeviceId.</returns>
        public static List<USBDeviceInfo> GetUSBDeviceInfo(string usbDeviceId)
        {
            // Builds one entry per matching Win32_PnPSignedDriver row, filling whatever properties
            // can be read, and also records watched devices in the attention list.
            List<USBDeviceInfo> usbInfoList = new List<USBDeviceInfo>();
            using (var usbDevicesInfos = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceID = " + usbDeviceId))
            {
                using (var usbDeviceInfos = usbDevicesInfos.Get())
                {
                    foreach (ManagementBaseObject usbDeviceInfo in usbDeviceInfos)
                    {
                        USBDeviceInfo newInfo = new USBDeviceInfo();
                        try
                        {
                            newInfo.UsbDeviceID = usbDeviceId;
                            var obj = usbDeviceInfo.GetPropertyValue("Description");
                            if (obj != null)
                            {
                                newInfo.Description = obj.ToString();
                            }

                            // FriendlyName is preferred and DeviceName is the fallback. When both
                            // are null, Name keeps its default.
                            object? usbName = usbDeviceInfo.GetPropertyValue("FriendlyName");
                            if (usbName != null)
                            {
                                newInfo.Name = usbName.ToString();
                            }
                            else
                            {
                                usbName = usbDeviceInfo.GetPropertyValue("DeviceName");
                                if (usbName != null)
                                {
                                    newInfo.Name = usbName.ToString();
                                }
                            }

                            // USBDeviceNames holds a JSON array of names and is parsed again for
                            // each row. A device is watched only when its Name equals one of them
                            // exactly, including case.
                            if (GlobalData.ActualUsbSettings != null)
                            {
                                if (!string.IsNullOrEmpty(GlobalData.ActualUsbSettings.USBDeviceNames))
                                {
                                    var names = JsonConvert.DeserializeObject<List<string>>(GlobalData.ActualUsbSettings.USBDeviceNames);
                                    if (names != null && names.Contains(newInfo.Name))
                                    {
                                        newInfo.WatchDevice = true;
                                    }
                                }
                            }

                            // Class names that do not parse into UsbDeviceClass become OTHER. A
                            // null class leaves the default value.
                            object? deviceClass = usbDeviceInfo.GetPropertyValue("DeviceClass");
                            if (deviceClass != null)
                            {
                                if (System.Enum.TryParse(deviceClass.ToString(), out UsbDeviceClass resultClass))
                                {
                                    newInfo.DeviceClass = resultClass;
                                }
                                else
                                {
                                    newInfo.DeviceClass = UsbDeviceClass.OTHER;
                                }
                            }

                            object? driverProviderName = usbDeviceInfo.GetPropertyValue("DriverProviderName");
                            if (driverProviderName != null)
                            {
                                newInfo.ProviderName = driverProviderName.ToString();
                            }


                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError($"GetUSBDeviceInfo {usbDeviceId}: {ex}");
                        }

                        // This check sits outside the try, so a device marked watched before a
                        // failure is still added. It is added only when the list exists and holds
                        // no entry with this ID.
                        if (newInfo.WatchDevice &&
                            GlobalData.ActualUsbSettings != null &&
                            GlobalData.ActualUsbSettings.AttentionUsbDevices != null &&
                            GlobalData.ActualUsbSettings.AttentionUsbDevices.FirstOrDefault(x => x.UsbDeviceID == newInfo.UsbDeviceID) == null)
                        {
                            var attention = new UsbDeviceDataDto()
                            {
                                UsbDeviceID = newInfo.UsbDeviceID,
                                WatchDevice = newInfo.WatchDevice,
                                Description = newInfo.Description,
                                Name = newInfo.Name
                            };
                            GlobalData.ActualUsbSettings.AttentionUsbDevices.Add(attention);
                        }

                        // The entry is added even when reading properties failed partway, with the
                        // fields read up to that point.
                        usbInfoList.Add(newInfo);
                    }
                }
            }

            return usbInfoList;
        }


        #region Block Functions

        /// <summary>
        /// Sets the USBSTOR service Start value: 4 disables the driver and 3 sets it to demand
        /// start. A missing key or a denied write throws inside the try, which logs the error and
        /// returns false.
        /// </summary>
        public static bool BlockUSBSTOR(bool block)
        {
            int value = block ? 4 : 3;

            try
            {
                RegistryKey? keyUSBStor2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\USBSTOR", true);
                keyUSBStor2!.SetValue("Start", value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockUSBSTOR: {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when Start already equals the value BlockUSBSTOR would write for the
        /// same argument. A missing key or value returns false. A non-numeric value leaves 0, which
        /// matches neither 3 nor 4.
        /// </summary>
        public static bool CheckBlockUSBSTOR(bool block)
        {
            int value;
            try
            {
                RegistryKey? keyUSBStor2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\USBSTOR", true);
                int.TryParse(keyUSBStor2!.GetValue("Start")!.ToString(), out value);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockUSBSTOR: {ex}");
                return false;
            }

            if (!block)
            {
                return value == 3;
            }
            return value == 4;
        }

        /// <summary>
        /// Unblocking writes 1 (system start) for the cdrom service, not the 3 used for USBSTOR and
        /// flpydisk. CheckBlockCDROM expects the same 1.
        /// </summary>
        public static bool BlockCDROM(bool block)
        {
            int value = block ? 4 : 1;

            try
            {
                RegistryKey? keyCdrom8 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\cdrom", true);
                keyCdrom8!.SetValue("Start", value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockCDROM: {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors BlockCDROM's mapping: true when Start is 1 for unblock or 4 for block. Any read
        /// failure returns false.
        /// </summary>
        public static bool CheckBlockCDROM(bool block)
        {
            int value;
            try
            {
                RegistryKey? keyCdrom8 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\cdrom", true);
                int.TryParse(keyCdrom8!.GetValue("Start")!.ToString(), out value);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockCDROM: {ex}");
                return false;
            }

            if (!block)
            {
                return value == 1;
            }
            return value == 4;
        }

        /// <summary>
        /// Uses the same 4 and 3 mapping as BlockUSBSTOR, on the flpydisk service key.
        /// </summary>
        public static bool BlockFLOPPY(bool block)
        {
            int value = block ? 4 : 3;

            try
            {
                RegistryKey? keyFlpydisk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\flpydisk", true);
                keyFlpydisk!.SetValue("Start", value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockFLOPPY: {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the flpydisk Start value matches the requested state. A missing key or
        /// value returns false.
        /// </summary>
        public static bool CheckBlockFLOPPY(bool block)
        {
            int value;
            try
            {
                RegistryKey? keyFlpydisk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\flpydisk", true);
                int.TryParse(keyFlpydisk!.GetValue("Start")!.ToString(), out value);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"CheckBlockFLOPPY: {ex}");
                return false;
            }

            if (!block)
            {
                return value == 3;
            }
            return value == 4;
        }

        public static bool BlockALLREMOVABLE(bool block)
        {
            // Block writes Deny_All = 1 and unblock writes 0. CheckBlockALLREMOVABLE reads the
            // value with the same mapping.
            int value = 1;
            if (!block)
            {
                value = 0;
            }

            try
            {
                // CreateSubKey creates the policy key path when it is absent. The service-key
                // methods above instead need their key to exist already.
                RegistryKey? keyAccess10 = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\Policies\\Microsoft\\Windows\\RemovableStorageDevices", true);
                keyAccess10!.SetValue("Deny_All", value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"BlockALLREMOVABLE: {ex}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The key is opened, not created, so before BlockALLREMOVABLE has ever run this returns
        /// false for both true and false.
        /// </summary>
        public static bool CheckBlockALLREMOVABLE(bool block)
        {
            int value;
            try
            {
                RegistryKey? keyAccess10 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Policies\\Microsoft\\Windows\\RemovableStorageDevices", true);
                int.TryParse(keyAccess10!.GetValue("Deny_All")!.ToString(), out value);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError($"CheckBlockALLREMOVABLE: {ex}");
                return false;
            }

            if (!block)
            {
                return value == 0;
            }
            return value == 1;
        }

        #endregion
    }
}
