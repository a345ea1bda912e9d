/*
 * Turns the CPU, RAM, drive and temperature samples collected in GlobalData into UsageJson
 * snapshots and returns them as JSON in batches. Each GetReportJson call summarises the current
 * sample lists through GetUsageJson, replaces each consumed list in GlobalData with an empty one,
 * and buffers the snapshot in Elements. A batch of four is returned, or a shorter one as soon as
 * GlobalData.Alert is set; calls that only buffer, or that fail, return null.
 */
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class UsageReport : IReport
    {
        /// <summary>
        /// Per-instance buffer of snapshots not yet returned, so batching only works if the same
        /// UsageReport instance is reused across calls.
        /// </summary>
        List<UsageJson> Elements = new List<UsageJson>();
        /// <summary>
        /// Warn-limit types averaged with MeanElements.GetHarmonicMean instead of the other rules
        /// below.
        /// </summary>
        readonly WarnLimitsEnum[] _harmonicType = new WarnLimitsEnum[]
        {
        WarnLimitsEnum.HddTempWarnLimit,
        WarnLimitsEnum.TempWarnlimit
        };
        /// <summary>
        /// Summarises one sample list, which must not be empty, since Max and Min throw on an empty
        /// sequence.
        /// </summary>
        private UsageElementJson GetUsageJson(List<double> elements, WarnLimitsEnum type)
        {
            UsageElementJson obj = new UsageElementJson();
            obj.MaxValue = elements.Max();
            obj.MinValue = elements.Min();
            if (_harmonicType.Contains(type))
            {
                GlobalData.logger.LogInformation("GetUsageJson " + type.ToString());
                obj.AvarageValue = MeanElements.GetHarmonicMean(elements.ToArray());
                GlobalData.logger.LogInformation("GetUsageJson AvarageValue " + obj.AvarageValue.ToString());
            }
            else
            {
                if (type == WarnLimitsEnum.AccuLimit || type == WarnLimitsEnum.HddWarnlimit)
                {
                    obj.AvarageValue = elements.Average();
                }
                else
                {
                    // Any other type uses the arithmetic mean when the minimum is at least 90 or
                    // the maximum is no more than minimum divided by 0.9. For samples 40 and 44,
                    // 40/0.9 ≈ 44.4 ≥ 44, so the average is 42; for 10 and 80, 10/0.9 ≈ 11.1 < 80,
                    // so MeanElements.GeometricMean is used.
                    if (obj.MinValue >= 90 || (obj.MinValue / 0.9) >= obj.MaxValue)
                    {
                        obj.AvarageValue = elements.Average();
                    }
                    else
                    {
                        obj.AvarageValue = MeanElements.GeometricMean(elements.ToArray());
                    }
                }
            }
            return obj;
        }
        public string GetReportJson()
        {
            UsageJson json;
            try
            {
                json = new UsageJson();
                json.Cpu = new UsageElementJson();
                // With no samples the CPU summary stays all zeros; after summarising, the list is
                // replaced so the next report only sees new samples.
                if (GlobalData.CpuUsage.Count > 0)
                {
                    json.Cpu = GetUsageJson(GlobalData.CpuUsage, WarnLimitsEnum.CpuWarnlimit);
                    GlobalData.CpuUsage = new List<double>();
                }

                json.Ram = new UsageElementJson();
                if (GlobalData.RamUsage.Count > 0)
                {
                    json.Ram = GetUsageJson(GlobalData.RamUsage, WarnLimitsEnum.RamWarnlimit);
                    GlobalData.RamUsage = new List<double>();
                }

                json.Hdd = new List<UsageElementJson>();
                if (GlobalData.HddUsage.Count > 0)
                {
                    // One summary per drive key, named after the key; unlike the temperature
                    // loops, no per-drive emptiness check is made here.
                    foreach (var item in GlobalData.HddUsage)
                    {
                        var hddUsage = GetUsageJson(item.Value, WarnLimitsEnum.HddWarnlimit);
                        hddUsage.UsageElementName = item.Key;
                        json.Hdd.Add(hddUsage);
                    }
                    GlobalData.HddUsage = new Dictionary<string, List<double>>();
                }

                json.TemperatureHdd = new List<TemperatureHolder>();
                if (GlobalData.TempHddUsage.Count > 0)
                {
                    foreach (var item in GlobalData.TempHddUsage)
                    {
                        // Zones with a null or empty list are skipped, yet the whole dictionary is
                        // still cleared afterwards.
                        if (item.Value != null && item.Value.Count > 0)
                        {
                            var hddTempUsage = GetUsageJson(item.Value, WarnLimitsEnum.HddTempWarnLimit);
                            json.TemperatureHdd.Add(new TemperatureHolder()
                            {
                                Usage = hddTempUsage,
                                ZoneName = item.Key
                            });
                        }
                    }
                    GlobalData.TempHddUsage = new Dictionary<string, List<double>>();
                }

                json.TemperatureFanzone = new List<TemperatureHolder>();
                GlobalData.logger.LogInformation("GlobalData.TempFanZoneUsage.Count > " + GlobalData.TempFanZoneUsage.Count);
                if (GlobalData.TempFanZoneUsage.Count > 0)
                {
                    var pp = new List<TemperatureHolder>();
                    // Only the first dictionary entry is summarised; Dictionary enumeration order
                    // is unspecified, and all other zones are lost when the dictionary is cleared
                    // below.
                    var key = GlobalData.TempFanZoneUsage.FirstOrDefault();
                    if (key.Value != null && key.Value.Count > 0)
                    {
                        GlobalData.logger.LogInformation("key.Value.Count > " + key.Value.Count);
                        var fzUSage = GetUsageJson(key.Value, WarnLimitsEnum.TempWarnlimit);
                        json.TemperatureFanzone.Add(new TemperatureHolder()
                        {
                            Usage = fzUSage,
                            ZoneName = key.Key
                        });
                        GlobalData.logger.LogInformation("usageJson.TemperatureFanzone.Add > " + fzUSage.AvarageValue + " " + key.Key);
                    }
                    GlobalData.TempFanZoneUsage = new Dictionary<string, List<double>>();
                }
                // Without an alert, snapshots accumulate: calls one to three return null, and the
                // fourth returns a JSON array of all four and empties the buffer.
                if (Elements.Count < 4 && !GlobalData.Alert)
                {
                    Elements.Add(json);
                    if (Elements.Count == 4)
                    {

                        var package = JsonConvert.SerializeObject(Elements);
                        Elements = new List<UsageJson>();
                        return package;
                    }
                    return null;
                }
                else
                {
                    var element = "";

                    // When an alert is raised while the buffer holds four or more entries, only
                    // the current snapshot is sent and the buffer is kept; otherwise the buffered
                    // snapshots are flushed together with the current one.
                    if (Elements.Count > 3 && GlobalData.Alert)
                    {
                        if (GlobalData.Alert)
                        {
                            element = JsonConvert.SerializeObject(new List<UsageJson> { json });
                        }
                    }
                    else
                    {

                        // With, say, one buffered snapshot and an alert, the current one is
                        // appended and an array of two is returned at once, then the buffer is
                        // emptied.
                        Elements.Add(json);
                        element = JsonConvert.SerializeObject(Elements);
                        Elements = new List<UsageJson>();
                    }

                    return element;
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by GetUsageJson, is logged at debug level
                // and the call returns null; sample lists already replaced before the failure stay
                // empty.
                GlobalData.logger.LogDebug("GetUsageReport: " + ex);
            }
            return null;
        }

        public async Task<string> GetReportJsonAsync()
        {
            return string.Empty;
        }
    }

}
