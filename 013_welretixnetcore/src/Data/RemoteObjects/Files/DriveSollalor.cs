/*
 * Describes one drive: its name, whether it is selected or allowed, and its free and total
 * capacity as longs.
 */
namespace welreTix.netcore.Data.RemoteObjects.Files
{
    public class DriveSollalor
    {
        public string Driver { get; set; }

        public bool IsSelected { get; set; }

        public long FreeCapacity { get; set; }

        public long Capacity { get; set; }

        public bool IsAllowed { get; set; }
    }
}
