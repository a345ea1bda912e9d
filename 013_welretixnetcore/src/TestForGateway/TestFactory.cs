using welreTix.netcore;
using welreTix.netcore.Controller.ServiceRecognizer;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.TestForGateway.Models;
using welreTix.netcore.TestForGateway.TestsWithoutPWD;
using welreTix.netcore.TestForGateway.TestWithPwds;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WUApiLib;

namespace welreTix.netcore.TestForGateway
{
    /// <summary>
    /// Owns the discovery services, subscribes to their report and tree events and drains both
    /// queues in background loops started by the constructors.
    /// </summary>
    class TestFactory
    {
        public List<IService> services = new List<IService>()
        {
               new SnmpTestServices(),
               new NewUPNPDealService(),
               new PortService(),
               new LLPDService(),
               new RouterSniffer(),
               new FritzboxFullSnifferService()
        };
        ConcurrentQueue<InsertedTree> treeQueue = new ConcurrentQueue<InsertedTree>();
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        ConcurrentQueue<WikiReportModel> wikis = new ConcurrentQueue<WikiReportModel>();
        List<WikiService> wikiServices = new List<WikiService>();
        private bool _waited;
        /// <summary>
        /// _waited is true only while GetWiki runs.
        /// </summary>
        internal void Update()
        {
            _waited = true;
            wikiServices = GlobalData.hardwareRestClient.GetWiki();
            _waited = false;
        }
        /// <summary>
        /// Uses every service in the list and loads its device list from the hardware REST client.
        /// </summary>
        internal TestFactory(CancellationTokenSource token)
        {
            cancellationTokenSource = token;
            var a = Task.Factory.StartNew(async () => { await StartCheckWikisQueue(); }, cancellationTokenSource.Token);
            var aba = Task.Factory.StartNew(async () => { await Renew(); }, cancellationTokenSource.Token);
            Initialize();
        }
        /// <summary>
        /// Hooks up only the services whose Name equals a Name in the given list. Renew then starts
        /// from an empty device list instead of the server's.
        /// </summary>
        internal TestFactory(CancellationTokenSource token, List<ServiceClass> services)
        {
            cancellationTokenSource = token;
            var a = Task.Factory.StartNew(async () => { await StartCheckWikisQueue(); }, cancellationTokenSource.Token);
            var aba = Task.Factory.StartNew(async () => { await Renew(services); }, cancellationTokenSource.Token);
            Initialize(services);

        }
        /// <summary>
        /// With no list, every service is hooked up; with a list, services without an exact name
        /// match raise events that nobody handles here.
        /// </summary>
        void Initialize(List<ServiceClass>? serviceNames = null)
        {
            if (serviceNames == null)
            {
                for (int i = 0; i < services.Count; i++)
                {
                    services[i].GetReport += TestFactory_GetReport;
                    services[i].TryTree += TestFactory_TryTree;
                }
            }

            else
            {
                for (int i = 0; i < services.Count; i++)
                {

                    if (serviceNames.Any(y => y.Name == services[i].Name))
                    {
                        services[i].GetReport += TestFactory_GetReport;
                        services[i].TryTree += TestFactory_TryTree;
                    }
                }
            }
        }

        /// <summary>
        /// A non-null tree is queued on its own. With a null tree, a sender that is a
        /// List&lt;InsertedTree&gt; is queued item by item, and any other sender is ignored.
        /// </summary>
        private void TestFactory_TryTree(object? sender, InsertedTree e)
        {
            if (e != null)
            {
                treeQueue.Enqueue(e);
                return;
            }
            var obj = sender as List<InsertedTree>;
            if (obj != null)
            {
                foreach (var tree in obj)
                {
                    treeQueue.Enqueue(tree);
                }
            }
        }
        /// <summary>
        /// Same rule as for trees: a single report, or a List&lt;WikiReportModel&gt; passed as
        /// sender when the report is null.
        /// </summary>
        private void TestFactory_GetReport(object? sender, WikiReportModel e)
        {
            if (e != null)
            {
                wikis.Enqueue(e);
                return;
            }
            var obj = sender as List<WikiReportModel>;
            if (obj != null)
            {
                foreach (var a in obj)
                {
                    wikis.Enqueue(a);
                }
            }
        }

        internal void Stop()
        {
            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Empties both queues every 100000 ms (100 seconds) into local lists. The loop never
        /// checks the token, so cancelling does not end it.
        /// </summary>
        private async Task StartCheckWikisQueue()
        {
            while (true)
            {
                List<InsertedTree> trees = new List<InsertedTree>();
                List<WikiReportModel> wiki = new List<WikiReportModel>();
                while (treeQueue.TryDequeue(out var result))
                {
                    trees.Add(result);
                }
                while (wikis.TryDequeue(out var result))
                {
                    wiki.Add(result);
                }
                await Task.Delay(100000);
            }
        }
        /// <summary>
        /// Guid.Empty stands for this gateway's own DeviceId. Only the first service whose Name is
        /// contained in the given name is stopped.
        /// </summary>
        internal async Task Stop(Guid deviceId,string name)
        {
            if (deviceId == Guid.Empty)
                deviceId = GlobalData.DeviceId;
            for (int i = 0; i < services.Count; i++)
            {
                if (name.Contains(services[i].Name))
                {
                    await services[i].Stop(deviceId);
                    return;
                }
            }
        }

        /// <summary>
        /// A null list loads the device list from the server. A null list is not greater than zero,
        /// so the refresh loop starts only for a non-empty list.
        /// </summary>
        async Task Renew(List<ServiceClass> services = null)
        {
             if (services == null) { wikiServices = GlobalData.hardwareRestClient.GetWiki();}
              
              if (services != null && services.Count > 0)
                {
                    wikiServices = new List<WikiService>();
                await RenewStart();
                }
        }
        private async Task RenewStart()
        {
            // Every 21600000 ms (six hours), each device entry is handed to the first service
            // whose Name is contained in the entry's Name.
            while (true)
            {
                if (wikiServices != null && wikiServices.Count > 0)
                {
                for (int i = 0; i < wikiServices.Count; i++)
                {
                    for (int j = 0; j < this.services.Count; j++)
                    {
                        if (wikiServices[i].Name.Contains(this.services[j].Name))
                        {
                          await this.services[j].Add(wikiServices[i]);
                          break;
                        }
                    }
                }
                }
                    await Task.Delay(21600000);
             }
        }
    }
}
