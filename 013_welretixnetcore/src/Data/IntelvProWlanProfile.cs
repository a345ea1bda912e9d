/*
 * One wireless profile entry: an index, display name, SSID, password text and an
 * IntelvProWlanProfileStatus value.
 */
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class IntelvProWlanProfile
    {
        public int Index { get; set; }
        public String DisplayName { get; set; }
        public String SSID { get; set; }
        public String Password { get; set; }
        public IntelvProWlanProfileStatus Status { get; set; }
    }
}
