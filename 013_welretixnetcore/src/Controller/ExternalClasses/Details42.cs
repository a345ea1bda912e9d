/*
 * Item27 rows under Heading23 columns; each row pairs a statistic with a node.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details42
    {
        public Heading23[] headings { get; set; }
        public Item27[] items { get; set; }
        public string type { get; set; }
    }
}
