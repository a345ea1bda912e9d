/*
 * Plain data holder for a command, an optional timeout, an answer string and a closed flag.
 */
using System;

namespace welreTix.netcore.TestOnly
{
    public class SSHRequest
    {
        public string Command { get; set; }
        public TimeSpan? TimeOut { get; set; }
        public string HasAnswer { get; set; }
        public bool IsClosed { get; set; }
    }
}
