/*
 * Hosts a single-instance named pipe called amtPipe for a local client process and tracks whether
 * that client is connected. The constructor starts a background loop that waits for a connection,
 * sets Found, and polls every 100 ms until the client drops or cancellation is requested. It then
 * disconnects the pipe so the next client can connect. Outgoing commands are written as UTF-8
 * text, and messages reported by the client become events chosen by which of the Kvm, Ider, OCR
 * and Erase flags is set.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;

using System.Threading.Tasks;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// example from here 
    /// the c# server https://learn.microsoft.com/en-us/dotnet/standard/io/how-to-use-named-pipes-for-network-interprocess-communication
    /// 
    /// update here:
    /// https://github.com/Open-AMT-Cloud-Toolkit/rps/blob/main/src/server/src/WSManProcessor/RedirectionSocket.cs#L179-L199
    /// </summary>
    public class AMTDeployment
    {
        #region Events
        public event Func<string, string, Task>? BootStarted;
        public event Func<KvmState, Task>? NewKVMState;
        public event Func<string, Task>? IderError;
        public event Func<string, Task>? OcrError;
        public event Func<string, Task>? EraseError;
        #endregion

        /// <summary>
        /// Stops the connection loop; the finalizer cancels it.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Created inside the background task, so it stays null until that task runs; the send
        /// methods need it set and a client connected.
        /// </summary>
        private NamedPipeServerStream? server;
        public bool Found { get; set; }

        /// <summary>
        /// Nullable mode flags: a non-null value marks that mode as in use, and BootMenuStarted
        /// picks its event from which of them are set.
        /// </summary>
        public bool? OCR { get; set; }
        public bool? Erase { get; set; }
        public bool? Kvm { get; set; }
        public bool? Ider { get; set; }





        public AMTDeployment()
        {
            CancellationTokenSource = new CancellationTokenSource();
            Task.Factory.StartNew(async () =>
            {
                server = new NamedPipeServerStream("amtPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // Waiting for amtPipe connection...
                do
                {
                    // Waits here until a client connects; only one server instance is allowed
                    // (maxNumberOfServerInstances is 1).
                    await server.WaitForConnectionAsync();
                    Found = true;

                    do
                    {
                        await Task.Delay(100);
                        if (!server.IsConnected)
                            break;
                    } while (!CancellationTokenSource.Token.IsCancellationRequested);
                    // A new connection cannot be awaited until the pipe is disconnected, so the
                    // loop disconnects it once the client has gone.
                    Found = server.IsConnected;
                    if (!server.IsConnected && !CancellationTokenSource.Token.IsCancellationRequested)
                        server.Disconnect();
                } while (!CancellationTokenSource.Token.IsCancellationRequested);

                server.Disconnect();

            }, CancellationTokenSource.Token);
        }
        /// <summary>
        /// Cancels the loop, then disconnects and disposes the pipe, swallowing errors so the
        /// finalizer never throws.
        /// </summary>
        ~AMTDeployment()
        {
            CancellationTokenSource.Cancel();
            try
            {


                if (server != null && server.IsConnected)
                    server.Disconnect();
                server?.Dispose();
            }
            catch (Exception)
            {

            }
        }


        #region sendToClient

        internal async Task SendNewDirection(int data, string? distonation)
        {
            // For example, data 3 with destination "A" sends "Restart#3#A", and a null or empty
            // destination sends "Restart#3".
            var message = Encoding.UTF8.GetBytes($"Restart#{data}" + (!string.IsNullOrEmpty(distonation) ? $"#{distonation}" : ""));
            await server.WriteAsync(message);
            await server.FlushAsync();
        }

        internal async Task SetStop()
        {
            var message = Encoding.UTF8.GetBytes("end");
            await server.WriteAsync(message);
            await server.FlushAsync();
        }
        #endregion

        #region commandFromClient



        /// <summary>
        /// Order matters: KVM without IDER raises the BootMenu state; otherwise the first set flag
        /// among IDER, OCR and Erase gets an error of "Boot Error" plus any data text. OCR and
        /// Erase are reset to null when their error fires.
        /// </summary>
        internal async Task BootMenuStarted(string? data)
        {
            if (Kvm != null && Ider == null)
                NewKVMState?.Invoke(KvmState.BootMenu);
            else if (Ider != null)
            {
                if (string.IsNullOrEmpty(data))
                    IderError?.Invoke("Boot Error");
                else
                    IderError?.Invoke("Boot Error " + data);
            }
            else if (OCR != null)
            {
                OCR = null;
                if (string.IsNullOrEmpty(data))
                    OcrError?.Invoke("Boot Error");
                else
                    OcrError?.Invoke("Boot Error " + data);
            }
            else if (Erase != null)
            {
                Erase = null;
                if (string.IsNullOrEmpty(data))
                    EraseError?.Invoke("Boot Error");
                else
                    EraseError?.Invoke("Boot Error " + data);
            }
        }

        /// <summary>
        /// An active KVM session is ended by clearing Kvm; with no KVM, an active IDER is marked
        /// false.
        /// </summary>
        internal async Task IderDisconnected(string? data)
        {
            if (Kvm != null && Kvm == true)
            {
                Kvm = null;
            }
            else if (Kvm == null)
            {
                if (Ider != null && Ider == true)
                    Ider = false;
            }




        }

        internal async Task SetRecoveryCompleted(string? data)
        { }
        #endregion

    }
}
