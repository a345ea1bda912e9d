/*
 * Describes, as plain classes for XmlSerializer, the element tree of an Rsop XML document: the
 * root holds one UserResults and one ComputerResults, each carrying scope details, security
 * groups, extension statuses and GPOs. There is no logic; a serializer built for Rsop does all the
 * reading, and each serialization attribute fixes the element name, namespace or shape a member
 * binds to. Unmatched elements are skipped, and value members with no element keep defaults such
 * as 0, false or DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace welreTix.netcore.DeviceInfo.Reports;
/// <summary>
/// Only a root element named Rsop in this namespace is accepted; members without their own
/// namespace inherit it, so plain children such as ReadTime must sit in it too.
/// </summary>
[System.Xml.Serialization.XmlRootAttribute("Rsop", Namespace = "http://www.microsoft.com/GroupPolicy/Rsop")]
public class Rsop
{
    public DateTime ReadTime { get; set; }
    public string DataType { get; set; }
    public UserResults UserResults { get; set; }
    public ComputerResults ComputerResults { get; set; }
}

public class UserResults
{
    public int Version { get; set; }
    public string Name { get; set; }
    public string Domain { get; set; }
    public string SOM { get; set; }
    public SearchedSOM SearchedSOM { get; set; }
    public bool SlowLink { get; set; }
    /// <summary>
    /// XmlElement on a list binds repeated SecurityGroup siblings directly under this element with
    /// no wrapper, so three such elements give three items; the initializer leaves the list empty
    /// rather than null when none appear.
    /// </summary>
    [System.Xml.Serialization.XmlElement("SecurityGroup")]
    public List<SecurityGroup> SecurityGroups { get; set; } = new();
    [System.Xml.Serialization.XmlElement("ExtensionStatus")] 
    public List<ExtensionStatus> ExtensionStatuses { get; set; } = new();
    [System.Xml.Serialization.XmlElement("GPO")]
    public List<GPO> GPOs { get; set; } = new();
    public EventsDetails EventsDetails { get; set; }
}

public class ComputerResults
{
    public int Version { get; set; }
    public string Name { get; set; }
    public string Domain { get; set; }
    public string SOM { get; set; }
    public SearchedSOM SearchedSOM { get; set; }
    public bool SlowLink { get; set; }
    /// <summary>
    /// The same flat binding holds here and for the lists below.
    /// </summary>
    [System.Xml.Serialization.XmlElement("SecurityGroup")]
    public List<SecurityGroup> SecurityGroups { get; set; } = new();
    [System.Xml.Serialization.XmlElement("ExtensionStatus")] 
    public List<ExtensionStatus> ExtensionStatuses { get; set; } = new();
    [System.Xml.Serialization.XmlElement("GPO")]
    public List<GPO> GPOs { get; set; } = new();
    /// <summary>
    /// ExtensionData exists only on the computer side and EventsDetails only on the user side, so
    /// either element in the other section is skipped.
    /// </summary>
    [System.Xml.Serialization.XmlElement("ExtensionData")]
    public List<ExtensionData> ExtensionData { get; set; } = new();
}

public class SearchedSOM
{
    public string Path { get; set; }
    public string Type { get; set; }
    public int Order { get; set; }
    public bool BlocksInheritance { get; set; }
    public bool Blocked { get; set; }
    public string Reason { get; set; }
}

public class SecurityGroup
{
    /// <summary>
    /// SID and Name are read from a separate namespace, unlike the enclosing element, so children
    /// carrying the parent's namespace leave both null.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Namespace = "http://www.microsoft.com/GroupPolicy/Types")]
    public string SID { get; set; }
    [System.Xml.Serialization.XmlElement(Namespace = "http://www.microsoft.com/GroupPolicy/Types")]
    public string Name { get; set; }
}

public class ExtensionStatus
{
    public string Name { get; set; }
    public string Identifier { get; set; }
    /// <summary>
    /// BeginTime and EndTime are parsed as xs:dateTime text; an unparseable value makes
    /// deserialization throw.
    /// </summary>
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public string LoggingStatus { get; set; }
    public int Error { get; set; }
}

public class GPO
{
    public string Name { get; set; }
    [System.Xml.Serialization.XmlElement("Path")] 
    public GPOPath Path { get; set; }
    public int VersionDirectory { get; set; }
    public int VersionSysvol { get; set; }
    public bool Enabled { get; set; }
    public bool IsValid { get; set; }
    public bool FilterAllowed { get; set; }
    public bool AccessDenied { get; set; }
    public Link Link { get; set; }
    public string ExtensionName { get; set; }
}

public class GPOPath
{
    [System.Xml.Serialization.XmlElement(Namespace = "http://www.microsoft.com/GroupPolicy/Types")]
    public string Identifier { get; set; }
}

public class Link
{
    public string SOMPath { get; set; }
    public int SOMOrder { get; set; }
    public int AppliedOrder { get; set; }
    public int LinkOrder { get; set; }
    public bool Enabled { get; set; }
    public bool NoOverride { get; set; }
}

public class EventsDetails
{
    [System.Xml.Serialization.XmlElement("SinglePassEventsDetails")]
    public List<SinglePassEventsDetails> SinglePassEvents { get; set; } = new();
}

public class SinglePassEventsDetails
{
    /// <summary>
    /// ActivityId comes from an attribute, not a child element.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string ActivityId { get; set; }
    [System.Xml.Serialization.XmlElement("EventRecord")]
    public List<EventRecord> EventRecords { get; set; } = new();
}

public class EventRecord
{
    public string EventXml { get; set; }
    public string EventDescription { get; set; }
}

public class ExtensionData
{
    /// <summary>
    /// The element's xsi:type decides whether a plain Extension or a RegistrySettings is created.
    /// </summary>
    [System.Xml.Serialization.XmlElement(Namespace = "http://www.microsoft.com/GroupPolicy/Settings")]
    public Extension Extension { get; set; }
    [System.Xml.Serialization.XmlElement("Name", Namespace = "http://www.microsoft.com/GroupPolicy/Settings")]
    public string Name { get; set; }
}

/// <summary>
/// XmlInclude lets an xsi:type naming the registry type map to RegistrySettings; without it such a
/// document fails to deserialize.
/// </summary>
[System.Xml.Serialization.XmlRoot(Namespace = "http://www.microsoft.com/GroupPolicy/Settings")]
[System.Xml.Serialization.XmlInclude(typeof(RegistrySettings))]
public class Extension
{
    /// <summary>
    /// Blocked uses the registry namespace even on the base class, so it binds for RegistrySettings
    /// instances too.
    /// </summary>
    [System.Xml.Serialization.XmlElement("Blocked", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public bool Blocked { get; set; }
}

[System.Xml.Serialization.XmlRoot(Namespace = "http://www.microsoft.com/GroupPolicy/Settings")]
[System.Xml.Serialization.XmlType(Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
public class RegistrySettings : Extension
{
    [System.Xml.Serialization.XmlElement("Policy", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public List<Policy> Policies { get; set; } = new();
    [System.Xml.Serialization.XmlElement("RegistrySetting", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public List<RegistrySetting> RegistrySettingList { get; set; } = new();
}

public class Policy
{
    [System.Xml.Serialization.XmlElement("Name", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public string Name { get; set; }
    [System.Xml.Serialization.XmlElement("State", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public string State { get; set; }
    [System.Xml.Serialization.XmlElement("Explain", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public string Explain { get; set; }
}

public class RegistrySetting
{
    [System.Xml.Serialization.XmlElement("KeyPath", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public string KeyPath { get; set; }
    /// <summary>
    /// AdmSetting must hold true, false, 1 or 0; other text makes deserialization throw.
    /// </summary>
    [System.Xml.Serialization.XmlElement("AdmSetting", Namespace = "http://www.microsoft.com/GroupPolicy/Settings/Registry")]
    public bool AdmSetting { get; set; }
}
