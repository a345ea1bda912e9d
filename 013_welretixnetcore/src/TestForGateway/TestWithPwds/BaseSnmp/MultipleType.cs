/*
 * Groups several get OIDs that are reported under one joined label, collecting the values returned
 * for each OID in a dictionary keyed by OID string. TestGet feeds it through Set one value at a
 * time, and GetData calls Get to flatten it into one OidValue per OID that answered.
 */
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.TestForGateway.Models;

namespace welreTix.netcore.TestForGateway.TestWithPwds.BaseSnmp
{
    internal class MultipleType
    {
        public string Type { get; set; }
        public List<string> Names { get; set; }

        public List<string> Questions { get; set; }
        public ServiceRecognizer.SnmpType SnmpType { get; set; }

        public Dictionary<string, List<string>> keyValuePairs = new Dictionary<string, List<string>>();

        public bool AtWork { get; internal set; } = false;

        /// <summary>
        /// Appends to the existing list when the OID was seen before; otherwise the caller's list
        /// itself becomes the stored entry.
        /// </summary>
        public void Set(string key, List<string> value)
        {
            if (keyValuePairs.ContainsKey(key))
            {
                keyValuePairs[key].AddRange(value);
            }
            else
            {
                keyValuePairs.Add(key, value);
            }
        }

        /// <summary>
        /// Reports only the first value stored for each OID, so values added by a repeated probe
        /// are kept but not returned. OIDs that never answered have no key and produce no entry.
        /// </summary>
        public List<OidValue> Get()
        {
            List<OidValue> valuetPairs = new List<OidValue>();
            foreach (KeyValuePair<string, List<string>> keyValuePair in keyValuePairs)
            {
                    valuetPairs.Add(new OidValue()
                    {
                        Oid = keyValuePair.Key,
                        Value = keyValuePair.Value[0],
                    });
                
            }
            return valuetPairs;
        }
    }
}
