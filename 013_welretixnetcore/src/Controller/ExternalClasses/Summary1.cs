/*
 * Two int totals, wastedBytes and wastedMs, each 0 when unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Summary1
    {
        public int wastedBytes { get; set; }
        public int wastedMs { get; set; }
    }
}
