using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// The group policy report: the resultant set of policy gpresult writes in the user's session (the session helper's
    /// -GetGpoReport; its gpoReport.xml reaches GlobalData.GpoReportXmlString), read as Rsop and sent as JSON.
    /// </summary>
    public class GpoWindowsReport : IReport
    {
        /// <summary>
        /// How long the session helper gets to write the report.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The JSON of the report at hand; null when there is none or it cannot be read.
        /// </summary>
        public string GetReportJson()
        {
            var xml = GlobalData.GpoReportXmlString;
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            try
            {
                // Rsop knows the registry extension only; the other extensions gpresult lists (security, scripts …)
                // are left out, as the serializer cannot read an extension type it does not know.
                var document = XDocument.Parse(xml);
                XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                document.Descendants().Where(y => y.Name.LocalName == "ExtensionData"
                    && y.Elements().Any(x => x.Name.LocalName == "Extension" && !((string)x.Attribute(xsi + "type") ?? "").EndsWith(":RegistrySettings"))).Remove();
                using var reader = document.CreateReader();
                var rsop = (Rsop)new XmlSerializer(typeof(Rsop)).Deserialize(reader);
                return JsonConvert.SerializeObject(rsop);
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GpoWindowsReport: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Has the session helper write a new report and gives its JSON once it arrived (or after the wait).
        /// </summary>
        public async Task<string> GetReportJsonAsync()
        {
            GlobalData.GpoReportXmlString = null;
            if (GlobalData.UserSessionController != null && GlobalData.UserSessionController.StartUserSessionProccess("-GetGpoReport"))
            {
                var until = DateTime.UtcNow + Wait;
                while (string.IsNullOrEmpty(GlobalData.GpoReportXmlString) && DateTime.UtcNow < until)
                {
                    await Task.Delay(1000);
                }
            }
            return GetReportJson();
        }
    }
}
