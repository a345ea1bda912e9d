namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

/// <summary>
/// The requests BasicInfo.GetCommans turns into appliance command lines.
/// </summary>
public enum GetSecurePointBaseCommandEnum
{
    GetApps,
    StopApps,
    StartApps,
    UsersList,
    LoggedUsers,
    Getservices,
    GetCurrentStateOpenVpn,
    GetOpenVpn,
    ListClientlessVpn,
    GetCertificates,
    GetDNS,
    GetInterfaces,
    GetInterfacesNeighbor,
    GetServer,
    GetSystemInfo,
    GetConfigXML,
    GetWlan,
    GetDate
}
