using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject
{
    /// <summary>
    /// Storage structures and calls of the Windows kernel (winioctl.h, nvme.h) the disk temperature reading uses.
    /// </summary>
    public static class Kernel32
    {
        [Flags]
        public enum FileAttributes : uint
        {
            FILE_ATTRIBUTE_READONLY = 0x1,
            FILE_ATTRIBUTE_DEVICE = 0x40,
            FILE_ATTRIBUTE_NORMAL = 0x80
        }

        /// <summary>
        /// A zeroed structure whose fixed arrays are allocated.
        /// </summary>
        public static T CreateStruct<T>() where T : struct
        {
            int size = Marshal.SizeOf<T>();
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                unsafe
                {
                    new Span<byte>((void*)ptr, size).Clear();
                }
                return Marshal.PtrToStructure<T>(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }

    public static partial class Win32Interop
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ_WRITE = 0x3;
        private const uint OPEN_EXISTING = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, Kernel32.FileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Opens a device (e.g. \\.\PhysicalDrive0) for reading and writing; null when it cannot be opened.
        /// </summary>
        public static SafeFileHandle Open(string path, Kernel32.FileAttributes attributes)
        {
            var handle = CreateFile(path, GENERIC_READ | GENERIC_WRITE, FILE_SHARE_READ_WRITE, IntPtr.Zero, OPEN_EXISTING, attributes, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                handle.Dispose();
                return null;
            }
            return handle;
        }
    }

    public enum ControlCode : uint
    {
        StorageQueryProperty = 0x002D1400
    }

    public enum BusType
    {
        Unknown = 0,
        SCSI = 1,
        ATAPI = 2,
        ATA = 3,
        IEEE1394 = 4,
        SSA = 5,
        Fibre = 6,
        USB = 7,
        RAID = 8,
        iSCSI = 9,
        SAS = 10,
        SATA = 11,
        SD = 12,
        MMC = 13,
        Virtual = 14,
        FileBackedVirtual = 15,
        Spaces = 16,
        NVMe = 17
    }

    public enum STORAGE_PROPERTY_ID
    {
        StorageDeviceProperty = 0,
        StorageAdapterProperty = 1,
        StorageAdapterProtocolSpecificProperty = 49,
        StorageDeviceProtocolSpecificProperty = 50
    }

    public enum STORAGE_QUERY_TYPE
    {
        PropertyStandardQuery = 0,
        PropertyExistsQuery = 1
    }

    public enum STORAGE_PROTOCOL_TYPE
    {
        ProtocolTypeUnknown = 0,
        ProtocolTypeScsi = 1,
        ProtocolTypeAta = 2,
        ProtocolTypeNvme = 3,
        ProtocolTypeSd = 4
    }

    [Flags]
    public enum NVME_CRITICAL_WARNING : byte
    {
        None = 0,
        AvailableSpaceLow = 1,
        TemperatureThreshold = 2,
        ReliabilityDegraded = 4,
        ReadOnly = 8,
        VolatileMemoryBackupDeviceFailed = 16
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STORAGE_PROTOCOL_SPECIFIC_DATA
    {
        public STORAGE_PROTOCOL_TYPE ProtocolType;
        public uint DataType;
        public uint ProtocolDataRequestValue;
        public uint ProtocolDataRequestSubValue;
        public uint ProtocolDataOffset;
        public uint ProtocolDataLength;
        public uint FixedProtocolReturnData;
        public uint ProtocolDataRequestSubValue2;
        public uint ProtocolDataRequestSubValue3;
        public uint Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct STORAGE_QUERY_BUFFER
    {
        public STORAGE_PROPERTY_ID PropertyId;
        public STORAGE_QUERY_TYPE QueryType;
        public STORAGE_PROTOCOL_SPECIFIC_DATA ProtocolSpecific;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] Buffer;
    }

    /// <summary>
    /// The query for the NVMe health log page (STORAGE_PROPERTY_QUERY with STORAGE_PROTOCOL_SPECIFIC_DATA).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NVMeStorageQueryProperty
    {
        public uint PropertyId;
        public uint QueryType;
        public uint ProtocolType;
        public uint DataType;
        public uint ProtocolDataRequestValue;
        public uint ProtocolDataRequestSubValue;
        public uint ProtocolDataOffset;
        public uint ProtocolDataLength;
        public uint FixedProtocolReturnData;
        public uint ProtocolDataRequestSubValue2;
        public uint ProtocolDataRequestSubValue3;
        public uint Reserved;
    }

    /// <summary>
    /// NVMe SMART / health information log page (512 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NVME_HEALTH_INFO_LOG
    {
        public byte CriticalWarning;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] CompositeTemp;
        public byte AvailableSpare;
        public byte AvailableSpareThreshold;
        public byte PercentageUsed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 26)]
        public byte[] Reserved0;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DataUnitRead;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DataUnitWritten;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] HostReadCommands;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] HostWrittenCommands;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ControllerBusyTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] PowerCycle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] PowerOnHours;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] UnsafeShutdowns;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] MediaErrors;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ErrorInfoLogEntryCount;
        public uint WarningCompositeTemperatureTime;
        public uint CriticalCompositeTemperatureTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ushort[] TemperatureSensor;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 296)]
        public byte[] Reserved1;
    }
}
