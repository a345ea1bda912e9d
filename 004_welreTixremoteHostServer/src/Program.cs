/*
 * Reads paired command-line options, asks the backend for logon credentials through User.GetUser,
 * and on success starts an STA thread that runs ThreadController to open the remote desktop
 * session. The exit code reports the outcome: -1 when no user comes back, -2 when a handler on
 * Ends runs, and other codes come from ThreadController itself. Invalid options are only echoed to
 * the console. Main then waits on Console.ReadLine.
 */
using System;
using System.Collections.Generic;

namespace welreTix.remoteHostServer
{
    class Program
    {
        /// <summary>
        /// Assigned on the worker thread, not in Main.
        /// </summary>
        static ThreadController _thrd = null;
        [STAThread]
        static void Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            // Arguments are read as name/value pairs, e.g. "-ticketId <guid> -session Background"
            // gives two entries. An odd count makes args[i + 1] throw IndexOutOfRangeException,
            // and a repeated name makes Add throw.
            for (int i = 0; i < args.Length; i += 2)
            {
                options.Add(args[i], args[i + 1]);
            }
            Guid deviceId = Guid.Empty;
            // All of these must parse for a lookup to happen. -url is the backend's base address
            // (as 013 passes it) or an integer that GetUrl maps to one, and -deviceId is demanded
            // only for GateWayBackgroundForBasicDevice.
            if (options.ContainsKey("-ticketId") && Guid.TryParse(options["-ticketId"], out Guid taskId) && taskId != Guid.Empty &&
                options.ContainsKey("-session") && Enum.TryParse<SessionsEnum>(options["-session"], out SessionsEnum sessionEnum) &&
                options.ContainsKey("-url") && (int.TryParse(options["-url"], out _) || Uri.IsWellFormedUriString(options["-url"], UriKind.Absolute)) &&
                options.ContainsKey("-userId") && Guid.TryParse(options["-userId"], out Guid userId) &&
                options.ContainsKey("-token") && !string.IsNullOrEmpty(options["-token"]) &&
               ((sessionEnum == SessionsEnum.GateWayBackgroundForBasicDevice &&
                options.ContainsKey("-deviceId") && Guid.TryParse(options["-deviceId"], out deviceId) && deviceId != Guid.Empty) ||
                sessionEnum != SessionsEnum.GateWayBackgroundForBasicDevice))
            {
                // deviceId is passed only for GateWayBackgroundForBasicDevice; other sessions pass
                // null, and GetUser then calls the Password endpoint.
                User user = User.GetUser(taskId, sessionEnum, options["-url"], options["-token"], userId, sessionEnum == SessionsEnum.GateWayBackgroundForBasicDevice ? deviceId : null);
                if (user != null)
                {
                    // The WinForms form and ActiveX RDP control inside ThreadController need a
                    // single-threaded apartment, hence SetApartmentState before Start.
                    System.Threading.Thread thr = new System.Threading.Thread(() =>
                    {
                        _thrd = new ThreadController();
                        _thrd.Thrd(user.UserDomain,
                              user.UserNAme,
                              user.UserPassword);
                        // This handler is attached only after Thrd returns, and Thrd blocks in
                        // Application.Run while the session runs, so an Ends raised inside Thrd
                        // fires before this subscriber exists.
                        _thrd.Ends += (e, a) =>
                       {
                           Environment.Exit(-2);
                           return;
                       };
                    });
                    thr.SetApartmentState(System.Threading.ApartmentState.STA);
                    try
                    {
                        thr.Start();
                    }
                    catch { }
                }
                else
                {
                    // Exit code -1 marks a failed credential lookup: GetUser returned null.
                    Environment.Exit(-1);
                }
            }
            else
            {
                // Any missing or unparsable option lands here: the raw arguments are printed
                // comma-joined and no session starts.
                Console.WriteLine(String.Join(",", args));
            }
            // Keeps Main waiting on console input; the session itself ends the process through
            // Environment.Exit calls.
            Console.ReadLine();
        }
    }
    /// <summary>
    /// Parsed from -session by Enum.TryParse, which accepts names or numbers, e.g. "8" gives
    /// GateWayBackgroundForBasicDevice. Only that value changes behaviour in the code here.
    /// </summary>
    public enum SessionsEnum
    {
        Background = 0,
        NtAdmin,
        ForeGround,
        FileTransfer,
        BackgroundWithFileTransfer,
        NtAdminWithFileTransfer,
        ForeGroundWithFileTransfer,
        GateWayBasicDevice,
        GateWayBackgroundForBasicDevice,
        Kill,
        Gateway,
        StreamSession,
        Ssh
    }
}
