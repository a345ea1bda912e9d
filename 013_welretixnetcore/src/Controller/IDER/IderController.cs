/*
 * Opens a TCP session to a device on port 16993 or 16995, optionally wrapped in
 * client-authenticated TLS, then sends a handshake command and waits for a started flag.
 * StartSession runs the steps in order: get a certificate through GetCertificate, connect, take
 * the stream, authenticate TLS, then hand shake. Any failing step logs and returns false.
 * StartSession creates a shared CancellationTokenSource. StopSession cancels it, which ends the
 * handshake wait and StartProccess's file read loop, and then releases the stream and the client.
 */
using welreTix.netcore;
using welreTix.netcore.Instance.SocketInstance;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.IDER
{
    public partial class IderSession
    {
        private int _subsequence =0;
        
        /// <summary>
        /// Tri-state handshake outcome: null while pending, and CreateHandShake polls until it
        /// becomes true or false.
        /// </summary>
        private bool? _started=null;
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;
        private TcpClient _client=null;
        private bool _isStopedActivated=false;
        /// <summary>
        /// StartProccess sets this to true once a read returns zero bytes, meaning the whole file
        /// has been read.
        /// </summary>
        private bool _isOnSend=false;
        /// <summary>
        /// Holds either the raw TCP stream or, with SSL, the wrapper returned by GetSSLStream;
        /// StopSession disposes and closes it.
        /// </summary>
        private Stream _socketStream=null;
        /// <summary>
        /// Client certificate offered during TLS authentication; it is set only when StartSession
        /// is called with isSsl.
        /// </summary>
        private X509Certificate _cerificate = null;
        public async Task<bool> StartSession(string url, bool isSsl, bool isNewPort,string sslUrl = null)
        {
            // isSsl with isNewPort gives 16993, isSsl alone gives 16995, and without SSL the port
            // is 16993 whatever isNewPort is.
            int port = isSsl & isNewPort ? 16993 : isSsl ? 16995 : 16993;
            if (isSsl)
            {
                // The certificate is fetched before connecting, so a missing certificate fails
                // without opening a socket.
                _cerificate=await GetCertificate(sslUrl);
                if (_cerificate == null)
                {
                    return false;
                }   
            }
            // Each start creates a fresh token source, which StopSession later cancels.
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            try
            {
                await _client.ConnectAsync(url, port);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("StartSession connect ex:" + e.Message);
                return false;
            }
            try
            {
                _socketStream=_client.GetStream();    
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("StartSession get stream ex:" + e.Message);
                return false;
            }

            if (isSsl)
            {
                // All later traffic goes through the TLS layer; null means creating or
                // authenticating it failed.
                _socketStream = await GetSSLStream(_socketStream, url);
                if (_socketStream == null)
                    return false;
            }

            return await CreateHandShake();



        }

        private async Task<Stream> GetSSLStream(Stream stream, string host)
        {
            SslStream ssl = null;
            try
            {
                ssl
                      = new SslStream(stream, false);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogDebug("Socket server  create stream ex:" + e.Message);
                return null;
            }
            Stream networkStream = null;
            try
            {
                // The method returns this wrapper around the SslStream, not the SslStream itself.
                networkStream = new Instance.SocketInstance.SocketClient.QueuedStream(ssl);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("Socket server  create stream queried ex:" + e.Message);
                return null;
            }
            try
            {
                bool? authintificated = null;
                // Adapts the Begin/End pair into a task: client-side TLS 1.3 to the device at host,
                // offering the stored certificate as the client certificate, no revocation check.
                var task = Task.Factory.FromAsync(
                (cb, s) => ssl.BeginAuthenticateAsClient(host, new X509CertificateCollection { _cerificate }, System.Security.Authentication.SslProtocols.Tls13, false, cb, s), // begin
                ssl.EndAuthenticateAsClient, // end
                null);
                // The first continuation sets true only when authentication did not fault. The
                // second runs after it either way and sets false if nothing was stored, so a fault
                // leaves false.
                await task.ContinueWith(t => { authintificated = true; }, TaskContinuationOptions.NotOnFaulted) // continue if success
                   .ContinueWith(t => { if (!authintificated.HasValue) authintificated = false; });

                while (!authintificated.HasValue)
                {
                    await Task.Delay(10);
                }

                if (!authintificated.Value)
                {
                    return null;
                }
                return networkStream;
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("IDER  authentificate stream ex:" + e.Message);
                return null;
            }
        }

        private async Task<bool> CreateHandShake()
        {
            // Bytes 0-1 come from ConvertTo(30000), byte 2 stays zero, bytes 3-4 come from
            // ConvertTo(20000), bytes 5-8 come from ConvertTo(1, true), and byte 9 stays zero.
            byte[] arr=new byte[10];
            Buffer.BlockCopy(ConvertTo(30000), 0, arr, 0, 2);
            Buffer.BlockCopy(ConvertTo(20000), 0, arr, 3, 2);
            Buffer.BlockCopy(ConvertTo(1, true), 0, arr, 5, 4);
            try
            {
                // The command id 1 << 6 is 64. Only an exception aborts here, because the returned
                // bool is not inspected.
                await SendCommand(1 << 6, arr);
            }
            catch (Exception)
            {
                return false;
            }
            // Waits in 10 ms steps until _started is set or StopSession cancels; after
            // cancellation the result is false even if _started is true.
            while (_started == null && !_token.IsCancellationRequested)
            {
                await Task.Delay(10);
            }
            return !_token.IsCancellationRequested && _started == true;
        }

        public async Task<bool> SendCommand(byte cmdId, byte[] data, bool isCompleted = false, bool dma=false)
        {
            return false;
            
            
        }
        /// <summary>
        /// Expects StartSession to have created the token source. Cancelling first releases any
        /// loop waiting on the token before the stream is torn down.
        /// </summary>
        public async Task<bool> StopSession()
        {
            _isStopedActivated = true;
            _tokenSource.Cancel();
            if (_socketStream != null)
            {
                // Dispose is tried only on a stream that is both readable and writable. Close
                // follows either way, and each failure is only logged.
                if (_socketStream.CanRead && _socketStream.CanWrite)
                {
                    try
                    {
                        _socketStream.Dispose();
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError("Ider stop session dispose ex:"+e.Message);
                    }
                }
                try
                {
                    _socketStream.Close();
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("Ider stop session close ex:" + e.Message);
                }
            }
            
            try
            {
                _client.Close();
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("Ider stop tcp client close ex:" + e.Message);
                // Only a failure closing the TCP client makes the result false.
                return false;
            }
            try
            {
                GC.Collect();    
            }
            catch
            {
            }
            
            return true;
        }

        /// <summary>
        /// Reads the file in 8000-byte chunks until a read returns zero or the session is
        /// cancelled. For example, a 20000-byte file takes reads of 8000, 8000, 4000 and 0, then
        /// the method returns true. FileShare.ReadWrite lets other handles keep writing the file.
        /// </summary>
        public async Task<bool> StartProccess(string path)
        {
            FileStream fs = new(path,
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] currentContent = new byte[8000];

            int bytes = 0;
            _isOnSend = false;
            while (!_token.IsCancellationRequested && _isOnSend != true)
            {
                bytes = fs.Read(currentContent);
                _isOnSend = bytes == 0;

            }

            // Cancellation ends the loop before end of file, so this branch closes the file and
            // the method returns false.
            if (_token.IsCancellationRequested || _isOnSend != true)
            {
                fs.Close();
            }
            return !_token.IsCancellationRequested && _isOnSend == true;
        }
        public event EventHandler<ProccessState> StateChanged;
    }



    /// <summary>
    /// Event data for StateChanged: a numeric value, a name, and an error flag with its message.
    /// </summary>
    public class ProccessState :EventArgs
    {
        public double Procent { get; set; }
        public string Name { get; set; }
        public bool IsError { get; set; }
        public string Error { get; set; }
    }

}
