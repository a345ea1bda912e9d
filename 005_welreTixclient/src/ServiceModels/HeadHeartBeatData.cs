/*
 * Heartbeat status of one device: two long values, HeartBeat and HeartBeatRhythm, plus online and
 * remote-related flags.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class HeadHeartBeatData
	{
		public Guid DeviceGuid { get; set; }

		public long HeartBeat { get; set; }

		public bool IsRemoteActive { get; set; }

		public bool IsRemoteAvailable { get; set; }

		public bool AreRemoteServicesActive { get; set; }

		public long HeartBeatRhythm { get; set; }

		public bool IsOnline { get; set; }
	}
}
