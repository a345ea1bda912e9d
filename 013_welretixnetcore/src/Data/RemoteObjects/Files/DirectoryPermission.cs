/*
 * Forms a named tree node whose Permission list holds child nodes of the same type.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class DirectoryPermission
    {
        public List<DirectoryPermission> Permission { get; set; }

        public string Name { get; set; }
    }
}
