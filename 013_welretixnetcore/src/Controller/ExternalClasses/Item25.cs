/*
 * Row with a url plus int duration and startTime, whole numbers only.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item25
    {
        public int duration { get; set; }
        public int startTime { get; set; }
        public string url { get; set; }
    }
}
