using System;
using System.Collections.Generic;
using System.IO;

namespace welreTix.netcore.Data.ObjectConverter
{
    /// <summary>
    /// The port-name table of the machine (the system's "services" file): port number and
    /// protocol to service name and description.
    /// </summary>
    public class PortsNameConverter
    {
        public List<PortLookupInfo> Infos { get; private set; } = new List<PortLookupInfo>();

        /// <summary>
        /// The services file of this system: drivers\etc\services on Windows, /etc/services elsewhere.
        /// </summary>
        public static string ServicesFilePath =>
            OperatingSystem.IsWindows()
                ? Path.Combine(Environment.SystemDirectory, "drivers", "etc", "services")
                : "/etc/services";

        /// <summary>
        /// Reads the services file into Infos. Returns false when it cannot be read or holds no entry.
        /// </summary>
        public bool Load()
        {
            return Load(ServicesFilePath);
        }

        /// <summary>
        /// Reads lines of the form "name port/protocol [aliases] [# description]"; lines that do
        /// not have this form are skipped.
        /// </summary>
        public bool Load(string path)
        {
            try
            {
                var infos = new List<PortLookupInfo>();
                foreach (var rawLine in File.ReadLines(path))
                {
                    string line = rawLine;
                    string description = string.Empty;
                    int comment = line.IndexOf('#');
                    if (comment >= 0)
                    {
                        description = line.Substring(comment + 1).Trim();
                        line = line.Substring(0, comment);
                    }

                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2)
                    {
                        continue;
                    }

                    var portAndProtocol = parts[1].Split('/');
                    if (portAndProtocol.Length != 2
                        || !int.TryParse(portAndProtocol[0], out int number)
                        || !System.Enum.TryParse(portAndProtocol[1], true, out Protocol protocol))
                    {
                        continue;
                    }

                    infos.Add(new PortLookupInfo(number, protocol, parts[0], description)
                    {
                        Match = parts[2..]
                    });
                }
                Infos = infos;
                return infos.Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
