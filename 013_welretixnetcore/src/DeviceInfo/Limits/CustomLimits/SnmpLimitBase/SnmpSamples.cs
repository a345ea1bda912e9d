using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase
{
    /// <summary>
    /// One answer of a name limit (the variables of a get, walk or trap) with the time it came.
    /// </summary>
    internal class VariableDate
    {
        public Variable[] Variable { get; }
        public DateTime Date { get; } = DateTime.Now;

        public VariableDate(Variable[] variable)
        {
            Variable = variable;
        }
    }

    /// <summary>
    /// One numeric sample of a value limit with the time it was taken.
    /// </summary>
    internal class VariableValue
    {
        public double Value { get; }
        public DateTime DateTime { get; } = DateTime.Now;

        public VariableValue(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// How often a value was seen, in percent.
    /// </summary>
    public class ValueProbability
    {
        public string Name { get; set; }
        public double Probability { get; set; }
    }

    /// <summary>
    /// The values seen for one OID of a name limit, with how often each came.
    /// </summary>
    public class NameValueProbability
    {
        public string ClassName { get; set; }
        public List<ValueProbability> Values { get; set; }
    }

    /// <summary>
    /// The report of a name limit: per OID the values seen.
    /// </summary>
    public class NameOIDReport
    {
        public Guid OidId { get; set; }
        public List<NameValueProbability> ValueProbability { get; set; }
    }

    /// <summary>
    /// The report of a value limit: mean, least and greatest of its samples.
    /// </summary>
    public class ValueOidReport
    {
        public Guid OidId { get; set; }
        public double AvarageValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
    }

    /// <summary>
    /// One report of an SNMP service value (name or value type), as it is sent.
    /// </summary>
    public class BasicServiceReport
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool ISNameType { get; set; }
        public DateTime DateTime { get; set; }
        public string Value { get; set; }
        public string Task { get; set; }
    }
}
