using System.Globalization;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{   
    /// <summary>
    /// Struct holds data for mac-age finger-printing
    /// </summary>
    /// 
    internal struct MacAges
    {
        private ReadOnlyMemory<MacAgeFingerPrint> _ages;
        private byte[] _data;

        /// <summary>Constructor for struct MacAges loads data from text lines</summary> 
        internal MacAges(string lines)
        {
            _data = new byte[] { 36, 28, 24 };
            var data = new List<MacAgeFingerPrint>();
            
            // Every non-empty CRLF-separated segment becomes an entry; lines separated
            // by a bare LF stay in a single segment.
            Span<string> results = lines.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).AsSpan();
            for (int i = 0; i < results.Length; i++)
            {
                MacAgeFingerPrint age = new MacAgeFingerPrint(results[i]);
                data.Add(age);
            }
            _ages = new(data.ToArray());
        }
        
        /// <summary>
        /// Try to determine manufacturing data for the Mac-Address 
        /// hwHash
        /// </summary>
        private ulong? TryToGetData(string mac, byte mask)
        {

            if (ulong.TryParse(mac, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong hwHash))
            {
                // Keeps the top mask bits of the 48-bit address. With mask 24, 0x001122000000
                // gives 0x001122.
                ulong drop = hwHash >> (48 - mask);
                if (hwHash == drop << (48 - mask))
                {
                    ulong plus = mask;
                    // The mask goes into the top byte, so one prefix stored under different mask
                    // lengths gives different keys. Mask 24 with 0x001122 gives
                    // 0x18000000_00001122.
                    plus <<= 56;
                    drop |= plus;
                    return drop;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Manufacturing date of the MAC's block: the longest registered prefix (36, 28, then 24 bits)
        /// that holds the address gives its date; null when no block or no data matches.
        /// </summary>
        internal DateTime? GetAge(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress) || _ages.IsEmpty)
            {
                return null;
            }
            string mac = new string(macAddress.Where(Uri.IsHexDigit).ToArray());
            if (mac.Length != 12 || !ulong.TryParse(mac, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong hwHash))
            {
                return null;
            }
            foreach (byte mask in _data)
            {
                ulong masked = hwHash >> (48 - mask) << (48 - mask);
                ulong? key = TryToGetData(masked.ToString("X12"), mask);
                if (key == null)
                {
                    continue;
                }
                var ages = _ages.Span;
                for (int i = 0; i < ages.Length; i++)
                {
                    if (ages[i].MacNumber == key && ages[i].Mask == mask)
                    {
                        return ages[i].Date;
                    }
                }
            }
            return null;
        }
    }
}
