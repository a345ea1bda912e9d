/*
 * Holds one device and OS classification record read from an XML node, together with the DHCP test
 * fingerprints that identify it. The constructor fills the descriptive fields through
 * BasicFingerPrint and keeps only the attributed dhcp_tests/test entries with weight 3 or more.
 * Match then scores a captured DHCP message against those prints. GetMax copies the descriptive
 * fields into a BasicFingerPrint that carries a weight supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
/// <summary>
/// A mutable struct: a copy made by assignment or by passing it keeps its own fields, so a setter
/// called on a copy leaves the original unchanged, while the fingerprint array is shared by
/// reference.
/// </summary>
internal struct DHCPLeaf
{
    private string? myName = null;
    private string? myOsName = null;
    private string? myOSClass = null;
    private string? myOSVendor = null;
    private string? myUrl = null;
    private string? myDeviceType = null;
    private string? myDeviceVendor = null;
    private string? myDeviceUrl = null;
    private DateTime myLastUpdated;
    private Guid myNameId = Guid.Empty;
    private Guid myDeviceNameId = Guid.Empty;
    private Guid myDeviceGroupID = Guid.Empty;
    private Guid myOsDeviceId = Guid.Empty;
    private Guid myOsDeviceGroupId = Guid.Empty;
    private readonly ReadOnlyMemory<DhcpFingerprint> myFingerPrints;
    private double myMaxValue = -1;



    public string? Name { get => myName; set => myName = value; }
    public string? OsName { get => myOsName; set => myOsName = value; }
    public string? OsClass { get => myOSClass; set => myOSClass = value; }
    public string? OsVendor { get => myOSVendor; set => myOSVendor = value; }
    public string? Url { get => myUrl; set => myUrl = value; }
    public string? DeviceType { get => myDeviceType; set => myDeviceType = value; }
    public string? DeviceVendor { get => myDeviceVendor; set => myDeviceVendor = value; }
    public string? DeviceUrl { get => myDeviceUrl; set => myDeviceUrl = value; }
    public DateTime LastUpdated { get => myLastUpdated; set => myLastUpdated = value; }
    internal Guid NameId { get => myNameId; set => myNameId = value; }
    internal Guid DeviceNameId { get => myDeviceNameId; set => myDeviceNameId = value; }
    internal Guid DeviceGroupId { get => myDeviceGroupID; set => myDeviceGroupID = value; }
    internal Guid OsDeviceId { get => myOsDeviceId; set => myOsDeviceId = value; }
    internal Guid OsDeviceGroupId { get => myOsDeviceGroupId; set => myOsDeviceGroupId = value; }
    /// <summary>
    /// Set only in the constructor, so the set of prints is fixed once the record is built.
    /// </summary>
    public readonly ReadOnlyMemory<DhcpFingerprint> Prints => myFingerPrints;
    public double MaxValue { get => myMaxValue; set => myMaxValue = value; }

    public DHCPLeaf(System.Xml.XPath.XPathNavigator navigator)
    {
        // The text fields start as empty strings rather than null, so a record whose node has no
        // name still exposes non-null text. The Guid ids stay empty unless set later.
        Name = "";
        OsName = "";
        OsClass = "";
        OsVendor = "";
        Url = "";
        DeviceType = "";
        DeviceVendor = "";
        DeviceVendor = "";
        DeviceUrl = "";
        LastUpdated = default;

        BasicFingerPrint main = new BasicFingerPrint(navigator);
        List<DhcpFingerprint> fingers = new List<DhcpFingerprint>();

        // The descriptive fields are copied only when the node yields a name; the fingerprints
        // below are read either way.
        if (!string.IsNullOrEmpty(main.Name))
        {
            Name = main.Name;
            OsClass = main.OsClass;
            OsVendor = main.OsVendor;
            Url = main.Url;
            OsName = main.OsName;
            DeviceUrl = main.DeviceUrl;
            DeviceType = main.DeviceType;
            DeviceVendor = main.DeviceVendor;
            LastUpdated = main.LastUpdated;
        }

        foreach (System.Xml.XPath.XPathNavigator item in navigator.Select("dhcp_tests/test"))
        {
            if (item.HasAttributes)
            {
                // Cloned so that moving to the first attribute does not move the navigator that
                // the Select iteration handed out.
                System.Xml.XPath.XPathNavigator first = item.Clone();
                first.MoveToFirstAttribute();
                DhcpFingerprint tmpFinger = new DhcpFingerprint(first);

                // Tests weighted below 3 are dropped here, so a weight-2 test can never count in
                // Match.
                if (tmpFinger.Weight >= 3)
                {
                    fingers.Add(tmpFinger);
                }
            }
        }
        myFingerPrints = new ReadOnlyMemory<DhcpFingerprint>(fingers.ToArray());
    }

    /// <summary>
    /// Returns the highest weight among the prints that match the message, options and TTL. For
    /// example, matching prints weighted 3 and 5 give 5. If no print matches, or the record has
    /// none, it returns -1.
    /// </summary>
    public int Match(PacketDotNet.DhcpV4MessageType? messageType, List<PacketDotNet.DhcpV4.DhcpV4Option> options, int timeToLive)
    {
        int bestValue = -1;

        for (int i = 0; i < Prints.Length; i++)
        {
            DhcpFingerprint fingerPrint = Prints.Span[i];

            if (fingerPrint.Match(messageType, options, timeToLive))
            { 
                if (fingerPrint.Weight > bestValue)
                {
                    bestValue = fingerPrint.Weight;
                }
            }
        }
        
        return bestValue;
    }

    /// <summary>
    /// The weight comes from val, not from MaxValue. The ids are copied as they stand, which is
    /// Guid.Empty unless the internal setters assigned them.
    /// </summary>
    public BasicFingerPrint GetMax(int val)
    {
        return new BasicFingerPrint()
        {
            Name = Name,
            OsClass = OsClass,
            OsVendor = OsVendor,
            Url = Url,
            OsName = OsName,
            DeviceUrl = DeviceUrl,
            DeviceType = DeviceType,
            DeviceVendor = DeviceVendor,
            LastUpdated = LastUpdated,
            Weight = val,
            NameId = NameId,
            DeviceNameId = DeviceNameId,
            DeviceGroupId = DeviceGroupId,
            OsDeviceId = OsDeviceId,
            OsDeviceGroupId = OsDeviceGroupId,
        };
    }
}
