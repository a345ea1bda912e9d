/*
 * Flat record of timing and layout-shift figures held in three numeric widths, with many names
 * paired so that an observed value has a matching Ts field. Every property is independent, and
 * nothing here converts between a value and its Ts counterpart.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item28
    {
        public int observedNavigationStart { get; set; }
        /// <summary>
        /// The Ts fields are long because a 32-bit int stops at 2,147,483,647; a value such as
        /// 3,000,000,000 fits only in long, while every int field here shares the int limit.
        /// </summary>
        public long observedFirstContentfulPaintAllFramesTs { get; set; }
        public int interactive { get; set; }
        public long observedFirstContentfulPaintTs { get; set; }
        public long observedSpeedIndexTs { get; set; }
        public int firstMeaningfulPaint { get; set; }
        public int observedLoad { get; set; }
        public int observedFirstMeaningfulPaint { get; set; }
        public int observedSpeedIndex { get; set; }
        /// <summary>
        /// Layout-shift figures are float, so fractional values such as 0.05 are kept rather than
        /// truncated to 0.
        /// </summary>
        public float observedCumulativeLayoutShiftMainFrame { get; set; }
        public long observedLargestContentfulPaintTs { get; set; }
        public long observedTraceEndTs { get; set; }
        public int firstContentfulPaint { get; set; }
        public long observedFirstMeaningfulPaintTs { get; set; }
        public float observedCumulativeLayoutShift { get; set; }
        public int speedIndex { get; set; }
        public int observedFirstContentfulPaint { get; set; }
        public int totalBlockingTime { get; set; }
        public int maxPotentialFID { get; set; }
        public int observedFirstPaint { get; set; }
        public long observedTimeOriginTs { get; set; }
        public int observedLargestContentfulPaint { get; set; }
        public long observedFirstPaintTs { get; set; }
        public int observedLastVisualChange { get; set; }
        public long observedNavigationStartTs { get; set; }
        public float cumulativeLayoutShift { get; set; }
        public long observedDomContentLoadedTs { get; set; }
        public int observedTraceEnd { get; set; }
        public int observedTimeOrigin { get; set; }
        public float cumulativeLayoutShiftMainFrame { get; set; }
        public long observedFirstVisualChangeTs { get; set; }
        public int observedFirstContentfulPaintAllFrames { get; set; }
        public float totalCumulativeLayoutShift { get; set; }
        public long observedLastVisualChangeTs { get; set; }
        public long observedLoadTs { get; set; }
        public int largestContentfulPaint { get; set; }
        public int observedLargestContentfulPaintAllFrames { get; set; }
        public long observedLargestContentfulPaintAllFramesTs { get; set; }
        public int observedDomContentLoaded { get; set; }
        public float observedTotalCumulativeLayoutShift { get; set; }
        public int observedFirstVisualChange { get; set; }
        /// <summary>
        /// lcpInvalidated defaults to false when never set, so false alone does not show that the
        /// value was supplied.
        /// </summary>
        public bool lcpInvalidated { get; set; }
    }
}
