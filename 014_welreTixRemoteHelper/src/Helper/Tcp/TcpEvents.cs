using welreTix.RemoteHelper.Classes.SignalClasses;
using Newtonsoft.Json;
using System;

namespace welreTix.RemoteHelper.Helper.Tcp
{
    /// <summary>
    /// Raises the events of the local TCP channel (TcpMethods.TcpListener) to the session.
    /// </summary>
    public static class TcpEvents
    {
        public static event EventHandler CreatedGatewayRoomHandle;
        public static event EventHandler RejectAGatewayHandle;
        public static event EventHandler CreateGatewayHandle;
        public static event EventHandler EndSessionHandle;
        public static event EventHandler EndGatewayHandle;
        public static event EventHandler EndBackGroundSessionHandle;

        public static void EndGateway(string data)
        {
            EndGatewayHandle?.Invoke(data, null);
        }

        public static void EndSessionEx()
        {
            EndSessionHandle?.Invoke(null, null);
        }

        public static void EndBackGroundSession()
        {
            EndBackGroundSessionHandle?.Invoke(null, null);
        }

        internal static void CreatedGatewayRoom(string data)
        {
            AssignGateway gateway = GetGateway(data);
            if (gateway != null)
            {
                CreatedGatewayRoomHandle?.Invoke(gateway, null);
            }
        }

        internal static void RejectAGateway(string data)
        {
            if (data != null)
            {
                RejectAGatewayHandle?.Invoke(null, null);
            }
        }

        internal static void CreateGatewayRoom(string data)
        {
            AssignGateway gateway = GetGateway(data);
            if (gateway != null)
            {
                CreateGatewayHandle?.Invoke(gateway, null);
            }
        }

        private static AssignGateway GetGateway(string data)
        {
            if (data == null)
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<AssignGateway>(data);
            }
            catch
            {
                return null;
            }
        }
    }
}
