/*
 * Turns multi-line text listing services into ServiceJson records: TransformServices splits it
 * into lines, TransformString tokenises each line, and CheckStatus maps three state columns to a
 * ServiceControllerStatus name. MachineName and StartMode are never filled by this parsing.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
using System;
using System.Collections.Generic;
using System.Linq;
    using System.ServiceProcess;

    public class ServiceJson
    {
        public string MachineName { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string Status { get; set; }
        public string DisplayName { get; set; }
        public int StartMode { get; internal set; }

        public static List<ServiceJson> TransformServices( string data)
        {
            List<ServiceJson> list = new List<ServiceJson>();

            var test1 = data.Split(Environment.NewLine);
            for (int i = 1; i < test1.Length && !string.IsNullOrEmpty(test1[i]); i++)
            {
                var json = TransformString(test1[i]);
                list.Add(json);
            }
            return list;
        }

        private static ServiceJson? TransformString(string data)
        {
            // For "cron.service loaded active running Regular daemon", both names become
            // "cron.service", the status is Running and the type is "Regular daemon"; a line of
            // five or fewer tokens returns null, which the caller still adds to the list.
            var data2 = data.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (data2.Length > 5)
            {
                return new ServiceJson()
                {
                    DisplayName = data2[0],
                    ServiceName = data2[0],
                    Status = CheckStatus(data2[1..4]),
                    ServiceType = String.Join(" ", data2[4..]),
                };
            }
            return null;
        }

        private static string CheckStatus(string[] strings)
        {
            // All three tokens must match case-insensitively; any other combination, such as
            // "inactive", is reported as Stopped.
            if (strings[0].ToLower() == "loaded" && strings[1].ToLower() == "active" && strings[2].ToLower() == "running")
            {
                return ServiceControllerStatus.Running.ToString();
            }
            else
            {
                return ServiceControllerStatus.Stopped.ToString() ;
            }
        }

    }
}
