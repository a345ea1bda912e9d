/*
 * Supplies comma-separated STIG check rows for user Explorer policies, but only when the OS string
 * mentions 2019 or 2022.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{
    internal partial class ScriptClass
    {
        // This method returns the STIG V2R1 rule definitions for domain controllers and users.
        private string[] GetStigV2R1DcUser(string os)
        {
            // Any other OS string yields an empty array rather than null, so callers need no null
            // check.
            if (!os.Contains("2019") && !os.Contains("2022"))
            {
                return [];
            }

            // Each line of the literal becomes one array element; both rows share rule V-102625
            // and one HKCU key, differing only in value name.
            return @"V-102625,Administrative Templates: Windows Components,File Explorer: Explorer Frame Pane: Turn off Preview Pane,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer,NoReadingPane,,,,,1,=,Medium
V-102625,Administrative Templates: Windows Components,File Explorer: Explorer Frame Pane: Turn on or off details pane,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer,NoPreviewPane,,,,,1,=,Medium".Split(Environment.NewLine);
        }
    }
}
