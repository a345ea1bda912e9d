/*
 * Tracks one SNMP object identifier for a device service. It decides on which polling calls that
 * OID is queried, stores returned variables as timestamped samples, and turns recent samples into
 * value probabilities. Those probabilities are matched against a list of warning limits to pick a
 * level and build tickets. The constructor derives the warn and report intervals, and Init must
 * run after Value is set so that a multi-line Value fills the id map used by matching and reports.
 * Callers repeatedly use GetOid, ConsumeLimit, GetCurrentWarnLimit, GetReport and RemoveOld, which
 * share the tick counters and the sample bag, while StartNew controls whether built tickets are
 * kept and returned.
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
using System.Net.Sockets;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase
{
    /// <summary>
    /// One instance per monitored OID; the public counters and the sample bag are changed by the
    /// polling methods themselves, so the order in which a caller invokes them decides which tick
    /// each method sees.
    /// </summary>
    internal class SnmpNameLimit : ISnmpLimit
    {
        #region Properties
        public Guid Id { get; set; }
        public Guid? LimitId { get; set; }
        public bool IsName { get; set; }
        public bool IsHasReport { get; set; }
        public bool IsOnlyValue { get; set; }
        public string Oid { get; set; }
        public string Name { get; set; }
        public string? Value { get; set; }
        /// <summary>
        /// Starts true; no code in this class changes it.
        /// </summary>
        public bool IsNew { get; set; } = true;
        /// <summary>
        /// Level last chosen by GetCurrentWarnLimit; a ticket is built only when a later choice has
        /// a higher Level than this one.
        /// </summary>
        public WarnLimitBase? CurrWarnLimit { get; set; }
        public WarnLimitListDto WarnLimitList { get; set; }
        public bool IsActivState { get; set; }
        /// <summary>
        /// Call counter for GetOid; reset to 0 whenever the time plan is not active.
        /// </summary>
        public int CurrentCount { get; set; }
        /// <summary>
        /// Call counter for GetCurrentWarnLimit; level matching runs when it is a multiple of
        /// CurrentWarnLimit.
        /// </summary>
        public int CurrentWarnLimitCount { get; set; }
        /// <summary>
        /// Call counter for GetReport; a report is built when it is a multiple of
        /// CurrentReportLimit.
        /// </summary>
        public int CurrentReportCount { get; set; }
        /// <summary>
        /// Report interval from reportValue; besides dividing the report counter, it is read as
        /// minutes by RemoveLasts (window of twice this) and RemoveOld.
        /// </summary>
        public int CurrentReportLimit { get; set; }
        /// <summary>
        /// Warn interval from limitValue; used as a call divisor and also as a look-back in minutes
        /// by TransformWalkTrapLimit and GetLimFromVal.
        /// </summary>
        public int CurrentWarnLimit { get; set; }
        /// <summary>
        /// Counts failed or poor collections in a row; once above 5, GetCurrentWarnLimit builds an
        /// error ticket.
        /// </summary>
        public int ErrorCnt { get; set; }
        public bool HasError { get; set; }
        /// <summary>
        /// Set only through StartNew; it decides both whether CreateNewTicket stores a ticket and
        /// whether GetTicket returns one.
        /// </summary>
        public bool IsSendTicket { get; private set; }
        public TimeModel? TimePlan { get; set; }
        #endregion
        #region variables
        string maybeValue;
        /// <summary>
        /// Last ticket built, either the error ticket from GetCurrentWarnLimit or a level ticket
        /// from CreateNewTicket.
        /// </summary>
        CreateDeviceTicketDto _currentticketDto;
        /// <summary>
        /// Keys are variable ids in string form, compared with Variable.Id.ToString(); it stays
        /// empty when Value is single-line, which makes the per-id paths find nothing.
        /// </summary>
        Dictionary<string, string> _values = new Dictionary<string, string>();
        /// <summary>
        /// True for Get and Inform types; it selects TransformGetNames over TransformWalkTrapLimit
        /// and stops SetNewWarn from rewriting Value.
        /// </summary>
        bool _IsGet = false;
        /// <summary>
        /// Each sample holds an array of variables and a Date; RemoveLasts and RemoveOld swap in a
        /// new bag rather than removing single items.
        /// </summary>
        ConcurrentBag<VariableDate> variables = new ConcurrentBag<VariableDate>();
        #endregion
        #region ctor

        /// <summary>
        /// Both intervals must convert to a nonzero key, or construction fails.
        /// </summary>
        public SnmpNameLimit(Guid serviceId, string name, string oid, ServiceRecognizer.SnmpType type, string? value, int? limitValue, int? reportValue, TimeModel? timeplan = null)
        {
            TimePlan = timeplan;
            CurrentCount = 0;
            CurrentWarnLimitCount = 0;
            CurrentReportCount = 0;
            ErrorCnt = 0;
            Id = serviceId;
            Name = name;
            Oid = oid;
            // GetLimitDate returns a pair whose Key is the interval and whose Value is a flag; for
            // the warn interval a true flag sets IsOnlyValue, which turns off level matching in
            // GetCurrentWarnLimit and changes the window used by RemoveOld.
            var transf = Transformer.GetLimitDate(limitValue, false);
            // A zero key throws a bare Exception with no message, so the caller cannot tell which
            // interval failed from the exception alone.
            if (transf.Key != 0)
            {
                if (transf.Value)
                    IsOnlyValue = true;
                CurrentWarnLimit = transf.Key;
            }
            else
                throw new Exception();
            // For the report interval the flag has the opposite meaning: a true flag disables
            // reports.
            transf = Transformer.GetLimitDate(reportValue, true);
            if (transf.Key != 0)
            {
                if (transf.Value)
                    IsHasReport = false;
                else
                    IsHasReport = true;
                CurrentReportLimit = transf.Key;
            }
            else
                throw new Exception();
            Value = value;

            // Every other SNMP type is handled as a walk or trap, matched per configured variable
            // id.
            _IsGet = type == ServiceRecognizer.SnmpType.Get || type == ServiceRecognizer.SnmpType.Inform;
        }

        /// <summary>
        /// Also sets WarnLimitList; without it the list stays null, which sends CheckValue into its
        /// id branch and skips level matching in GetCurrentWarnLimit.
        /// </summary>
        public SnmpNameLimit(Guid serviceId, string name, string oid, ServiceRecognizer.SnmpType type, string? value, int? limitValue, int? reportValue, WarnLimitListDto warn, TimeModel? timeplan = null) : this(serviceId, name, oid, type, value, limitValue, reportValue, timeplan)
        {
            WarnLimitList = warn;
        }
        #endregion
        #region Init
        /// <summary>
        /// Returns false only when Value has CRLF lines but TransformMessages yields null or an
        /// empty map; _values is then left as it was. A null or empty Value returns true and also
        /// leaves _values untouched.
        /// </summary>
        public bool Init()
        {
            if (!string.IsNullOrEmpty(Value))
            {
                if (!_IsGet)
                {

                    // Only walk or trap types with a multi-line Value fill _values; Get and Inform
                    // keep the whole Value as one string.
                    if (Value.Contains("\r\n"))
                    {
                        Dictionary<string, string> vals = Transformer.TransformMessages(Value);
                        if (vals != null && vals.Count > 0)
                        {
                            _values = vals;
                            return true;
                        }
                        return false;
                    }
                    maybeValue = Value;
                    return true;
                }
                maybeValue = Value;
                return true;

            }
            return true;
        }
        #endregion
        #region OnInit
        /// <summary>
        /// Always false; level changes happen only inside GetCurrentWarnLimit.
        /// </summary>
        public bool ChangeLimitLevel()
        {
            return false;
        }
        #endregion
        #region CheckValue
        /// <summary>
        /// Decides whether a received variable list belongs to this limit, with or without a warn
        /// limit list.
        /// </summary>
        public bool CheckValue(List<Variable> v)
        {
            if (WarnLimitList == null)
            {
                if (_values != null && _values.Count > 0)
                {
                    for (int i = 0; i < _values.Keys.Count; i++)
                    {
                        bool ist = false;
                        // A matched variable is removed from the caller's list v and stored as a
                        // one-variable sample, so the caller sees v shrink.
                        List<Variable> newval = new List<Variable>();
                        for (int j = 0; j < v.Count; j++)
                        {
                            if (v[j].Id.ToString() == _values.Keys.ElementAt(i))
                            {
                                ist = true;
                                newval.Add(v[j]);
                                v.RemoveAt(j);
                                break;
                            }
                        }
                        if (!ist)
                        {
                            return false;
                        }
                        variables.Add(new VariableDate(newval.ToArray()));
                        return true;
                    }
                    return true;
                }
                return false;
            }
            else
            {
                // With a warn list, only limits whose ValueString spans several CRLF lines take
                // part; when there are none, every list is accepted.
                if (WarnLimitList.WarnLimit.Any(y => !string.IsNullOrEmpty(y.ValueString) && y.ValueString.Contains("\r\n")))
                {
                    for (int i = 0; i < WarnLimitList.WarnLimit.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(WarnLimitList.WarnLimit[i].ValueString) && WarnLimitList.WarnLimit[i].ValueString.Contains("\r\n"))
                        {
                            // Only the first multi-line limit decides the result, since both
                            // branches below return.
                            string[] messages = WarnLimitList.WarnLimit[i].ValueString.Split("\r\n");
                            int countMessages = messages.Length;
                            for (int j = 0; j < v.Count && countMessages > 0; j++)
                            {
                                // The id is searched in the whole limit text, so any line
                                // containing the id as a substring counts as a hit.
                                if (WarnLimitList.WarnLimit[i].ValueString.Contains(v[j].Id.ToString()))
                                    countMessages--;
                            }
                            // Example: a limit of 10 lines with 9 ids of v found leaves
                            // countMessages at 1, a ratio of 0.1, which is not below 0.1, so the
                            // result is false; finding all 10 gives 0 and true.
                            if (countMessages / (double)messages.Length < 0.1)
                                return true;
                            else
                                return false;

                        }
                    }
                    return false;
                }
                else
                    return true;
            }
        }
        #endregion
        #region OnConsumeLimit
        /// <summary>
        /// Uses the first answer for each configured key, rates how many keys were answered, and
        /// stores the matched answers as one sample.
        /// </summary>
        public async Task ConsumeLimit(List<Variable> answers)
        {
            if (answers.Count > 0)
            {
                List<Variable> results = new List<Variable>();
                // With _values empty the ratio below is 0 divided by 0, which is NaN; NaN <= 0.3
                // is false, so ErrorCnt is reset and nothing is stored.
                for (int i = 0; i < _values.Keys.Count; i++)
                {
                    // The results.Count check ends the scan once every configured key has been
                    // matched.
                    for (int j = 0; j < answers.Count && results.Count < _values.Count; j++)
                    {
                        if (_values.Keys.ElementAt(i) == answers[j].Id.ToString())
                        {
                            results.Add(answers[j]);
                            break;
                        }
                    }
                }
                // The ratio is matched answers over configured keys. For example, 3 matched out of
                // 10 gives 0.3, so ErrorCnt rises. At 4 of 10 (0.4) or more it resets to 0.
                if (results.Count / (double)_values.Count <= 0.3)
                {
                    ErrorCnt++;
                }
                else
                {
                    ErrorCnt = 0;
                }
                // The matched answers are stored as one sample; an answer without any configured
                // id stores nothing.
                if (results.Count > 0)
                {
                    variables.Add(new VariableDate(results.ToArray()));
                }
            }
            else
            {
                // An empty answer list counts as one error.
                ErrorCnt++;
            }
        }
        #endregion
        #region GetLimit
        /// <summary>
        /// Returns Oid on every step-th call inside the time plan and null otherwise, where step is
        /// CurrentWarnLimit / 10 but at least 1. Example: CurrentWarnLimit 50 gives step 5, so
        /// calls 0, 5 and 10 query; CurrentWarnLimit 5 gives 0, raised to 1, so every call queries.
        /// </summary>
        public string GetOid()
        {
            if (TimePlan == null || Transformer.IsTime(TimePlan))
            {
                if (CurrentCount % Math.Max(CurrentWarnLimit / 10, 1) == 0)
                {
                    CurrentCount++;
                    return Oid;

                }
                CurrentCount++;
                // Wraps the counter before it can overflow int.
                if (int.MaxValue <= CurrentCount + 20)
                {
                    CurrentCount %= CurrentWarnLimit;
                }
                return null;
            }
            // Resetting outside the plan makes the first call back inside it query at once, since
            // 0 is a multiple of any step.
            CurrentCount = 0;
            return null;
        }
        #endregion
        #region GetReport
        /// <summary>
        /// Inside the plan, with reporting on and HasError false, returns a JSON report on call 0
        /// and every CurrentReportLimit-th call after it; the calls in between trim old samples
        /// through RemoveLasts.
        /// </summary>
        public string GetReport()
        {
            string result = null;
            if (IsHasReport && !HasError)
            {
                if (TimePlan == null || Transformer.IsTime(TimePlan))
                {
                    // CurrentReportLimit cannot be 0 here, since the constructor throws on a zero
                    // report key.
                    if (CurrentReportCount % CurrentReportLimit == 0)
                    {
                        NameOIDReport res = null;
                        // With configured ids the report covers only those ids; otherwise
                        // GetFromWithData uses the first variable of each sample.
                        if (_values != null && _values.Count > 0)
                        {
                            res = GetFromWithValue();
                        }
                        else
                        {
                            res = GetFromWithData();
                        }
                        CurrentReportCount++;
                        if (res != null)
                            return JsonConvert.SerializeObject(res);
                        return result;
                    }
                    else
                    {
                        RemoveLasts();
                        CurrentReportCount++;
                        return result;
                    }
                }
                // Resetting outside the plan makes the next call back inside it report at once.
                CurrentReportCount = 0;
                return null;
            }
            if (int.MaxValue <= CurrentReportCount + 20)
            {
                CurrentReportCount %= CurrentReportLimit;
            }

            return result;
        }
        #endregion
        #region GetLimit
        /// <summary>
        /// Returns the warn limit chosen on this call, or null on calls where no matching ran, so a
        /// null does not mean the level was cleared.
        /// </summary>
        public WarnLimitBase? GetCurrentWarnLimit()
        {
            WarnLimitBase? result = null;
            // After more than five errors an error ticket is built, unless the current ticket
            // already mentions "oid", "collect" and "error". ErrorCnt restarts at 0 only in that
            // case, and the ticket is stored whatever IsSendTicket is.
            if (ErrorCnt > 5)
            {
                if (_currentticketDto == null || !_currentticketDto.Description.Contains("oid") || !_currentticketDto.Description.Contains("collect") || !_currentticketDto.Description.Contains("error"))
                {
                    ErrorCnt = 0;
                    //stop oid ticket
                    _currentticketDto = CreateTicket.TrasformError(Guid.Empty, Oid, "oid not found");
                }
            }
            // With IsOnlyValue set, level matching is skipped and the warn counter does not
            // advance.
            if (!IsOnlyValue)
            {
                if (TimePlan == null || Transformer.IsTime(TimePlan))
                {
                    // Matching runs on call 0 and on every CurrentWarnLimit-th call, and needs a
                    // nonempty warn list and HasError false.
                    if (CurrentWarnLimitCount % CurrentWarnLimit == 0 && WarnLimitList != null && WarnLimitList.WarnLimit.Count > 0 && !HasError)
                    {

                        if (_IsGet)
                            result = TransformGetNames();
                        else
                            result = TransformWalkTrapLimit();
                        if (result != null)
                        {
                            // Example: at Level 2, a result of Level 3 builds a ticket and becomes
                            // current; a result of Level 1 builds none but lowers the current
                            // level, so a later 2 builds a ticket again. The same level changes
                            // nothing.
                            if (CurrWarnLimit == null || result.Level != CurrWarnLimit.Level)
                            {
                                if (CurrWarnLimit == null || result.Level > CurrWarnLimit.Level)
                                {
                                    CreateNewTicket(result);
                                }
                                CurrWarnLimit = result;
                            }
                        }

                    }
                    CurrentWarnLimitCount++;
                    if (int.MaxValue <= CurrentWarnLimitCount + 20)
                    {
                        // Wraps the counter by CurrentReportLimit before it can overflow int.
                        CurrentWarnLimitCount %= CurrentReportLimit;
                    }
                }
                else
                {
                    CurrentWarnLimitCount = 0;
                }
            }
            return result;
        }
        #endregion
        #region GetWarnings
        /// <summary>
        /// Returns the stored ticket while StartNew(true) is in effect, which may be one built on
        /// an earlier call.
        /// </summary>
        public CreateDeviceTicketDto? GetTicket()
        {
            if (IsSendTicket)
            {
                return _currentticketDto;
            }
            else
                return null;
        }
        #endregion
        #region end
        /// <summary>
        /// Called with false, later level tickets from CreateNewTicket are dropped and GetTicket
        /// returns null.
        /// </summary>
        public void StartNew(bool ok)
        {
            IsSendTicket = ok;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Groups data by variable id, but both branches break, so only the first variable of each
        /// sample is used; the groups are turned into probabilities by GetProbs.
        /// </summary>
        private NameOIDReport GetFromWithData()
        {
            Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
            // ElementAt on the bag enumerates it again for each index and follows the bag's own
            // order.
            for (int j = 0; j < variables.Count; j++)
            {
                VariableDate v = variables.ElementAt(j);
                for (int k = 0; k < v.Variable.Length; k++)
                {
                    if (results.ContainsKey(v.Variable[k].Id.ToString()))
                    {
                        results[v.Variable[k].Id.ToString()].Add(v.Variable[k].Data.ToString());
                        break;

                    }
                    else
                    {
                        results.Add(v.Variable[k].Id.ToString(), new List<string>() { v.Variable[k].Data.ToString() });
                        break;
                    }

                }

            }
            if (results.Count > 0)
            {
                var res = new NameOIDReport { OidId = Id, ValueProbability = GetProbs(results) };
                return res;
            }
            return null;
        }
        /// <summary>
        /// Drops samples older than 2 * CurrentReportLimit minutes; for example, a limit of 15
        /// keeps the last 30 minutes. The bag keeps no order, so the samples are scanned oldest
        /// first by their own time, and the scan stops at the first sample inside the window.
        /// </summary>
        private void RemoveLasts()
        {
            DateTime start = DateTime.Now;
            TimeSpan retime = new TimeSpan(0, 2 * CurrentReportLimit, 0);
            start -= retime;


            int i = 0;
            var ordered = variables.OrderBy(y => y.Date).ToList();
            for (i = 0; i < ordered.Count; i++)
            {
                if (ordered[i].Date < start)
                    continue;
                else
                    break;
            }
            // Example: samples at 40, 35 and 20 minutes old with a limit of 15 (30-minute window)
            // stop at i = 2, and Skip(1) keeps the 35 and 20 minute samples, one older than the
            // window. With i = 0, Skip(-1) keeps all samples; when every sample is older, the bag
            // is cleared.
            if (i < ordered.Count)
            {
                variables = new ConcurrentBag<VariableDate>(ordered.Skip(i - 1).ToArray());
            }
            else
                variables.Clear();
        }
        /// <summary>
        /// For each sample and each configured key, the first variable with that id adds its data
        /// to that id's group, so only configured ids appear in the report.
        /// </summary>
        private NameOIDReport? GetFromWithValue()
        {
            Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
            for (int j = 0; j < variables.Count; j++)
            {
                VariableDate v = variables.ElementAt(j);
                for (int i = 0; i < _values.Count; i++)
                {
                    for (int k = 0; k < v.Variable.Length; k++)
                    {

                        if (_values.Keys.ElementAt(i) == v.Variable[k].Id.ToString())
                        {
                            if (results.ContainsKey(v.Variable[k].Id.ToString()))
                            {
                                results[v.Variable[k].Id.ToString()].Add(v.Variable[k].Data.ToString());
                                break;

                            }
                            else
                            {
                                results.Add(v.Variable[k].Id.ToString(), new List<string>() { v.Variable[k].Data.ToString() });
                                break;
                            }
                        }

                    }
                }

            }
            if (results.Count > 0)
            {
                return new NameOIDReport() { OidId = Id, ValueProbability = GetProbs(results) };
            }
            return null;
        }
        #region Transform limits
        /// <summary>
        /// Collects the data of every configured id from samples no older than CurrentWarnLimit
        /// minutes, turns each id's values into probabilities and scores the warn limits with them.
        /// It returns null when no ids are configured.
        /// </summary>
        private WarnLimitBase? TransformWalkTrapLimit()
        {
            if (_values != null && _values.Count > 0)
            {
                Dictionary<string, List<ValueProbability>?>? props = new Dictionary<string, List<ValueProbability>?>();
                DateTime cuttime = DateTime.Now.AddMinutes(-CurrentWarnLimit);
                Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
                for (int i = 0; i < _values.Count; i++)
                {
                    for (int j = variables.Count - 1; j >= 0; j--)
                    {

                        VariableDate v = variables.ElementAt(j);
                        if (v.Date >= cuttime)
                        {

                            for (int k = 0; k < v.Variable.Length; k++)
                            {
                                if (_values.ContainsKey(v.Variable[k].Id.ToString()))
                                {
                                    if (results.ContainsKey(v.Variable[k].Id.ToString()))
                                    {
                                        results[v.Variable[k].Id.ToString()].Add(v.Variable[k].Data.ToString());
                                    }
                                    else
                                    {
                                        results.Add(v.Variable[k].Id.ToString(), new List<string>() { v.Variable[k].Data.ToString() });
                                    }
                                }
                            }
                        }
                    }

                }
                props = CreatePropability(results);
                return TransformLimitsFromProbability(props);
            }
            return null;
        }

        /// <summary>
        /// One entry per id, each built by GetBiasProbability with a parameter of 0.5.
        /// </summary>
        private Dictionary<string, List<ValueProbability>?>? CreatePropability(Dictionary<string, List<string>> valuePairs)
        {
            Dictionary<string, List<ValueProbability>?>? result = new Dictionary<string, List<ValueProbability>?>();
            foreach (var pair in valuePairs)
            {
                result.Add(pair.Key, Transformer.GetBiasProbability(pair.Value, 0.5));
            }
            return result;
        }
        /// <summary>
        /// Scores the limits from last to first. A limit gains probability for each id whose "id="
        /// text it contains, taken from the first value name whose "id=name" text (name lowercased)
        /// it also contains. A score must be strictly higher to win, so on a tie the later limit in
        /// the list is kept, and all-zero scores return null.
        /// </summary>
        private WarnLimitBase? TransformLimitsFromProbability(Dictionary<string, List<ValueProbability>?>? data)
        {
            double pro = 0.0;
            WarnLimitBase? bigger = null;
            for (int i = WarnLimitList.WarnLimit.Count - 1; i >= 0; i--)
            {
                double currentPro = 0.0;

                for (int j = 0; j < data.Count; j++)
                {
                    var k = data.ElementAt(j);
                    for (int l = 0; l < k.Value.Count; l++)
                    {
                        if (WarnLimitList.WarnLimit[i].ValueString.Contains(k.Key + "="))
                        {
                            for (int t = 0; t < k.Value.Count; t++)
                            {
                                if (WarnLimitList.WarnLimit[i].ValueString.Contains(k.Key + "=" + k.Value[t].Name.ToLower()))
                                {
                                    currentPro += k.Value[t].Probability;
                                    break;

                                }
                            }
                        }
                    }
                }
                if (currentPro > pro)
                {
                    pro = currentPro;
                    bigger = WarnLimitList.WarnLimit[i];
                }
            }

            return bigger;
        }

        /// <summary>
        /// Takes the value probabilities in descending order and, scanning the limits from last to
        /// first, keeps a limit when it contains a lowercased value name with a probability above
        /// the best so far. The result is the limit naming the most probable value, with ties going
        /// to the later limit, or null when no limit names any value.
        /// </summary>
        private WarnLimitBase? TransformGetNames()
        {
            double pro = 0.0;
            var currentPro = GetLimFromVal();
            WarnLimitBase? warnLimitsDto = null;
            for (int i = WarnLimitList.WarnLimit.Count - 1; i >= 0; i--)
            {
                for (int j = 0; j < currentPro.Count; j++)
                {
                    if (WarnLimitList.WarnLimit[i].ValueString.Contains(currentPro[j].Name.ToLower()))
                    {
                        if (currentPro[j].Probability > pro)
                        {
                            pro = currentPro[j].Probability;
                            warnLimitsDto = WarnLimitList.WarnLimit[i];
                            break;
                        }
                    }
                }
            }
            return warnLimitsDto;
        }
        /// <summary>
        /// Walks the samples from newest to oldest, takes the data of each sample's first variable,
        /// and stops at the first sample older than CurrentWarnLimit minutes. The values go to
        /// GetBiasProbability with 0.4 and are sorted by descending probability; with no recent
        /// samples the list is empty.
        /// </summary>
        private List<ValueProbability> GetLimFromVal()
        {
            List<ValueProbability> probs = new List<ValueProbability>();
            DateTime cuttime = DateTime.Now.AddMinutes(-CurrentWarnLimit);
            List<string> results = new List<string>();
            var ordered = variables.OrderBy(y => y.Date).ToList();
            for (int i = ordered.Count - 1; i >= 0; i--)
            {
                VariableDate v = ordered[i];
                if (v.Date >= cuttime)
                {
                    results.Add(v.Variable[0].Data.ToString());
                }
                else
                    break;
            }
            if (results.Count > 0)
            {
                return Transformer.GetBiasProbability(results, 0.4).OrderByDescending(y => y.Probability).ToList();

            }
            return probs;
        }
        #endregion
        #region Create Ticket
        /// <summary>
        /// A ticket built while IsSendTicket is false is not stored, so it is lost even if
        /// StartNew(true) follows.
        /// </summary>
        private void CreateNewTicket(WarnLimitBase warnLimitsDto)
        {
            var res = CreateTicket.Trasform(WarnLimitList,
                                             warnLimitsDto, Oid, Name);
            if (res != null && IsSendTicket)
                _currentticketDto = res;
        }
        #endregion
        /// <summary>
        /// Builds one entry per id that has values, using GetBiasProbability with 0.02; the entry
        /// is added even when that call returns null.
        /// </summary>
        private List<NameValueProbability> GetProbs(Dictionary<string, List<string>> results)
        {
            List<NameValueProbability> result = new List<NameValueProbability>();
            for (int i = 0; i < results.Count; i++)
            {
                var val = results.ElementAt(i).Value;
                if (val.Count > 0)
                {
                    var d = Transformer.GetBiasProbability(val, 0.02);
                    if (d != null)
                    {
                        result.Add(new NameValueProbability()
                        {
                            ClassName = results.ElementAt(i).Key,
                            Values = d
                        });
                    }
                    else
                    {
                        result.Add(new NameValueProbability()
                        {
                            ClassName = results.ElementAt(i).Key,
                            Values = d
                        });
                    }
                }
            }
            return result;
        }
        #endregion
        #region RemoveOld
        /// <summary>
        /// Trims old samples by a cutoff age in minutes. With reporting on, the age is
        /// CurrentReportLimit / CurrentWarnLimit * 4, rounded to even, or CurrentReportLimit * 4
        /// when IsOnlyValue is set. Example: 15 and 10 give 6; 5 and 8 give 2.5, which rounds to 2.
        /// With reporting off, the age is CurrentWarnLimit * 60.
        /// </summary>
        public async Task RemoveOld()
        {
            DateTime startval = DateTime.Now;
            if (IsHasReport)
            {
                int time_to_remove = 0;
                if (!IsOnlyValue)
                {
                    double rel = CurrentReportLimit / (double)CurrentWarnLimit * 4;
                    time_to_remove = (int)Math.Round(rel, MidpointRounding.ToEven);

                }
                else
                {
                    time_to_remove = CurrentReportLimit * 4;
                }
                startval = startval.AddMinutes(-1 * time_to_remove);
            }
            else
            {
                startval = startval.AddMinutes(CurrentWarnLimit * (-60));
            }

            // Three or fewer samples are never trimmed.
            if (variables.Count > 3)
            {
                int i = 0;
                var ordered = variables.OrderBy(y => y.Date).ToList();
                for (i = 0; i < ordered.Count; i++)
                {
                    // The first sample newer than the cutoff, found within the oldest 90% of the
                    // samples, marks where the kept part starts.
                    if (ordered[i].Date > startval && i < 0.9 * ordered.Count)
                    {
                        // With i = 0 the oldest sample is already inside the window, so nothing is
                        // removed.
                        if (i > 0)
                        {
                            variables = RemoveWalkElements(i);
                        }
                        return;
                    }
                }
                // The loop ends here with i equal to the sample count, so 60% of it is trimmed.
                // Example: 10 samples give 6.0 and six are skipped; 5 samples give 3.0, which
                // RemoveWalkElements turns into skipping two.
                variables = RemoveWalkElements(0.6 * i);
            }
        }
        /// <summary>
        /// For counts up to 4 one entry fewer is skipped, so a small trim keeps the element at the
        /// boundary. The oldest samples, by their own time, are skipped.
        /// </summary>
        private ConcurrentBag<VariableDate> RemoveWalkElements(double skipElement)
        {
            if (skipElement > 4)
                return new ConcurrentBag<VariableDate>(variables.OrderBy(y => y.Date).Skip((int)(skipElement)));
            else
                return new ConcurrentBag<VariableDate>(variables.OrderBy(y => y.Date).Skip((int)(skipElement) - 1));
        }
        #endregion
        /// <summary>
        /// A null argument clears the list, which sends CheckValue into its id branch and turns off
        /// level matching. For walk or trap types, Value becomes the first limit's ValueString and
        /// Init runs again; a single-line text leaves the old _values in place.
        /// </summary>
        public void SetNewWarn(WarnLimitListDto? res)
        {
            if (res == null)
                WarnLimitList = null;
            else
            {
                WarnLimitList = res;
                if (!_IsGet)
                {
                    Value = res.WarnLimit.FirstOrDefault().ValueString;
                    Init();
                }
            }
        }
        /// <summary>
        /// With no TimePlan, GetOid, GetReport and GetCurrentWarnLimit treat every call as inside
        /// the plan.
        /// </summary>
        public void RemovePlan()
        {
            TimePlan = null;
        }
    }
}
