/*
 * Wraps one Performance object; the property stays null until assigned.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Categories
    {
        public Performance performance { get; set; }
    }
}
