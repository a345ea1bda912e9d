// Stands for the SNMP library's enumerations (…HardwareLibrary.Snmp.Enums): protocol versions,
// PDU error statuses and walk modes.
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums
{
    /// <summary>SNMP protocol version; the value is the one carried in the message (V2U is sent as 1 too).</summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V2U = 2,
        V3 = 3
    }

    /// <summary>Error status of a response PDU (RFC 3416).</summary>
    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5,
        NoAccess = 6,
        WrongType = 7,
        WrongLength = 8,
        WrongEncoding = 9,
        WrongValue = 10,
        NoCreation = 11,
        InconsistentValue = 12,
        ResourceUnavailable = 13,
        CommitFailed = 14,
        UndoFailed = 15,
        AuthorizationError = 16,
        NotWritable = 17,
        InconsistentName = 18
    }

    /// <summary>Default walks to the end of the MIB view; WithinSubtree stops at the first OID outside the start subtree.</summary>
    public enum WalkMode
    {
        Default,
        WithinSubtree
    }
}
