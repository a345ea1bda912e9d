/*
 * Subscribes to a fixed set of Windows event log channels and turns each record they deliver into
 * an EventDiscription raised through the QueryEvent event. The constructor runs CreateQueries once
 * to build the entries, each a log name, an XPath filter and optional Id labels. Init opens one
 * EventLogWatcher per entry; the watcher callbacks only push records onto a shared queue under a
 * lock. A background loop started by Init drains that queue about once a second and passes each
 * record to TransformId, which looks the record up again in the same entry list to choose the
 * label it reports. Stop cancels the loop and disables and disposes the watchers.
 */
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using System.Diagnostics.Eventing.Reader;

namespace welreTix.netcore.Listener.EventLogDiscovery
{
    /// <summary>
    /// One token source and one watcher list serve the whole instance. After Stop the token stays
    /// cancelled, so a later Init can open watchers again but cannot start the processing loop.
    /// </summary>
    public class SubScribeEventService
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so the watchers created by Init and
        /// the lookups in TransformId read the same entries in the same order.
        /// </summary>
        private List<QueryEvent> _queryEvents;
        /// <summary>
        /// Holds only watchers whose Enabled was set without an exception; Stop walks this list to
        /// disable and dispose them.
        /// </summary>
        private List<EventLogWatcher> _subscribeEventLogWatcher= new List<EventLogWatcher>();
        /// <summary>
        /// Cancelled by Stop to end Proceed. Init also passes this token to Task.Factory.StartNew,
        /// and a task started with an already cancelled token never runs its delegate.
        /// </summary>
        CancellationTokenSource _src = new CancellationTokenSource();
        /// <summary>
        /// Hand-off between the watcher callbacks, which the event log API runs on its own threads,
        /// and the single Proceed loop. Both sides lock on this queue object while they enqueue or
        /// dequeue.
        /// </summary>
        private Queue<EventRecord> _records = new Queue<EventRecord>();
        /// <summary>
        /// Raised from the Proceed loop's thread, never from a watcher callback, once per processed
        /// record and with a null sender. A slow handler therefore delays every record still
        /// waiting in the queue.
        /// </summary>
        public event EventHandler<EventDiscription> QueryEvent;
        /// <summary>
        /// Builds the entries at construction, so Init and TransformId never find _queryEvents
        /// null.
        /// </summary>
        public SubScribeEventService()
        {
            _queryEvents = CreateQueries();

        }
        /// <summary>
        /// Returns true once a watcher is enabled for every entry and the loop has been started. It
        /// returns false at the first entry whose query or watcher fails and does not start
        /// Proceed, so a single channel that cannot be opened makes the whole call fail.
        /// </summary>
        public bool Init()
        {
            foreach (var query in _queryEvents)
            {
                // Declared outside the try so the watcher below can use the query once
                // construction has succeeded.
                EventLogQuery eventLogQuery = null;
                EventLogWatcher eventLogWatcher;
                try
                {
                    // PathType.LogName makes query.Path a channel name such as "Security" rather
                    // than a file path, and EvString becomes the filter that decides which records
                    // this watcher delivers.
                    eventLogQuery = new EventLogQuery(query.Path, PathType.LogName, query.EvString);
                }
                catch (Exception ex)
                {
                    // Logs the entry's Path and EventScriptName so the failing entry can be
                    // identified, then disposes each watcher created so far before returning
                    // false.
                    GlobalData.logger.LogError("Subscribe event log init query name:" + query.Path + " script " + query.EventScriptName + " ex:" + ex.Message);
                    foreach (var item in _subscribeEventLogWatcher)
                    {
                        item.Dispose();
                    }
                    return false;
                }


                // One watcher per entry. Many entries share a log name, most often Security, so
                // one channel can carry several subscriptions, each with its own filter.
                eventLogWatcher = new System.Diagnostics.Eventing.Reader.EventLogWatcher(eventLogQuery)
                {

                };
                // The handler is attached before Enabled is set, so a record delivered as soon as
                // the subscription starts still reaches the queue. Every watcher shares this
                // handler, so the queue does not keep track of which watcher or filter delivered a
                // record.
                eventLogWatcher.EventRecordWritten += EventLogWatcher_EventRecordWritten;
                try
                {
                    // Setting Enabled is what opens the subscription, so a channel or filter the
                    // event log service rejects reports its error here rather than in the
                    // constructors above.
                    eventLogWatcher.Enabled = true;
                }
                catch (Exception ex)
                {
                    // Watchers already in the list are only disabled on this path, and the one
                    // that just failed was never added to it. Stop can still dispose the listed
                    // ones later.
                    GlobalData.logger.LogError("Subscribe event log enable query name:" + query.Path + " script " + query.EventScriptName + " ex:" + ex.Message);
                    foreach (var item in _subscribeEventLogWatcher)
                    {
                        item.Enabled = false;
                    }
                    return false;
                }
                // Added only after enabling succeeded, so once the loop ends the list holds
                // exactly the watchers that are running.
                _subscribeEventLogWatcher.Add(eventLogWatcher);

            }
            // Started only after every watcher is running. Records queued before this point wait
            // in _records, since the loop drains whatever is there on its first pass. The returned
            // task is not kept, and exceptions from TransformId are caught inside Proceed.
            Task.Factory.StartNew(async () =>
            {
                await Proceed();
                return;
            }, _src.Token);

            // Returns while the loop keeps running in the background; records are reported
            // asynchronously through QueryEvent.
            return true;
        }
        /// <summary>
        /// Cancels the loop first so it stops taking records, then disables and disposes each
        /// watcher in list order. Records still in the queue when the loop sees the cancellation
        /// are never processed.
        /// </summary>
        public void Stop()
        {
            // Proceed checks the token only between records and after its one-second delay, so it
            // can finish the record it holds and sleep up to about a second before it exits.
            _src.Cancel();
            // Position of the current watcher in _subscribeEventLogWatcher, used only in the
            // dispose error message.
            int i = 0;
            foreach (var item in _subscribeEventLogWatcher)
            {

                // Disabling ends the subscription before the watcher is released. If it throws,
                // the finally below still disposes this watcher, but the exception then leaves
                // Stop and the remaining watchers are not visited.
                try
                {
                    item.Enabled = false;
                }
                finally
                {
                    // Dispose errors are caught and logged, so one watcher that fails to dispose
                    // does not keep the rest from being disposed.
                    try
                    {
                        item.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Identifies the watcher only by i, its position in the list, for example
                        // 0 for the first one Init enabled.
                        GlobalData.logger.LogError("Subscribe event log dispose query  at " + i.ToString() + "  ex:" + ex.Message);
                    }
                    // Incremented in the finally so i stays equal to the list position even when
                    // disposing fails.
                    i++;
                }
            }
        }
        /// <summary>
        /// Returns a new list on every call. Each entry pairs a log channel (Path) with an XPath
        /// filter (EvString) and, optionally, the event Ids that TransformId may label with it. An
        /// Id the XPath selects but QueryTypes does not list will not be labelled by that entry. It
        /// falls through to another entry on the same log or is dropped.
        /// </summary>
        public List<QueryEvent> CreateQueries()
        {
            // Given as AllowedDomains to every entry written out in this method. GetTerminalEvents
            // sets the same text from its own local, and the entries from AddMSIQueries set none.
            const string R = "O:NSG:NSD:(A;;GA;;;DC)(A;;GA;;;NS)(A;;GA;;;DD)";
            // The literal holds the entries up to the BadUSB one; GetTerminalEvents and the Add
            // calls below append the rest, so those later entries come after all of these in
            // TransformId's lookup order.
            List<QueryEvent> retval = new List<QueryEvent>
            {
                #region locks outs
                new QueryEvent()
                {
                    // As the first Security entry, this is the first one TransformId tests for a
                    // Security record, so a 4740 record matches its only type here and never
                    // reaches later entries.
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Security-Auditing'] and (Level=4 or Level=0) and EventID=4740]]",
                    Path="Security",
                    EventScriptName="Account Lockout",
                    QueryTypes=new List<QueryType>
                    {
                        new QueryType()
                        {
                            // Id 4740 lies outside every range in the next entry's filter
                            // (4722-4735, 4737-4739, 4741-4767), so only this watcher delivers it.
                            // That next entry, for account changes, sets no EventScriptName, so
                            // the records it labels carry that property's default as
                            // EventDiscription.Name.
                            SecurityId=4740,
                            Name=" Account Lockouts",
                            Description=" For Domain Accounts event is created on DC"+ Environment.NewLine+" For Local Accounts event is created locally"
                        }
                    }

                },
                #endregion



                #region Account changes
                    new QueryEvent()
                    {
                        AllowedDomains=R,
                        EvString="*[System[(EventID=4627 or EventID=4703 or EventID=4704 or EventID=4705 or EventID=4720 " +
                        "or (EventID >=4722 and EventID <=4735) " +
                        "or (EventID >=4737 and EventID <=4739) " +
                        "or (EventID >=4741 and EventID <=4767) " +
                        "or (EventID >=4780 and EventID <=4782) " +
                        "or EventID=4793 or EventID=4794 or " +
                        "EventID=4798 or EventID=4799" +
                        " or EventID=5376 or EventID=5377)]]",
                        Path="Security",
                        QueryTypes=AddAccountQueries()
                    },
                #endregion

                #region Active Directory
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=4662)]] and *[System[Task='14080']]",
                    Path="Security",
                    EventScriptName="Events pertaining to changes in active directory.",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType()
                        {
                            // This single QueryType sets no SecurityId, so TransformId labels a
                            // 4662 record with this entry only if that property's default equals
                            // 4662; otherwise the record takes the first Security entry with null
                            // QueryTypes. The ad entry that follows also admits 4713, which
                            // GetAdQuery does not list, so 4713 takes that same fallback.
                            Name="Active-Directory",
                            Description=" For Domain Accounts event is created on DC" + Environment.NewLine+" For Local Accounts event is created locally"
                        }
                    }
                },

                #region ad
                new QueryEvent()
                {
                      AllowedDomains=R,
                      EvString="*[System[(EventID=5136 or EventID=5137 or EventID=5138 or EventID=5139 or EventID=5141 or EventID=4713 " +
                      "or (EventID=4706 or EventID=4707 or EventID=4716 or EventID=4717 or EventID=4718 or EventID=4864 or EventID=4865 or EventID=4866 or EventID=4867))]]",
                      Path="Security",
                      EventScriptName="Active-Directory",
                      QueryTypes=GetAdQuery()
                },
                #endregion
                #endregion

                #region AD Auditing
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='AD FS Auditing']]]",
                    Path="Security",
                    EventScriptName="AD Auditing"

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='AD FS']]]",
                    Path="Auditing",
                    EventScriptName="AD Auditing"

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="AD FS Tracing/Debug",
                    EventScriptName="Ád tracing"

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Duo Authentication for AD FS",
                    EventScriptName="Ád Authentication"

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Application Error' or @Name='Application Hang'] and (Level=2) and (EventID=1000 or EventID=1002)]]",
                    Path="Application",
                    EventScriptName="Ad crash",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType()
                        {
                            // Application records are tested against entries in this order: this
                            // one (1000, 1002), the WER entry (1001), the
                            // Software-Restriction-Policies entry, then the MSI notifications
                            // entry from AddMSIQueries, which is the first Application entry with
                            // null QueryTypes. An Application record that none of them lists by Id
                            // is reported under that MSI entry's name.
                            Name="app error",
                            SecurityId=1000
                        },
                        new QueryType()
                        {
                            Name="app hang",
                            SecurityId=1002
                        }
                    }

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Windows Error Reporting'] and Level=4 and EventID=1001]]",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType()
                        {
                            // The WER filter admits only 1001, which the crash entry above does
                            // not list, so TransformId reaches this entry through its own
                            // QueryType rather than by fallback.
                            Name="app crash sReport",
                            SecurityId=1001
                        }
                    },
                    Path="Application",
                    EventScriptName="WER Application Crashes Reports"

                },
                #endregion

                #region App locker bl
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[UserData[RuleAndFileData[PolicyName=\"EXE\"]]]",
                    Path="Microsoft-Windows-AppLocker/EXE and DLL",
                    EventScriptName="This rule looks for Applocker EXE events"

                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Microsoft-Windows-AppLocker/MSI and Script",
                    EventScriptName="This rule looks for Applocker scripts events"
                },
                 new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Microsoft-Windows-AppLocker/Packaged app-Execution",
                    EventScriptName="AppLocker packaged (Modern UI) app execution"
                },
                 new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Microsoft-Windows-AppLocker/Packaged app-Deployment",
                    EventScriptName="AppLocker packaged (Modern UI) app installation"
                },

                #endregion

                #region WEC1 Windows Event Collector-Custom-SourceInitiated
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Microsoft-Windows-Forwarding/Operational",
                    EventScriptName="Monitoring WEF subscription operations. Useful for diagnosing deployment issues"
                },
                #endregion

                #region Wireless 802.11x authentication
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=5632 or EventID=5633)]]",
                    Path="Security",
                    EventScriptName="Wireless 802.1x authentication, Detect wireless connection with a peer MAC address",
                    QueryTypes=new List<QueryType>
                    {
                        new QueryType()
                        {
                            // TransformId copies only Description from a matched QueryType into
                            // CodeDiscription and never reports its Name, so the two wifi types
                            // differ in the output only by Description.
                            Name="wifi",
                            SecurityId=5632,
                            Description="Request made to authenticate to Wireless network"
                        },
                        new QueryType
                        {
                            Name="wifi",
                            SecurityId=5633,
                            Description="A request was made to authenticate to a wired network."
                        }
                    }
                },
                #endregion

                #region WEC2-Task-Scheduler
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID >=4698 and EventID <=4702)]]",
                    Path="Security",
                    EventScriptName="WEC2-Task-Scheduler",
                    QueryTypes=GetTaskScheduler()
                },
                new QueryEvent
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-TaskScheduler'] and (EventID=106 or EventID=129 or EventID=141 or EventID=142 or EventID=200 or EventID=201)]]",
                    Path="Microsoft-Windows-TaskScheduler/Operational",
                    EventScriptName="WEC2-Task-Scheduler"
                },
                #endregion

                #region Software-Restriction-Policies
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-SoftwareRestrictionPolicies'] and (EventID=865 or EventID=866 or EventID=867"+
                    " or EventID=868 or EventID=882)]]",
                    Path="Application",
                    EventScriptName="Software-Restriction-Policies",
                    QueryTypes=AddSoftwatreRestrictions()
                },
                #endregion

                #region Process Execution and Command-line Auditing Events
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=4688 or EventID=4689)]]",
                    Path="Security",
                    EventScriptName="Process Execution and Command-line Auditing Events",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType
                        {
                            // Both Ids in this entry's filter are listed, so process records are
                            // always matched by Id. The 4689 type sets no Description, so its
                            // CodeDiscription is that property's default. The PowerShell and NTLM
                            // entries that follow each have their own channel and null QueryTypes,
                            // so each labels every record of its channel with its own name.
                            SecurityId=4688,
                            Name="Proccess event",
                            Description=" Process Created."
                        },
                        new QueryType()
                        {
                            SecurityId=4689,
                            Name="Process Terminated",

                        }
                    }
                },
                #endregion

                #region PowerShell
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*",
                    Path="Microsoft-Windows-PowerShell/Operational",
                    EventScriptName="Powershell Operational Logs"


                },
                #endregion

                #region NTLM or Kerberos
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-NTLM']]]",
                    Path="Microsoft-Windows-Authentication/AuthenticationPolicyFailures-DomainController",
                    EventScriptName="Events from Microsoft-Windows-NTLM/Auditing"
                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-NTLM']]]",
                    Path="Microsoft-Windows-Authentication/ProtectedUserFailures-DomainController",
                    EventScriptName="Events from Microsoft-Windows-NTLM/Auditing"
                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-NTLM']]]",
                    Path="Microsoft-Windows-NTLM/Operational",
                    EventScriptName="Events from Microsoft-Windows-NTLM/Auditing"
                },
                #endregion

                #region Log file cleared
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Eventlog'] and Level=4 and EventID=104]]",
                    Path="System",
                    EventScriptName="NonSecurity log cleared"
                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Eventlog'] and Level=4 and EventID=1102]]",
                    Path="Security",
                    EventScriptName="Security log cleared",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType()
                        {
                            // On the System log the 104 entry above is the first entry with null
                            // QueryTypes. System records that no System entry lists by Id, such as
                            // Kernel-PnP 219 or Service Control Manager 7032 and 7034, are
                            // therefore reported as "NonSecurity log cleared".
                            SecurityId=1102,
                            Name="Security log cleared"
                        }
                    }

                },
                #endregion

                #region Object Manipulations
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=4715 or EventID=4817 or EventID=4656 or EventID=4658 or EventID=4660 or EventID=4663 or EventID=4670)]]",

                    EventScriptName="Manipulation of handles, SACLs, object deletions, and permissions.",
                    Path="Security",
                    QueryTypes=GetObjectManipulationsQueries()
                },
                #endregion

                #region Kerberos
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=4768 or EventID=4769 or EventID=4770 or EventID=4771 or EventID=4772 or EventID=4773)]]",
                    Path="Security",
                    QueryTypes=GetKerberosQueries(),
                    EventScriptName="Kerberos related events."


                },
                #endregion

                #region Windows defender
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[( (EventID >= 1006 and EventID <= 1009) or (EventID >= 1116 and EventID <= 1119) )]]",
                    Path="Microsoft-Windows-Windows Defender/Operational",
                    QueryTypes=GetDefTypes(),
                    EventScriptName="Windows Defender"

                },
                #endregion

                #region BL Device Class Installs
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-WindowsUpdateClient'] and Level=2 and (EventID=19 or EventID=20 or EventID=24 or EventID=25 or EventID=31 or EventID=34 or EventID=35)]]",
                    Path="Microsoft-Windows-WindowsUpdateClient/Operational",
                    EventScriptName="Windows Update Service Errors"

                },
                #endregion

                #region hotpatching
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Servicing'] and Level=0 and EventID=1009]]",
                    Path="Setup",
                    EventScriptName="Hotpatching Errors"

                },
                #endregion

                #region Exploit guard
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=1125 or EventID=1126 or EventID=5007 or EventID=1123 or EventID=1124 or EventID=1121 or EventID=1122)]]",
                    Path="Microsoft-Windows-Windows Defender/Operational",
                    QueryTypes=GetProtectionQueries(),
                    EventScriptName="Network protection events"


                },
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=1125 or EventID=1126 or EventID=5007 or EventID=1123 or EventID=1124 or EventID=1121 or EventID=1122)]]",
                    Path="Microsoft-Windows-Windows Defender/WHC",
                    QueryTypes=GetProtectionQueries(),
                    EventScriptName="Network protection events"
                },
                #endregion

                #region WEC-2 Event log service
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=1100 or EventID=1104 or EventID=1105 or EventID=1108)]]",
                    Path="Security",
                    EventScriptName="Event log service events, errors, start and stop events for the Windows Event Log Service",
                    QueryTypes=GetEventLogTypes()

                },
                #endregion

                #region Failed Kernel Driver Loading
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Kernel-PnP'] and Level=3 and EventID=219]]",
                    Path="System",
                    EventScriptName=" Failed Kernel Driver Loading"

                },
                #endregion

                #region BadBUSB
                new QueryEvent()
                {
                    AllowedDomains=R,
                    EvString="*[System[(EventID=2004)]]",
                    Path="Microsoft-Windows-DriverFrameworks-UserMode/Operational",
                    EventScriptName="Detect User-Mode drivers loaded - for potential BadUSB detection."

                },
                #endregion
            };
            // Appended after the literal, so the ten Terminal Services entries are searched after
            // all of the entries above. None of their paths occurs above, so their position does
            // not change any label.
            retval.AddRange(GetTerminalEvents());

            #region remote windows desktop
            // Device Guard, the two Security-Mitigations logs and Win32k each use a channel of
            // their own with a "*" filter and null QueryTypes, so each entry labels every record
            // of its channel with its own name and a null CodeDiscription.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-DeviceGuard/Operational",
                EventScriptName="Events related to Windows Device Guard."
            });

            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-Security-Mitigations/KernelMode",
                EventScriptName=" Exploit protection events"
            });


            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-Security-Mitigations/UserMode",
                EventScriptName=" Exploit protection events."
            });
            #endregion
            #region fonts
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-Win32k/Operational",
                EventScriptName="Untrusted Font."

            });
            #endregion

            #region cert services
            // The Authorization entry at the end reuses this EventScriptName, so both report Name
            // "Certificate-Authorit"; CodeDiscription and the Id tell them apart.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[(EventID = 4886 or EventID = 4887 or EventID = 4888)]]",
                Path="Security",
                EventScriptName="Certificate-Authorit",
                QueryTypes=GetCertQueries()


            });
            #endregion

            #region code integrity
            // The only entry on Code Integrity Operational, so every record its filter passes is
            // labelled by it. With null QueryTypes, CodeDiscription is always null.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[Provider[@Name='Microsoft-Windows-CodeIntegrity'] and "+
                "(Level=2 or Level=3) and (EventID=3001 or EventID=3002 or EventID=3003 or EventID=3004 or EventID=3010 or EventID=3023)]]",
                Path="Microsoft-Windows-CodeIntegrity/Operational",
                EventScriptName="Windows Code Integrity Checks (Kernel-mode Driver and User-mode Protected Media Validation)."

            });
            // Listed after the earlier Security entries, so 5038, 6281 and 6410 reach it only if
            // no earlier Security entry lists those Ids.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[Provider[@Name='Microsoft-Windows-Security-Auditing'] and (Level=0 or Level=4) and (EventID=5038 or EventID=6281 or EventID=6410)]]",
                Path="Security",
                EventScriptName="Code integrity determined that a file does not meet the security requirements to load into a process.",
                QueryTypes=GetCodeIntegrity()

            });
            #endregion

            #region shares monitoring
            // Each of the five Ids this filter admits is listed by GetSharesQuery, so share
            // records are always matched by Id.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[(EventID = 5140 or EventID = 5142 or EventID = 5144 or EventID = 5145 or EventID = 5168)]]",

                Path="Security",
                EventScriptName="Share access, C$ share or file share access, share creation or deletetion, UNC drive mapping.",
                QueryTypes=GetSharesQuery()

            });

            // The first SMBClient/Operational entry with null QueryTypes, so TransformId labels
            // every record from that channel with this name, including those delivered by the "*"
            // watcher added further down.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[(EventID = 30622 or EventID = 30624)]]",
                Path="Microsoft-Windows-SMBClient/Operational",
                EventScriptName="All UNC / mapped drive successful connection"

            });
            // The only entry on SMBClient/Security; its "*" filter and null QueryTypes label every
            // record of that channel with this name.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-SMBClient/Security",
                EventScriptName="All SMB Client Security Alerts"

            });
            // Selects every record on the same channel as the 30622/30624 entry above. A 30622 or
            // 30624 record passes both filters, so both watchers queue it and QueryEvent is raised
            // twice for it, both times under the earlier entry's name.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*",
                Path="Microsoft-Windows-SMBClient/Operational",
                EventScriptName="All SMB Server Security Alerts"

            });
            #endregion

            #region MSI installs
            // Appended here, after the share entries; its Application and Setup entries come after
            // the earlier entries on those logs, which decides the fallback labels described at
            // AddMSIQueries.
            retval.AddRange(AddMSIQueries());
            #endregion

            #region USB monitoring new usb device information
            // The filter joins a System test and an EventData test with "and", so only level-4 Id
            // 43 records whose fid_DeviceDescription data equals the quoted text pass.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[Provider[@Name='Microsoft-Windows-USB-USBHUB3'] and Level=4 and EventID=43]] and *[EventData[Data[@Name='fid_DeviceDescription']=\"USB Mass Storage Device\"]]",
                Path="Microsoft-Windows-USB-USBHUB3-Analytic",
                EventScriptName="New USB Device Information"
            });
            // Same pattern, matching on the DriverName data; Ids 400 and 410 both pass, and since
            // nothing else uses Kernel-PnP/Configuration they are always labelled by this entry.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[Provider[@Name='Microsoft-Windows-Kernel-PnP'] and Level=4 and (EventID=400 or EventID=410)]] and *[EventData[Data[@Name='DriverName']=\"usbstor.inf\"]]",
                Path="Microsoft-Windows-Kernel-PnP/Configuration",
                EventScriptName="New Mass Storage Device Installation"

            });
            #endregion

            #region PnP

            // The filter covers 6416 and 6419 through 6424, seven Ids in all, and GetPnPQueries
            // lists each of them.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[((EventID >=6419 and EventID <=6424) or EventID=6416)]]",
                Path="Security",
                EventScriptName="PNP Activity",
                QueryTypes=GetPnPQueries()

            });
            #endregion

            #region Service Install
            // The filter admits levels 0 through 4 and nine Ids. GetServiceQueries lists seven of
            // them, so 7032 and 7034 are matched only by the System fallback and have no
            // CodeDiscription.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[Provider[@Name='Service Control Manager'] and (Level=1 or Level=2 or Level=3 or Level=4 or Level=0) and " +
                "(EventID=7045 or EventID=7040 or EventID=7022 or EventID=7023 or EventID=7024 or EventID=7026 or EventID=7031 or EventID=7032 or EventID=7034)]]",
                Path="System",
                EventScriptName="Service Control Manager Failures and Crashes or Type Changes",
                QueryTypes=GetServiceQueries()


            });
            #endregion

            #region Firewall Security
            // The ranges admit 25 Ids: 4944-4954 (11), 4956-4958 (3), 5024, 5025, 5037, 5027-5030
            // (4) and 5032-5035 (4). GetFirewallQueries lists 16, so 4944, 4945, 4951-4953, 4957,
            // 4958, 5024 and 5033 fall back to the Security catch-all.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[((EventID >= 4944 and EventID <= 4954) or (EventID >= 4956 and EventID <= 4958) or EventID = 5024 or EventID = 5025 or EventID = 5037 or (EventID >= 5027 and EventID <= 5030) or (EventID >= 5032 and EventID <= 5035))]]",
                EventScriptName="Get Firewall Security Service",
                Path="Security",
                QueryTypes=GetFirewallQueries()


            });
            #endregion
            #region Authorization
            // The filter admits 16 Ids: 4624-4626, 4634, 4647, 4649, 4672, 4675, 4964, 5378 and
            // 4774-4779. GetAuthRules lists 12 of them, so 4624, 4634, 4647 and 4774 fall back to
            // the first Security entry with null QueryTypes.
            retval.Add(new QueryEvent()
            {
                AllowedDomains=R,
                EvString="*[System[((EventID >=4624 and EventID <=4626) or EventID=4634 or EventID=4647 or EventID=4649 or EventID=4672 or EventID=4675 " +
                "or EventID=4964 or EventID=5378 or (EventID >=4774 and EventID <=4779))]]",
                EventScriptName="Certificate-Authorit",
                Path="Security",
                QueryTypes=GetAuthRules()
            });
            #endregion

            // Only the constructor's call feeds Init and TransformId; a list returned to any other
            // caller is used by neither.
            return retval;
        }

        /// <summary>
        /// Used only by the Authorization entry. Every item shares one Name, and TransformId
        /// reports only Description, so Description is what tells these Ids apart. Matching is by
        /// SecurityId, so listing 4776 before 4775 has no effect.
        /// </summary>
        private List<QueryType> GetAuthRules()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=4625,
                    Name="Authorization",
                    Description="An account failed to log on."
                },
                new QueryType()
                {
                    SecurityId=4626,
                    Name="Authorization",
                    Description="User/Device claims information."
                },

                new QueryType()
                {
                    SecurityId=4649,
                    Name="Authorization",
                    Description="A replay attack was detected."
                },
                new QueryType()
                {
                    SecurityId=4672,
                    Name="Authorization",
                    Description="Special privileges assigned to a new logon, administrative logins -sa, -ada, etc."
                },
                new QueryType()
                {
                    SecurityId=4675,
                    Name="Authorization",
                    Description="SIDs were filtered."
                },
                new QueryType()
                {
                    SecurityId=4776,
                    Name="Authorization",
                    Description="The computer attempted to validate the credentials for an account."
                },
                new QueryType()
                {
                    SecurityId=4775,
                    Name="Authorization",
                    Description="An account could not be mapped for logon."
                },
                new QueryType()
                {
                    SecurityId=4777,
                    Name="Authorization",
                    Description="The domain controller failed to validate the credentials for an account."
                },
                new QueryType()
                {
                    SecurityId=4778,
                    Name="Authorization",
                    Description="A session was reconnected to a Window Station."
                },
                new QueryType()
                {
                    SecurityId=4779,
                    Name="Authorization",
                    Description="A session was disconnected from a Window Station."
                },
                new QueryType()
                {
                    SecurityId=4964,
                    Name="Authorization",
                    Description="Special groups have been assigned a new logon."
                },
                new QueryType()
                {
                    SecurityId=5378,
                    Name="Authorization",
                    Description="The requested credentials delegation was disallowed by policy."
                }
            };
        }

        /// <summary>
        /// Items are grouped as "FW Rule", "FW Setting" or "FW", but TransformId reads only
        /// SecurityId and Description, so the grouping never reaches EventDiscription.
        /// </summary>
        private List<QueryType> GetFirewallQueries()
        {
            return new List<QueryType>
            {
                new QueryType()
                {
                    Name="FW Rule",
                    SecurityId=4946,
                    Description="A change has been made to Windows Firewall exception list. A rule was added."
                },
                new QueryType()
                {
                    Name="FW Rule",
                    SecurityId=4947,
                    Description="A change has been made to Windows Firewall exception list. A rule was modified."
                },
                new QueryType()
                {
                    Name="FW Rule",
                    SecurityId=4948,
                    Description="A change has been made to Windows Firewall exception list. A rule was deleted."
                },
                new QueryType()
                {
                    Name="FW Setting",
                    SecurityId=4949,
                    Description="Windows Firewall settings were restored to the default values."
                },
                new QueryType()
                {
                    Name="FW Setting",
                    SecurityId=4950,
                    Description="A Windows Firewall setting has changed."
                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=4954,
                    Description="Windows Firewall Group Policy settings have changed.The new settings have been applied."
                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=4956,
                    Description="Windows Firewall has changed the active profile."
                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=5025,
                    Description="The Windows Firewall Service has been stopped."

                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=5027,
                    Description="The Windows Firewall Service was unable to retrieve the security policy from local storage. The service will continue enforcing the current policy."
                },
                new QueryType
                {
                    Name="FW",
                    SecurityId=5028,
                    Description="The Windows Firewall Service was unable to parse the new security policy.The service will continue with currently enforced policy."
                },
                new QueryType
                {
                    Name="FW",
                    SecurityId=5029,
                    Description="The Windows Firewall Service failed to initialize the driver.The service will continue to enforce the current policy"
                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=5030,
                    Description="The Windows Firewall Service failed to start."
                },
                 new QueryType()
                {
                    Name="FW",
                    SecurityId=5032,
                    Description="Windows Firewall was unable to notify the user that it blocked an application from accepting incoming connections on the network."
                },


                new QueryType()
                {
                    Name="FW",
                    SecurityId=5034,
                    Description="The Windows Firewall Driver was stopped."
                },

                new QueryType()
                {
                    Name="FW",
                    SecurityId=5035,
                    Description="The Windows Firewall Driver failed to start."
                },
                new QueryType()
                {
                    Name="FW",
                    SecurityId=5037,
                    Description="The Windows Firewall Driver detected critical runtime error. Terminating."
                }
            
            };
        }

        /// <summary>
        /// Items are found by SecurityId alone, so the split between "Service error" and "Service
        /// changes" has no effect on what TransformId reports.
        /// </summary>
        private List<QueryType> GetServiceQueries()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=7022,
                    Description="The service hung on starting.",
                    Name="Service error"
                },
                new QueryType()
                {
                    SecurityId=7023,
                    Description="The service terminated with the following error.",
                    Name="Service error"
                },
                new QueryType()
                {
                    SecurityId=7024,
                    Description="The service terminated with service-specific error.",
                    Name="Service error"
                },
                new QueryType()
                {
                    SecurityId=7026,
                    Description="The following boot-start or system-start driver(s) failed to load",
                    Name="Service error"
                },
                 new QueryType()
                {
                    SecurityId=7031,
                    Description="The service terminated unexpectedly. It has done this x time(s). The following corrective action will be taken in y milliseconds",
                    Name="Service error"
                },
                  new QueryType()
                {
                    SecurityId=7040,
                    Description="Service Start Type changed.",
                    Name="Service changes"
                },
                  new QueryType()
                {
                    SecurityId=7045,
                    Description="Service Installed.",
                    Name="Service changes"
                },


            };
        }

        /// <summary>
        /// 6416 appears twice. TransformId's FirstOrDefault picks the earliest item with a matching
        /// Id, so a 6416 record reports "A new external device was recognized by the System." and
        /// the second 6416 item is never chosen.
        /// </summary>
        private List<QueryType> GetPnPQueries()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=6416,
                    Description="A new external device was recognized by the System.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6419,
                    Description="A request was made to disable a device.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6416,
                    Description="A device was disabled.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6420,
                    Description="A request was made to enable a device.",
                    Name="PnP"
                },
                new QueryType
                {
                    SecurityId=6421,
                    Description="A new external device was recognized by the System.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6422,
                    Description="A device was enabled.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6423,
                    Description="The installation of this device is forbidden by system policy.",
                    Name="PnP"
                },
                new QueryType()
                {
                    SecurityId=6424,
                    Description="The installation of this device was allowed after having previously been forbidden by policy.",
                    Name="PnP"
                },
            };
        }

        /// <summary>
        /// Returns three entries that set no AllowedDomains. Installed Update Packages uses the
        /// Setup log, where the Hotpatching entry is the earlier entry with null QueryTypes, so
        /// records from this watcher are reported as "Hotpatching Errors". The Program-Inventory
        /// entry lists all seven Ids its filter admits (800 and 903-908).
        /// </summary>
        private IEnumerable<QueryEvent> AddMSIQueries()
        {
            return new List<QueryEvent>()
            {
                new QueryEvent()
                {
                    // Its 1022 and 1033 records match no Application entry by Id and are labelled
                    // by this entry through the fallback, so their CodeDiscription is null.
                    EventScriptName="MSI Installer Notifications",
                    EvString="*[System[Provider[@Name='MsiInstaller'] and (EventID=1022 or EventID=1033)]]",
                    Path="Application"
                },
                 new QueryEvent()
                {
                    EventScriptName="Installed Update Packages",
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Servicing'] and EventID=2 and Level=0]] and *" +
                    "[UserData[CbsPackageChangeState[IntendedPackageState='Installed']]]",
                    Path="Setup"
                },
                  new QueryEvent()
                {
                    EventScriptName="User Application Installation Activities",
                    EvString="*[System[Provider[@Name='Microsoft-Windows-Application-Experience'] and (EventID=903 or EventID=904 or EventID=905 or EventID=906 or EventID=907 or EventID=908 or EventID=800)]]",
                    Path="Microsoft-Windows-Application-Experience/Program-Inventory",
                    QueryTypes=new List<QueryType>()
                    {
                        new QueryType()
                        {
                            // Listing order does not matter here. 903/904, 905/906 and 907/908
                            // share Descriptions, so within each pair two records differ in
                            // EventDiscription only by LogDescription.
                            SecurityId=800,
                            Name="msi",
                            Description="Applications Inventory"
                        },
                        new QueryType()
                        {
                            SecurityId=908,
                            Name="msi",
                            Description="User Application Removed Activities"
                        },
                        new QueryType()
                        {
                            SecurityId=907,
                            Name="msi",
                            Description="User Application Removed Activities"
                        },
                        new QueryType()
                        {
                            SecurityId=906,
                            Name="msi",
                            Description="User Application Update"
                        },
                        new QueryType()
                        {
                            SecurityId=905,
                            Name="msi",
                            Description="User Application Update"
                        },
                        new QueryType()
                        {
                            SecurityId=903,
                            Name="msi",
                            Description="User Application Installation Activities"
                        },
                        new QueryType()
                        {
                            SecurityId=904,
                            Name="msi",
                            Description="User Application Installation Activities"
                        }


                    }
                }

            };
        }

        /// <summary>
        /// Covers each Id the share entry's filter admits: 5140, 5142, 5144, 5145 and 5168.
        /// </summary>
        private List<QueryType> GetSharesQuery()
        {
            return new List<QueryType>
            {

                new QueryType()
                {
                    SecurityId=5140,
                    Description="Network share object access",
                    Name="Share"
                },
                new QueryType()
                {
                    SecurityId=5142,
                    Description="Network Share create",
                    Name="Share"
                },
                new QueryType
                {
                    SecurityId=5144,
                    Description="Network Share Delete",
                    Name="Share"
                },
                new QueryType()
                {
                    SecurityId=5145,
                    Description="A network share object was checked to see whether client can be granted desired access",
                    Name="Share"
                },
                new QueryType()
                {
                    SecurityId=5168,
                    Description="SPN check for SMB / SMB2 failed.",
                    Name="Share"
                }



            };
        }

        /// <summary>
        /// These items set no Description, so a matched record's CodeDiscription is that property's
        /// default. The match still matters, because it stops these Ids from being labelled by the
        /// Security catch-all.
        /// </summary>
        private List<QueryType> GetCodeIntegrity()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=5038,
                    Name="Code integrity"
                },
                new QueryType()
                {
                    SecurityId=6281,
                    Name="Code integrity"
                },
                new QueryType()
                {
                    SecurityId=6410,
                    Name="Code integrity"
                }

            };
        }

        /// <summary>
        /// Three items, 4886 to 4888, one for each Id in the certificate entry's filter.
        /// </summary>
        private List<QueryType> GetCertQueries()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=4886,
                    Name="cert",
                    Description="Certificate Services received certificate request"
                },
                new QueryType()
                {
                    SecurityId=4887,
                    Name="cert",
                    Description="Approved and Certificate issue"
                },
                new QueryType()
                {
                    SecurityId=4888,
                    Name="cert",
                    Description="Denied request"
                }
            };
        }

        /// <summary>
        /// Ten catch-all entries, one per Terminal Services channel, each with filter "*" and null
        /// QueryTypes. No two share a Path, so each labels every record of its channel with its own
        /// EventScriptName.
        /// </summary>
        private IEnumerable<QueryEvent> GetTerminalEvents()
        {
            // Same text as R in CreateQueries, set again here because R is a local constant of
            // that method.
            string allowed = "O:NSG:NSD:(A;;GA;;;DC)(A;;GA;;;NS)(A;;GA;;;DD)";
            return new List<QueryEvent>()
            {
                new QueryEvent()
                {
                     // This entry and the ClientUSBDevices/Admin one share the name "All TSG Admin
                     // Events", so their EventDiscription values differ only in ProviderName.
                     AllowedDomains=allowed,
                     Path=@"Microsoft-Windows-TerminalServices-Gateway/Admin",
                     EvString="*",
                     EventScriptName="All TSG Admin Events"
                },
                 new QueryEvent()
                {
                    AllowedDomains=allowed,
                    Path=@"Microsoft-Windows-TerminalServices-Gateway/Operational",
                    EvString="*",
                    EventScriptName="All TSG Operational Events"
                },
                 new QueryEvent()
                {
                    AllowedDomains=allowed,
                    Path=@"Microsoft-Windows-TerminalServices-ClientUSBDevices/Admin",
                    EvString="*",
                    EventScriptName="All TSG Admin Events"
                },
                  new QueryEvent()
                  {
                      AllowedDomains=allowed,
                      Path=@"Microsoft-Windows-TerminalServices-ClientUSBDevices/Operational",
                      EvString="*",
                      EventScriptName="All TSG Client USB Device Events"
                  },
                  new QueryEvent()
                  {
                      AllowedDomains=allowed,
                      Path =@"Microsoft-Windows-TerminalServices-PnPDevices/Admin",
                      EvString="*",
                      EventScriptName="All TSG Client USB PNP Events"
                  },
                   new QueryEvent()
                   {
                       AllowedDomains=allowed,
                       Path =@"Microsoft-Windows-TerminalServices-PnPDevices/Operational",
                       EvString="*",
                       EventScriptName="All TSG Client USB PNP Events"
                   },
                   new QueryEvent()
                   {
                       AllowedDomains=allowed,
                       Path= @"Microsoft-Windows-TerminalServices-Printers/Admin",
                       EvString="*",
                       EventScriptName="All TSG Printer Events"
                   },
                   new QueryEvent()
                   {
                       AllowedDomains=allowed,
                       Path=@"Microsoft-Windows-TerminalServices-Printers/Operational",
                       EvString="*",
                       EventScriptName="All TSG Printer Operational Events"
                   },
                   new QueryEvent()
                   {
                       AllowedDomains=allowed,
                       Path=@"Microsoft-Windows-TerminalServices-ServerUSBDevices/Admin",
                       EvString="*",
                       EventScriptName="All TSG Server USB Device Events"
                   },
                   new QueryEvent()
                   {
                       AllowedDomains=allowed,
                       Path=@"Microsoft-Windows-TerminalServices-ServerUSBDevices/Operational",
                       EvString="*",
                       EventScriptName="All TSG Operational USB Device Events"
                   }
            };
        }

        /// <summary>
        /// Lists all four Ids (1100, 1104, 1105, 1108) that the event log service entry's filter
        /// admits.
        /// </summary>
        private List<QueryType> GetEventLogTypes()
        {
            return new List<QueryType>
            {
                new QueryType()
                {
                    Name="Event log",
                    SecurityId=1100,
                    Description="The event logging service has shut down."
                },
                 new QueryType()
                {
                    Name="Event log",
                    SecurityId=1104,
                    Description="The security log is now full."
                },
                 new QueryType()
                {
                    Name="Event log",
                    SecurityId=1105,
                    Description="Event log automatic backup."
                },
                 new QueryType()
                {
                    Name="Event log",
                    SecurityId=1108,
                    Description="The event logging service encountered an error while processing an incoming event published from %1."
                },






            };
        }
        /// <summary>
        /// Called once for each Exploit Guard entry, building a separate list each time, so the two
        /// entries share no QueryType objects. The seven Ids equal the filter of both entries.
        /// </summary>
        private List<QueryType> GetProtectionQueries()
        {
            return new List<QueryType>
            {
                new QueryType()
                {
                    SecurityId=1123,
                    Description="Blocked Controlled folder access event.",
                    Name="Exploit Guard"
                },
                new QueryType()
                {
                    SecurityId=1124,
                    Description="Audited Controlled folder access event.",
                    Name="Exploit Guard"
                },
                new QueryType()
                {
                    SecurityId=1121,
                    Description="Event when rule fires in Block - mode.",
                    Name="Exploit Guard"

                },
                new QueryType()
                {
                    SecurityId=1122,
                    Description="Event when rule fires in Audit - mode.",
                    Name="Exploit Guard"
                },
                 new QueryType()
                {
                    SecurityId=1125,
                    Description="Event when Network protection fires in Audit mode.",
                    Name="Exploit Guard"
                },
                 new QueryType()
                {
                    SecurityId=1126,
                    Description="Event when Network protection fires in Block - mode.",
                    Name="Exploit Guard"
                },
                new QueryType()
                {
                    SecurityId=5007,
                    Description="AAudited Controlled folder access event.",
                    Name="Exploit Guard"
                }


            };
        }

        /// <summary>
        /// Builds the Windows Defender types in two loops; together they cover exactly the two
        /// ranges in that entry's filter.
        /// </summary>
        private List<QueryType> GetDefTypes()
        {
            List<QueryType> types = new List<QueryType>();
            // 1006 through 1009 inclusive gives four items.
            for (int i = 1006; i <= 1009; i++)
            {
                // These items set no Description, so Defender records report that property's
                // default as CodeDiscription.
                types.Add(new QueryType()
                {
                    SecurityId = i,
                    Name = "Windows Defender"
                });
            }
            // 1116 through 1119 adds four more, eight items in all, in ascending Id order.
            for (int i = 1116; i <= 1119; i++)
            {
                types.Add(new QueryType()
                {
                    SecurityId = i,
                    Name = "Windows Defender"
                });
            }
            return types;
        }

        /// <summary>
        /// Six items, 4768 to 4773, one for each Id in the Kerberos entry's filter.
        /// </summary>
        private List<QueryType> GetKerberosQueries()
        {
            return new List<QueryType>()
            {
                 new QueryType()
                 {
                     SecurityId=4768,
                     Description="Auditing settings on object were changed.",
                     Name="Kerberos events"
                 },
                 new QueryType()
                 {
                     SecurityId=4769,
                     Description="A Kerberos service ticket was requested",
                     Name="Kerberos events"
                 },
                 new QueryType()
                 {
                     SecurityId=4770,
                     Description="A Kerberos service ticket was renewed.",
                     Name="Kerberos events"
                 },
                 new QueryType()
                 {
                     SecurityId=4771,
                     Description="A Kerberos pre-authentication failed.",
                     Name="Kerberos events"
                 },
                 new QueryType()
                 {
                     SecurityId=4772,
                     Description="A Kerberos authentication ticket request failed.",
                     Name="Kerberos events"
                 },
                 new QueryType()
                 {
                     SecurityId=4773,
                     Description="A Kerberos service ticket request failed.",
                     Name="Kerberos events"
                 }





            };

        }

        /// <summary>
        /// Six items. The filter also admits 4715, which neither this list nor any earlier Security
        /// entry lists, so 4715 records take the Security catch-all label.
        /// </summary>
        private List<QueryType> GetObjectManipulationsQueries()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=4817,
                    Description="Auditing settings on object were changed.",
                    Name="The audit policy (SACL)"
                },
                new QueryType()
                {
                    SecurityId=4656,
                    Description="A handle to an object was requested.",
                    Name="The audit policy (SACL)"

                },
                new QueryType()
                {
                    SecurityId=4658,
                    Description="The handle to an object was closed.",
                    Name="The audit policy (SACL)"
                },
                 new QueryType()
                {
                    SecurityId=4660,
                    Description="An object was deleted.",
                    Name="The audit policy (SACL)"
                },
                new QueryType()
                {
                    SecurityId=4663,
                    Description="An attempt was made to access an object.",
                    Name="The audit policy (SACL)"
                },
                new QueryType()
                {
                    SecurityId=4670,
                    Description="Permissions on an object were changed.",
                    Name="The audit policy (SACL)"
                }


            };
        }

        /// <summary>
        /// Five items matching the Software-Restriction-Policies filter: 865 to 868 and 882.
        /// </summary>
        private List<QueryType> AddSoftwatreRestrictions()
        {
            return new List<QueryType>
            {
                new QueryType()
                {
                    SecurityId=865,
                    Description="SRP - Blocked by default disallow rule.",
                    Name="SRP"
                },
                new QueryType()
                {
                    SecurityId=866,
                    Description="SRP - Blocked by path rule.",
                    Name="SRP"

                },
                new QueryType()
                {
                    SecurityId=867,
                    Description="SRP - Blocked by publisher rule.",
                    Name="SRP"
                },
                new QueryType()
                {
                    SecurityId=868,
                    Description="SRP - Blocked by hash or zone rule.",
                    Name="SRP"
                },
                new QueryType()
                {
                    SecurityId=882,
                    Description="SRP - Blocked, but no UI acknowledgement shown.",
                    Name="SRP"
                }

            };
        }

        /// <summary>
        /// Five items, 4698 to 4702, the whole range of the Security task-scheduler filter. The
        /// TaskScheduler/Operational entry has no types, so its records report a null
        /// CodeDiscription.
        /// </summary>
        private List<QueryType> GetTaskScheduler()
        {
            return new List<QueryType>
            {
                new QueryType()
                {
                    SecurityId=4698,
                    Description=" A scheduled task was created.",
                    Name="task schelder"
                },
                new QueryType()
                {
                    SecurityId=4699,
                    Description=" A scheduled task was deleted",
                    Name="task schelder"
                },
                new QueryType()
                {
                    SecurityId=4700,
                    Description=" A scheduled task was enabled.",
                    Name="task schelder"
                },
                new QueryType()
                {
                    SecurityId=4701,
                    Description=" A scheduled task was disabled.",
                    Name="task schelder"
                },
                new QueryType()
                {
                    SecurityId=4702,
                    Description=" A scheduled task was updated.",
                    Name="task schelder"
                }
            };
        }

        /// <summary>
        /// Fourteen items, covering all of the ad entry's fifteen filter Ids except 4713.
        /// </summary>
        private List<QueryType> GetAdQuery()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=5136,
                    Description="A directory service object was modified.",
                    Name="ad"
                },
                new QueryType
                {
                     SecurityId=5137,
                     Description="A directory service object was created.",
                     Name="ad"
                },
                new QueryType
                {
                     SecurityId=5138,
                     Description="A directory service object was undeleted.",
                     Name="ad"
                },
                new QueryType
                {
                     SecurityId=5139,
                     Description="A user right (privilege) was moved.",
                     Name="ad"
                },
                new QueryType()
                {
                     SecurityId=5141,
                     Description="A directory service object was deleted.",
                     Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4706,
                    Description="A new trust was created to a domain.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4707,
                    Description="A trust to a domain was removed.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4716,
                    Description="Trusted domain information was modified.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4717,
                    Description="System security access was granted to an account.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4718,
                    Description="System security access was removed from an account.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4864,
                    Description="A namespace collision was detected.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4865,
                    Description="A trusted forest information entry was added.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4866,
                    Description="A trusted forest information entry was removed.",
                    Name="ad"
                },
                new QueryType()
                {
                    SecurityId=4867,
                    Description=" A trusted forest information entry was modified.",
                    Name="ad"
                }
            };
        }

        /// <summary>
        /// The account filter admits 58 Ids: 4627, 4703-4705, 4720, 4722-4735, 4737-4739,
        /// 4741-4767, 4780-4782, 4793, 4794, 4798, 4799, 5376 and 5377. This list has 56 items and
        /// leaves out 4727 and 4729, so those fall back to the Security catch-all.
        /// </summary>
        private List<QueryType> AddAccountQueries()
        {
            return new List<QueryType>()
            {
                new QueryType()
                {
                    SecurityId=4627,
                    Description="Group Membership Information",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4703,
                    Description="A user right was adjusted.",
                    Name="acc"
                },
                new QueryType
                {
                    SecurityId=4704,
                    Description="A user right (privilege) was assigned.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4705,
                    Description="A user right (privilege) was removed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4720,
                    Description="A user account was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4722,
                    Description="A user account was enabled.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4723,
                    Description="Attempt was made to change account's password.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4724,
                    Description="An attempt was made to reset an account's password.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4725,
                    Description="A user account was disabled.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4726,
                    Description="A user account was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4728,
                    Description="A member was added to a security-enabled global group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4730,
                    Description="A member was removed to a security-enabled global group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4731,
                    Description="A security-enabled local group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4732,
                    Description="A member was added to a security-enabled local group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4734,
                    Description="A security-enabled local group was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4733,
                    Description="A member was removed from a security-enabled local group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4735,
                    Description="Modification of Security-enabled groups",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4737,
                    Description="A security-enabled global group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4738,
                    Description="A user account was changed.",
                    Name="acc"
                },
               new QueryType()
                {
                    SecurityId=4739,
                    Description="Domain Policy was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4741,
                    Description="A computer account was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4742,
                    Description="A computer account was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4743,
                    Description="A computer account was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4744,
                    Description="A security-disabled local group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4745,
                    Description="A security-disabled local group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4746,
                    Description="A member was added to a security-disabled local group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4747,
                    Description="A member was removed from a security-disabled local group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4748,
                    Description="A security-disabled local group was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4749,
                    Description="A security-disabled global group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4750,
                    Description="A security-disabled global group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4751,
                    Description="A member was added to a security-disabled global group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4752,
                    Description="A member was removed from a security-disabled global group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4753,
                    Description="A security-disabled global group was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4754,
                    Description="A security-enabled universal group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4755,
                    Description="A security-enabled universal group was changed",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4756,
                    Description="A security-enabled universal group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4757,
                    Description="A security-enabled universal group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4758,
                    Description="A security-enabled universal group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4759,
                    Description="A security-disabled universal group was created.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4760,
                    Description="A security-disabled universal group was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4761,
                    Description="A member was added to a security-disabled universal group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4762,
                    Description="A member was removed from a security-disabled universal group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4763,
                    Description="A security-disabled universal group was deleted.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4764,
                    Description="A group's type was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4765,
                    Description="SID History was added to an account.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4766,
                    Description="An attempt to add SID History to an account failed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4767,
                    Description="A user account was unlocked.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4780,
                    Description="The ACL was set on accounts which are members of administrators group.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4781,
                    Description="The name of an account was changed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4782,
                    Description="The password hash an account was accessed.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4793,
                    Description="The Password Policy Checking API was called.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4794,
                    Description="An attempt was made to set the Directory Services Restore Mode administrator password.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4798,
                    Description="A user's local group membership was enumerated.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=4799,
                    Description="A security-enabled local group membership was enumerated.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=5376,
                    Description="Credential Manager credentials were backed up.",
                    Name="acc"
                },
                new QueryType()
                {
                    SecurityId=5377,
                    Description="Credential Manager credentials were restored from a backup.",
                    Name="acc"
                }
            };
        }

        /// <summary>
        /// Runs until the token is cancelled. Each pass drains the queue and then waits one second,
        /// so a record queued just after a drain waits up to about a second, while a burst is
        /// processed back to back.
        /// </summary>
        private async Task Proceed()
        {
            while (true)
            {
                // Checked before each drain. This and the inner loop condition are the only places
                // cancellation takes effect, since the delay below does not take the token.
                if(_src.IsCancellationRequested)
                {
                    break;
                }
                // Keeps draining while records remain; the dequeue below checks the count again
                // under the lock before taking one.
                while(_records.Count>0 && !_src.IsCancellationRequested)
                {
                    EventRecord rec;
                    // The lock covers only the dequeue, so watcher callbacks can keep enqueuing
                    // while TransformId works on the previous record.
                    lock (_records)
                    {
                        // Yields null instead of throwing if the queue is empty at this moment.
                        rec = _records.Count > 0 ? _records.Dequeue() : null;
                    }
                    if(rec!= null)
                    {
                        try
                        {
                            // Runs on this loop's thread, so QueryEvent handlers run here as well,
                            // one record at a time in queue order.
                            TransformId(rec);
                        }
                        catch (Exception ex)
                        {
                            // An exception from TransformId or from a QueryEvent handler is logged
                            // and the loop moves on; the record is not queued again.
                            GlobalData.logger.LogError("Subscribe event log process record ex:" + ex.Message);
                        }
                    }
                   

                }
                // Not given _src.Token, so after Stop the loop wakes when this delay ends and then
                // exits at the check at the top.
                await Task.Delay(1000);
            }

        }

        /// <summary>
        /// Maps one record to the entry that labels it and raises QueryEvent. The search runs in
        /// list order and takes the first entry whose Path equals the record's LogName and that
        /// lists the record's Id, or else the first such entry with no QueryTypes. So the order in
        /// CreateQueries decides which label a record gets, not only which XPath matched it.
        /// </summary>
        private void TransformId(EventRecord rec)
        {
            // An entry with null QueryTypes matches every record from its log, so it claims every
            // Id that no entry on the same log lists. For example, a Security record with
            // Id 4720 skips the lockout entry, which lists only 4740, and matches the
            // account-changes entry. A Security Id listed by no Security entry
            // is labelled "AD Auditing". If nothing matches, the record is dropped with
            // no notification.
            var queryEvent = _queryEvents.FirstOrDefault(y => y.Path== rec.LogName && y.QueryTypes != null && y.QueryTypes.Any(x => x.SecurityId == rec.Id))
                ?? _queryEvents.FirstOrDefault(y => y.Path== rec.LogName && y.QueryTypes == null);
            if (queryEvent != null)
            {
                // Stays null when FormatDescription throws.
                string text = null;
                try
                {
                    // If this throws, the finally still raises QueryEvent with a null
                    // LogDescription, and the exception then propagates to Proceed, which logs it.
                    text = rec.FormatDescription();
                }
                finally
                {
                    // A second lookup inside the chosen entry. An entry found through the fallback
                    // has null QueryTypes, so this is null; an entry found by Id yields its
                    // earliest item with that Id.
                    var typeQuery = queryEvent.QueryTypes == null ? null : queryEvent.QueryTypes.FirstOrDefault(y => y.SecurityId == rec.Id);
                    // ProviderName receives the entry's Path, which is the log name, not the
                    // record's provider. For example, a Security 4625 record matches only the
                    // Authorization entry by Id and yields Name "Certificate-Authorit",
                    // ProviderName "Security" and CodeDiscription "An account failed to log on."
                    QueryEvent?.Invoke(null, new EventDiscription()
                    {
                        Name = queryEvent.EventScriptName,
                        ProviderName = queryEvent.Path,
                        CodeDiscription = typeQuery == null ? null : typeQuery.Description,
                        LogDescription =  text

                    });
                }
              
            }
        }

        /// <summary>
        /// Shared by every watcher and called on the event log API's threads, not on Proceed's. It
        /// only queues the record, so the callback returns quickly.
        /// </summary>
        private void EventLogWatcher_EventRecordWritten(object sender, EventRecordWrittenEventArgs e)
        {
            // EventRecord is null when the watcher reports an error through EventException
            // instead; such notifications are dropped without logging.
            if(e.EventRecord !=null)
            {
                // Locks the same object that Proceed locks to dequeue, so callbacks from several
                // watchers and the dequeue never change the Queue at the same time.
                lock (_records)
                {
                    _records.Enqueue(e.EventRecord);
                }
            }
        
        }
    }
}
