/*
 * Column descriptor like Heading13 plus a Subitemsheading2 holding its own key and itemType;
 * granularity defaults to 0.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading16
    {
        public Subitemsheading2 subItemsHeading { get; set; }
        public string key { get; set; }
        public string text { get; set; }
        public string itemType { get; set; }
        public int granularity { get; set; }
    }
}
