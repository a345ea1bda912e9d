/*
 * Queries the Intel management engine directly through MeDevice and creates a fresh device object
 * in each method. One method checks whether the engine is present, one returns the AMT code
 * version as major.minor, and one reports the provisioning state.
 */
using Intel.Management.Mei;
using System;

namespace welreTix.netcore.Controller
{
    internal class AmtInfoController
    {
        internal bool DiscoverAmt()
        {
            MeDevice meDevice = new MeDevice();
            return meDevice.Discover();
        }
        internal Version? GetVersion()
        {
            IMeVersionInfo? version = new MeDevice().GetCodeVersion("AMT");
            if (version != null)
            {
                return new Version(version.Major, version.Minor);
            }
            return null;
        }


        /// <summary>
        /// Returns true when provisioning is complete, false for any other known setup status, and
        /// null when no device is found or its status is unknown.
        /// </summary>
        internal bool? GetConfiguredType()
        {
            MeDevice meDevice = new MeDevice();
            if (meDevice.Discover())
            {
                if (meDevice.SetupStatus != MeSetupStatus.Unknown)
                {
                    if (meDevice.SetupStatus == MeSetupStatus.ProvisioningComplete)
                    {
                        return true;
                    }
                    return false;
                }
                return null;
            }
            return null;
        }

    }
}
