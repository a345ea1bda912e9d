/*
 * Two float layout-shift values, each reading 0 when unset.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item31
    {
        public float totalCumulativeLayoutShift { get; set; }
        public float cumulativeLayoutShiftMainFrame { get; set; }
    }
}
