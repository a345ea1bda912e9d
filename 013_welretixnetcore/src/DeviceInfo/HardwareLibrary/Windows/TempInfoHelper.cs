/*
 * Collects device temperatures in three ways: the ACPI thermal zones and ATA SMART data exposed
 * through the root\WMI namespace, and an NVMe storage query sent directly to a drive handle. The
 * WMI readers return lists that are empty on failure. They also clear the shared
 * GlobalData.FanTempSensor or GlobalData.HddTempSensor flag when their query fails, so callers can
 * check those flags. The NVMe path either fills a query buffer and reads the temperature in place,
 * or reads a full health-log structure that TransformHelthInfo then reduces to a warning and a
 * Celsius value. The small TryGet helpers turn missing or unconvertible WMI properties into null,
 * 0 or false instead of exceptions.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.HardwareMaster.Storages;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    public class TempInfoHelper
    {
        /// <summary>
        /// Each thermal zone is handled inside its own try block, so one bad instance is logged at
        /// debug level and skipped without losing the others.
        /// </summary>
        public static List<TempInfo> GetCpuTemperatureMeasure()
        {
            var retVal = new List<TempInfo>();
            try
            {
                using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature");
                using var result = searcher.Get();

                foreach (ManagementObject obj in result)
                {
                    try
                    {
                        // A missing or non-numeric CurrentTemperature becomes 0 through
                        // TryGetInt32, and ConvertKelvinTenthToCelsius also maps that to 0.
                        double currentTemperature = ConvertKelvinTenthToCelsius(
                            TryGetInt32(obj["CurrentTemperature"]));

                        var tempInfo = new TempInfo
                        {
                            DeviceId = TryGetString(obj["InstanceName"]),
                            TemperatureValue = (int)currentTemperature,
                            IsActive = TryGetBool(obj["Active"])
                        };

                        // Zones at or below 0 °C are dropped. This includes unreadable ones, and
                        // raw values from 2732 to 2741, because the conversion truncates them to
                        // 0.
                        if (tempInfo.TemperatureValue > 0)
                        {
                            retVal.Add(tempInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogDebug("GetCpuTemperatureMeasure item skipped: {message}", ex.Message);
                    }
                }
            }
            catch (ManagementException ex)
                when (ex.ErrorCode == ManagementStatus.InvalidClass ||
                      ex.ErrorCode == ManagementStatus.InvalidNamespace ||
                      ex.ErrorCode == ManagementStatus.InvalidQuery)
            {
                // A missing WMI class, namespace or query means the platform has no such sensor,
                // so the flag is cleared and only a debug message is logged; any other failure
                // clears the flag too but logs a warning.
                GlobalData.FanTempSensor = false;
                GlobalData.logger.LogDebug("GetCpuTemperatureMeasure: thermal zone WMI not available on this system.");
            }
            catch (Exception e)
            {
                GlobalData.FanTempSensor = false;
                GlobalData.logger.LogWarning("GetCpuTemperatureMeasure failed: {message}", e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Scans the SMART VendorSpecific bytes of each ATA drive for a temperature attribute. It
        /// follows the same per-item and per-query error handling as the CPU reader, but clears
        /// HddTempSensor instead.
        /// </summary>
        public static List<TempInfo> GetHardDiscTemperatureMeasure()
        {
            var retVal = new List<TempInfo>();
            try
            {
                using var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSStorageDriver_ATAPISmartData");
                using var result = searcher.Get();

                foreach (ManagementObject obj in result)
                {
                    try
                    {
                        // Data shorter than one 12-byte attribute entry cannot hold a temperature,
                        // so that drive is skipped.
                        if (obj["VendorSpecific"] is not byte[] data || data.Length < 12)
                            continue;

                        byte? temperature = null;
                        // The SMART data starts with a 2-byte revision followed by 12-byte
                        // entries. The attribute id is at entry offset 0 and the first raw-value
                        // byte at offset 5, so for the entry at i=2 the id is data[2] and the
                        // reading is data[7]. The first entry that matches wins.
                        for (int i = 2; i <= data.Length - 12; i += 12)
                        {
                            byte attribute = data[i];
                            // SMART attributes: 194 temperature, 190 airflow temperature
                            if (attribute == 194 ||
                                attribute == 190)
                            {
                                temperature = data[i + 5];
                                break;
                            }
                        }

                        // Drives with no matching attribute, or with a reading of 0, are left out
                        // of the list.
                        if (temperature.HasValue && temperature.Value > 0)
                        {
                            retVal.Add(new TempInfo
                            {
                                DeviceId = TryGetString(obj["InstanceName"]),
                                TemperatureValue = temperature.Value,
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogDebug("GetHardDiscTemperatureMeasure item skipped: {message}", ex.Message);
                    }
                }
            }
            catch (ManagementException ex)
                when (ex.ErrorCode == ManagementStatus.InvalidClass ||
                      ex.ErrorCode == ManagementStatus.InvalidNamespace ||
                      ex.ErrorCode == ManagementStatus.InvalidQuery)
            {
                GlobalData.HddTempSensor = false;
                GlobalData.logger.LogDebug("GetHardDiscTemperatureMeasure: SMART WMI not available on this system.");
            }
            catch (Exception e)
            {
                GlobalData.HddTempSensor = false;
                GlobalData.logger.LogWarning("GetHardDiscTemperatureMeasure failed: {message}", e.Message);
            }

            return retVal;
        }


        /// <summary>
        /// The drive's temperature in °C. Returns -273.13 when the device can't be opened or the
        /// control call fails.
        /// </summary>
        public static double GetHardDiscTemperatureMeasure(int id, BusType bType)
        {
            // Builds a device path such as \\.\PhysicalDrive0 for NVMe id 0, or \\.\Scsi0 for
            // SCSI; other bus types give a null prefix, so only the number remains.
            string path = GetName(bType) + id.ToString();
            SafeFileHandle ptrDisc = Win32Interop.Open(path, Kernel32.FileAttributes.FILE_ATTRIBUTE_DEVICE);

            if (ptrDisc != null)
            {
                // The same 560-byte unmanaged buffer serves as both input and output. It holds the
                // query struct at its start, and it is larger than the 40-byte data offset plus
                // the 512-byte log requested by GetStorygeProperty, which comes to 552.
                int outSizeBuffer = 560; //Out-State
                IntPtr outBuffer = Marshal.AllocHGlobal(outSizeBuffer);
                int sizeStorageProp = Marshal.SizeOf(GetStorygeProperty(bType));
                Marshal.StructureToPtr(GetStorygeProperty(bType), outBuffer, false);

                // On success, the buffer and handle are released before returning, and the failure
                // branch does the same.
                if (welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.HardwareMaster.Storages.StorageInformation.DeviceIoControl(ptrDisc, (uint)ControlCode.StorageQueryProperty, outBuffer, outSizeBuffer, outBuffer, outSizeBuffer, out uint returnedOut, IntPtr.Zero))
                {
                    // The NVMe health log follows the query's sizeStorageProp bytes; its bytes 1
                    // and 2 hold the composite temperature in kelvin.
                    double temperature = (ushort)Marshal.ReadInt16(outBuffer, sizeStorageProp + 1) - 273;
                    Marshal.FreeHGlobal(outBuffer);
                    ptrDisc.Close();
                    ptrDisc.Dispose();

                    return temperature;
                }
                else
                {
                    Marshal.FreeHGlobal(outBuffer);
                    ptrDisc.Close();
                    ptrDisc.Dispose();
                    return -273.13;
                }

            }
            return -273.13;
        }


        /// <summary>
        /// For NVMe, builds a protocol-specific standard query for log page 2 with a 512-byte data
        /// length, placing the data 40 bytes from the protocol section. Every other bus gets a
        /// default, all-zero query.
        /// </summary>
        private static MarshalObject.NVMeStorageQueryProperty GetStorygeProperty(BusType bType)
        {
            if (bType == BusType.NVMe)
            {
                return new MarshalObject.NVMeStorageQueryProperty
                {
                    PropertyId = (uint)STORAGE_PROPERTY_ID.StorageAdapterProtocolSpecificProperty,
                    QueryType = (uint)STORAGE_QUERY_TYPE.PropertyStandardQuery,
                    ProtocolType = (uint)STORAGE_PROTOCOL_TYPE.ProtocolTypeNvme,
                    DataType = 0x00000002,
                    ProtocolDataRequestValue = 0x00000002,
                    ProtocolDataOffset = 40,
                    ProtocolDataLength = 0x200, //Buff Size
                };
            }
            return new NVMeStorageQueryProperty();
        }

        /// <summary>
        /// Returns the device path prefix that GetHardDiscTemperatureMeasure appends the drive
        /// number to; only SCSI and NVMe have one.
        /// </summary>
        public static string GetName(BusType bus)
        {
            switch (bus)
            {
                case BusType.SCSI: return @"\\.\Scsi";
                case BusType.NVMe: return @"\\.\PhysicalDrive";
                default: return null;
            }
        }
        /// <summary>
        /// Sends an NVMe log-page query through the already-open handle and maps the returned bytes
        /// onto NVME_HEALTH_INFO_LOG. It returns null when DeviceIoControl reports failure. The
        /// caller keeps ownership of the handle.
        /// </summary>
        internal static NVME_HEALTH_INFO_LOG? GetHelthInfo(SafeFileHandle safe)
        {
            STORAGE_QUERY_BUFFER query = MarshalObject.Kernel32.CreateStruct<STORAGE_QUERY_BUFFER>();
            query.ProtocolSpecific.ProtocolType = STORAGE_PROTOCOL_TYPE.ProtocolTypeNvme;
            query.ProtocolSpecific.DataType = 0x00000002;// NVME_DATA_TYPE.NVMeDataTypeLogPage;
            query.ProtocolSpecific.ProtocolDataRequestValue = 0x00000002;// NVME_LOG_PAGES.NvmeLogHealthInfo;
            // The offset equals the size of the protocol-specific header, so the log data is
            // written directly after it, into the Buffer field that is read back below.
            query.ProtocolSpecific.ProtocolDataOffset = (uint)Marshal.SizeOf<STORAGE_PROTOCOL_SPECIFIC_DATA>();
            query.ProtocolSpecific.ProtocolDataLength = (uint)query.Buffer.Length;
            query.PropertyId = STORAGE_PROPERTY_ID.StorageAdapterProtocolSpecificProperty;
            query.QueryType = STORAGE_QUERY_TYPE.PropertyStandardQuery;
            int querySize = Marshal.SizeOf(query);

            IntPtr queryPtr = Marshal.AllocHGlobal(querySize);
            Marshal.StructureToPtr(query, queryPtr, false);
            if (welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.HardwareMaster.Storages.StorageInformation.DeviceIoControl(safe, (uint)MarshalObject.ControlCode.StorageQueryProperty,
                queryPtr, querySize, queryPtr,
                querySize, out uint returnedLength, IntPtr.Zero))
            {
                // The log is read from the Buffer field's offset inside the same unmanaged block
                // that was sent as the query, and the block is freed only after that read.
                IntPtr bufferOffset = Marshal.OffsetOf(typeof(STORAGE_QUERY_BUFFER), "Buffer");
                var desc = Marshal.PtrToStructure<NVME_HEALTH_INFO_LOG>(IntPtr.Add(queryPtr, bufferOffset.ToInt32()));
                Marshal.FreeHGlobal(queryPtr);
                return desc;
            }
            Marshal.FreeHGlobal(queryPtr);
            return null;
        }

        /// <summary>
        /// Turns a health log into a pair of warning and temperature. Only a CriticalWarning of 0
        /// or 8 yields a Celsius value; any other value keeps its warning but pairs it with
        /// -273.17. An exception, such as a CompositeTemp array shorter than two bytes, yields
        /// ReadOnly with a null temperature.
        /// </summary>
        internal static System.Collections.Generic.KeyValuePair<MarshalObject.NVME_CRITICAL_WARNING, double?> TransformHelthInfo(MarshalObject.NVME_HEALTH_INFO_LOG info)
        {
            try
            {
                if (info.CriticalWarning == 0 ||
                info.CriticalWarning == 8)
                {
                    // Kelvin, little-endian on Windows: bytes 0x3A, 0x01 give 314 K, so 41 °C.
                    int calculatedCelcium = BitConverter.ToUInt16(info.CompositeTemp, 0) - 273;
                    return new System.Collections.Generic.KeyValuePair<MarshalObject.NVME_CRITICAL_WARNING, double?>((MarshalObject.NVME_CRITICAL_WARNING)info.CriticalWarning, calculatedCelcium);
                }
                return new System.Collections.Generic.KeyValuePair<MarshalObject.NVME_CRITICAL_WARNING, double?>((MarshalObject.NVME_CRITICAL_WARNING)info.CriticalWarning, -273.17);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("TransformHelthInfo ex:" + ex.Message);

                return new System.Collections.Generic.KeyValuePair<MarshalObject.NVME_CRITICAL_WARNING, double?>(MarshalObject.NVME_CRITICAL_WARNING.ReadOnly, null);
            }
        }

        private static string TryGetString(object value)
        {
            if (value is null)
            {
                return null;
            }

            return value.ToString();
        }

        /// <summary>
        /// Any conversion failure or null value collapses to 0, which the thermal-zone reader
        /// treats as no reading.
        /// </summary>
        private static int TryGetInt32(object value)
        {
            try
            {
                return value is null ? 0 : Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        private static bool TryGetBool(object value)
        {
            try
            {
                // A null value or one that cannot be converted to a boolean reads as false.
                return value is not null && Convert.ToBoolean(value);
            }
            catch
            {
                return false;
            }
        }

        // MSAcpi_ThermalZoneTemperature exposes Kelvin in tenth-degree units.
        private static int ConvertKelvinTenthToCelsius(int rawValue)
        {
            // Zero and negative raw values have no meaningful temperature, so they return 0, which
            // the caller then filters out.
            if (rawValue <= 0)
            {
                return 0;
            }

            // 2732 tenths of a kelvin is 0 °C, and integer division truncates; for example, a raw
            // 3132 gives (3132−2732)/10 = 40, and 3139 also gives 40.
            return (rawValue - 2732) / 10;
        }

    }
}
