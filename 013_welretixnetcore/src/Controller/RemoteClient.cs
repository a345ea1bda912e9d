/*
 * Represents one network device found by either scan path, plus the lookups that fill in its name
 * and vendor. It is built from a PsClient neighbour entry or by object initializer from a
 * discovered device. GetClientname (reverse DNS over IPv4Address) and GetManufacturer (MacAddress
 * looked up in GlobalData.Vendors) then complete it. Equals and GetHashCode look only at
 * MacAddress, which lets list merging and Except treat two entries as the same device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class RemoteClient
    {
        /// <summary>
        /// Not set by the PsClient constructor; DisctinctClients compares it by reference.
        /// </summary>
        public List<string>? IPAddress { get; set; }

        public string IPv4Address { get; set; } = null;

        public string IPv6Address { get; set; } = null;

        public string MacAddress { get; set; } = null;

        public string? Hostname { get; set; } = null;

        public string? OsType { get; set; } = null;

        public string? OsVersion { get; set; } = null;

        public string AdditionalData { get; set; }
        public string AdditionalDataXml { get; set; }

        public string MacAddressVendor { get; set; } = null;

        public int SNMPVersion { get; set; } = 0;

        // vom Device mitgegeben daten
        public string? Model { get; set; } = null;
        public string? DeviceDescripton { get; set; } = null;

        public RemoteClient()
        {
        }

        /// <summary>
        /// Loads the vendor table on first use when it is empty. If Load returns false or anything
        /// throws, MacAddressVendor keeps its previous value.
        /// </summary>
        public void GetManufacturer()
        {
            try
            {
                if (GlobalData.Vendors.Infos.Count > 0 || GlobalData.Vendors.Load())
                {
                    MacAddressVendor = GlobalData.Vendors.GetManufacturer(MacAddress);
                }
            }
            catch (Exception ex)
            {

            }


        }

        public RemoteClient(PsClient psClient)
        {
            if (!string.IsNullOrEmpty(psClient.IPAddress))
            {
                if (psClient.IPAddress.Contains(":"))
                {
                    IPv6Address = psClient.IPAddress;
                }
                else
                {
                    IPv4Address = psClient.IPAddress;
                }
            }

            MacAddress = psClient.LinkLayerAddress;
        }

        public bool Equals(RemoteClient other)
        {
            return other.MacAddress == MacAddress;
        }

        public override bool Equals(object obj)
        {
            // Two entries with the same MacAddress, including both null, are equal; otherwise the
            // check falls back to reference equality.
            if (obj is RemoteClient fooItem && fooItem.MacAddress == this.MacAddress)
            {
                return true;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashes only MacAddress, to stay consistent with Equals. A null MacAddress hashes as 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = -1344582785;
            hash = hash * -1521134295 + (this.MacAddress?.GetHashCode() ?? 0);
            return hash;
        }

        /// <summary>
        /// Looks up the name from IPv4Address only. When that address is null or unparseable, or
        /// the lookup fails, the exception is swallowed and Hostname keeps its old value, so
        /// IPv6-only entries never get a name here.
        /// </summary>
        public async Task GetClientname()
        {
            try
            {
                Hostname = (await Dns.GetHostEntryAsync(System.Net.IPAddress.Parse(IPv4Address))).HostName;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>A copy of this entry (the lists are shared).</summary>
        public RemoteClient CloneEntity()
        {
            // DisctinctClients adds this copy to its result, so the merged list holds a separate
            // object from the one it removes from the old list.
            return (RemoteClient)MemberwiseClone();
        }
    }
}
