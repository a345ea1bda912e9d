/*
 * Holds a single integer page speed score.
 */
namespace welreTix.netcore.Data;

public class PageSpeedInfo
{
    public int MainSpeedScore { get; set; }
}
