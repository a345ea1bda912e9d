/*
 * Plain data holders: Details24 pairs an array of Heading11 column descriptions with an array of
 * Item14 rows and a type string. Each property stays null or zero until it is set.
 */
namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Details24
    {
        public Heading11[] headings { get; set; }
        public Item14[] items { get; set; }
        public string type { get; set; }
    }

    public class Heading11
    {
        public string text { get; set; }
        public string itemType { get; set; }
        public string key { get; set; }
    }

    public class Item14
    {
        /// <summary>
        /// As an int, transferSize tops out at 2,147,483,647.
        /// </summary>
        public int transferSize { get; set; }
        public string label { get; set; }
        public int requestCount { get; set; }
        public string resourceType { get; set; }
    }

}
