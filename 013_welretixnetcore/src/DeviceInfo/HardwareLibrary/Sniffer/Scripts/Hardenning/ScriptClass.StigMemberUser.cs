/*
 * Supplies user-scope hardening rule rows as comma-separated lines, chosen by a substring match on
 * the OS name.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{
    partial class ScriptClass
    {
        private string[] GetStigMemberV2R1User(string os)
        {
            // Any name containing 2019 or 2022 matches; a null os throws.
            if (os.Contains("2019") | os.Contains("2022"))
            {
                // Each row names an HKCU Explorer policy value expected to equal 1.
                return (@"V-102625,Administrative Templates: Windows Components,File Explorer: Explorer Frame Pane: Turn off Preview Pane,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer,NoReadingPane,,,,,1,=,Medium
V-102625,Administrative Templates: Windows Components,File Explorer: Explorer Frame Pane: Turn on or off details pane,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer,NoPreviewPane,,,,,1,=,Medium").Split(Environment.NewLine);
            }
            // Other OS names get an empty array, never null.
            return new string[0];
        }
    }
}
