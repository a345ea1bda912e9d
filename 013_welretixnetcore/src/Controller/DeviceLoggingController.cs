using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using welreTix.netcore;

namespace welreTix.netcore.Controller;

public class DeviceLoggingController
{
    private readonly ILogger<object> _logger;

    // Initialisiert die Instanz des DeviceLoggingController und setzt den Logger.
    public DeviceLoggingController(ILogger<object> logger)
    {
        _logger = logger;                
    }

    /// <summary>
    /// Adds a device error log entry to the in-memory collection if it hasn't been added before.
    /// </summary>
    /// <param name="logDescription">A brief description of the log entry.</param>
    /// <param name="logData">Additional data or details associated with the log entry.</param>
    /// <returns>Always false.</returns>
    public static bool AddDeviceErrorLog(string logDescription, string logData)
    {
        // Loads the sent history lazily on first use so the duplicate check also covers entries
        // sent before a restart; a missing or unreadable file gives an empty history.
        if (GlobalData.DeviceErrorLogsSended == null)
        {
            GlobalData.DeviceErrorLogsSended = LoadDeviceErrorLogsSended();
        }

        if (GlobalData.DeviceErrorLogs == null)
        {
            GlobalData.DeviceErrorLogs = new List<DeviceErrorLogDto>();
        }

        // An entry is queued only if no pending or already-sent entry has the same description and
        // data, so a recurring error is reported once.
        if ((GlobalData.DeviceErrorLogs.FirstOrDefault(x => x.LogDescription == logDescription && x.LogData == logData) == null) &&
            (GlobalData.DeviceErrorLogsSended.FirstOrDefault(x => x.LogDescription == logDescription && x.LogData == logData) == null))
        {
            DeviceErrorLogDto deviceErrorLogDto = new DeviceErrorLogDto()
            {
                DeviceId = GlobalData.DeviceId,                
                LogDescription = logDescription,
                LogData = logData,
                LogTimeStamp = DateTime.Now
            };
            GlobalData.DeviceErrorLogs.Add(deviceErrorLogDto);
        }

        // The result carries no meaning: every path returns false.
        return false;
    }

    /// <summary>
    /// Adds valid device error logs to the send queue if they are not already present.
    /// </summary>
    /// <param name="errorLogs">List of DeviceErrorLogDto objects to be processed.</param>
    private void AddDeviceErrorLogSended(List<DeviceErrorLogDto> errorLogs)
    {
        if (GlobalData.DeviceErrorLogsSended == null)
        {
            GlobalData.DeviceErrorLogsSended = new List<DeviceErrorLogDto>();
        }

        foreach (var errorLog in errorLogs)
        {
            // Duplicates are matched on description and data only; device id and timestamp are
            // ignored.
            if (GlobalData.DeviceErrorLogsSended.FirstOrDefault(x => x.LogDescription == errorLog.LogDescription && x.LogData == errorLog.LogData) == null)
            {
                GlobalData.DeviceErrorLogsSended.Add(errorLog);
            }
        }
    }

    /// <summary>
    /// Sends collected device error logs to the server and updates the send list.
    /// </summary>
    public async Task SendDeviceErrorLogs()
    {
        if((GlobalData.DeviceErrorLogs != null) && (GlobalData.DeviceErrorLogs.Count > 0))
        {
            if (await GlobalData.Connection.SendDeviceErrorLogs(GlobalData.DeviceErrorLogs))
            {
                AddDeviceErrorLogSended(GlobalData.DeviceErrorLogs);

                // Set to null, not cleared; AddDeviceErrorLog recreates the list on the next call.
                GlobalData.DeviceErrorLogs = null;

                SaveDeviceErrorLogsSended();
            }
        }
    }

    /// <summary>
    /// Serializes device error logs to XML and saves them to the specified file path.
    /// </summary>
    private void SaveDeviceErrorLogsSended()
    {
        try
        {
            var serializer = new XmlSerializer(typeof(List<DeviceErrorLogDto>));
            // Overwrites the whole file with the full sent history each time; if writing fails,
            // the error is only logged and the history stays in memory.
            var writer = new StreamWriter(GlobalData.PATH_AGENT_SENDEDERRORLOGS);

            serializer.Serialize(writer, GlobalData.DeviceErrorLogsSended);
            writer.Close();
            writer.Dispose();
        }
        catch (Exception ex)
        {
            _logger.LogError("SaveDeviceErrorLogsSended: " + ex.ToString());
        }
    }

    /// <summary>
    /// Loads Device Error Logs that have been previously sent from the local storage.
    /// </summary>
    /// <returns>A list of DeviceErrorLogDto objects that were previously sent. If no logs are sent or if an error occurs, returns an empty list.</returns>
    static private List<DeviceErrorLogDto> LoadDeviceErrorLogsSended()
    {
        List<DeviceErrorLogDto> deviceErrorLogs = new List<DeviceErrorLogDto>();

        try
        {
            var serializer = new XmlSerializer(typeof(List<DeviceErrorLogDto>));
            var reader = new StreamReader(GlobalData.PATH_AGENT_SENDEDERRORLOGS);
            deviceErrorLogs = (List<DeviceErrorLogDto>)serializer.Deserialize(reader);
            reader.Close();
            reader.Dispose();
        }
        catch (Exception ex)
        {
            GlobalData.logger.LogError("LoadDeviceErrorLogsSended: " + ex.ToString());
        }

        return deviceErrorLogs;
    }
}
