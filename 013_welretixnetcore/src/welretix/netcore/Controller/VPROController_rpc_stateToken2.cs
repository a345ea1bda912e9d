/*
 * Declares two XML root types for XmlSerializer. Device describes one device with its identifiers,
 * driver list, presence flags and parent id. DeviceComponent describes one component with its
 * update id, status strings and attributes. Both are property bags over private fields with no
 * behaviour. Devices are linked only by string ids such as ParentDeviceId and the
 * ChildrenDeviceIds member, and this class holds no object references between devices.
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
    public class Device
    {

        private DeviceChildrenDeviceIds childrenDeviceIdsField;

        private string classGuidField;

        private DeviceCompatibleIds compatibleIdsField;

        private string descriptionField;

        private string deviceIdField;

        private DeviceDrivers driversField;

        private DeviceHardwareIds hardwareIdsField;

        /// <summary>
        /// A separate member from HardwareIds; this class does not derive one from the other, so
        /// whoever builds the object has to fill both.
        /// </summary>
        private DeviceHardwareIdsForComparison hardwareIdsForComparisonField;

        private bool isPresentField;

        private bool isRemovableField;

        private string manufacturerField;

        private string nameField;

        /// <summary>
        /// Only the id string is stored; this class does not check that it names another Device or
        /// that the parent lists this one among its children.
        /// </summary>
        private string parentDeviceIdField;

        private byte typeField;
        
        public DeviceChildrenDeviceIds ChildrenDeviceIds
        {
            get { return this.childrenDeviceIdsField; }
            set { this.childrenDeviceIdsField = value; }
        }

        public string ClassGuid
        {
            get { return this.classGuidField; }
            set { this.classGuidField = value; }
        }

        public DeviceCompatibleIds CompatibleIds
        {
            get { return this.compatibleIdsField; }
            set { this.compatibleIdsField = value; }
        }

        public string Description
        {
            get { return this.descriptionField; }
            set { this.descriptionField = value; }
        }

        public string DeviceId
        {
            get { return this.deviceIdField; }
            set { this.deviceIdField = value; }
        }

        public DeviceDrivers Drivers
        {
            get { return this.driversField; }
            set { this.driversField = value; }
        }

        public DeviceHardwareIds HardwareIds
        {
            get { return this.hardwareIdsField; }
            set { this.hardwareIdsField = value; }
        }

        public DeviceHardwareIdsForComparison HardwareIdsForComparison
        {
            get { return this.hardwareIdsForComparisonField; }
            set { this.hardwareIdsForComparisonField = value; }
        }

        /// <summary>
        /// IsPresent and IsRemovable stay false when their elements are absent, which reads the
        /// same as an explicit false.
        /// </summary>
        public bool IsPresent
        {
            get { return this.isPresentField; }
            set { this.isPresentField = value; }
        }

        public bool IsRemovable
        {
            get { return this.isRemovableField; }
            set { this.isRemovableField = value; }
        }

        public string Manufacturer
        {
            get { return this.manufacturerField; }
            set { this.manufacturerField = value; }
        }

        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        public string ParentDeviceId
        {
            get { return this.parentDeviceIdField; }
            set { this.parentDeviceIdField = value; }
        }

        /// <summary>
        /// Only 0 to 255 fit; a larger or negative number fails deserialization, and this class
        /// gives each number no meaning.
        /// </summary>
        public byte Type
        {
            get { return this.typeField; }
            set { this.typeField = value; }
        }
    }

    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable = false)]
    public class DeviceComponent
    {

        private DeviceComponentAttributes attributesField;

        private string nameField;

        private bool showGraphicsOemCustomizedMessageField;

        private ulong updateIdField;

        private string updateStatusField;

        private string categoryField;

        private object childrenField;

        private bool isIntelDeviceField;

        private string updateTypeField;

        public DeviceComponentAttributes Attributes
        {
            get { return this.attributesField; }
            set { this.attributesField = value; }
        }

        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        public bool ShowGraphicsOemCustomizedMessage
        {
            get { return this.showGraphicsOemCustomizedMessageField; }
            set { this.showGraphicsOemCustomizedMessageField = value; }
        }

        /// <summary>
        /// A ulong, so any non-negative 64-bit id reads in; this type is wider than the uint Id on
        /// UpdateInstall, so copying one into the other needs a range check.
        /// </summary>
        public ulong UpdateId
        {
            get { return this.updateIdField; }
            set { this.updateIdField = value; }
        }

        /// <summary>
        /// UpdateStatus, Category and UpdateType are free-text strings, and no set of allowed
        /// values is enforced.
        /// </summary>
        public string UpdateStatus
        {
            get { return this.updateStatusField; }
            set { this.updateStatusField = value; }
        }

        public string Category
        {
            get { return this.categoryField; }
            set { this.categoryField = value; }
        }

        /// <summary>
        /// Untyped and without IsNullable, so null is left out of the output, and content without
        /// xsi:type reads back as raw XmlNode values.
        /// </summary>
        public object Children
        {
            get { return this.childrenField; }
            set { this.childrenField = value; }
        }

        public bool IsIntelDevice
        {
            get { return this.isIntelDeviceField; }
            set { this.isIntelDeviceField = value; }
        }

        public string UpdateType
        {
            get { return this.updateTypeField; }
            set { this.updateTypeField = value; }
        }
    }
}
