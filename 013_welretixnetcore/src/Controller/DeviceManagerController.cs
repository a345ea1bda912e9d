/*
 * Takes a snapshot of the Windows PnP devices by piping a PowerShell CIM query into a child
 * process, keeps the last snapshot in a local XML file, and uploads it to the server as one JSON
 * string. Init first asks the server for the device-manager settings and uploads a fresh snapshot
 * only when none come back. CheckForChanges compares the stored snapshot with a fresh query by
 * InstanceId, raises incidents for devices in Error or Unknown as the server flags allow, and
 * uploads again when it sees a change. Every upload also rewrites the XML file, so that upload
 * becomes the baseline for the next check. State is shared through GlobalData: Connection,
 * DeviceManagerData, DeviceId and the file path.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller;

public class DeviceManagerController
{
    private readonly ILogger<object> _logger;

    /// <summary>
    /// True when the server returned settings, or when the upload that followed their absence
    /// succeeded.
    /// </summary>
    public bool Initialized { get; set; }

    public DeviceManagerController(ILogger<object> logger)
    {
        _logger = logger;
    }

    public async Task Init()
    {
        // CheckForChanges later reads IncidentOnError and IncidentOnUnknown from this global, so
        // incidents depend on this result.
        GlobalData.DeviceManagerData = await GlobalData.Connection.GetDeviceManagerInfo();

        if (GlobalData.DeviceManagerData != null)
        {
            Initialized = true;
        }
        else
        {
            // With no server record, a first snapshot is uploaded, and a failed insert leaves
            // Initialized false.
            Initialized = await UpdateDeviceManagerdataInDatabase();
        }
    }

    /// <summary>
    /// Updates the device manager data in the database.
    /// </summary>
    /// <returns>True if the data was successfully updated; otherwise, false.</returns>
    public async Task<bool> UpdateDeviceManagerdataInDatabase()
    {
        // Building the DTO also overwrites the local XML baseline before the server call, so the
        // baseline moves even if the upload fails.
        var updatedDeviceManagerData = CreatePnpDeviceManagerInfo();

        return (await GlobalData.Connection.InsertOrUpdateDeviceManagerInfo(updatedDeviceManagerData));
    }

    /// <summary>
    /// Checks for changes in the device data and sends incidents if necessary.
    /// </summary>
    /// <returns>Always true.</returns>
    public async Task<bool> CheckForChanges()
    {
        bool changeDetected = false;

        // A missing or unreadable file gives null here, and then both the comparison and the
        // upload are skipped.
        var localDataList = LoadDataLocal();
        // A non-zero PowerShell exit throws InvalidOperationException, which is not caught here
        // and leaves CheckForChanges.
        var pnpDataList = DeviceManagerController.GetPnPDevices();

        if ((localDataList != null) && (pnpDataList != null))
        {
            // Removed devices are noticed only through this count, because the loop below visits
            // only current devices; for example, 120 stored against 119 now flags a change.
            if (localDataList.Count() != pnpDataList.Count())
            {
                changeDetected = true;
            }

            foreach (var pnpDevice in pnpDataList)
            {
                // Matching is by InstanceId only, and if the stored list holds duplicates the
                // first one wins.
                var localDevice = localDataList.FirstOrDefault(x => x.InstanceId == pnpDevice.InstanceId);
                if (localDevice != null)
                {
                    // Any change in the status string counts as a change, but incidents are raised
                    // only when the new status is exactly "Error" or "Unknown".
                    if (localDevice.Status != pnpDevice.Status)
                    {
                        changeDetected = true;

                        // send incidents if necessary
                        if ((pnpDevice.Status == "Error") && GlobalData.DeviceManagerData?.IncidentOnError == true)
                        {
                            // The incident name carries the friendly name, and the description
                            // puts status, class, name and instance id on separate lines.
                            GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = $"DeviceManager ERROR ({pnpDevice.FriendlyName})", Description = $"Status: {pnpDevice.Status}\nClass: {pnpDevice.Class}\nDescription: {pnpDevice.FriendlyName}\nInstanceId: {pnpDevice.InstanceId}", WarningType = "DeviceManagerIncident" }, welreTix.netcore.Data.TicketCustomNotificationType.DeviceManager);
                        }

                        // If DeviceManagerData is null, the ?. yields null, the == true test
                        // fails, and no incident is sent.
                        if ((pnpDevice.Status == "Unknown") && GlobalData.DeviceManagerData?.IncidentOnUnknown == true)
                        {
                            GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = $"DeviceManager UNKNOWN ({pnpDevice.FriendlyName})", Description = $"Status: {pnpDevice.Status}\nClass: {pnpDevice.Class}\nDescription: {pnpDevice.FriendlyName}\nInstanceId: {pnpDevice.InstanceId}", WarningType = "DeviceManagerIncident" }, welreTix.netcore.Data.TicketCustomNotificationType.DeviceManager);
                        }
                    }
                }
                else
                {
                    // new InstanceId detected
                    
                    if (pnpDevice.Status != "OK")
                    {
                        // send incidents if necessary
                        if ((pnpDevice.Status == "Error") && GlobalData.DeviceManagerData?.IncidentOnError == true)
                        {
                            // A device missing from the stored list only raises incidents in this
                            // branch and does not set changeDetected, so an upload for it relies
                            // on the count check above.
                            GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = $"DeviceManager ERROR ({pnpDevice.FriendlyName})", Description = $"Status: {pnpDevice.Status}\nClass: {pnpDevice.Class}\nDescription: {pnpDevice.FriendlyName}\nInstanceId: {pnpDevice.InstanceId}", WarningType = "DeviceManagerIncident" }, welreTix.netcore.Data.TicketCustomNotificationType.DeviceManager);
                        }

                        if ((pnpDevice.Status == "Unknown") && GlobalData.DeviceManagerData?.IncidentOnUnknown == true)
                        {
                            GlobalData.Connection.SendDeviceIncident(new welreTix.netcore.WebAPI.CreateDeviceTicketDto { Name = $"DeviceManager UNKNOWN ({pnpDevice.FriendlyName})", Description = $"Status: {pnpDevice.Status}\nClass: {pnpDevice.Class}\nDescription: {pnpDevice.FriendlyName}\nInstanceId: {pnpDevice.InstanceId}", WarningType = "DeviceManagerIncident" }, welreTix.netcore.Data.TicketCustomNotificationType.DeviceManager);
                        }
                    }
                }
            }
        }

        if (changeDetected)
        {
            // The upload rewrites the XML baseline with a new query, so the same transition is not
            // reported again on the next check.
            await UpdateDeviceManagerdataInDatabase();
        }

        // The result stays true whether or not the upload succeeded.
        return true;
    }
    
    /// <summary>
    /// Loads device manager data from a local XML file.
    /// </summary>
    /// <returns>A list of PnPDeviceData objects representing the devices stored in the XML file. Returns null if the file does not exist or if data cannot be loaded.</returns>
    public List<PnPDeviceData> LoadDataLocal()
    {
        // This stays null when the file does not exist.
        List<PnPDeviceData> loadedPnpDeviceDataList = null;

        if (File.Exists(GlobalData.PATH_AGENT_PNPDATA))
        {
            try
            {
                var serializer = new XmlSerializer(typeof(List<PnPDeviceData>));
                using (var reader = new StreamReader(GlobalData.PATH_AGENT_PNPDATA))
                {
                    loadedPnpDeviceDataList = (List<PnPDeviceData>)serializer.Deserialize(reader);
                }
            }
            catch (Exception)
            {
                // A parse or read error returns null just like a missing file, so callers cannot
                // tell the two apart.
                return null;
            }
        }

        return loadedPnpDeviceDataList;
    }

    /// <summary>
    /// Saves a list of PnPDeviceData objects to a local XML file.
    /// </summary>
    /// <param name="dataList">The list of devices to be saved.</param>
    /// <returns>True if the data was successfully saved; otherwise, false.</returns>
    public bool SaveDataLocal(List<PnPDeviceData> dataList)
    {
        try
        {
            var serializer = new XmlSerializer(typeof(List<PnPDeviceData>));
            // StreamWriter replaces any existing file, so the stored list is always the last one
            // saved.
            using (var writer = new StreamWriter(GlobalData.PATH_AGENT_PNPDATA))
            {
                serializer.Serialize(writer, dataList);
            }
        }
        catch (Exception)
        {
            // Failures only show as false, and CreatePnpDeviceManagerInfo ignores this result.
            return false;
        }

        return true;
    }

    public string GetPnpDeviceDataJsonString(List<PnPDeviceData> deviceDataList)
    {
        // On a serialization failure the empty string is returned, so the server receives ""
        // instead of an error.
        string jsonResult = "";

        try
        {
            jsonResult = JsonConvert.SerializeObject(deviceDataList);
        }
        catch (Exception)
        {
        }                       

        return jsonResult;
    }

    /// <summary>
    /// Creates a DeviceManagerDataDto object containing PnP device information.
    /// </summary>
    /// <returns>A DeviceManagerDataDto object with PnP device data.</returns>
    public DeviceManagerDataDto CreatePnpDeviceManagerInfo()
    {
        DeviceManagerDataDto devicemanagerdata = new DeviceManagerDataDto() { DeviceId = GlobalData.DeviceId };

        // Each call runs a new PowerShell query rather than reusing the stored snapshot.
        List<PnPDeviceData> list = GetPnPDevices();

        SaveDataLocal(list);

        string json = GetPnpDeviceDataJsonString(list);

        // The whole device list travels to the server as JSON text in this single string property.
        devicemanagerdata.PnPDeviceDataList = json;

        return devicemanagerdata;
    }

    /// <summary>
    /// Retrieves a list of Plug and Play (PnP) devices connected to the system.
    /// </summary>
    /// <returns>A list of PnPDeviceData objects representing the connected PnP devices.</returns>
    public static List<PnPDeviceData> GetPnPDevices()
    {
        // The script sets ErrorActionPreference to Stop so cmdlet errors become terminating. It
        // renames PNPDeviceID to InstanceId, Name to FriendlyName and PNPClass to Class, so the
        // fields bind to the PnPDeviceData properties the comparison uses.
        string script = "\r\n$ErrorActionPreference = 'Stop'\r\n$all = Get-CimInstance -ClassName Win32_PnPEntity | Select-Object Status, PNPDeviceID, PNPClass, Name, Description, ConfigManagerErrorCode\r\n$all | ForEach-Object {\r\n    [pscustomobject]@{\r\n        Status = $_.Status\r\n        InstanceId = $_.PNPDeviceID\r\n        FriendlyName = $_.Name\r\n        Description = $_.Description\r\n        Class = $_.PNPClass\r\n        ConfigManagerErrorCode = $_.ConfigManagerErrorCode\r\n    }\r\n} | ConvertTo-Json -Depth 4\r\n";

        // Prozess starten
        using (var ps = Process.Start(new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "-NoProfile -ExecutionPolicy Bypass -Command -",
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = System.Text.Encoding.UTF8,
            StandardErrorEncoding = System.Text.Encoding.UTF8,
            CreateNoWindow = true
        }))
        {
            // Skript an stdin senden
            ps.StandardInput.WriteLine(script);
            // With "-Command -" PowerShell reads the script from stdin, so closing it marks the
            // end of the script and lets it run.
            ps.StandardInput.Close();

            string output = ps.StandardOutput.ReadToEnd();
            string err = ps.StandardError.ReadToEnd();
            ps.WaitForExit();

            // Any non-zero exit throws with the stderr text as the message.
            if (ps.ExitCode != 0)
                throw new InvalidOperationException(err);

            // ConvertTo-Json(ohne -AsArray) liefert bei genau einem Gerät ein Objekt {…} statt [ {…} ]
            if (!string.IsNullOrWhiteSpace(output) && output.TrimStart().StartsWith("{"))
                output = "[" + output + "]";

            // Case-insensitive matching lets the PowerShell property names bind regardless of
            // casing.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // A JSON null literal deserializes to null, and that is replaced with an empty list.
            return System.Text.Json.JsonSerializer.Deserialize<List<PnPDeviceData>>(output, opts) ?? new();
        }
    }
        
}

/// <summary>
/// Represents information about an update.
/// </summary>
public class UpdateInfo
{
    public string UpdateName { get; set; }
    public string UpdateVersion { get; set; }
}
