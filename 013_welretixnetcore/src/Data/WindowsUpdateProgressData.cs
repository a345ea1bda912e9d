/*
 * Outcome of a Windows Update run; Success starts false.
 */
namespace welreTix.netcore.Data
{
    public class WindowsUpdateProgressData
    {
        public bool Success { get; set; } = false;
        public string WuApiResult { get; set; }
        public string UpdatesToInstall { get; set; }
        public string UpdatesLeft { get; set; }
        public override string ToString()
        {
            // Prints the result, then both update lists, each section separated by a blank line.
            return $"WindowsUpdate Result: {WuApiResult}\n\nUpdates to be installed:\n{UpdatesToInstall}\n\nLeft updates:\n{UpdatesLeft}";
        }
    }
}
