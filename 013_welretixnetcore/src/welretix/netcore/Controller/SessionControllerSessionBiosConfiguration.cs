/*
 * Describes a configuration record and the component details that go with it, as XML types. The
 * first class is a Session-namespace type that puts the Models namespace on every element, so its
 * children are read and written as Models elements; the second class inherits Models from its own
 * type. The first class uses the same element names as SoftwareConfiguration. Here, though,
 * Version is a decimal and Components, Files and BoardNumbers are single wrapper objects rather
 * than arrays, so the two shapes accept different XML. Absent bools, numbers and dates stay at
 * their defaults because no property has a Specified companion.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionBiosConfiguration {
        
        private object installOptionsField;
        
        private Components componentsField;
        
        private string detailsField;
        
        private string extendedDetailsField;
        
        private Files filesField;
        
        private string nameField;
        
        private bool intelSystemOnlyField;
        
        private bool forceRebootField;
        
        private uint idField;
        
        private System.DateTime displayReleaseDateField;
        
        private decimal versionField;
        
        private bool isCriticalField;
        
        private bool allowSilentInstallationField;
        
        private bool allowAutomaticInstallationField;
        
        private string urlField;
        
        private object groupIdField;
        
        private BoardNumbers boardNumbersField;
        
        /// <summary>
        /// With IsNullable set, a null value is written as an element marked xsi:nil rather than
        /// left out. On read, content without a known xsi:type comes back as an XmlNode array
        /// rather than a typed value, so test the runtime type before casting.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=true)]
        public object InstallOptions {
            get {
                return this.installOptionsField;
            }
            set {
                this.installOptionsField = value;
            }
        }
        
        /// <summary>
        /// Read as one nested element holding whatever the Components type maps. In
        /// SoftwareConfiguration the same element name is a wrapper around an array of item
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public Components Components {
            get {
                return this.componentsField;
            }
            set {
                this.componentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string Details {
            get {
                return this.detailsField;
            }
            set {
                this.detailsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string ExtendedDetails {
            get {
                return this.extendedDetailsField;
            }
            set {
                this.extendedDetailsField = value;
            }
        }
        
        /// <summary>
        /// Works the same way as Components: a single nested object, where SoftwareConfiguration
        /// expects a list of SoftwareConfigurationFile items.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public Files Files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool IntelSystemOnly {
            get {
                return this.intelSystemOnlyField;
            }
            set {
                this.intelSystemOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool ForceReboot {
            get {
                return this.forceRebootField;
            }
            set {
                this.forceRebootField = value;
            }
        }
        
        /// <summary>
        /// Out-of-range text such as "-1" fails the whole Deserialize call instead of yielding 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public uint Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <summary>
        /// A missing element leaves DateTime.MinValue, which cannot be told apart from a value
        /// actually sent as that minimum.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public System.DateTime DisplayReleaseDate {
            get {
                return this.displayReleaseDateField;
            }
            set {
                this.displayReleaseDateField = value;
            }
        }
        
        /// <summary>
        /// Parsed as a decimal, so "10.0" reads as 10.0 but a dotted form like "1.2.3" fails
        /// deserialization. SoftwareConfiguration keeps this element as a string and accepts both
        /// forms.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public decimal Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <summary>
        /// This flag and the next two accept only "true", "false", "1" or "0". "True" with a
        /// capital letter fails the read, and an absent element reads as false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool IsCritical {
            get {
                return this.isCriticalField;
            }
            set {
                this.isCriticalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool AllowSilentInstallation {
            get {
                return this.allowSilentInstallationField;
            }
            set {
                this.allowSilentInstallationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool AllowAutomaticInstallation {
            get {
                return this.allowAutomaticInstallationField;
            }
            set {
                this.allowAutomaticInstallationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <summary>
        /// Nillable like InstallOptions: xsi:nil reads as null, and an absent element also leaves
        /// null because reference fields start that way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=true)]
        public object GroupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }
        
        /// <summary>
        /// A single wrapper object here, unlike the string array that SoftwareConfiguration uses
        /// for the element of the same name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public BoardNumbers BoardNumbers {
            get {
                return this.boardNumbersField;
            }
            set {
                this.boardNumbersField = value;
            }
        }
    }

    /// <summary>
    /// Component details whose version, mask, revision date, detection value and override fields
    /// are typed object, so no parsing is done on them. The caller must test each value's runtime
    /// type. SoftwareConfigurationSoftwareConfigurationComponent has the same element names with
    /// string and string-array types.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class ComponentsSoftwareConfigurationComponent {
        
        private object revisionDateField;
        
        private object detectionValuesField;
        
        private object operatingSystemOverridesField;
        
        private string categoryField;
        
        private object versionField;
        
        private object versionComparisonMaskField;
        
        private string detectionTypeField;
        
        private object versionDisplayMaskField;
        
        private bool dchDriverField;
        
        private byte manifestIdField;
        
        /// <summary>
        /// Nillable: xsi:nil gives null, while a value with no known xsi:type comes back as an
        /// XmlNode array.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object RevisionDate {
            get {
                return this.revisionDateField;
            }
            set {
                this.revisionDateField = value;
            }
        }
        
        /// <summary>
        /// Not nillable, unlike RevisionDate: a null value is left out of the output entirely
        /// instead of being written with xsi:nil.
        /// </summary>
        public object DetectionValues {
            get {
                return this.detectionValuesField;
            }
            set {
                this.detectionValuesField = value;
            }
        }
        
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
        /// Typed object here, string in the SoftwareConfiguration component, and decimal on the
        /// outer record's Version. A value such as "1.2.3" is therefore not parsed here, so it
        /// cannot fail as it would against a decimal.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object VersionComparisonMask {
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
        public object VersionDisplayMask {
            get {
                return this.versionDisplayMaskField;
            }
            set {
                this.versionDisplayMaskField = value;
            }
        }
        
        public bool DchDriver {
            get {
                return this.dchDriverField;
            }
            set {
                this.dchDriverField = value;
            }
        }
        
        /// <summary>
        /// Limited to 0 through 255; "256" in the XML fails the whole Deserialize call.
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
