/*
 * Reads, writes and deletes UTF-8 text files for IFileClient. It is rooted in a ServiceSecurity
 * folder under the machine-wide application data directory, which the constructor creates if it is
 * absent. CreateFile and GetFile build their path from a directory the caller passes in.
 * RemoveFile and UpdateFile build theirs under FilePath. The file operations log exceptions at
 * debug level and report them as false or null rather than throwing.
 */
using System;
using System.IO;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;


namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    public class FileWindows : IFileClient
    {
        private readonly ILogger<FileWindows> _logger;
        public string FilePath { get; set; }

        public FileWindows(ILogger<FileWindows> logger)
        {
            _logger = logger;
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity");
            }

            // Ends in a backslash so RemoveFile and UpdateFile can append a subfolder or file name
            // directly.
            FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\";
        }

        public bool CreateFile(string fullPath, string name, string value)
        {
            // The name is joined only when both parts are present; otherwise fullPath alone is the
            // target, e.g. ("C:\data", "key.txt") gives C:\data\key.txt.
            if (!String.IsNullOrEmpty(name) && !String.IsNullOrWhiteSpace(fullPath))
            {
                fullPath = fullPath + "\\" + name;
            }
            // An existing file is deleted first so its contents are fully replaced; if that delete
            // fails, nothing is written and false is returned.
            if (File.Exists(fullPath))
            {
                try { File.Delete(fullPath); }
                catch (Exception ex)
                {
                    _logger.LogDebug("Filewindows DeleteFile Ex" + ex.Message);
                    return false;
                }

            }
            try
            {
                var data = File.Create(fullPath);
                if (data != null)
                {
                    // Written as raw UTF-8 bytes, so GetFile's ReadAllText reads the same text
                    // back.
                    byte[] valueByteArraY = System.Text.Encoding.UTF8.GetBytes(value);
                    data.Write(valueByteArraY, 0, valueByteArraY.Length);
                    data.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Filewindows CreateFile Ex" + ex.Message);
                return false;
            }
        }

        public string GetFile(string subPath, string name)
        {
            try
            {
                // With an empty or whitespace subPath the path stays as it is, so an empty one
                // makes File.Exists report false and null is returned; name alone is never looked
                // up.
                if (!String.IsNullOrEmpty(subPath) && !String.IsNullOrWhiteSpace(subPath))
                {
                    subPath = subPath + "\\" + name;
                }

                if (File.Exists(subPath))
                {
                    return File.ReadAllText(subPath);
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Filewindows CreateFile Ex" + ex.Message);
                return null;
            }
        }

        public bool RemoveFile(string subPath, string name)
        {
            // Unlike CreateFile and GetFile, the path is built under FilePath: subPath "keys" and
            // name "a.txt" give FilePath + "keys\a.txt".
            string filePath = FilePath;
            try
            {
                if (!String.IsNullOrEmpty(subPath) && !String.IsNullOrWhiteSpace(subPath))
                {
                    filePath = filePath + subPath + "\\";
                }

                filePath = filePath + name;

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // A file that was already absent also counts as removed.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Filewindows RemoveFile Ex" + ex.Message);
                return false;
            }

        }

        public bool UpdateFile(string subPath, string name, string value)
        {
            string filePath = FilePath;
            if (!String.IsNullOrEmpty(subPath) && !String.IsNullOrWhiteSpace(subPath))
            {
                filePath = filePath + subPath + "\\";
            }

            filePath = filePath + name;

            // Only an existing file is overwritten; a missing one returns false, so CreateFile
            // must make it first.
            if (File.Exists(filePath))
            {
                try
                {
                    File.WriteAllText(filePath, value);
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogDebug("Filewindows RemoveFile Ex" + ex.Message);
                    return false;
                }
            }
            return false;
        }
    }
}
