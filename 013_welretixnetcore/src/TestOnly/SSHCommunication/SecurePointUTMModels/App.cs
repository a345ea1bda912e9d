/*
 * Turns one pipe-separated line of command output into an App. The first three fields give the
 * name, an up/down state and a list of flags. A line with fewer than three fields gives null, and
 * any fields after the third are ignored.
 */
using System;
using System.Linq;

namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels
{
    public class App
    {
        public string Name { get; set; }
        public bool? State { get; set; }
        public string[] Flags { get; set; }
        internal static App Transform(ReadOnlyMemory<char> readOnlyMemory)
        {
            // Carriage returns are removed first, so CRLF input parses the same as LF input.
            var vals = readOnlyMemory.ToString().Replace("\r", "").Split('|');
            if (vals.Length > 2)
            {
                return new App()
                {
                    Name = vals[0].ToString().Trim(),
                    State = TransformState(vals[1].Trim()),
                    Flags = TransformFlags(vals[2].Trim()),
                };
            }

            return null;
        }

        /// <summary>
        /// Commas take precedence over semicolons: "a, b;c" gives ["a", "b;c"]. Text with neither
        /// separator becomes a one-element array.
        /// </summary>
        private static string[] TransformFlags(string data)
        {
            if (data.Contains(','))
            {
                return data.Split(',').Select(y => y.Trim()).ToArray();
            }
            else if (data.Contains(";"))
            {
                return data.Split(';').Select(y => y.Trim()).ToArray();
            }
            else
            {
                return new string[] { data };
            }
        }

        /// <summary>
        /// The match ignores case, and any value other than up or down gives null.
        /// </summary>
        private static bool? TransformState(string data)
        {
            switch(data.ToLower())
            {
                case "up": return true;
                case "down": return false;
                default: return null;
            }
        }
    }
}
