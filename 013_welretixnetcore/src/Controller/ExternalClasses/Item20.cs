/*
 * Row with a url and three int measures; each reads 0 if never set.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item20
    {
        public string url { get; set; }
        public int blockingTime { get; set; }
        public int mainThreadTime { get; set; }
        public int transferSize { get; set; }
    }
}
