/*
 * Holds the last update, last run and state that BasicInfo reads from clamav_ keys.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class ClamAV
{
    public DateTime? LastUpdate { get; set; }
    public DateTime? LastRun { get; set; }
    public string? CurrentState { get; set; }
}
