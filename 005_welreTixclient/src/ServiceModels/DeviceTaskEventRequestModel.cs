/*
 * Request data for a device's task events: a device Guid, a LastLookup time, and a list of
 * DeviceTaskEventSubType values that stays null until assigned.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.client.ServiceModels
{
	public class DeviceTaskEventRequestModel
	{
		public Guid DeviceId { get; set; }

		public DateTimeOffset LastLookup { get; set; }

		public List<DeviceTaskEventSubType> EventSubType { get; set; }
	}
}
