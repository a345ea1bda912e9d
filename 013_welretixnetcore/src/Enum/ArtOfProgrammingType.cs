namespace welreTix.netcore.Enum
{
    /// <summary>
    /// Kind of script or payload carried by a script entry (same order as the timetracking library).
    /// </summary>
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
        Pinging,
        SNMP,
        SNMPV1,
        SNMPV2,
        SNMPV3,
        All
    }
}
