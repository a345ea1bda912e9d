/*
 * Collects graphics adapter data as lists of GraphicModule. GetLinuxModule parses `lspci -k`
 * output into one module per VGA block, gives each module the device ID at the same position in
 * the gpu-manager log, and passes it by name to a vendor hook. GetGraphic is the entry point: on
 * Linux it returns LinuxGraphicUtils.GetLinuxModule, and elsewhere it reads WMI
 * CIM_VideoController rows. There each property has its own try, so a failed read leaves just that
 * field unset.
 */
using System.Management;

using welreTix.netcore.Data;
using welreTix.netcore.Enum;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

public class GraphicModuleHelper
{

    /// <summary>
    /// Converts bytes to GiB by dividing by 1024 cubed, e.g. 2147483648 gives 2.0.
    /// </summary>
    private static double TransformRam(ulong data)
    {
        return data / Math.Pow(1024, 3);
    }

    public static List<GraphicModule> GetLinuxModule()
    {
        List<GraphicModule> groupsOfStrings = new List<GraphicModule>();

        groupsOfStrings = GetBaseComp();

        if (groupsOfStrings != null && groupsOfStrings.Count > 0)
        {
            // Pairing is positional: module i takes the ID from the i-th Vendor/Device Id line.
            // ExpandModules can return null or a list with null entries, hence the checks before
            // each use.
            List<GraphicModule> deviceIds = ExpandModules(ReadFile(), groupsOfStrings.Count);
            for (int i = 0; i < groupsOfStrings.Count; i++)
            {
                if (deviceIds != null && i < deviceIds.Count && deviceIds[i] != null)
                {
                    groupsOfStrings[i].DeviceId = deviceIds[i].DeviceId;
                }

                // Name is not null here because GetBaseComp adds only modules whose Name was set.
                // The match is a lowercase substring test on that name.
                if (groupsOfStrings[i].Name.ToLower().Contains("nvidia"))
                {
                    ExpandAsNvidia(groupsOfStrings[i]);
                }
                else if (groupsOfStrings[i].Name.ToLower().Contains("ati") ||
                         groupsOfStrings[i].Name.ToLower().Contains("radeon"))
                {
                    ExpandAsAti(groupsOfStrings[i]);
                }
            }
            Console.WriteLine("hwmod "+groupsOfStrings.Count);
            return groupsOfStrings;
        }
        return new List<GraphicModule>();
    }


    static void ExpandAsAti(GraphicModule graphicModule)
    {

    }

    static void ExpandAsNvidia(GraphicModule graphicModule)
    {

    }

    /// <summary>
    /// When GetFile gives null or an empty string, the result is an empty array, which makes
    /// ExpandModules return null.
    /// </summary>
    private static string[] ReadFile()
    {
        string result =
            LinuxUtils.GetFile("/var/log/gpu-manager.log");

        return !string.IsNullOrEmpty(result) ? result.Split(Environment.NewLine) : new string[]{};
    }

    /// <summary>
    /// Scans lspci -k output for lines containing both "(rev" and "VGA". Each such line starts a
    /// module, and the do-while then consumes that line and the lines after it until the next
    /// "(rev" line of any device. Returns an empty list when the command gives no output.
    /// </summary>
    private static List<GraphicModule>? GetBaseComp()
    {
        string result =
            LinuxUtils.GetProcessOutput("lspci", "-k");
        Console.WriteLine($"output");
        if (!string.IsNullOrEmpty(result))
        {
            List<GraphicModule> graphicModules = new List<GraphicModule>();

            var output = result.Split(Environment.NewLine);
            for (int i = 0; i < output.Length; i++)
            {
                var line = output[i];
                if (line.Contains("(rev") && line.Contains("VGA"))
                {
                    GraphicModule module = new GraphicModule();

                    do
                    {
                        if (output[i].Contains("(rev"))
                        {
                            // Keeps the text between the first ": " and "(rev", e.g. "01:00.0 VGA
                            // compatible controller: Vendor Model (rev a1)" gives "Vendor Model "
                            // with its trailing space.
                            module.Name = output[i].Split(": ")[1].Split("(rev")[0];
                        }

                        else if (output[i].Contains("Kernel driver in use: "))
                        {
                            // Only the label is removed, so any text before it on the line, such
                            // as indentation, stays in the value.
                            module.InstalledDrivers =
                                output[i]
                                    .Replace("Kernel driver in use: ", "");
                        }

                        else if (output[i].Contains("Device Name: "))
                        {
                            // Appends the text after the label in parentheses to the name taken
                            // from the header line.
                            module.Name = module.Name + " (" +
                                          output[i]
                                              .Replace("Device Name: ", "") +
                                          ")";
                        }

                        Console.WriteLine("second");
                        i++;
                    } while (i < output.Length && !output[i].Contains("(rev"));

                    // Steps back one line so the outer loop's increment lands on the next "(rev"
                    // line instead of skipping it. When the output has ended, this sets i to
                    // Length-1, so the outer loop stops.
                    i--;
                    if (module.Name != null)
                    {
                        graphicModules.Add(module);
                    }
                }
            }
            return graphicModules;
        }

        Console.WriteLine("last");
        return new List<GraphicModule>();
    }

    private static List<GraphicModule> ExpandModules(string[] list, int maxCount)
    {
        // Reads the card count from the "How many cards? " line. Without that line, or with a
        // non-numeric count, the method returns null and GetLinuxModule leaves every DeviceId
        // unset.
        string? countStr = list.FirstOrDefault(y => y.StartsWith("How many cards? "));
        if (countStr != null)
        {
            if (int.TryParse(countStr.Replace("How many cards? ", ""), out int count))
            {
                // Each "Vendor/Device Id: " line becomes a module carrying only DeviceId, in log
                // order.
                List<GraphicModule> result = list.Where(y => y.StartsWith("Vendor/Device Id: "))
                    .Select<string, GraphicModule>(y => new GraphicModule()
                        { DeviceId = y.Replace("Vendor/Device Id: ", "") }).ToList();
                // When the log reports more cards than ID lines, null entries are appended, e.g. a
                // count of 2 with one ID line gives [module, null].
                if (count > result.Count)
                {
                    for (int i = 0; i < count - result.Count; i++)
                    {
                        result.Add(null);
                    }
                }
                if(result.Count<maxCount)
                {
                    for (int i = 0; i < count - result.Count; i++)
                    {
                        result.Add(null);
                    }
                }
                return result;
            }
        }
        return null;
    }

    public static List<GraphicModule> GetGraphic()
    {
        List<GraphicModule> groupsOfStrings = new List<GraphicModule>();
        // On Linux the WMI query is skipped and the result of LinuxGraphicUtils.GetLinuxModule is
        // returned as is.
        if (GlobalData.CurrentOS == OSType.Linux)
        {
            return welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.LinuxGraphicUtils.GetLinuxModule();
        }
        try
        {
            using (ManagementObjectSearcher searcher =
                   new ManagementObjectSearcher("SELECT * FROM CIM_VideoController"))
            {
                using (ManagementObjectCollection videocards = searcher.Get())
                {
                    foreach (ManagementBaseObject videocard in videocards)
                    {
                        try
                        {
                            GraphicModule graphicModule = new GraphicModule();
                            try
                            {
                                object data = videocard.GetPropertyValue("AdapterRAM");
                                if (data != null)
                                {
                                    // AdapterRAM is cast to uint before conversion; if the cast
                                    // throws, the empty catch leaves AdapterRam unset.
                                    graphicModule.AdapterRam = TransformRam((uint)data);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                graphicModule.InstalledDrivers =
                                    (string)videocard.GetPropertyValue("InstalledDisplayDrivers") ?? string.Empty;
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                object data = videocard.GetPropertyValue("DriverDate");
                                if (data != null)
                                {
                                    try
                                    {
                                        // Only the first eight characters of the WMI datetime
                                        // string, its year, month and day digits, are parsed as
                                        // yyyyMMdd. A parse failure leaves DriverLastUpdateTime
                                        // unset.
                                        graphicModule.DriverLastUpdateTime = DateTime.ParseExact(
                                            new string(((string)data).Take(8).ToArray<char>()), "yyyyMMdd",
                                            new System.Globalization.CultureInfo("de-de"));
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                // A null property becomes string.Empty, so each string field read
                                // this way is non-null after a successful read.
                                graphicModule.Name = (string)videocard.GetPropertyValue("Description") ?? string.Empty;
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                graphicModule.DeviceId = (string)videocard.GetPropertyValue("PNPDeviceID") ?? string.Empty;
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                graphicModule.DriverVersion = (string)videocard.GetPropertyValue("DriverVersion") ?? string.Empty;
                            }
                            catch (Exception)
                            {
                            }

                            groupsOfStrings.Add(graphicModule);
                        }
                        catch (Exception e)
                        {
                            // A failure outside the per-property guards drops only this card and
                            // is logged; the loop goes on to the next card.
                            GlobalData.logger.Error("GetGraphic inner: " + e);
                        }
                    }
                }
            }

            return groupsOfStrings;
        }
        catch (Exception e)
        {
            // Query failures are logged, and the cards gathered before the failure are returned,
            // so callers get a possibly partial list rather than an exception.
            GlobalData.logger.Error("GetGraphic outer: " + e);
            return groupsOfStrings;
        }
    }
}
