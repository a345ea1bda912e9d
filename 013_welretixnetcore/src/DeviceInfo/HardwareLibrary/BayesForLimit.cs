/*
 * Counts how many of an ordered list of thresholds a set of readings passes while each step keeps
 * more than a given share of the readings, and returns that count with a mean of the kept
 * readings.
 */
using welreTix.netcore.Enum;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary;

public static class BayesForLimit
{
private  static readonly List<WarnLimitsEnum> DescEnum = [WarnLimitsEnum.AccuLimit, WarnLimitsEnum. FanSpeedLimit];

/// <summary>
/// With desc, keeps values at or above underScope, largest first; otherwise values at or below it.
/// An exception is logged and yields an empty list.
/// </summary>
private static List<double> GetUnderSet(List<double> set, double underScope, bool desc)
{
    var res = new List<double>();
    if (desc)
        try
        {
    res = set
    .OrderByDescending(x => x)
      .TakeWhile(x => x >= underScope)
      .ToList();
        }
        catch (Exception ex)
        {
          GlobalData.logger.LogDebug("BayesForLists exeptiom"+ex.Message  );
       }
        else
        try
        {
          res = set
                .OrderBy(x => x)
                .TakeWhile(x => x <= underScope)
                .ToList();
        }
        catch (Exception ex)
        {
          GlobalData.logger.LogDebug("BayesForLists exeptiom"+ex.Message  );
        }

  return res;
}

public static KeyValuePair<double, double> GetLimit(List<double> set, double prozent, WarnLimitsEnum eEnum,
  List<double> limit)
{
  double prelimit = 0;
  var lastset = set;
  var i = 0;
  foreach (var wert in limit)
  {
i++;
    var preset = lastset;
    // Each threshold filters the previous survivors; AccuLimit and FanSpeedLimit keep values at or
    // below it.
    lastset = GetUnderSet(preset,wert, !DescEnum.Contains(eEnum));

        // With readings 1 to 10, prozent 0.5, AccuLimit and limits [8, 4], 8 keeps eight values
        // and passes, while 4 keeps four, giving (1, mean of 1 to 8).
        if (lastset.Count > 0 && lastset.Count > prozent * set.Count)
        {
      prelimit = wert;
            continue;
        }

    // A first threshold that fails gives (0, 0).
    if (prelimit > 0)
      return new KeyValuePair<double, double>(i - 1, MeanElements.GetHarmonicMean(preset.ToArray()));
      return new KeyValuePair<double, double>(0, 0);
  }

  // When every threshold passes, the mean covers the whole set, not the last subset.
  return new KeyValuePair<double, double>(limit.Count, MeanElements.GetHarmonicMean(set.ToArray()));
}
}
