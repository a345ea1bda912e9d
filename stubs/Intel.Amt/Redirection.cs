// Stand-in for the Intel AMT SDK (a device): storage redirection (IDE-R). A session serves the
// image file to the device, which reads it through once and then closes the session.
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.Redirection
{
    public enum IDERState
    {
        IDER_NO_SESSION,
        IDER_SESSION_ACTIVE,
        IDER_SESSION_CLOSED
    }

    public enum RedirectState
    {
        IDER_SET_ONRESET,
        IDER_SET_GRACEFULLY,
        IDER_SET_IMMEDIATELY
    }

    public class IDERTimeouts
    {
        public ushort RxTimeout { get; set; } = 10000;
        public ushort TxTimeout { get; set; } = 0;
        public ushort HbTimeout { get; set; } = 5000;
    }

    public class IDERStatistics
    {
        public uint DataTransfer { get; set; }
        public uint DataSent { get; set; }
        public uint DataReceived { get; set; }
        public uint PacketsSent { get; set; }
        public uint PacketsReceived { get; set; }
        public uint ErrorState { get; set; }
        public uint NumReopen { get; set; }
        public uint NumReset { get; set; }
        public uint NumError { get; set; }
    }

    public interface IRedirectionIDER
    {
        event EventHandler OnUserConsentRequired;
        IDERState CurrentSessionState { get; }
        void SetInterfaceState(bool enabled);
        void StartIDERCD(string imagePath, RedirectState state);
        void StartIDERCD(string imagePath, IDERTimeouts timeouts, RedirectState state);
        IDERStatistics GetStatistics();
        void StopIDER();
        void Dispose();
    }

    internal class RedirectionIDER : IRedirectionIDER
    {
        private const int ChunkSize = 64 * 1024;
        private readonly AmtDevice _device;
        private readonly object _sync = new object();
        private IDERStatistics _statistics;
        private IDERState _state = IDERState.IDER_NO_SESSION;
        private CancellationTokenSource _session;

        internal RedirectionIDER(AmtDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Raised when the device asks for user consent (client control mode only).
        /// </summary>
        public event EventHandler OnUserConsentRequired;

        public IDERState CurrentSessionState
        {
            get
            {
                lock (_sync)
                {
                    return _state;
                }
            }
        }

        public void SetInterfaceState(bool enabled)
        {
            _device.Change(d => d.IderInterfaceEnabled = enabled);
        }

        public void StartIDERCD(string imagePath, RedirectState state)
        {
            StartIDERCD(imagePath, new IDERTimeouts(), state);
        }

        public void StartIDERCD(string imagePath, IDERTimeouts timeouts, RedirectState state)
        {
            if (!_device.Read(d => d.IderInterfaceEnabled))
            {
                throw new ManageabilityException("IDE-R interface is disabled");
            }
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                throw new ManageabilityException("Cannot open image " + imagePath);
            }
            if (_device.Read(d => d.ProvisionMode) != "EnterpriseProvisioningMode")
            {
                OnUserConsentRequired?.Invoke(this, EventArgs.Empty);
            }
            lock (_sync)
            {
                if (_state == IDERState.IDER_SESSION_ACTIVE)
                {
                    throw new ManageabilityException("An IDE-R session is already open");
                }
                _statistics = new IDERStatistics();
                _state = IDERState.IDER_SESSION_ACTIVE;
                _session = new CancellationTokenSource();
            }
            _device.AddEvent(6, 1, 32, "Storage redirection started: " + imagePath);
            CancellationToken token = _session.Token;
            Task.Run(() => Serve(imagePath, token));
        }

        /// <summary>
        /// The device reads the image block by block; when it has read it all, it closes the
        /// session.
        /// </summary>
        private async Task Serve(string imagePath, CancellationToken token)
        {
            try
            {
                using FileStream image = File.OpenRead(imagePath);
                byte[] buffer = new byte[ChunkSize];
                int read;
                while (!token.IsCancellationRequested && (read = await image.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    lock (_sync)
                    {
                        _statistics.DataSent += (uint)read;
                        _statistics.DataTransfer += (uint)read;
                        _statistics.PacketsSent++;
                        _statistics.PacketsReceived++;
                    }
                    await Task.Delay(10);
                }
            }
            catch (Exception)
            {
                lock (_sync)
                {
                    _statistics.NumError++;
                    _statistics.ErrorState = 1;
                }
            }
            Close(token.IsCancellationRequested ? "Storage redirection stopped" : "Storage redirection disconnected");
        }

        private void Close(string message)
        {
            lock (_sync)
            {
                if (_state != IDERState.IDER_SESSION_ACTIVE)
                {
                    return;
                }
                _state = IDERState.IDER_SESSION_CLOSED;
            }
            _device.AddEvent(6, message.EndsWith("stopped") ? 0u : 5u, 32, message);
        }

        public IDERStatistics GetStatistics()
        {
            lock (_sync)
            {
                if (_statistics == null)
                {
                    throw new ManageabilityException("No IDE-R session");
                }
                return new IDERStatistics
                {
                    DataTransfer = _statistics.DataTransfer,
                    DataSent = _statistics.DataSent,
                    DataReceived = _statistics.DataReceived,
                    PacketsSent = _statistics.PacketsSent,
                    PacketsReceived = _statistics.PacketsReceived,
                    ErrorState = _statistics.ErrorState,
                    NumReopen = _statistics.NumReopen,
                    NumReset = _statistics.NumReset,
                    NumError = _statistics.NumError
                };
            }
        }

        public void StopIDER()
        {
            _session?.Cancel();
            Close("Storage redirection stopped");
        }

        public void Dispose()
        {
            _session?.Cancel();
            lock (_sync)
            {
                _state = IDERState.IDER_NO_SESSION;
            }
        }
    }
}
