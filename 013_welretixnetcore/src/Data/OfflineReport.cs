/*
 * Bundles several per-device lists into one payload: adapter reports, changed credentials, new
 * warn limits, idioms and reports. It adds the device id and a NewPowerReport carried as
 * HeartBeat.
 */
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class OfflineReport
    {
        public List<AdapterDto> AdapterReport {  get; set; }
        public List<NotSendedChangedCredentials> ChangedCredentials { get; set; }
        public List<WarnLimitUpdate> NewWarnLimits { get; set; }
        public List<NotSendedChangedIdioms> NotSendedIdioms { get; set; }
        public List<ReportDto> Reports { get; set; }
        public Guid DeviceId { get; set; }
        public NewPowerReport HeartBeat { get; set; }
    }
}
