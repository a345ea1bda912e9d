/*
 * Holds the outcome of a security scan as a text summary plus an incident flag.
 */
namespace welreTix.netcore.Data;

public class LastSecurityScanResult
{
    public string ResultInfo { get; set; }
    public bool ResultIncident { get; set; }
} 
