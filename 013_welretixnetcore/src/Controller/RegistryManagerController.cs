using Microsoft.Win32;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Reads values from the Windows registry.
    /// </summary>
    public static class RegistryManagerController
    {
        /// <summary>
        /// The value under root\path[0]\path[1]\… as text, or null when a key or the value is missing.
        /// </summary>
        public static string GetRegistryValue(RegistryKey root, string valueName, string[] path)
        {
            using RegistryKey key = root.OpenSubKey(string.Join("\\", path));
            return key?.GetValue(valueName)?.ToString();
        }
    }
}
