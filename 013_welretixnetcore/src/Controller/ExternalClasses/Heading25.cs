/*
 * Again the Heading15 fields: valueType, key and label, all strings.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Heading25
    {
        public string valueType { get; set; }
        public string key { get; set; }
        public string label { get; set; }
    }
}
