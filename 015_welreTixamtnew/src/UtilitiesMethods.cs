/*
 * Helpers that read the firmware core version over a WS-Management connection and compare version
 * strings.
 */
using Intel.Management.Wsman;
using System;

namespace welreTix.amtnew
{
    public static class UtilitiesMethods
    {
        public static string GetCoreVersion(IWsmanConnection wsmanClient)
        {
            // Reads the VersionString property of the CIM_SoftwareIdentity instance whose
            // InstanceID is "AMT FW Core Version".
            return wsmanClient.NewReference(
                       "SELECT * FROM CIM_SoftwareIdentity WHERE  InstanceID='AMT FW Core Version'").Get().GetProperty("VersionString").ToString();
        }

        public static int CompareVersions(string amtversion,string version)
        {
            try
            {
                // Components are compared as numbers, so "11.8.50" against "11.10" is negative
                // because 8 < 10. Text with a single component such as "11", or null, fails to
                // parse and becomes the general exception below.
                return new Version(amtversion).CompareTo(new Version(version));
            }
            catch (Exception)
            {
                throw new Exception("Failed to compare versions. Check if the versions are in a correct format.");
            }

        }

    }
}
