/*
 * Nested data-only shapes with no logic: Details21 pairs Heading10 column descriptors with Item11
 * rows, and each row can nest a Subitems group of Item12 entries.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details21
    {
        public Heading10[] headings { get; set; }
        /// <summary>
        /// These arrays start as null, not empty, until they are assigned.
        /// </summary>
        public Item11[] items { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Both savings totals are int, so they cannot hold fractional values.
        /// </summary>
        public int overallSavingsBytes { get; set; }
        public int overallSavingsMs { get; set; }
    }

    public class Heading10
    {
        public string label { get; set; }
        public string key { get; set; }
        public Subitemsheading subItemsHeading { get; set; }
        public string valueType { get; set; }
    }

    public class Subitemsheading
    {
        public string valueType { get; set; }
        public string key { get; set; }
    }

    public class Item11
    {
        public int totalBytes { get; set; }
        public string url { get; set; }
        public int wastedBytes { get; set; }
        /// <summary>
        /// Stays null unless assigned, because Subitems is a class.
        /// </summary>
        public Subitems subItems { get; set; }
    }

    public class Subitems
    {
        public string type { get; set; }
        public Item12[] items { get; set; }
    }

    public class Item12
    {
        public Location location { get; set; }
        public string signal { get; set; }
    }

}
