/*
 * Collects an error message and the times of connection stages, and ToString renders the whole
 * object as JSON through Newtonsoft.
 */
using Newtonsoft.Json;
using System;

namespace welreTix.netcore.Data
{
    public class ErrorVisitor
    {
        public string ErrorMessage { get; set; }
        public DateTime? _StartHubTime { get; set; }
        public DateTime? _EndHubTime { get; set; }
        public DateTime? _StartGatheringTime { get; set; }
        /// <summary>
        /// A public field with two nullable slots, created empty for each instance; Newtonsoft
        /// serializes public fields, so it appears in ToString output.
        /// </summary>
        public DateTime?[] _DataChannelCloseTime = new DateTime?[2];
        public DateTime? _StartConnectionTime { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
