/*
 * Classes that XmlSerializer fills from a scan-result XML document. Nmaprun is the root object,
 * and each child element or attribute lands in a nested nmaprun* object through a public property
 * backed by a private field. Nothing here validates or converts values beyond the serializer's own
 * conversion of each attribute into its declared type. An absent element leaves its property null,
 * and an absent numeric attribute leaves 0, so readers must check before dereferencing.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// XmlRoot sets no ElementName and an empty Namespace, so the root element is matched by the
    /// class name Nmaprun, case-sensitively, in no namespace. AnonymousType keeps this class and
    /// the nested ones from being emitted as named schema types. DesignerCategory("code") only
    /// affects designer tooling.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Nmaprun
    {

        private nmaprunScaninfo scaninfoField;

        private nmaprunVerbose verboseField;

        private nmaprunDebugging debuggingField;

        private nmaprunHosthint[] hosthintField;

        private nmaprunHost[] hostField;

        private nmaprunPostscript postscriptField;

        private nmaprunRunstats runstatsField;

        private string scannerField;

        private string argsField;

        private uint startField;

        private string startstrField;

        private decimal versionField;

        private decimal xmloutputversionField;

        /// <summary>
        /// Properties without an XML attribute map to child elements named after the property, such
        /// as &lt;scaninfo&gt;; when that element is missing, the property stays null.
        /// </summary>
        public nmaprunScaninfo scaninfo
        {
            get
            {
                return this.scaninfoField;
            }
            set
            {
                this.scaninfoField = value;
            }
        }

        public nmaprunVerbose verbose
        {
            get
            {
                return this.verboseField;
            }
            set
            {
                this.verboseField = value;
            }
        }

        public nmaprunDebugging debugging
        {
            get
            {
                return this.debuggingField;
            }
            set
            {
                this.debuggingField = value;
            }
        }

        /// <summary>
        /// Each &lt;hosthint&gt; element directly under the root becomes one array entry, in
        /// document order, with no wrapping list element; readers should allow for the array being
        /// null or empty.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("hosthint")]
        public nmaprunHosthint[] hosthint
        {
            get
            {
                return this.hosthintField;
            }
            set
            {
                this.hosthintField = value;
            }
        }

        /// <summary>
        /// Uses the same one-element-per-entry mapping as hosthint, for the repeated &lt;host&gt;
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("host")]
        public nmaprunHost[] host
        {
            get
            {
                return this.hostField;
            }
            set
            {
                this.hostField = value;
            }
        }

        public nmaprunPostscript postscript
        {
            get
            {
                return this.postscriptField;
            }
            set
            {
                this.postscriptField = value;
            }
        }

        public nmaprunRunstats runstats
        {
            get
            {
                return this.runstatsField;
            }
            set
            {
                this.runstatsField = value;
            }
        }

        /// <summary>
        /// XmlAttribute maps these properties to attributes of the root element; a missing
        /// attribute leaves the string null or the number 0.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string scanner
        {
            get
            {
                return this.scannerField;
            }
            set
            {
                this.scannerField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string args
        {
            get
            {
                return this.argsField;
            }
            set
            {
                this.argsField = value;
            }
        }

        /// <summary>
        /// Parsed as an unsigned integer, so a negative or non-numeric attribute value makes the
        /// whole deserialization throw InvalidOperationException.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint start
        {
            get
            {
                return this.startField;
            }
            set
            {
                this.startField = value;
            }
        }

        /// <summary>
        /// Kept as raw text next to start; nothing parses it or checks it against start.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string startstr
        {
            get
            {
                return this.startstrField;
            }
            set
            {
                this.startstrField = value;
            }
        }

        /// <summary>
        /// Parsed with XML Schema decimal rules (invariant culture, '.' as separator); a value that
        /// is not a single decimal number fails the whole document, not just this field.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal xmloutputversion
        {
            get
            {
                return this.xmloutputversionField;
            }
            set
            {
                this.xmloutputversionField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunScaninfo
    {

        private string typeField;

        private string protocolField;

        private ushort numservicesField;

        private string servicesField;

        /// <summary>
        /// Apart from numservices, the scaninfo attributes are copied as plain text and are not
        /// checked against any fixed set of values.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }

        /// <summary>
        /// ushort allows 0 to 65535; a larger count in the XML makes deserialization throw.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort numservices
        {
            get
            {
                return this.numservicesField;
            }
            set
            {
                this.numservicesField = value;
            }
        }

        /// <summary>
        /// Stored exactly as written; it is not split into individual ports or ranges here.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string services
        {
            get
            {
                return this.servicesField;
            }
            set
            {
                this.servicesField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunVerbose
    {

        private byte levelField;

        /// <summary>
        /// byte limits the level to 0 to 255; anything outside that range aborts deserialization.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte level
        {
            get
            {
                return this.levelField;
            }
            set
            {
                this.levelField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunDebugging
    {

        private byte levelField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte level
        {
            get
            {
                return this.levelField;
            }
            set
            {
                this.levelField = value;
            }
        }
    }

    /// <summary>
    /// One &lt;hosthint&gt; entry holds a status element, any number of &lt;address&gt; elements
    /// and a hostnames element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunHosthint
    {

        private nmaprunHosthintStatus statusField;

        private nmaprunHosthintAddress[] addressField;

        private object hostnamesField;

        public nmaprunHosthintStatus status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("address")]
        public nmaprunHosthintAddress[] address
        {
            get
            {
                return this.addressField;
            }
            set
            {
                this.addressField = value;
            }
        }

        /// <summary>
        /// Typed as object, so the serializer keeps whatever hostnames holds without mapping it to
        /// a typed class.
        /// </summary>
        public object hostnames
        {
            get
            {
                return this.hostnamesField;
            }
            set
            {
                this.hostnamesField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunHosthintStatus
    {

        private string stateField;

        private string reasonField;

        /// <summary>
        /// byte again: a TTL above 255 or a non-numeric value makes deserialization throw.
        /// </summary>
        private byte reason_ttlField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string state
        {
            get
            {
                return this.stateField;
            }
            set
            {
                this.stateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string reason
        {
            get
            {
                return this.reasonField;
            }
            set
            {
                this.reasonField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte reason_ttl
        {
            get
            {
                return this.reason_ttlField;
            }
            set
            {
                this.reason_ttlField = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunHosthintAddress
    {

        /// <summary>
        /// addr is not checked as an IP or MAC address; addrtype is the only hint for how to read
        /// it.
        /// </summary>
        private string addrField;

        private string addrtypeField;

        /// <summary>
        /// Optional in the XML, so it is null for addresses that carry no vendor attribute.
        /// </summary>
        private string vendorField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string addr
        {
            get
            {
                return this.addrField;
            }
            set
            {
                this.addrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string addrtype
        {
            get
            {
                return this.addrtypeField;
            }
            set
            {
                this.addrtypeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vendor
        {
            get
            {
                return this.vendorField;
            }
            set
            {
                this.vendorField = value;
            }
        }
    }



}
