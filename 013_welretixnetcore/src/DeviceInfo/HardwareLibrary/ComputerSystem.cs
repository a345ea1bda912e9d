/*
 * Gathers several unrelated helpers: plain data holders for hardware details, Zstandard-based
 * compression and decompression of files and streams, a scalar Kalman filter, mean and
 * linear-regression helpers, and a JPEG quality picker that bases its choice on network rates. On
 * the sending side, FileTransformerCompressionManager raises NewFileFrameGetted once per
 * compressed frame. On the receiving side, FileTransformerDeCompressionManager takes such frames
 * through Add and hands out decompressed bytes through GetData. NetworkCommand picks the first
 * active wired, Wi-Fi or DSL interface that reports rates. It then lowers the JPEG quality in
 * steps until the encoded size fits under those rates.
 */
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using welreTix.netcore.CompressorZStandart;
using System.Diagnostics.Contracts;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{

    /// <summary>
    /// Property bag for one machine's description; nothing in it validates or fills the values.
    /// </summary>
    public class ComputerSystem
    {

        public Enum.BootState ChassisBootupState { get; set; }

        public string DnsHostName { get; set; }

        public string SystemType { get; set; }

        public Enum.PcRole PcType { get; set; }

        public Enum.Role DomainRole { get; set; }

        public string DomainName { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string MotherBoardManufacturer { get; set; }

        public Enum.ThermalState ThermalState { get; set; }

        public int AvailableTouchpoints { get; set; }

        public List<welreTix.netcore.Data.InputDevice> AvailableInputDevices { get; set; }

        public List<GraphicModule> GraphicModules { get; set; }

        public List<HardDisc> HardDiscs { get; set; }
    }

    /// <summary>
    /// Event payload for one compressed frame; CurrentPosition is the source offset where the
    /// frame's uncompressed bytes began.
    /// </summary>
    public class FileTransform : EventArgs
    {
        public int CurrentPosition { get; set; }

        public byte[] Data { get; set; }

    }

    public class FileTransformerCompressionManager
    {
        public event EventHandler<FileTransform> NewFileFrameGetted;

        /// <summary>
        /// Reads the file in blocks of up to 1,000,000 bytes and feeds each block to a
        /// CompressionsStream. It returns the collected output, or null on any failure; the
        /// maxLength argument is not read.
        /// </summary>
        public async Task<byte[]> FileCopmress(string fileName, int maxLength)
        {

            byte[] bytes = new byte[1000000];
            try
            {
                using FileStream reader = File.OpenRead(fileName);
                CompressionsStream compressionsStream = new CompressionsStream();
                try
                {
                    int read;
                    while ((read = reader.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        // A full read passes the shared buffer itself, which the next Read
                        // overwrites, while a short final read is trimmed to its real length. A
                        // false return from Write aborts the whole call with null.
                        if (!compressionsStream.Write(read == bytes.Length ? bytes : bytes.Take(read).ToArray()))
                        {
                            await compressionsStream.Dispose();
                            return null;
                        }
                    }
                }
                catch
                {
                    await compressionsStream.Dispose();
                    return null;
                }
                byte[] buffer = null;
                try
                {
                    // A failure here is swallowed and leaves buffer null, so the caller gets null
                    // but the stream is still disposed.
                    buffer = compressionsStream.GetData();
                }
                catch { }
                await compressionsStream.Dispose();
                return buffer;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Compresses the stream from its start and raises NewFileFrameGetted with a null sender
        /// for each frame. A stream no longer than maxSize becomes one frame with CurrentPosition
        /// left at 0; a longer one is split into independent 2048-byte frames.
        /// </summary>
        public async Task DataCompress(Stream data, int maxSize)
        {
            CompressionsStream _compressor = new CompressionsStream();
            data.Position = 0;
            if (data.Length <= maxSize)
            {

                byte[] bytes = new byte[maxSize];
                // One Read call is trusted to return the whole stream here, since its length was
                // already checked against maxSize.
                int read = data.Read(bytes, 0, maxSize);

                NewFileFrameGetted?.Invoke(null, new FileTransform() { Data = CompressorDecompressor.Compress(bytes.Take(read).ToArray()) });

                await _compressor.Dispose();
            }
            else
            {
                byte[] bytes = new byte[2048];
                int it = 0;

                int position = 0;
                long sum = 0;
                // Example: a 5000-byte stream with maxSize 4096 yields frames at positions 0, 2048
                // and 4096, whose source sizes are 2048, 2048 and 904 bytes.
                while ((it = data.Read(bytes, 0, bytes.Length)) > 0)
                {
                    using MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(bytes, 0, it);
                    byte[] value = CompressorDecompressor.Compress(memoryStream.ToArray());
                    // When Compress returns null, no event is raised and position is not advanced
                    // for that chunk.
                    if (value is not null)
                    {
                        NewFileFrameGetted?.Invoke(null, new FileTransform() { Data = value, CurrentPosition = position });
                        bytes = new byte[2048];
                        position += it;
                        sum += value.Length;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Buffers incoming compressed frames in one memory stream and decompresses from it on demand,
    /// using the given token to stop waiting readers.
    /// </summary>
    public class FileTransformerDeCompressionManager
    {
        DecompressorStream _decompressor;

        MemoryStream _streamInterim = new MemoryStream();

        CancellationToken _token;
        public FileTransformerDeCompressionManager(CancellationToken token)
        {

            // The decompressor reads from the same stream that Add appends to, so both share its
            // Position.
            _decompressor = new DecompressorStream(_streamInterim);
            _token = token;
        }


        /// <summary>
        /// Counts the decompressed bytes of the frames added through Add, less the counts already
        /// handed out by GetData.
        /// </summary>
        int currentSize = 0;
        public void Add(byte[] data)
        {

            // Writing at the end and then restoring Position keeps the decompressor's read point
            // where it was while new frames are appended behind it.
            long position = _streamInterim.Position;
            _streamInterim.Position = _streamInterim.Length;
            _streamInterim.Write(data, 0, data.Length);
            _streamInterim.Position = position;
            // The count comes from the frame header through ZstdNet. It is cast to int, so it
            // assumes each frame's declared size fits in an int.
            currentSize += (int)ZstdNet.Decompressor.GetDecompressedSize(data);

        }

        /// <summary>
        /// Polls every 10 ms until count decompressed bytes are buffered or the token is cancelled.
        /// Cancellation ends the wait with an exception rather than partial data.
        /// </summary>
        public async Task<byte[]> GetData(int count)
        {
            while (!_token.IsCancellationRequested && currentSize < count)
            {
                await Task.Delay(10);
            }

            if (_token.IsCancellationRequested)
                throw new Exception();
            // Reached only once at least count bytes were announced by Add, so the read is
            // expected to find them buffered.
            byte[] data = _decompressor.Read(count);
            currentSize -= count;
            return data;
        }
    }

    public class GraphicModule
    {

        public double AdapterRam { get; set; }

        public double SharedRam { get; set; }

        public string InstalledDrivers { get; set; }

        public DateTime DriverLastUpdateTime { get; set; }

        public string Name { get; set; }

        public string DeviceId { get; set; }

        public string DriverVersion { get; set; }
    }

    public class IpRange
    {
        public byte[] StartAdress { get; set; }
        public byte[] EndAdress { get; set; }
    }

    /// <summary>
    /// Scalar Kalman filter: A is the state transition, H the measurement factor, Q the process
    /// noise, R the measurement noise, X the estimate and P its error variance.
    /// </summary>
    public class KalmanFilterBase
    {
        public double A { get; set; }
        public double H { get; set; }
        public double Q { get; set; }
        public double R { get; set; }
        public double X { get; set; }
        public double P { get; set; }

        public KalmanFilterBase(double controlTheoryA, double controlTheoryH, double controlTheoryQ, double controlTheoryR,
            double initialP, double initialX)
        {
            A = controlTheoryA;
            H = controlTheoryH;
            Q = controlTheoryQ;
            R = controlTheoryR;

            X = initialX;
            P = initialP;
        }
        /// <summary>
        /// Defaults model a constant value seen directly (A = H = 1), with small process noise and
        /// larger measurement noise.
        /// </summary>
        public KalmanFilterBase(double initializeValuie)
        {
            A = 1;
            H = 1;
            Q = 0.1;
            R = 1.0;
            P = 0.1;
            X = initializeValuie;
        }

        /// <summary>
        /// Each call predicts, computes the gain K, blends in the measurement and shrinks P, so
        /// calls must come in measurement order. Example with the default constructor, X = 0 and a
        /// reading of 6: P becomes 0.2, K = 0.2 / 1.2 ≈ 0.167, X becomes 1 and P ≈ 0.167.
        /// </summary>
        public double Output(double noisedValue)
        {
            X = A * X;
            P = A * P * A + Q;

            double K = P * H / (H * H * P + R);
            X = X + K * (noisedValue - H * X);
            P = (1.0 - K * H) * P;
            return X;
        }
    }

    public class MeanElements
    {
        public static double GeometricMean(double[] values)
        {
            // Values within 0.01 of zero are dropped so they cannot collapse the product. Example:
            // [2, 8] gives 2^0.5 · 8^0.5 = 4. If nothing remains, the result is 0.
            values = values.Where(x => Math.Abs(x) > 0.01).ToArray();
            if (values.Length > 0)
            {
                double GM = 1;
                double degree = 1 / (double)values.Length;
                foreach (var item in values)
                {
                    // Taking each root before multiplying keeps the running product from
                    // overflowing on long arrays.
                    GM *= Math.Pow(item, degree);
                }
                return GM;
            }
            else
                return 0;
        }

        /// <summary>
        /// Near-zero values are dropped to avoid dividing by them. Example: [2, 8] gives 2 / (0.5 +
        /// 0.125) = 3.2. If nothing remains, this computes 0 / 0, which is NaN.
        /// </summary>
        public static double GetHarmonicMean(double[] values)
        {

            values = values.Where(x => Math.Abs(x) > 0.01).ToArray();
            double HM = 0;

            foreach (var item in values)
            {
                HM += Math.Pow(item, -1d);
            }

            HM = values.Length / HM;
            return HM;
        }
    }

    public class NetworkCommand
    {
        /// <summary>
        /// Only these interface types are considered when looking for a link rate; loopback, tunnel
        /// and other types are ignored.
        /// </summary>
        private static List<NetworkInterfaceType> NetworkTypes = new List<NetworkInterfaceType>()
        {
            NetworkInterfaceType.Ethernet,
            NetworkInterfaceType.Ethernet3Megabit,
            NetworkInterfaceType.FastEthernetT,
            NetworkInterfaceType.FastEthernetFx,
            NetworkInterfaceType.Wireless80211,
            NetworkInterfaceType.AsymmetricDsl,
            NetworkInterfaceType.RateAdaptDsl,
            NetworkInterfaceType.SymmetricDsl,
            NetworkInterfaceType.VeryHighSpeedDsl,
            NetworkInterfaceType.GigabitEthernet
        };

        /// <summary>
        /// Null if no JPEG encoder is registered with GDI+.
        /// </summary>
        public static ImageCodecInfo JpegEncoder { get; } = ImageCodecInfo.GetImageEncoders()
            .FirstOrDefault(x => x.FormatID == ImageFormat.Jpeg.Guid);

        /// <summary>
        /// Tries qualities 100, 90, … 20 and returns the first whose encoded size, padded by 25%,
        /// is below both limits. It returns 0 if none fits. Example: an 80,000-byte encoding counts
        /// as 100,000 and passes a size of 120,000.
        /// </summary>
        public static int MaxQuality(Image image, long size, long sizeEnd = long.MaxValue)
        {
            for (int quality = 100; quality > 10; quality -= 10)
            {
                try
                {
                    using MemoryStream memoryStream = new MemoryStream();
                    EncoderParameters encoderParameters = new EncoderParameters(1);
                    encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    image.Save(memoryStream, JpegEncoder, encoderParameters);
                    // Failed saves are swallowed, and the next lower quality is tried.
                    if (memoryStream.Length * 1.25 < size && memoryStream.Length * 1.25 < sizeEnd)
                        return quality;
                }
                catch (Exception ex)
                {

                }

            }
            return 0;
        }

        /// <summary>
        /// Returns -1 if interfaces cannot be listed or none exist, and 0 if the chosen rate has no
        /// upload value. Otherwise the upload rate is the size limit and the download rate the
        /// second bound.
        /// </summary>
        public static int CheckMaxQuality(Image resourse)
        {
            NetworkInterface[] temp = null;
            Data.Rate rate = new Data.Rate();
            Windows.NetworkInformationWindows networkInformationWindows = new Windows.NetworkInformationWindows();

            try
            {
                temp = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (Exception ex)
            {
                return -1;
            }
            if (temp != null && temp.Length > 0)
            {
                foreach (NetworkInterface network in temp.Where(x => x.OperationalStatus == OperationalStatus.Up &&
                    NetworkTypes.Contains(x.NetworkInterfaceType)))
                {

                    Data.Rate value = networkInformationWindows.GetNetworkRateValue(network.Description);
                    if (value != null)
                    {

                        // The loop stops at the first interface whose upload and download both
                        // exceed a freshly constructed Data.Rate; it does not search for the
                        // fastest one.
                        if (value.DownloadRate > rate.DownloadRate && value.UploadRate > rate.UploadRate)
                        {
                            rate = value;
                            break;
                        }
                    }

                }

                if (rate.UploadRate != 0)
                    return MaxQuality(resourse, (long)rate.UploadRate, (long)rate.DownloadRate);
                else
                    return 0;
            }
            else
                return -1;
        }

        /// <summary>
        /// Runs the upload/download test first; when that test reports false, the result is -1 and
        /// no encoding is tried.
        /// </summary>
        public static async Task<int> GetSequenceForImage(Image resourse)
        {
            if (await GlobalData.remoteRestClient.UploadDownloadTest())
            {
                return CheckMaxQuality(resourse);
            }
            return -1;

        }

        /// <summary>
        /// Uses the same interface selection as CheckMaxQuality but returns the rate itself. Any
        /// failure yields a freshly constructed Data.Rate.
        /// </summary>
        public static Data.Rate IsSequenceForData()
        {
            NetworkInterface[] temp = null;
            Data.Rate rate = new Data.Rate();
            Windows.NetworkInformationWindows networkInformationWindows = new Windows.NetworkInformationWindows();

            try
            {
                temp = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (Exception ex)
            {
                return new Data.Rate();
            }
            if (temp != null && temp.Length > 0)
            {
                foreach (NetworkInterface network in temp.Where(x => x.OperationalStatus == OperationalStatus.Up &&
                    NetworkTypes.Contains(x.NetworkInterfaceType)))
                {

                    Data.Rate value = networkInformationWindows.GetNetworkRateValue(network.Description);
                    if (value != null)
                    {

                        if (value.DownloadRate > rate.DownloadRate && value.UploadRate > rate.UploadRate)
                        {
                            rate = value;
                            break;
                        }
                    }

                }
                return rate;
            }
            else
                return new Data.Rate();
        }
    }

    public class BanachBase
    {
        public double RsQuared { get; set; }
        public double YIntersept { get; set; }
        public double Slope { get; set; }

        /// <summary>
        /// Метод аппроксимации данных линейной зависимостью
        /// </summary>
        public static BanachBase GetLinearRegression(double[] valueTest)
        {
            #region array  		
            double summX;
            double summY;
            double summReg = 0;
            double summX2;
            double summY2;
            double Er;
            double Xc;
            double Yc;
            double XY;
            double denom;
            double denom1;
            double denom2;
            #endregion

            summReg = 0;
            summY = 0;
            summX = 0;
            summX2 = 0;
            summY2 = 0;

            // x is the array index 0 … N-1 and y the stored value. With fewer than two values,
            // denom is zero, so Slope and YIntersept come out as NaN or infinity.
            double N = valueTest.Length;

            for (int i = 0; i < valueTest.Length; i++)
            {
                summReg += i * (valueTest[i] + 1);
                summY += valueTest[i];
                summX += i;
                summY2 += valueTest[i] * valueTest[i];
                summX2 += i * i;
            }

            // denom is the spread of x around its mean, and Slope is denom2 divided by it. The
            // intercept then places the line through the mean point (Xc, Yc).
            denom = summX2 - summX * summX / N;
            XY = N * summReg - summX * summY;
            denom1 = (N * summX2 - summX * summX) * (N * summY2 - summY * summY);
            denom2 = summReg - summX * summY / N;
            Xc = summX / N;

            Yc = summY / N;
            // Er is a correlation-style ratio whose square is reported as RsQuared; a constant y
            // makes denom1 zero, so the result is not finite.
            Er = XY / (Math.Sqrt(denom1));

            return new BanachBase()
            {
                RsQuared = Math.Pow(Er, 2),
                YIntersept = Yc - (denom2 / denom) * Xc,
                Slope = (denom2 / denom)
            };

        }

    }

    /// <summary>
    /// Carries one temperature reading for a device identifier, with a flag for whether the reading
    /// is active.
    /// </summary>
    public class TempInfo
    {
        public string DeviceId { get; set; }
        public double TemperatureValue { get; set; }
        public bool IsActive { get; set; }
    }

    public class UsageTestRequest
    {

    }

}
