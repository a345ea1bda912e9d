/*
 * Column descriptor of strings valueType, label and key, the same fields as Heading15.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading19
    {
        public string valueType { get; set; }
        public string label { get; set; }
        public string key { get; set; }
    }
}
