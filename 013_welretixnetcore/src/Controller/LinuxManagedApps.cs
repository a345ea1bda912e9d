/*
 * Holds a name and version string for one Linux application.
 */
namespace welreTix.netcore.Controller
{
	internal class LinuxManagedApps
	{
		public LinuxManagedApps()
		{
		}

		internal string Name { get; set; }
		internal string Version { get; set; }
	}
}
