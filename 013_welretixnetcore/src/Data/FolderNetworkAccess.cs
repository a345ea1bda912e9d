/*
 * Network access mode for a folder: None, Free or User, numbered 0 to 2.
 */
namespace welreTix.netcore.Data
{
    public enum FolderNetworkAccess
    {
        None,
        Free,
        User
    }
}
