/*
 * Item30 rows with Heading25 columns; unlike Details44, overallSavingsBytes is a float so
 * fractional byte totals fit, while overallSavingsMs stays int.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details45
    {
        public Heading25[] headings { get; set; }
        public Item30[] items { get; set; }
        public string type { get; set; }
        public int overallSavingsMs { get; set; }
        public float overallSavingsBytes { get; set; }
    }
}
