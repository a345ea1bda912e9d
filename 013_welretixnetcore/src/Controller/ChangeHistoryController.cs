/*
 * Collects device change history items and uploads them in batches through the hardware REST
 * client, moving any batch whose upload fails into a second list that is retried on later calls.
 * Callers add items to ChangeHistoryCache and then call SendChangeHistory.
 */
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class ChangeHistoryController 
    {
        public List<DeviceChangeHistoryItem> ChangeHistoryCache { get; set; }
        /// <summary>
        /// Holds items from failed uploads and keeps growing across calls until an upload succeeds
        /// or a failed retry finds more than 20 items.
        /// </summary>
        public List<DeviceChangeHistoryItem> NotSendedChangeHistoryCache { get; set; }
        private readonly ILogger<Object> _logger;

        public ChangeHistoryController(ILogger<object> logger) 
        {
            ChangeHistoryCache = new List<DeviceChangeHistoryItem>();
            NotSendedChangeHistoryCache= new List<DeviceChangeHistoryItem>();
            _logger = logger;
        }


        public async Task SendChangeHistory()
        {
            _logger.LogInformation("SendChangeHistory");

            if (ChangeHistoryCache.Count > 0)
            {
                _logger.LogInformation("ChangeHistoryCache.Count = " + ChangeHistoryCache.Count);
                // On failure the batch is copied into the retry list. The cache is cleared either
                // way, so it never sends the same items twice.
                if(!await GlobalData.hardwareRestClient.InsertDeviceChangeHistory(ChangeHistoryCache))
                {
                    NotSendedChangeHistoryCache.AddRange(ChangeHistoryCache);
                    _logger.LogInformation("NotChangeHistoryCache.Count = " + NotSendedChangeHistoryCache.Count);
                }
                ChangeHistoryCache.Clear();
                _logger.LogInformation("ChangeHistoryCache.Count = " + ChangeHistoryCache.Count);
            }
            // This also runs straight after a failed first send, so one call can try the same
            // batch twice.
            if(NotSendedChangeHistoryCache.Count > 0)
            {
                if (await GlobalData.hardwareRestClient.InsertDeviceChangeHistory(NotSendedChangeHistoryCache))
                 { 
                    NotSendedChangeHistoryCache.Clear();
                    _logger.LogInformation("NotChangeHistoryCache.Count = " + NotSendedChangeHistoryCache.Count);
                }
                else
                {
                    // For example, 15 items that fail are kept for the next call, but 21 items
                    // that fail are all dropped.
                    if (NotSendedChangeHistoryCache.Count > 20)
                    
                        NotSendedChangeHistoryCache.Clear();

                }
          
            }
           
        }
    }
 
}
