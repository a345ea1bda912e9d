/*
 * Certificate kinds with explicit values starting at 1, so 0 names no member.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Efi.Specs
{
    public enum CertificateType
    {
        X509 = 1,
        PkcsSignedData = 2,
        Reserved1 = 3,
        TsStackSigned = 4
    }
}
