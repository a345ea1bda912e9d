using System;
using welreTix.RemoteHelper.Marshalled.LinuxMarshalled;

namespace welreTix.RemoteHelper.Helper;

internal static class Utils
{
    /// <summary>
    /// Decrypts a base64 text encrypted with this machine's RSA key (RSALinuxProvider).
    /// </summary>
    internal static string DecryptString(string text)
    {
        return new RSALinuxProvider().DecryptData(Convert.FromBase64String(text));
    }
}
