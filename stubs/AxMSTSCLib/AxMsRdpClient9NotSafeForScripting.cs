// Stands for the Remote Desktop ActiveX control (mstscax.dll) as wrapped by its generated
// interop assembly AxMSTSCLib: the real control is a Windows-only COM host that cannot be had
// here. This is a plain WinForms control with the members 004 calls. Connect reaches the
// server's RDP port over TCP (no RDP protocol): it sends "domain\user" and the password as two
// lines and takes a reply line "OK" as a completed logon. Events come on the control's thread
// as the real control raises them: OnConnecting, OnConnected, OnLoginComplete; OnDisconnected
// with the control's documented reasons (1 local disconnect, 3 disconnect by the server,
// 516 socket connect failed, 2055 logon failed); OnFatalError 7 ("unrecoverable error during
// client connection") when an established connection is broken (reset) rather than closed.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public int errorCode;

        public IMsTscAxEvents_OnFatalErrorEvent(int errorCode)
        {
            this.errorCode = errorCode;
        }
    }

    public class AxMsRdpClient9NotSafeForScripting : Control
    {
        const int RdpPort = 3389;
        TcpClient _client;

        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;

        public string Server { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
        public bool FullScreen { get; set; }

        /// <summary>
        /// 0 not connected, 1 connected, 2 connecting (as the real control reports it).
        /// </summary>
        public short Connected { get; private set; }

        public MsRdpClientAdvancedSettings AdvancedSettings9 { get; } = new MsRdpClientAdvancedSettings();
        public MsRdpClientSecuredSettings SecuredSettings3 { get; } = new MsRdpClientSecuredSettings();

        public void Connect()
        {
            if (string.IsNullOrEmpty(Server))
            {
                throw new InvalidOperationException("Server is not set.");
            }
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            Connected = 2;
            string logon = (string.IsNullOrEmpty(Domain) ? "" : Domain + "\\") + UserName;
            string password = AdvancedSettings9.ClearTextPassword ?? "";
            string server = Server;
            Raise(() => OnConnecting?.Invoke(this, EventArgs.Empty));
            Thread thread = new Thread(() => Session(server, logon, password)) { IsBackground = true };
            thread.Start();
        }

        public void Disconnect()
        {
            TcpClient client = _client;
            _client = null;
            if (client != null)
            {
                client.Close();
            }
            if (Connected != 0)
            {
                Connected = 0;
                OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(1));
            }
        }

        void Session(string server, string logon, string password)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(server, RdpPort);
            }
            catch (SocketException)
            {
                client.Close();
                Raise(() => Disconnected(516));
                return;
            }
            _client = client;
            Raise(() =>
            {
                Connected = 1;
                OnConnected?.Invoke(this, EventArgs.Empty);
            });
            try
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                byte[] request = Encoding.UTF8.GetBytes(logon + "\n" + password + "\n");
                stream.Write(request, 0, request.Length);
                if (reader.ReadLine() != "OK")
                {
                    Raise(() => Disconnected(2055));
                    return;
                }
                Raise(() => OnLoginComplete?.Invoke(this, EventArgs.Empty));
                // The session lasts until the server ends it.
                while (reader.ReadLine() != null)
                {
                }
                Raise(() => Disconnected(3));
            }
            catch (Exception) when (_client == client)
            {
                Raise(() =>
                {
                    Connected = 0;
                    OnFatalError?.Invoke(this, new IMsTscAxEvents_OnFatalErrorEvent(7));
                });
            }
            catch (Exception)
            {
                // Closed by Disconnect, which has raised OnDisconnected already.
            }
        }

        void Disconnected(int reason)
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
            if (Connected != 0)
            {
                Connected = 0;
                OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(reason));
            }
        }

        void Raise(Action raise)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(raise);
            }
        }
    }
}
