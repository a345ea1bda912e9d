/*
 * Exits at once, reporting code 42 to its caller.
 */
using System;

namespace welreTix.adminconsole
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // Applied when void Main returns.
            Environment.ExitCode = 42;
        }
    }
}
