/*
 * Measures network throughput in two ways at once and combines both into one SpeedCheckReport.
 * GetRate starts GetPureSpeed, which times repeated upload requests and then download requests
 * through the shared REST client, each phase lasting _interval milliseconds. Alongside it runs
 * GetSpeed, which reads the named adapter's rate once a second. The isEnd flag links them:
 * GetSpeed keeps sampling until GetPureSpeed sets it in a finally block, so both cover the same
 * span. Each task fills its own field, which GetRate copies into the report. GetIpRequest is a
 * separate static helper that picks a network interface by address and returns its description.
 */
using RestSharp;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Text;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.Reports;

namespace welreTix.netcore.DeviceInfo
{
    public partial class SpeedCheckTemporaryReport
    {
        private RestRequest _download;

        /// <summary>
        /// Length of each transfer phase in milliseconds, compared against elapsed time in
        /// GetRates.
        /// </summary>
        private double _interval;

        /// <summary>
        /// Set by GetPureSpeed when it finishes or fails, and it ends the sampling loop in
        /// GetSpeed.
        /// </summary>
        private bool isEnd;

        private string _adaptedID;

        private RestRequest _upload;

        /// <summary>
        /// Transfer size that CurrentRate divides by a duration; 1,000,000 by default.
        /// </summary>
        private long _size;

        private LanSpeedJsonClass _pureSpeed;

        private LanSpeedJsonClass _speed;

        private System.Threading.Timer _timer;

        public SpeedCheckTemporaryReport(string description, double interval, long size = 1000000L)
        {
            // The token is fetched synchronously, and both requests are built from it once and
            // reused for every attempt.
            var token = GlobalData.hardwareRestClient.GetToken().GetAwaiter().GetResult();

            _download = GlobalData.hardwareRestClient.GetDownloadRequest(token);

            _upload = GlobalData.hardwareRestClient.GetUploadRequest(token);

            _interval = interval;

            _adaptedID = description;

            _size = size;
        }

        public SpeedCheckReport GetRate()
        {
            Task[] tasks = new Task[2] { GetPureSpeed(), GetSpeed() };
            SpeedCheckReport report = new SpeedCheckReport();
            // Blocks until both tasks end; an exception from either one surfaces here as an
            // AggregateException.
            Task.WaitAll(tasks);
            report.PureSpeed = _pureSpeed;
            report.Speed = _speed;
            return report;
        }

        private async Task GetSpeed()
        {
            NetworkInformationWindows networkInformation = new NetworkInformationWindows();
            var tempList = new List<Rate>();
            while (!isEnd)
            {
                var rate = networkInformation.GetNetworkRateValue(_adaptedID);

                if (rate != null)
                {
                    tempList.Add(rate);
                }

                await Task.Delay(1000);
            }
            _speed = new();
            _speed.DownloadRate = new();
            _speed.UploadRate = new();

            // At least one sample is needed: Min and Max throw on an empty list, and GetAvarage
            // reads the first element.
            _speed.DownloadRate.MinValue = tempList.Min(x => x.DownloadRate);
            _speed.DownloadRate.MaxValue = tempList.Max(x => x.DownloadRate);

            _speed.UploadRate.MinValue = tempList.Min(x => x.UploadRate);
            _speed.UploadRate.MaxValue = tempList.Max(x => x.UploadRate);

            _speed.UploadQuality = CreateQuality(tempList.Select(x => x.UsageUpRate));
            _speed.DownloadQuality = CreateQuality(tempList.Select(x => x.UsageRate));

            _speed.UploadRate.AvarageValue = GetAvarage(tempList.Select(x => x.UploadRate).ToList());
            _speed.DownloadRate.AvarageValue = GetAvarage(tempList.Select(x => x.DownloadRate).ToList());
        }

        private double GetAvarage(List<double> enumerable)
        {
            // The filter is seeded with the first value and fed the rest, and its last output is
            // the result, so a single value comes back unchanged.
            KalmanFilterBase filter = new KalmanFilterBase(enumerable[0]);

            double temp = enumerable[0];

            foreach (var item in enumerable.Skip(1))
            {
                temp = filter.Output(item);
            }
            return temp;
        }

        private double CreateQuality(IEnumerable<double> enumerable)
        {
            return MeanElements.GeometricMean(enumerable.ToArray());
        }

        private async Task GetPureSpeed()
        {
            try
            {
                _pureSpeed = new();
                var rates = await GetRates(false);
                // The share of attempts that succeeded. An empty list gives NaN.
                _pureSpeed.UploadQuality = (double)rates.Count(x => x != null) / rates.Count;
                // Only successful attempts feed the rate figures. Transform reads the first
                // element, so a phase with no success throws, and the finally block still sets
                // isEnd.
                _pureSpeed.UploadRate = Transform(rates.Where(x => x != null).ToList());
                rates = await GetRates(true);
                _pureSpeed.DownloadQuality = (double)rates.Count(x => x != null) / rates.Count;
                _pureSpeed.DownloadRate = Transform(rates.Where(x => x != null).ToList());
            }
            finally
            {
                isEnd = true;
            }
        }

        private UsageElementJson Transform(List<SpeedRate> rates)
        {
            var initValue = CurrentRate(rates[0]);
            KalmanFilterBase kalmanFilter = new KalmanFilterBase(initValue);
            UsageElementJson value = new UsageElementJson();
            value.MaxValue = initValue;
            value.MinValue = initValue;
            double temp = initValue;
            foreach (var item in rates.Skip(1))
            {
                var curr = CurrentRate(item);
                // Min and max both start at the first rate, so the else-if is enough: no value can
                // be below the minimum and above the maximum at once.
                if (curr < value.MinValue)
                {
                    value.MinValue = curr;
                }
                else if (curr > value.MaxValue)
                {
                    value.MaxValue = curr;
                }
                temp = kalmanFilter.Output(curr);
            }
            value.AvarageValue = temp;
            return value;
        }

        private double CurrentRate(SpeedRate rate)
        {
            // The duration runs from the SpeedRate's StartTime to the EndTime stamped after the
            // transfer. A zero duration counts as 1 ms to keep the rate finite. For a size of
            // 1,000,000 and 250 ms, the rate is 1,000,000 × 1000 / 250 = 4,000,000 per second.
            var time = (rate.EndTime - rate.StartTime).TotalMilliseconds;
            time = time == 0 ? 1 : time;

            return _size * 1000 / time;
        }

        private async Task<List<SpeedRate>> GetRates(bool isDownload)
        {
            DateTime startTime = DateTime.Now;
            List<SpeedRate> result = new List<SpeedRate>();
            DateTime currTime = DateTime.Now;
            if (isDownload)
            {
                // Attempts run one after another until _interval has passed, and the last one may
                // end past it. An _interval of zero gives an empty list.
                while ((currTime - startTime).TotalMilliseconds < _interval)
                {

                    SpeedRate rate = null;
                    try
                    {
                        rate = await GetSpeeddown();
                    }
                    catch { }
                    // Failures, whether thrown or reported, are added as null so the list counts
                    // every attempt for the quality ratio.
                    result.Add(rate);
                    currTime = DateTime.Now;
                }
            }
            else
            {
                while ((currTime - startTime).TotalMilliseconds < _interval)
                {
                    SpeedRate rate = null;
                    try
                    {
                        rate = await GetSpeedUp();
                    }
                    catch { }
                    result.Add(rate);
                    currTime = DateTime.Now;
                }
            }

            return result;
        }

        private async Task<SpeedRate?> GetSpeedUp()
        {
            var speed = new SpeedRate();
            if (await SendUploadMessage())
            {
                // EndTime is taken only after the transfer reports true; a false result gives
                // null.
                speed.EndTime = DateTime.Now;

                return speed;
            }

            return default;
        }

        private async Task<SpeedRate?> GetSpeeddown()
        {
            var speed = new SpeedRate();
            if (await SendDownloadMessage())
            {
                speed.EndTime = DateTime.Now;
                return speed;
            }
            return default;
        }

        public static string GetIpRequest(string ip, bool isLocal)
        {
            if (isLocal)
            {
                return MakeLocalRequest(ip);
            }
            else
            {
                NetworkInterface[] networkInterfaces = null;
                try
                {
                    networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                }
                catch  { }
                // The IPv4 addresses of each up interface are tried in turn, and the first address
                // that can reach the remote host decides which description is returned. Null comes
                // back if none can.
                foreach (var item in networkInterfaces.Where(x => x.OperationalStatus == OperationalStatus.Up))
                {
                    IPInterfaceProperties iPProperties = null;
                    try
                    {
                        iPProperties = item.GetIPProperties();
                    }
                    catch
                    {
                    }
                    if (iPProperties != null && iPProperties.UnicastAddresses != null)
                    {
                        var adresses = iPProperties.UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).Select(x => x.Address)
                            .ToList();

                        if (adresses != null && adresses.Count > 0)
                        {
                            foreach (var item1 in adresses)
                            {
                               if( MakeRequest(item1))
                                {
                                    return item.Description;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Description of the up interface whose IPv4 network holds the given local address; null when none does.
        /// </summary>
        private static string MakeLocalRequest(string ip)
        {
            if (!IPAddress.TryParse(ip, out var target) || target.AddressFamily != AddressFamily.InterNetwork)
            {
                return null;
            }
            byte[] targetBytes = target.GetAddressBytes();
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up))
            {
                foreach (var unicast in item.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && x.IPv4Mask != null))
                {
                    byte[] address = unicast.Address.GetAddressBytes();
                    byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                    bool same = true;
                    for (int i = 0; i < 4; i++)
                    {
                        // Address and target must agree on every bit the mask keeps; with a 24-bit
                        // mask only the first three bytes count.
                        same &= (address[i] & mask[i]) == (targetBytes[i] & mask[i]);
                    }
                    if (same)
                    {
                        return item.Description;
                    }
                }
            }
            return null;
        }

        private static bool MakeRequest(IPAddress address)
        {
            try
            {
                // Binding to the given address with port 0 lets the system pick the local port
                // while the connection leaves from that address.
                using (var client = new TcpClient(new IPEndPoint(address, 0)))
                {
                    client.Connect("connectivity-check.example", 443);
                    byte[] requestData = Encoding.UTF8.GetBytes("HEAD https://connectivity-check.example/ HTTP/1.1\r\nHost: connectivity-check.example\r\n\r\n");
                    // Success means the connection and the write both completed; no reply is read.
                    // Any exception yields false.
                    client.GetStream().Write(requestData, 0, requestData.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private async Task<bool> SendUploadMessage()
        {
            // True from LoadBytes counts as a completed transfer and leads GetSpeedUp to stamp the
            // end time.
            return await GlobalData.hardwareRestClient.LoadBytes(_upload);
        }

        private async Task<bool> SendDownloadMessage()
        {
            // Same as the upload path, but with the download request, and its result drives
            // GetSpeeddown.
            return await GlobalData.hardwareRestClient.LoadBytes(_download);
        }
    }
}
