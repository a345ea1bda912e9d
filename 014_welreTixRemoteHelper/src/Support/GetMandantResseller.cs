using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace welreTix.Support;

/// <summary>
/// Reads the ids this device was installed for (mandant, customer, reseller) and builds the token
/// both ends of a local session compare.
/// </summary>
public class GetMandantResseller
{
    public Guid MandantId { get; private set; }
    public Guid CustomerId { get; private set; }
    public Guid RessellerId { get; private set; }

    /// <summary>
    /// True when all three ids were read. Windows keeps them in HKLM\Software\ServiceClient;
    /// elsewhere the "SoftwareServiceClient" file next to this program holds Key=Value lines.
    /// </summary>
    public bool GetValue()
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using RegistryKey key = Registry.LocalMachine.OpenSubKey(Path.Combine("Software", "ServiceClient"));
                if (key == null)
                {
                    return false;
                }
                foreach (string name in new[] { "MandantGuid", "CustomerGuid", "ResellerGuid" })
                {
                    values[name] = key.GetValue(name) as string;
                }
            }
            else
            {
                string file = Path.Combine(AppContext.BaseDirectory, "SoftwareServiceClient");
                if (!File.Exists(file))
                {
                    return false;
                }
                foreach (string line in File.ReadAllLines(file))
                {
                    int index = line.IndexOf('=');
                    if (index > 0)
                    {
                        values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                    }
                }
            }
        }
        catch
        {
            return false;
        }

        if (values.TryGetValue("MandantGuid", out string mandant) && Guid.TryParse(mandant, out Guid mandantId)
            && values.TryGetValue("CustomerGuid", out string customer) && Guid.TryParse(customer, out Guid customerId)
            && values.TryGetValue("ResellerGuid", out string resseller) && Guid.TryParse(resseller, out Guid ressellerId))
        {
            MandantId = mandantId;
            CustomerId = customerId;
            RessellerId = ressellerId;
            return true;
        }
        return false;
    }

    /// <summary>
    /// SHA-512 of the salt and the three ids as upper-case hex, as the client builds it.
    /// </summary>
    public string CreateToken()
    {
        using (SHA512 hmac = SHA512.Create())
        {
            try
            {
                var token = hmac.ComputeHash(System.Text.Encoding.Default.GetBytes("<TOKEN_SALT>" + MandantId.ToString() + CustomerId.ToString() + RessellerId.ToString()));
                return BitConverter.ToString(token).Replace("-", "");
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
