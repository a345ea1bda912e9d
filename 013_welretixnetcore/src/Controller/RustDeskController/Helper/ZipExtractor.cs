/*
 * Unpacks a zip into a folder, creating the folder first and overwriting files with the same
 * relative path; other existing files stay.
 */
using System.IO;
using System.IO.Compression;

namespace welreTix.netcore.Controller.RustDeskController.Helper
{
    public sealed class ZipExtractor
    {
        public void ExtractZip(string zipPath, string installRoot)
        {
            if (!Directory.Exists(installRoot))
                Directory.CreateDirectory(installRoot);

            ZipFile.ExtractToDirectory(zipPath, installRoot, overwriteFiles: true);
        }
    }
}
