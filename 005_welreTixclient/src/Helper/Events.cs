/*
 * Static event hub for gateway start and end signals. CreateGatewayRoom turns a JSON payload into
 * an AssigmentGateway and passes it to CreateGatewayHandle subscribers, and EndGateway notifies
 * EndGatewayHandle subscribers.
 */
using Newtonsoft.Json;

using System;

using welreTix.client.Models.RemoteModel;

namespace welreTix.client.Helper
{
    public static class Events
    {
        #region - - - - Events - - - -

        /// <summary>
        /// Subscribers receive the deserialized gateway as the sender argument; the event args are
        /// null.
        /// </summary>
        public static event EventHandler CreateGatewayHandle;
        public static event EventHandler EndGatewayHandle;

        #endregion

        #region - - - - Methodes - - - -

        public static void EndGateway()
        {
            EndGatewayHandle?.Invoke(null, null);
        }

        internal static void CreateGatewayRoom(string data)
        {
            if (data != null)
            {
                AssigmentGateway gateway = null;
                try
                {
                    // Malformed JSON is swallowed, which leaves gateway null so that no event is
                    // raised.
                    gateway = JsonConvert.DeserializeObject<AssigmentGateway>(data);
                }
                catch
                {
                    // ignored
                }
                if (gateway != null)
                {
                    CreateGatewayHandle?.Invoke(gateway, null);
                }
            }
        }

        #endregion
    }
}
