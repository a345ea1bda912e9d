/*
 * Names a drive, lists its top-level directory permission trees and marks one directory as the
 * start.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class DrivePermission
    {
        public List<DirectoryPermission> Permission { get; set; }

        public string Name { get; set; }

        public DirectoryPermission StartDirectory { get; set; }
    }
}
