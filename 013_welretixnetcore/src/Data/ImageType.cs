/*
 * Image kinds on one line: NORMAL 0, USB 1, PARTITION 2, BACKUP 3.
 */
namespace welreTix.netcore.Data
{
    public enum ImageType
    {
        NORMAL, USB, PARTITION, BACKUP
    }
}
