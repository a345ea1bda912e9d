namespace welreTix.netcore.Controller
{
    // Element types of the XML replies (session, update install, software configuration, device
    // tree) whose classes the generated files above name but do not hold. Nothing reads their
    // content; as empty types they take the elements when a reply is read.

    public class BoardNumbers
    {
    }

    public class Components
    {
    }

    public class DeviceChildrenDeviceIds
    {
    }

    public class DeviceCompatibleIds
    {
    }

    public class DeviceComponentAttributes
    {
    }

    public class DeviceDrivers
    {
    }

    public class DeviceHardwareIds
    {
    }

    public class DeviceHardwareIdsForComparison
    {
    }

    public class Files
    {
    }

    public class FilesSoftwareConfigurationFileOperatingSystems
    {
    }

    public class SessionControllerSessionApplications
    {
    }

    public class SessionControllerSessionCustomConfigurations
    {
    }

    public class SessionControllerSessionDeviceComponents
    {
    }

    public class SessionControllerSessionDevices
    {
    }

    public class SessionControllerSessionDriverConfigurations
    {
    }

    public class SessionControllerSessionProgramConfigurations
    {
    }

    public class SessionControllerSessionSoftwareComponents
    {
    }

    public class SessionControllerSessionStorageDevices
    {
    }

    public class SessionControllerSessionSystemInventory
    {
    }

    public class SoftwareConfigurationSoftwareConfigurationFile
    {
    }

    public class UpdateInstallAssociatedIdentifiers
    {
    }

    public class UpdateInstallTelemetryAdditionalMatching
    {
    }

    public class UpdateInstallTelemetryMatchingHardware
    {
    }

    public class UpdateInstallTelemetryMatchingSoftware
    {
    }

    public class list
    {
    }

}
