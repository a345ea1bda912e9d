/*
 * Groups connection strings, an ISO name, raw password bytes and a list of IP strings for one
 * request.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class OcrEndData
    {
        /// <summary>
        /// Starts false and nothing in this class sets it, so IsTest returns false for every
        /// instance.
        /// </summary>
        private bool _istest = false;
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Options { get; set; }
        public string Iso { get; set; }
        public byte[] Pwd { get; set; }
        public List<string> IpData { get; set; }
        public bool IsTest()
        {
            return _istest;
        }
    }
}
