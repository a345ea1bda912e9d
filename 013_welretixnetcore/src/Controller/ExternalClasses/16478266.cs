/*
 * Data-only shapes: Details22 holds an Item13 array, a type string and an integer scale.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details22
    {
        public Item13[] items { get; set; }
        public string type { get; set; }
        public int scale { get; set; }
    }

    public class Item13
    {
        public int timing { get; set; }
        public string data { get; set; }
        /// <summary>
        /// Declared long, so values past the int range fit.
        /// </summary>
        public long timestamp { get; set; }
    }
}
