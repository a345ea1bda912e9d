namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.InterimClasses
{
    /// <summary>
    /// A package as one line of apt-show-versions tells it, e.g.
    /// "openssl:amd64/bookworm-security 3.0.15-1 upgradeable to 3.0.17-1".
    /// </summary>
    public class UpdatablePackage
    {
        public string Name { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Version it can be upgraded to; null when it is up to date.
        /// </summary>
        public string NewestVersion { get; set; }
        public bool IsNotInstalled { get; set; }
        /// <summary>
        /// From a security suite (e.g. bookworm-security).
        /// </summary>
        public bool IsSecurity { get; set; }
        /// <summary>
        /// What apt-show-versions says after the version ("uptodate", "upgradeable to …").
        /// </summary>
        public string Description { get; set; }

        public static UpdatablePackage Transform(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var package = new UpdatablePackage();
            if (parts.Length == 0)
            {
                return package;
            }
            var nameAndSuite = parts[0].Split('/');
            package.Name = nameAndSuite[0].Split(':')[0];
            package.IsSecurity = nameAndSuite.Length > 1 && nameAndSuite[1].Contains("security");
            if (line.Contains("not installed"))
            {
                package.IsNotInstalled = true;
                package.Description = string.Join(" ", parts.Skip(1));
                return package;
            }
            package.Version = parts.Length > 1 ? parts[1] : null;
            package.Description = string.Join(" ", parts.Skip(2));
            int upgradeable = Array.IndexOf(parts, "to");
            if (line.Contains("upgradeable") && upgradeable > 0 && upgradeable + 1 < parts.Length)
            {
                package.NewestVersion = parts[upgradeable + 1];
            }
            return package;
        }
    }
}
