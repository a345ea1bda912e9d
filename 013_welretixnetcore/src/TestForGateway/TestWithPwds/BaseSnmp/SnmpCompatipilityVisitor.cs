/*
 * Probes one device over SNMP with a fixed set of queries and turns the answers into test results.
 * The constructor loads the query list. Init copies the address, credentials and ids from a wiki
 * entry and, when TryToRestart returns false, starts CheckStart in the background, which runs
 * every walk and then one combined get. Each query carries an AtWork flag that is raised before
 * the probe and cleared afterward, and GetData polls those flags before merging answers by name.
 * GetTransform then wraps the merged get and walk maps into at most two result records.
 */
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Controller.Recognizer.SNMP;
using SNMP = welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.Service.Wiki;
using welreTix.netcore.TestForGateway.Models;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using System.Net;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace welreTix.netcore.TestForGateway.TestWithPwds.BaseSnmp
{
    internal partial class SnmpCompatipilityVisitor
    {
        public Guid DeviceId { get; set; }
        public bool IsAll { get; internal set; } = false;

        public string Name { get; internal set; }

        public Guid Wiki { get; internal set; }

        public string IP { get; private set; }

        /// <summary>
        /// Starts true so the first matching Init call reaches TryToRestart. After a false result,
        /// later Init calls skip the probe, while a true result lets the next matching call try
        /// again.
        /// </summary>
        public bool ToRestart { get; internal set; } = true;

        private List<BaseType> _types = new List<BaseType>();

        private List<MultipleType> _multipletypes = new List<MultipleType>();

        /// <summary>
        /// When null, queries use the community-based versions only. When set, V3 is also tried,
        /// and the stored password and phrase are Base64-decoded and decrypted on every request.
        /// </summary>
        private UsernameDeviceDto? user = null;
        internal SnmpCompatipilityVisitor()
        {
            Load();
        }

        internal void Init(WikiService wiki)
        {
            // Accepts the first wiki entry while Name is unset, and afterwards only entries with
            // the same name, so one visitor stays tied to one device.
            if (wiki.Name == Name || Name == null)
            {
                if (ToRestart)
                {

                    IP = wiki.Ip;
                    Name = wiki.Name;
                    user = wiki.UsernameDevice;
                    DeviceId = wiki.DeviceId;
                    Wiki = wiki.WikiId;
                    // The returned value decides both whether the probe starts now and whether a
                    // later Init call will run this block again.
                    ToRestart = TryToRestart(wiki.Ip);
                    if (!ToRestart)
                    {
                        // The probe runs on a separate task so Init returns immediately; GetData
                        // relies on the AtWork flags to wait for walks and gets in progress.
                        SetAtWork(true);
                        Task.Factory.StartNew(() =>
                        {
                            CheckStart(wiki.Ip);
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Runs the walks before the combined get, using the IP field set by Init. The finally
        /// clears every flag even if a query throws, so GetData stops waiting after an aborted
        /// probe.
        /// </summary>
        private void CheckStart(string ip)
        {
            try
            {
                TestWalk();
                TestGet();
            }
            finally
            {
                SetAtWork(false);
            }
        }

        /// <summary>
        /// Sets the same flag on every single and grouped query. Init raises it before the
        /// background task starts, so a GetData call made right after Init already sees work
        /// pending.
        /// </summary>
        private void SetAtWork(bool atWork)
        {
            foreach (BaseType type in _types)
            {
                type.AtWork = atWork;
            }
            foreach (MultipleType type in _multipletypes)
            {
                type.AtWork = atWork;
            }
        }

        /// <summary>
        /// Builds nine single queries (seven walks and two gets) plus two grouped gets with three
        /// and four OIDs. It appends without clearing, so calling it again after the constructor
        /// would duplicate every query and change the completeness count in GetData.
        /// </summary>
        internal void Load()
        {
            _types.Add(
                new BaseType
                {
                    SnmpType = ServiceRecognizer.SnmpType.Walk,
                    Name = "HOST-RESOURCES-MIB",
                    Question = "1.3.6.1.2.1.25"
                });

            _types.Add(
                new BaseType
                {
                    SnmpType = ServiceRecognizer.SnmpType.Walk,
                    Name = "IF-MIB",
                    Question = "1.3.6.1.2.1.2"
                });

            // This column lies inside the IF-MIB subtree walked above, so its values are fetched
            // twice and reported under both names.
            _types.Add(
                new BaseType
                {
                    SnmpType = ServiceRecognizer.SnmpType.Walk,
                    Name = "Linux - Interface names",
                    Question = "1.3.6.1.2.1.2.2.1.2",
                });

            _types.Add(
                new BaseType
                {
                    SnmpType = ServiceRecognizer.SnmpType.Get,
                    Name = "Linux - SNMP uptime",
                    Question = "1.3.6.1.2.1.1.3.0"
                });

            _types.Add(
               new BaseType
               {
                   SnmpType = ServiceRecognizer.SnmpType.Get,
                   Name = "Linux - System uptime",
                   Question = "1.3.6.1.2.1.25.1.1.0"
               });
            _types.Add(
                new BaseType
                {
                    SnmpType = ServiceRecognizer.SnmpType.Walk,
                    Name = "SNMPv2-MIB (system)",
                    Question = "1.3.6.1.2.1.1",
                });
            _types.Add(
                 new BaseType
                 {
                     SnmpType = ServiceRecognizer.SnmpType.Walk,
                     Name = "TCP-MIB",
                     Question = "1.3.6.1.2.1.6"
                 });

            _types.Add(
                   new BaseType
                   {
                       SnmpType = ServiceRecognizer.SnmpType.Walk,
                       Name = "UDP-MIB",
                       Question = "1.3.6.1.2.1.7",
                   });
            _types.Add(
              new BaseType
              {
                  SnmpType = ServiceRecognizer.SnmpType.Walk,
                  Name = "UCD-SNMP-MIB",
                  Question = "1.3.6.1.4.1.2021",
              });

            // Type is left unset on both groups; GetData labels each group by joining its Names
            // with commas instead.
            _multipletypes.Add(
               new MultipleType()
               {
                   SnmpType = ServiceRecognizer.SnmpType.Get,
                   Names = new List<string>()
                    {
                        "Load 1 min", "Load 5 min", "Load 15 min"
                    },
                   Questions = new List<string>
                    {
                        "1.3.6.1.4.1.2021.10.1.3.1", "1.3.6.1.4.1.2021.10.1.3.2", "1.3.6.1.4.1.2021.10.1.3.3"
                    },
               });
            _multipletypes.Add(
                new MultipleType()
                {
                    SnmpType = ServiceRecognizer.SnmpType.Get,
                    Names = new List<string>()
                    {
                        "Memory Swap size",
                        "Memory total RAM",
                        "Memory RAM used",
                        "Memory RAM free"
                    },
                    Questions = new List<string>()
                    {
                        "1.3.6.1.4.1.2021.4.3.0",
                        "1.3.6.1.4.1.2021.4.5.0",
                        "1.3.6.1.4.1.2021.4.6.0",
                        "1.3.6.1.4.1.2021.4.11.0"
                    }
                });
        }

        /// <summary>
        /// Each walk query is tried version by version until one returns a non-null list. The loop
        /// index runs from the end of codes toward the start, so without credentials the order is
        /// V1, then V2, then V2U, and with credentials V3 is tried last.
        /// </summary>
        internal void TestWalk()
        {
            VersionCode[] codes;
            if (user != null)
            {
                codes = new VersionCode[]
                {
                    VersionCode.V3,
                    VersionCode.V2U,
                    VersionCode.V2,
                    VersionCode.V1

                };
            }
            else
            {
                codes = new VersionCode[]
                {
                   VersionCode.V2U,
                    VersionCode.V2,
                    VersionCode.V1
                };
            }

            int VersionPos = codes.Length - 1;
            foreach (BaseType dataContextShowCase in _types)
            {
                // Get queries are skipped here and handled together by TestGet.
                if (dataContextShowCase.SnmpType == ServiceRecognizer.SnmpType.Walk)
                {
                    // Raised per query as well as by SetAtWork, so this query reads as busy while
                    // its versions are being tried.
                    dataContextShowCase.AtWork = true;
                    VersionPos = codes.Length - 1;
                    for (; VersionPos > -1; VersionPos--)
                    {
                        List<Variable>? SNMP_result = null;
                        // Without credentials the walk still passes security and provider
                        // arguments, set to no authentication and no privacy.
                        if (user == null)
                        {
                            SNMP_result =
                                SNMP.Methods.Walk(
                                    new ObjectIdentifier(dataContextShowCase.Question),
                                    "public",
                                    new IPEndPoint(IPAddress.Parse(IP), 161),
                                    codes[VersionPos],
                                    WalkMode.Default,
                                    SNMPV3Security.NoAuthNoPriv,
                                    "Admin",
                                    null,
                                    null,
                                    6000,
                                    SNMPV3AuthenticationProvider.MD5,
                                    SNMPV3PrivacyProvider.AES);
                        }
                        else
                        {
                            // Convert.FromBase64String throws on a malformed stored value, which
                            // ends the walk pass and skips TestGet; CheckStart still clears the
                            // flags.
                            SNMP_result =
                                SNMP.Methods.WalkV3(
                                    new ObjectIdentifier(dataContextShowCase.Question),
                                    "public",
                                    new IPEndPoint(IPAddress.Parse(IP), 161),
                                    codes[VersionPos],
                                    WalkMode.Default,
                                    SNMP.Methods.GetSnmpv3AuthProvider(user.AuthProvider),
                                    user.Username,
                                    Utils.DecryptKey(Convert.FromBase64String(user.UserPassword), "AgentDeviceKey"),
                                    Utils.DecryptKey(Convert.FromBase64String(user.Phrase), "AgentDeviceKey"),
                                    SNMP.Methods.GetSnmpv3PrivProvider(user.PrivacyProvider),
                                    6000);
                        }
                        // A null result moves on to the next version. Any non-null result, even an
                        // empty list, is stored, replaces the earlier answers and stops the loop.
                        // If every version fails, the previous answers stay.
                        if (SNMP_result != null)
                        {
                            dataContextShowCase.AddAnswers(SNMP_result);
                            break;
                        }
                    }
                    dataContextShowCase.AtWork = false;
                }

            }
        }
        /// <summary>
        /// Sends every get OID in one request instead of one per query. With the loaded set that is
        /// two single gets plus seven grouped OIDs, nine variables in all. Versions are tried in
        /// the same reverse order as in TestWalk.
        /// </summary>
        internal void TestGet()
        {
            VersionCode[] codes;
            if (user != null)
            {
                codes = new VersionCode[]
                {
                   VersionCode.V3,
                   VersionCode.V2U,
                   VersionCode.V2,
                   VersionCode.V1

                };
            }
            else
            {
                codes = new VersionCode[]
                {
                    VersionCode.V2U,
                    VersionCode.V2,
                    VersionCode.V1
                };
            }

            int VersionPos = codes.Length - 1;
            List<Variable> vrbls = new List<Variable>();
            List<Variable> results = new List<Variable>();
            foreach (BaseType t_type in _types)
            {
                if (t_type.SnmpType != ServiceRecognizer.SnmpType.Walk)
                {
                    vrbls.Add(new Variable(new ObjectIdentifier(t_type.Question)));
                }
            }
            foreach (MultipleType multipleType in _multipletypes)
            {
                foreach (string question in multipleType.Questions)
                {
                    vrbls.Add(new Variable(new ObjectIdentifier(question)));
                }
            }

            VersionPos = codes.Length - 1;
            for (; VersionPos > -1; VersionPos--)
            {
                List<Variable>? SNMP_result = null;
                if (user == null)
                {

                    SNMP_result =
                        SNMP.Methods.Get(
                            vrbls,
                            "public", new IPEndPoint(IPAddress.Parse(IP), 161),
                            codes[VersionPos],
                            SNMPV3Security.NoAuthNoPriv,
                            "Admin",
                            null, null, 6000,
                            SNMPV3AuthenticationProvider.MD5,
                            SNMPV3PrivacyProvider.AES, false);
                }
                else
                {
                    SNMP_result = SNMP.Methods.GetV3(
                            vrbls,
                            "public", new IPEndPoint(IPAddress.Parse(IP), 161),
                            codes[VersionPos],
                            WalkMode.Default,
                            SNMP.Methods.GetSnmpv3AuthProvider(user.AuthProvider),
                            user.Username,
                            Utils.DecryptKey(Convert.FromBase64String(user.UserPassword), "AgentDeviceKey"),
                            Utils.DecryptKey(Convert.FromBase64String(user.Phrase), "AgentDeviceKey"),
                            SNMP.Methods.GetSnmpv3PrivProvider(user.PrivacyProvider),
                            6000);
                }
                // As in the walk loop, any non-null list ends the version loop, even an empty one,
                // so a device that answers with nothing is not retried on another version.
                if (SNMP_result != null)
                {
                    if (SNMP_result.Count > 0)
                    {
                        results.AddRange(SNMP_result);
                    }
                    break;
                }
            }

            // Answers are matched back to queries by comparing dotted OID strings. Each OID is
            // checked against the single queries and, separately, against the groups, so one
            // answer could feed both.
            foreach (Variable tmp in results)
            {
                foreach (BaseType t_type in _types)
                {
                    if (t_type.Question == tmp.Id.ToString())
                    {
                        // Appends instead of replacing, so each probe that answers adds another
                        // entry to this query's Answers.
                        t_type.Answers.Add(new OidValue()
                        {
                            Oid = t_type.Question,
                            Value = tmp.Data.ToString(),
                        });
                        break;
                    }
                }
                foreach (MultipleType multipleType in _multipletypes)
                {
                    if (multipleType.Questions.Contains(tmp.Id.ToString()))
                    {
                        // Each answer arrives as a one-element list, so every stored list holds at
                        // least one value and MultipleType.Get can read index zero.
                        multipleType.Set(tmp.Id.ToString(), new List<string>() { tmp.Data.ToString() });
                        break;
                    }
                }
            }
        }



        /// <summary>
        /// Waits for running walks and gets, then merges answers by name: walks that returned
        /// data, and gets whether answered or not.
        /// </summary>
        internal async Task<List<SnmpTestData>> GetData()
        {
            // Polls each flag every 100 milliseconds in list order. A query that finished earlier
            // is passed at once, so the total wait is roughly that of the slowest query.
            foreach (BaseType type in _types)
            {
                while (type.AtWork)
                {
                    await Task.Delay(100);
                }
            }
            foreach (MultipleType type in _multipletypes)
            {
                while (type.AtWork)
                {
                    await Task.Delay(100);
                }
            }
            Dictionary<string, List<OidValue>> keysWalj = new Dictionary<string, List<OidValue>>();
            Dictionary<string, List<OidValue>> keysGet = new Dictionary<string, List<OidValue>>();
            foreach (BaseType type in _types)
            {
                if (type.SnmpType == ServiceRecognizer.SnmpType.Walk)
                {
                    if (type.Answers.Count > 0)
                    {
                        // Walks that share a Name are merged by appending to the list already
                        // stored under that name.
                        if (keysWalj.ContainsKey(type.Name))
                        {
                            keysWalj[type.Name].AddRange(type.Answers);
                        }
                        else
                        {
                            keysWalj.Add(type.Name, type.Answers);
                        }
                    }
                }
                else
                {
                    if (keysGet.ContainsKey(type.Name))
                    {
                        keysGet[type.Name]
                            .Add(
                            new OidValue()
                            {
                                Oid = type.Question,
                                Value = type.Answers.Count > 0 ? type.Answers[0].Value : null
                            });
                    }
                    else
                    {
                        // The first get under a name stores the query's own Answers list. A later
                        // get with the same name adds one entry built from its first answer, or a
                        // null value when it has none.
                        keysGet.Add(
                            type.Name,
                            type.Answers);
                    }
                }
            }

            foreach (MultipleType type in _multipletypes)
            {

                // For example, the load group becomes "Load 1 min, Load 5 min, Load 15 min", one
                // key holding up to three OID values.
                string name = string.Join(", ", type.Names);


                if (keysGet.ContainsKey(name))
                {
                    keysGet[name].AddRange(type.Get());
                }
                else
                {
                    keysGet.Add(name, type.Get());
                }
            }
            // Complete when the number of keys equals the query count plus one key per group,
            // e.g. 9 + 2 = 11; unanswered walks add no key.
            if (keysGet.Count + keysWalj.Count == (_types.Count + _multipletypes.Count))
            {
                IsAll = true;
            }
            return GetTransform(keysGet, keysWalj);
        }

        /// <summary>
        /// Builds at most two records, the get map first and then the walk map, both labelled "SNMP
        /// Base" and stamped with the device, wiki id and address from Init. An empty map adds no
        /// record.
        /// </summary>
        private List<SnmpTestData> GetTransform(Dictionary<string, List<OidValue>> keysGet, Dictionary<string, List<OidValue>> keysWalk)
        {
            List<SnmpTestData> snmpTestData = new List<SnmpTestData>();
            if (keysGet.Count > 0)
            {
                snmpTestData.Add(new SnmpTestData
                {
                    Snmp = ServiceRecognizer.SnmpType.Get,
                    DeviceId = DeviceId,
                    WikiId = Wiki,
                    Ip = IP,
                    Name = "SNMP Base",
                    Result = keysGet
                });
            }
            if (keysWalk.Count > 0)
            {
                snmpTestData.Add(new SnmpTestData
                {
                    Snmp = ServiceRecognizer.SnmpType.Walk,
                    DeviceId = DeviceId,
                    WikiId = Wiki,
                    Ip = IP,
                    Name = "SNMP Base",
                    Result = keysWalk
                });
            }
            return snmpTestData;
        }
    }
}
