using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Service;
using welreTix.netcore.TestForGateway.Models;
using welreTix.netcore.TestForGateway.TestWithPwds.BaseSnmp;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Text;

namespace welreTix.netcore.TestForGateway.TestWithPwds
{
    /// <summary>
    /// Background service that polls every registered device's SNMP visitor every two minutes and
    /// raises tree or report events for the finished ones.
    /// </summary>
    internal class SnmpTestServices : IService
    {
        /// <summary>
        /// Set while the visitor list is being changed; Add does nothing at all while it is true,
        /// so a call during a sweep is dropped rather than queued.
        /// </summary>
        private bool _lock = false;
        private readonly object _sync = new object();
        public int MinutesTryOut { get; set; } = 0;
        public bool CanTree { get; set; } = false;

        public int State { get; set; } = 0;

        public string? Name { get; set; }

        public CancellationTokenSource? Token { get; set; }
        public Guid WikiId { get; private set; }

        public List<SnmpCompatipilityVisitor> _visitors = new List<SnmpCompatipilityVisitor>();

        public event EventHandler<InsertedTree>? TryTree;
        public event EventHandler<WikiReportModel>? GetReport;
        /// <summary>
        /// The polling loop starts here; cancelling Token stops it only before the task begins,
        /// since the loop itself never checks the token.
        /// </summary>
        internal SnmpTestServices()
        {
            Token = new CancellationTokenSource();
            Task.Factory.StartNew(async () =>
            {
                await MakeTransaction();
            }, Token.Token);
        }

        private async Task MakeTransaction()
        {
            // Runs until the process ends: gather, emit, then wait 120000 ms (two minutes) before
            // the next round.
            while (true)
            {
                List<Task<List<SnmpTestData>>> tasks = new List<Task<List<SnmpTestData>>>();

                lock (_sync)
                {
                for (int i = 0; i < _visitors.Count; i++)
                {
                    tasks.Add(_visitors[i].GetData());
                }
                }

                Task[] waitTasks = tasks.ToArray();
                // Blocks this pool thread until every visitor has returned its data, so one slow
                // visitor holds back the whole round.
                try
                {
                    Task.WaitAll(waitTasks);
                }
                catch (AggregateException)
                {
                }
                _lock = true;
                List<SnmpTestData> dataAccess = new List<SnmpTestData>();

                // Walks backwards so RemoveAt(i) does not shift the indices still to be visited;
                // tasks[i] stays paired with _visitors[i] because both lists were built in the
                // same order.
                lock (_sync)
                {
                for (int i = Math.Min(tasks.Count, _visitors.Count) - 1; i >= 0; i--)
                {
                    // Only visitors whose results are complete are emitted and dropped; the rest
                    // are polled again in the next round.
                    if (_visitors[i].IsAll && tasks[i].Status == TaskStatus.RanToCompletion)
                    {
                        dataAccess.AddRange(tasks[i].Result);
                        _visitors.RemoveAt(i);
                    }
                }
                }
                _lock = false;
                if (dataAccess.Count > 0)
                {
                    if (dataAccess.Any(y => y.IsTree))
                    {
                        // The whole batch of tree entries goes as the sender with a null event
                        // argument; subscribers (TestFactory) take a list sender item by item.
                        TryTree?.Invoke(TransformToTree(dataAccess.Where(y=>y.IsTree)), null);
                    }
                    if (dataAccess.Any(y => !y.IsTree))
                    {
                        GetReport?.Invoke(TransformToReport(dataAccess.Where(y => !y.IsTree)), null);
                    }
                }
                await Task.Delay(120000);
            }
        }
        /// <summary>
        /// Updates an existing visitor for the same DeviceId, or creates one; the call is skipped
        /// entirely if the sweep currently holds _lock.
        /// </summary>
        public async Task Add(WikiService wiki)
        {
            lock (_sync)
            {
            if (!_lock)
            {
                _lock = true;
                bool IsIn = false;
                for (int i = 0; i < _visitors.Count; i++)        
                {
                    if (wiki.DeviceId == _visitors[i].DeviceId)
                    {
                        _visitors[i].Init(wiki);
                        IsIn = true;
                        break;
                    }
                }
                if (!IsIn)
                {
                    SnmpCompatipilityVisitor visitor = new SnmpCompatipilityVisitor();
                    visitor.Init(wiki);
                    _visitors.Add(visitor);
                }
                _lock = false;
            }
            }
        }

        private List<WikiReportModel> TransformToReport(IEnumerable<SnmpTestData> enumerable)
        {
            List<WikiReportModel> list = new List<WikiReportModel>();
            foreach (SnmpTestData item in enumerable)
            {
                list.Add(
                    TransformElement(item)
                    );
            }
          
            return list;
        }

        private List<InsertedTree> TransformToTree(IEnumerable<SnmpTestData> enumerable)
        {
            List<InsertedTree> list = new List<InsertedTree>();
            foreach (SnmpTestData item in enumerable)
            {
                list.Add(
                    TransformTreeElement(item)
                    );
            }
            return list;
        }

        private WikiReportModel TransformElement(SnmpTestData item)
        {
            return new WikiReportModel
            {
                WikiId = item.WikiId,
                DeviceId = item.DeviceId,
                Name = item.Name,
                Value = TransformElementValue(item.Snmp, item.Result)
            };
        }

        /// <summary>
        /// Serializes one JSON array entry per queried OID or group name, each carrying the SNMP
        /// type and its list of values; an empty result gives "[]".
        /// </summary>
        private string TransformElementValue(ServiceRecognizer.SnmpType snmp, Dictionary<string, List<OidValue>> result)
        {
            List<SnmpConverterType> list = new List<SnmpConverterType>();
            foreach (KeyValuePair<string, List<OidValue>> keyValuePair in result)
            {
                list.Add(new SnmpConverterType
                {
                    OidAsk = keyValuePair.Key,
                    SnmpType = snmp,
                    Values = keyValuePair.Value
                });
            }
            return JsonConvert.SerializeObject(list);
        }

        private InsertedTree TransformTreeElement(SnmpTestData item)
        {
            return new InsertedTree
            {
                Id = item.DeviceId,
                Name = item.Name,
                Value = TransformToTreeElement(item.Snmp, item.Result)
            };

        }
        /// <summary>
        /// Tree values are the same JSON as reports, UTF-8 encoded and gzip-compressed.
        /// </summary>
        private byte[] TransformToTreeElement(ServiceRecognizer.SnmpType snmp, Dictionary<string, List<OidValue>> result)
        {
            string stringResult = TransformElementValue(snmp, result);

            using (MemoryStream originalStream = new MemoryStream(Encoding.UTF8.GetBytes(stringResult)))
            using (MemoryStream compressedStream = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray, otherwise the final block and
                // trailer are not yet written to compressedStream.
                using (var gzip = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    CopyTo(originalStream, gzip);
                }

                return compressedStream.ToArray();
            }
        }
        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0.
        /// </summary>
        private void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
        /// <summary>
        /// Removes only the first visitor with this id; the retry loop repeats RemoveAt until it
        /// stops throwing.
        /// </summary>
        public async Task Stop(Guid id)
        {
            lock (_sync)
            {
            for (int i = 0; i < _visitors.Count; i++)
            {
                if (_visitors.ElementAt(i).DeviceId == id)
                {
                    bool IsCorect = false;
                    do
                    {
                        try
                        {
                            _visitors.RemoveAt(i);
                            IsCorect = true;
                        }
                        catch (Exception)
                        {
                        }

                    } while (!IsCorect);
                    break;
                }
            }
            }
        }
    }
}
