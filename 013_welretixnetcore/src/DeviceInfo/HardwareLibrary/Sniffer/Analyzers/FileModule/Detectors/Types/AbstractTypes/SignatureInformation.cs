/*
 * Mutable struct holding a byte signature, a presignature and an int position; its default value
 * leaves both arrays null.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.FileModule.Detectors.Types.AbstractTypes
{
    public struct SignatureInformation
    {
        public int Position;
        public byte[] Signature;
        public byte[] Presignature;

    }
}
