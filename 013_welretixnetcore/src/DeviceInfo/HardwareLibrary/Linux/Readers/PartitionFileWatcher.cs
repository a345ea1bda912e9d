/*
 * Declares an empty class, PartitionFileWatcher, with no members.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    class PartitionFileWatcher
    {

    }
}
