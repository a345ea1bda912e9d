/*
 * Holds the state of one viewing session: whether it has started, the available screens and the
 * selected index, the current frame as a System.Drawing Image, the quality, size and stretch
 * values, user and session details, a room and a port. CurrentQuality is a long, while MaxQuality
 * is an int.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class Viewer
    {
        public bool Started { get; set; }

        public List<Screen> Screens { get; set; }

        public Image CurrentFrame { get; set; }

        public Guid CurrentApp { get; set; }

        public long CurrentQuality { get; set; }

        public Room Room { get; set; }

        public double CurrentSize { get; set; }

        public double CurrentXStrech { get; set; }

        public double CurrentYStrech { get; set; }

        public string CurrentUserName { get; set; }

        public SessionsEnum Session { get; set; }

        public bool IsResumedSession { get; set; }

        public Guid? UserId { get; set; }

        public int Port { get; set; }

        public int SelectedScreen { get; set; }

        public int MaxQuality { get; set; }
    }
}
