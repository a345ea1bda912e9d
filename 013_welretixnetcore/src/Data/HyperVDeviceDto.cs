/*
 * Describes one virtual machine as a flat property bag: a few typed members for OS, name, serial
 * number, running state and a check flag, then a long run of underscore-prefixed string properties
 * for reported settings and status. It also carries a list of named, timestamped snapshots and an
 * Incident flag kept only in memory. Nearly every reported value is a nullable string and the
 * class does no parsing, so consumers convert text to numbers, flags or times themselves.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class HyperVDeviceDto
    {
        public string? DeviceOS { get; set; }
        public bool CheckDeviceState { get; set; }
        public string? DeviceName { get; set; }
        public string? SerialNumber { get; set; }
        /// <summary>
        /// RunningState is typed as the HyperVRunningState enum, unlike _state and _status, which
        /// hold reported text; with default System.Text.Json options the enum is written as its
        /// number.
        /// </summary>
        public HyperVRunningState RunningState { get; set; }
        /// <summary>
        /// With default System.Text.Json options, property names are used as written, so JSON keys
        /// look like _state and _vMName, underscore and casing included.
        /// </summary>
        public string? _state { get; set; }
        public string? _parentCheckpointId { get; set; }
        public string? _parentCheckpointName { get; set; }
        public string? _vMName { get; set; }
        public string? _vMId { get; set; }
        public string? _checkpointFileLocation { get; set; }
        public string? _configurationLocation { get; set; }
        public string? _guestStatePath { get; set; }
        public string? _smartPagingFileInUse { get; set; }
        public string? _smartPagingFilePath { get; set; }
        public string? _snapshotFileLocation { get; set; }
        public string? _automaticStartAction { get; set; }
        public string? _automaticStartDelay { get; set; }
        public string? _automaticStopAction { get; set; }
        public string? _automaticCriticalErrorAction { get; set; }
        public string? _automaticCriticalErrorActionTimeout { get; set; }
        public string? _automaticCheckpointsEnabled { get; set; }
        public string? _cPUUsage { get; set; }
        public string? _memoryAssigned { get; set; }
        public string? _memoryDemand { get; set; }
        public string? _memoryStatus { get; set; }
        public string? _numaAligned { get; set; }
        public string? _numaNodesCount { get; set; }
        public string? _heartbeat { get; set; }
        public string? _integrationServicesState { get; set; }
        public string? _integrationServicesVersion { get; set; }
        public string? _uptime { get; set; }
        public string? _operationalStatus { get; set; }
        public string? _primaryOperationalStatus { get; set; }
        public string? _secondaryOperationalStatus { get; set; }
        public string? _statusDescriptions { get; set; }
        public string? _primaryStatusDescription { get; set; }
        public string? _secondaryStatusDescription { get; set; }
        public string? _status { get; set; }
        public string? _replicationHealth { get; set; }
        public string? _replicationMode { get; set; }
        public string? _replicationState { get; set; }
        public string? _resourceMeteringEnabled { get; set; }
        public string? _checkpointType { get; set; }
        public string? _enhancedSessionTransportType { get; set; }
        public string? _groups { get; set; }
        public string? _version { get; set; }
        public string? _virtualMachineType { get; set; }
        public string? _virtualMachineSubType { get; set; }
        public string? _guestStateIsolationType { get; set; }
        public string? _notes { get; set; }
        public string? _comPorts { get; set; }
        public string? _comPort1 { get; set; }
        public string? _comPort2 { get; set; }
        public string? _dVDDrives { get; set; }
        public string? _fibreChannelHostBusAdapters { get; set; }
        public string? _floppyDrive { get; set; }
        public string? _hardDrives { get; set; }
        public string? _remoteFxAdapter { get; set; }
        public string? _vMIntegrationService { get; set; }
        /// <summary>
        /// Memory values are text, so comparing _memoryMaximum with _memoryStartup needs both
        /// parsed first; in ordinal string order "900" sorts after "1000".
        /// </summary>
        public string? _dynamicMemoryEnabled { get; set; }
        public string? _memoryMaximum { get; set; }
        public string? _memoryMinimum { get; set; }
        public string? _memoryStartup { get; set; }
        public string? _processorCount { get; set; }
        public string? _batteryPassthroughEnabled { get; set; }
        public string? _generation { get; set; }
        public string? _isClustered { get; set; }
        public string? _parentSnapshotId { get; set; }
        public string? _parentSnapshotName { get; set; }
        public string? _path { get; set; }
        public string? _sizeOfSystemFiles { get; set; }
        public string? _guestControlledCacheTypes { get; set; }
        public string? _lowMemoryMappedIoSpace { get; set; }
        public string? _highMemoryMappedIoSpace { get; set; }
        public string? _highMemoryMappedIoBaseAddress { get; set; }
        public string? _lockOnDisconnect { get; set; }
        public string? _creationTime { get; set; }
        public string? _id { get; set; }
        public string? _name { get; set; }
        public string? _networkAdapters { get; set; }
        public string? _cimSession { get; set; }
        public string? _computerName { get; set; }
        public string? _isDeleted { get; set; }
        /// <summary>
        /// _snapShots has no initializer, so it stays null unless set or present in the JSON.
        /// </summary>
        public List<VmSnapshot> _snapShots { get; set; }
        /// <summary>
        /// JsonIgnore skips Incident on both write and read, so a freshly deserialized instance
        /// always has it false.
        /// </summary>
        [JsonIgnore]
        public bool Incident { get; set; }
    }

    /// <summary>
    /// One snapshot entry; unlike _creationTime above, CreationTime is a real DateTime.
    /// </summary>
    public class VmSnapshot
    {
        public string Name { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
