using System.IO;
using System.IO.Compression;

namespace welreTix.netcore.Controller.DownloadPackageController.Helper
{
    /// <summary>
    /// Provides methods for extracting the contents of ZIP archives to specified directories.
    /// </summary>
    /// <remarks>The target directory is created if it does not exist, and existing files in it are
    /// overwritten by the extracted entries.</remarks>
    public sealed class ZipExtractor
    {
        /// <summary>
        /// Entries overwrite existing files of the same name; files already in installRoot that are
        /// not in the archive are kept.
        /// </summary>
        public void ExtractZip(string zipPath, string installRoot)
        {
            if(!Directory.Exists(installRoot))
            {
                Directory.CreateDirectory(installRoot);
            }

            ZipFile.ExtractToDirectory(zipPath, installRoot, overwriteFiles: true);
        }

    }
}
