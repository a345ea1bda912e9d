namespace welreTix.netcore.Data
{
    /// <summary>
    /// Folders used by the ISO creator tool. ISOCreatorBaseFolder holds the .tar.gz image sources
    /// and the tools for changing Boot.wim. ISOCreatorOutputFolder holds the finished Boot.wim and
    /// recovery image.
    /// </summary>
    public enum DefaultImageFilesFolderType
    {
        /// <summary>
        /// Base Folder des Tool ISO Creator entält die *tar.gz Datein für die Image Erstellung, sowie Tools um die Boot.wim zu manupliren
        /// Hier sind auch die Backupsdek.json zu finden, wenn keine andere Datei angegeben wird.
        /// </summary>
        ISOCreatorBaseFolder,

        /// <summary>
        /// Output Folder des Tool ISO Creator, hier sind die Backups Boot.wim wie die X-Recovery.img zu finden.
        /// </summary>
        ISOCreatorOutputFolder
        
    }
}
