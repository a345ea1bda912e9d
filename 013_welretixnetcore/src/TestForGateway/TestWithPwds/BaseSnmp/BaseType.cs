/*
 * Holds one SNMP query, either a walk or a get of a single OID string, along with the answers it
 * produced and a busy flag. The visitor fills Answers through AddAnswers after a walk, or by
 * appending to it after a get, and GetData reads it once AtWork has cleared.
 */
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

namespace welreTix.netcore.TestForGateway.TestWithPwds.BaseSnmp
{
    internal class BaseType
    {
        public List<OidValue> Answers { get; set; } = new List<OidValue>();

        public string Question { get; set; }

        public string? Type { get; set; } = null;

        public string Name { get; set; }

        public ServiceRecognizer.SnmpType SnmpType { get; set; }

        /// <summary>
        /// True while a walk or get is running; GetData waits for it to clear before reading Answers.
        /// </summary>
        public bool AtWork { get; set; } = false;

        public string? Get()
        {
            return null;
        }

        /// <summary>
        /// Replaces any earlier answers with a fresh list, one entry per returned variable in the
        /// order received. Each OID becomes its dotted string, and a null Data gives a null Value
        /// instead of an exception.
        /// </summary>
        internal void AddAnswers(List<Variable> variable)
        {
            Answers = new List<OidValue>();
            for (int i = 0; i < variable.Count; i++)
            {
                Answers.Add(
                    new OidValue()
                    {
                        Oid = variable[i].Id.ToString(),
                        Value = variable[i].Data != null ? variable[i].Data.ToString() : null,
                    });
            }
        }
    }
}
