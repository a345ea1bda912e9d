/*
 * Item23 rows with Heading19 columns and a single int millisecond total, with no byte total.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details37
    {
        public Item23[] items { get; set; }
        public string type { get; set; }
        public Heading19[] headings { get; set; }
        public int overallSavingsMs { get; set; }
    }
}
