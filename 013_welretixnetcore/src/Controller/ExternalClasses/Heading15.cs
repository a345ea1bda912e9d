/*
 * Column descriptor made of three strings: key, valueType and label.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading15
    {
        public string key { get; set; }
        public string valueType { get; set; }
        public string label { get; set; }
    }
}
