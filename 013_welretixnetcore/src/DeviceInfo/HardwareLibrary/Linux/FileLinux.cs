/*
 * Writes and reads text files on Linux by joining a folder and a file name with "/". The two write
 * methods report failure as false instead of throwing, and reads are handed to LinuxUtils.GetFile.
 */
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.IO.Ports;
using System.Management;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class FileLinux : IFileClient
    {

        private readonly ILogger<FileLinux> _logger;

        public string FilePath { get; set; }

        public FileLinux(ILogger<FileLinux> logger)
        {
            _logger = logger;
        }
        public bool CreateFile(string subPath, string name, string value)
        {
            try
            {
                // Unlike UpdateFile, an empty subPath is not replaced by the service folder, so
                // the path becomes "/" followed by the name.
                System.IO.File.WriteAllText(subPath + "/" + name, value);
                return true;
            }catch(Exception e)
            {
                // Any exception from the write, such as a missing folder or denied access, is
                // reported only as false.
                return false;
            }
        }

        public string GetFile(string subPath, string name)
        {
            return LinuxUtils.GetFile(subPath + "/" + name);

        }

        public bool RemoveFile(string subPath, string name)
        {
            return false;
        }

        public bool UpdateFile(string subPath, string name, string value)
        {
            try
            {
                // Same write as CreateFile, so a missing file is created. As in FileWindows, an
                // empty subPath is the service folder.
                System.IO.File.WriteAllText((string.IsNullOrWhiteSpace(subPath) ? GlobalData.ServiceFolder : subPath) + "/" + name, value);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
