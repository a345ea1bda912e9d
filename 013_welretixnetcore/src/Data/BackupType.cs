/*
 * Backup target kinds; NoBackup is value 2, while the zero default is Local.
 */
namespace welreTix.netcore.Data
{
    public enum BackupType
    {
        Local,
        Network,
        NoBackup
    }
}
