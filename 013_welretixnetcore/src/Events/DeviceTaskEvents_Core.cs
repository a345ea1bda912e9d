using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.Files;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal;
using welreTix.netcore.Enum;
using welreTix.netcore.Instance;
using welreTix.netcore.Instance.Hubs.DataConnectors;
using welreTix.netcore.Listener;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.Controller.Recognizer.ServiceRecognizer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Events
{
    public class DeviceTaskEvents_Core : IDeviceTaskEvents_Core
    {
        private bool _firstTime = true;
        internal bool deviceTaskEvents_Core_Running = false;
        private KeyValuePair<string, string> thisUrl;

        private readonly ILogger<DeviceTaskEvents_Core> _logger;

        public DeviceTaskEvents_Core(ILogger<DeviceTaskEvents_Core> logger)
        {
            _logger = logger;
        }

        public int FastTimerCounter { get; set; }

        public DateTimeOffset? LastLookup { get; set; }

        public async Task CheckForDeviceEvents()
        {
            bool changeTimespan = false;
            if (deviceTaskEvents_Core_Running)
            {
                return;
            }
            deviceTaskEvents_Core_Running = true;
            if (LastLookup == null)
            {
                LastLookup = LoadLastLookUp();
            }

            _logger.LogDebug("CheckForDeviceEvents: Lastlookup" + LastLookup.Value.ToString() + " _firstTime:" + _firstTime.ToString());

            List<TaskQueueElement> actualEvents;

            #region initTaskLookup

            /* Init security events */
            if (_firstTime && GlobalData.ReceiverFlag != HubInitState.None)
            {
                GlobalData.EventTaskDelay = 1000;
                var x = await GlobalData.Connection.GetDeviceEvents(LastLookup.Value);
                x ??= new List<TaskEventDto>();
                actualEvents = x.Select(y => new TaskQueueElement()
                {
                    DeviceID = GlobalData.DeviceId,
                    Event = y
                }).ToList();
                GlobalData.Hub.Activate();
                await GlobalData.Hub.Start(false);
                _firstTime = false;
                _logger.LogInformation("CheckForDeviceEvents: First Init");
            }
            /* Init security events */

            /* Recurring security events */
            else if (GlobalData.ReceiverFlag != HubInitState.None && GlobalData.ReceiverFlag != HubInitState.WithDeployment)
            {
                if (GlobalData.Reconnected[0])
                {
                    GlobalData.Reconnected[0] = false;
                    var y = await GlobalData.Connection.GetDeviceEvents(LastLookup.Value);
                    y ??= new List<TaskEventDto>();

                    if (y.Count > 0)
                    {
                        List<TaskQueueElement> events = GetTasks();

                        actualEvents = y.Select(m => new TaskQueueElement()
                        {
                            DeviceID = GlobalData.DeviceId,
                            Event = m
                        }).ToList();

                        if (events.Count > 0)
                        {
                            /* Check dub events */
                            y.Where(m => events.All(t => t.Event.TaskEventId != m.TaskEventId)).ToList();
                            actualEvents = events;
                        }
                    }
                    else
                        actualEvents = GetTasks();
                }
                else
                    actualEvents = GetTasks();
            }
            /* Recurring security events */

            /* Manual timed security events */
            else
            {
                var tmp = await GlobalData.Connection.GetDeviceEvents(LastLookup.Value);
                if (tmp != null && tmp.Count > 0)
                {
                    actualEvents = tmp.Select(y => new TaskQueueElement()
                    {
                        DeviceID = GlobalData.DeviceId,
                        Event = y
                    }).ToList();
                }
                else
                    actualEvents = new List<TaskQueueElement>();

                if (GlobalData.EventTaskDelay == 5000)
                {
                    FastTimerCounter++;
                    if (FastTimerCounter >= 120)
                    {
                        GlobalData.EventTaskDelay = 30000;
                        FastTimerCounter = 0;
                    }
                }
            }
            
            /* Manual timed security events*/
            #endregion

            if (actualEvents != null && actualEvents.Count > 0)
            {
                var newLastLookup = actualEvents.Max(x => x.Event.Creationdate);
                LastLookup = newLastLookup.AddMilliseconds(300);
                SaveLastLookUp(newLastLookup.AddMilliseconds(300));

                #region Task handling

                foreach (TaskQueueElement iTask in actualEvents)
                {
                    TaskEventDto eventitem = iTask.Event;
                    try
                    {
                        DeviceTaskEventSubType eventType =
                            (DeviceTaskEventSubType)eventitem.TaskEventSubType;

                        if (GlobalData.Tasks.Contains(eventType))
                        {
                            _ = TcpMethods.SendEvent(eventitem);
                        }
                        _logger.LogInformation("CheckForDeviceEvents: " + eventType.ToString());

                        TaskEventCreationModel creationModel = new()
                        {
                            RefTaskId = eventitem.RefTaskId,
                            UserId = Guid.Empty,
                            TaskEventType = eventitem.TaskEventType,
                            EventReferenceId = GlobalData.DeviceId
                        };

                        var addDeviceTask = false;

                        switch (eventType)
                        {
                            case DeviceTaskEventSubType.RequestRemoteServicesAccess:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 5000;
                                    }        
                                    
                                    break;
                                }


                            case DeviceTaskEventSubType.RequestRemoteServicesAccessCanceled:
                                {
                                    bool? x = GlobalData.RemoteBaseDeviceStarted;
                                    if (x is null)
                                    {
                                        GlobalData.RemoteBaseDeviceStarted = false;
                                    }
                                    if (GlobalData.RemoteController != null)
                                    {
                                        GlobalData.RemoteController.StopProcess();
                                        GlobalData.RemoteController.StopDevice();
                                        GlobalData.RemoteController.IsFree = true;
                                        GlobalData.RemoteController = null;
                                    }

                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.RequestRemoteAccess:
                                    {
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 5000;
                                        }

                                        if (GlobalData.File != null ||
                                            (GlobalData.RemoteController != null &&
                                             !GlobalData.RemoteController.IsFree))
                                        {
                                            creationModel.SubExtentionText =
                                                "USER#" + GlobalData.RemoteController.CurrentUser;
                                            creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;

                                            if (changeTimespan)
                                            {
                                                GlobalData.EventTaskDelay = 30000;
                                            }
                                        }
                                        else
                                        {
                                            creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessStarted;
                                        }

                                        addDeviceTask = true;

                                        break;
                                    }
                            case DeviceTaskEventSubType.RequestFiletransferAccess:
                                    {
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 30000;
                                        }

                                        if (GlobalData.File != null || (GlobalData.RemoteController != null && !GlobalData.RemoteController.IsFree))
                                        {
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestFiletransferAccessCanceled;
                                        }

                                        addDeviceTask = true;

                                        break;
                                    }

                            case DeviceTaskEventSubType.RequestRestart:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }
                                    if (DeviceReboot())
                                    {
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestRestartStarted;
                                        addDeviceTask = true;
                                    }
                                    break;
                                }
                            case DeviceTaskEventSubType.RequestShutdown:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }
                                    if (DeviceShutDown())
                                    {
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestShutdownStarted;
                                        addDeviceTask = true;
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.RemoteStarted:
                                    {
                                        string url = GetUrlFromRemote(eventitem.SubExtentionText);

                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 30000;
                                        }

                                        if (GlobalData.RemoteController == null)
                                        {
                                            GlobalData.RemoteController = new RemoteController();
                                        }

                                        if (GlobalData.File == null && GlobalData.RemoteController.IsFree)
                                        {
                                            GlobalData.RemoteController.SetFrom(eventitem);

                                            if (await GlobalData.RemoteController.RemoteControllerInitialize(SessionsEnum.NtAdmin, GlobalData.DeviceId,
                                                eventitem.RefTaskId, eventitem.UserId, false, false, null, null, false, null, null,
                                                url))
                                            {
                                                GlobalData.RemoteController.CurrentUser = eventitem.UserName;
                                                await GlobalData.Connection.UpdateDeviceRemoteUser(eventitem.UserName);
                                            }
                                            else
                                            {
                                                creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;
                                                addDeviceTask = true;
                                            }


                                        }
                                        else if (GlobalData.RemoteController._ticketId != eventitem.RefTaskId)
                                        {
                                            creationModel.SubExtentionText =
                                                "USER#" + GlobalData.RemoteController?.CurrentUser;
                                            creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;
                                            addDeviceTask = true;
                                        }
                                        break;
                                    }


                            case DeviceTaskEventSubType.RequestKVMRemoteAccess:
                                {
                                    thisUrl = await Utils.GetConnectionsString(Guid.Parse(eventitem.SubExtentionText));
                                    _logger.LogInformation($"RequestKVMRemoteAccess DEBUGLOG: key: {thisUrl.Key} value: {thisUrl.Value}");

                                    if (thisUrl.Key != "" && GlobalData.File == null && (GlobalData.RemoteController == null || GlobalData.RemoteController.IsFree))
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RemoteKVMStarted;
                                    else
                                    {
                                        if (thisUrl.Value != null)
                                        {
                                            creationModel.SubExtentionText = thisUrl.Value;
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RemoteKVMStopped;
                                        }
                                        else
                                        {
                                            if (GlobalData.RemoteController == null || GlobalData.RemoteController.IsFree)
                                                creationModel.SubExtentionText = "Ips blocked";
                                            else
                                                creationModel.SubExtentionText = "USER#" + GlobalData.RemoteController.CurrentUser;

                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RemoteKVMStopped;
                                        }
                                    }
                                    addDeviceTask = true;
                                    break;
                                }
                            case DeviceTaskEventSubType.RemoteKVMStarted:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    if (GlobalData.RemoteController == null)
                                    {
                                        GlobalData.RemoteController = new RemoteController();
                                    }

                                    if (GlobalData.File is null && GlobalData.RemoteController.IsFree)
                                    {
                                        if (Guid.TryParse(eventitem.SubExtentionText, out Guid target))
                                        {
                                            IntelvProDeviceConfigurationInfoDto x = await GlobalData.Connection.GetIntelvProDeviceConfigurationInfoForGateWay(Guid.Parse(eventitem.SubExtentionText));
                                            if (x is not null)
                                            {
                                                Version ver = null;
                                                _logger.LogInformation($"intelCHIPSETINFO: {x.ChipsetInfo}");
                                                if (!string.IsNullOrEmpty(x.ChipsetInfo))
                                                {
                                                    var tmp = x.ChipsetInfo.Split('-', StringSplitOptions.TrimEntries);
                                                    _logger.LogInformation($"ChipsetInfo: {x.ChipsetInfo} {tmp[0]} {tmp[1]}");
                                                    if (tmp != null && tmp.Length == 2)
                                                    {
                                                        ver = new Version(tmp[1]);
                                                        _logger.LogInformation($"AMT MAJORVERSION: {ver.Major}");
                                                    }
                                                }

                                                try
                                                {
                                                    string cred = Convert.ToBase64String(x.Credentials);

                                                    if (ver is not null && ver.Major < 13)
                                                    {
                                                        string tmpEncripted = Utils.Encrypt("<AMT_DEFAULT_PASSWORD>", "AgentDeviceKey");
                                                        _logger.LogInformation("RemoteKVMStarted : encryptedString created");

                                                        cred = tmpEncripted;
                                                    }
                                                    _logger.LogInformation("RemoteKVMStarted base64 cred string prepared");
                                                    string username = "admin";
                                                    if (x.NewConfigurationMethod != null)
                                                    {
                                                        if (x.NewConfigurationMethod == false)
                                                            username = "deviceadmin";
                                                    }
                                                    
                                                    GlobalData.RemoteController.SetFrom(eventitem);
                                                    if (await GlobalData.RemoteController
                                                                .RemoteControllerInitialize(SessionsEnum.GateWayBackgroundForBasicDevice, GlobalData.DeviceId,
                                                                                            eventitem.RefTaskId, eventitem.UserId, false, false, cred, thisUrl.Key,
                                                                                            false, username, ver, null))
                                                    {
                                                        GlobalData.RemoteController.CurrentUser = eventitem.UserName;

                                                        await GlobalData.Connection.UpdateDeviceRemoteUser(eventitem.UserName);
                                                    }
                                                    else
                                                    {
                                                        creationModel.TaskEventSubType =
                                                            (byte)DeviceTaskEventSubType.RemoteKVMStopped;
                                                        addDeviceTask = true;
                                                    }
                                                }
                                                catch(Exception ex)
                                                {
                                                    _logger.LogError($"START KVM: " + ex);
                                                }
                                            }
                                            else
                                            {
                                                creationModel.TaskEventSubType =
                                                    (byte)DeviceTaskEventSubType.RemoteKVMStopped;
                                                addDeviceTask = true;
                                            }

                                        }
                                        else
                                        {
                                            _logger.LogInformation("RemoteKVMStarted no targedDeviceId" + eventitem.SubExtentionText);
                                        }

                                    }
                                    else if (GlobalData.RemoteController._ticketId != eventitem.RefTaskId)
                                    {
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RemoteKVMStopped;
                                        addDeviceTask = true;
                                    }
                                    break;
                                }

                            case DeviceTaskEventSubType.RemoteKVMStopped:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    if (GlobalData.RemoteController != null)
                                    {
                                        await Task.Run(() =>
                                        {
                                            GlobalData.RemoteController.Stop();
                                            GlobalData.RemoteController.KillProcess(false);
                                            GlobalData.RemoteController = null;
                                            if (changeTimespan)
                                            {
                                                GlobalData.EventTaskDelay = 1000;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 1000;
                                        }
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.RemoteStopped:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    if (GlobalData.RemoteController != null)
                                    {
                                        await Task.Run(() =>
                                        {
                                            GlobalData.RemoteController.Stop();
                                            GlobalData.RemoteController.KillProcess(GlobalData.RemoteController.HasUser());
                                            GlobalData.RemoteController = null;
                                            if (changeTimespan)
                                            {
                                                GlobalData.EventTaskDelay = 1000;
                                            }
                                        });
                                    }
                                    else
                                    {
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 1000;
                                        }
                                    }

                                    if (GlobalData.BackgroundSession != null)
                                    {
                                        await GlobalData.BackgroundSession.StopAsync(false);
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 1000;
                                        }
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.FiletransferStarted:
                                {
                                    if (GlobalData.File is null)
                                    {
                                        addDeviceTask = true;
                                    }
                                    break;
                                }

                            case DeviceTaskEventSubType.FiletransfareStopped:
                                {
                                    if (GlobalData.File is not null)
                                    {
                                        string file = null;
                                        if (!string.IsNullOrEmpty(file))
                                        {
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.FileTransferCanceled;
                                            creationModel.SubExtentionText = file;
                                        }
                                        else
                                        {
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.FileTransferFinished;
                                        }
                                    }
                                    else
                                    {
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.FileTransferCanceled;
                                    }

                                    addDeviceTask = true;
                                    break;
                                }

                            #region BackgroundSession-Events

                            case DeviceTaskEventSubType.BackgroundSessionStarted:
                                {
                                    if (eventitem.SubExtentionText == null || !Guid.TryParse(eventitem.SubExtentionText, out Guid _thisSessionId) || _thisSessionId == Guid.Empty || GlobalData.RemoteController != null)
                                    {
                                        /* Starting background session should not be done if any remote session is alive */
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.BackgroundSessionStopped;
                                        addDeviceTask = true;
                                    }
                                    else
                                    {
                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 30000;
                                        }

                                        GlobalData.RemoteController = new RemoteController();

                                        if (GlobalData.CurrentOS != OSType.Windows && GlobalData.CurrentOS != OSType.Linux)
                                        {
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.BackgroundSessionStopped;
                                            addDeviceTask = true;
                                            creationModel.SubExtentionText = "not jet implemented";
                                        }

                                        if (GlobalData.CurrentOS == OSType.Windows)
                                        {
                                            List<ForeGroundSession> notevaluatedForegroundSessions = ForeGroundSession.GetSessions();
                                            if (notevaluatedForegroundSessions != null && notevaluatedForegroundSessions.Count > 0)
                                            {
                                                /* force session kill if not blocked */
                                                KillSessions.KillSelectedSessions(notevaluatedForegroundSessions.Select(y => y.SessionId).ToList());
                                            }
                                        }

                                        bool tryAddRemote = false;
                                        if (GlobalData.CurrentOS == OSType.Windows)
                                        {
                                            tryAddRemote = GlobalData.RemoteController.TryAddRemote();
                                        }
                                        else
                                        {
                                            tryAddRemote = true;
                                        }
                                        if (tryAddRemote)
                                        {
                                            var testElement = await GlobalData.RemoteController.MakeTest(GlobalData.DeviceId, eventitem.RefTaskId,
                                                                                                    _thisSessionId, SessionsEnum.Background);
                                            if (testElement.Key)
                                            {
                                                GlobalData.RemoteController.SetFrom(eventitem);
                                                _logger.LogError("try add remote2 true");
                                                if (await GlobalData.RemoteController
                                                        .RemoteControllerInitialize(SessionsEnum.Background,
                                                                                    GlobalData.DeviceId,
                                                                                    eventitem.RefTaskId, eventitem.UserId, false, false))
                                                {
                                                    _logger.LogError("try add remote3 true");
                                                    /* Listener App started */

                                                    GlobalData.RemoteController.CurrentUser = eventitem.UserName;
                                                    await GlobalData.Connection.UpdateDeviceRemoteUser(eventitem.UserName);

                                                }
                                                else
                                                {
                                                    creationModel.TaskEventSubType =
                                                        (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;
                                                    addDeviceTask = true;
                                                }
                                            }
                                            else if (GlobalData.RemoteController is not null && !GlobalData.RemoteController.IsCanceled) //User Error
                                            {
                                                creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;
                                                creationModel.SubExtentionText = "usererror";
                                                addDeviceTask = true;
                                                GlobalData.RemoteController.AddToTSConnectionsRegistry();
                                                GlobalData.RemoteController = null;
                                            }
                                            else if (GlobalData.RemoteController is not null && !string.IsNullOrEmpty(testElement.Value))
                                            {
                                                creationModel.TaskEventSubType =
                                                (byte)DeviceTaskEventSubType.RequestRemoteAccessCanceled;
                                                creationModel.SubExtentionText = testElement.Value; //useBlocked
                                                addDeviceTask = true;
                                                GlobalData.RemoteController.AddToTSConnectionsRegistry();
                                                GlobalData.RemoteController = null;
                                            }
                                        }
                                        else
                                        {
                                            _logger.LogError("try add remote false");
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.BackgroundSessionStopped;
                                            creationModel.SubExtentionText = "addremotedescription";
                                            addDeviceTask = true;
                                        }
                                    }
                                    break;
                                }

                            case DeviceTaskEventSubType.BackgroundSessionEndConcluded:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    if (GlobalData.RemoteController != null)
                                    {
                                        await Task.Run(() =>
                                        {
                                            GlobalData.RemoteController.Stop();
                                            GlobalData.RemoteController.KillProcess(true);
                                            GlobalData.RemoteController = null;
                                        });
                                    }

                                    if (GlobalData.BackgroundSession is not null)
                                    {
                                        _logger.LogError("end background start");
                                        try
                                        {
                                            var x = await GlobalData.BackgroundSession.StopAsync(false);
                                            _logger.LogError("end background enum " + x.ToString());
                                            if (x == StopEnum.NoError)
                                            {
                                                
                                                creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.BackgroundSessionFinished;
                                                addDeviceTask = true;
                                            }
                                            else
                                            {
                                                creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.BackgroundSessionFinishedWithError;
                                                creationModel.SubExtentionText = x.ToString();
                                                addDeviceTask = true;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.LogError("Backround end ex" + ex.Message);
                                        }
                                        GlobalData.BackgroundSession = null;
                                        if (GlobalData.RemoteController != null)
                                        {
                                            GlobalData.RemoteController.Stop();
                                            GlobalData.RemoteController.KillProcess(true);
                                        }
                                    }
                                    else if (GlobalData.ExistedUserHost != null) //background process is monitoring user session
                                    {
#if WINDOWS
                                        if (await GlobalData.ExistedUserHost.Kill(false))
                                        {
                                            _logger.LogError("can kill");
                                        }
                                        else
                                        {
                                            _logger.LogError("cant kill");
                                        }
                                        GlobalData.ExistedUserHost = null;
#endif
                                    }
                                    break;
                                }

                            #endregion

                            #region BasicDevice
                            case DeviceTaskEventSubType.CheckGatewayIPAccess: // start gateway with basic device without kvm and mac
                            case DeviceTaskEventSubType.GatewayStarted:
                                {

                                    if (eventitem.SubExtentionText != null && eventitem.SubExtentionText.Contains('#') &&
                                            Guid.TryParse(eventitem.SubExtentionText.Split("#")[0], out Guid _targetId) && Guid.TryParse(eventitem.SubExtentionText.Split("#")[1], out Guid _hostId))
                                    {
                                        _logger.LogInformation("GatewayStarted | SubExtentionText checked");

                                        var x = await GlobalData.remoteRestClient.GetRoomForBasicDevice(_targetId, creationModel.RefTaskId, false,
                                        SessionsEnum.GateWayBasicDevice);
                                        RemoteRoom room = x;
                                        if (GlobalData.RemoteController == null || GlobalData.RemoteController.IsFree)
                                        {

                                            _logger.LogInformation("GatewayStarted | RemoteController checked");

                                            if (room != null)
                                            {
                                                _logger.LogInformation("started room");
                                                _logger.LogInformation(JsonConvert.SerializeObject(room));

                                                List<ForeGroundSession> activeForegroundSessions = ForeGroundSession.GetSessions();
                                                if (string.IsNullOrEmpty(room.User) && activeForegroundSessions.Count > 0 ||
                                                    !string.IsNullOrEmpty(room.User) && activeForegroundSessions.Any(y => y.Name.ToLower() == room.User.ToLower()))
                                                {
                                                    _logger.LogInformation("started room without user");
                                                    GlobalData.RemoteController = new RemoteController();

                                                    GlobalData.RemoteBaseDeviceStarted = null;

                                                    GlobalData.RemoteController.SetFrom(eventitem);

                                                    if (await GlobalData.RemoteController.RemoteControllerInitializeDevice(room.Session, room.DeviceId,
                                            room.TicketId, room.UserId is not null ? room.UserId.Value : Guid.Empty, false, false, room.Url, true,
                                            room.User))
                                                    {
                                                        GlobalData.RemoteBaseDeviceStarted = null;
                                                        _logger.LogInformation("Remote ses startet");
                                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayConnected;
                                                        addDeviceTask = true;
                                                    }
                                                    else
                                                    {
                                                        _logger.LogInformation("Remote ses nicht gestartet");

                                                        GlobalData.RemoteController.Stop();
                                                        GlobalData.RemoteController.KillProcess(true);
                                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayStopped;
                                                        creationModel.SubExtentionText = "reomte app blocked";
                                                        addDeviceTask = true;
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(room.User))
                                                {
#if WINDOWS
                                                    _logger.LogInformation("started room with user");

                                                    GlobalData.ExistedUserHost = new RdpHostController(room.User);
                                                    GlobalData.ExistedUserHost.Killed += async (e, a) =>
                                                    {
                                                        TaskEventCreationModel killedModel = new()
                                                        {
                                                            RefTaskId = eventitem.RefTaskId,
                                                            UserId = Guid.Empty,
                                                            TaskEventType = eventitem.TaskEventType,
                                                            EventReferenceId = GlobalData.DeviceId,
                                                            TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayStopped,
                                                            SubExtentionText = e as string
                                                        };
                                                        addDeviceTask = true;

                                                        GlobalData.logger.LogDebug(e as string);
                                                        await GlobalData.Connection.AddDeviceEvent(killedModel);

                                                        GlobalData.ExistedUserHost = null;
                                                    };
                                                    if (GlobalData.ExistedUserHost.IsUser(room.User) || GlobalData.ExistedUserHost.KillSessions())
                                                    {
                                                        if (await GlobalData.ExistedUserHost.Start(room.DeviceId,
                                                            room.TicketId, room.Session, room.Url))
                                                        {
                                                            GlobalData.RemoteController = new RemoteController();
                                                            GlobalData.RemoteController.SetFrom(eventitem);

                                                            if (await GlobalData.RemoteController.RemoteControllerInitialize(room.Session, room.DeviceId, room.TicketId, Guid.Empty, false, false, null, null, true))
                                                            {
                                                                GlobalData.RemoteBaseDeviceStarted = null;
                                                                _logger.LogInformation("Remote back ses startet");
                                                                creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayConnected;
                                                                addDeviceTask = true;
                                                            }
                                                            else
                                                            {
                                                                await GlobalData.ExistedUserHost.Kill(false);

                                                                GlobalData.RemoteBaseDeviceStarted = null;
                                                                _logger.LogInformation("Remote back ses not startet");
                                                                creationModel.SubExtentionText = "not started";
                                                                creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayNotStartet;

                                                                GlobalData.ExistedUserHost = null;
                                                                addDeviceTask = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayBlocked;
                                                            creationModel.SubExtentionText = GlobalData.ExistedUserHost.Error;

                                                            GlobalData.ExistedUserHost = null;
                                                            addDeviceTask = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayBlocked;
                                                        creationModel.SubExtentionText = "session blocked";

                                                        GlobalData.ExistedUserHost = null;
                                                        addDeviceTask = true;
                                                    }
#else
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayNotStartet;
                                            addDeviceTask = true;
#endif
                                                }
                                                else
                                                {
                                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayNotStartet;
                                                    addDeviceTask = true;
                                                }
                                            }
                                            else
                                            {
                                                addDeviceTask = true;
                                                creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayNotStartet;
                                            }
                                        }
                                        else
                                        {
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayNotStartet;

                                        }
                                    }

                                    /* activate low delta for closing gateway basic device */
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.GatewayStoped:
                                {
                                    if (GlobalData.RemoteController != null)
                                    {
                                        /* deactivate low delta for closing gateway basic device */

                                        if (changeTimespan)
                                        {
                                            GlobalData.EventTaskDelay = 30000;
                                        }

                                        if (GlobalData.RemoteController != null)
                                        {
                                            if (GlobalData.RemoteController.HasUser())
                                            {
                                                await Task.Run(() =>
                                                {
                                                    GlobalData.RemoteController.TryAddRemote();
                                                    GlobalData.RemoteController.StopDevice();
                                                    GlobalData.RemoteController = null;
                                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayStopped;
                                                    if (changeTimespan)
                                                    {
                                                        GlobalData.EventTaskDelay = 1000;
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                await Task.Run(async () =>
                                                {
                                                    _ = TcpMethods.SendCloseFrontEnd();
                                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.GatewayStopped;
                                                    if (changeTimespan)
                                                    {
                                                        GlobalData.EventTaskDelay = 1000;
                                                    }
                                                });
                                            }
                                        }
                                        else
                                        {
                                            if (changeTimespan)
                                            {
                                                GlobalData.EventTaskDelay = 1000;
                                            }
                                        }

                                        addDeviceTask = true;
                                    }

                                    break;
                                }
                            #endregion

                            case DeviceTaskEventSubType.CreateBackGroundSession:
                                {
                                    List<ForeGroundSession> sessions = ForeGroundSession.GetSessions();
                                    _logger.LogError("start test back " + sessions.Count);

                                    if (sessions is not null && sessions.Count > 0)
                                    {
                                        if (sessions.Count == 1 && ForeGroundSession.CheckSession(sessions[0].Name))
                                        {
                                            addDeviceTask = true;
                                            creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestRemoteAccessStarted;
                                        }
                                        else
                                        {
                                            _ = TcpMethods.SendRemoteUser(false, eventitem);
                                        }
                                    }
                                    else
                                    {
                                        addDeviceTask = true;
                                        creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestRemoteAccessStarted;
                                    }

                                    break;
                                }

                            case DeviceTaskEventSubType.MessageSend:
                            case DeviceTaskEventSubType.CheckMacAccess:
                                {
                                    if (changeTimespan)
                                    {
                                        GlobalData.EventTaskDelay = 30000;
                                    }
                                    break;
                                }

                            /* WakeOnLan */
                            case DeviceTaskEventSubType.RequestWakeOnLan:
                                {
                                    if (Guid.TryParse(eventitem.SubExtentionText, out Guid toDeploy))
                                    {
                                        _logger.LogInformation("DeviceToWakeUp" + toDeploy.ToString());
                                        var deviceAdapters = await GlobalData.Connection.GetAdaptersWithoutReports(toDeploy);
                                        PowerManagementController powerManagementController =
                                            new PowerManagementController(_logger);
                                        NetworkController _networkController = new();

                                        if (deviceAdapters != null)
                                        {
                                            foreach (var item in deviceAdapters)
                                            {
                                                if (item.MacAdress != null)
                                                {
                                                    _logger.LogInformation("SendWakeOnLan to mac: " + item.MacAdress);

                                                    IPAddress ip = _networkController.GetBroadcastAddress(item);

                                                    _logger.LogInformation("SendWakeOnLan to bcast: " + ip?.ToString());
                                                    powerManagementController.SendWakeOnLan(
                                                        PhysicalAddress.Parse(item.MacAdress), ip, 9);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            _logger.LogError("WakeOnLan deviceAdapters = NULL");
                                        }
                                    }
                                    addDeviceTask = true;
                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.WakeOnLanHasBeenStarted;

                                    break;
                                }

                            case DeviceTaskEventSubType.ResetDeployment:
                                GlobalData.CancelCurrentDeployment = true;
                                break;

                            case DeviceTaskEventSubType.RequestServicesStarted:
                                {
                                    if (eventitem.SubExtentionText is not null && !string.IsNullOrEmpty(eventitem.SubExtentionText))
                                    {
                                        List<ServiceLinksForDevicesBase> devs = ServiceLinksForDevicesBase.Get(eventitem.SubExtentionText);
                                        if (devs.Count > 0)
                                        {
                                            RecognizerFactory recognizerFactory = new RecognizerFactory(devs);

                                            Task.Factory.StartNew(async () =>
                                            {
                                                CancellationTokenSource cts = new CancellationTokenSource();
                                                cts.CancelAfter(new TimeSpan(0, 0, devs.Count * 10));
                                                List<ServiceBaseDevices> x = await recognizerFactory.Start(cts);
                                                if (x?.Count > 0)
                                                {
                                                    creationModel.SubExtentionText = JsonConvert.SerializeObject(x);
                                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestServicesFinishedSuccessfully;
                                                }
                                                else
                                                {
                                                    creationModel.TaskEventSubType = (byte)DeviceTaskEventSubType.RequestServicesProcessError;
                                                }
                                                addDeviceTask = true;
                                                await GlobalData.Connection.AddDeviceEvent(creationModel);
                                            });
                                        }
                                    }
                                    break;
                                }
                        }

                        if (addDeviceTask)
                        {
                            GlobalData.logger.LogDebug(JsonConvert.SerializeObject(creationModel));
                            if (eventitem is TaskEventDtoFrom)
                            {
                                await GlobalData.Connection.AddDeviceEventExern(creationModel, ((TaskEventDtoFrom)eventitem).Url);
                            }
                            else
                            {
                                await GlobalData.Connection.AddDeviceEvent(creationModel);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
            }
            deviceTaskEvents_Core_Running = false;
        }

        private string GetUrlFromRemote(string subExtentionText)
        {
            if(subExtentionText == null)
                return null;

            if (!subExtentionText.Contains("url:"))
                return null;

            return subExtentionText.Replace("url:","").Split(" ",StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        }

        private List<TaskQueueElement> GetTasks()
        {
            return GlobalData.Taskqueue.Dequeue();
        }

        private bool SaveLastLookUp(DateTimeOffset lastlookup)
        {
            try
            {
                System.IO.File.WriteAllText(GlobalData.PATH_AGENT_LASTLOOKUP, $"{lastlookup.ToUnixTimeMilliseconds()}");
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveLastLookUp : " + ex.Message);
                return false;
            }
            return true;
        }

        private DateTimeOffset LoadLastLookUp()
        {
            DateTimeOffset DEBUG = DateTimeOffset.Now;
            try
            {
                if (System.IO.File.Exists(GlobalData.PATH_AGENT_LASTLOOKUP))
                {
                    if (long.TryParse(System.IO.File.ReadAllText(GlobalData.PATH_AGENT_LASTLOOKUP), out long unixtimestamp))
                    {
                        DateTimeOffset lastLoadedLookup = DateTimeOffset.FromUnixTimeMilliseconds(unixtimestamp);
                        var delta = (DEBUG - lastLoadedLookup).TotalMinutes;
                        if (delta < 30) //double 30 for timeissues
                        {
                            return lastLoadedLookup;
                        }
                        else
                        {
                            return DEBUG.AddMinutes(-3);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadLastLookUp: " + ex.Message);
            }
            return DEBUG;
        }

        private void CheckAndSetLastLookup() 
        {
            if (LastLookup is null) //should never happen, because it is set in the parent method and in this scenario, it is only used after this parameter is set in the parent method.
            {
                return;
            }
            var delta = DateTimeOffset.Now - LastLookup.Value;
            if (delta.TotalMinutes >= 30) //check if agent is so long asleep
            {
                LastLookup = DateTimeOffset.Now.AddMinutes(-3);
            }
        }

        /// <summary>
        /// shutdown device
        /// </summary>
        /// <returns></returns>
        public bool DeviceShutDown()
        {
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    return DeviceShutDown_Windows();
                case OSType.Linux:
                    return DeviceShutDown_Linux();
                case OSType.MacOS:
                    return DeviceShutDown_MacOS();
            }
            return false;
        }

        /// <summary>
        /// Device Shutdown on Windows
        /// </summary>
        /// <returns></returns>
        private bool DeviceShutDown_Windows()
        {
            GlobalData.StopPowerEvents = true;
            GlobalData.PendingPowerState = 1;
            GlobalData.PowerStateBeforeShutdownSaved = false;
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("shutdown", "/s /f /t 30");
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                _logger.LogError("ShutDown Windows ERROR: " + ex?.ToString());
                GlobalData.StopPowerEvents = false;
                return false;
            }

            /* Start Save here */
            Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = (int)PowerstateTypes.Shutdown, TimeStamp = DateTimeOffset.Now.AddSeconds(10).ToUnixTimeSeconds(), CurrentUser = "Shutdown @welreTix" }, false));

            return true;
        }

        /// <summary>
        /// Device Shutdown on Linux
        /// </summary>
        /// <returns></returns>
        private bool DeviceShutDown_Linux()
        {
            return false;
        }

        /// <summary>
        /// Device Shutdown on MacOS
        /// </summary>
        /// <returns></returns>
        private bool DeviceShutDown_MacOS()
        {
            bool didIt = false;
            try
            {
                didIt = true;

            }
            catch (Exception ex)
            {
                didIt = false;
                _logger.LogError("ShutDown MacOS ERROR: " + ex?.ToString());
            }
            return didIt;
        }

        public bool DeviceReboot()
        {
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    return DeviceReboot_Windows();
                case OSType.Linux:
                    return DeviceReboot_Linux();
                case OSType.MacOS:
                    return DeviceReboot_MacOS();
            }
            return false;
        }

        private bool DeviceReboot_Windows()
        {
            GlobalData.StopPowerEvents = true;
            GlobalData.PendingPowerState = 1;
            GlobalData.PowerStateBeforeShutdownSaved = false;
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("shutdown", "/r /t 10");
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                _logger.LogError("Reboot Windows ERROR: " + ex?.ToString());
                GlobalData.StopPowerEvents = false;
                return false;
            }

            /* Start Save here */
            Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(new DeviceDtoWithPowerState { DeviceDto = GlobalData.DeviceId, State = (int)PowerstateTypes.Reboot, CurrentUser = "Reboot @welreTix" }, false));
            return true;
        }

        private bool DeviceReboot_Linux()
        {
            return false;
        }

        private bool DeviceReboot_MacOS()
        {
            bool didIt = false;
            try
            {
                didIt = true;

            }
            catch (Exception ex)
            {
                didIt = false;
                _logger.LogError("Reboot MacOS ERROR: " + ex?.ToString());
            }
            return didIt;
        }

    }
}
