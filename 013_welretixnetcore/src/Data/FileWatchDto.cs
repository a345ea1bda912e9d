/*
 * What to watch for one file on a device: changes, deletion, and size beyond MaxFileSize in
 * SizeUnit, plus search strings that IsRegex flags as regular expressions.
 */
using System;

namespace welreTix.netcore.Data
{

    public class FileWatchDto
    {
        public Guid FileWatchId { get; set; }
        public Guid DeviceId { get; set; }
        public string FileFolderPath { get; set; } 
        public string FileName { get; set; }
        public bool WatchForChanges { get; set; } 
        public bool WatchForDeleted { get; set; } 
        public bool WatchForSize { get; set; }
        public FileSizeUnit SizeUnit { get; set; }
        public int MaxFileSize { get; set; } 
        public string SearchStrings { get; set;}
        public bool IsRegex { get; set; }
        public bool SendWatchedFile { get; set; } 
    }
}
