/*
 * Models a device report request with custom equality, and builds a driver report that lists the
 * signed Plug and Play drivers found through WMI and serializes them to JSON. GetReportJson and
 * its async wrapper both go through GetAllDeviceDrivers. That method queries
 * Win32_PnPSignedDriver, maps each result to a DeviceDriverInfo and keeps only the entries that
 * have a device name.
 */
using welreTix.netcore;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class BasicDeviceReportRequest
    {
        public Guid DeviceId { get; set; }
        public string? LastData { get; set; }
        public LastState LastResponse { get; set; }
        public DateTime LastResponseDate { get; set; }
        public ReportSubType Type { get; set; }

        /// <summary>
        /// Object.Equals returns true for the same reference or for two nulls, and otherwise calls
        /// a.Equals(b), so two distinct requests are compared by the override below.
        /// </summary>
        public static bool operator ==(BasicDeviceReportRequest a, BasicDeviceReportRequest b)
        {
            return Object.Equals(a, b);
        }
        public static bool operator !=(BasicDeviceReportRequest a, BasicDeviceReportRequest b)
        {
            return !Object.Equals(a, b);
        }

        /// <summary>
        /// Equality looks only at LastResponse and LastData, so two requests for different devices
        /// with the same last state and data count as equal.
        /// </summary>
        public override bool Equals(object? b) { 
            var report= (BasicDeviceReportRequest)b ;

            return LastResponse== report.LastResponse && report.LastData == LastData;
        }
    }

    public class BasicDeviceReportRequestBase
    {

    }

    #region DriverReport
    public class DriverReport : IReport
    {
        public string? GetReportJson()
        {
            var drivers= GetAllDeviceDrivers();
            string json= JsonConvert.SerializeObject(drivers);

            return json;
        }

        public Task<string?> GetReportJsonAsync()
        {
            // The report is built synchronously on the calling thread and returned as an already
            // completed task.
            return Task.FromResult(GetReportJson());
        }

        public static List<DeviceDriverInfo> GetAllDeviceDrivers()
        {
            var deviceDrivers = new List<DeviceDriverInfo>();

            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementObject driver in searcher.Get())
                    {
                        var deviceDriverInfo = new DeviceDriverInfo
                        {
                            DeviceName = driver["DeviceName"]?.ToString(),
                            Manufacturer = driver["Manufacturer"]?.ToString(),
                            DriverVersion = driver["DriverVersion"]?.ToString(),
                            DriverProvider = driver["DriverProviderName"]?.ToString(),
                            InfName = driver["InfName"]?.ToString(),
                            DeviceID = driver["DeviceID"]?.ToString()
                        };

                        // Drivers whose DeviceName is null or empty are left out of the report.
                        if (!string.IsNullOrEmpty(deviceDriverInfo.DeviceName))
                        {
                            deviceDrivers.Add(deviceDriverInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the query or the enumeration is logged, and the drivers
                // gathered up to that point are returned, so callers get a partial or empty list
                // instead of an exception.
                GlobalData.logger.LogError("GetAllDeviceDrivers: " + ex);
            }
            return deviceDrivers;
        }
    }

    public class DeviceDriverInfo
    {
        public string? DeviceName { get; set; }
        public string? Manufacturer { get; set; }
        public string? DriverVersion { get; set; }
        public string? DriverProvider { get; set; }
        public string? InfName { get; set; }
        public string? DeviceID { get; set; }
    }
    #endregion
}
