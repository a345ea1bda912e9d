/*
 * Declares the enumerations used by the device, mapping and script DTOs. None of the members is
 * given an explicit value, so each takes its position starting at zero. Inserting or reordering
 * members therefore shifts the numbers that any stored or serialized value depends on.
 */
namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// Defines the DeviceType
    /// </summary>
    public enum DeviceType
    {
        Workstation,
        Server,
        VirtualServer,
        Mobile,
        Iot,
        iDS,
        Unassigned,
        NotLicensed
    }

    public enum AttendanceLocationReferenceMappingType
    {
        ContactInfo,
        CustomerGroup,
        PowerBI,
        Attachment,
        Schedule,
        Reader,
    }

    public enum BasicDeviceType
    {
        Router,
        Switch,
        Printer,
        Phone,
        PhoneBox,
        DockingStation,
        Monitor,
        Mice,
        Keyboard,
        Other,
        AXISCamera,
        SensorTemperatur,
        PhoneScanner,
        /// <summary>
        /// TimeRecordingController creates a NordicIdController only for gateway devices of this
        /// type.
        /// </summary>
        NordicIDReader,
    }

    public enum ArtOfProgrammingType
    {
        Remote,
        Ssh,
        Smtp,
        WebView,
        RemoteGateway,
        BackGroundRemoteGateway,
        FileTransferBackground,
        KVM,
        Reporting,
        Messaging,
        Pinging
    }
}
