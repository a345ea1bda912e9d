using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Outcome of a package process (Chocolatey install) for the console: packages, success, the
    /// technician's comment, the ticket and the agent task that reported it.
    /// </summary>
    public class PackageProcessSaveDto
    {
        public List<string> PackageName { get; set; } = new List<string>();
        public bool Successfull { get; set; }
        public string Comment { get; set; }
        public Guid? TaskId { get; set; }
        public string Task { get; set; }
    }
}
