/*
 * Keeps a pool of deployment mappings in memory, mirrors their ids one GUID per line in deploy.tml
 * so they can be restored after a restart, and persists at most one Windows Update deployment as
 * JSON so it survives a reboot. Init restores the pending update, reads the stored ids and opens
 * the single writer that AddToFiles, ReWriteFile and RemoveFromFile share. AddDeployment(s),
 * EnqueueAll, GetFromService and Restart feed the pool, and GetDeployment drains it, picks one due
 * item and puts the rest back. Loading, saving, completing and reading the pending update state
 * all go through the one-slot semaphore _pendingGate.
 */
namespace welreTix.netcore.Instance.Hubs.DataConnectors
{
    #region Using
    using welreTix.netcore;
    using welreTix.netcore.Data;
    using welreTix.netcore.DataLogs;
    using welreTix.netcore.Enum;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.PerformanceData;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;  
    #endregion

    class DeploymentQueue
    {
        #region Variables    
        /// <summary>
        /// Write-only stream over the id file; null means the file has not been opened yet, and
        /// AddToFiles and Init use that to decide whether to open it. ReWriteFile and
        /// RemoveFromFile use it directly, so one of those two must run first.
        /// </summary>
        StreamWriter _writer;
        /// <summary>
        /// Token captured by Init; it is later passed to the background retries that Reform starts.
        /// </summary>
        CancellationToken _ct;
        string _name;
        readonly string _pendingWindowsUpdatePath;
        PendingWindowsUpdateState _pendingWindowsUpdate;
        /// <summary>
        /// Stamped with the current UTC time by AddDeployments whenever an added item has a
        /// positive Index.
        /// </summary>
        Memento _taskWaited = new Memento();
        /// <summary>
        /// Ids that RemoveFromFile searches before touching the file. Init and AddDeployment
        /// enqueue MappingID here, while GetFromService and GetData enqueue DeploymentDataID.
        /// </summary>
        ConcurrentQueue<Guid> _deploysToAdd = new ConcurrentQueue<Guid>();
        /// <summary>
        /// Unordered pool: order and de-duplication by MappingID are applied only when
        /// GetDeployment drains it, so enqueue order does not matter.
        /// </summary>
        ConcurrentQueue<DeploymentMappingDto> queues = new ConcurrentQueue<DeploymentMappingDto>();   
        /// <summary>
        /// Ids that AddToFiles found in the file when it opened the writer; Init uses them instead
        /// of rereading the file once the writer exists, and RemoveFromFile purges from them.
        /// </summary>
        List<Guid> _currentId = new List<Guid>();
        /// <summary>
        /// Initial and maximum count are both 1, so only one holder at a time; unlike lock, it can
        /// be held across the awaits below.
        /// </summary>
        readonly SemaphoreSlim _pendingGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Minimum gap between two attempts of a pending update that is not waiting for a reboot.
        /// </summary>
        static readonly TimeSpan PendingRetryInterval = TimeSpan.FromMinutes(2);
        #endregion

        #region Startup
        internal DeploymentQueue(string path)
        {
            // Both files sit in the same directory, so SavePendingWindowsUpdateAsync only needs to
            // create that one directory.
            _name = Path.Combine(path, "deploy.tml");
            _pendingWindowsUpdatePath = Path.Combine(path, "pending-windows-update.json");
        }
        #endregion

        #region Methods
        /// <summary>
        /// JSON shape of the pending update file; BootUtc records the boot time at saving so
        /// IsPendingReady can tell whether the machine has restarted since.
        /// </summary>
        sealed class PendingWindowsUpdateState
        {
            public DeploymentMappingDto Deployment { get; set; }
            public string Status { get; set; } = string.Empty;
            public DateTime LastAttemptUtc { get; set; }
            public DateTime BootUtc { get; set; }
        }

        /// <summary>
        /// Now minus the milliseconds since system start; for example, at 12:00 with 30 minutes of
        /// uptime it gives 11:30. The 64-bit tick count does not wrap, but two calls still differ
        /// by a little drift, hence the tolerance in IsPendingReady.
        /// </summary>
        static DateTime GetBootUtc() => DateTime.UtcNow - TimeSpan.FromMilliseconds(Environment.TickCount64);

        /// <summary>
        /// Gate-held load that logs any failure instead of throwing, so Init and GetDeployment
        /// carry on without a pending update.
        /// </summary>
        async Task LoadPendingWindowsUpdateAsync()
        {
            await _pendingGate.WaitAsync().ConfigureAwait(false);
            try
            {
                await LoadPendingWindowsUpdateCoreAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError(ex, "Unable to restore pending Windows Update deployment.");
            }
            finally
            {
                _pendingGate.Release();
            }
        }

        /// <summary>
        /// Caller must hold _pendingGate. It returns early when a state is already in memory or no
        /// file exists, so the file is read only on the first need after start or after the state
        /// was cleared.
        /// </summary>
        async Task LoadPendingWindowsUpdateCoreAsync()
        {
            if (_pendingWindowsUpdate != null || !File.Exists(_pendingWindowsUpdatePath))
                return;

            string json = await File.ReadAllTextAsync(_pendingWindowsUpdatePath).ConfigureAwait(false);
            _pendingWindowsUpdate = JsonConvert.DeserializeObject<PendingWindowsUpdateState>(json);
            if (_pendingWindowsUpdate?.Deployment == null)
                throw new InvalidDataException("Pending Windows Update mapping is missing.");
        }

        /// <summary>
        /// Keeps a single pending update: any earlier one is replaced. The JSON goes to a .tmp file
        /// first and is then moved over the real path, so the file is swapped whole rather than
        /// half-written. Memory is updated only after the move succeeds; any exception reaches the
        /// caller after the gate is released.
        /// </summary>
        internal async Task SavePendingWindowsUpdateAsync(DeploymentMappingDto deployment, string status)
        {
            if (deployment == null)
                throw new ArgumentNullException(nameof(deployment));

            await _pendingGate.WaitAsync().ConfigureAwait(false);
            try
            {
                await LoadPendingWindowsUpdateCoreAsync().ConfigureAwait(false);
                PendingWindowsUpdateState state = new PendingWindowsUpdateState()
                {
                    Deployment = deployment,
                    Status = status ?? string.Empty,
                    LastAttemptUtc = DateTime.UtcNow,
                    BootUtc = GetBootUtc()
                };

                Directory.CreateDirectory(Path.GetDirectoryName(_pendingWindowsUpdatePath));
                string temporaryPath = _pendingWindowsUpdatePath + ".tmp";
                await File.WriteAllTextAsync(temporaryPath, JsonConvert.SerializeObject(state)).ConfigureAwait(false);
                File.Move(temporaryPath, _pendingWindowsUpdatePath, true);
                _pendingWindowsUpdate = state;
                GlobalData.logger.LogInformation("Windows Update deployment retained: MappingId={MappingId}, Status={Status}",
                    deployment.MappingID, state.Status);
            }
            finally
            {
                _pendingGate.Release();
            }
        }

        /// <summary>
        /// Clears only when the stored mapping matches, so completing some other id leaves a
        /// different pending update in place; the file is deleted before the memory state is
        /// cleared.
        /// </summary>
        internal async Task CompletePendingWindowsUpdateAsync(Guid mappingId)
        {
            await _pendingGate.WaitAsync().ConfigureAwait(false);
            try
            {
                await LoadPendingWindowsUpdateCoreAsync().ConfigureAwait(false);
                if (_pendingWindowsUpdate?.Deployment?.MappingID != mappingId)
                    return;

                if (File.Exists(_pendingWindowsUpdatePath))
                    File.Delete(_pendingWindowsUpdatePath);

                _pendingWindowsUpdate = null;
            }
            finally
            {
                _pendingGate.Release();
            }
        }

        /// <summary>
        /// Returns an empty string both when nothing is pending and when another mapping is
        /// pending.
        /// </summary>
        internal async Task<string> GetPendingWindowsUpdateStatusAsync(Guid mappingId)
        {
            await _pendingGate.WaitAsync().ConfigureAwait(false);
            try
            {
                await LoadPendingWindowsUpdateCoreAsync().ConfigureAwait(false);
                return _pendingWindowsUpdate?.Deployment?.MappingID == mappingId
                    ? _pendingWindowsUpdate.Status
                    : string.Empty;
            }
            finally
            {
                _pendingGate.Release();
            }
        }

        /// <summary>
        /// WaitingForReboot (any case) becomes ready only once the boot time differs from the saved
        /// one by more than two minutes. For example, saved at 08:00 and rebooted at 10:00 gives a
        /// 120-minute gap, so it is ready, while without a reboot only drift separates them. Any
        /// other status is ready two minutes after LastAttemptUtc: tried at 10:00, ready at 10:02.
        /// </summary>
        static bool IsPendingReady(PendingWindowsUpdateState state)
        {
            if (state?.Deployment == null)
                return false;

            if (string.Equals(state.Status, "WaitingForReboot", StringComparison.OrdinalIgnoreCase))
                return Math.Abs((GetBootUtc() - state.BootUtc).TotalMinutes) > 2;

            return (DateTime.UtcNow - state.LastAttemptUtc) >= PendingRetryInterval;
        }

        /// <summary>
        /// Adds the server's first deploys to the pool only, not to the id file or _deploysToAdd; a
        /// null reply changes nothing.
        /// </summary>
        internal async Task Restart(CancellationToken token)
        {
            List<DeploymentMappingDto> dtos = await GlobalData.hardwareRestClient.GetFirstDeploys(token);
            if(dtos == null)
                return;

            foreach (DeploymentMappingDto dto in dtos)
                queues.Enqueue(dto);
        }

        /// <summary>
        /// The first call reads ids from the file and opens the writer, while later calls reuse
        /// _currentId. It returns false only when the deployment list is null.
        /// </summary>
        internal async Task<bool> Init(CancellationToken token)
        {
            _ct = token;
            await LoadPendingWindowsUpdateAsync().ConfigureAwait(false);

            List<Guid> deploymentsId;
            if (_writer == null )
            {
                // Reading first matters: when the file is missing, GetFromFile creates it with
                // restricted permissions before CreateStream could create it with default ones.
                deploymentsId = await GetFromFile();
                await CreateStream();
            }
            else
            {
                deploymentsId = _currentId.Distinct().ToList();
            }

            if (deploymentsId.Count>0)
            {
                List<DeploymentMappingDto> deployments = null;
                try
                {
                    deployments = new List<DeploymentMappingDto>();
                }
                catch (Exception ex)
                {
                    await Reform(deploymentsId, ex.Message);
                    return true;
                }
                
                if (deployments == null)
                    return false;
                else if (deployments.Count == 0)
                {
                    await _writer.FlushAsync();
                    _writer.BaseStream.SetLength(0);
                    _writer.BaseStream.Position = 0;
                }
                else
                {
                    try
                    {
                        await ReWriteFile(deployments.Select(y => y.MappingID));
                    }
                    catch (Exception)  
                    {}

                    foreach (DeploymentMappingDto deployment in deployments)
                    {
                        queues.Enqueue(deployment);
                        _deploysToAdd.Enqueue(deployment.MappingID);
                    }
                }
            }                
            return true;
        } 

        /// <summary>
        /// Unlike Restart it passes no token, logs and returns false on a null reply, and records
        /// each DeploymentDataID in _deploysToAdd.
        /// </summary>
        public async Task<bool> GetFromService(CancellationToken token)
        {
             List<DeploymentMappingDto> dtos = await GlobalData.hardwareRestClient.GetFirstDeploys();
            if(dtos == null)
            {
                GlobalData.logger.LogError("GetFromService dtos is NULL");
                return false;
            }
            GlobalData.logger.LogInformation("GetFromService dtos success");
            if (dtos.Count > 0)
            {
                GlobalData.logger.LogInformation("GetFromService dtos found count?" + dtos.Count);
                foreach (DeploymentMappingDto dto in dtos)
                {
                    queues.Enqueue(dto);
                    _deploysToAdd.Enqueue(dto.DeploymentDataID);
                }
            }
            return true;
        }

        private async Task CreateStream()
        {
            // OpenOrCreate keeps the existing content and starts at position 0;
            // FileShare.ReadWrite lets other handles open the file alongside this one.
            FileStream fs = new FileStream(_name, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
            _writer = new StreamWriter(fs);
        }

        /// <summary>
        /// Flushing before the truncation keeps buffered text from landing after it. The ids are
        /// then written one per line with a trailing newline: two ids give "a\nb\n", and none gives
        /// a lone newline, which GetFromFile skips because it does not parse.
        /// </summary>
        async Task ReWriteFile(IEnumerable<Guid> enumerable)
        {
            await _writer.FlushAsync();
            _writer.BaseStream.SetLength(0);
            _writer.BaseStream.Position = 0;
            string result = string.Join(Environment.NewLine, enumerable);
            await _writer.WriteAsync(result + Environment.NewLine);
            await _writer.FlushAsync();
        }

        /// <summary>
        /// Restricts the new file by OS and logs when it still does not exist afterwards.
        /// </summary>
        void CreateFile(string result)
        {
            if (GlobalData.CurrentOS == OSType.Windows)
                CreateFileWindows();
            else
                CreateFileBatch();
            if (!File.Exists(_name))
                GlobalData.logger.LogError("File not exist " + _name);
        }

        /// <summary>
        /// Creates an empty file readable and writable by its owner only; failures are logged, not
        /// thrown.
        /// </summary>
        void CreateFileBatch()
        {
            try
            {
                File.WriteAllText(_name, "");
                File.SetUnixFileMode(_name, UnixFileMode.UserWrite | UnixFileMode.UserRead);
            }
            catch (Exception)
            {
                GlobalData.logger.LogError("CreateFileBatch ex: " + _name);
            }
        }

        /// <summary>
        /// SetAccessRuleProtection(true, false) turns off inheritance and discards inherited rules;
        /// the explicit rules are then removed, leaving full control for the current user and
        /// SYSTEM only. Failures are logged.
        /// </summary>
        void CreateFileWindows()
        {
            try
            {
                File.WriteAllText(_name, "");
                FileInfo f = new FileInfo(_name);
                FileSecurity fss = f.GetAccessControl();
                fss.SetAccessRuleProtection(true, false);
                foreach (FileSystemAccessRule rule in fss.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    fss.RemoveAccessRule(rule);
                }
                string currentUserIdentityName = WindowsIdentity.GetCurrent().Name;
                fss.AddAccessRule(new FileSystemAccessRule(currentUserIdentityName, FileSystemRights.FullControl, AccessControlType.Allow));
                fss.AddAccessRule(new FileSystemAccessRule("SYSTEM", FileSystemRights.FullControl, AccessControlType.Allow));
                f.SetAccessControl(fss);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("CreateFileWindows ex " + ex.Message);
            }
        }

        private async Task RepeatWriteToFile()
        {
            while (!_ct.IsCancellationRequested)
            {
                List<Guid> devID = new List<Guid>();
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 0, 5));
                while (_deploysToAdd.TryDequeue(out Guid value))
                {
                    if (tokenSource.Token.IsCancellationRequested)
                        break;
                    devID.Add(value);
                    tokenSource = new CancellationTokenSource();
                    tokenSource.CancelAfter(new TimeSpan(15));
                    await ReWriteFile(devID);
                    if (devID.Count>0)                  
                        await Task.Delay(10);                    
                }
            }
        }

        /// <summary>
        /// Message "1" retries after 60 seconds and "2" after 20; any other message starts no
        /// retry. The retry runs in the background and is not awaited.
        /// </summary>
        private async Task Reform(List<Guid> deployments, string message)
        {
            Guid[] array = new Guid[deployments.Count];
            for (int i = 0; i < deployments.Count; i++)
            {
                array[i] = deployments[i];
            }
            switch (message)
            {
                    case "1":
                            Task.Run(async () => await StartRestart(deployments, 60), _ct);
                        break;
                    case "2":
                            Task.Run(async () => await StartRestart(deployments, 20), _ct);
                        break;
            }
        }

        /// <summary>
        /// Waits, then asks GetData, which returns the next delay or 0 on success; for example, 60
        /// s, then a failure with "2", then another 20 s. Only success ends the loop.
        /// </summary>
        private async Task StartRestart(List<Guid> deploys, int seconds)
        {
            bool isResponse = false;
            int secondsP = seconds;
            while (!isResponse)
            {
                await Task.Delay(new TimeSpan(0, 0, secondsP)); 
                secondsP = await GetData(deploys);
                if (secondsP == 0)
                    break;
            }
        }

        /// <summary>
        /// Maps the exception message to the next delay: "1" gives 60 s, "2" gives 20 s and
        /// anything else 120 s. On success each result goes into both queues.
        /// </summary>
        private async Task<int> GetData(List<Guid> deploys)
        {
            List<DeploymentMappingDto> dtos = null;
            try
            {
                dtos = await GlobalData.hardwareRestClient.GetDeploymentsFrom(deploys);
            }
            catch (Exception ex)
            {
                if (ex.Message == "1")
                    return 60;
                else if (ex.Message == "2")
                    return 20;
                else return 120;
            }
            foreach (DeploymentMappingDto deployment in dtos)
            {
                _deploysToAdd.Enqueue(deployment.DeploymentDataID);
                queues.Enqueue(deployment);      
            }
            return 0;
        }

        /// <summary>
        /// A missing file is created with restricted permissions and gives an empty list. Lines
        /// that do not parse, or are Guid.Empty, are skipped and duplicates dropped; a read error
        /// is logged and also gives an empty list.
        /// </summary>
        private async Task<List<Guid>> GetFromFile()
        {
            if (!File.Exists(_name))
            {
                CreateFile(_name);
                return new List<Guid>();
            }
            List<Guid> deploys = new List<Guid>();
            try
            {
                string[] lines = File.ReadAllLines(_name);
                foreach (string line in lines)
                {
                    if (Guid.TryParse(line, out Guid result) && result != Guid.Empty)
                        deploys.Add(result);
                }
                return deploys.Distinct().ToList();
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("deploys GetFromFile ex:" + ex.Message);              
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Touches only the in-memory queues; nothing is written to the id file here.
        /// </summary>
        internal void AddDeployment(DeploymentMappingDto queue)
        {
            queues.Enqueue(queue); 
            _deploysToAdd.Enqueue(queue.MappingID);
        }

        /// <summary>
        /// The ids are written to the file before the items enter the pool, so they are on disk
        /// before GetDeployment can hand them out.
        /// </summary>
        internal async Task AddDeployments(List<DeploymentMappingDto> queue)
        {
            await AddToFiles(queue.Select(y => y.MappingID).ToList());
            
            if(queue.Any(cnt => cnt.Index>0))
            {
                _taskWaited.DateTime = DateTime.UtcNow;
            } 

            foreach (DeploymentMappingDto item in queue)
            {
                queues.Enqueue(item);
                GlobalData.logger.LogInformation("index " + item.Index);
            }               
        }

        /// <summary>
        /// On first use it opens the writer, records the ids already in the file in _currentId and
        /// drops them from guids so they are not written twice. The list passed in is changed here.
        /// It flushes even when nothing new is written.
        /// </summary>
        private async Task AddToFiles(List<Guid> guids)
        {
            //If FIle ain't init, init! Init! INIT! 
            if (_writer == null)
            {
                var lines = GetLines(_name);
                await CreateStream();
                foreach (var line in lines)
                {
                    if (Guid.TryParse(line, out Guid result) && result != Guid.Empty)
                    {
                        _currentId.Add(result);
                        if (guids.Contains(result))
                        {
                            guids.Remove(result);
                        }
                    }
                }
            }
            if (guids.Count > 0)
            {
                string data = string.Join(Environment.NewLine, guids) + Environment.NewLine;
                await _writer.WriteAsync(data);
            }                
            await _writer.FlushAsync();
        }

        /// <summary>
        /// Any read error is printed to the console and returns an empty list, so callers treat an
        /// unreadable file as empty.
        /// </summary>
        private List<string> GetLines(string name)
        {
            try
            {
                return File.ReadAllLines(_name).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new List<string>();
            }            
        }

        /// <summary>
        /// Replaces items by DeploymentDataID: the pool is drained, items not matched by dtos are
        /// put back, then every dto is appended. For example, pool {A1, B1} and dtos {B2} give {A1,
        /// B2}.
        /// </summary>
        internal async Task EnqueueAll(List<DeploymentMappingDto> dtos)
        {
            List<DeploymentMappingDto> deploysToEnqueued = new List<DeploymentMappingDto>();
            while (queues.TryDequeue(out DeploymentMappingDto? sample))
            {
                if (dtos.All(y => y.DeploymentDataID != sample.DeploymentDataID))
                {
                    deploysToEnqueued.Add(sample);
                }
            }           
            foreach (DeploymentMappingDto dto in deploysToEnqueued)
            {
                queues.Enqueue(dto);
            }
            foreach (DeploymentMappingDto dto in dtos)
            {
                queues.Enqueue(dto);
            }
        }

        /// <summary>
        /// Drains the whole pool, returns at most one due deployment and puts every other item
        /// back, so the one returned is no longer queued. It returns null when nothing is due.
        /// </summary>
        internal async Task<DeploymentMappingDto> GetDeployment()
        {
            await LoadPendingWindowsUpdateAsync().ConfigureAwait(false);

            List<DeploymentMappingDto> list = new List<DeploymentMappingDto>();   
            while (queues.TryDequeue(out DeploymentMappingDto? value))
            {
                if (value != null)
                    list.Add(value);
            }

            // GroupBy keeps the first item drained per MappingID, so a later duplicate is dropped
            // before sorting by Index, then timestamp.
            list = list.GroupBy(item => item.MappingID)
                       .Select(group => group.First())
                       .OrderBy(item => item.Index)
                       .ThenBy(item => item.DeploymentTimeStamp)
                       .ToList();

            DateTime now = DateTime.UtcNow;
            PendingWindowsUpdateState pending = _pendingWindowsUpdate;
            bool pendingReady = IsPendingReady(pending);

            // The pending mapping is owned by the pending state: any queued copy is removed and
            // only the stored copy is added back, and only when ready. While it is not ready it
            // stays out of the pool entirely.
            if (pending?.Deployment != null)
            {
                list.RemoveAll(item => item.MappingID == pending.Deployment.MappingID);

                if (pendingReady)
                    list.Add(pending.Deployment);
            }

            if (pendingReady && pending?.Deployment != null &&
                !list.Any(item => item.MappingID == pending.Deployment.MappingID))
            {
                list.Add(pending.Deployment);
            }

            // An item is due without a timestamp or when its UTC timestamp is at most one minute
            // ahead: at 10:00, one set for 10:00:30 qualifies and one for 10:02 does not. Among
            // due items the lowest Index wins, then the earliest timestamp.
            DeploymentMappingDto selected = list
                .Where(item =>
                    (!item.DeploymentTimeStamp.HasValue
                        || item.DeploymentTimeStamp.Value.ToUniversalTime() <= now.AddMinutes(1))
                    && (pending?.Deployment?.MappingID != item.MappingID || pendingReady))
                .OrderBy(item => item.Index)
                .ThenBy(item => item.DeploymentTimeStamp)
                .FirstOrDefault();

            foreach (DeploymentMappingDto item in list)
            {
                if (selected == null || item.MappingID != selected.MappingID)
                    queues.Enqueue(item);
            }

            // Stamping the attempt restarts the two-minute retry interval; only the in-memory
            // value changes, so after a restart the time saved in the file applies.
            if (selected != null && pending?.Deployment?.MappingID == selected.MappingID)
            {
                await _pendingGate.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (_pendingWindowsUpdate != null)
                        _pendingWindowsUpdate.LastAttemptUtc = DateTime.UtcNow;
                }
                finally
                {
                    _pendingGate.Release();
                }
            }

            if (selected != null)
            {
                GlobalData.logger.LogInformation("Selected deployment: MappingId={MappingId}, Type={Type}, Recovered={Recovered}",
                    selected.MappingID, selected.Type, pending?.Deployment?.MappingID == selected.MappingID);
            }

            return selected;
        }

        /// <summary>
        /// Drains the pool and puts back only items whose MappingID is not in id; the id file and
        /// the pending update are left untouched.
        /// </summary>
        public async Task CancelDeploymentTask(List<Guid> id)
        {
            List<DeploymentMappingDto> transition = new List<DeploymentMappingDto>();

            while (queues.TryDequeue(out DeploymentMappingDto? value))
            {
                if(!id.Contains(value.MappingID))
                {
                    transition.Add(value);
                    id.Remove(value.MappingID);
                }       
            }
            foreach (DeploymentMappingDto item in transition)
            {
                queues.Enqueue(item);
            }
        }

        internal async Task RemoveDeployment(Guid deploymentDataID)
        {
            await RemoveFromFile(deploymentDataID);
        }

        /// <summary>
        /// Searches _deploysToAdd up to the first matching id. For example, [a, b, c] with b
        /// removed: a is dequeued, b is found, and a is requeued behind c, giving [c, a]. Without a
        /// match every entry has been drained and is requeued after the file rewrite.
        /// </summary>
        private async Task RemoveFromFile(Guid deploymentDataID)
        {
            List<Guid> transitiveArray = new List<Guid>();
            bool flag = false;
            while ( !flag && _deploysToAdd.TryDequeue(out Guid guid))
            {
                if (deploymentDataID == guid)
                {
                    flag = true;
                    break;
                }
                transitiveArray.Add(guid);
            }
            if (flag)
            {
                foreach (Guid guid in transitiveArray)
                {
                    _deploysToAdd.Enqueue(guid);
                }
            }
            else
            {
                // When the id was not among the pending additions, the file is rewritten with
                // every stored id except this one.
                await _writer.FlushAsync();
                // The file is reread rather than trusting _currentId, so ids written after the
                // writer opened are kept too.
                List<Guid> remaining = new List<Guid>();
                foreach (string line in GetLines(_name))
                {
                    if (Guid.TryParse(line, out Guid stored) && stored != Guid.Empty && stored != deploymentDataID)
                        remaining.Add(stored);
                }
                // Purging _currentId stops a later Init, which reads ids from it once the writer
                // exists, from bringing the id back.
                _currentId.RemoveAll(g => g == deploymentDataID);
                await ReWriteFile(remaining.Distinct());
                foreach (Guid guid in transitiveArray)
                {
                    _deploysToAdd.Enqueue(guid);
                } 
            }
        }
        #endregion
    }
}
