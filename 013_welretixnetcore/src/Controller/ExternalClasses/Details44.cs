/*
 * Item29 rows with Heading24 columns; both savings totals are int, so they hold whole numbers
 * only.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details44
    {
        public int overallSavingsBytes { get; set; }
        public Heading24[] headings { get; set; }
        public string type { get; set; }
        public int overallSavingsMs { get; set; }
        public Item29[] items { get; set; }
    }
}
