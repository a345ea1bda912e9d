using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    /// <summary>
    /// Checks a Linux user's password against the shadow password file, as the system's login does.
    /// </summary>
    public static class PemLib
    {
        [DllImport("libcrypt.so.1", EntryPoint = "crypt", CharSet = CharSet.Ansi)]
        private static extern IntPtr Crypt(string key, string salt);

        /// <summary>
        /// True when the user exists, has a usable password and pwd is that password.
        /// </summary>
        public static bool Authenticate(string user, string pwd)
        {
            try
            {
                var line = File.ReadLines("/etc/shadow").FirstOrDefault(y => y.StartsWith(user + ":"));
                var hash = line?.Split(':')[1];
                if (string.IsNullOrEmpty(hash) || hash.StartsWith("!") || hash.StartsWith("*") || pwd == null)
                {
                    return false;
                }
                var result = Marshal.PtrToStringAnsi(Crypt(pwd, hash));
                return result == hash;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("Authenticate " + user + ": " + ex.Message);
                return false;
            }
        }
    }
}
