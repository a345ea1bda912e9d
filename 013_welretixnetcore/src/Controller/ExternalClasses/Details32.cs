/*
 * Same shape as Details31 but with Item18 rows and Heading15 columns; both savings totals are int
 * and default to 0.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details32
    {
        public int overallSavingsBytes { get; set; }
        public int overallSavingsMs { get; set; }
        public string type { get; set; }
        public Heading15[] headings { get; set; }
        public Item18[] items { get; set; }
    }
}
