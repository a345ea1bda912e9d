/*
 * A deployable package: a name, a mapping type, and a folder and file name each for 32-bit and
 * 64-bit systems.
 */
using System;
using welreTix.netcore.Data.ClientDto;

namespace welreTix.netcore.Data
{
    public class DeploymentData
    {
        public Guid ID { get; set; }

        public string Path32bit { get; set; }
        public string Path64bit { get; set; }

        public DeploymentMappingType Type { get; set; }
        public string DataName { get; set; }
        public string FileName32bit { get; set; }
        public string FileName64bit { get; set; }
       
    }
}
