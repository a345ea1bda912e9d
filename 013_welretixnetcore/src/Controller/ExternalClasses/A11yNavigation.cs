/*
 * Two text values, title and description, defaulting to null when omitted.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class A11yNavigation
    {
        public string title { get; set; }
        public string description { get; set; }
    }
}
