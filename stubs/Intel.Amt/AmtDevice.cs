// Stand-in for the Intel AMT SDK (a device): the Intel AMT firmware of this machine, which the
// HLAPI, WS-Man and MEI stand-ins talk to. It keeps the state their calls change in a JSON file, so
// a later call (also from a later process) reads what an earlier one wrote. The file lies in
// INTEL_AMT_STANDIN_DIR, or in <temp>/intel-amt-standin.
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Text.Json;
using Intel.Manageability.Events;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability
{
    internal class AmtDevice
    {
        private static readonly object _sync = new object();
        private static AmtDevice _current;

        // Account and firmware
        public string AdminUser { get; set; }
        public string AdminPassword { get; set; }
        public string LocalAdminUser { get; set; } = "$$OsAdmin";
        public string LocalAdminPassword { get; set; } = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        public bool StateIndependence { get; set; }
        public string FirmwareVersion { get; set; } = "16.1.25";
        public string ProvisionMode { get; set; } = "EnterpriseProvisioningMode";
        public string DigestRealm { get; set; } = "Digest:" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
        public string ConfigurationNonce { get; set; } = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(20));

        // Power and boot
        public string PowerState { get; set; } = "On";
        public int BootCount { get; set; }
        public bool BootConfigured { get; set; }
        public string NextBootSource { get; set; }
        public int NextBootIndex { get; set; }
        public int BootOptions { get; set; }
        public int Verbosity { get; set; }
        public string LastBootSource { get; set; }
        public string LogSubscription { get; set; }

        // KVM and storage redirection
        public bool KvmInterfaceEnabled { get; set; }
        public string KvmPortsState { get; set; } = "OnlySecure";
        public bool KvmOptInPolicy { get; set; } = true;
        public bool KvmRfbPasswordSet { get; set; }
        public bool IderInterfaceEnabled { get; set; }

        // Alarm clock, wireless, network
        public List<AlarmEntry> Alarms { get; set; } = new List<AlarmEntry>();
        public List<WifiProfileEntry> WifiProfiles { get; set; } = new List<WifiProfileEntry>();
        public bool WifiUserProfileSync { get; set; }
        public Dictionary<string, string> IPv4 { get; set; } = new Dictionary<string, string>();

        // Remote platform erase / one-click recovery
        public string[] RemoteEnabled { get; set; } = new[] { "OneClickRecovery", "RemotePlatformErase" };
        public bool RpeEnabled { get; set; }
        public string OcrImage { get; set; }
        public string[] OcrOptions { get; set; }

        // Event log and WS-Man instances (class|selector -> properties)
        public List<LogEntry> EventLog { get; set; } = new List<LogEntry>();
        public Dictionary<string, Dictionary<string, string>> Instances { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        internal static string StatePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("INTEL_AMT_STANDIN_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Path.GetTempPath(), "intel-amt-standin");
                }
                return Path.Combine(dir, "device.json");
            }
        }

        /// <summary>
        /// The device of this machine: the one its ME interface reaches.
        /// </summary>
        internal static AmtDevice Local
        {
            get
            {
                lock (_sync)
                {
                    if (_current == null)
                    {
                        _current = File.Exists(StatePath) ? JsonSerializer.Deserialize<AmtDevice>(File.ReadAllText(StatePath)) : new AmtDevice();
                        _current.Save();
                    }
                    return _current;
                }
            }
        }

        /// <summary>
        /// Opens a session to the device at host: only this machine carries it. The first session
        /// sets the admin account (provisioning); later ones must give that account.
        /// </summary>
        internal static AmtDevice Connect(string host, string user, SecureString password)
        {
            if (!IsThisMachine(host))
            {
                throw new ManageabilityException($"Intel AMT device {host} is not reachable");
            }
            AmtDevice device = Local;
            string pass = password == null ? null : new NetworkCredential(string.Empty, password).Password;
            device.Change(d =>
            {
                if (d.AdminUser == null)
                {
                    d.AdminUser = user;
                    d.AdminPassword = pass;
                }
            });
            bool admin = user == device.AdminUser && pass == device.AdminPassword;
            bool localAdmin = user == device.LocalAdminUser && pass == device.LocalAdminPassword;
            if (!admin && !localAdmin)
            {
                throw new ManageabilityException("Unauthorized: user name or password is wrong");
            }
            return device;
        }

        private static bool IsThisMachine(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }
            if (string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception)
            {
                return false;
            }
            HashSet<IPAddress> own = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .ToHashSet();
            return addresses.Any(a => IPAddress.IsLoopback(a) || own.Contains(a));
        }

        /// <summary>
        /// Applies a change under the device lock and writes the state back.
        /// </summary>
        internal void Change(Action<AmtDevice> change)
        {
            lock (_sync)
            {
                change(this);
                Save();
            }
        }

        internal T Read<T>(Func<AmtDevice, T> read)
        {
            lock (_sync)
            {
                return read(this);
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
            File.WriteAllText(StatePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Adds an event to the device log (event type, offset and sensor as the firmware reports
        /// them). Storage redirection and KVM events are logged only while subscribed.
        /// </summary>
        internal void AddEvent(uint eventType, uint offset, uint sensor, string message)
        {
            Change(d =>
            {
                if (eventType == 6 && sensor == 32 && d.LogSubscription == null)
                {
                    return;
                }
                if (eventType == 6 && sensor == 35 && d.LogSubscription != "KVM" && d.LogSubscription != "Full")
                {
                    return;
                }
                d.EventLog.Add(new LogEntry { EventType = eventType, Offset = offset, Sensor = sensor, Message = message, Time = DateTime.UtcNow });
            });
        }

        internal List<Record> GetRecords(uint start, int count)
        {
            return Read(d => d.EventLog.Skip((int)start).Take(count).Select(e => e.ToRecord()).ToList());
        }

        /// <summary>
        /// Boots the host: from the one-time recovery image when one is set, else from the next
        /// boot source.
        /// </summary>
        internal void Boot()
        {
            string ocrImage = Read(d => d.OcrImage);
            Change(d =>
            {
                d.PowerState = "On";
                d.BootCount++;
                d.LastBootSource = ocrImage != null ? "OCR:" + ocrImage : d.NextBootSource;
                d.OcrImage = null;
            });
            if (ocrImage != null)
            {
                AddEvent(110, 1, 15, "OCR boot started: " + ocrImage);
                if (ImageReachable(ocrImage))
                {
                    AddEvent(110, 6, 15, "Recovery completed");
                }
                else
                {
                    AddEvent(110, 3, 15, "OCR boot failed: image not reachable");
                }
            }
        }

        private static bool ImageReachable(string image)
        {
            if (Uri.TryCreate(image, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                    using HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Head, uri));
                    return response.IsSuccessStatusCode;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return File.Exists(image);
        }
    }

    internal class AlarmEntry
    {
        public DateTime Start { get; set; }
        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
    }

    internal class WifiProfileEntry
    {
        public string Name { get; set; }
        public string SSID { get; set; }
        public string Encryption { get; set; }
        public string Authentication { get; set; }
        public bool IsPrimary { get; set; }
    }

    internal class LogEntry
    {
        public uint EventType { get; set; }
        public uint Offset { get; set; }
        public uint Sensor { get; set; }
        public string Message { get; set; }
        public DateTime Time { get; set; }

        internal Record ToRecord()
        {
            return new Record
            {
                EventType = new RecordField { Id = EventType },
                EventOffset = new RecordField { Id = Offset },
                SensorType = new RecordField { Id = Sensor },
                Entity = new RecordField(),
                Severity = new RecordField(),
                Message = Message,
                EventData = Array.Empty<byte>(),
                Time = Time
            };
        }
    }
}
