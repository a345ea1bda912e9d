/*
 * Records one network inventory result for a device and its customer, reseller and mandant ids. It
 * holds the inventory as JSON, a count of found devices and a long insert date.
 */
using System;

namespace welreTix.netcore.Data
{
    public class NetworkInventoryDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid MandantId { get; set; }
        public Guid? GroupId { get; set; }
        public string InventoryJson { get; set; }
        public int FoundDevices { get; set; }
        public long InsertDate { get; set; }
        /// <summary>
        /// Stays null when no nmap XML output is attached.
        /// </summary>
        public byte[]? NmapInventoryWebXml { get; set; }
        public NetworkInventoryType NetworkInventoryType { get; set; }
    }
}
