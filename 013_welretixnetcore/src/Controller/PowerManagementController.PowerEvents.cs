using System.Diagnostics;
using System.Xml.Serialization;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The starts and shutdowns of a Windows device, from its System event log.
    /// </summary>
    public partial class PowerManagementController
    {
        /// <summary>
        /// Event log service started (the machine started) and stopped (it shut down).
        /// </summary>
        private const long EventLogStarted = 6005;
        private const long EventLogStopped = 6006;

        /// <summary>
        /// Sends the starts and shutdowns the System log holds that are newer than the last ones sent, with the
        /// values the Linux agent sends for them (PowerStateEnum On/Off); what was sent is kept in
        /// PATH_AGENT_POWEREVENTS. With sendStates false they are only kept.
        /// </summary>
        public static void GetSystemPowerEvents(bool sendStates)
        {
            try
            {
                var sent = LoadSentEvents();
                long last = sent.Count > 0 ? sent.Max(y => y.TimeStamp) : 0;
                var events = new List<DeviceDtoWithPowerState>();
                using (var log = new EventLog("System"))
                {
                    foreach (EventLogEntry entry in log.Entries)
                    {
                        // The event id is the instance id without its severity bits.
                        long eventId = entry.InstanceId & 0x3FFFFFFF;
                        if (eventId != EventLogStarted && eventId != EventLogStopped)
                        {
                            continue;
                        }
                        long time = new DateTimeOffset(entry.TimeGenerated).ToUnixTimeSeconds();
                        if (time > last)
                        {
                            events.Add(new DeviceDtoWithPowerState()
                            {
                                DeviceDto = GlobalData.DeviceId,
                                State = (int)(eventId == EventLogStarted ? PowerStateEnum.On : PowerStateEnum.Off),
                                TimeStamp = time
                            });
                        }
                    }
                }
                if (events.Count == 0)
                {
                    return;
                }
                if (sendStates && !GlobalData.StopPowerEvents)
                {
                    foreach (var powerState in events)
                    {
                        _ = GlobalData.Connection.SavePowerState(powerState, false);
                    }
                }
                var serializer = new XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
                using var writer = new StreamWriter(GlobalData.PATH_AGENT_POWEREVENTS);
                serializer.Serialize(writer, events);
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetSystemPowerEvents: " + ex.Message);
            }
        }

        private static List<DeviceDtoWithPowerState> LoadSentEvents()
        {
            if (!File.Exists(GlobalData.PATH_AGENT_POWEREVENTS))
            {
                return new List<DeviceDtoWithPowerState>();
            }
            var serializer = new XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
            using var reader = new StreamReader(GlobalData.PATH_AGENT_POWEREVENTS);
            return (List<DeviceDtoWithPowerState>)serializer.Deserialize(reader) ?? new List<DeviceDtoWithPowerState>();
        }
    }
}
