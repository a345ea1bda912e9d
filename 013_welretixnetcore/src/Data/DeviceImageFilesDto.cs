/*
 * Describes image files and image folders known to a device. A file records its name, path,
 * extension, hash, whether it boots and whether it is the default. Its image kind and the driver
 * and user backup kinds are nullable, so each can stay unset. A folder records its path, default
 * type and network access, and it may refer to a user by name and an optional reference id.
 */
using System;
using welreTix.netcore.Data;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class DeviceImageFilesDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FileExtention { get; set; }
        public bool Bootable { get; set; }
        public string FileHash { get; set; }
        public bool IsDefault { get; set; }
        public ImageType? ImageType { get; set; }
        public BackupType? DriverBackup { get; set; }
        public BackupType? UserBackup { get; set; }
        /// <summary>
        /// Left out of System.Text.Json output, so Size is only available inside the process that
        /// fills it.
        /// </summary>
        [JsonIgnore]
        public long Size { get; set; }
    }

    public class DeviceImageFilesFolderDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string FolderName { get; set; }
        public string FolderPath { get; set; }
        public bool IsDefault { get; set; }
        public DefaultImageFilesFolderType? Type { get; set; }

        public FolderNetworkAccess NetworkAccess { get; set; }
        public string UserName { get; set; }
        public Guid? UserReferenceId { get; set; }
    }
}
