/*
 * Parses a tab-separated service list file into Wrapper records, each holding a service name, port
 * number, protocol type and optional ratio. Transform reads every line, skips lines starting with
 * '#', and splits the rest into fields. A missing file throws, while a read failure is logged and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.ServiceModule
{
    public class Wrapper
    {
        public string Name { get; set; }
        public ushort Port { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Stays 0 unless the line has a third field that passes the checks in Transform.
        /// </summary>
        public double Ratio { get; set; }


        public static List<Wrapper> Transform(string filename)
        {
            if (File.Exists(filename))
            {
                List<Wrapper> ServiceNames = new List<Wrapper>();
                string[] names = null;

                try
                {
                    // The whole file is read up front, so a read error ends the call before any
                    // line is parsed.
                    names = File.ReadAllLines(filename);
                }
                catch (System.Exception e)
                {
                    GlobalData.logger.LogError("Port transform ex:" + e.Message);
                    return null;
                }

                for (int i = 0; i < names.Length; i++)
                {
                    Wrapper serviceName = new Wrapper();

                    if (!string.IsNullOrEmpty(names[i]) || !string.IsNullOrWhiteSpace(names[i]))
                    {
                        if (names[i][0] != '#')
                        {
                            // The fields are name, then port and protocol joined by '/', then an
                            // optional ratio; for example "http\t80/tcp\t0.48" gives Name "http",
                            // Port 80, Type "tcp" and Ratio 0.48.
                            var splitter = names[i].Split('\t');


                            if (splitter.Length > 1)
                            {
                                double ratio = 0.0f;

                                serviceName.Name = splitter[0];
                                var portResult = splitter[1].Split('/');

                                if (portResult.Length > 1)
                                {

                                    // A non-numeric port, or one above 65535 such as "70000",
                                    // fails the parse and the whole line is dropped.
                                    if (UInt16.TryParse(portResult[0], out ushort num))
                                    {
                                        serviceName.Port = num;
                                        serviceName.Type = portResult[1];


                                        // The "0." check admits values written like "0.25"; a
                                        // field such as "1" or ".25" leaves Ratio at 0.
                                        if (splitter.Length > 2 && splitter[2].Contains("0.") && Double.TryParse(splitter[2], NumberStyles.Float, CultureInfo.InvariantCulture, out ratio))
                                        {
                                            serviceName.Ratio = ratio;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }

                            }


                            ServiceNames.Add(serviceName);
                        }
                    }

                }
                return ServiceNames;
            }

            // A missing file throws rather than returning null, so callers must handle both
            // outcomes.
            throw new Exception("not exist");
        }
    }
}
