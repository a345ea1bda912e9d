/*
 * Describes a configuration record and its components as XML in the Models namespace, with a root
 * element so a whole document can be read straight into SoftwareConfiguration. Repeated data is
 * held in arrays. Components and Files are wrapper elements with one child per item, and
 * BoardNumbers and DetectionValues hold string items in the serialization arrays namespace.
 * Version, RevisionDate and the masks are strings here, so none of them is parsed on read, unlike
 * the decimal and object fields of the Session-namespace classes that share these element names.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=false)]
    public class SoftwareConfiguration {
        
        private object installOptionsField;
        
        private SoftwareConfigurationSoftwareConfigurationComponent[] componentsField;
        
        private string detailsField;
        
        private string extendedDetailsField;
        
        private SoftwareConfigurationSoftwareConfigurationFile[] filesField;
        
        private string nameField;
        
        private bool intelSystemOnlyField;
        
        private bool forceRebootField;
        
        private uint idField;
        
        private System.DateTime displayReleaseDateField;
        
        private string versionField;
        
        private bool isCriticalField;
        
        private bool allowSilentInstallationField;
        
        private bool allowAutomaticInstallationField;
        
        private string urlField;
        
        private object groupIdField;
        
        private string[] boardNumbersField;
        
        /// <summary>
        /// Nillable object: null is written as xsi:nil, and content without a known xsi:type is
        /// read as an XmlNode array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object InstallOptions {
            get {
                return this.installOptionsField;
            }
            set {
                this.installOptionsField = value;
            }
        }
        
        /// <summary>
        /// Items appear as SoftwareConfigurationComponent elements inside a Components wrapper; for
        /// example, two such children give a length-2 array. An empty wrapper gives a zero-length
        /// array, no wrapper leaves null, and null entries are skipped when writing.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("SoftwareConfigurationComponent", IsNullable=false)]
        public SoftwareConfigurationSoftwareConfigurationComponent[] Components {
            get {
                return this.componentsField;
            }
            set {
                this.componentsField = value;
            }
        }
        
        public string Details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }
        
        public string ExtendedDetails {
            get {
                return this.extendedDetailsField;
            }
            set {
                this.extendedDetailsField = value;
            }
        }
        
        /// <summary>
        /// Follows the same wrapper rule with SoftwareConfigurationFile item elements; children
        /// with any other name are ignored rather than added.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("SoftwareConfigurationFile", IsNullable=false)]
        public SoftwareConfigurationSoftwareConfigurationFile[] Files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool IntelSystemOnly {
            get {
                return this.intelSystemOnlyField;
            }
            set {
                this.intelSystemOnlyField = value;
            }
        }
        
        public bool ForceReboot {
            get {
                return this.forceRebootField;
            }
            set {
                this.forceRebootField = value;
            }
        }
        
        /// <summary>
        /// A value outside 0 to 4294967295 fails the whole Deserialize call.
        /// </summary>
        public uint Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// Always written, because DateTime has no Specified companion here; an absent element
        /// reads as DateTime.MinValue.
        /// </summary>
        public System.DateTime DisplayReleaseDate {
            get {
                return this.displayReleaseDateField;
            }
            set {
                this.displayReleaseDateField = value;
            }
        }
        
        /// <summary>
        /// Kept as text, so a value like "1.2.3" reads unchanged where the decimal Version of the
        /// Session configuration would fail to parse.
        /// </summary>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public bool IsCritical {
            get {
                return this.isCriticalField;
            }
            set {
                this.isCriticalField = value;
            }
        }
        
        public bool AllowSilentInstallation {
            get {
                return this.allowSilentInstallationField;
            }
            set {
                this.allowSilentInstallationField = value;
            }
        }
        
        public bool AllowAutomaticInstallation {
            get {
                return this.allowAutomaticInstallationField;
            }
            set {
                this.allowAutomaticInstallationField = value;
            }
        }
        
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <summary>
        /// A nillable object, as with InstallOptions; an absent element and xsi:nil both leave
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object GroupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }
        
        /// <summary>
        /// Items are elements named string, the default for a string array, in the serialization
        /// arrays namespace. For example, a wrapper with three such children yields three board
        /// numbers.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public string[] BoardNumbers {
            get {
                return this.boardNumbersField;
            }
            set {
                this.boardNumbersField = value;
            }
        }
    }

    /// <summary>
    /// A component entry with the same element names as ComponentsSoftwareConfigurationComponent
    /// but concrete types: strings for version, revision date and masks, and a string array for
    /// detection values. Values read here can be used without a runtime type test.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class SoftwareConfigurationSoftwareConfigurationComponent {
        
        private string revisionDateField;
        
        private string[] detectionValuesField;
        
        private object operatingSystemOverridesField;
        
        private string categoryField;
        
        private string versionField;
        
        private string versionComparisonMaskField;
        
        private string detectionTypeField;
        
        private string versionDisplayMaskField;
        
        private bool dchDriverField;
        
        private byte manifestIdField;
        
        /// <summary>
        /// Nillable string: xsi:nil reads as null and null is written as xsi:nil, so a missing date
        /// still appears as an element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string RevisionDate {
            get {
                return this.revisionDateField;
            }
            set {
                this.revisionDateField = value;
            }
        }
        
        /// <summary>
        /// String items in the arrays namespace under a DetectionValues wrapper. Null items are not
        /// written, and an empty wrapper reads as a zero-length array.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public string[] DetectionValues {
            get {
                return this.detectionValuesField;
            }
            set {
                this.detectionValuesField = value;
            }
        }
        
        /// <summary>
        /// Still typed object: a null value is omitted, and markup without a known xsi:type is read
        /// as an XmlNode array.
        /// </summary>
        public object OperatingSystemOverrides {
            get {
                return this.operatingSystemOverridesField;
            }
            set {
                this.operatingSystemOverridesField = value;
            }
        }
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <summary>
        /// Nillable text; no version format is checked on read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string VersionComparisonMask {
            get {
                return this.versionComparisonMaskField;
            }
            set {
                this.versionComparisonMaskField = value;
            }
        }
        
        public string DetectionType {
            get {
                return this.detectionTypeField;
            }
            set {
                this.detectionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string VersionDisplayMask {
            get {
                return this.versionDisplayMaskField;
            }
            set {
                this.versionDisplayMaskField = value;
            }
        }
        
        /// <summary>
        /// Accepts only "true", "false", "1" or "0"; an absent element reads as false.
        /// </summary>
        public bool DchDriver {
            get {
                return this.dchDriverField;
            }
            set {
                this.dchDriverField = value;
            }
        }
        
        /// <summary>
        /// Only 0 to 255 fit; "256" fails the whole read.
        /// </summary>
        public byte ManifestId {
            get {
                return this.manifestIdField;
            }
            set {
                this.manifestIdField = value;
            }
        }
    }
}
