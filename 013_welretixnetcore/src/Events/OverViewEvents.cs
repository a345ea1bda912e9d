/*
 * Static notification hub: internal callers raise one of three events, and each subscribed handler
 * is invoked synchronously with a null sender and null event args, so handlers get no data from
 * the call.
 */
using welreTix.netcore;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Events;
using welreTix.netcore.Data.RemoteObjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace welreTix.netcore.Events
{
    public class OverViewEvents
    {
        /// <summary>
        /// Because these events are static, each subscriber's target stays reachable until it
        /// unsubscribes.
        /// </summary>
        public static event EventHandler RemoveDeviceFromDeviceListHandle;
        public static event EventHandler AddOrRemoveAsGatewayHandle;
        public static event EventHandler AddOrRemoveServiceWatcherHandle;

        internal static void RemoveDeviceFromDeviceList()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            RemoveDeviceFromDeviceListHandle?.Invoke(null, null);
        }

        internal static void AddOrRemoveServiceWatcher(bool v)
        {
            AddOrRemoveServiceWatcherHandle?.Invoke(null, null);
        }

        internal static void AddOrRemoveAsGateway(bool changeGateway)
        {
            AddOrRemoveAsGatewayHandle?.Invoke(null, null);
        }
    }
}
