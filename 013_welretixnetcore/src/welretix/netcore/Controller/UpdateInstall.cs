/*
 * Describes one update entry as the XML root element UpdateInstall, for XmlSerializer to read or
 * write. Every property only gets or sets its private field, so flags, sizes and version strings
 * mean only what the sender put there. Dates and versions are strings and pass through unparsed.
 * Id and Size are uint and TelemetryComponentType is a byte, so numbers outside those ranges make
 * deserialization fail. Object-typed members, most of them marked IsNullable, hold raw XML when
 * present.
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
    public class UpdateInstall
    {

        private UpdateInstallAssociatedIdentifiers associatedIdentifiersField;

        private string descriptionField;

        private string downloadUrlField;

        private string extendedDetailsField;

        private object hiddenDurationField;

        private object hiddenUntilField;

        private uint idField;

        private bool isBlockedField;

        private bool isDownloadedField;

        private bool isHiddenField;

        private bool isIgccUpdateField;

        private bool isSsdFirmwareUpdateField;

        private object launchMessageField;

        private string nameField;

        private string packageUrlField;

        private object preDownloadMessageField;

        private object preInstallMessageField;

        private string releaseDateField;

        private bool requirePreInstallOptInField;

        private bool showGraphicsOptInField;

        private bool showMessagePreDownloadField;

        private bool showMessagePreInstallField;

        private uint sizeField;

        private string versionField;

        private string versionNoMaskField;

        private string fileNameField;

        private string hashField;

        private UpdateInstallTelemetryAdditionalMatching telemetryAdditionalMatchingField;

        private byte telemetryComponentTypeField;

        private string telemetryDownloadActionField;

        private string telemetryInstalledDateField;

        private string telemetryInstalledVersionField;

        private UpdateInstallTelemetryMatchingHardware telemetryMatchingHardwareField;

        private UpdateInstallTelemetryMatchingSoftware telemetryMatchingSoftwareField;

        private string telemetryReleaseDateField;

        private string configurationVersionField;

        private bool forceRebootField;

        private object installOptionsField;

        private string installationStatusField;

        private bool runDismField;

        private string telemetryInstallActionField;

        /// <summary>
        /// Complex members refer to further XML types that the serializer fills in the same call;
        /// when their element is absent, the property stays null.
        /// </summary>
        public UpdateInstallAssociatedIdentifiers AssociatedIdentifiers
        {
            get { return this.associatedIdentifiersField; }
            set { this.associatedIdentifiersField = value; }
        }

        public string Description
        {
            get { return this.descriptionField; }
            set { this.descriptionField = value; }
        }

        public string DownloadUrl
        {
            get { return this.downloadUrlField; }
            set { this.downloadUrlField = value; }
        }

        public string ExtendedDetails
        {
            get { return this.extendedDetailsField; }
            set { this.extendedDetailsField = value; }
        }

        /// <summary>
        /// Typed as object, so the duration and the timestamp are not converted; IsNullable writes
        /// null as xsi:nil, and content that is not nil and has no xsi:type reads back as
        /// XmlNode[].
        /// </summary>
        [XmlElement(IsNullable = true)]
        public object HiddenDuration
        {
            get { return this.hiddenDurationField; }
            set { this.hiddenDurationField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object HiddenUntil
        {
            get { return this.hiddenUntilField; }
            set { this.hiddenUntilField = value; }
        }

        /// <summary>
        /// The range is 0 to 4294967295; a negative or larger number in the XML makes Deserialize
        /// throw rather than clamp the value.
        /// </summary>
        public uint Id
        {
            get { return this.idField; }
            set { this.idField = value; }
        }

        public bool IsBlocked
        {
            get { return this.isBlockedField; }
            set { this.isBlockedField = value; }
        }

        public bool IsDownloaded
        {
            get { return this.isDownloadedField; }
            set { this.isDownloadedField = value; }
        }

        public bool IsHidden
        {
            get { return this.isHiddenField; }
            set { this.isHiddenField = value; }
        }

        public bool IsIgccUpdate
        {
            get { return this.isIgccUpdateField; }
            set { this.isIgccUpdateField = value; }
        }

        public bool IsSsdFirmwareUpdate
        {
            get { return this.isSsdFirmwareUpdateField; }
            set { this.isSsdFirmwareUpdateField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object LaunchMessage
        {
            get { return this.launchMessageField; }
            set { this.launchMessageField = value; }
        }

        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        public string PackageUrl
        {
            get { return this.packageUrlField; }
            set { this.packageUrlField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object PreDownloadMessage
        {
            get { return this.preDownloadMessageField; }
            set { this.preDownloadMessageField = value; }
        }

        [XmlElement(IsNullable = true)]
        public object PreInstallMessage
        {
            get { return this.preInstallMessageField; }
            set { this.preInstallMessageField = value; }
        }

        /// <summary>
        /// Kept as the raw element text, so no date format is enforced and any ordering or
        /// comparison on it is textual; Driver.ReleaseDate in the same namespace is a DateTime
        /// instead.
        /// </summary>
        public string ReleaseDate
        {
            get { return this.releaseDateField; }
            set { this.releaseDateField = value; }
        }

        /// <summary>
        /// The opt-in and show-message flags are independent booleans; this class does not tie them
        /// to the matching message members, so a true flag with a null message is accepted.
        /// </summary>
        public bool RequirePreInstallOptIn
        {
            get { return this.requirePreInstallOptInField; }
            set { this.requirePreInstallOptInField = value; }
        }

        public bool ShowGraphicsOptIn
        {
            get { return this.showGraphicsOptInField; }
            set { this.showGraphicsOptInField = value; }
        }

        public bool ShowMessagePreDownload
        {
            get { return this.showMessagePreDownloadField; }
            set { this.showMessagePreDownloadField = value; }
        }

        public bool ShowMessagePreInstall
        {
            get { return this.showMessagePreInstallField; }
            set { this.showMessagePreInstallField = value; }
        }

        /// <summary>
        /// uint limits the value to 4294967295, and a larger number in the input fails
        /// deserialization.
        /// </summary>
        public uint Size
        {
            get { return this.sizeField; }
            set { this.sizeField = value; }
        }

        /// <summary>
        /// Version and VersionNoMask are two independent strings, and this class keeps neither
        /// consistent with the other or with TelemetryInstalledVersion.
        /// </summary>
        public string Version
        {
            get { return this.versionField; }
            set { this.versionField = value; }
        }

        public string VersionNoMask
        {
            get { return this.versionNoMaskField; }
            set { this.versionNoMaskField = value; }
        }

        public string FileName
        {
            get { return this.fileNameField; }
            set { this.fileNameField = value; }
        }

        /// <summary>
        /// Stored as text only; this class computes no hash and compares nothing against a file.
        /// </summary>
        public string Hash
        {
            get { return this.hashField; }
            set { this.hashField = value; }
        }

        public UpdateInstallTelemetryAdditionalMatching TelemetryAdditionalMatching
        {
            get { return this.telemetryAdditionalMatchingField; }
            set { this.telemetryAdditionalMatchingField = value; }
        }

        /// <summary>
        /// A byte, so the element must hold a whole number from 0 to 255; this class gives each
        /// number no meaning.
        /// </summary>
        public byte TelemetryComponentType 
        {
            get { return this.telemetryComponentTypeField; }
            set { this.telemetryComponentTypeField = value; }
        }

        public string TelemetryDownloadAction
        {
            get { return this.telemetryDownloadActionField; }
            set { this.telemetryDownloadActionField = value; }
        }

        /// <summary>
        /// Unlike the other telemetry strings, null here is written as an xsi:nil element, so a
        /// reader can tell an empty string (an empty element) from no value (nil); the others are
        /// simply left out when null.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string TelemetryInstalledDate
        {
            get { return this.telemetryInstalledDateField; }
            set { this.telemetryInstalledDateField = value; }
        }

        public string TelemetryInstalledVersion
        {
            get { return this.telemetryInstalledVersionField; }
            set { this.telemetryInstalledVersionField = value; }
        }

        public UpdateInstallTelemetryMatchingHardware TelemetryMatchingHardware
        {
            get { return this.telemetryMatchingHardwareField; }
            set { this.telemetryMatchingHardwareField = value; }
        }

        public UpdateInstallTelemetryMatchingSoftware TelemetryMatchingSoftware
        {
            get { return this.telemetryMatchingSoftwareField; }
            set { this.telemetryMatchingSoftwareField = value; }
        }

        public string TelemetryReleaseDate
        {
            get { return this.telemetryReleaseDateField; }
            set { this.telemetryReleaseDateField = value; }
        }

        public string ConfigurationVersion
        {
            get { return this.configurationVersionField; }
            set { this.configurationVersionField = value; }
        }

        public bool ForceReboot
        {
            get { return this.forceRebootField; }
            set { this.forceRebootField = value; }
        }

        /// <summary>
        /// Untyped and nil-able like the message members, so options arrive as raw XML nodes that
        /// the caller has to interpret.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public object InstallOptions
        {
            get { return this.installOptionsField; }
            set { this.installOptionsField = value; }
        }

        public string InstallationStatus
        {
            get { return this.installationStatusField; }
            set { this.installationStatusField = value; }
        }

        public bool RunDism
        {
            get { return this.runDismField; }
            set { this.runDismField = value; }
        }

        public string TelemetryInstallAction
        {
            get { return this.telemetryInstallActionField; }
            set { this.telemetryInstallActionField = value; }
        }
    }
}
