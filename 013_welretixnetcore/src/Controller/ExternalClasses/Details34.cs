/*
 * Item19 rows under Heading16 columns, plus a Summary1 totals object; arrays are null until set.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details34
    {
        public Summary1 summary { get; set; }
        public string type { get; set; }
        public Heading16[] headings { get; set; }
        public Item19[] items { get; set; }
    }
}
