#pragma warning disable CA1416
using System.Management;
using welreTix.netcore.S4aPMEventLog;

namespace welreTix.netcore.Listener.Setters
{
    /// <summary>
    /// The WMI side of WMIData: a class NewSubSensorList in root\cimv2 that holds the latest sensor
    /// readings. Off Windows there is no WMI, so Found and Create answer false.
    /// </summary>
    internal partial class WMIData
    {
        private const string WmiScope = @"root\cimv2";
        private const string WmiClass = nameof(NewSubSensorList);

        private bool Found()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            try
            {
                using var management = new ManagementClass(WmiScope, WmiClass, null);
                management.Get();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Create()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            try
            {
                using var management = new ManagementClass(WmiScope, null, null);
                using var created = management.Derive(WmiClass);
                created.Properties.Add(nameof(NewSubSensorList.SensorName), CimType.String, false);
                created.Properties[nameof(NewSubSensorList.SensorName)].Qualifiers.Add("Key", true);
                created.Properties.Add(nameof(NewSubSensorList.Value), CimType.String, false);
                created.Properties.Add(nameof(NewSubSensorList.Time), CimType.DateTime, false);
                created.Put();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The readings the WMI class holds now.</summary>
        private List<NewSubSensorList> GetData()
        {
            var list = new List<NewSubSensorList>();
            if (!OperatingSystem.IsWindows())
            {
                return list;
            }
            using var searcher = new ManagementObjectSearcher(WmiScope, "SELECT * FROM " + WmiClass);
            foreach (ManagementObject item in searcher.Get())
            {
                list.Add(new NewSubSensorList
                {
                    SensorName = item[nameof(NewSubSensorList.SensorName)]?.ToString(),
                    Value = item[nameof(NewSubSensorList.Value)]?.ToString(),
                    Time = item[nameof(NewSubSensorList.Time)] is string time ? ManagementDateTimeConverter.ToDateTime(time) : DateTime.MinValue
                });
            }
            return list;
        }

        /// <summary>Deletes every reading of the WMI class.</summary>
        private async Task MakeEmpty()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }
            using var searcher = new ManagementObjectSearcher(WmiScope, "SELECT * FROM " + WmiClass);
            foreach (ManagementObject item in searcher.Get())
            {
                item.Delete();
            }
        }
    }
}
