using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace welreTix.netcore.Data.ObjectConverter
{
    /// <summary>
    /// Vendor lookup by MAC address prefix (OUI), from the oui.json beside the agent.
    /// </summary>
    public class OUIConverter
    {
        public List<OUIInfo> Infos { get; private set; } = new List<OUIInfo>();

        /// <summary>
        /// Reads oui.json from the agent's folder into Infos. Returns false when it cannot be read
        /// or holds no entry.
        /// </summary>
        public bool Load()
        {
            try
            {
                var infos = System.Text.Json.JsonSerializer.Deserialize<List<OUIInfo>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oui.json")));
                if (infos == null || infos.Count == 0)
                {
                    return false;
                }
                Infos = infos;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Vendor of the first entry whose prefix the MAC address contains (case-insensitive);
        /// null when none matches.
        /// </summary>
        public string GetManufacturer(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress))
            {
                return null;
            }
            return Infos.FirstOrDefault(x => !string.IsNullOrEmpty(x.MACAddress) && macAddress.ToLower().Contains(x.MACAddress.ToLower()))?.Vendor;
        }
    }
}
