/*
 * One int wastedBytes total; unlike Summary1 it has no milliseconds.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Summary2
    {
        public int wastedBytes { get; set; }
    }
}
