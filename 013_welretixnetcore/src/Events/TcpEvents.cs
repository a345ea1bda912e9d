/*
 * Static events that signal session and gateway lifecycle changes to subscribers. The public
 * methods pass a session number or raw string as the sender argument. The internal gateway-room
 * methods first deserialize the string as JSON into an AssignGateway, and raise their event with
 * that object as sender only when parsing yields a non-null result. Event args are always null, so
 * handlers read any payload by casting sender.
 */
using welreTix.netcore.Data.RemoteObjects;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;

namespace welreTix.netcore.Events
{
    public static class TcpEvents
    {
        public static event EventHandler CreatedGatewayRoomHandle;
        public static event EventHandler RejectAGatewayHandle;
        public static event EventHandler CreateGatewayHandle;
        public static event EventHandler EndSessionHandle;
        public static event EventHandler EndGatewayHandle;
        public static event EventHandler ChangedSessionHandle;


        public static void ChangedSession(int desktopSession)
        {
            // The int is boxed into the sender parameter, and handlers must unbox it as an int.
            ChangedSessionHandle?.Invoke(desktopSession, null);

        }
        public static void EndGateway(string data)
        {
            EndGatewayHandle?.Invoke(data, null);
        }
        public static void EndSessionEx()
        {
            EndSessionHandle?.Invoke(null, null);
        }

        internal static void CreatedGatewayRoom(string data)
        {
            if (data != null)
            {
                AssignGateway gateway = null;
                // Malformed JSON is swallowed and leaves gateway null, so nothing is raised; a
                // JSON literal null also deserializes to null.
                try
                {
                    gateway = JsonConvert.DeserializeObject<AssignGateway>(data);

                }
                catch
                {
                }
                if (gateway != null)
                {
                    CreatedGatewayRoomHandle?.Invoke(gateway, null);
                }
            }
        }

        internal static void RejectAGateway(string data)
        {
            if (data != null)
            {
                // Only the presence of data is checked; its content is neither parsed nor
                // forwarded.
                GlobalData.logger.LogDebug("Reject a Gateway Room ");
                RejectAGatewayHandle?.Invoke(null, null);
            }
        }

        internal static void CreateGatewayRoom(string data)
        {
            if (data != null)
            {
                AssignGateway gateway = null;
                try
                {
                    gateway = JsonConvert.DeserializeObject<AssignGateway>(data);

                }
                catch
                {
                }
                if (gateway != null)
                {
                    CreateGatewayHandle?.Invoke(gateway, null);
                }
            }
        }
    }
}
