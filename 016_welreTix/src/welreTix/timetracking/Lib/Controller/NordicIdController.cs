/*
 * Wraps one networked RFID reader driven through NurApi and exposes it to TimeRecordingController
 * through IReaderInterface. InitReader must run first: it stores the device and its location
 * mapping, then creates and connects the NurApi instance that every other member uses. The
 * disconnect handlers only clear IsConnected, and the controller later calls ReConnectReader,
 * which replaces the whole instance. GetTags performs one synchronous inventory and filters it by
 * signal strength and the shared blocked list. The inventory-stream handler verifies tags itself
 * against the controller's static VerifiedTags, VerifiedTagsCache and BlockedTags lists.
 */
using melraLor.timetracker.Controller;
using welreTix.timetracking.Lib.Data;
using welreTix.timetracking.Lib.WebAPI;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using NurApiDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using static NurApiDotNet.NurApi;

namespace welreTix.timetracking.Lib.Controller
{
    /// <summary>
    /// Instances are created by TimeRecordingController.InitTimeRecording, one for each mapped
    /// reader device.
    /// </summary>
    class NordicIdController : IReaderInterface
    {
        #region Properties

        private readonly ILogger<object> _logger;

        public TokenResponse ReaderToken { get; set; }

        /// <summary>
        /// Null until InitReader runs and replaced on each ReConnectReader call, so members called
        /// before InitReader dereference null.
        /// </summary>
        private NurApi _readerInstance { get; set; }

        public BasicDeviceShortDto ReaderData { get; set; }

        public AttendanceLocationReferenceMappingDto ReaderMapping { get; set; }

        /// <summary>
        /// Set from NurApi.IsConnected after each connect attempt and cleared by both disconnect
        /// handlers. TimeRecordingController reads it to decide whether to scan this reader or
        /// reconnect it.
        /// </summary>
        public bool IsConnected { get; set; }

        #endregion Properties

        #region Internal methodes

        public NordicIdController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// ReaderData and ReaderMapping are stored before connecting, so they are kept even when
        /// the connection fails. A thrown exception is logged, and the method then returns
        /// IsConnected unchanged, which is false on a fresh instance.
        /// </summary>
        public bool InitReader(BasicDeviceShortDto readerData, AttendanceLocationReferenceMappingDto readerMapping)
        {
            ReaderData = readerData;
            ReaderMapping = readerMapping;
            _readerInstance = new NurApi();
            try
            {
                // DeviceLink is used as the host, and the port is fixed.
                _readerInstance.ConnectSocket(readerData.DeviceLink, 4333);
                _readerInstance.DisconnectedEvent += _readerInstance_DisconnectedEvent;
                _readerInstance.ClientDisconnectedEvent += _readerInstance_ClientDisconnectedEvent;
                IsConnected = _readerInstance.IsConnected();
            }
            catch (Exception ex)
            {
                _logger.LogError($"InitReader: {readerData.DeviceLink} {ex}");
            }

            return IsConnected;
        }

        /// <summary>
        /// Builds a fresh NurApi instance instead of reusing the old one, then repeats InitReader's
        /// connect steps with the stored ReaderData. It requires InitReader to have run first.
        /// </summary>
        public bool ReConnectReader()
        {
            _logger.LogInformation($"Reconnect: {ReaderData.DeviceLink}");
            if (_readerInstance.IsConnected())
            {
                _readerInstance.Disconnect();
            }

            _readerInstance.Dispose();
            _readerInstance = null;
            _readerInstance = new NurApi();

            try
            {
                _readerInstance.ConnectSocket(ReaderData.DeviceLink, 4333);
                // The handlers were attached to the old instance, so they must be attached again
                // to the new one.
                _readerInstance.DisconnectedEvent += _readerInstance_DisconnectedEvent;
                _readerInstance.ClientDisconnectedEvent += _readerInstance_ClientDisconnectedEvent;
                IsConnected = _readerInstance.IsConnected();
            }
            catch (Exception ex)
            {
                _logger.LogError($"InitReader: {ReaderData.DeviceLink} {ex}");
            }

            return IsConnected;
        }

        #endregion Internal methodes

        #region Events

        /// <summary>
        /// For each stored tag, this either toggles an already verified tag at this reader's
        /// location or asks the server about an unknown one. It then clears the tag storage and
        /// restarts the stream if the reader stopped it. It follows the same rules as
        /// TimeRecordingController.HandleTags but writes to the controller's static lists directly.
        /// </summary>
        private void _readerInstance_InventoryStreamEvent(object sender, NurApi.InventoryStreamEventArgs e)
        {
            try
            {
                var tagStorage = _readerInstance.GetTagStorage();
                // Loop through every tag that was found.
                foreach (NurApi.Tag tag in tagStorage)
                {
                    _logger.LogInformation($"HandleTags foundTag: {tag}");
                    // Parse id from current tag.
                    string tagEpc = tag.GetEpcString();
                    // A tag counts as known only when both the EPC and this reader's location
                    // match, so the same tag seen at another location goes to the server.
                    var returnedVerifiedTag = TimeRecordingController.VerifiedTags.FirstOrDefault(t => t.TagId == tagEpc && t.TagLocation == ReaderMapping.LocationID);
                    if (returnedVerifiedTag != null)
                    {
                        // Reads within 10 seconds of the last change are ignored. For example,
                        // with the last change at t, a read at t+8 s is skipped and a read at t+11
                        // s toggles the tag.
                        if ((DateTimeOffset.Now - returnedVerifiedTag.TagTrackingTime).TotalSeconds > 10)
                        {
                            // Each accepted read flips presence: present becomes absent and absent
                            // becomes present.
                            var tagAvailable = !returnedVerifiedTag.TagAvailable;
                            var tagLocation = returnedVerifiedTag.TagLocation;
                            returnedVerifiedTag.TagAvailable = tagAvailable;
                            returnedVerifiedTag.TagLocation = tagLocation;
                            returnedVerifiedTag.TagTrackingTime = DateTimeOffset.Now;

                            var newVerifiedTag = new VerifiedTag() { TagAvailable = tagAvailable, TagLocation = tagLocation, TagReaderId = ReaderData.DeviceId, TagId = returnedVerifiedTag.TagId, TagTrackingTime = DateTimeOffset.Now };
                            // The change is queued in VerifiedTagsCache, which the controller
                            // later hands to its worker cache for upload. The verified entry
                            // itself was already updated in place above.
                            TimeRecordingController.VerifiedTagsCache.Add(newVerifiedTag);
                            // One beep means the tag is now present; two beeps mean it is now
                            // absent.
                            if (newVerifiedTag.TagAvailable == true)
                            {
                                DoBeep();
                            }
                            else
                            {
                                DoBeep();
                                DoBeep();
                            }
                        }
                    }
                    else
                    {
                        var result = new AutomaticAttendanceTrackingModel() { TrackingId = tagEpc, TimeStamp = DateTimeOffset.Now };
                        var res = GlobalData.welretixRestClient.GetAttendance(result, this);
                        if (res != null)
                        {
                            // A null Entry in the response counts as absent, and the server's
                            // timestamp starts the 10-second window.
                            var newVerifiedTag = new VerifiedTag() { TagAvailable = res.Entry == true ? true : false, TagLocation = ReaderMapping.LocationID, TagId = tagEpc, TagTrackingTime = res.TimeStamp };
                            TimeRecordingController.VerifiedTags.Add(newVerifiedTag);
                            if (newVerifiedTag.TagAvailable == true)
                            {
                                DoBeep();
                            }
                            else
                            {
                                DoBeep();
                                DoBeep();
                            }
                        }
                        else
                        {
                            _logger.LogError($"HandleTags BlockedTags: {tagEpc}");
                            // After a null response the EPC is blocked, and GetTags skips it in
                            // later scans.
                            TimeRecordingController.BlockedTags.Add(tagEpc);
                        }
                    }
                }

                // Emptying the tag storage ensures the next batch holds only new reads.
                _readerInstance.ClearTags();

                // The stream is restarted only when the reader reports it stopped and the
                // connection is still marked up.
                if (e.data.stopped == true && IsConnected == true)
                {
                    _readerInstance.StartInventoryStream();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"_readerInstance_InventoryStreamEvent {ex}");
            }
        }

        /// <summary>
        /// Both disconnect handlers only clear the flag. Reconnection happens when
        /// TimeRecordingController.ReconnectReader sees it.
        /// </summary>
        private void _readerInstance_ClientDisconnectedEvent(object sender, NurApi.ClientInfoEventArgs e)
        {
            IsConnected = false;
            _logger.LogInformation($"Reader Disconnected: {ReaderData.DeviceLink}");
        }

        private void _readerInstance_DisconnectedEvent(object sender, NurApi.NurEventArgs e)
        {
            IsConnected = false;
            _logger.LogInformation($"Reader Disconnected: {ReaderData.DeviceLink}");
        }

        #endregion Events

        #region Volatile methodes

        /// <summary>
        /// Get the rfid tags in range
        /// </summary>
        public List<string> GetTags()
        {
            // Returns an empty list when nothing is found. The buffers are cleared first so only
            // tags from this scan are fetched.
            List<string> result = new List<string>();
            _readerInstance.ClearIdBuffer();
            _readerInstance.ClearTagsEx();

            // Scan tags.
            if (_readerInstance.SimpleInventory().numTagsFound > 0)
            {
                var storage = _readerInstance.FetchTags();

                // Loop through every tag that was found.
                foreach (NurApi.Tag tag in storage)
                {
                    // Only tags read with a scaled signal strength of at least 80 are kept; a tag
                    // at 79 is dropped.
                    if (tag.scaledRssi >= 80)
                    {
                        // Parse id from current tag.
                        string tagEpc = tag.GetEpcString();
                        // Blocked EPCs are filtered out here, so HandleTags never queries the
                        // server for them again.
                        if (!TimeRecordingController.BlockedTags.Contains(tagEpc))
                        {
                            result.Add(tagEpc);
                        }
                    }
                }
            }

            return result;
        }

        #endregion Volatile methodes

        #region Test

        /// <summary>
        /// The tag handlers call this once for a present result and twice for an absent result.
        /// </summary>
        public void DoBeep()
        {
            _readerInstance.Beep(500, 500, 0);
        }

        /// <summary>
        /// Issues a fixed sequence of Beep calls one after another, varying the first two
        /// arguments.
        /// </summary>
        public void DoStarWars()
        {
            _readerInstance.Beep(440, 500, 0);
            _readerInstance.Beep(440, 500, 0);
            _readerInstance.Beep(440, 500, 0);
            _readerInstance.Beep(349, 350, 0);
            _readerInstance.Beep(523, 150, 0);
            _readerInstance.Beep(440, 500, 0);
            _readerInstance.Beep(349, 350, 0);
            _readerInstance.Beep(523, 150, 0);
            _readerInstance.Beep(440, 1000, 0);
            _readerInstance.Beep(659, 500, 0);
            _readerInstance.Beep(659, 500, 0);
            _readerInstance.Beep(659, 500, 0);
            _readerInstance.Beep(698, 350, 0);
            _readerInstance.Beep(523, 150, 0);
            _readerInstance.Beep(415, 500, 0);
            _readerInstance.Beep(349, 350, 0);
            _readerInstance.Beep(523, 150, 0);
            _readerInstance.Beep(440, 1000, 0);
        }

        #endregion Test
    }
}
