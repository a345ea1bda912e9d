using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The people identity (PIID) of this device: created once and kept in the deployments folder.
    /// </summary>
    public class WindowsHelloPeopleIdentityManager : IDisposable
    {
        private const string IdentityFileName = "peopleIdentity.txt";

        public Task GetOrCreatePeopleIdentity(ByteArrayWrapper wrapper, string userName)
        {
            var path = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, IdentityFileName);
            var identity = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;

            if (!Guid.TryParse(identity, out _))
            {
                identity = Guid.NewGuid().ToString();
                File.WriteAllText(path, identity);
            }

            wrapper.Data = System.Text.Encoding.UTF8.GetBytes(identity);
            wrapper.DataString = identity;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The raw id of the machine: the MachineGuid of Windows, /etc/machine-id on Linux.
    /// </summary>
    public static class RawDeviceIdRetriever
    {
        public static void GetRawDeviceId(ref ByteArrayWrapper wrapper)
        {
            string rawId = null;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
                rawId = key?.GetValue("MachineGuid")?.ToString();
            }
            else if (File.Exists("/etc/machine-id"))
            {
                rawId = File.ReadAllText("/etc/machine-id").Trim();
            }

            wrapper = new ByteArrayWrapper
            {
                Data = rawId == null ? new byte[0] : System.Text.Encoding.UTF8.GetBytes(rawId),
                DataString = rawId
            };
        }
    }
}
