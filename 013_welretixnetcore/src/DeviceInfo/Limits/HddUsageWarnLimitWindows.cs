/*
 * Measures used disk space per drive as a percentage, accumulates the readings in
 * GlobalData.HddUsage keyed by drive name, and checks one drive's series against a warn limit.
 * ChangeLimitLevel takes one sample through GetValue for each drive returned by
 * DriveInfo.GetDrives. IsTicket looks up the drive named by warnlimit.HddInfo and passes its
 * series to BayesForLimit.GetLimit. GetAvailableDriveValues computes the same percentage for ready
 * fixed drives without storing anything.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.Limits
{
    public class HddUsageWarnLimitWindows : ILimit
    {
        public bool UseReverseValueOrder { get; set; } = true;

        public bool IsActivState { get; set; }

        public bool ChangeLimitLevel()
        {
            // The dictionary is created on demand, so sampling can run before anything else has
            // set it.
            if (GlobalData.HddUsage == null)
                GlobalData.HddUsage = new Dictionary<string, List<double>>();

            DriveInfo[] DriveInfoArray = DriveInfo.GetDrives();

            // Every drive returned, of any type and ready or not, gets one sample per call. A
            // drive that cannot be measured contributes -1, which stays in its series.
            for (int i = 0; i < DriveInfoArray.Length; i++)
            {
                if (!GlobalData.HddUsage.ContainsKey(DriveInfoArray[i].Name))
                    GlobalData.HddUsage.Add(DriveInfoArray[i].Name, new List<double>());

                GlobalData.HddUsage[DriveInfoArray[i].Name].Add(GetValue(DriveInfoArray[i]));
            }
            return true;
        }


        /// <summary>
        /// Ermittelt den aktuell belegten Festplatten-Speicher in Prozent
        /// </summary>
        /// <param name="driveInfo">DriveInfo</param>
        /// <returns>Belegung in Prozent, -1 wenn nicht ermittelbar</returns>
        public double GetValue(DriveInfo driveInfo)
        {
            try
            {
                if (driveInfo != null)
                {
                    DriveInfo driveInfo2 = driveInfo;
                    // TotalSize is read before IsReady. On a drive that is not ready that read
                    // throws, and the catch turns it into -1.
                    if (driveInfo2 != null && driveInfo2.TotalSize > 0 && driveInfo2.IsReady)
                    {
                        // Example: TotalSize 500 GB and TotalFreeSpace 125 GB give freeRatio 25
                        // and usage 75. Free space equal to or above the size returns 0 instead.
                        if (driveInfo2.TotalSize > driveInfo2.TotalFreeSpace)
                        {
                            double freeRatio = (100d * driveInfo2.TotalFreeSpace) / driveInfo2.TotalSize;
                            double usageRatio = 100 - freeRatio;
                            return usageRatio;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    return -1;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public List<Dictionary<string, double>> GetAvailableDriveValues()
        {
            List<Dictionary<string, double>> driveCounter = new List<Dictionary<string, double>>();
            try
            {
                DriveInfo[] array = DriveInfo.GetDrives();
                if (array.Length != 0)
                {
                    DriveInfo[] array2 = array;
                    foreach (DriveInfo driveInfo in array2)
                    {
                        // Only ready fixed drives count, each as its own single-entry dictionary.
                        // A drive with no used space is left out rather than reported as 0.
                        if (driveInfo.IsReady && driveInfo.DriveType == DriveType.Fixed)
                        {
                            Dictionary<string, double> item = new Dictionary<string, double>();
                            if (driveInfo != null && driveInfo.TotalSize > 0 && driveInfo.TotalSize > driveInfo.TotalFreeSpace)
                            {
                                double freeRatio = 100d * driveInfo.TotalFreeSpace / driveInfo.TotalSize;
                                item.Add(driveInfo.Name, 100 - freeRatio);
                                driveCounter.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan and is logged at debug level, and the drives
                // gathered so far are still returned.
                GlobalData.logger.LogDebug("GetValue ex" + ex.Message);
            }
            return driveCounter;
        }



        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            // Same bookkeeping as elsewhere: a lone empty-Guid entry is replaced, otherwise the
            // limit is added unless its Id is already listed.
            if(CurrWarnLimit.Count == 1 && CurrWarnLimit[0].Id == Guid.Empty) { 
                CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };
            }
            else
            {
                var curr = CurrWarnLimit.FirstOrDefault(y => y.Id == warnlimit.Id);
                if (curr != null)
                {

                }
                else
                {
                    CurrWarnLimit.Add(warnlimit);
                }
            }
          
            if (GlobalData.HddUsage != null && GlobalData.HddUsage.Count() > 0)
            {
                // Only the drive whose name equals HddInfo is checked. A null or unknown HddInfo
                // gives null, even when other drives have data.
                if(warnlimit.HddInfo == null || !GlobalData.HddUsage.ContainsKey(warnlimit.HddInfo))
                    return null;

                KeyValuePair<double, double> KeyValuePair = BayesForLimit.GetLimit(GlobalData.HddUsage[warnlimit.HddInfo], prozent, WarnLimitsEnum.HddWarnlimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                // The level must exceed CurrentLevel. The result copies identity fields from
                // warnlimit and leaves warnlimit itself unchanged.
                if (KeyValuePair.Key > warnlimit.CurrentLevel)
                {


                    return new WarnLimitsDto()
                    {
                        WarnlimitList = warnlimit.WarnlimitList,
                        CurrentLevel = (int)KeyValuePair.Key,
                        CurrentValue = KeyValuePair.Value,
                        DeviceId = warnlimit.DeviceId,
                        Id = warnlimit.Id,
                        IsActive = warnlimit.IsActive,
                        Type = warnlimit.Type
                    };
                }
            }
            return null;
        }



        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();
    }
}
