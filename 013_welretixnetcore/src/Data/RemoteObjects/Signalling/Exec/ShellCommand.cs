/*
 * Describes a command by its id, an integer type, the command text and a list of option strings.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.Exec
{
    public class ShellCommand
    {
        public Guid Id { get; set; }

        public int Type { get; set; }

        public string Command { get; set; }

        public List<string> Options { get; set; }
    }
}
