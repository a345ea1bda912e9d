using System.ComponentModel.DataAnnotations;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.DownloadPackageController.Models
{
    /// <summary>
    /// Constructor parameters are PascalCase and match the properties, so "this." is needed to tell
    /// the two apart.
    /// </summary>
    public sealed class DownloadPackageOptions
    {
        /// <summary>
        /// The Destination folder to download package
        /// </summary>
        [Required]
        public string InstallRoot { get; set; }

        /// <summary>
        /// Whole path to state file
        /// </summary>
        [Required]
        public string StateFilePath { get; init; }

        /// <summary>
        /// The extracted marker file name
        /// </summary>
        public string ExtractedMarkerFileName { get; init; } = ".extracted";

        /// <summary>
        /// The folder name where temporary files are stored
        /// </summary>
        public string TempSubFolder { get; set; }

        /// <summary>
        /// Defines the type of package download operation to perform.
        /// </summary>
        public AgentPackageType DownloadType { get; init; }

        /// <summary>
        /// Initializes a new instance of <see cref="DownloadPackageOptions"/>.
        /// </summary>
        /// <param name="InstallRoot">Required installation root directory where the package will be extracted or downloaded. Used by the file downloader and ZIP extractor.</param>
        /// <param name="StateFilePath">Required absolute path to the state file which tracks download/extraction progress and metadata (e.g. version, completion flag).</param>
        /// <param name="DownloadType">Specifies whether the package update check/download should occur at system startup or during a scheduled periodic check.</param>
        /// <param name="TempSubFolder">Optional temporary subfolder name used inside the installation root while downloading, validating and extracting the package. Defaults to "temp".</param>
        public DownloadPackageOptions(string InstallRoot, string StateFilePath, AgentPackageType DownloadType, string TempSubFolder = "temp")
        {
            this.InstallRoot = InstallRoot;
            this.StateFilePath = StateFilePath;
            // With no value given, this defaults to "temp".
            this.TempSubFolder = TempSubFolder;
            this.DownloadType = DownloadType;
        }
    }
}
