/*
 * Flattens a BasicInfo snapshot into one flat device record. Transform copies top-level fields
 * straight across and lifts host name, product, serial number, CPU, memory and storage out of the
 * nested DeviceBase object.
 */
using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A plain settable property bag with no validation or defaults, so every field stays null or
    /// zero until Transform or a caller sets it.
    /// </summary>
    public class DeviceBaseInfo
    {
        public string Manufacturer { get; set; }
        public string HostName { get; set; }
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public bool Licenced { get; set; }
        public ClamAV ClamAv { get; set; }
        public int Connections { get; set; }
        public string OldOsVersion { get; set; }
        public string CurrentOsVersion { get; set; }    
        public string NewOsVersion { get; set; }
        public string ToUpdate { get; set; }
        public List<SecurePointInterfaces> Adapters { get; set; }
        public string CPUName { get; set; }
        /// <summary>
        /// CpuFrequency, Storage and StorageFree are nullable, so a missing reading stays null.
        /// Memory is a non-nullable double and reads 0 when unset.
        /// </summary>
        public double? CpuFrequency { get; set; }
        public double Memory { get; set; }
        public double? Storage { get; set; }
        public double? StorageFree { get; set; }
        public List<UserModel> Users { get; set; }
        public List<LoggedUsers> CurrentUsers { get; set; }
        public List<App> AppsStatus { get; set; }
        public List<ServicesModel> Services { get; set; }

        /// <summary>
        /// basic and basic.DeviceBase must both be non-null, or a NullReferenceException is thrown.
        /// The lists are assigned by reference, so the result shares them with basic and a change
        /// through either shows in both. StorageFree comes from basic itself, while Storage comes
        /// from DeviceBase.
        /// </summary>
        public static DeviceBaseInfo Transform(BasicInfo basic)
        {
            return new DeviceBaseInfo 
            {
                ClamAv = basic.ClamAv,
                Services = basic.Services,
                Adapters = basic.Adapters,
                AppsStatus = basic.AppsStatus,
                Connections = basic.Connections,
                CpuFrequency = basic.DeviceBase.CpuFrequency,
                CPUName = basic.DeviceBase.CPUName,
                CurrentUsers = basic.CurrentUsers,
                Licenced = basic.Licenced,
                Memory = basic.DeviceBase.Memory,
                NewOsVersion = basic.NewOsVersion,
                OldOsVersion = basic.OldOsVersion,
                Storage = basic.DeviceBase.Storage,
                StorageFree = basic.StorageFree,
                ToUpdate = basic.ToUpdate,
                Users = basic.Users,
                Manufacturer = basic.Manufacturer,
                HostName = basic.DeviceBase.HostName,
                ProductName = basic.DeviceBase.ProductName,
                SerialNumber = basic.DeviceBase.SerialNumber,
                CurrentOsVersion = basic.CurrentOsVersion
            };
        }
    }
}
