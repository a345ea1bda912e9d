/*
 * Keeps one SSH session to a remote device and reads device data over it. Start builds an
 * authentication method from the arguments, connects the shared client and hooks error logging.
 * StartEventTasks then runs a background loop that watches the connection and raises Closed when
 * it drops. GetInfo, GetLimits, GetWakeTimeStamp, GetInterfaces and GetActiveUsers send commands
 * through ExecuteCommand and pass the text to BasicInfo parsers. ExecutedCommands runs a list of
 * commands one at a time and streams their output lines through the GetString and GetErroString
 * events. PingIp and TryToConnect check reachability without using the SSH client.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using static welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels.BasicInfo;

namespace welreTix.netcore.TestOnly.SSHCommunication
{
    public class Comunicator
    {
       /// <summary>
       /// Set by GetState when an asynchronous command completes. ExecutedCommands clears it before
       /// each command and polls it to decide when to move on.
       /// </summary>
       IAsyncResult _results;
        private string _eventText;
        /// <summary>
        /// Raised by SendIsClosed after it has called StopEventTasks, once the client reports it is
        /// no longer connected. Sender and arguments are both null.
        /// </summary>
        internal event EventHandler Closed;
        /// <summary>
        /// Raised once for each line read from a command's extended (error) stream during
        /// ExecutedCommands, with a null sender.
        /// </summary>
        public event EventHandler<string> GetErroString;
        /// <summary>
        /// Raised once for each line read from a command's standard output during ExecutedCommands,
        /// with a null sender.
        /// </summary>
        public event EventHandler<string> GetString;
        internal bool IsBusy=false;
        /// <summary>
        /// Returns Ok when the connection succeeds and otherwise maps the failure to a
        /// CommunicationInfo code. The method contains no await, so it runs synchronously even
        /// though it returns a Task.
        /// </summary>
        public async Task<CommunicationInfo>Start(string name,string ip,string pwd,bool isCerrtificate)
        {
            // When isCerrtificate is true, pwd is used as the path of a private key file. A null
            // pwd selects none-authentication, whatever isCerrtificate says.
            AuthenticationMethod method = null;
            if (pwd!=null)
            {
                if (isCerrtificate)
                    method = new PrivateKeyAuthenticationMethod(name, new PrivateKeyFile(pwd));
                else
                    method = new PasswordAuthenticationMethod(name, pwd);
            }
            else
            {
                method=new NoneAuthenticationMethod(name);
            }
            var conInfo = new ConnectionInfo(ip, name, method);
            // The new client replaces the field that every other method in this class uses.
            client = new SshClient(conInfo);
            // Sets a 2-second keep-alive and hooks Client_ErrorOccurred before connecting.
            SetEvents();
            try
            {
                client.Connect();
            }
            catch (Exception ax)
            {
                // Unhooks the error handler so the failed client stops adding to Errors.
                DeselectEvents();
                // The checks run in order on the message text: a message containing "password"
                // wins over one containing "user". Only a SocketException with ConnectionRefused
                // maps to SSHError, and every other failure maps to Bug.
                if (ax.Message.Contains("password"))
                    return CommunicationInfo.PasswordEx;
                if (ax.Message.Contains("user"))
                    return CommunicationInfo.UserConnectedEx;
                if (ax is SocketException && ((SocketException)ax).SocketErrorCode == SocketError.ConnectionRefused)
                    return CommunicationInfo.SSHError;
                else
                    return CommunicationInfo.Bug;
                
            }
            return CommunicationInfo.Ok;
        }
        /// <summary>
        /// StopEventTasks cancels this source. StartEventTasks replaces it with the caller's
        /// source, so stopping also cancels the caller's token.
        /// </summary>
        CancellationTokenSource _token = new CancellationTokenSource();
        /// <summary>
        /// Starts the close-watch loop. The loop reads the client's connection state, so Start must
        /// have created a client first.
        /// </summary>
        public void StartEventTasks(CancellationTokenSource cancel)
        {

            _token = cancel;
            // StartNew with an async delegate returns an outer task that finishes at the first
            // await, so this local does not track the loop. The loop ends only through
            // cancellation or a detected disconnect.
            var CheckCloseTask=Task.Factory.StartNew(async()=>
            {
                await SendIsClosed(cancel.Token);
            }, cancel.Token);
            

        }
        /// <summary>
        /// Cancels the watch loop, unhooks error logging and disconnects if still connected.
        /// Exceptions from Disconnect are swallowed so shutdown finishes. SendIsClosed also calls
        /// this when it sees the link drop.
        /// </summary>
        public void StopEventTasks()
        {
          _token.Cancel();
            if (client != null)
            {
                DeselectEvents();
                if (client.IsConnected)
                {
                    try
                    {
                        client.Disconnect();
                    }
                    catch {  }
                }
            }
        }

        /// <summary>
        /// Gathers device data in a fixed order. The date must be read and parsed first, then the
        /// system info must parse with a product name. After that come interfaces, the user list
        /// and logged-in users, then apps and services only when asked for. A failure in the first
        /// two steps returns null, while a failure in a later step just leaves that field unset.
        /// System info that parses but has no product name gives an empty BasicInfo instead of
        /// null.
        /// </summary>
        public BasicInfo GetInfo(bool withApps=false,bool withServices=false,bool isTest=false)
        {
            string command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetDate);
            string result=null;
            try
            {
                // 30*1000 ms gives a 30-second timeout; the system info command below gets 60
                // seconds.
                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30*1000));
            }
            catch
            {
                return null;
            }
            if (!string.IsNullOrEmpty(result))
            {
                // The date output can contain extra lines, so TransformDate picks the line that
                // parses and that date is handed to the system info parser.
                if (DateTime.TryParse(TransformDate(result), out DateTime date))
                {
                    command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetSystemInfo);
                    try
                    {
                        result = ExecuteCommand(command, TimeSpan.FromMilliseconds(60 * 1000));
                    }
                    catch
                    {
                        return null;
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        var info = BasicInfo.TransformBasicData(result, date,"Securepoint");
                        if (info != null &&! string.IsNullOrEmpty(info.DeviceBase.ProductName))
                        {
                            command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetInterfaces);
                            try
                            {
                                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
                            }catch { }
                            if (!string.IsNullOrEmpty(result))
                            {
                                info.Adapters=BasicInfo.TransformInterfaces(result);
                            }
                            command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.UsersList);
                            try
                            {
                                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
                            }
                            catch { }
                            if (!string.IsNullOrEmpty(result))
                            {
                                info.Users = BasicInfo.TransformUsers(result);
                            }
                            command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.LoggedUsers);
                            try
                            {
                                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
                            }
                            catch { }
                            if (!string.IsNullOrEmpty(result))
                            {
                                info.CurrentUsers = BasicInfo.TransformLoggedUsers(result);
                            }
                            if (withApps)
                            {
                                command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetApps);
                                try
                                {
                                    result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
                                }
                                catch { }
                                if (!string.IsNullOrEmpty(result))
                                {
                                    info.AppsStatus = BasicInfo.TransformApps(result);
                                }
                            }
                            if (withServices)
                            {
                                command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.Getservices);
                                try
                                {
                                    result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
                                }
                                catch { }
                                if (!string.IsNullOrEmpty(result))
                                {
                                    // isTest is passed through to the services parser unchanged.
                                    info.Services = BasicInfo.Transformservices(result,isTest);
                                }
                            }

                            return info;
                        }
                        else
                            return new BasicInfo();
                    }
                    else
                        return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits on CRLF, or on LF if there is no CRLF, and returns the first line that
        /// DateTime.TryParse accepts. Input with no line break returns an empty string. If no line
        /// parses, the whole input is returned. For "junk\r\n12:00\r\n" it returns "12:00",
        /// provided the current culture parses that line.
        /// </summary>
        private string TransformDate(string val)
        {
            string[]? vals = null;
            if (val.Contains("\r\n"))
                vals =val.Split("\r\n");
            else if (val.Contains("\n"))
                vals=val.Split('\n');
            else
                return "";
            for (int i = 0; i < vals.Length; i++)
            {
                if(DateTime.TryParse(vals[i], out DateTime date))
                    return vals[i];
            }
            return val;
        }

        /// <summary>
        /// Parses system info with the current UTC time as the reference date. It returns only the
        /// metrics that parsed: MemoryAvailable under "ram usage", CpuLoad under "cpu limit" and
        /// StorageFree under "hdd limit". It returns null if the command throws, prints nothing or
        /// does not parse.
        /// </summary>
        public Dictionary<string, double> GetLimits()
        {
            string command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetSystemInfo);
            string result = null;
            try
            {
                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(60 * 1000));
            }
            catch
            {
                return null;
            }
            if (!string.IsNullOrEmpty(result))
            {
                var info = BasicInfo.TransformBasicData(result,(DateTime.UtcNow),"Securepoint");
                if (info != null)
                {
                    Dictionary<string, double> vals=new Dictionary<string, double>();
                    if (info.MemoryAvailable.HasValue)
                        vals.Add("ram usage", info.MemoryAvailable.Value);
                    if (info.CpuLoad.HasValue)
                        vals.Add("cpu limit", info.CpuLoad.Value);
                    if (info.StorageFree.HasValue)
                        vals.Add("hdd limit", info.StorageFree.Value);
                    return vals;
                }
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Follows the same first two steps as GetInfo, but parses the raw date output directly,
        /// without TransformDate. It returns UpTime from the parsed system info. Date output that
        /// does not parse falls through to default, which is null for DateTime?.
        /// </summary>
        public DateTime? GetWakeTimeStamp()
        {
            string command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetDate);
            string result = null;
            try
            {
                result = ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
            }
            catch
            {
                return null;
            }
            if (!string.IsNullOrEmpty(result))
            {
                if (DateTime.TryParse(result, out DateTime date))
                {
                    command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetSystemInfo);
                    try
                    {
                        result = ExecuteCommand(command, TimeSpan.FromMilliseconds(60 * 1000));
                    }
                    catch
                    {
                        return null;
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        var info = BasicInfo.TransformBasicData(result, date, "Securepoint");
                        if (info != null)
                        {
                            return info.UpTime;
                        }
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
            return default;
        }

        /// <summary>
        /// A failed or empty command gives an empty list rather than null.
        /// </summary>
        public List<SecurePointInterfaces> GetInterfaces()
        {
            string result=null;
            string command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.GetInterfaces);
            try
            {
                result= ExecuteCommand(command, TimeSpan.FromMilliseconds(30*1000));
            }catch { }
            if (!string.IsNullOrEmpty(result))
            {
                return TransformInterfaces(result);
            }
            return new List<SecurePointInterfaces>();
        }
        /// <summary>
        /// Same pattern as GetInterfaces, using the logged-in users command and parser.
        /// </summary>
        public List<LoggedUsers> GetActiveUsers()
        {
            string result=null;
            string command = BasicInfo.GetCommans(GetSecurePointBaseCommandEnum.LoggedUsers);
            try
            {
                result=ExecuteCommand(command, TimeSpan.FromMilliseconds(30 * 1000));
            }
            catch { }
            if (!string.IsNullOrEmpty(result))
            {
                return BasicInfo.TransformLoggedUsers(result);
            }
            return new List<LoggedUsers>();
        }
        /// <summary>
        /// Each command starts asynchronously with GetState as its callback. The loop polls
        /// _results once a second until that command completes, then creates the next one. Output
        /// reaches callers only through the events; the returned string is null. An empty list
        /// returns at once.
        /// </summary>
        public async Task<string> ExecutedCommands(List<string> commands)
        {
            int start= 0;
            while (start < commands.Count)
            {
                // The command is kept in a field because GetState reads the streams of whichever
                // command this field holds.
                _CREATEcOMMAND = client.CreateCommand(commands[start]);
                // Clearing the shared result first stops the poll below from seeing the previous
                // command's completed result.
                _results = null;
                _CREATEcOMMAND.BeginExecute(new AsyncCallback(GetState));
                while (_results == null || !_results.IsCompleted)
                {
                    await Task.Delay(1000);
                }
                start++;
            }
            return null;
        }
        SshCommand _CREATEcOMMAND;
        /// <summary>
        /// Completion callback. It stores the result for the polling loop first, then reads
        /// standard output and the extended stream on two parallel tasks, raising one event per
        /// line.
        /// </summary>
        void GetState(IAsyncResult ar)
        {
            _results = ar;
            Task errorsFound = Task.Run(() =>
            {
                if (_CREATEcOMMAND.OutputStream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(_CREATEcOMMAND.OutputStream))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            GetString?.Invoke(null, line);
                        }
                        _CREATEcOMMAND.OutputStream.Flush();
                    }
                }
            });
            Task textslog = Task.Run(() =>
            {
                if (_CREATEcOMMAND.ExtendedOutputStream.CanRead)
                {
                    using (StreamReader reader = new StreamReader(_CREATEcOMMAND.ExtendedOutputStream))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            GetErroString?.Invoke(null,line);
                        }
                        _CREATEcOMMAND.ExtendedOutputStream.Flush();
                    }
                }
            });
            // Blocks the callback thread until both readers reach the end of their streams.
            Task.WaitAll(errorsFound, textslog);
        }
        /// <summary>
        /// Runs a command synchronously and returns its standard output, or null when the client is
        /// not connected. Without a timeout argument the command keeps the library's default
        /// timeout. Exceptions from Execute propagate, which is why the callers wrap it in
        /// try/catch.
        /// </summary>
        public string ExecuteCommand(string command, TimeSpan? timeout=null)
        {
            if (client.IsConnected)
            {
                var cmd = client.CreateCommand(command);
                if (timeout.HasValue)
                    cmd.CommandTimeout = timeout.Value;
               return cmd.Execute();
            }
            return null;
        }
       
        /// <summary>
        /// Checks every 100 ms. On the first check that finds the client disconnected, it calls
        /// StopEventTasks, which cancels this same token, then raises Closed and exits.
        /// </summary>
        async Task SendIsClosed(CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                await Task.Delay(100);
                if (!client.IsConnected)
                {
                    StopEventTasks();
                    Closed?.Invoke(null, null);
                    return;
                }
            }
        }
        private void DeselectEvents()
        {
            client.ErrorOccurred -= Client_ErrorOccurred; 
        }

        /// <summary>
        /// Timestamped error texts appended by Client_ErrorOccurred while the handler is hooked.
        /// Nothing in this class removes entries.
        /// </summary>
        public Queue<string> Errors = new Queue<string>();
        private void Client_ErrorOccurred(object sender, ExceptionEventArgs e)
        {
            // The timestamp uses local time and a 12-hour hour field with no AM/PM marker,
            // followed by the full exception text.
            Errors.Enqueue(DateTime.Now.ToString("dd:MM:yyyy hh:mm:ss:ff") + " :" + e.Exception.ToString());
        }

       private SshClient client;
    
        private void SetEvents()
        {
            // Keep-alive messages are sent every two seconds.
            client.KeepAliveInterval = new TimeSpan(0, 0, 2);
            client.ErrorOccurred += Client_ErrorOccurred; 
        }

        /// <summary>
        /// sends a ping to the device 
        /// </summary>
        /// <param name="deviceLink">ip to the device</param>
        public bool PingIp(string deviceLink)
        {
            System.Net.NetworkInformation.Ping ping =new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply result = null;
            try
            {
                // Waits up to 8000 ms and sends a 32-byte zero-filled payload. Any exception, such
                // as a host that cannot be resolved, returns false.
                result= ping.Send(deviceLink,8000, new byte[32]);
            }
            catch (Exception ex)
            {
                return false;
                
            }

            if (result != null)
            {
                return result.Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            return false;
        }

    

        /// <summary>
        /// Checks a TCP port by connecting and closing again at once. Returns true only when the
        /// connect succeeded. A failed connect returns false, and so does istcp being false,
        /// because no other protocol is handled.
        /// </summary>
        public bool TryToConnect(string ip,bool istcp,int port)
        {
            if (istcp)
            {
                // Inside this block the local TcpClient hides the SshClient field of the same
                // name.
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(ip, port);
                }
                catch { return false; }
                if (client.Connected)
                {
                    try
                    {
                        client.Close();
                    }
                    catch
                    {
                       
                    }
                    return true;
                }
                return false;
            }

           return false;
        }
    }
}
