/*
 * Holds one antivirus product's name, timestamp and raw product state, and derives three flags
 * from that state whenever it is set. Setting AntiVirusProductState is the only place the flags
 * change from their false defaults, and it only ever sets them to true.
 */
using System;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace welreTix.netcore.Data
{
    public class AntiVirusSoftwareData
    {
        public string AntiVirusName { get; set; }
        public bool AntiVirusEnabled { get; set; } = false;
        public bool AntiVirusUpToDate { get; set; } = false;
        public bool AntiVirusMicrosoft { get; set; } = false;
        private int antiVirusProductState;
        public DateTime AntiVirusTimestamp { get; set; }

        public int AntiVirusProductState
        {
            get
            {
                return antiVirusProductState;
            }
            set
            {
                antiVirusProductState = value;
                try
                {
                    // Digits are taken by position from the left of the unpadded hex form: 266240
                    // gives "41000", so index 1 is '1' (enabled), index 2 is '0' and index 3 is
                    // '0' (up to date). A hex form shorter than four digits throws, which is
                    // caught and logged, and no flag is set. A letter digit yields -1 and matches
                    // no test.
                    char[] hex = antiVirusProductState.ToString("X").ToCharArray();

                    int timing = Convert.ToInt32(Char.GetNumericValue(hex[1]));
                    int owner = Convert.ToInt32(Char.GetNumericValue(hex[2]));
                    int signature = Convert.ToInt32(Char.GetNumericValue(hex[3]));
                    if (timing == 1)
                    {
                        AntiVirusEnabled = true;
                    }
                    if (signature == 0)
                    {
                        AntiVirusUpToDate = true;
                    }
                    if( owner == 1)
                    {
                        AntiVirusMicrosoft = true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Set AntiVirusProductState" + ex);
                }
            }
        }
    }
}
