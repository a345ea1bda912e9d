/*
 * Holds a single title string, which stays null until assigned.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class BestPracticesGeneral
    {
        public string title { get; set; }
    }
}
