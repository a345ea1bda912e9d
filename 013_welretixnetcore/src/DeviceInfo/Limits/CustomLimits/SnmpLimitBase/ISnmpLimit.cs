using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase
{
    /// <summary>
    /// A custom limit on an SNMP value (get, walk or trap) of a device: its samples, warn levels, reports and
    /// tickets.
    /// </summary>
    internal interface ISnmpLimit
    {
        Guid Id { get; set; }
        Guid? LimitId { get; set; }
        string Name { get; set; }
        string Oid { get; set; }
        string Value { get; set; }
        bool IsName { get; set; }
        bool IsNew { get; set; }
        bool IsHasReport { get; set; }
        bool IsOnlyValue { get; set; }
        bool IsActivState { get; set; }
        bool IsSendTicket { get; }
        bool HasError { get; set; }
        int ErrorCnt { get; set; }
        int CurrentCount { get; set; }
        int CurrentReportCount { get; set; }
        int CurrentReportLimit { get; set; }
        int CurrentWarnLimit { get; set; }
        int CurrentWarnLimitCount { get; set; }
        WarnLimitBase CurrWarnLimit { get; set; }
        WarnLimitListDto WarnLimitList { get; set; }
        TimeModel TimePlan { get; set; }

        bool Init();
        bool ChangeLimitLevel();
        bool CheckValue(List<Variable> v);
        Task ConsumeLimit(List<Variable> answers);
        Task RemoveOld();
        string GetOid();
        string GetReport();
        WarnLimitBase GetCurrentWarnLimit();
        CreateDeviceTicketDto GetTicket();
        void StartNew(bool ok);
        void SetNewWarn(WarnLimitListDto res);
        void RemovePlan();
    }
}
