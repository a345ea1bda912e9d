/*
 * Holds one XML document whose root element is SessionController.Session, for XmlSerializer to
 * read into or write from. Each public property only gets or sets its private field, with no
 * validation or derived values, so whatever the serializer or a caller assigns is kept as it is.
 * Complex members refer to further types that the serializer also has to handle, and it fills the
 * whole tree in one Deserialize call. Value-type members whose elements are absent keep their
 * defaults, such as false or DateTime.MinValue. Members typed object carry no schema of their own.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// [Serializable] affects only runtime serialization and DesignerCategory("code") only keeps
    /// designers in code view; the XmlType and XmlRoot attributes below are what shape the XML.
    /// </summary>
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    [XmlRoot("SessionController.Session", Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session", IsNullable = false)]
    public class SessionControllerSession
    {

        /// <summary>
        /// Backing fields start at their CLR defaults and keep them when the matching element is
        /// absent, so false, null or DateTime.MinValue can mean "not sent" as well as a real value.
        /// </summary>
        private bool anyApplicableSoftwareField;

        private SessionControllerSessionApplications applicationsField;

        private SessionControllerSessionAssociatedIdsaVersion associatedIdsaVersionField;

        private bool autoStartInstallField;

        private object autoStartUpdateIdsField;

        private SessionControllerSessionBiosConfiguration biosConfigurationField;

        private SessionControllerSessionComputerComponent computerComponentField;

        private SessionControllerSessionCustomConfigurations customConfigurationsField;

        private SessionControllerSessionDetectedOperatingSystem detectedOperatingSystemField;

        private SessionControllerSessionDeviceComponents deviceComponentsField;

        private SessionControllerSessionDevices devicesField;

        private SessionControllerSessionDriverConfigurations driverConfigurationsField;

        /// <summary>
        /// Read as xs:dateTime text; if the text is not in that form, Deserialize throws and the
        /// field does not quietly keep its default.
        /// </summary>
        private System.DateTime lastDataUpdateDateField;

        private System.DateTime lastRunField;

        private object manufacturerField;

        private object manufacturerSoftwareUriField;

        private object manufacturerSupportUriField;

        private SessionControllerSessionOperatingSystem operatingSystemField;

        private bool overrideIntelDetectionField;

        private SessionControllerSessionProgramConfigurations programConfigurationsField;

        private string reportFilePathField;

        private SessionControllerSessionSoftwareComponents softwareComponentsField;

        private string sourceEnvironmentField;

        private string stateField;

        private SessionControllerSessionStorageDevices storageDevicesField;

        private SessionControllerSessionSystemInventory systemInventoryField;

        private SessionControllerSessionUpdates updatesField;

        private string userLanguageField;

        /// <summary>
        /// XML booleans accept true, false, 1 or 0; any other text makes the whole Deserialize call
        /// fail.
        /// </summary>
        public bool AnyApplicableSoftware
        {
            get { return this.anyApplicableSoftwareField; }
            set { this.anyApplicableSoftwareField = value; }
        }

        public SessionControllerSessionApplications Applications
        {
            get { return this.applicationsField; }
            set { this.applicationsField = value; }
        }

        public SessionControllerSessionAssociatedIdsaVersion AssociatedIdsaVersion
        {
            get { return this.associatedIdsaVersionField; }
            set { this.associatedIdsaVersionField = value; }
        }

        public bool AutoStartInstall
        {
            get { return this.autoStartInstallField; }
            set { this.autoStartInstallField = value; }
        }

        /// <summary>
        /// IsNullable = true writes a null value as an empty element marked xsi:nil instead of
        /// leaving it out; when read, an object-typed element without xsi:type comes back as an
        /// array of XmlNode rather than a string or number, so callers must check the runtime type.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public object AutoStartUpdateIds
        {
            get { return this.autoStartUpdateIdsField; }
            set { this.autoStartUpdateIdsField = value; }
        }

        public SessionControllerSessionBiosConfiguration BiosConfiguration
        {
            get { return this.biosConfigurationField; }
            set { this.biosConfigurationField = value; }
        }

        public SessionControllerSessionComputerComponent ComputerComponent
        {
            get { return this.computerComponentField; }
            set { this.computerComponentField = value; }
        }

        public SessionControllerSessionCustomConfigurations CustomConfigurations
        {
            get { return this.customConfigurationsField; }
            set { this.customConfigurationsField = value; }
        }

        public SessionControllerSessionDetectedOperatingSystem DetectedOperatingSystem
        {
            get { return this.detectedOperatingSystemField; }
            set { this.detectedOperatingSystemField = value; }
        }

        public SessionControllerSessionDeviceComponents DeviceComponents
        {
            get { return this.deviceComponentsField; }
            set { this.deviceComponentsField = value; }
        }

        public SessionControllerSessionDevices Devices
        {
            get { return this.devicesField; }
            set { this.devicesField = value; }
        }

        public SessionControllerSessionDriverConfigurations DriverConfigurations
        {
            get { return this.driverConfigurationsField; }
            set { this.driverConfigurationsField = value; }
        }

        public System.DateTime LastDataUpdateDate
        {
            get { return this.lastDataUpdateDateField; }
            set { this.lastDataUpdateDateField = value; }
        }

        public System.DateTime LastRun
        {
            get { return this.lastRunField; }
            set { this.lastRunField = value; }
        }

        /// <summary>
        /// Nil handling works as for AutoStartUpdateIds; this member and the two URI members below
        /// are untyped, so their content is not checked at all when read.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public object Manufacturer
        {
            get { return this.manufacturerField; }
            set { this.manufacturerField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object ManufacturerSoftwareUri
        {
            get { return this.manufacturerSoftwareUriField; }
            set { this.manufacturerSoftwareUriField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object ManufacturerSupportUri
        {
            get { return this.manufacturerSupportUriField; }
            set { this.manufacturerSupportUriField = value; }
        }

        public SessionControllerSessionOperatingSystem OperatingSystem
        {
            get { return this.operatingSystemField; }
            set { this.operatingSystemField = value; }
        }

        public bool OverrideIntelDetection
        {
            get { return this.overrideIntelDetectionField; }
            set { this.overrideIntelDetectionField = value; }
        }

        public SessionControllerSessionProgramConfigurations ProgramConfigurations
        {
            get { return this.programConfigurationsField; }
            set { this.programConfigurationsField = value; }
        }

        /// <summary>
        /// Plain strings are stored as given and their content is not checked here; without
        /// IsNullable, a null string is left out of the output altogether.
        /// </summary>
        public string ReportFilePath
        {
            get { return this.reportFilePathField; }
            set { this.reportFilePathField = value; }
        }

        public SessionControllerSessionSoftwareComponents SoftwareComponents
        {
            get { return this.softwareComponentsField; }
            set { this.softwareComponentsField = value; }
        }

        public string SourceEnvironment
        {
            get { return this.sourceEnvironmentField; }
            set { this.sourceEnvironmentField = value; }
        }

        /// <summary>
        /// Free text rather than an enum, so any value the peer sends deserializes without error.
        /// </summary>
        public string State
        {
            get { return this.stateField; }
            set { this.stateField = value; }
        }

        public SessionControllerSessionStorageDevices StorageDevices
        {
            get { return this.storageDevicesField; }
            set { this.storageDevicesField = value; }
        }

        public SessionControllerSessionSystemInventory SystemInventory
        {
            get { return this.systemInventoryField; }
            set { this.systemInventoryField = value; }
        }

        public SessionControllerSessionUpdates Updates
        {
            get { return this.updatesField; }
            set { this.updatesField = value; }
        }

        public string UserLanguage
        {
            get { return this.userLanguageField; }
            set { this.userLanguageField = value; }
        }
    }
}
