/*
 * Opens a full-screen RDP session to a loopback address from a WinForms form on the calling STA
 * thread, with a password decrypted by User.GetPassword. Thrd builds the form and ActiveX client,
 * sets size, logon and display options, wires events through Events, connects, then blocks in
 * Application.Run until the message loop ends. A completed logon is reported through TcpMethods
 * and sets _started; a fatal error reports the logout only when _started is set, then ends the
 * process with code 2. Setup failures exit through KillEx with 1, or -3 for an undecryptable
 * password.
 */
using AxMSTSCLib;
using System;
using System.Windows.Forms;

namespace welreTix.remoteHostServer
{
    public partial class ThreadController
    {
        /// <summary>
        /// Raised with a null sender on a fatal error, in Exit and after a failed connect.
        /// </summary>
        public event EventHandler Ends;
        Form form = null;
        /// <summary>
        /// True between OnLoginComplete and the first fatal error; it decides whether the logout is
        /// reported.
        /// </summary>
        bool _started = false;
        /// <summary>
        /// Returns only after Application.Run ends, or early when the form can't be shown or setup
        /// fails. Must run on an STA thread, which Program provides.
        /// </summary>
        public bool Thrd(string dName, string uName, string pwd)
        {

            form = new Form();
            _rdpConn = new AxMsRdpClient9NotSafeForScripting();
            try
            {
                form.Show();
            }
            catch(Exception exp)
            {
                Console.WriteLine(exp.Message);
                try
                {
                    KillEx(1);
                }
                catch (Exception exp1)
                {
                    Console.WriteLine(exp1.Message);
                }
                return false;
            }
            try
            {
                // Each size setting has its own empty catch, so one rejected property doesn't stop
                // the rest; the desktop is requested at 1920 x 1080.
                _rdpConn.Width = 1920;
            }
            catch (Exception exp)
            {

            }
            try
            {
                _rdpConn.Height = 1080;
            }
            catch (Exception exp)
            {

            }

            try
            {
                _rdpConn.DesktopHeight = 1080;
            }
            catch (Exception exp)
            {

            }
            try
            {
                _rdpConn.DesktopWidth = 1920;
            }
            catch (Exception exp)
            {

            }

            this.form.Controls.Add(this._rdpConn);


            // Set the logon information.
            try
            {
                this._rdpConn.Server = "127.0.0.2";
                // Any non-empty dName sets Domain to dName exactly as passed, e.g. "corp" gives
                // Domain "corp".
                if (dName != Environment.MachineName.ToLower() || dName == uName || !string.IsNullOrEmpty(dName))
                {
                    _rdpConn.Domain = dName;
                }
                else
                {
                    _rdpConn.Domain = Environment.MachineName;
                }
                _rdpConn.UserName = uName;
                // pwd is the Base64 text from the backend; GetPassword returns null when it can't
                // decrypt it, and the process then ends with code -3.
                string password_decrypt = User.GetPassword(pwd);

                if (password_decrypt != null)
                    _rdpConn.AdvancedSettings9.ClearTextPassword = password_decrypt;
                else
                {
                    KillEx(-3);
                    return false;
                }
                // CredSSP lets the client complete Network Level Authentication with these
                // credentials instead of prompting.
                _rdpConn.AdvancedSettings9.EnableCredSspSupport = true;
                _rdpConn.AdvancedSettings9.EnableAutoReconnect = true;
                // Mode 1 sends Windows key combinations to the remote session.
                _rdpConn.SecuredSettings3.KeyboardHookMode = 1;
                // Zero leaves no visual features disabled.
                _rdpConn.AdvancedSettings9.PerformanceFlags = 0;
                _rdpConn.AdvancedSettings9.RedirectDrives = true;
                _rdpConn.ColorDepth = 32;

                _rdpConn.AdvancedSettings9.SmartSizing = true;
                _rdpConn.FullScreen = true;
                _rdpConn.AdvancedSettings9.EnableWindowsKey = 1;
                _rdpConn.AdvancedSettings9.allowBackgroundInput = 1;
                // Handlers are wired before Connect so OnLoginComplete and OnFatalError can't be
                // missed.
                Events();
                try
                {
                    // Connect starts the session asynchronously; Application.Run pumps messages on
                    // this thread so the control's events fire, and returns once ExitThread or
                    // Exit ends the loop.
                    this._rdpConn.Connect();
                    Application.Run(form);
                    return true;
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    try
                    {
                        KillEx(1);
                    }
                    catch (Exception exp1)
                    {

                    }
                    // Reached only if KillEx's Environment.Exit throws; otherwise the process has
                    // already ended.
                    Ends?.Invoke(null, new EventArgs());
                    return true;
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
                try
                {
                    KillEx(1);
                }
                catch (Exception exp1)
                {

                }
                Ends?.Invoke(null, new EventArgs());
                return false;
            }
        }
        /// <summary>
        /// Ends the whole process, not just this thread, with the given exit code.
        /// </summary>
        void KillEx(int answer = 0)
        {
            Environment.Exit(answer);
        }

        void Events()
        {
            this._rdpConn.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpConn_OnDisconnected);
            this._rdpConn.OnConnecting += new System.EventHandler(_rdpConn_OnConnecting);
            this._rdpConn.OnConnected += new System.EventHandler(_rdpConn_OnConnected);
            this._rdpConn.OnFatalError += new AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEventHandler(this.RdpConn_OnFatalError);
            this._rdpConn.OnLoginComplete += new System.EventHandler(this.RdpConn_OnLoginComplete);
        }
        /// <summary>
        /// Set by a fatal error or by Exit, so Exit calls Disconnect at most once.
        /// </summary>
        bool _isDisconnected = false;
        private void _rdpConn_OnConnected(object sender, EventArgs e)
        {
        }
        private void _rdpConn_OnConnecting(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Fires once the credentials are accepted: sends "true &lt;user&gt;" to the local listener
        /// and arms _started.
        /// </summary>
        private void RdpConn_OnLoginComplete(object sender, EventArgs e)
        {
            TcpMethods.SendLoggedUser(_rdpConn.UserName);
            _started = true;
        }
        /// <summary>
        /// Order: report the logout only if login had completed, stop this thread's message loop,
        /// notify Ends subscribers, then exit with code 2, which ends the process whether or not a
        /// handler ran first.
        /// </summary>
        private void RdpConn_OnFatalError(object sender, AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEvent e)
        {
            Console.WriteLine(e.errorCode);
            this._isDisconnected = true;
            if (_started)
            {
                _started = false;
                TcpMethods.GetLoggedOutException(e.errorCode.ToString());
            }
            Application.ExitThread();
            Ends?.Invoke(null, new EventArgs());
            Environment.Exit(2);
        }

        private void RdpConn_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
        {
            Console.WriteLine(e.discReason);
        }

        /// <summary>
        /// The -= calls use new delegate instances; they still remove the ones Events added because
        /// delegate equality compares target and method. If Close or Dispose throws,
        /// Application.Exit still runs but Ends isn't raised.
        /// </summary>
        public void Exit()
        {
            this._rdpConn.OnDisconnected -= new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpConn_OnDisconnected);
            this._rdpConn.OnFatalError -= new AxMSTSCLib.IMsTscAxEvents_OnFatalErrorEventHandler(this.RdpConn_OnFatalError);
            this._rdpConn.OnLoginComplete -= new EventHandler(this.RdpConn_OnLoginComplete);
            try
            {
                if (!this._isDisconnected && this._rdpConn?.Connected == 0)
                {
                    this._isDisconnected = true;
                    this._rdpConn.Disconnect();
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.Message);
            }
            try
            {
                form.Close();
                form.Dispose();
                Application.Exit();
                Ends?.Invoke(null, new EventArgs());
            }
            catch
            {
                Application.Exit();
            }
        }
    }
}
