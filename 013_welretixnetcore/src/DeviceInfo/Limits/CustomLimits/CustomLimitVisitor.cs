/*
 * Coordinates the custom monitoring limits of one device: a single SNMP limit factory made in the
 * constructor and a list of SSH limit factories, one per SSH request. Translate fills both from
 * the device's first requests, and Pause brings them in line with updated settings.
 * CreateLimitTasks starts their work in the background, and CheckReports collects finished reports
 * from the factories that are active. The ticket handler given to the constructor is attached to
 * each factory's NewTicket event. Most other methods route a service id to the matching factory
 * and return that factory's result string, or null when nothing matches.
 */
namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    using welreTix.netcore.WebAPI;
    using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
    using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::welreTix.netcore.Data;

    /// <summary>
    /// In this class we visit over claret limit and set the values
    /// and in this we create overall tasks for observing claret limits
    /// </summary>
    internal class CustomLimitVisitor
    {
        /// <summary>
        /// Device id from the constructor; the SNMP factory is created with the same id.
        /// </summary>
        internal Guid Id { get; set; }
        /// <summary>
        /// Assigned only in the constructor, and shared by every SNMP request of this device.
        /// </summary>
        private SnmpCustomLimitFactory snmplimit;
        /// <summary>
        /// Holds one factory per SSH request; Translate and Pause append to it, and only
        /// RemoveService takes entries out.
        /// </summary>
        private List<SshCustomLimitFactory> sshlimit = new List<SshCustomLimitFactory>();

        /// <summary>
        /// Kept so that SSH factories created later can be subscribed to the same handler, and so
        /// existing factories can be detached and reattached around Stop.
        /// </summary>
        private EventHandler<CreateDeviceTicketDto> _addTicket;

        /// <summary>
        /// Translate sets it to true; Pause sets it to false when the device has no requests at
        /// all, or when both SNMP and SSH requests are missing.
        /// </summary>
        public bool Founded { get; set; }

        /// <summary>
        /// Address the factories currently use; Pause compares the new settings against it to
        /// decide whether to re-link them.
        /// </summary>
        public string DeviceLink;

        public CustomLimitVisitor(Guid deviceId, string link, EventHandler<welreTix.netcore.WebAPI.CreateDeviceTicketDto>? addTiket)
        {
            Id = deviceId;
            snmplimit = new SnmpCustomLimitFactory(deviceId, link);
            // A null handler is accepted, and subscribing null to an event adds no subscriber.
            snmplimit.NewTicket += addTiket;
            _addTicket = addTiket;
            DeviceLink = link;
        }

        /// <summary>
        /// Remove all old snmp and ssh limits
        /// </summary>
        internal async Task RemoveOld()
        {
            if (snmplimit != null)
                await snmplimit.RemoveBags();
            // SSH bags are removed one after another, each awaited before the next starts.
            if (sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    await sshlimit[i].RemoveBag();
                }
            }
        }

        internal async Task SetSsnmpVersion(VersionCode? code, List<SnmpUserData>? users)
        {
            if (snmplimit != null)
            {
                // For V1 or V2 only the stored version changes; a null code or V3 instead passes
                // the SNMPv3 user list, when given, to the factory.
                if (code != null && code != VersionCode.V3)
                {
                    if (snmplimit.Version != code)
                        snmplimit.Version = code;
                }
                else if (users != null)
                    await snmplimit.InsertNewUser(users);

            }
        }

        internal bool IsSnmpFactory()
        {
            return snmplimit != null;
        }

        internal bool IsshFactory()
        {
            // True only when at least one SSH factory exists, so an empty list counts as having no
            // SSH factory.
            return sshlimit != null && sshlimit.Count > 0;
        }


        /// <summary>
        /// Insert the new snmpUser
        /// </summary>
        /// <param name="users">users</param>
        internal void InsertSnmpUsers(List<SnmpUserData> users)
        {
            // Started in the background and not awaited, so the caller returns before the users
            // are inserted and never sees an exception from InsertNewUser.
            Task.Factory.StartNew(async () => await snmplimit.InsertNewUser(users));
        }

        /// <summary>
        /// Insert the new sshUser
        /// </summary>
        /// <param name="sshId">the id ofr service</param>
        /// <param name="userData">the users</param>
        internal async Task InsertSshUsers(Guid sshId, List<UserData> userData)
        {
            for (int i = 0; i < sshlimit.Count; i++)
            {
                // Only the first factory whose SSHId matches receives the users; break stops the
                // search there.
                if (sshlimit[i].SSHId == sshId)
                {
                    await sshlimit[i].AddUsers(userData);
                    break;
                }
            }
        }

        /// <summary>
        /// Create the reports based uppon device requestSetting
        /// </summary>
        /// <param name="snmps">snmps all custom settins</param>
        /// <param name="sshs">sshs all custom settings</param>
        /// <param name="version">version for snmps</param>
        internal async Task Translate(List<SNMPLimitBase> snmps, List<SSHLimitBase> sshs,VersionCode? version)
        {
            // Set to true even when both lists are null or empty.
            Founded = true;
            if (snmps != null && snmps.Count > 0) {
                for (int i = 0; i < snmps.Count; i++)
                {
                    // SNMP limits are added one at a time to the single shared factory, each call
                    // awaited before the next.
                    await snmplimit.AddSnmp(snmps[i], version);
                }
            }

            if (sshs != null && sshs.Count > 0)
            {
                for (int i = 0; i < sshs.Count; i++)
                {
                    
                    // Each SSH request gets its own factory, which is subscribed to the ticket
                    // handler before StartToConnect and is added to the list without awaiting the
                    // connection.
                    var factory = new SshCustomLimitFactory();
                    factory.NewTicket += _addTicket;
                    factory.StartToConnect(sshs[i]);
                    sshlimit.Add(factory);
                }
            }
        }

        /// <summary>
        /// A method that tries to resupply some of the internal settings
        /// and if they don't match it reconnects
        /// </summary>
        /// <param name="devices">the new reportDetails</param>
        internal async Task Pause(welreTix.netcore.Data.DeviceToPing devices)
        {
            // On an address change the SNMP factory is re-linked. Each SSH factory is detached
            // from the handler, stopped with false, given the new link, then subscribed again.
            if (devices.DeviceLink != DeviceLink)
            {
                await snmplimit.ChangeLink(devices.DeviceLink);
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    sshlimit[i].NewTicket -= _addTicket;
                    await sshlimit[i].Stop(false);
                    sshlimit[i].DeviceLink = devices.DeviceLink;
                    sshlimit[i].NewTicket += _addTicket;
                }
                DeviceLink = devices.DeviceLink;
            }

            if (devices.Requests != null)
            {
                // Counts the protocols with no requests: one for a null SNMP list and one for a
                // null or empty SSH list. When it reaches 2, Founded becomes false.
                int agent = 0;
                if (devices.Requests.Snmps == null)
                {
                    // The handler is removed and re-added around starting Stop; Stop itself runs
                    // in the background and may still be running after the handler is back.
                    snmplimit.NewTicket -= _addTicket;
                    Task.Factory.StartNew(async () => await snmplimit.Stop());
                    ++agent;
                    snmplimit.NewTicket += _addTicket;
                }
                else
                {
                    for (int i = 0; i < devices.Requests.Snmps.Count; i++)
                    {
                        var snmp = devices.Requests.Snmps[i];
                        // The request is copied into a local inside the loop, so each background
                        // task adds its own entry rather than reading the shared index i later.
                        Task.Factory.StartNew(async () => await snmplimit.AddSnmp(snmp, devices.GetCode()));
                    }
                }

                // SNMP is counted as missing only when its list is null, while SSH is counted as
                // missing when its list is null or empty.
                if (devices.Requests.Sshs == null || devices.Requests.Sshs.Count == 0)
                {
                    if (sshlimit.Count == 0)
                    {
                        ++agent;
                    }
                    else
                    {
                        for (int i = 0; i < sshlimit.Count; i++)
                        {
                            var limit = sshlimit[i];
                            // Stopped SSH factories lose their ticket subscription but stay in
                            // sshlimit; each Stop(true) runs in the background.
                            limit.NewTicket -= _addTicket;
                            Task.Factory.StartNew(async () => await limit.Stop(true));
                        }
                        ++agent;
                    }
                }
                else
                {
                    for (int i = 0; i < devices.Requests.Sshs.Count; i++)
                    {
                        // For each requested SSH entry, every factory with the same SSHId is
                        // updated: the same user only gets the new commands, while a different
                        // user causes a background Restart. If no factory matched, a new one is
                        // created and added.
                        bool was = false;
                        for (int c = 0; c < sshlimit.Count; c++)
                        {
                            if (sshlimit[c].SSHId == devices.Requests.Sshs[i].Id)
                            {
                                if (sshlimit[c].IsSameUser(devices.Requests.Sshs[i].UserData))
                                {
                                    sshlimit[c].AddCommands(devices.Requests.Sshs[i].CommandBase);
                                }
                                else
                                {
                                    // Locals capture this iteration's factory and request for the
                                    // background Restart.
                                    var limit = sshlimit[c];
                                    var ssh = devices.Requests.Sshs[i];
                                    Task.Factory.StartNew(async () => await limit.Restart(ssh.UserData, ssh.CommandBase));
                                }
                                was = true;
                            }
                        }

                        if (!was)
                        {
                            var factory = new SshCustomLimitFactory();
                            factory.NewTicket += _addTicket;
                            factory.StartToConnect(devices.Requests.Sshs[i]);
                            sshlimit.Add(factory);
                        }
                    }
                }
                // Example: null Snmps and empty Sshs give agent 2, so Founded turns false; Snmps
                // present with empty Sshs give 1, so Founded keeps its value.
                if (agent == 2)
                    Founded = false;
            }
            else
            {
                // With no requests at all, every factory is stopped in the background; here the
                // handlers stay subscribed and the factories stay in the list.
                Founded = false;
                Task.Factory.StartNew(async () => await snmplimit.Stop());
                foreach (var item in sshlimit)
                {
                    // The foreach variable is a fresh variable for each iteration, so each task
                    // stops its own factory.
                    Task.Factory.StartNew(async () => await item.Stop(true));
                }
            }
        }

        /// <summary>
        /// Check if there are new reports ready in claret limits
        /// </summary>
        /// <returns>the new list of all claret reports or null</returns>
        internal async Task<List<ReportDto>?> CheckReports(CancellationToken token)
        {
            List<ReportDto> res = new List<ReportDto>();
            List<Task<List<ReportDto>?>> reports = new List<Task<List<ReportDto>?>>();
            // Only a working SNMP factory, and SSH factories whose report is ready, are asked;
            // their report tasks run side by side.
            if (snmplimit.IsAtWork)
                reports.Add(snmplimit.GetReports());
            for (int i = 0; i < sshlimit.Count; i++)
            {
                if (sshlimit[i].IsReportReady())
                    reports.Add(sshlimit[i].AddReportTask());
            }
            if (reports.Count > 0)
            {
                try
                {
                    // Blocks the calling thread for at most 30 seconds; the token is not passed.
                    // An AggregateException from a faulted task is swallowed, so the results of
                    // the other tasks are still collected.
                    Task.WaitAll(reports.ToArray(), new TimeSpan(0, 0, 30));
                }
                catch (AggregateException)
                {
                }
                foreach (var report in reports)
                {
                    // Faulted, cancelled and still-running tasks are skipped, so a factory slower
                    // than 30 seconds adds nothing this round.
                    if (report.Status != TaskStatus.RanToCompletion)
                    {
                        continue;
                    }

                    if (report.Result != null && report.Result.Count > 0)
                        res.AddRange(report.Result);
                }
                // An empty list means factories were asked but none returned anything; null means
                // no factory was asked.
                return res;
            }
            return null;
        }

        /// <summary>
        /// cleat all custom limits
        /// </summary>
        internal void Clear()
        {
            snmplimit.Clear();
            for (int i = 0; i < sshlimit.Count; i++)
            {
                sshlimit[i].Clear();
            }
        }

        /// <summary>
        /// Return currnet settings for warning limits
        /// </summary>
        /// <returns></returns>
        internal List<WarnLimitBase> GetWarnLimits()
        {
            var res = new List<WarnLimitBase>();
            // SNMP warn limits are added only when the factory has limits, while every SSH factory
            // is asked without a condition.
            if (snmplimit.HasLimits)
            {
                var result = snmplimit.AddWarnLimits();
                if (result.Count > 0)
                {
                    res.AddRange(result);
                }
            }

            for (int i = 0; i < sshlimit.Count; i++)
            {
                var result = sshlimit[i].AddWarnLimits();
                if (result.Count > 0)
                {
                    res.AddRange(result);
                }
            }

            return res;
        }

        /// <summary>
        /// Remove all custom limits
        /// </summary>
        internal void ClearLimits()
        {
            snmplimit.ClearLimit();
            for (int i = 0; i < sshlimit.Count; i++)
            {
                sshlimit[i].ClearLimit();
            }
        }

        /// <summary>
        /// Create all custom limit task
        /// </summary>
        internal void CreateLimitTasks()
        {
            // SNMP CreateLimit is started on every call, while an SSH factory is skipped when
            // IsBusy; none of the tasks is awaited.
            Task.Factory.StartNew(async () => await snmplimit.CreateLimit());
            for (int i = 0; i < sshlimit.Count; i++)
            {
                var limit = sshlimit[i];
                if (!limit.IsBusy)
                    Task.Factory.StartNew(async () => await limit.CreateLimit());
            }
        }

        /// <summary>
        /// Set the warning limit data for ssnmp
        /// </summary>
        /// <param name="serviceId">id</param>
        /// <param name="res">data</param>
        internal void SetWarnLimits(Guid serviceId, WarnLimitListDto res)
        {
            if (snmplimit != null)
            {
                snmplimit.SetNewWarnLimit(serviceId, res);
            }
        }

        /// <summary>
        /// set the warning limit for ssh
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="res"></param>
        internal void SetWarnLimitForSsh(Guid serviceId, WarnLimitListDto res)
        {
            if (sshlimit != null && sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    // Every SSH factory with a matching SSHId receives the warn limits, not just
                    // the first one.
                    if (sshlimit[i].SSHId == serviceId)
                    {
                        sshlimit[i].SetWarn(res);
                    }
                }
            }
        }


        internal void RemovePlan(Guid serviceId)
        {
            if (snmplimit != null)
            {
                snmplimit.RemovePlan(serviceId);
            }
        }

        internal void RemoveSSHPlan(Guid serviceId)
        {
            if (sshlimit != null && sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    if (sshlimit[i].SSHId == serviceId)
                    {
                        // As with warn limits, every factory whose SSHId matches has its plan
                        // removed.
                        sshlimit[i].RemovePlan();
                    }
                }
            }
        }

        internal void ChangePlan(Guid serviceId, TimeModel res)
        {
            if (snmplimit != null)
            {
                snmplimit.ChangePlan(serviceId, res);
            }
        }

        internal void ChangeSshPlan(Guid serviceId, TimeModel res)
        {
            if (sshlimit != null && sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    if (sshlimit[i].SSHId == serviceId)
                    {
                        // Every factory whose SSHId matches gets the new plan.
                        sshlimit[i].ChangePlan(res);
                    }
                }
            }
        }

        internal async Task<string?> RemoveSshUser(Guid serviceId, Guid userId)
        {
            if (sshlimit != null && sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    // Matches on ServiceId rather than SSHId, and returns the result of the first
                    // match.
                    if (sshlimit[i].ServiceId == serviceId)
                    {
                        return await sshlimit[i].RemoveUser(userId);
                    }
                }
            }
            return null;
        }

        internal async Task<string?> RemoveUser(Guid serviceId, Guid userId)
        {
            // Only acts when the id equals the SNMP factory's Id; any other id returns null.
            if (snmplimit != null && snmplimit.Id == serviceId)
            {
                return await snmplimit.RemoveUser(userId);
            }
            return null;
        }

        /// <summary>
        /// In this method we change some user setting in servicesettings
        /// </summary>
        /// <param name="userId">id of user</param>
        /// <param name="services">user account</param>
        internal async Task<string?> ChangeUserSettings(Guid userId, welreTix.netcore.Data.Vault.UserServices services)
        {
            if (services.Arts != null)
            {
                for (int i = 0; i < services.Arts.Count; i++)
                {
                    // The first SNMP entry returns at once when the factory exists, so later Arts
                    // entries are not looked at. Ssh entries update the matching SSH factory, and
                    // the loop goes on to end with null.
                    switch (services.Arts[i].ArtOfProgrammingType)
                    {
                        case welreTix.netcore.Enum.ArtOfProgrammingType.SNMPV1:
                            {
                                if (snmplimit != null)
                                    return await snmplimit.ChangeUser(userId, services, VersionCode.V1);
                            }; break;
                        case welreTix.netcore.Enum.ArtOfProgrammingType.SNMPV2:
                            {
                                if (snmplimit != null)
                                    return await snmplimit.ChangeUser(userId, services, VersionCode.V2);
                            }; break;
                        case welreTix.netcore.Enum.ArtOfProgrammingType.SNMPV3:
                            {
                                if (snmplimit != null)
                                    return await snmplimit.ChangeUser(userId, services, VersionCode.V3);
                            }; break;
                        case welreTix.netcore.Enum.ArtOfProgrammingType.Ssh:
                            {
                                InsertService(services.Arts[i].ServiceId, services);
                            }; break;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Insert service to the claret channel
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="services"></param>
        private void InsertService(Guid serviceId, welreTix.netcore.Data.Vault.UserServices services)
        {
            if (sshlimit != null && sshlimit.Count > 0)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    // Only the first factory with this ServiceId is changed.
                    if (sshlimit[i].ServiceId == serviceId)
                    {
                        sshlimit[i].ChangeUser(services);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Remove the service
        /// </summary>
        /// <param name="sId"></param>
        /// <param name="serviceId"></param>
        /// <param name="art"></param>
        /// <returns></returns>
        internal bool RemoveService(Guid sId, Guid serviceId, welreTix.netcore.Enum.ArtOfProgrammingType art)
        {
            // For Ssh the factory must match both SSHId and ServiceId; for SNMP the SNMP factory
            // removes the service by sId.
            if (art == welreTix.netcore.Enum.ArtOfProgrammingType.Ssh)
            {
                for (int i = 0; i < sshlimit.Count; i++)
                {
                    if (sshlimit[i].SSHId == sId && sshlimit[i].ServiceId == serviceId)
                    {
                        // The factory is flagged Blocked, then dropped from the list; the method
                        // returns right after RemoveAt, so the index shift does not affect the
                        // loop.
                        sshlimit[i].Blocked = true;
                        sshlimit.RemoveAt(i);
                        // True only when the SNMP factory's Count() is true and SSH factories
                        // remain; removing the only SSH factory therefore returns false.
                        return snmplimit.Count() && sshlimit.Count != 0;
                    }
                }

            }
            else if (art == welreTix.netcore.Enum.ArtOfProgrammingType.SNMP && snmplimit != null)
            {
                return snmplimit.RemoveService(sId) && sshlimit.Count != 0;
            }
            // Also reached when no SSH factory matched, or when art is neither Ssh nor SNMP.
            return snmplimit.Count() && sshlimit.Count != 0;
        }



        /// <summary>
        /// Change snmp warn limit
        /// </summary>
        /// <param name="sId"></param>
        /// <param name="limit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal async Task<string> ChangeSnmpServiceSetting(Guid sId, SnmpDataWithWarnlimit limit, bool? value)
        {
            if (snmplimit != null)
            {
                return await snmplimit.ChangeSnmpServiceSetting(sId, limit, value);
            }
            return null;
        }

        /// <summary>
        /// Change ssh warn limit
        /// </summary>
        /// <param name="sId"></param>
        /// <param name="serviceId"></param>
        /// <param name="limit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal async Task<string> ChangeSshServiceSetting(Guid sId, Guid serviceId, SSHDataLimit limit, bool value)
        {
            for (int i = 0; i < sshlimit.Count; i++)
            {
                if (sshlimit[i].SSHId == sId && sshlimit[i].ServiceId == serviceId)
                {
                    return await sshlimit[i].ChangeServiceSettings(limit, value);
                }
            }
            return null;
        }

        /// <summary>
        /// change user
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        internal async Task<string> ChangeUser(Guid serviceId)
        {
            for (int i = 0; i < sshlimit.Count; i++)
            {
                // SSH factories are searched by ServiceId first; if none matches, the id goes to
                // the SNMP factory.
                if (serviceId == sshlimit[i].ServiceId)
                {
                    return await sshlimit[i].ChangeUser();
                }
            }
            return await snmplimit.ChangeUser(serviceId);
        }


        /// <summary>
        /// Try to Tr=Start thr connection
        /// </summary>
        /// <param name="repmodel"></param>
        /// <returns></returns>
        internal Task<string?> TryInit(DeviceToPing repmodel)
        {
            _ = repmodel.Type;
            return null;
        }

        /// <summary>
        /// Check the settings
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="isNew"></param>
        /// <returns></returns>
        internal async Task<string?> CheckSettings(DeviceToPing settings, bool isNew = true)
        {
            string res;
            // For existing settings, commands go to the SSH factories with a matching ServiceId,
            // and the exception messages are joined; any message returns at once. Otherwise a
            // separate factory tries to connect each SSH request, and the joined errors are
            // returned, empty on success.
            if (!isNew)
            {
                // SSH requests take precedence: when any exist, the SNMP requests are not checked.
                // A null Requests, Sshs or Snmps throws here.
                if (settings.Requests.Sshs.Count > 0)
                {
                    string result = "";
                    for (int i = 0; i < settings.Requests.Sshs.Count; i++)
                    {
                        for (int c = 0; c < sshlimit.Count; c++)
                        {
                            if (sshlimit[c].ServiceId == settings.Requests.Sshs[i].Id)
                            {
                                try
                                {
                                    sshlimit[c].AddCommand(settings.Requests.Sshs[i]);
                                }
                                catch (Exception ex)
                                {
                                    result += ex.Message;
                                }
                            }
                        }
                    }
                    if (result != "")
                        return result;
                    SshCustomLimitFactory fact = new SshCustomLimitFactory();
                    for (int i = 0; i < settings.Requests.Sshs.Count; i++)
                    {
                        try
                        {
                            fact.StartToConnect(settings.Requests.Sshs[i]);
                        }
                        catch(Exception ex)
                        {
                            result += ex.Message;
                        }
                    }
                    return result;
                }
                else if (settings.Requests.Snmps.Count > 0)
                {
                    res = await snmplimit.CheckSnmp(settings.Requests.Snmps);
                    // A null result from CheckSnmp is taken as a pass, so each SNMP request is
                    // added with no version, and the messages from failed adds are joined.
                    if (res == null)
                    {
                        res = "";
                        for (int i = 0; i < settings.Requests.Snmps.Count; i++)
                        {
                            try
                            {
                                await snmplimit.AddSnmp(settings.Requests.Snmps[i], null);
                            }
                            catch(Exception ex)
                            {
                                res += ex.Message;
                            }
                        }
                    }
                    return res;
                }
                else
                    return null;
            }
            else
            {
                // For new settings, a separate SSH factory only tries adding each request's users;
                // the factory is never added to sshlimit.
                if (settings.Requests.Sshs.Count > 0)
                {
                    var factory = new SshCustomLimitFactory();
                    res = "";
                    for (int i = 0; i < settings.Requests.Sshs.Count; i++)
                    {
                        try
                        {
                            await factory.AddUsers(settings.Requests.Sshs[i].UserData);
                        }
                        catch (Exception ex)
                        {
                            res += ex.Message;
                        }
                    }
                    return res;
                }
                else if (settings.Requests.Snmps.Count > 0)
                {
                    return await snmplimit.CheckSnmp(settings.Requests.Snmps);
                }
                else
                    return null;
            }
        }

        internal async Task<string?> TryToChange(Guid serviceId, string link)
        {
            // SSH factories are matched first by ServiceId, then the SNMP factory by its Id.
            for (int i = 0; i < sshlimit.Count; i++)
            {
                if (sshlimit[i].ServiceId == serviceId)
                {
                    return await sshlimit[i].ChangeUrl(link);
                }
            }
            if (snmplimit.Id == serviceId)
            {
                return await snmplimit.ChangeLink(link);
            }
            return null;
        }
    }
}
