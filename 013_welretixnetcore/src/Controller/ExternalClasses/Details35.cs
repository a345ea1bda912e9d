/*
 * Item21 rows, Heading17 columns, and a Summary2 that holds only a byte total.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details35
    {
        public string type { get; set; }
        public Summary2 summary { get; set; }
        public Item21[] items { get; set; }
        public Heading17[] headings { get; set; }
    }
}
