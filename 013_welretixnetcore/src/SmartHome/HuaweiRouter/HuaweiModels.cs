namespace welreTix.netcore.SmartHome.HuaweiRouter
{
    /// <summary>Error codes of the router's web API (the &lt;error&gt;&lt;code&gt; of a reply).</summary>
    public enum ErrorCode
    {
        ERROR_SYSTEM_UNKNOWN = 100001,
        ERROR_SYSTEM_NO_SUPPORT = 100002,
        ERROR_SYSTEM_NO_RIGHTS = 100003,
        ERROR_SYSTEM_BUSY = 100004,
        ERROR_FORMAT_ERROR = 100005,
        ERROR_PARAMETER_ERROR = 100006,
        ERROR_SAVE_CONFIG_FILE_ERROR = 100007,
        ERROR_GET_CONFIG_FILE_ERROR = 100008,
        ERROR_NO_SIM_CARD_OR_INVALID_SIM_CARD = 101001,
        ERROR_CHECK_SIM_CARD_PIN_LOCK = 101002,
        ERROR_CHECK_SIM_CARD_PUN_LOCK = 101003,
        ERROR_LOGIN_USERNAME_WRONG = 108001,
        ERROR_LOGIN_PASSWORD_WRONG = 108002,
        ERROR_LOGIN_ALREADY_LOGIN = 108003,
        ERROR_LOGIN_USERNAME_PWD_WRONG = 108006,
        ERROR_LOGIN_USERNAME_PWD_ORERRUN = 108007,
        ERROR_VOICE_BUSY = 120001,
        ERROR_WRONG_TOKEN = 125001,
        ERROR_WRONG_SESSION = 125002,
        ERROR_WRONG_SESSION_TOKEN = 125003
    }

    /// <summary>The mobile network modes api/net/net-mode takes.</summary>
    public enum NetworkMode
    {
        Auto = 0,
        Only2G = 1,
        Only3G = 2,
        Only4G = 3
    }

    public class CurrentState
    {
        public ErrorCode? Error { get; set; }
        public string NetworkMode { get; set; }
        public string NetworkBand { get; set; }
        public string LTEBand { get; set; }
    }

    /// <summary>WLAN basic and security settings.</summary>
    public class Setting
    {
        public string WifiSsid { get; set; }
        public bool SSidVisible { get; set; }
        public string WifiAuthmode { get; set; }
        public string WifiWpapsk { get; set; }
    }

    public class HuaweiDeviceSettings
    {
        public bool WhitelistEnable { get; set; }
        public bool ServerForceEnable { get; set; }
        public bool AutoUpdate { get; set; }
        public bool DataSwitch { get; set; }
        public bool DmzStatus { get; set; }
        public string DmzIPAddress { get; set; }
        public bool SipStatus { get; set; }
        public int SipPort { get; set; }
        public bool UpnpStatus { get; set; }
    }

    public class HuaweiHosts
    {
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public string AssociatedTime { get; set; }
        public string AssociatedSsid { get; set; }
    }

    public class HuaweiTraffic
    {
        public string FullName { get; set; }
        public long DownloadRate { get; set; }
        public long UploadRate { get; set; }
        public long TotalDownload { get; set; }
        public long TotalUpload { get; set; }
        public DateTime CurrentConnectionTime { get; set; }
        public string Cell_Id { get; set; }
        public string NeiCellId { get; set; }
        public string RSRP { get; set; }
        public string RSRQ { get; set; }
        public string RSSI { get; set; }
        public string Sinr { get; set; }
        public string Earfcn { get; set; }
        public string Txpower { get; set; }
        public string Dlbandwidth { get; set; }
        public string UlBandWidth { get; set; }
    }

    /// <summary>Everything the router tells in one go (see Router.GetCompleteInfo).</summary>
    public class HuaweiCompleteInfo
    {
        public HuaweiRouterInfo RouterInfo { get; set; }
        public List<string> Bands { get; set; }
        public HuaweiTraffic Traffic { get; set; }
        public HuaweiDeviceSettings DeivceSettings { get; set; }
        public List<HuaweiHosts> Hosts { get; set; }
    }
}
