/*
 * Keeps a saved baseline of this Linux machine's hardware and installed packages and compares
 * fresh readings against it. The differences are written as change history rows to the database.
 * Init must run first: it loads each baseline from its XML file, or reads the system and saves a
 * new one when the file is missing or unreadable, and then runs one hardware comparison. The
 * software comparison is reached through _softwareChangesTimer_Elapsed. Both comparisons replace
 * and save their baseline only after a non-empty change list has been inserted, so a reading with
 * no differences leaves the stored baseline as it was.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;

namespace welreTix.netcore.Controller
{
    class DEviceChangeControllerLinux
    {
        /// <summary>
        /// Receives the error messages of the load, save and check methods, while the progress
        /// lines in Init go to GlobalData.logger.
        /// </summary>
        private readonly ILogger<object> _logger;
        /// <summary>
        /// Hardware baseline: null until GetLocalHardwareData runs, then the last saved or freshly
        /// read state that CheckForHardwareChanges compares against.
        /// </summary>
        private HardwareData HardwareInfo { get; set; }
        /// <summary>
        /// Software baseline, matched by RegKeyName. While it is null, CheckForSoftwareChanges
        /// records nothing.
        /// </summary>
        private List<SoftwareData> SoftwareDataList { get; set; }

        private System.Threading.Timer _softwareChangesTimer { get; set; }

        /// <summary>
        /// Set for the length of a CheckForSoftwareChanges run, so a call that arrives during a run
        /// returns without doing any work.
        /// </summary>
        private bool Checking { get; set; }

        public DEviceChangeControllerLinux(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The order matters: CheckForHardwareChanges compares only when HardwareInfo is non-null,
        /// so the baseline must be loaded or built first.
        /// </summary>
        public void Init()
        {
            GetLocalHardwareData();
            GlobalData.logger.Info("checked  GetLocalHardwareData");
            GetLocalSoftwareData();
            welreTix.netcore.GlobalData.logger.Info("checked   GetLocalSoftwareData");
            CheckForHardwareChanges();
            welreTix.netcore.GlobalData.logger.Info("checked CheckForHardwareChanges");
        }

        private void GetLocalHardwareData()
        {
            // An existing file wins when it loads. If it fails to deserialize, the error is logged
            // and the baseline is rebuilt from a fresh reading.
            if (System.IO.File.Exists(GlobalData.PATH_AGENT_HARDWARE) == true)
            {
                LoadHardwareData();
                if (HardwareInfo != null)
                    return;
            }
            HardwareInfo = GetHardwareInfo();
            SaveHardwareData();
        }

        private void GetLocalSoftwareData()
        {
            // Follows the same pattern as the hardware baseline. A list that loads is kept;
            // otherwise the packages are read and saved as the new baseline.
            if (System.IO.File.Exists(GlobalData.PATH_AGENT_SOFTWARE) == true)
            {
                LoadSoftwareData();
                if (SoftwareDataList != null)
                    return;
            }
            SoftwareDataList = GetSoftwareDataRegistry();
            SaveSoftwareData();
        }


        public void CheckWindowsUpdates()
        {
        }




        /// <summary>
        /// This method reads all installed packages
        /// </summary>
        /// <returns></returns>
        public List<SoftwareData> GetSoftwareDataRegistry()
        {
            DKPG dKPG = new DKPG();
            // Each package name fills both DisplayName and RegKeyName, so the software comparison
            // matches packages by name. InstallDate is stored as Unix seconds, which later dates
            // any added entry.
            return dKPG.ReadAllPackages(true).Select(y => new SoftwareData()
            {
                
                DisplayName = y.Name,
                RegKeyName = y.Name ,
                DisplayVersion = y.Version,
                InstallDate = y.InstallDate.ToUnixTimeSeconds(),
                
            }).ToList();
        }



        /// <summary>
        /// Overwrites the software XML file with the current list. On any failure it logs the error
        /// and returns false, and the callers shown ignore the result.
        /// </summary>
        public bool SaveSoftwareData()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<SoftwareData>));
                System.IO.StreamWriter sw = new System.IO.StreamWriter(GlobalData.PATH_AGENT_SOFTWARE);
                serializer.Serialize(sw, SoftwareDataList);
                sw.Close();
                sw.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveSoftwareData: " + ex);
                return false;
            }
        }

        /// <summary>
        /// If reading or deserializing throws, the error is logged and SoftwareDataList keeps its
        /// previous value. During Init that value is null, which triggers a fresh reading.
        /// </summary>
        public void LoadSoftwareData()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<SoftwareData>));
                using System.IO.StreamReader sw = new System.IO.StreamReader(GlobalData.PATH_AGENT_SOFTWARE);
                SoftwareDataList = (List<SoftwareData>)serializer.Deserialize(sw);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadSofwareData: " + ex);
            }
        }

        /// <summary>
        /// Does the same as SaveSoftwareData, but for the hardware baseline file.
        /// </summary>
        public bool SaveHardwareData()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(HardwareData));
                System.IO.StreamWriter sw = new System.IO.StreamWriter(GlobalData.PATH_AGENT_HARDWARE);
                serializer.Serialize(sw, HardwareInfo);
                sw.Close();
                sw.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveHardwareData: " + ex);
                return false;
            }
        }

        /// <summary>
        /// A failed load leaves HardwareInfo unchanged, so GetLocalHardwareData still sees null and
        /// rebuilds the baseline from a fresh reading.
        /// </summary>
        public void LoadHardwareData()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(HardwareData));
                using System.IO.StreamReader sw = new System.IO.StreamReader(GlobalData.PATH_AGENT_HARDWARE);
                HardwareInfo = (HardwareData)serializer.Deserialize(sw);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadHardwareData: " + ex);
            }
        }

        /// <summary>
        /// Takes a single object argument, the System.Threading.TimerCallback shape, and only
        /// passes control to CheckForSoftwareChanges.
        /// </summary>
        private void _softwareChangesTimer_Elapsed(object sender)
        {
            CheckForSoftwareChanges();
        }

        private HardwareData GetHardwareInfo()
        {

            LSHW lshw = new LSHW();
            // The lshw reader is started before its Discs and Module values are read.
            lshw.Start();
            HardwareData hardwareData = new HardwareData();



            
             // The RAM size comes from PhysicalMemoryHelper, not from the lshw output.
             hardwareData.PhysicalRamSize = PhysicalMemoryHelper.GetMaxPhysicalMemoryAvailability();
            Console.WriteLine("PhysicalRamSize "+ hardwareData.PhysicalRamSize);
            // The disk and GPU lists are filled only when lshw produced the related data.
            // Otherwise they keep whatever a new HardwareData holds, and the comparison iterates
            // over that.
            if (lshw.Discs != null)
            {
                hardwareData.HardDiscList = lshw.Discs;
                Console.WriteLine("hwcount " + hardwareData.HardDiscList.Count);
            }
            if (lshw.Module != null)
            {
                hardwareData.GPUInfoList = GraphicModuleHelper.GetGraphic(); ;
            }
            // The first trim removes the trailing newline from the /etc/issue text. The split
            // keeps the text before the literal characters backslash, n, space, backslash, l, and
            // the second trim removes the space before them. A banner of Example OS followed by
            // those escapes becomes Example OS.
            hardwareData.OsVersion = LinuxUtils.GetFile("/etc/issue");
            hardwareData.OsVersion = hardwareData.OsVersion.Trim();
            hardwareData.OsVersion = hardwareData.OsVersion.Split("\\n \\l")[0];
            hardwareData.OsVersion = hardwareData.OsVersion.Trim();

            return hardwareData;
        }



        /// <summary>
        /// checks for updated hardware information and writes changes to the database 
        /// </summary>
        private void CheckForHardwareChanges()
        {

            try
            {
                // A fresh reading is taken on every call, even when there is no baseline and
                // nothing gets compared.
                HardwareData newHardwareinfo = GetHardwareInfo();
                List<DeviceChangeHistoryItem> changeHistory = new List<DeviceChangeHistoryItem>();

                if (HardwareInfo != null && newHardwareinfo != null)
                {

                    // check OS version
                    if (HardwareInfo.OsVersion != null && newHardwareinfo.OsVersion != null && HardwareInfo.OsVersion != newHardwareinfo.OsVersion)
                    {
                        DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                        item.HistoryItemChangeType = HistoryItemChangeType.Changed;
                        item.HistoryItemType = HistoryItemType.Software;
                        item.VersionInfo = newHardwareinfo.OsVersion;
                        item.Annotation = "OS Version";
                        item.InsertDate = System.DateTimeOffset.UtcNow;
                        changeHistory.Add(item);
                    }
                    // Check RAM 
                    if (HardwareInfo.PhysicalRamSize != newHardwareinfo.PhysicalRamSize)
                    {
                        DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                        item.HistoryItemChangeType = HistoryItemChangeType.Changed;
                        item.HistoryItemType = HistoryItemType.Hardware;
                        item.VersionInfo = "";
                        // The size is divided by 1024 three times, so 17179869184 becomes 16 and
                        // the annotation reads RAM 16 GB.
                        item.Annotation = "RAM " + newHardwareinfo.PhysicalRamSize / 1024 / 1024 / 1024 + " GB";
                        item.InsertDate = System.DateTimeOffset.UtcNow;
                        changeHistory.Add(item);
                    }

                    // Check Discs removed
                    foreach (HardDisc hditem in HardwareInfo.HardDiscList)
                    {
                        if (newHardwareinfo.HardDiscList.FirstOrDefault(x => x.SerialNumber == hditem.SerialNumber) == null)
                        {
                            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                            item.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                            item.HistoryItemType = HistoryItemType.Hardware;
                            item.VersionInfo = "";
                            item.Annotation = hditem.Model;
                            item.InsertDate = System.DateTimeOffset.UtcNow;
                            changeHistory.Add(item);
                        }
                    }
                    // Check Discs added
                    foreach (HardDisc hditem in newHardwareinfo.HardDiscList)
                    {
                        if (HardwareInfo.HardDiscList.FirstOrDefault(x => x.SerialNumber == hditem.SerialNumber) == null)
                        {
                            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                            item.HistoryItemChangeType = HistoryItemChangeType.Added;
                            item.HistoryItemType = HistoryItemType.Hardware;
                            item.VersionInfo = "";
                            item.Annotation = hditem.Model;
                            item.InsertDate = System.DateTimeOffset.UtcNow;
                            changeHistory.Add(item);
                        }
                    }

                    // Check Graphic cards removed
                    foreach (GraphicModule gpitem in HardwareInfo.GPUInfoList)
                    {
                        if (newHardwareinfo.GPUInfoList.FirstOrDefault(x => x.Name == gpitem.Name) == null)
                        {
                            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                            item.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                            item.HistoryItemType = HistoryItemType.Hardware;
                            item.VersionInfo = "";
                            item.Annotation = gpitem.Name;
                            item.InsertDate = System.DateTimeOffset.UtcNow;
                            changeHistory.Add(item);
                        }
                    }
                    // Check Graphic cards added
                    foreach (GraphicModule gpitem in newHardwareinfo.GPUInfoList)
                    {
                        if (HardwareInfo.GPUInfoList.FirstOrDefault(x => x.Name == gpitem.Name) == null)
                        {
                            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                            item.HistoryItemChangeType = HistoryItemChangeType.Added;
                            item.HistoryItemType = HistoryItemType.Hardware;
                            item.VersionInfo = "";
                            item.Annotation = gpitem.Name;
                            item.InsertDate = System.DateTimeOffset.UtcNow;
                            changeHistory.Add(item);
                        }
                    }

                    // The history is inserted before the baseline is replaced. If the insert
                    // throws, the old baseline stays and the same differences are found again on
                    // the next check.
                    if (changeHistory.Count > 0)
                    {
                        GlobalData.Connection.InsertDeviceChangeHistory(changeHistory);
                        HardwareInfo = newHardwareinfo;
                        SaveHardwareData();
                    }
                    Console.WriteLine("saved");

                }

            }
            catch (Exception ex)
            {
                _logger.LogError("CheckForHardwareChanges: " + ex);
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion synchronously on the thread that called it.
        /// </summary>
        private async void CheckForSoftwareChanges()
        {
            try
            {
                if (Checking == false)
                {
                    Checking = true;
                    List<SoftwareData> newSoftwareDataList = GetSoftwareDataRegistry();

                   

                    if (newSoftwareDataList != null)
                    {
                        bool changed = false;
                        List<DeviceChangeHistoryItem> changeHistory = new List<DeviceChangeHistoryItem>();

                        // check changed or removed
                        if (SoftwareDataList != null)
                        {
                            foreach (SoftwareData softwareData in SoftwareDataList)
                            {
                                // Entries named "Unknown" are ignored both here and in the
                                // added-package pass.
                                if (softwareData.DisplayName != "Unknown")
                                {
                                    // A match with a different DisplayVersion yields a Changed
                                    // item with the new name and version. No match yields a
                                    // Deleted item with the old name and version.
                                    SoftwareData software = newSoftwareDataList.FirstOrDefault(x => x.RegKeyName == softwareData.RegKeyName);
                                    DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                                    if (software != null)
                                    {
                                        // check if version is changed
                                        if (softwareData.DisplayVersion != software.DisplayVersion)
                                        {

                                            item.HistoryItemChangeType = HistoryItemChangeType.Changed;
                                            item.HistoryItemType = HistoryItemType.Software;
                                            item.InsertDate = System.DateTimeOffset.UtcNow;
                                            item.Annotation = software.DisplayName;
                                            item.VersionInfo = software.DisplayVersion;
                                            changeHistory.Add(item);
                                            changed = true;
                                        }
                                    }
                                    else
                                    {
                                        // check if removed
                                        item.HistoryItemChangeType = HistoryItemChangeType.Deleted;
                                        item.HistoryItemType = HistoryItemType.Software;
                                        item.InsertDate = System.DateTimeOffset.UtcNow;
                                        item.Annotation = softwareData.DisplayName;
                                        item.VersionInfo = softwareData.DisplayVersion;
                                        changeHistory.Add(item);
                                        changed = true;
                                    }
                                }

                            }
                            // check if new software is installed
                            foreach (SoftwareData softwareData in newSoftwareDataList)
                            {
                                if (softwareData.DisplayName != "Unknown")
                                {
                                    if (SoftwareDataList.FirstOrDefault(x => x.RegKeyName == softwareData.RegKeyName) == null)
                                    {
                                        DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
                                        item.HistoryItemChangeType = HistoryItemChangeType.Added;
                                        item.HistoryItemType = HistoryItemType.Software;
                                        // An added package is dated by its InstallDate when that
                                        // value is positive. For example, 60 gives one minute
                                        // after the Unix epoch in UTC, while 0 or less falls back
                                        // to the current time.
                                        if (softwareData.InstallDate > 0)
                                        {
                                            item.InsertDate = System.DateTimeOffset.FromUnixTimeSeconds(softwareData.InstallDate);
                                        }
                                        else
                                        {
                                            item.InsertDate = System.DateTimeOffset.UtcNow;
                                        }

                                        item.Annotation = softwareData.DisplayName;
                                        item.VersionInfo = softwareData.DisplayVersion;
                                        changeHistory.Add(item);
                                        changed = true;
                                    }
                                }

                            }
                            // software changed, save it to the database.
                            if (changed == true)
                            {
                                GlobalData.Connection.InsertDeviceChangeHistory(changeHistory);
                                // The fresh list becomes the baseline only after its differences
                                // have been inserted, which keeps unsaved changes reportable.
                                SoftwareDataList = newSoftwareDataList;
                                SaveSoftwareData();
                            }
                        }

                    }
                    Checking = false;
                }

            }
            catch (Exception ex)
            {
                // Checking is cleared on both the normal and the exception path, so one failed run
                // does not block later ones.
                Checking = false;
                _logger.LogError("CheckForSoftwareChanges: " + ex);
            }
        }


    }
}
