/*
 * Holds one URL with its total and wasted byte counts and wasted percentage.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item15
    {
        public float wastedPercent { get; set; }
        public int totalBytes { get; set; }
        public int wastedBytes { get; set; }
        public string url { get; set; }
    }

}
