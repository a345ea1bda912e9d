/*
 * Identifies a device session by device id, task id and session kind, and adds event args for a
 * device added by a user.
 */
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.WebAPI;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class DeviceAddedEvent:EventArgs
    {
        public Guid DeviceId { get; set; }
        public Guid UserId { get; set; }
    }
    public class DeviceItem
    {
        public Guid DeviceId { get; set; }
        public Guid TaskId { get; set; }
        public string ConnectionId { get; set; }
        public SessionsEnum Session { get; set; }
        public DeviceItem() { }
        public DeviceItem(Guid deviceId, Guid taskId, SessionsEnum session)
        {
            DeviceId = deviceId;
            TaskId = taskId;
            Session = session;
        }
    }

    /// <summary>
    /// Two items are equal when DeviceId, TaskId and Session all match; ConnectionId is ignored, so
    /// hash sets and Distinct treat items differing only there as one.
    /// </summary>
    public class DeviceItemCompare : IEqualityComparer<DeviceItem>
    {
        public bool Equals(DeviceItem x, DeviceItem y)
        {
            return x.DeviceId == y.DeviceId && x.TaskId == y.TaskId && x.Session == y.Session;
        }

        public int GetHashCode(DeviceItem obj)
        {
            // XOR of the three hashes keeps equal items hashing alike; swapping the DeviceId and
            // TaskId values yields the same hash.
            return obj.DeviceId.GetHashCode() ^ obj.TaskId.GetHashCode() ^ obj.Session.GetHashCode();
        }
    }
}
