using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.SmartHome.FritzBox.FritboxApi;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.SmartHome.FritzBox;
using welreTix.netcore.TestForGateway.Models;
using Newtonsoft.Json;

namespace welreTix.netcore.TestForGateway.TestWithPwds
{
    /// <summary>
    /// Logs in to a home router with stored credentials and reports the result once. A device
    /// counts as busy while its DeviceId holds a token in the dictionary.
    /// </summary>
    class FritzboxFullSnifferService : IService
    {
        public string Name { get; set; } = "FritzboxFullSniffer";
        public int MinutesTryOut { get; set; }
        public bool CanTree { get; set; }
        public int State { get; set; }
        public CancellationTokenSource Token { get; set; }
        public Dictionary<Guid, string> Names { get; set; }
        private Dictionary<Guid, CancellationTokenSource> CancellationTokenSource = new Dictionary<Guid, CancellationTokenSource>();

        public event EventHandler<InsertedTree> TryTree;
        public event EventHandler<WikiReportModel> GetReport;

        public async Task Add(WikiService wiki)
        {
            // A DeviceId that already has a token is skipped, so a device gets only one run at a
            // time.
            if (!CancellationTokenSource.ContainsKey(wiki.DeviceId))
            {
                CancellationTokenSource newtoken = new CancellationTokenSource();
                CancellationTokenSource.Add(wiki.DeviceId, newtoken);
                // Without username data or an IP, the token stays registered, so later calls for
                // this device are ignored.
                if (wiki.UsernameDevice != null&&wiki.Ip!=null)
                {
                    if(IPAddress.TryParse(wiki.Ip,out var ip))
                    {
                        var _password = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.DecryptString(wiki.UsernameDevice.UserPassword);
                        // An empty decrypted password frees the DeviceId so a later Add can try
                        // again.
                        if (string.IsNullOrEmpty(_password))
                        {
                            CancellationTokenSource.Remove(wiki.DeviceId);
                            return;
                        }
                        var ping = new System.Net.NetworkInformation.Ping();
                        // A synchronous ping gates the login. Any status other than Success frees
                        // the DeviceId.
                        var pingresult = ping.Send(ip);
                        if (pingresult != null && pingresult.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            OverVieweClient vieweClient = new OverVieweClient();
                            // The login runs in the background; Add returns before it ends.
                            Task.Factory.StartNew(async () =>
                            {
                                var res = await vieweClient.Ge(wiki.Ip, wiki.UsernameDevice.Username, _password);
                                // Only a non-null result frees the DeviceId. A null result keeps
                                // it registered, so this device is not tried again.
                                if (res != null)
                                {
                                    GetReport?.Invoke(null, Transform(res, wiki));
                                    CancellationTokenSource.Remove(wiki.DeviceId);
                                }
                            }, newtoken.Token);
                        }
                        else
                        {
                            CancellationTokenSource.Remove(wiki.DeviceId);
                        }
                    }
                    else
                    {
                        CancellationTokenSource.Remove(wiki.DeviceId);
                    }

                }
            }
        }
        /// <summary>
        /// The result list is stored as one JSON string under this service's Name.
        /// </summary>
        WikiReportModel Transform(List<string>res, WikiService wiki)
        {
            return new WikiReportModel()
            {
                DeviceId = wiki.DeviceId,
                WikiId = wiki.WikiId,
                Name = Name,
                Value = JsonConvert.SerializeObject(res)
            };
        }
        /// <summary>
        /// Cancels the device's token and waits one second. The entry stays in the dictionary, so
        /// this device is still seen as busy.
        /// </summary>
        public async Task Stop(Guid id)
        {
            if (CancellationTokenSource.ContainsKey(id))
            {
                CancellationTokenSource[id].Cancel();
                await Task.Delay(1000);
            }
        }
    }
}
