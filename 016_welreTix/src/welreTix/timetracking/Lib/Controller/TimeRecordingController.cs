/*
 * Coordinates attendance tracking across all configured RFID readers. InitTimeRecording must run
 * first: it resets every list, fetches gateway reports and reader mappings through the two REST
 * clients, and connects a NordicIdController for each mapped NordicIDReader device. After that,
 * callers run HandleTimeTracking repeatedly to scan readers and queue presence changes,
 * HandleCaching to upload those changes, and ReconnectReader to revive dropped readers. Changes
 * move from VerifiedTagsCache to VerifiedTagsWorkerCache and then to the server. When an upload
 * returns null, they fall back to VerifiedTagsWorkerOfflineCache.
 */
using melraLor.timetracker.Controller;
using melraLor.timetracker.Data;
using welreTix.timetracking.Lib.Data;
using welreTix.timetracking.Lib.WebAPI;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace welreTix.timetracking.Lib.Controller
{
    public class TimeRecordingController
    {
        #region Properties

        private readonly ILogger<object> _logger;

        private int RoundCounter { get; set; }

        private List<GatewayReport> GatewayReports { get; set; }

        private List<AttendanceLocationReferenceMappingDto> AttendanceLocationReferenceMappings { get; set; }

        /// <summary>
        /// Static so NordicIdController can read and update it. Holds the current presence per tag
        /// and location, filled from server answers and toggled on later reads.
        /// </summary>
        internal static List<VerifiedTag> VerifiedTags { get; set; }

        /// <summary>
        /// Changes recorded since the last hand-off; HandleTimeTracking moves them to the worker
        /// cache every tenth round.
        /// </summary>
        internal static List<VerifiedTag> VerifiedTagsCache { get; set; }

        /// <summary>
        /// EPCs for which the server returned nothing. GetTags skips them until InitTimeRecording
        /// replaces the list.
        /// </summary>
        internal static List<string> BlockedTags { get; set; }

        /// <summary>
        /// Changes waiting for upload by HandleCaching.
        /// </summary>
        private List<VerifiedTag> VerifiedTagsWorkerCache { get; set; }

        /// <summary>
        /// Changes whose first upload returned null. They are retried through WriteCacheInDatabase
        /// with Entry included.
        /// </summary>
        private List<VerifiedTag> VerifiedTagsWorkerOfflineCache { get; set; }

        private List<IReaderInterface> RfidReader { get; set; }

        /// <summary>
        /// Counts HandleTimeTracking rounds up to 10, then resets to 0.
        /// </summary>
        public int ClearCacheCounter { get; set; }

        /// <summary>
        /// True while HandleCaching runs. HandleTimeTracking skips the hand-off while it is set, so
        /// the worker cache is not extended during an upload.
        /// </summary>
        public bool CachingInProgress { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Replaces the shared REST clients in GlobalData; these clients are what
        /// NordicIdController's GetAttendance call uses.
        /// </summary>
        public TimeRecordingController(ILogger<object> logger)
        {
            _logger = logger;
            GlobalData.hardwareRestClient = new HardwareRestClient(logger);
            GlobalData.welretixRestClient = new welretixRestClient(logger);
        }

        /// <summary>
        /// Inits the TimeRecording Controller
        /// </summary>
        public async Task<bool> InitTimeRecording()
        {
            // Every list is recreated, so calling this again drops all presence state, queued
            // changes and blocked tags.
            GatewayReports = new List<GatewayReport>();
            VerifiedTags = new List<VerifiedTag>();
            VerifiedTagsCache = new List<VerifiedTag>();
            VerifiedTagsWorkerCache = new List<VerifiedTag>();
            VerifiedTagsWorkerOfflineCache = new List<VerifiedTag>();
            BlockedTags = new List<string>();
            AttendanceLocationReferenceMappings = new List<AttendanceLocationReferenceMappingDto>();
            RfidReader = new List<IReaderInterface>();

            try
            {
                GatewayReports = await GlobalData.hardwareRestClient.GetSlavesWithIdioms();
                if (GatewayReports != null)
                {
                    // Mappings are requested for every gateway's device id. A report whose
                    // BasicDevice is null makes this selection throw, which the catch logs before
                    // the method returns false.
                    var returnData = await GlobalData.welretixRestClient.GetReaderReferenceMappings(GatewayReports.Select(c => c.BasicDevice.DeviceId).ToList());
                    AttendanceLocationReferenceMappings = returnData;
                    if (AttendanceLocationReferenceMappings != null && AttendanceLocationReferenceMappings.Count > 0)
                    {
                        foreach (var gritem in GatewayReports)
                        {
                            // Only devices typed NordicIDReader with a non-empty id become
                            // readers; all other gateway devices are ignored.
                            if (gritem.BasicDevice != null && gritem.BasicDevice.DeviceId != Guid.Empty
                                && gritem.BasicDevice.BasicDeviceType == BasicDeviceType.NordicIDReader)
                            {
                                // The first mapping whose ReferenceID equals the device id
                                // supplies the location. A device with no mapping is skipped.
                                var reader = AttendanceLocationReferenceMappings.FirstOrDefault(d => d.ReferenceID == gritem.BasicDevice.DeviceId);
                                {
                                    if (reader != null)
                                    {
                                        IReaderInterface readerInstance = new NordicIdController(_logger);
                                        // Readers that fail to connect are not kept, so
                                        // ReconnectReader never retries them.
                                        if (readerInstance.InitReader(gritem.BasicDevice, reader))
                                        {
                                            RfidReader.Add(readerInstance);
                                            _logger.LogInformation($"Reader added with ip: {readerInstance.ReaderData.DeviceLink}");
                                        }
                                    }
                                }
                            }
                        }
                        // Returns true as soon as any mappings exist, even if no reader connected.
                        return true;
                    }

                    _logger.LogInformation("AttendanceLocationReferenceMappings not found");
                    return false;
                }

                _logger.LogInformation("GatewayReports = null");
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError($"InitTimeRecording: {ex}");
            }

            return false;
        }

        #endregion Constructor

        #region internal methodes

        /// <summary>
        /// Uploads the worker cache. On a non-null response, the returned states overwrite
        /// VerifiedTags; on null, the entries move to the offline cache. The offline cache is then
        /// sent and cleared only on a non-null response, so it keeps growing across calls while
        /// uploads fail.
        /// </summary>
        public void HandleCaching()
        {
            CachingInProgress = true;
            if (VerifiedTagsWorkerCache.Count > 0)
            {
                // Entry is left null in this upload; the states come back in the returned list.
                var returnData = VerifiedTagsWorkerCache.Select(x => new ChachedAutomaticAttendanceTrackingModel() { DeviceId = x.TagReaderId, LocationId = x.TagLocation, TrackingId = x.TagId, TimeStamp = x.TagTrackingTime }).ToList();
                var returnList = GlobalData.welretixRestClient.WriteAttendanceListInDatabaseByGateway(returnData);

                if (returnList != null)
                {
                    RenewAttendanceCache(returnList);
                    VerifiedTagsWorkerCache.Clear();
                }
                else
                {
                    VerifiedTagsWorkerOfflineCache.AddRange(VerifiedTagsWorkerCache);
                    VerifiedTagsWorkerCache.Clear();
                }
            }

            if (VerifiedTagsWorkerOfflineCache.Count > 0)
            {
                // Unlike the first upload, Entry carries the locally toggled presence.
                var returnData = VerifiedTagsWorkerOfflineCache.Select(x => new ChachedAutomaticAttendanceTrackingModel() { DeviceId = x.TagReaderId, LocationId = x.TagLocation, TrackingId = x.TagId, TimeStamp = x.TagTrackingTime, Entry = x.TagAvailable }).ToList();
                var res = GlobalData.welretixRestClient.WriteCacheInDatabase(returnData);
                if (res != null)
                {
                    VerifiedTagsWorkerOfflineCache.Clear();
                }
            }

            CachingInProgress = false;
        }

        /// <summary>
        /// Runs one polling round that scans each connected reader, then every tenth round hands
        /// VerifiedTagsCache to the worker cache. For example, rounds 1 to 9 only scan, and round
        /// 10 also moves the cache unless caching is in progress. The counter resets to 0 either
        /// way, so a skipped hand-off waits another 10 rounds.
        /// </summary>
        public void HandleTimeTracking()
        {
            RoundCounter++;
            foreach (var readerItem in RfidReader)
            {
                if (readerItem.IsConnected == true)
                {
                    HandleTags(readerItem);
                }
            }

            ClearCacheCounter++;
            if (ClearCacheCounter == 10)
            {
                if (!CachingInProgress)
                {
                    VerifiedTagsWorkerCache.AddRange(VerifiedTagsCache);
                    VerifiedTagsCache.Clear();
                }

                ClearCacheCounter = 0;
            }
        }

        /// <summary>
        /// Retries only readers whose IsConnected is false. The flag that ReConnectReader sets
        /// decides whether the reader is scanned or retried on the next call.
        /// </summary>
        public void ReconnectReader()
        {
            foreach (var readerItem in RfidReader)
            {
                if (readerItem.IsConnected == false)
                {
                    readerItem.ReConnectReader();
                }
            }
        }

        #endregion internal methodes

        #region Private methodes

        /// <summary>
        /// Matches results to VerifiedTags by tracking id and location. A null Entry marks the tag
        /// absent, and results without a match are ignored.
        /// </summary>
        private void RenewAttendanceCache(List<AutomaticAttendanceTrackingModelResult> result)
        {
            foreach (var item in result)
            {
                var returnVerifiedTag = VerifiedTags.FirstOrDefault(x => x.TagId == item.TrackingId && x.TagLocation == item.LocationId);
                if (returnVerifiedTag != null)
                {
                    returnVerifiedTag.TagAvailable = item.Entry.HasValue ? item.Entry.Value : false;
                }
            }
        }

        /// <summary>
        /// A known tag at this reader's location is toggled once more than 10 seconds have passed
        /// since its last change, and the change is queued in VerifiedTagsCache. An unknown tag is
        /// looked up with GetAttendance, then added to VerifiedTags on success or blocked on a null
        /// answer. One beep means present and two beeps mean absent.
        /// </summary>
        private void HandleTags(IReaderInterface reader)
        {
            var foundTags = reader.GetTags();

            if (foundTags.Count > 0)
            {
                foreach (var tagItem in foundTags)
                {
                    _logger.LogError($"HandleTags foundTag: {tagItem}");
                    var returnedVerifiedTag = VerifiedTags.FirstOrDefault(t => t.TagId == tagItem && t.TagLocation == reader.ReaderMapping.LocationID);
                    if (returnedVerifiedTag != null)
                    {
                        // For example, with the last change at t, a read at t+5 s is ignored,
                        // while a read at t+12 s flips the state and restarts the window.
                        if ((DateTimeOffset.Now - returnedVerifiedTag.TagTrackingTime).TotalSeconds > 10)
                        {
                            var tagAvailable = !returnedVerifiedTag.TagAvailable;
                            var tagLocation = returnedVerifiedTag.TagLocation;
                            returnedVerifiedTag.TagAvailable = tagAvailable;
                            returnedVerifiedTag.TagLocation = tagLocation;
                            returnedVerifiedTag.TagTrackingTime = DateTimeOffset.Now;

                            // The queued copy records the reader's device id, which the entries
                            // added to VerifiedTags below do not set.
                            var newVerifiedTag = new VerifiedTag() { TagAvailable = tagAvailable, TagLocation = tagLocation, TagReaderId = reader.ReaderData.DeviceId, TagId = returnedVerifiedTag.TagId, TagTrackingTime = DateTimeOffset.Now };
                            VerifiedTagsCache.Add(newVerifiedTag);
                            if (newVerifiedTag.TagAvailable == true)
                            {
                                reader.DoBeep();
                            }
                            else
                            {
                                reader.DoBeep();
                                reader.DoBeep();
                            }
                        }
                    }
                    else
                    {
                        var result = new AutomaticAttendanceTrackingModel() { TrackingId = tagItem, TimeStamp = DateTimeOffset.Now };
                        var res = GlobalData.welretixRestClient.GetAttendance(result, reader);
                        if (res != null)
                        {
                            // The server's timestamp, not the local clock, starts the 10-second
                            // window for this tag.
                            var newVerifiedTag = new VerifiedTag() { TagAvailable = res.Entry == true ? true : false, TagLocation = reader.ReaderMapping.LocationID, TagId = tagItem, TagTrackingTime = res.TimeStamp };
                            VerifiedTags.Add(newVerifiedTag);
                            if (newVerifiedTag.TagAvailable == true)
                            {
                                reader.DoBeep();
                            }
                            else
                            {
                                reader.DoBeep();
                                reader.DoBeep();
                            }
                        }
                        else
                        {
                            _logger.LogError($"HandleTags BlockedTags: {tagItem}");
                            // A blocked tag stays blocked until InitTimeRecording runs again.
                            BlockedTags.Add(tagItem);
                        }
                    }
                }
            }
        }

        #endregion Private methodes
    }
}
