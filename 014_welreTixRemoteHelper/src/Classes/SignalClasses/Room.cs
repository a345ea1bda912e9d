/*
 * Identifies a room by device and ticket ids with a mute flag; RoomEvent adds a password, reason
 * and port to a room.
 */
using System;

namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class Room
    {
        public Guid DeviceId { get; set; }
        public Guid TicketId { get; set; }
        public bool UnMuted { get; set; }
    }

    public class RoomEvent
    {
        public Room Room { get; set; }
        public string Password { get; set; }
        public string Reason { get; set; }
        public int Port { get; set; }

    }
}
