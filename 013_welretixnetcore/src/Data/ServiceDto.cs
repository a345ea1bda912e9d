/*
 * Records one service's name, status text, watch flag and timestamp under a Guid id.
 */
using System;

namespace welreTix.netcore.Data
{
    public class ServiceDto
    {
        public Guid Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Name { get; set; }
        public bool WatchStatus { get; set; }
        public string Status { get; set; }
    }
}
