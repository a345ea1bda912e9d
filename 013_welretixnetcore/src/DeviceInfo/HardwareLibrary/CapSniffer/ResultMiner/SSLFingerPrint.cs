/*
 * Seven value types share one shape: each implements IFingerPrinter with Os, Verion, Vendor and
 * Probability properties and nothing else, so only their type tells them apart. Because they are
 * structs, assignment copies them. Storing one in an IFingerPrinter variable or list boxes a copy,
 * so later changes to the original do not reach the stored value.
 */
using System.Net.Http;
using PacketDotNet;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    /// <summary>
    /// A default instance has null strings and Probability 0.
    /// </summary>
    internal struct SSLFingerPrinter : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set ; }

       

       


    }
    internal struct SSLServerFingerPrint : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }





    }
    internal struct BadFingerPrinter : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }



  
    }
    internal struct OsFinger : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }


    }
    internal struct OsType : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }

    }
    internal struct DeviceFinger : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }
    }
    internal struct DeviceGroup : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }
    }
}
