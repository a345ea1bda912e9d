/*
 * Builds the list of hardening checks to run for an operating system. Get picks a set of script
 * keys through GetNumbers, using the server and enterprise flags and whether a server OS string
 * contains "2022" or "20h2". It then asks a ScriptClass for the lines stored under each key and
 * turns every non-empty line into a CheckHeader with Scan. Scan reads each line as comma-separated
 * columns by position, so the column order of the script lines must match the property order here.
 * The result keeps the key order of GetNumbers and the line order within each key.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning;

/// <summary>
/// List of hardenning things to check for a client.
/// </summary>
public class CheckHeader
{
    /// <summary>
    /// Scan fills FileName with the script key and the other properties from columns 0 to 13 in
    /// declaration order; a property whose column is empty or absent stays null, except Id.
    /// </summary>
    public string FileName { get; set; }
    public string Id { get; set; }
    public string Category { get; set; }
    public string Name { get; set; }
    public string Method { get; set; }
    public string MethodArgument { get; set; }
    public string RegistryPath { get; set; }
    public string RegistryItem { get; set; }
    public string ClassName { get; set; }
    public string Namespace { get; set; }
    public string Property { get; set; }
    public string DefaultValue { get; set; }

    /// <summary>
    /// These come from columns 11 to 13, so lines shorter than twelve, thirteen or fourteen columns
    /// leave them null.
    /// </summary>
    public string RecommendedValue { get; set; }
    public string Operator { get; set; }
    public string Severity { get; set; }

    /// <summary>
    /// Gets the list of headers for a specific operating system.
    /// </summary>
    /// <param name="os">The name of operating system.</param>
    /// <param name="isServer">Does it run as a server or not</param>
    /// <param name="isEnterprice">Does it run as enterprice or not.</param>
    /// <returns>The list of headers.</returns>
    public static List<CheckHeader> Get(string os, bool isServer = false, bool isEnterprice = false)
    {
        List<CheckHeader> header = new List<CheckHeader>();
        // The 2022 flag is true only for servers whose OS string contains "2022" or "20h2",
        // matched case-sensitively; for example "Windows Server 2022" with isServer true adds the
        // two "msft" keys, while the same string with isServer false does not.
        List<string> numbers = GetNumbers((isServer && (os.Contains("2022") || os.Contains("20h2"))), isServer, isEnterprice, HasSoftware(os));
        ScriptClass sc = new ScriptClass();
        foreach (var num in numbers)
        {
            // Each key is passed with the OS to GetFile; an empty array adds nothing for that key.
            string[] names = sc.GetFile(os, num);
            if (names.Length != 0)
            {
                foreach (string item in names)
                {
                    // Blank entries must be skipped because Scan indexes columns 1 to 4 without a
                    // length check, and splitting an empty string yields a single column, which
                    // would throw IndexOutOfRangeException.
                    if (item.Length == 0)
                        continue;
                    CheckHeader h = Scan(item, num);
                    header.Add(h);
                }
            }
        }
        return header;
    }

    /// <summary>
    /// Gets the numbers.
    /// </summary>
    /// <param name="is2022">If the OS is 2022.</param>
    /// <param name="isServer">If the OS is run as Server.</param>
    /// <param name="isEnterprice">If the OS is run as Enterprice.</param>
    /// <param name="WithOffice">The office that the OS has installed.</param>
    private static List<string> GetNumbers(bool is2022, bool isServer, bool isEnterprice, string WithOffice)
    {
        // These five keys are included for every OS and the branches below only append, so a
        // non-server enterprise OS without an office prefix gets 5 + 2 + 11 = 18 keys.
        List<string> list = new List<string>
            {
                "edge",
                "antivirus",
                "firewall",
                "tls",
                "tls_future"
            };
        // Office keys are built by prefixing WithOffice, so a null or empty value adds none.
        if (!string.IsNullOrEmpty(WithOffice))
        {
            list.AddRange(new List<string>()
                {
                    WithOffice+"office msft machine" ,
                    WithOffice+"office msft user" ,
                });
        }

        if (isServer)
        {
            list.AddRange(new List<string>()
                {
                    "1.2.0_machine" ,
                    "1.2.0_user" ,
                    "1.1.0_machine" ,
                    "1.1.0_user" ,
                    "_dc_stig_v2r1_machine" ,
                    "_dc_stig_v2r1_user" ,
                    "_member_stig_v2r1_machine" ,
                    "_member_stig_v2r1_user" ,
                });
            // Only the server branch reaches this check, and Get already makes is2022 false unless
            // isServer is true.
            if (is2022)
            {
                list.AddRange(new List<string>()
                    {
                        "msft machine" ,
                        "msft dc" ,
                    });
            }
        }
        else
        {
            if (isEnterprice)
            {
                list.AddRange(new List<string>()
                    {
                        "cis machine" ,
                        "cis user" ,
                    });
            }
            list.AddRange(new List<string>()
                {
                    "basic machine" ,
                    "basic user" ,
                    "bsi hd machine" ,
                    "bsi nd user" ,
                    "bsi nd machine" ,
                    "bsi hd user" ,
                    "bsi ne machine" ,
                    "bsi ne user" ,
                    "dod user" ,
                    "dod machine" ,
                    "msft baseline machine" ,
                });
        }
        return list;
    }

    private static string HasSoftware(string os)
    {
        return null;
    }

    /// <summary>
    /// The scanning method for the header.
    /// </summary>
    /// <param name="line">The line where to highlight the header.</param>
    /// <param name="filename">The filename of the text containing the headers.</param>
    /// <returns>A new full header altogether.</returns>
    private static CheckHeader Scan(string line, string filename)
    {
        CheckHeader check = new CheckHeader();
        // Splitting on every comma with no quote handling means a field that contains a comma
        // shifts all later columns by one.
        string[] lineArr = line.Split(",");
        check.FileName = filename;
        // Id is assigned even when column 0 is empty, so it becomes an empty string rather than
        // null, unlike the other properties.
        check.Id = lineArr[0];
        if (!string.IsNullOrEmpty(lineArr[0]))
        {
            check.Id = lineArr[0];
        }
        if (!string.IsNullOrEmpty(lineArr[1]))
        {
            check.Category = lineArr[1];
        }
        if (!string.IsNullOrEmpty(lineArr[2]))
        {
            check.Name = lineArr[2];
        }
        if (!string.IsNullOrEmpty(lineArr[3]))
        {
            check.Method = lineArr[3];
        }
        if (!string.IsNullOrEmpty(lineArr[4]))
        {
            check.MethodArgument = lineArr[4];
        }
        // Columns 0 to 4 are required and columns 5 onward are optional; for example
        // "a,b,c,d,,f,g" has seven columns, so MethodArgument stays null, RegistryPath and
        // RegistryItem are set, and ClassName through Severity stay null.
        if ((lineArr.Length >= 6 && !string.IsNullOrEmpty(lineArr[5])))
        {
            check.RegistryPath = lineArr[5];
        }
        if (lineArr.Length >= 7 && !string.IsNullOrEmpty(lineArr[6]))
        {
            check.RegistryItem = lineArr[6];

        }
        if (lineArr.Length >= 8 && !string.IsNullOrEmpty(lineArr[7]))
        {
            check.ClassName = lineArr[7];
        }
        if (lineArr.Length >= 9 && !string.IsNullOrEmpty(lineArr[8]))
        {
            check.Namespace = lineArr[8];

        }
        if (lineArr.Length >= 10 && !string.IsNullOrEmpty(lineArr[9]))
        {
            check.Property = lineArr[9];
        }
        if (lineArr.Length >= 11 && !string.IsNullOrEmpty(lineArr[10]))
        {
            check.DefaultValue = lineArr[10];
        }
        if (lineArr.Length >= 12 && !string.IsNullOrEmpty(lineArr[11]))
        {
            check.RecommendedValue = lineArr[11];
        }
        if (lineArr.Length >= 13 && !string.IsNullOrEmpty(lineArr[12]))
        {
            check.Operator = lineArr[12];
        }
        if (lineArr.Length >= 14 && !string.IsNullOrEmpty(lineArr[13]))
        {
            check.Severity = lineArr[13];
        }
        return check;
    }
}
