/*
 * BasicFingerPrinter records one observed endpoint: name, IP, MAC, port, TTL and size. It also
 * holds arrays of candidate classifications built from SelfConcept, which carries an Id, a
 * ParentId with ParentName, a Name and a Propability. The subclasses nest: OS groups hold OS
 * entries, OS entries hold names, and device groups hold vendors. None of the arrays is
 * initialized, so each stays null until assigned.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.Session
{
    internal class BasicFingerPrinter
    {
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public ushort Port { get; set; }
        internal SelfConcept[] Names { get; set; }
        internal SelfOs[] Oss { get; set; }
        internal SelfOsGroup[] OsGroups { get; set; }
        internal SelfConceptDeviceGroupClass[] DeviceGroups { get; set; }
        internal SelfConcept[] DeviceVendors { get; set; }
        public ushort TTL { get; set; }
        public ushort Size { get; set; }
    }

    internal class SelfConcept
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string ParentName { get; set; }
        internal string Name { get; set; }
        internal double Propability { get; set; }

    }

    internal class SelfOsGroup : SelfConcept
    {
        internal SelfOs[] Os { get; set; }
    }
    internal class SelfOs: SelfConcept
    {
        internal SelfConcept[] Names { get; set; }
    }

    internal class SelfConceptDeviceGroupClass : SelfConcept
    {
        internal SelfConcept[] DeviceVendor { get; set; }
    }

}
