/*
 * Describes one installed hotfix; every value, including the date, is a string.
 */
namespace welreTix.netcore.Data
{
    public class HotFixData
    {
        public string HotFixDescription { get; set; }

        public string HotFixID { get; set; }

        public string HotFixDate { get; set; }
    }
}
