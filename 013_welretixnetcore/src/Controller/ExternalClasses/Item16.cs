/*
 * Group key, its label, and a float duration so fractional values fit.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item16
    {
        public string group { get; set; }
        public string groupLabel { get; set; }
        public float duration { get; set; }
    }
}
