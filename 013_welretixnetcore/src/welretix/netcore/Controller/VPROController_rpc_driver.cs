/*
 * Declares two XML shapes for XmlSerializer. Driver is a root element with one driver's text
 * fields, install flag, release date and version. DriverVersion is the four-number version nested
 * in it. Both only store what they are given, and DriverVersion has no XmlRoot, so here it appears
 * only as Driver's Version child.
 */
using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace welreTix.netcore.Controller
{
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable = false)]
    public class Driver
    {

        private string descriptionField;

        private string infFileField;

        private bool isInstalledField;

        private string isOemCustomizedNoDetectField;

        private string manufacturerField;

        private System.DateTime releaseDateField;

        private DriverVersion versionField;

        public string Description
        {
            get { return this.descriptionField; }
            set { this.descriptionField = value; }
        }

        public string InfFile
        {
            get { return this.infFileField; }
            set { this.infFileField = value; }
        }

        public bool IsInstalled
        {
            get { return this.isInstalledField; }
            set { this.isInstalledField = value; }
        }

        /// <summary>
        /// A string rather than a bool, so any text is kept as it is; IsNullable writes null as
        /// xsi:nil.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string IsOemCustomizedNoDetect
        {
            get { return this.isOemCustomizedNoDetectField; }
            set { this.isOemCustomizedNoDetectField = value; }
        }

        public string Manufacturer
        {
            get { return this.manufacturerField; }
            set { this.manufacturerField = value; }
        }

        /// <summary>
        /// A DateTime, so the element must hold valid xs:dateTime text or deserialization throws.
        /// </summary>
        public System.DateTime ReleaseDate
        {
            get { return this.releaseDateField; }
            set { this.releaseDateField = value; }
        }

        public DriverVersion Version
        {
            get { return this.versionField; }
            set { this.versionField = value; }
        }
    }

    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class DriverVersion
    {

        private ulong _BuildField;

        private ulong _MajorField;

        private ulong _MinorField;

        private ulong _RevisionField;

        /// <summary>
        /// The four elements sit in the data-contract System namespace and are named like the
        /// private fields _Major, _Minor, _Build and _Revision that DataContractSerializer writes
        /// for System.Version, so such XML binds here by name; each is ulong, so a negative number
        /// in the input makes reading fail.
        /// </summary>
        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/System")]
        public ulong _Build
        {
            get { return this._BuildField; }
            set { this._BuildField = value; }
        }

        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/System")]
        public ulong _Major
        {
            get { return this._MajorField; }
            set { this._MajorField = value; }
        }

        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/System")]
        public ulong _Minor
        {
            get { return this._MinorField; }
            set { this._MinorField = value; }
        }

        [XmlElement(Namespace = "http://schemas.datacontract.org/2004/07/System")]
        public ulong _Revision
        {
            get { return this._RevisionField; }
            set { this._RevisionField = value; }
        }
    }
}
