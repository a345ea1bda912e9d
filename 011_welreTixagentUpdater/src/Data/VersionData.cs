/*
 * Pairs a local Version with a Productiv flag.
 */
using System;

namespace welreTix.agent_Updater.Data
{
    public class VersionData
    {
        public Version LocalVersion { get; set; }
        public bool Productiv { get; set; }
    }
}
