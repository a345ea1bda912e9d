/*
 * Polls an AMT instance's event log once a second for boot, storage-redirection and KVM records,
 * and turns the relevant ones into EventClass messages that are sent on. Each Start method reads
 * the current record count and may switch on a log mode through BootControl. It then schedules a
 * background loop that passes the count to each fetch, advances it by the records returned and
 * hands them to SendRecords on a separate task. TransformType maps each record to an EventClass
 * and, as a side effect, sets Ended on terminal events. All loops share one cancellation source,
 * which Dispose cancels.
 */
using Intel.Manageability.Events;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace welreTix.amtnew
{
    class PETSocketLog : IDisposable
    {
        /// <summary>
        /// The AMT connection every polling loop reads from; Dispose also uses its BootControl to
        /// unsubscribe.
        /// </summary>
        private Intel.Manageability.IAMTInstance aMTInstance;
        
        /// <summary>
        /// Shared by every loop started on this instance and never replaced. StartNew given an
        /// already cancelled token does not run its delegate, so after Dispose no Start method
        /// begins a new loop.
        /// </summary>
        private  System.Threading.CancellationTokenSource _currentToken;
        /// <summary>
        /// Null until TransformType maps a terminal event, then false for a stop or failure and
        /// true for a completion. Each later terminal record overwrites it, and it is written from
        /// the send tasks.
        /// </summary>
        internal bool? Ended { get; set ; }

        // Конструктор класса
        internal PETSocketLog(Intel.Manageability.IAMTInstance aMT)
        {
            this.aMTInstance = aMT;

            _currentToken = new System.Threading.CancellationTokenSource();
            Ended = null;
        }

        /// <summary>
        /// Returns as soon as the loop is scheduled; the returned Task does not track the loop,
        /// which runs until Dispose cancels the token.
        /// </summary>
        public async Task StartKVMLog()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();
            aMTInstance.BootControl.SetKVMLog();
            // With an async lambda, StartNew's task completes at the lambda's first await. The
            // token passed here only prevents a start when it is already cancelled; the while
            // condition is what ends a running loop.
            Task.Factory.StartNew(async () =>
            {
                 do
                {
                    try
                    {
                    // Example: if the log held 40 records at start and this call returns 3, the
                    // count becomes 43 and the next fetch is made with 43.
                    var logRecords = aMTInstance.BootControl.GetKVMLog(logcnt, 20);

                    if (logRecords.Count > 0)
                    {

                        logcnt = logcnt + (uint)logRecords.Count;

                        // Sending runs on its own task that is not awaited, so the 10 ms gaps in
                        // SendRecords don't delay the next poll, and batches can overlap.
                        Task.Run(() =>
                        {
                            SendRecords(logRecords);

                        });
                    }
                    
                    }
                    catch (Exception)
                    {
                    }
                    // The one-second wait sits outside the try, so a failed fetch is retried after
                    // the same pause; cancellation is only checked after the wait.
                    await Task.Delay(1000);
                } while ( !_currentToken.Token.IsCancellationRequested);

            }, _currentToken.Token);
        }
        /// <summary>
        /// With isKvm true it starts StartOnlyIderLog, otherwise StartFullLog; either way it
        /// returns once the loop is scheduled.
        /// </summary>
        public async Task StartIderLog(bool isKvm=true)
        {
            if (isKvm)
                StartOnlyIderLog();
            else
                StartFullLog();
        }

        /// <summary>
        /// Unlike StartOnlyIderLog, a failure of SetStorageRedirectionLog is caught here and
        /// polling still starts.
        /// </summary>
        private void StartFullLog()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();

            try
            {
                aMTInstance.BootControl.SetStorageRedirectionLog();
            }
            catch (Exception ex)
            {

            }
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                        var logRecords = aMTInstance.BootControl.GetRedirectionLog(logcnt, 20);

                        if (logRecords.Count > 0)
                        {

                            logcnt = logcnt + (uint)logRecords.Count;
                        }
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                    }
                
                } while ( !_currentToken.Token.IsCancellationRequested);

            }, _currentToken.Token);
        }
        /// <summary>
        /// Same polling pattern as StartKVMLog but reading the redirection log; an exception from
        /// SetStorageRedirectionLog leaves the method before any loop is scheduled.
        /// </summary>
        private void StartOnlyIderLog()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();

            aMTInstance.BootControl.SetStorageRedirectionLog();
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                    var logRecords = aMTInstance.BootControl.GetRedirectionLog(logcnt, 20);

                    if (logRecords.Count > 0)
                    {

                        logcnt = logcnt + (uint)logRecords.Count;
                        Task.Run(() =>
                        {
                            SendRecords(logRecords);

                        });
                    }
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(1000);
                } while (!_currentToken.Token.IsCancellationRequested);
                
            }, _currentToken.Token);
        }

        /// <summary>
        /// Changes no BootControl setting; it only polls the combined redirection and KVM log.
        /// </summary>
        public async Task StartOCRLog()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                   var logRecords = aMTInstance.BootControl.GetRedirectionAndKVMLog(logcnt, 20);

                    if (logRecords.Count > 0)
                    {

                        logcnt = logcnt + (uint)logRecords.Count;


                        Task.Run(() =>
                        {
                            SendRecords(logRecords);

                        });
                    }
                    
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(1000);
                } while ( !_currentToken.Token.IsCancellationRequested);

            }, _currentToken.Token);
        }

        /// <summary>
        /// Enables full redirection, then polls the combined redirection and KVM log and forwards
        /// the records.
        /// </summary>
        public async Task StartBoot()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();
            aMTInstance.BootControl.SetFullRedirection();
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                    var logRecords = aMTInstance.BootControl.GetRedirectionAndKVMLog(logcnt, 20);

                    if (logRecords.Count > 0)
                    {

                        logcnt = logcnt + (uint)logRecords.Count;


                        Task.Run(() =>
                        {
                            SendRecords(logRecords);

                        });
                    }
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(1000);
                } while (!_currentToken.Token.IsCancellationRequested);

            }, _currentToken.Token);
        }
        /// <summary>
        /// Same body as StartBoot.
        /// </summary>
        public async Task StartErase()
        {
            var logcnt = (uint)aMTInstance.Events.Log.GetCurrentNumberOfRecords();
            aMTInstance.BootControl.SetFullRedirection();
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                     var logRecords = aMTInstance.BootControl.GetRedirectionAndKVMLog(logcnt, 20);
                    if (logRecords.Count > 0)
                    {
                        logcnt = logcnt + (uint)logRecords.Count;
                        Task.Run(() =>
                        {
                            SendRecords(logRecords);

                        });
                    }
                    }
                    catch (Exception)
                    {
                    }
                    await Task.Delay(1000);
                } while (!_currentToken.Token.IsCancellationRequested);             
            }, _currentToken.Token);
        }

        /// <summary>
        /// Handles records in order. A record mapped to EventClass.None is dropped without building
        /// a body, and each send is followed by a 10 ms sleep, so a batch of 20 relevant records
        /// takes at least 200 ms on its pool thread.
        /// </summary>
        private void SendRecords(List<Record> records)
        {
            for (int i = 0; i < records.Count; i++)
            {
                var aMTiderLog = new AMTCurrentClass();
                // TransformType sets Ended only together with a non-None result, so Ended changes
                // only for records that are then sent.
                aMTiderLog.Type = TransformType(records[i].EventType.Id, records[i].EventOffset.Id, records[i].SensorType.Id);
                if (aMTiderLog.Type != EventClass.None)
                {
                    aMTiderLog.Data = GetBody(records[i], aMTiderLog.Type);

                    aMTiderLog.Send();
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Builds a space-separated text from the record's optional fields, adding each part only
        /// when it is non-empty; the final Trim drops the trailing space.
        /// </summary>
        private string GetBody(Record record, EventClass type)
        {
            var res = "";
            if (!string.IsNullOrEmpty(record.Message))
            {
                res = "message:" + record.Message + " ";
            }
            if (record.EventData != null && record.EventData.Length > 0)
            {
                try
                {
                    // The ASCII decoder turns bytes above 127 into '?', so binary event data
                    // yields readable but lossy text.
                    var str = System.Text.Encoding.ASCII.GetString(record.EventData);
                    if (!string.IsNullOrEmpty(str))
                    {
                        res = res + "ev message :" + str;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            if (!string.IsNullOrEmpty(record.Entity.Description))
            {
                res = "entity description:" +record.Entity.Description + " ";
            }
            if (!string.IsNullOrEmpty(record.EventType.Description))
            {
                res = res + "type " + record.EventType.Description + " ";
            }
            if (!string.IsNullOrEmpty(record.EventOffset.Description))
            {
                // Includes the mapped EventClass name, e.g. "event type KVMStarted " followed by
                // the offset description.
                res = res + "event type " + type.ToString() + " " + record.EventOffset.Description + " ";
            }
            if (!string.IsNullOrEmpty(record.Severity.Description))
            {
                res = res + "severenity " + record.Severity.Description;
            }
            return res.Trim();
        }

        /// <summary>
        /// Chooses by event type id, then sensor id, then event offset id; any combination not
        /// listed yields None. Example: type 6, sensor 35, offset 5 gives KVMDisconnected and sets
        /// Ended to true, while type 6, sensor 32, offset 5 gives IderDisconnected and sets Ended
        /// to false.
        /// </summary>
        private EventClass TransformType(uint eventtypeid, uint eventid, uint sensorId)
        {
            switch (eventtypeid)
            {
                case 110://Boot
                    // Sensor 15 has its own offset table, in which offset 5 is a failure; for
                    // other sensors offset 5 is OCRBootSuccess.
                    if (sensorId == 15)
                    {
                        switch (eventid)
                        {
                            case 1:
                                return EventClass.OCRBootStarted;

                            case 2:
                                return EventClass.NormalBootStarted;

                            case 3:
                                Ended = false;
                                return EventClass.OCRBootFailed;

                            case 4:
                                return EventClass.NormalBootFailed;

                            case 5:
                                Ended = false;
                                return EventClass.OCRBootFailed;

                            case 6:
                                Ended = true;
                                return EventClass.RecoveryCompleted;

                            case 7:
                                return EventClass.NormalBootCompleted;

                            default:

                                return EventClass.None;
                        }
                    }//OCR Boot
                    else
                    {
                        switch (eventid)
                        {
                            case 1:
                                return EventClass.OCRBootStarted;

                            case 3:
                                Ended = false;
                                return EventClass.OCRBootFailed;

                            case 5:
                                Ended = true;
                                return EventClass.OCRBootSuccess;

                            case 6:
                                Ended = true;
                                return EventClass.PostRecoveryCompled;

                            default:

                                return EventClass.None;
                        }
                    }
                case 111://RemoteSetup Event
                    switch (eventid)
                    {                                           
                        case 1:
                            return EventClass.RSEStarted;

                        case 3:
                            Ended = false;
                            return EventClass.RSEFailed;

                        case 5:
                            Ended = true;
                            return EventClass.RSECompleted;

                            default:

                                return EventClass.None;
                    }
                // Only sensors 32 and 35 are handled; any other sensor leaves the inner switch
                // through the break and reaches the final None.
                case 6:
                    switch (sensorId)
                    {
                        case 32://ider
                            switch (eventid)
                            {
                                case 0:
                                    Ended = false;
                                    return EventClass.IderStoped;
                                case 1:
                                    return EventClass.IderStarted;

                                case 2:
                                    return EventClass.IderStarted;

                                case 3:
                                    Ended = false;
                                    return EventClass.IderFailed;

                                case 5:
                                    Ended = false;
                                    return EventClass.IderDisconnected;

                                default:
                                    return EventClass.None;
                            }

                        case 35://kvm
                            switch (eventid)
                            {
                                case 0:
                                    Ended = false;
                                    return EventClass.KVMStoped;
                                case 1:
                                    return EventClass.KVMStarted;

                                case 3:
                                    Ended = false;
                                    return EventClass.KVMError;

                                case 5:
                                    Ended = true;
                                    return EventClass.KVMDisconnected;

                                default:
                                    return EventClass.None;
                            }
                    }
                    break;
            }

            return EventClass.None;
        }
        /// <summary>
        /// Unsubscribes and cancels the loops; the caller disposes it when its command ends.
        /// </summary>
        public void Dispose()
        {
            aMTInstance.BootControl.Unbsiscribe();
            _currentToken.Cancel();
        }
    }
}
