/*
 * A plain data holder for controller version strings; the state cache parses version-info JSON
 * into it so that only these eight fields affect the fingerprint.
 */
namespace welreTix.netcore.Controller.RaidController
{
    public class ControllerVersionInfo
    {
        public string? Firmware { get; set; }
        public string? StagedFirmware { get; set; }
        public string? BIOS { get; set; }
        public string? Driver { get; set; }
        public string? BootFlash { get; set; }
        public string? CPLD { get; set; }
        public string? SEEPROM { get; set; }
        public string? FCTCustomInitStringVersion { get; set; }
    }
}
