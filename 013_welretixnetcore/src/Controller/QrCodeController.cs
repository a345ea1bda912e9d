/*
 * Renders a 500 by 500 QR code PNG for this device into the QR folder under the agent home. Its
 * content is an environment-specific URL prefix followed by the encrypted JSON of a
 * QRCodeContentModel that holds the device ID and the device content type. Any failure is logged
 * and reported as false rather than thrown.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static System.Net.WebRequestMethods;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.Windows.Compatibility;

using welreTix.netcore;

namespace welreTix.netcore.Controller
{
    public class QrCodeController
    {
        private readonly ILogger _logger;

        public QrCodeController(ILogger<object> logger)
        {
            _logger = logger;
        }

        public async Task<bool> CreateDeviceQR()
        {
            try
            {
                string deviceQrImagePath = Path.Combine(GlobalData.PATH_AGENT_HOME, "QR", "welreTix_deviceQR.png");
                var options = new QrCodeEncodingOptions
                {
                    DisableECI = true,
                    CharacterSet = "UTF-8",
                    Width = 500,
                    Height = 500
                };
#pragma warning disable CA1416

                // CA1416 is suppressed around this block because the BarcodeWriter from
                // ZXing.Windows.Compatibility produces a System.Drawing bitmap, which is
                // Windows-only.
                var writer = new BarcodeWriter
                {
                    Format = ZXing.BarcodeFormat.QR_CODE,
                    Options = options
                };

                QRCodeContentModel model = new QRCodeContentModel()
                {
                    ContentType = QRCodeContentType.device,
                    ReferenceID = GlobalData.DeviceId
                };

                // Any environment value other than the three named ones falls back to the Local
                // prefix.
                var qrCodeStart = string.Empty;
                switch (GlobalData.CurrentEnviroment)
                {
                    case EnviromentState.Local:
                        qrCodeStart = "https://qrcode-local.example/?webticket=";
                        break;
                    case EnviromentState.Preview:
                        qrCodeStart = "https://qrcode-preview.example/?webticket=";
                        break;
                    case EnviromentState.Productiv:
                        qrCodeStart = "https://qrcode.example/?webticket=";
                        break;
                    default:
                        qrCodeStart = "https://qrcode-local.example/?webticket=";
                        break;
                }

                // The model is serialized before encryption, so the QR holds encrypted JSON rather
                // than the plain device ID.
                var encryptedContentModel = await EncryptDecrypt.EncryptStringAsync("<QR_ENCRYPTION_PASSWORD>", JsonConvert.SerializeObject(model));

                // If the QR folder does not exist, saving throws, and the catch turns that into a
                // false result.
                writer.Write(qrCodeStart + encryptedContentModel).Save(deviceQrImagePath);
#pragma warning restore CA1416
            }
            catch (Exception ex)
            {
                _logger.LogError("CreateDeviceQR: " + ex);
                return false;
            }

            return true;
        }
    }
}
