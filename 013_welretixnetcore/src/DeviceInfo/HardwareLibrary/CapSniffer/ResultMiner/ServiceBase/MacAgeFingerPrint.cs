using System.Globalization;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
	/// <summary>Struct holds  single finger-print data for MacAges</summary>
    internal struct MacAgeFingerPrint
    {
        /// <summary>date of a data set</summary>
        public DateTime Date { readonly get; set; }

        /// <summary>Mac-Address prefix combined with its mask</summary>
        public ulong? MacNumber { readonly get; set; }

        /// <summary>Number of significant bits of the Mac-address</summary>
        public byte Mask;

        /// <summary>Constructor for initialization from a comma separated row</summary>
        public MacAgeFingerPrint(string row)
        {
            Mask = 0;
            Date = default;
            MacNumber = default;
            // The row is expected to be "hexprefix/mask,date". A missing comma or slash leads to
            // an out-of-range index.
            var results = MemoryUtil.ExtractString(row.AsMemory(), ',').ToArray();
            var data = MemoryUtil.ExtractString(results[0], '/').ToArray();

            if (DateTime.TryParse(results[1].Span, out var date)
                && byte.TryParse(data[1].Span, out byte mask)
                && ulong.TryParse(data[0].Span, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong hwHash))
            {
                // MacNumber is set even when the check below fails, but in that case Mask stays 0
                // and Date stays default.
                MacNumber = hwHash >> (48 - mask);

                // A prefix is accepted only when no bits are set below the mask bits, so the shift
                // loses no information.
                if (hwHash == MacNumber << 48 - mask)
                {
                    Mask = mask;
                    ulong plus = mask;
                    plus <<= 56;
                    // The top byte holds the mask, in the same way MacAges builds its lookup keys.
                    MacNumber |= plus;
                    Date = date;
                }
            }
        }
    }


}
