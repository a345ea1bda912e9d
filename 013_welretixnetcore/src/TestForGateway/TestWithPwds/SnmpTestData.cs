using welreTix.netcore;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.TestForGateway.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace welreTix.netcore.TestForGateway.TestWithPwds
{
    /// <summary>
    /// Pairs an SNMP type and the OID that was asked for with the OID/value pairs it returned.
    /// </summary>
    public class SnmpConverterType
    {
        public ServiceRecognizer.SnmpType SnmpType { get; set; }
        public string OidAsk { get; set; }
        public List<OidValue> Values { get; set; }
    }
    public class OidValue
    {
        public string Oid { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// One SNMP query target and its results. Result is null until values are stored.
    /// </summary>
    class SnmpTestData
    {
        public ServiceRecognizer.SnmpType Snmp { get; set; }
        public string Ip { get; set; }
        public bool IsTree { get; set; }
        public string Name { get; set; }
        public Guid DeviceId { get; set; }
        public Guid WikiId { get; set; }
        public Dictionary<string, List<OidValue>>? Result { get; set; }
    }
}
