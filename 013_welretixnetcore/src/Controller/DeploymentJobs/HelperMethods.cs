using Microsoft.Extensions.Logging;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// PowerShell work of the deployment jobs: printers and the OCR script.
    /// </summary>
    public class HelperMethods
    {
        private readonly ILogger<object> _logger;

        public HelperMethods(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Adds the printer named printerName: a "\\server\printer" address as a shared printer
        /// connection, any other address as a TCP/IP port with the IPP class driver.
        /// </summary>
        public async Task<bool> CreatePrinterAsync(string printerName, string address, CancellationToken ct)
        {
            var script = address != null && address.StartsWith(@"\\")
                ? "param([string]$Name, [string]$Address)\nAdd-Printer -ConnectionName $Address\n@{ReturnCode = 0; ReturnString = $Name}"
                : "param([string]$Name, [string]$Address)\nif (-not (Get-PrinterPort -Name $Address -ErrorAction SilentlyContinue)) { Add-PrinterPort -Name $Address -PrinterHostAddress $Address }\nAdd-Printer -Name $Name -DriverName 'Microsoft IPP Class Driver' -PortName $Address\n@{ReturnCode = 0; ReturnString = $Name}";

            return await RunPrinterScriptAsync(script, printerName, address, ct);
        }

        public async Task<bool> RemovePrinterAsync(string printerName, string address, CancellationToken ct)
        {
            var script = "param([string]$Name, [string]$Address)\nRemove-Printer -Name $Name\n@{ReturnCode = 0; ReturnString = $Name}";

            return await RunPrinterScriptAsync(script, printerName, address, ct);
        }

        private async Task<bool> RunPrinterScriptAsync(string script, string printerName, string address, CancellationToken ct)
        {
            try
            {
                var parameters = new List<DeploymentDataSettingParameterDto>
                {
                    new DeploymentDataSettingParameterDto { Name = "Name", Value = printerName?.Trim(), Type = "string" },
                    new DeploymentDataSettingParameterDto { Name = "Address", Value = address?.Trim(), Type = "string" }
                };
                var output = await PowerShellExeCompat.RunCommandCompatAsyncV2(script, parameters, DeploymentScriptReturnValueType.None, TimeSpan.FromMinutes(5), true, ct);

                return output.Any(x => x.ImmediateBaseObject is System.Collections.Hashtable hash && hash.ContainsKey("ReturnCode") && Convert.ToInt32(hash["ReturnCode"]) == 0);
            }
            catch (Exception ex)
            {
                _logger.LogError("Printer script: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the OCR script (ocr.ps1 beside the agent) with the people identity and raw device id
        /// of the request and the target of endData, where given.
        /// </summary>
        public static async Task<bool> ExecutePowershellOcr(NotifyResultRequest request, CancellationToken ct, OcrEndData endData)
        {
            var scriptPath = Path.Combine(GlobalData.PATH_AGENT_HOME, "ocr.ps1");
            if (!File.Exists(scriptPath))
            {
                GlobalData.logger.LogError("ExecutePowershellOcr: no script " + scriptPath);
                return false;
            }

            var parameters = new List<DeploymentDataSettingParameterDto>();
            if (request?.InHere != null)
            {
                parameters.Add(new DeploymentDataSettingParameterDto { Name = "PIID", Value = request.InHere.PIID, Type = "string" });
                parameters.Add(new DeploymentDataSettingParameterDto { Name = "RawDeviceID", Value = request.InHere.RawDeviceID, Type = "string" });
            }
            if (!string.IsNullOrEmpty(endData?.Url))
                parameters.Add(new DeploymentDataSettingParameterDto { Name = "Url", Value = endData.Url, Type = "string" });
            if (!string.IsNullOrEmpty(endData?.Options))
                parameters.Add(new DeploymentDataSettingParameterDto { Name = "Options", Value = endData.Options, Type = "string" });

            var output = await PowerShellExeCompat.RunCommandCompatAsyncV2(File.ReadAllText(scriptPath), parameters, DeploymentScriptReturnValueType.None, TimeSpan.FromMinutes(15), true, ct);

            return output.Any(x => x.ImmediateBaseObject is System.Collections.Hashtable hash && hash.ContainsKey("ReturnCode") && Convert.ToInt32(hash["ReturnCode"]) == 0);
        }
    }
}
