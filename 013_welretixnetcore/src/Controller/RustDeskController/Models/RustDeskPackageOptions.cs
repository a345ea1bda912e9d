/*
 * Settings for the package manager: InstallRoot holds the state subfolder and the marker file, and
 * TempSubFolder is placed under the system temp path.
 */
using System.ComponentModel.DataAnnotations;

namespace welreTix.netcore.Controller.RustDeskController.Models
{
    public sealed class RustDeskPackageOptions
    {
        [Required]
        public string InstallRoot { get; init; } = null!;

        [Required]
        public string StateFilePath { get; init; } = null!;

        public string ExtractedMarkerFileName { get; init; } = ".extracted";
        public string TempSubFolder { get; init; } = "rustdesk-workflow";
    }
}
