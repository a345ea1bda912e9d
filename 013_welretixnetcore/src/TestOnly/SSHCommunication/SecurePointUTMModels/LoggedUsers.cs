/*
 * Parses one logged-in-user row of '|' separated fields into a LoggedUsers record.
 */
using System;
using System.Linq;

namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels
{
    public class LoggedUsers
    {
        public string? Name { get; set; }

        public string? Ip { get; set;}
        public string? ServiceName { get; set; }
        public DateTime? FromTime { get; set; }
        /// <summary>
        /// Needs at least three fields: service, then name, then either IP and start time when
        /// there are four or more fields, or just the start time when there are three; e.g. "a|b|c"
        /// sets no Ip and tries c as the time. An unparsable time leaves FromTime null, and rows
        /// without '|' or with fewer fields give null.
        /// </summary>
        internal static LoggedUsers? Transform(ReadOnlyMemory<char> readOnlyMemory)
        {
            if(readOnlyMemory.Span.Contains('|'))
            {
                var mems = readOnlyMemory.ToString().Split(@"|").ToArray();
                if(mems.Length > 2)
                {
                    var log = new LoggedUsers();
                    log.ServiceName = mems[0].ToString().Trim();
                    log.Name = mems[1].ToString().Trim();
                    if (mems.Length > 3) 
                    { 
                        log.Ip = mems[2].ToString().Trim();
                        if(DateTime.TryParse(mems[3].ToString().Trim(), out var dat))
                        {
                            log.FromTime = dat;
                        }
                    }
                    else
                    {
                        if (DateTime.TryParse(mems[2].ToString().Trim(), out var dat))
                        {
                            log.FromTime = dat;
                        }
                    }
                    return log;
                }
                return null;
            }
            return null;
        }
    }

}
