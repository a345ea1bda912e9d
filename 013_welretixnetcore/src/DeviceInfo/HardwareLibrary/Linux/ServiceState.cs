/*
 * Lists service states a Linux service lookup can report, including NotFound.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

public enum ServiceState
{
    NotFound,
    Enabled,
    Disabled,
    Static,
    Genarated,
    Masked
}
