/*
 * Holds the state one device reports on each heartbeat, and a reduced copy of it.
 * HeadHeartBeatDataOffline is filled only through its constructor from a HeadHeartBeatData, and it
 * adds MandantId and ResellerId fields that the source type lacks.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class HeadHeartBeatData
    {
        public Guid DeviceGuid { get; set; }
        public long HeartBeat { get; set; }
        public Boolean IsRemoteActive { get; set; }
        public Boolean IsRemoteAvailable { get; set; }
        public Boolean AreRemoteServicesActive { get; set; }
        public long HeartBeatRhythm { get; set; }
        public Boolean IsOnline { get; set; }
        public string DeviceLocation { get; set; }
        public string BatteryInfo { get; set; }
        /// <summary>
        /// Only code in the same assembly can assign this; callers outside it can only read it.
        /// </summary>
        public string TLSInfo { get; internal set; }
    }

    public class HeadHeartBeatDataOffline   
    {
        public Guid MandantId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid DeviceGuid { get; set; }
        public long HeartBeat { get; set; }
        public Boolean IsRemoteActive { get; set; }
        public Boolean IsRemoteAvailable { get; set; }
        public Boolean AreRemoteServicesActive { get; set; }
        public long HeartBeatRhythm { get; set; }


        public Boolean IsOnline { get; set; }

        /// <summary>
        /// A null data throws NullReferenceException. DeviceLocation, BatteryInfo and TLSInfo are
        /// not carried over, and MandantId and ResellerId stay Guid.Empty until the caller sets
        /// them.
        /// </summary>
        public HeadHeartBeatDataOffline(HeadHeartBeatData data)
        {
            IsOnline = data.IsOnline;
            DeviceGuid = data.DeviceGuid;
            HeartBeat = data.HeartBeat;
            IsRemoteActive = data.IsRemoteActive;
            IsRemoteAvailable = data.IsRemoteAvailable;
            AreRemoteServicesActive = data.AreRemoteServicesActive;
            HeartBeatRhythm = data.HeartBeatRhythm;

        }
    }
}
