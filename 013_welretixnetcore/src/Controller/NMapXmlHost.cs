using System.Xml.Serialization;

namespace welreTix.netcore.Controller
{
    // The <host>, <postscript> and <runstats> elements of <nmaprun> (NMapXml.cs), in the form of its
    // other element classes.

    /// <summary>
    /// One scanned &lt;host&gt;: its status and addresses as in a host hint, the untyped hostnames,
    /// ports and times elements, and the scan's start and end time.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunHost
    {
        public nmaprunHosthintStatus status { get; set; }

        [XmlElementAttribute("address")]
        public nmaprunHosthintAddress[] address { get; set; }

        public object hostnames { get; set; }

        public object ports { get; set; }

        public object times { get; set; }

        [XmlAttributeAttribute()]
        public uint starttime { get; set; }

        [XmlAttributeAttribute()]
        public uint endtime { get; set; }
    }

    /// <summary>
    /// The &lt;postscript&gt; element: the scripts run after the scan, each with its id and output.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunPostscript
    {
        [XmlElementAttribute("script")]
        public nmaprunPostscriptScript[] script { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunPostscriptScript
    {
        [XmlAttributeAttribute()]
        public string id { get; set; }

        [XmlAttributeAttribute()]
        public string output { get; set; }
    }

    /// <summary>
    /// The &lt;runstats&gt; element: when the scan finished and how many hosts were up, down and in total.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunRunstats
    {
        public nmaprunRunstatsFinished finished { get; set; }

        public nmaprunRunstatsHosts hosts { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunRunstatsFinished
    {
        [XmlAttributeAttribute()]
        public uint time { get; set; }

        [XmlAttributeAttribute()]
        public string timestr { get; set; }

        [XmlAttributeAttribute()]
        public decimal elapsed { get; set; }

        [XmlAttributeAttribute()]
        public string summary { get; set; }

        [XmlAttributeAttribute()]
        public string exit { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class nmaprunRunstatsHosts
    {
        [XmlAttributeAttribute()]
        public int up { get; set; }

        [XmlAttributeAttribute()]
        public int down { get; set; }

        [XmlAttributeAttribute()]
        public int total { get; set; }
    }
}
