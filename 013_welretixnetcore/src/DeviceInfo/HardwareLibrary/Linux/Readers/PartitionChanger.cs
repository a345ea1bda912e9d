/*
 * Watches /dev for entries whose names start with "sd" and records them as hardware change
 * history. Watcher callbacks push names into three queues under locks. A background loop started
 * by the constructor drains these queues once a second and nets out names that were both created
 * and deleted. It then writes one batch of DeviceChangeHistoryItem rows through
 * GlobalData.Connection. Stop unhooks the callbacks and cancels the loop.
 */
using welreTix.netcore.Data;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    class PartitionChanger
    {

        private FileSystemWatcher _file;
        /// <summary>
        /// These queues are filled by watcher callbacks on other threads and drained by
        /// GrabFileWatcher; each queue is locked on itself.
        /// </summary>
        private Queue<string> _added;
        private Queue<string> _removed;
        private Queue<string> _changed;
        private CancellationTokenSource _cancelationToken;

        internal PartitionChanger()
        {

            _added = new Queue<string>();
            _removed = new Queue<string>();
            _changed = new Queue<string>();
            _cancelationToken = new CancellationTokenSource();
            _file = new FileSystemWatcher("/dev");
            // FileName covers created and deleted entries; LastWrite and CreationTime produce
            // Changed events.
            _file.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime; 
            EventsCreated();
            _file.Filter = "*";
            _file.EnableRaisingEvents = true;

            // The loop runs detached: the constructor returns without waiting, and monitoring
            // lasts until Stop cancels the token.
            Task.Factory.StartNew(async () =>
            {
                await GrabFileWatcher();
            });
        }

        /// <summary>
        /// Unhooks the callbacks first so nothing new is queued, then cancels. The loop exits after
        /// its current pass and delay.
        /// </summary>
        private void Stop()
        {
            EventsRemoved();
            _cancelationToken.Cancel();
        }

        private void EventsRemoved()
        {
            _file.Changed -= FileChanged;
            _file.Created -= FCreated;
            _file.Deleted -= FileDeleted;
            _file.EnableRaisingEvents = false;
        }

        #region FileWatcher

        private async Task GrabFileWatcher()
        {
            while (!_cancelationToken.IsCancellationRequested)
            {
                // New lists each pass, so a batch only holds names queued since the previous pass.
                List<string> added = new List<string>();
                List<string> removed = new List<string>();
                List<string> changed = new List<string>();

                // Repeated creations of one name collapse into a single entry.
                lock (_added)
                while (_added.Count > 0)
                {
                    var tmp = _added.Dequeue();
                    if (!added.Contains(tmp))
                        added.Add(tmp);
                }                

                lock (_removed)
                while (_removed.Count > 0)
                {
                    var tmp = _removed.Dequeue();
                    // A name created and deleted in the same pass cancels out; for example, sdb
                    // appearing and vanishing is not recorded at all.
                    if (added.Contains(tmp))
                        added.Remove(tmp);
                    else if (!removed.Contains(tmp))
                        removed.Add(tmp);
                }

                lock (_changed)
                while (_changed.Count > 0)
                {
                    var tmp = _changed.Dequeue();
                    // Changes to names added or removed in this pass are dropped. Repeated changes
                    // to one name each produce an item.
                    if (!added.Contains(tmp) && !removed.Contains(tmp))
                        changed.Add(tmp);
                }

                if (added.Count > 0 || changed.Count > 0 || removed.Count > 0)
                {
                    try
                    {
                        // An exception from the insert loses the batch, because the queues have
                        // already been drained.
                        await AddDevices(added, changed, removed);
                    }
                    catch (Exception)
                    {
                        // A failed insert drops this batch; monitoring continues.
                    }
                }


                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Builds items in the order added, changed, deleted, and writes them all in one insert
        /// call.
        /// </summary>
        private async Task AddDevices(List<string> added, List<string> changed, List<string> removed)
        {
            var items = new List<DeviceChangeHistoryItem>();
            foreach (var dev in added)
            {
                items.Add(CreateDev(dev, HistoryItemChangeType.Added));
            }
            foreach (var dev in changed)
            {
                items.Add(CreateDev(dev, HistoryItemChangeType.Changed));
            }
            foreach (var dev in removed)
            {
                items.Add(CreateDev(dev, HistoryItemChangeType.Deleted));
            }
            GlobalData.Connection.InsertDeviceChangeHistory(items);

        }

        private DeviceChangeHistoryItem CreateDev(string device, HistoryItemChangeType changed)
        {
            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
            item.HistoryItemChangeType = changed;
            item.Annotation = device;
            item.InsertDate = DateTime.Now;
            item.HistoryItemType = HistoryItemType.Hardware;
            // This second assignment sets the item's final InsertDate, the current UTC time.
            item.InsertDate = DateTimeOffset.UtcNow;
            return item;
        }

        private void EventsCreated()
        {          
            _file.Changed += FileChanged;
            _file.Created += FCreated;
            _file.Deleted += FileDeleted;
        }

        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            // Only names starting with "sd", such as sdb or sdb1, are queued. These handlers run
            // on watcher threads, hence the lock.
            if (e.Name.StartsWith("sd"))
                lock (_removed) _removed.Enqueue(e.Name);
        }

        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            if (e.Name.StartsWith("sd"))
                lock (_changed) _changed.Enqueue(e.Name);
        }

        private void FCreated(object sender, FileSystemEventArgs e)
        {
            if (e.Name.StartsWith("sd"))
                lock (_added) _added.Enqueue(e.Name);
        }
        #endregion
    }
}
