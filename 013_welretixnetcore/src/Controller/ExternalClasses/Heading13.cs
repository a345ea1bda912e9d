/*
 * Column descriptor with key, text and itemType strings; granularity is int, so it reads 0 when
 * unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading13
    {
        public string itemType { get; set; }
        public string key { get; set; }
        public string text { get; set; }
        public int granularity { get; set; }
    }
}
