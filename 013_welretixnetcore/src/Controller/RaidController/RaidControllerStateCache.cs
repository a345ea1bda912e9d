/*
 * Decides whether a RAID controller's reported state differs from the state last recorded as sent.
 * Each state is reduced to a SHA-256 fingerprint of a canonical text: scalar fields, parsed
 * version info, and sorted logical and physical device lists, with every value length-prefixed.
 * Fingerprints are stored per provider, DeviceId, serial-or-index and index in one dictionary
 * guarded by a lock. HasChanged only reads that dictionary and MarkAsSent only writes it, so a
 * controller keeps counting as changed until MarkAsSent records its fingerprint. Computing the
 * fingerprint once and passing it to both calls keeps the check and the record on the same value.
 */
using welreTix.netcore.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace welreTix.netcore.Controller.RaidController
{
    internal sealed class RaidControllerStateCache
    {
        /// <summary>
        /// Every read, write and clear of the fingerprint dictionary takes this lock, so one
        /// instance can be shared across threads.
        /// </summary>
        private readonly object _syncRoot = new();
        /// <summary>
        /// Maps a CreateCacheKey result to the Base64 fingerprint last marked as sent. Keys compare
        /// case-insensitively, so serials "ab12" and "AB12" share an entry, while the fingerprints
        /// themselves compare ordinally.
        /// </summary>
        private readonly Dictionary<string, string> _lastSentFingerprints =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true when no fingerprint is stored for the key or the stored one differs. A key
        /// seen for the first time therefore counts as changed, and a null controller returns
        /// false, so it is never reported.
        /// </summary>
        public bool HasChanged(
            string provider,
            DeviceRaidControllerDto controller,
            string? fingerprint = null)
        {
            if (controller == null)
            {
                return false;
            }

            var cacheKey = CreateCacheKey(provider, controller);
            // A supplied fingerprint is used as given and is not checked against the controller.
            var currentFingerprint = fingerprint ?? CreateFingerprint(controller);

            lock (_syncRoot)
            {
                return !_lastSentFingerprints.TryGetValue(cacheKey, out var lastFingerprint) ||
                       !string.Equals(lastFingerprint, currentFingerprint, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Stores or overwrites the fingerprint for this controller's key, so the next HasChanged
        /// with the same state returns false. A null controller is ignored.
        /// </summary>
        public void MarkAsSent(
            string provider,
            DeviceRaidControllerDto controller,
            string? fingerprint = null)
        {
            if (controller == null)
            {
                return;
            }

            var cacheKey = CreateCacheKey(provider, controller);
            var currentFingerprint = fingerprint ?? CreateFingerprint(controller);

            lock (_syncRoot)
            {
                _lastSentFingerprints[cacheKey] = currentFingerprint;
            }
        }

        /// <summary>
        /// After this, HasChanged returns true once for every non-null controller until it is
        /// marked again.
        /// </summary>
        public void Clear()
        {
            lock (_syncRoot)
            {
                _lastSentFingerprints.Clear();
            }
        }

        /// <summary>
        /// Builds the canonical text, hashes its UTF-8 bytes and returns the hash as Base64, always
        /// 44 characters for the 32-byte SHA-256 result. A null controller yields an empty string
        /// instead.
        /// </summary>
        public string CreateFingerprint(DeviceRaidControllerDto controller)
        {
            if (controller == null)
            {
                return string.Empty;
            }

            var state = new StringBuilder();

            // The order and names of the parts are part of the hash; changing either changes every
            // fingerprint, so each controller counts as changed once afterwards.
            AppendPart(state, nameof(controller.Index), controller.Index);
            AppendPart(state, nameof(controller.Name), controller.Name);
            AppendPart(state, nameof(controller.SerialNumber), controller.SerialNumber);

            AppendPart(
                state,
                nameof(controller.WarningStatus),
                controller.WarningStatus);

            AppendVersionInfo(
                state,
                controller.VersionInfo);

            AppendLogicalDeviceInfo(
                state,
                controller.Status);

            AppendPhysicalDeviceInfo(
                state,
                controller.RaidInfo);

            using var sha256 = SHA256.Create();

            var bytes = Encoding.UTF8.GetBytes(state.ToString());
            var hash = sha256.ComputeHash(bytes);

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Parsing the JSON means only the eight known fields count, in a fixed order, so
        /// whitespace, key order or extra properties in the JSON do not change the fingerprint.
        /// Blank input adds a single "VersionInfo" null part; a JSON null literal or a parse
        /// failure adds the raw text instead.
        /// </summary>
        private static void AppendVersionInfo(
            StringBuilder state,
            string? versionInfoJson)
        {
            if (string.IsNullOrWhiteSpace(versionInfoJson))
            {
                AppendPart(state, "VersionInfo", null);
                return;
            }

            try
            {
                var versionInfo =
                    JsonConvert.DeserializeObject<ControllerVersionInfo>(versionInfoJson);

                if (versionInfo == null)
                {
                    AppendPart(state, "VersionInfo", versionInfoJson);
                    return;
                }

                AppendPart(state, "Firmware", versionInfo.Firmware);
                AppendPart(state, "StagedFirmware", versionInfo.StagedFirmware);
                AppendPart(state, "BIOS", versionInfo.BIOS);
                AppendPart(state, "Driver", versionInfo.Driver);
                AppendPart(state, "BootFlash", versionInfo.BootFlash);
                AppendPart(state, "CPLD", versionInfo.CPLD);
                AppendPart(state, "SEEPROM", versionInfo.SEEPROM);

                AppendPart(
                    state,
                    "FCTCustomInitStringVersion",
                    versionInfo.FCTCustomInitStringVersion);
            }
            catch
            {
                // Fallback: RAW-JSON verwenden, wenn Parsing fehlschlägt.
                AppendPart(state, "VersionInfo", versionInfoJson);
            }
        }

        /// <summary>
        /// Appends the logical-device count followed by each device's fields. The count includes
        /// null entries, which are skipped afterwards but still affect the hash through the count.
        /// </summary>
        private static void AppendLogicalDeviceInfo(
            StringBuilder state,
            string? statusJson)
        {
            var logicalDevices = DeserializeControllerStatuses(statusJson);

            // Sorting makes the hash independent of array order: devices listed as 2, 1 hash the
            // same as 1, 2.
            logicalDevices.Sort(CompareControllerStatus);

            AppendPart(
                state,
                "LogicalDeviceCount",
                logicalDevices.Count);

            foreach (var logicalDevice in logicalDevices)
            {
                if (logicalDevice == null)
                {
                    continue;
                }

                // The LD prefix keeps these names apart from controller and physical-device parts
                // with the same field name.
                AppendPart(state, "LD.Number", logicalDevice.LogicalDeviceNumber);
                AppendPart(state, "LD.Name", logicalDevice.LogicalDeviceName);
                AppendPart(state, "LD.BlockSize", logicalDevice.BlockSize);
                AppendPart(state, "LD.RaidLevel", logicalDevice.RaidLevel);
                AppendPart(state, "LD.UniqueIdentifier", logicalDevice.UniqueIdentifier);
                AppendPart(state, "LD.Status", logicalDevice.Status);
                AppendPart(state, "LD.AdditionalDetails", logicalDevice.AdditionalDetails);
                AppendPart(state, "LD.Size", logicalDevice.Size);
                AppendPart(state, "LD.ParitySpace", logicalDevice.ParitySpace);
                AppendPart(state, "LD.StripeUnitSize", logicalDevice.StripeUnitSize);
                AppendPart(state, "LD.InterfaceType", logicalDevice.InterfaceType);
                AppendPart(state, "LD.DeviceType", logicalDevice.DeviceType);
                AppendPart(state, "LD.ReadCacheSetting", logicalDevice.ReadCacheSetting);
                AppendPart(state, "LD.ReadCacheStatus", logicalDevice.ReadCacheStatus);
                AppendPart(state, "LD.WriteCacheSetting", logicalDevice.WriteCacheSetting);
                AppendPart(state, "LD.WriteCacheStatus", logicalDevice.WriteCacheStatus);
                AppendPart(state, "LD.Partitioned", logicalDevice.Partitioned);
                AppendPart(state, "LD.ProtectedByHotSpare", logicalDevice.ProtectedByHotSpare);
                AppendPart(state, "LD.Bootable", logicalDevice.Bootable);
                AppendPart(state, "LD.FailedStripes", logicalDevice.FailedStripes);
                AppendPart(state, "LD.PowerSettings", logicalDevice.PowerSettings);
            }
        }

        /// <summary>
        /// Works like AppendLogicalDeviceInfo for the physical-device list, which is sorted by
        /// device number and serial number before its count and fields are appended.
        /// </summary>
        private static void AppendPhysicalDeviceInfo(
            StringBuilder state,
            string? raidInfoJson)
        {
            var physicalDevices = DeserializePhysicalDevices(raidInfoJson);

            physicalDevices.Sort(ComparePhysicalDevice);

            AppendPart(
                state,
                "PhysicalDeviceCount",
                physicalDevices.Count);

            foreach (var physicalDevice in physicalDevices)
            {
                if (physicalDevice == null)
                {
                    continue;
                }

                // The PD prefix separates these parts from the logical-device ones, such as
                // BlockSize, that share a field name.
                AppendPart(state, "PD.Number", physicalDevice.DeviceNumber);
                AppendPart(state, "PD.State", physicalDevice.State);
                AppendPart(state, "PD.BlockSize", physicalDevice.BlockSize);
                AppendPart(state, "PD.Supported", physicalDevice.Supported);
                AppendPart(state, "PD.ProgrammedMaxSpeed", physicalDevice.ProgrammedMaxSpeed);
                AppendPart(state, "PD.TransferSpeed", physicalDevice.TransferSpeed);
                AppendPart(state, "PD.ReportedChannelDevice", physicalDevice.ReportedChannelDevice);
                AppendPart(state, "PD.ReportedLocation", physicalDevice.ReportedLocation);
                AppendPart(state, "PD.ReportedESD", physicalDevice.ReportedESD);
                AppendPart(state, "PD.Vendor", physicalDevice.Vendor);
                AppendPart(state, "PD.Model", physicalDevice.Model);
                AppendPart(state, "PD.Firmware", physicalDevice.Firmware);
                AppendPart(state, "PD.SerialNumber", physicalDevice.SerialNumber);
                AppendPart(state, "PD.ReservedSize", physicalDevice.ReservedSize);
                AppendPart(state, "PD.UsedSize", physicalDevice.UsedSize);
                AppendPart(state, "PD.UnusedSize", physicalDevice.UnusedSize);
                AppendPart(state, "PD.TotalSize", physicalDevice.TotalSize);
                AppendPart(state, "PD.WriteCache", physicalDevice.WriteCache);
                AppendPart(state, "PD.FRU", physicalDevice.FRU);
                AppendPart(state, "PD.SMART", physicalDevice.SMART);
                AppendPart(state, "PD.SMARTWarnings", physicalDevice.SMARTWarnings);
                AppendPart(state, "PD.SSD", physicalDevice.SSD);
                AppendPart(state, "PD.NCQStatus", physicalDevice.NCQStatus);
                AppendPart(state, "PD.HardwareErrorCount", physicalDevice.HardwareErrorCount);
                AppendPart(state, "PD.MediumErrorCount", physicalDevice.MediumErrorCount);
                AppendPart(state, "PD.ParityErrorCount", physicalDevice.ParityErrorCount);
                AppendPart(state, "PD.LinkFailureCount", physicalDevice.LinkFailureCount);
                AppendPart(state, "PD.AbortedCommandCount", physicalDevice.AbortedCommandCount);
                AppendPart(state, "PD.SMARTWarningCount", physicalDevice.SMARTWarningCount);
            }
        }

        /// <summary>
        /// Accepts either a JSON array or a single object, chosen by whether the first
        /// non-whitespace character is "[". Blank input or a parse failure returns an empty list,
        /// so the fingerprint then records a logical-device count of 0.
        /// </summary>
        private static List<ControllerStatusInfo> DeserializeControllerStatuses(
            string? statusJson)
        {
            var result = new List<ControllerStatusInfo>();

            if (string.IsNullOrWhiteSpace(statusJson))
            {
                return result;
            }

            try
            {
                // Both branches add only after a successful parse, so an exception leaves the
                // result empty rather than partly filled.
                if (statusJson.TrimStart().StartsWith(
                        "[",
                        StringComparison.Ordinal))
                {
                    var list =
                        JsonConvert.DeserializeObject<List<ControllerStatusInfo>>(statusJson);

                    if (list != null)
                    {
                        result.AddRange(list);
                    }
                }
                else
                {
                    var single =
                        JsonConvert.DeserializeObject<ControllerStatusInfo>(statusJson);

                    if (single != null)
                    {
                        result.Add(single);
                    }
                }
            }
            catch
            {
                // Parsing-Fehler ignorieren: Dann wird nur RaidInfo/Metadaten
                // in den Fingerprint aufgenommen, falls möglich.
            }

            return result;
        }

        /// <summary>
        /// Reads only a JSON array. Blank input, a null literal or any parse failure, including a
        /// lone object, yields an empty list and thus a physical-device count of 0.
        /// </summary>
        private static List<PhysicalDeviceInfo> DeserializePhysicalDevices(
            string? raidInfoJson)
        {
            if (string.IsNullOrWhiteSpace(raidInfoJson))
            {
                return new List<PhysicalDeviceInfo>();
            }

            try
            {
                return JsonConvert.DeserializeObject<List<PhysicalDeviceInfo>>(
                    raidInfoJson) ?? new List<PhysicalDeviceInfo>();
            }
            catch
            {
                return new List<PhysicalDeviceInfo>();
            }
        }

        /// <summary>
        /// Orders nulls first, then by LogicalDeviceNumber, then by name ignoring case. Entries
        /// equal on both keys keep no defined relative order.
        /// </summary>
        private static int CompareControllerStatus(
            ControllerStatusInfo? left,
            ControllerStatusInfo? right)
        {
            // Same reference, including both null, compares equal before any property is read.
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (left == null)
            {
                return -1;
            }

            if (right == null)
            {
                return 1;
            }

            var numberComparison =
                left.LogicalDeviceNumber.CompareTo(right.LogicalDeviceNumber);

            if (numberComparison != 0)
            {
                return numberComparison;
            }

            return string.Compare(
                left.LogicalDeviceName,
                right.LogicalDeviceName,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Orders nulls first, then by DeviceNumber, then by SerialNumber ignoring case.
        /// </summary>
        private static int ComparePhysicalDevice(
            PhysicalDeviceInfo? left,
            PhysicalDeviceInfo? right)
        {
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (left == null)
            {
                return -1;
            }

            if (right == null)
            {
                return 1;
            }

            var numberComparison =
                left.DeviceNumber.CompareTo(right.DeviceNumber);

            if (numberComparison != 0)
            {
                return numberComparison;
            }

            return string.Compare(
                left.SerialNumber,
                right.SerialNumber,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Joins provider, DeviceId, serial-or-index and Index with "|". Example: provider "p",
        /// DeviceId "D", serial " SN1 ", Index 0 gives "p|D|SN1|0"; with a blank serial it gives
        /// "p|D|index#0|0". A null provider becomes "Unknown".
        /// </summary>
        private static string CreateCacheKey(
            string provider,
            DeviceRaidControllerDto controller)
        {
            // A trimmed serial makes " SN1" and "SN1" the same controller, and the dictionary's
            // comparer also ignores case.
            var logicalIdentifier =
                !string.IsNullOrWhiteSpace(controller.SerialNumber)
                    ? controller.SerialNumber.Trim()
                    : "index#" + controller.Index;

            return
                (provider ?? "Unknown")
                + "|"
                + controller.DeviceId
                + "|"
                + logicalIdentifier
                + "|"
                + controller.Index;
        }

        /// <summary>
        /// Writes name, value length and value, as in "Firmware:3:1.2;" for value " 1.2 ". The
        /// length prefix marks where the value ends, so a value containing ":" or ";" cannot be
        /// read as the start of another part.
        /// </summary>
        private static void AppendPart(
            StringBuilder state,
            string name,
            object? value)
        {
            // Trimming means values that differ only in leading or trailing whitespace hash the
            // same, and a null value is written as "<null>" with length 6.
            var valueText = value?.ToString()?.Trim() ?? "<null>";

            state.Append(name);
            state.Append(':');
            state.Append(valueText.Length);
            state.Append(':');
            state.Append(valueText);
            state.Append(';');
        }
    }
}
