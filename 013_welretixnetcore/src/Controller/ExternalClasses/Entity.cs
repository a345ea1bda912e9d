/*
 * Three strings, url, type and text, each staying null when unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Entity
    {
        public string url { get; set; }
        public string type { get; set; }
        public string text { get; set; }
    }
}
