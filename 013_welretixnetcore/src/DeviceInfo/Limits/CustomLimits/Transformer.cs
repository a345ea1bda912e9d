/*
 * Static helpers for the custom limits. Its factory methods pick an SSH or SNMP limit type from a
 * command's warn setting and initialise it. It also has parsers that pair up line-separated text,
 * a frequency summary of observed values and time-plan checks. The factories return null when the
 * chosen limit fails to initialise, so callers such as SshCustomLimitFactory.AddCommands must skip
 * null. IsTime and its helpers compare a TimeModel with the local clock.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits.SshLimitBase;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static welreTix.netcore.GlobalData;
using static System.FormattableString;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    internal static class Transformer
    {
        internal static SshLimitBase.ISSHLimit TransformSShLimit(Guid serviceId,
            Guid sshId, string name, string command, string value, int? limitValue, int? reportValue,
            WarnLimitListDto warn, byte[]? script = null, TimeModel? model = null)
        {
            ISSHLimit? sjh = null;
            #region Creation

            // With a warn setting, CurrentValue 0 plus any threshold with a ValueString picks the
            // value limit; any other warn setting picks the name limit with warn.
            if (warn is not null)
            {
                if (warn.CurrentValue == 0 && warn.WarnLimit.Any(y => !string.IsNullOrEmpty(y.ValueString)))
                {
                    sjh = new SshLimitBase.SShValueLimit(serviceId, sshId, name, limitValue, reportValue, warn, model);
                }
                else
                {
                    sjh = new SshLimitBase.SSHNameLimit(serviceId, sshId, value, limitValue, warn, model);
                }
            }
            else
            {
                // With no warn setting, the name limit gets the report value instead.
                sjh = new SshLimitBase.SSHNameLimit(serviceId, sshId, value, limitValue, reportValue, model);
            }
            #endregion
            #region Initalisation
            // A script takes precedence over a command; the limit is returned only if its
            // initialisation answers true.
            if (script is not null)
            {
                return sjh.Init(script) ? sjh : null;
            }

            if (command is not null)
            {
                return sjh.InitCommand(command) ? sjh : null;
            }
            #endregion
            // With neither script nor command, no limit is made.
            return null;

        }

        /// <summary>
        /// Uses the same test as the SSH factory, but string thresholds lead to SnmpNameLimit and
        /// other warn settings to SnmpValueLimit; the limit is returned only when Init answers
        /// true.
        /// </summary>
        internal static SnmpLimitBase.ISnmpLimit TransformSnmpLimit(Guid serviceId, string name, string oid, welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType type, string value,
             int? limitValue, int? reportValue, WarnLimitListDto warn, TimeModel timeplan = null)
        {
            ISnmpLimit? sih = null;
            if (warn is not null)
            {
                if (warn.CurrentValue == 0 && warn.WarnLimit.Any(y => !string.IsNullOrEmpty(y.ValueString)))
                {
                    sih = new SnmpNameLimit(serviceId, name, oid, type, value, limitValue, reportValue, warn, timeplan);
                }
                else
                {
                    sih = new SnmpValueLimit(serviceId, name, oid, type, value, limitValue, reportValue, warn, timeplan);
                }
            }
            else
            {
                sih = new SnmpNameLimit(serviceId, name, oid, type, value, limitValue, reportValue, timeplan);
            }

            return sih.Init() ? sih : null;
        }

        /// <summary>
        /// A positive value comes back as is with false, and zero or a negative value comes back
        /// negated with true, so -300 gives (300, true) and 0 gives (0, true). Null gives
        /// 43,200,000 with route12, else 3,600,000, both with false.
        /// </summary>
        internal static KeyValuePair<int, bool> GetLimitDate(int? lim, bool route12 = false)
        {
            if (lim.HasValue)
            {
                if (lim > 0)
                {
                    return new KeyValuePair<int, bool>(lim.Value, false);
                }
                else
                {
                    return new KeyValuePair<int, bool>(-1 * lim.Value, true);
                }
            }
            if (route12)
            {
                return new KeyValuePair<int, bool>(12 * 3600000, false);
            }
            else
            {
                return new KeyValuePair<int, bool>(1 * 3600000, false);
            }
        }

        /// <summary>
        /// Splits on line breaks ("\r\n") into alternating key and value entries; an odd count,
        /// an empty input or any key that fails to parse as an object identifier yields null.
        /// Duplicate keys keep the first value.
        /// </summary>
        internal static Dictionary<string, string> TransformMessages(string? val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                // Splits only on the exact "\r\n" pair; a trailing break adds an empty entry, so
                // "k\r\nv\r\n" has three entries and gives null.
                string[] Entry = val.Split("\r\n");
                if (Entry.Length > 0 && Entry.Length % 2 == 0)
                {
                    var vg = new Dictionary<string, string>();
                    for (int i = 0; i < Entry.Length; i += 2)
                    {
                        if (CanTransform(Entry[i]))
                        {
                            if (!vg.ContainsKey(Entry[i]))
                            {
                                vg.Add(Entry[i], Entry[i + 1]);
                            }
                        }
                        else
                        {
                            // A bad key discards the pairs already collected.
                            return null;
                        }
                    }
                    return vg;
                }
            }
            return null;
        }

        /// <summary>
        /// Same pairing as TransformMessages but keeps order and duplicates and does no key check;
        /// "a\r\n1\r\nb\r\n2" gives [(a,1),(b,2)].
        /// </summary>
        internal static (string, string)[] TransformValue(string? val)
        {
            if (!string.IsNullOrEmpty(val))
            {
                // A trailing break makes the count odd and gives null here too; the array has one
                // slot per pair.
                string[] Entry = val.Split("\r\n");
                if (Entry.Length > 0 && Entry.Length % 2 == 0)
                {
                    var vg = new (string, string)[Entry.Length / 2];
                    for (int i = 0; i < Entry.Length; i += 2)
                    {
                        vg[i / 2] = (Entry[i], Entry[i + 1]);
                    }
                    return vg;
                }
            }
            return null;

        }
        /// <summary>
        /// Tries to build an ObjectIdentifier from the text; any exception is logged and counted as
        /// false.
        /// </summary>
        static bool CanTransform(string val)
        {
            try
            {
                var ody = new ObjectIdentifier(val);
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError($" oid cant transform oid {val} ex:{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Counts each distinct value and keeps those whose share is at least minProbability,
        /// storing the share as a percentage; ["a","a","a","b"] gives a = 75 and b = 25.
        /// </summary>
        public static List<ValueProbability> GetBiasProbability(List<string> variables, double minProbability = 0.02)
        {
            var summary = new Dictionary<string, int>();
            var ls = new List<ValueProbability>();
            for (int i = 0; i < variables.Count; i++)
            {
                if (summary.ContainsKey(variables[i]))
                {
                    summary[variables[i]]++;
                }
                else
                {
                    summary.Add(variables[i], 1);
                }
            }
            foreach (var item in summary)
            {
                // The division is done in double; integer division would drop every share below 1
                // to 0.
                var now = (double)item.Value / variables.Count;
                if (minProbability <= now)
                {
                    ls.Add(new ValueProbability()
                    {
                        Name = item.Key,
                        Probability = now * 100,
                    });
                }
            }
            if (ls.Count > 0)
            {
                return ls;
            }
            else
            {
                // When no value reaches the minimum, for example 100 distinct values at 0.01 each,
                // every input entry, duplicates included, is returned with Probability 1; an empty
                // input returns an empty list.
                return variables.Select(y => new ValueProbability()
                {
                    Name = y,
                    Probability = 1
                }).ToList();
            }
        }

        /// <summary>
        /// Uses the local clock; true when any day entry matches today's weekday and its hour
        /// window, and false for an empty Days list.
        /// </summary>
        internal static bool IsTime(this TimeModel model)
        {
            var time = DateTime.Now;
            for (int i = 0; i < model.Days.Count; i++)
            {
                if (IsDay(model.Days[i].WeekDay, time.DayOfWeek))
                {
                    if (IsHour(model.Days[i].From, model.Days[i].To, time))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// From acts as the upper bound and To as the lower bound; both zero allows the whole day.
        /// For example, From 18:00 with To 08:00 is true from 08:00 to 18:00, both ends included.
        /// </summary>
        static bool IsHour(TimeSpan from, TimeSpan to, DateTime dateTime)
        {
            if (from.TotalSeconds == 0 && to.TotalSeconds == 0)
            {
                return true;
            }
            else if (to.TotalSeconds == 0)
            {
                return dateTime.TimeOfDay.TotalSeconds <= from.TotalSeconds;

            }
            else if (from.TotalSeconds == 0)
            {
                return dateTime.TimeOfDay.TotalSeconds >= to.TotalSeconds;
            }
            else
            {
                if (dateTime.TimeOfDay.TotalSeconds <= from.TotalSeconds)
                {
                    if (dateTime.TimeOfDay.TotalSeconds >= to.TotalSeconds)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Monday is 0 through Saturday 5, and Sunday is 7.
        /// </summary>
        static bool IsDay(int weekDay, DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return weekDay == 7;
                case DayOfWeek.Monday:
                    return weekDay == 0;
                case DayOfWeek.Tuesday:
                    return weekDay == 1;
                case DayOfWeek.Wednesday:
                    return weekDay == 2;
                case DayOfWeek.Thursday:
                    return weekDay == 3;
                case DayOfWeek.Friday:
                    return weekDay == 4;

                case DayOfWeek.Saturday:
                    return weekDay == 5;
            }
            return false;
        }
    }
}
