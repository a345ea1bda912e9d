/*
 * Table-like block: Item17 rows, Heading14 columns, a type string, and two int savings totals that
 * read 0 when unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details31
    {
        public Item17[] items { get; set; }
        public int overallSavingsBytes { get; set; }
        public int overallSavingsMs { get; set; }
        public Heading14[] headings { get; set; }
        public string type { get; set; }
    }
}
