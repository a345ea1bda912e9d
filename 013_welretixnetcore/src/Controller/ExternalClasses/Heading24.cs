/*
 * Same three strings as Heading15, namely key, label and valueType, in another order.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading24
    {
        public string key { get; set; }
        public string label { get; set; }
        public string valueType { get; set; }
    }
}
