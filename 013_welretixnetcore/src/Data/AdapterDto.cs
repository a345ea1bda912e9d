/*
 * Plain data holders for network adapters. AdapterDto describes one adapter with its addressing,
 * state and an optional history of AdapterReportDto entries, AdapterInfo groups the address lists
 * of an adapter configuration, and AdapterReportDto records one status observation; none of them
 * contain logic.
 */
using System;
using System.Collections.Generic;

using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class AdapterDto
    {
        public Guid Id { get; set; }
        public string AdapterId { get; set; }
        public string IpAddress { get; set; }
        public string Masc { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public Guid DeviceId { get; set; }
        public bool OnHistoryWatchOn { get; set; }
        public string? MacAdress { get; set; }
        public AdapterType TypeOfAdapter { get; set; }
        public NetworkStatus NetworkStatus
        {
            get; set;
        }
        public ConnectivityStatus ConnectionStatus { get; set; }
        /// <summary>
        /// Nullable, so an adapter can be carried without history; each entry's AdapterId is a
        /// Guid, while this class's own AdapterId is a string.
        /// </summary>
        public List<AdapterReportDto>? Connections { get; set; }
        public bool WakeOnLan { get; set; }

        public long AdapterSpeed { get; set; }
        public NetworkCategory AdapterNetworkCategory { get; set; }
        public string? AdapterNetworkName { get; set; }
        public bool IsDhcp { get; set; }
    }

    public class AdapterInfo
    {
        public bool IsStatic {  get; set; }  
        public List<IpAdressList>? IpAddress { get; set; }
        public List<string>? DnsAddress { get; set; }
        public List<string>? GatewayAddress { get; set; }
        public List<string>? DhcpAddress { get; set; }
    }
    public class AdapterReportDto
    {
        public Guid Id { get; set; }
        public Guid AdapterId { get; set; }
        public ConnectivityStatus Status { get; set; }
        /// <summary>
        /// Nullable, so a report may carry no time value at all.
        /// </summary>
        public long? TimeStamp { get; set; }
        public NetworkStatus NetworkStatus { get; set; }
        public string? Information { get; set; }
        public string? BandWidth { get; set; }
    }
}
