/*
 * Row of ten request fields: strings, an int statusCode, int sizes, and a finished flag that
 * defaults to false.
 */
using System.Web;

namespace welreTix.netcore.Controller.ExternalClasses
{
    public class Item22
    {
        public int statusCode { get; set; }
        /// <summary>
        /// startTime and endTime are float, unlike the int sizes, so fractional values are kept.
        /// </summary>
        public float startTime { get; set; }
        public string url { get; set; }
        public string protocol { get; set; }
        public string resourceType { get; set; }
        public string mimeType { get; set; }
        public bool finished { get; set; }
        public int resourceSize { get; set; }
        public float endTime { get; set; }
        public int transferSize { get; set; }
    }
}
