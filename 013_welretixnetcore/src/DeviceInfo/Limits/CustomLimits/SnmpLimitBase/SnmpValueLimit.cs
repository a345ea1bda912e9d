/*
 * Tracks one SNMP OID: it decides when the OID is polled, buffers numeric answers with their
 * timestamps, turns recent samples into a warn level and ticket, and builds periodic min, average
 * and max reports. GetOid, GetCurrentWarnLimit and GetReport each advance their own call counter
 * and act only when that counter is a multiple of their period. While a TimePlan is set and
 * Transformer.IsTime rejects it, they reset their counter to zero instead of acting. Samples enter
 * through CheckValue or ConsumeLimit and are trimmed by RemoveLasts and RemoveOld. Init sorts the
 * warn levels and sets the comparison direction, and tickets are handed out only after
 * StartNew(true).
 */
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase
{
    internal class SnmpValueLimit : ISnmpLimit
    {
        public Guid Id { get; set; }
        public Guid? LimitId { get; set; }
        public bool IsName { get; set; }
        public bool IsHasReport { get; set; }
        public bool IsOnlyValue { get; set; }
        public string Oid { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsNew { get; set; } = true;
        public int CurrentCount { get; set; }
        public int CurrentWarnLimitCount { get; set; }
        public int CurrentReportCount { get; set; }
        public int CurrentReportLimit { get; set; }
        public int CurrentWarnLimit { get; set; }
        /// <summary>
        /// if error count over 5 > it's reset
        /// </summary>
        public int ErrorCnt { get; set; }
        public bool HasError { get; set; }
        public WarnLimitBase CurrWarnLimit { get; set; }
        public WarnLimitListDto WarnLimitList { get; set; }
        /// <summary>
        /// Set by Init when the first sorted level has a higher threshold than the second;
        /// IsUnderScope then counts samples at or below a threshold instead of at or above.
        /// </summary>
        private bool isDesc;
        public Boolean IsActivState { get; set; }
        public Boolean IsSendTicket { get; private set; }
        /// <summary>
        /// Buffer of timestamped numeric samples; trimming either replaces the bag with a new one
        /// or clears it.
        /// </summary>
        private ConcurrentBag<VariableValue> variables = new ConcurrentBag<VariableValue>();
        public TimeModel TimePlan { get; set; }
        /// <summary>
        /// Ticket returned by GetTicket; holds either a warn ticket from CreateNewTicket or the
        /// error ticket from GetCurrentWarnLimit.
        /// </summary>
        private CreateDeviceTicketDto _currentticketDto;
        public SnmpValueLimit(Guid serviceId, string name, string oid, ServiceRecognizer.SnmpType type, string value, int? limitValue, int? reportValue, WarnLimitListDto warn, welreTix.netcore.Data.RemoteObjects.SNMPDevice.TimeModel model = null)
        {
            this.TimePlan = model;
            this.CurrentCount =0;
            this.CurrentWarnLimitCount = 0;
            this.CurrentReportCount = 0;
            this.ErrorCnt =0;
            this.Id = serviceId;
            this.Name = name;
            this.Oid = oid;
            this.WarnLimitList = warn;
            // A Key of 0 from Transformer.GetLimitDate aborts construction; the non-zero Key
            // becomes the warn period that the counters later use as a divisor.
            var calc = Transformer.GetLimitDate(limitValue, false);
            if(calc.Key != 0)
            {
                if (calc.Value)
                {
                    this.IsOnlyValue = true;
                }
                this.CurrentWarnLimit = calc.Key;
            }
            else
            {
                throw new Exception();
            }
            // Same check for the report period, where a false flag enables reporting.
            calc = Transformer.GetLimitDate(reportValue, true);
            if (calc.Key != 0)
            {
                if (!calc.Value)
                {
                    this.IsHasReport = true;
                }
                this.CurrentReportLimit = calc.Key;
            }
            else
            {
                throw new Exception();
            }
            this.Value = value;
        }
       
        public bool ChangeLimitLevel()
        {
            return false;
        }

        public bool CheckValue(List<Variable> v)
        {
            if(v.Count > 0)
            {
                if (v[0].Data != null)
                {
                    double d;
                    // Only data whose text parses as a double is buffered; the result tells the
                    // caller whether a sample was stored.
                    if (double.TryParse(v[0].Data.ToString(), out d))
                    {
                        variables.Add(new VariableValue(d));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else return false;
        }

        /// <summary>
        /// A stored sample resets ErrorCnt; an answer that is missing or no number counts one more
        /// error.
        /// </summary>
        public async Task ConsumeLimit(List<Variable> answers)
        {
            var set = false;
            if(answers.Count > 0)
            {
                if (double.TryParse(answers[0].Data.ToString(), out  double val))
                {
                    variables.Add(new VariableValue(val));
                    set = true;
                }
            }
            else
            {
                ErrorCnt++;
                return;
            }
            if (!set)
            {
                ErrorCnt++;
            }
            else
            {
                ErrorCnt = 0;
            }
        }
        public WarnLimitBase GetCurrentWarnLimit()
        {
            WarnLimitBase item = null;
            // When the stored ticket already names oid, collect and error, no new error ticket is
            // made and evaluation goes on.
            if (ErrorCnt > 5)
            {
                // With no ticket stored, or one whose description lacks "oid", "collect" or
                // "error", the "oid not found" ticket is stored and the throw hands it to the caller.
                if (_currentticketDto == null || !_currentticketDto.Description.Contains("oid") || !_currentticketDto.Description.Contains("collect") || !_currentticketDto.Description.Contains("error"))
                {
                    ErrorCnt = 0;
                    _currentticketDto = CreateTicket.TrasformError(Guid.Empty, Oid, $"oid not found");
                    throw new Exception();
                }
            }
            if (!this.IsOnlyValue)
            {
                if (this.TimePlan == null || Transformer.IsTime(this.TimePlan))
                {
                    // Evaluates only on every CurrentWarnLimit-th call, e.g. a period of 3
                    // evaluates at counts 0, 3 and 6.
                    if(this.CurrentWarnLimitCount % this.CurrentWarnLimit == 0 && this.WarnLimitList != null && this.WarnLimitList.WarnLimit.Count > 0 && !this.HasError)
                    {
                        item = this.TransformValues();
                        if(item != null)
                        {
                            // A changed level replaces CurrWarnLimit in either direction, but a
                            // ticket is prepared only for the first level or a rise.
                            if (this.CurrWarnLimit == null || item.Level != this.CurrWarnLimit.Level)
                            {
                                if (this.CurrWarnLimit == null || this.CurrWarnLimit.Level < item.Level)
                                {
                                    CreateNewTicket(item);
                                }
                                this.CurrWarnLimit = item;
                            }
                        }
                    }
                    this.CurrentWarnLimitCount++;
                    // Near int.MaxValue the counter wraps modulo the report period instead of
                    // overflowing.
                    if (int.MaxValue <= this.CurrentWarnLimitCount + 20)
                    {
                        this.CurrentWarnLimitCount %= this.CurrentReportLimit;
                    }
                }
                else
                {
                    // Resetting makes the first call after the plan resumes evaluate at once.
                    this.CurrentWarnLimitCount = 0;
                }
            }
            // Returns the evaluated level even when it equals the current one; null when no
            // evaluation ran or no level matched.
            return item;
        }
        public string GetOid()
        {
            if (this.TimePlan == null || Transformer.IsTime(this.TimePlan))
            {
                // Polls on every (CurrentWarnLimit / 10)-th call, e.g. a period of 50 asks for the
                // OID every 5th call; a period below 10 asks on every call.
                if (this.CurrentCount % Math.Max(this.CurrentWarnLimit / 10, 1) == 0)
                {
                    this.CurrentCount++;
                    return Oid;
                }
                else
                {
                    this.CurrentCount++;
                    // Only this branch guards against overflow, wrapping the counter modulo the
                    // warn period.
                    if (int.MaxValue <= this.CurrentCount + 20)
                    {
                        this.CurrentCount %= this.CurrentWarnLimit;
                    }
                    return null;
                }
            }
            else
            {
                // Outside the plan nothing is polled, and the restarted counter makes the first
                // call back poll.
                this.CurrentCount = 0;
                return null;
            }
        }
        public String GetReport()
        {
            String json = null;
            // Reporting runs only when the constructor enabled it and HasError is clear.
            if (this.IsHasReport && !this.HasError)
            {
                if (this.TimePlan == null || Transformer.IsTime(this.TimePlan))
                {
                    if (this.CurrentReportCount % this.CurrentReportLimit == 0)
                    {
                        var res = this.GetReportValue();
                        if (res != null)
                        {
                            // This return skips RemoveLasts; the counter still moves on, so the
                            // next report is built a full period later.
                            this.CurrentReportCount++;
                            return JsonConvert.SerializeObject(res);
                        }
                    }
                    // Between reports the buffer is trimmed to the last two report periods and
                    // null is returned.
                    RemoveLasts();
                    this.CurrentReportCount++;
                    return json;
                }
                else
                {
                    this.CurrentReportCount = 0;
                    return null;
                }
            }
            // Reached only when reporting is off or HasError is set, where the counter isn't
            // advanced.
            if (int.MaxValue <= this.CurrentReportCount + 20)
            {
                this.CurrentReportCount %= this.CurrentReportLimit;
            }
            return null;
        }
        private void RemoveLasts()
        {
            var now = DateTime.Now;
            // The cutoff lies two report periods back in minutes, e.g. a period of 15 keeps
            // samples from the last 30 minutes.
            var offset = new TimeSpan(0, 2 * CurrentReportLimit, 0);
            now -= offset;
            int position = 0;
            // The bag keeps no order, so the samples are walked oldest first by their own time.
            var ordered = variables.OrderBy(y => y.DateTime).ToList();
            for (position = 0; position < ordered.Count; position++)
            {
                if(ordered[position].DateTime >= now)
                    break;
            }
            if(position < ordered.Count)
            {
                // Skip(position - 1) keeps one sample older than the cutoff; at position 0 the
                // negative count skips nothing.
                variables = new ConcurrentBag<VariableValue>(ordered.Skip(position - 1).ToArray());
            }
            else
            {
                // Every sample is older than the cutoff.
                variables.Clear();
            }
        }
        private ValueOidReport GetReportValue()
        {
            // With no samples there is nothing to report, so GetReport builds no JSON.
            if (variables.IsEmpty)
            {
                return null;
            }
            return new ValueOidReport()
            {
                OidId = this.Id,
                AvarageValue = variables.Average(y => y.Value),
                MinValue = variables.Min(y => y.Value),
                MaxValue = variables.Max(y => y.Value),
            };
        }
        public CreateDeviceTicketDto GetTicket()
        {
            // The stored ticket is returned on every call while IsSendTicket is set; it is not
            // cleared here.
            if (this.IsSendTicket)
            {
                return _currentticketDto;
            }
            else return null;
        }
        public bool Init()
        {
            // An empty list is accepted as it is. Otherwise every limit must be numeric (empty
            // ValueString and non-zero Value); one text or zero limit makes Init return false.
            if(WarnLimitList.WarnLimit.Count > 0)
            {
                if ((WarnLimitList.WarnLimit.All(y => string.IsNullOrEmpty(y.ValueString) && y.Value != 0)))
                {
                    if (WarnLimitList.WarnLimit.Count > 1)
                    {
                        // Sorting by level puts higher levels at higher indexes, the order
                        // TransformValues scans from the end. Example: level 1 at 90 and level 2
                        // at 80 sets isDesc; isDesc is never set back to false.
                        this.WarnLimitList.WarnLimit = this.WarnLimitList.WarnLimit.OrderBy(y => y.Level).ToList();
                        if (this.WarnLimitList.WarnLimit[0].Value > this.WarnLimitList.WarnLimit[1].Value)
                            this.isDesc = true;

                        return true;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        public async Task RemoveOld()
        {
            var now = DateTime.Now;
            if (this.IsHasReport)
            {
                int div;
                if (!this.IsOnlyValue)
                {
                    // With reporting, samples are kept for report period / warn period * 4
                    // minutes, e.g. 15 / 2 * 4 = 30; value-only limits keep report period * 4
                    // minutes.
                    div = (int)Math.Round(CurrentReportLimit / (double)this.CurrentWarnLimit * 4, MidpointRounding.ToEven);
                }
                else
                {
                    div = this.CurrentReportLimit * 4;
                }
                now= now.AddMinutes(-1 * div);
            }
            else
            {
                // Without reporting, the window is the warn period times 60 minutes.
                now=now.AddMinutes(this.CurrentWarnLimit *60*-1);
            }
            // Three samples or fewer are never trimmed.
            if(variables.Count > 3)
            {
                var index = 0;
                var ordered = variables.OrderBy(y => y.DateTime).ToList();
                for(index = 0; index < ordered.Count; index++)
                {
                    // The first sample newer than the cutoff gives the number of older samples to
                    // drop, but only while it lies within the first 90% of the buffer.
                    if (ordered[index].DateTime > now && index < 0.9*ordered.Count)
                    {
                        if(index > 0)
                        {
                            variables = this.RemoveWalkElements(index);
                        }
                        return;
                    }
                }
                // No sample qualified, so index equals the count and about 60% of the oldest are
                // dropped: 7 samples give 4.2 and skip 4; 5 samples give 3.0, take the small-count
                // path and skip 2.
                this.variables = this.RemoveWalkElements(0.6 * index);
            }
        }
        private WarnLimitBase TransformValues()
        {
            var onlyIfs = this.GetCurrentValue();
            if(onlyIfs.Count > 0)
            {
                WarnLimitBase res = null;
                // Scans from the highest level down and returns the first one whose threshold more
                // than 70% of the recent samples reach; null when none does or there are no recent
                // samples.
                for (int index = this.WarnLimitList.WarnLimit.Count - 1; index >= 0; index--)
                {
                    if (this.IsUnderScope(onlyIfs, this.WarnLimitList.WarnLimit[index].Value))
                    {
                        return this.WarnLimitList.WarnLimit[index];
                    }
                }
                return res;
            }
            else
            {
                return null;
            }
        }
        private bool IsUnderScope(List<double> currValue, double value, double ordenaryPval = 0.7)
        {
            var i = 0;
            if (this.isDesc)
            {
                for (var a = 0; a < currValue.Count; a++)
                {
                    if (currValue[a] <= value)
                        i++;
                }
            }
            else
            {
                for (var a = 0; a < currValue.Count; a++)
                {
                    if (currValue[a] >= value)
                        i++;
                }
            }
            // Example: of 10 samples, 8 reaching the threshold pass (8 > 7), but 7 do not.
            if (i > ordenaryPval * currValue.Count)
            {
                return true;
            }
            return false;
        }
        private List<double> GetCurrentValue()
        {
            // Looks back two warn periods, in local time as the samples are stamped.
            var minus =-2d*this.CurrentWarnLimit;
            var lastTime = DateTime.Now.AddMinutes(Math.Round(minus, MidpointRounding.AwayFromZero));
            var onlyIfs = new List<double>();
            for (int index = variables.Count -  1; index > -1; index--)
            {
                var currvalue = variables.ElementAt(index);
                if (currvalue.DateTime >= lastTime)
                {
                    onlyIfs.Add(currvalue.Value);
                }
            }
            return onlyIfs;
        }
        private ConcurrentBag<VariableValue> RemoveWalkElements(double skipElement)
        {
            // Small counts skip one fewer element, so a skip of 0 or 1 keeps the whole buffer. The
            // oldest samples, by their own time, are skipped.
            if (skipElement > 4)
            {
                return new ConcurrentBag<VariableValue>(variables.OrderBy(y => y.DateTime).Skip((int)skipElement));
            }
            else
            {
                // For example, a skip of 3 drops only 2 samples, so one sample older than the
                // cutoff survives.
                return new ConcurrentBag<VariableValue>(variables.OrderBy(y => y.DateTime).Skip(((int)skipElement) - 1));
            }
        }
        private void CreateNewTicket(WarnLimitBase warnLimitsDto)
        {
            var ticketdto = CreateTicket.Trasform(this.WarnLimitList, warnLimitsDto, this.Oid, this.Name);
            // A warn ticket is stored only while IsSendTicket is set; otherwise the earlier ticket
            // stays.
            if (ticketdto != null && IsSendTicket)
            {
                this._currentticketDto = ticketdto;
            }
        }
        public void StartNew(bool ok)
        {
            this.IsSendTicket = ok;
        }

        public void SetNewWarn(WarnLimitListDto res)
        {
            if (res == null)
            {
                // With no list, GetCurrentWarnLimit skips evaluation.
                WarnLimitList = null;
            }       
            else
            {
                if(WarnLimitList == null)
                {
                    WarnLimitList = res;
                    if(WarnLimitList.WarnLimit.All(y =>  y.ValueString != null))
                    {
                        this.Value = WarnLimitList.WarnLimit.FirstOrDefault().ValueString;
                        this.Init();
                    }
                }
                else
                {
                    if(WarnLimitList.WarnLimit.All(y => y.ValueString != null) && res.WarnLimit.All(y => y.ValueString != null))
                    {
                        this.WarnLimitList = res;
                        if(this.WarnLimitList.WarnLimit.All(y =>  y.ValueString != null))
                        {
                            this.Value = WarnLimitList.WarnLimit.FirstOrDefault().ValueString;
                            this.Init();
                        }          
                    }
                    else if(WarnLimitList.WarnLimit.All(y => y.ValueString != null) && res.WarnLimit.All(y => y.ValueString == null))
                    {
                        // Switching from text to numeric limits replaces the list without running
                        // Init, so the level order and isDesc stay as they were.
                        WarnLimitList = res;
                    }
                    else
                    {
                        // The stored list's current value is placed into res: with ascending
                        // thresholds, CurrentLevel is the first index at or above it, otherwise
                        // the first at or below it. Example: thresholds 10, 20, 30 and a current
                        // value of 15 give level 1; 35 matches none and gives level 3, the count.
                        double Currval = WarnLimitList.CurrentValue;
                        bool cond = false;
                        if (res.WarnLimit.Count > 1)
                        {
                            cond = res.WarnLimit[0].Value < res.WarnLimit[1].Value;
                        }
                        else if (res.CurrentCase.HasValue || res.WarnLimit.Count == 4)
                        {
                            cond = true;
                        }
                        bool set = false;
                        if (cond)
                        {
                            for (int i = 0; i < res.WarnLimit.Count; i++)
                            {
                                if(res.WarnLimit[i].Value >= Currval)
                                {
                                    res.CurrentValue = Currval;
                                    res.CurrentLevel = i;
                                    set = true;
                                    break;
                                }   
                            }
                        }
                        else
                        {
                            for (int i = 0; i < res.WarnLimit.Count; i++)
                            {
                                if (res.WarnLimit[i].Value <= Currval)
                                {
                                    res.CurrentValue = Currval;
                                    res.CurrentLevel = i;
                                    set = true;
                                    break;
                                }
                            }
                        }
                        if (!set)
                        {
                            res.CurrentValue = Currval;
                            res.CurrentLevel = res.WarnLimit.Count;
                        }
                    }
                }
            }
        }

        public void RemovePlan()
        {
            // Without a plan, the counters run as if every time were allowed.
            TimePlan = null;
        }
    }
}
