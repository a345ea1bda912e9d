/*
 * Carries a version string and a flag that marks the file as recovery.
 */
namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    public class FileDto
    {
        public bool IsRecovery { get; set; }

        public string Version { get; set; }
    }
}
