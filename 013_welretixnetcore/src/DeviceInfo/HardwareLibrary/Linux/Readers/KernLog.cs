/*
 * Scans the kernel log for SATA disk and USB plug and unplug messages and turns them into device
 * records reported through GlobalData.Connection. Search reads the whole log, resumes from a
 * per-file line index kept in _Position, and keeps only lines stamped at or after StartStamp. ATA
 * hits become AtaDeviceAdded objects; USB new-device blocks and disconnects become
 * UsbDeviceDataDto objects tracked in the Connected map, keyed by their 'number N' token.
 * SearchStart raises DevicesAdded for ATA results and queues USB results, and a second loop
 * started by Start drains those queues once a second into change history and incidents. Start
 * reruns SearchStart only after AtWait has been set.
 */
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;

public class KernLog
{
    /// <summary>
    /// Launches the sender loop, then polls once a second forever, so the returned task never
    /// completes. A scan runs only after AtWait turns true. The flag is cleared before the scan, so
    /// a scan that reaches end of file again can set it anew.
    /// </summary>
    public async Task Start()
    {
        // Runs dxn, and through it SendDevices, alongside this loop; it is not awaited, so the two
        // loops run concurrently.
        Task.Factory.StartNew(dxn);
        while (true)
        {
            if (AtWait)
            {
                AtWait = false;
                await SearchStart();
            }
            await Task.Delay(1000);
        }
    }
    async Task dxn()
    {
        await SendDevices();
    }

    /// <summary>
    /// Drains the two queues filled by SearchStart once a second. Whole lists are dequeued, so the
    /// 50-item cap is only checked between lists. Example: two added lists of 30 give 60 items, so
    /// the exact-50 send is skipped, removals are not drained this round, and all 60 go out in the
    /// final send.
    /// </summary>
    private async Task SendDevices()
    {
        while (true)
        {
            List<UsbChangeHistoryItem> changeItems = new List<UsbChangeHistoryItem>();
            while (_addedUsbDevices.Count > 0 && changeItems.Count < 50)
            {
                changeItems.AddRange(TransformUsb(_addedUsbDevices.Dequeue(), HistoryItemChangeType.Added));
            }

            // Only an exactly full batch of added items is sent early; clearing it leaves room for
            // removals to be drained in the same round.
            if (changeItems.Count == 50)
            {
                await SendChanges(changeItems);
                changeItems.Clear();
            }
            while (_removedUsbDevices.Count > 0 && changeItems.Count < 50)
            {
                changeItems.AddRange(TransformUsb(_removedUsbDevices.Dequeue(), HistoryItemChangeType.Deleted));
            }


            if (changeItems.Count > 0)
            {
                await SendChanges(changeItems);
            }
            await Task.Delay(1000);
        }


    }

    /// <summary>
    /// Puts every item that is not a disk drive into the change history. When USB settings are
    /// loaded, it also checks each item against the attention list to raise incidents. One item can
    /// raise up to three incidents: watched removal, global change and volume change.
    /// </summary>
    private async Task SendChanges(List<UsbChangeHistoryItem> changeItems)
    {
        List<DeviceChangeHistoryItem> changeHistory = new List<DeviceChangeHistoryItem>();
        foreach (var usbItem in changeItems)
        {
            // Disk drives are left out of the history list but still go through the incident
            // checks below.
            if (usbItem.UsbDeviceInfo.DeviceClass != UsbDeviceClass.DISKDRIVE)
            {
                changeHistory.Add(usbItem.DeviceHistoryItem);
            }
            if (GlobalData.ActualUsbSettings != null)
            {
                // Matching is by UsbDeviceID, which ConvertNewDewice fills from the serial or from
                // 'name/manufacturer'.
                UsbDeviceDataDto attentionDevice = GlobalData.ActualUsbSettings.AttentionUsbDevices.FirstOrDefault(x => x.UsbDeviceID == usbItem.UsbDeviceInfo.UsbDeviceID);
                // A watched device raises its own incident only on removal; adding a watched
                // device raises none here.
                if (attentionDevice != null && attentionDevice.WatchDevice && usbItem.DeviceHistoryItem.HistoryItemChangeType == HistoryItemChangeType.Deleted)
                {
                    await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                    {
                        HardwareId = GlobalData.DeviceId,
                        Name = "Single USB device monitoring status changed (" + usbItem.UsbDeviceInfo.Name + ")",
                        Description = usbItem.UsbDeviceInfo.Name + " was removed."
                    }, TicketCustomNotificationType.USBWatcher);
                }

                // Devices missing from the attention list, or listed but not whitelisted, raise an
                // incident for both additions and removals. The description prints the enum name,
                // e.g. 'Stick was Deleted.'
                if (GlobalData.ActualUsbSettings.AllChangesIncident)
                {
                    if (attentionDevice == null)
                    {
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {

                            Name = "Global USB device monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}."

                        }, TicketCustomNotificationType.USBWatcher);
                    }
                    else if (attentionDevice.WhiteListed == false)
                    {
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {

                            Name = "Global USB device monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}."

                        }, TicketCustomNotificationType.USBWatcher);
                    }
                }

                // Volume incidents apply only to items classed as disk drives. A listed device
                // must also be stored with class DISKDRIVE and must not be whitelisted.
                if (GlobalData.ActualUsbSettings.VolumeChangesIncident && usbItem.UsbDeviceInfo.DeviceClass == UsbDeviceClass.DISKDRIVE)
                {
                    if (attentionDevice == null)
                    {
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {


                            Name = "Global USB volume monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}."


                        }, TicketCustomNotificationType.USBWatcher);
                    }
                    else if (attentionDevice.WhiteListed == false && attentionDevice.DeviceClass == UsbDeviceClass.DISKDRIVE)
                    {
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {


                            Name = "Global USB volume monitoring Status Changed (" + usbItem.UsbDeviceInfo.Name + ")",
                            Description = $"{usbItem.UsbDeviceInfo.Name} was {usbItem.DeviceHistoryItem.HistoryItemChangeType}."


                        }, TicketCustomNotificationType.USBWatcher);
                    }
                }


            }
        }

        // History is sent only when at least one non-disk item was present.
        if (changeHistory.Count > 0)
            GlobalData.Connection.InsertDeviceChangeHistory(changeHistory);


    }

    /// <summary>
    /// Wraps each DTO in a hardware history entry stamped with the current time. The name becomes
    /// the annotation, and manufacturer 'Acme' with description 'Flash' gives version text 'Acme /
    /// Flash'. The parameter named added carries whatever change type the caller passes, Added or
    /// Deleted, and applies it to every item.
    /// </summary>
    private List<UsbChangeHistoryItem> TransformUsb(List<UsbDeviceDataDto> usbDeviceDataDtos, HistoryItemChangeType added)
    {
        var result = new List<UsbChangeHistoryItem>();
        foreach (UsbDeviceDataDto UsbDeviceData in usbDeviceDataDtos)
        {
            DeviceChangeHistoryItem item = new DeviceChangeHistoryItem();
            item.HistoryItemType = HistoryItemType.Hardware;
            item.InsertDate = DateTimeOffset.Now;
            item.HistoryItemChangeType = added;
            item.Annotation = UsbDeviceData.Name;
            item.VersionInfo = UsbDeviceData.Manufacturer + " / " + UsbDeviceData.Description;
            UsbChangeHistoryItem UsbChangeHistoryItem = new UsbChangeHistoryItem();
            UsbChangeHistoryItem.DeviceHistoryItem = item;
            UsbChangeHistoryItem.UsbDeviceInfo = new USBDeviceInfo(UsbDeviceData);
            result.Add(UsbChangeHistoryItem);


        }

        return result;
    }

    /// <summary>
    /// Scans /var/log/kern.log from the saved position and raises DevicesAdded, with a null sender,
    /// for any ATA disks. USB results are split by their Connected flag into one added list and one
    /// removed list per scan. Empty lists are not queued, and a null result from Search (empty file
    /// content) does nothing.
    /// </summary>
    public async Task SearchStart()
    {
        var result = await Search("/var/log/kern.log");
        if (result != null)
        {
            System.Console.WriteLine("one");
            if (result.DeviceAdded.Count > 0)
            {
                DevicesAdded?.Invoke(null, result.DeviceAdded);
            }

            if (result.ConnectedDevices.Count > 0)
            {
                System.Console.WriteLine("two");
                System.Console.WriteLine("new dev added");
                var added = result.ConnectedDevices.Where(y => y.Connected).ToList();
                System.Console.WriteLine("new dev added" + added.Count.ToString());
                var removed = result.ConnectedDevices.Where(y => !y.Connected).ToList();
                System.Console.WriteLine("new dev removed" + removed.Count.ToString());
                if (added.Count > 0)
                {
                    _addedUsbDevices.Enqueue(added);
                }
                if (removed.Count > 0)
                {
                    _removedUsbDevices.Enqueue(removed);
                }

            }
        }
    }

    /// <summary>
    /// Moves StartStamp to the boot time reported by uptime, when that parses, so lines logged
    /// since boot pass the date check; scanning still begins at the saved position. Disk results
    /// are copied over. If this scan saw any USB event, the result lists every device currently
    /// held in Connected, including ones found by earlier scans, not just this scan's events.
    /// </summary>
    public async Task<ApportReview> AllDataView()
    {
        ApportReview apport = new ApportReview();

        var all = await Search("/var/log/kern.log", GetStartStamp());
        if (all != null)
        {
            if (all.DeviceAdded.Count > 0)
            {
                apport.DeviceAdded.AddRange(all.DeviceAdded);
            }
            if (all.ConnectedDevices.Count > 0)
            {
                Console.WriteLine("dev count" + all.ConnectedDevices.Count.ToString());
                if (Connected.Count > 0)
                {
                    apport.ConnectedDevices = Connected.Values.ToList();
                }
            }



        }
        return apport;
    }
    /// <summary>
    /// Runs 'uptime -s', which prints the boot time, and parses it with the current culture. Null
    /// output or text that does not parse gives null, which leaves StartStamp unchanged in Search.
    /// </summary>
    private DateTime? GetStartStamp()
    {
        string time = LinuxUtils.GetProcessOutput("uptime", "-s");
        if (time != null)
        {
            if (DateTime.TryParse(time, out var dateTime))
            {
                System.Console.WriteLine("time " + time);
                return dateTime;
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the whole file on each call, splits it into lines and walks from the index stored in
    /// _Position, which is 0 the first time a file name is seen. The index is written back only
    /// when a disk, a new USB device or a disconnect is recognized, so lines after the last hit are
    /// read again next call. Returns null for empty content.
    /// </summary>
    public async Task<ApportReview> Search(string fileName, DateTime? time = null)
    {
        string lines = LinuxUtils.GetFile(fileName);
        if (!string.IsNullOrEmpty(lines))
        {
            ApportReview result = new ApportReview();
            var pars = lines.Split("\n");
            long currentPosition = 0;
            long i = 0;
            if (!_Position.TryGetValue(fileName, out currentPosition))
            {
                _Position.Add(fileName, currentPosition);
            }
            // A supplied time replaces StartStamp for this and later calls; without one, the
            // previous cutoff stays.
            if (time.HasValue)
                StartStamp = time.Value;
            i = currentPosition;

            for (; i < pars.Length; i++)
            {

                {
                    var singleLine = pars[i];
                    if (!string.IsNullOrEmpty(singleLine))
                    {
                        // Candidate lines are SATA lines that are not 'link down', any line with '
                        // usb', and Write Protect lines; the branches below act only on the ' ata'
                        // and ' usb' cases.
                        if ((singleLine.Contains(" ata") && singleLine.Contains("SATA") && !singleLine.Contains("link down")) || (singleLine.Contains(" usb") || singleLine.Contains("] Write Protect is")))
                        {

                            var date = GetDate(singleLine);
                            // Lines without a readable timestamp get the current time from
                            // GetDate, so they pass whenever StartStamp is in the past.
                            if (date >= StartStamp)
                            {

                                if (singleLine.Contains(" ata"))
                                {

                                    // An ATA record needs the two following lines, so a SATA line
                                    // among the last two lines of the file is passed over.
                                    if (i + 2 < pars.Length)
                                    {
                                        var ata = ConstructAta(singleLine, pars[i + 1], pars[i + 2], date);

                                        if (ata != null)
                                        {
                                            result.DeviceAdded.Add(ata);

                                            // Steps past the identify line; the loop's own
                                            // increment then moves to the size line, which is
                                            // scanned as an ordinary line. The saved position is
                                            // the identify line's index, so the next call starts
                                            // there.
                                            i++;
                                            _Position[fileName] = i;
                                            
                                        }
                                    }
                                    else
                                    {
                                        if (i == pars.Length)
                                        {
                                            AtWait = true;
                                            break;
                                        }

                                    }
                                }
                                else if (singleLine.Contains(" usb"))
                                {
                                    // The 'number N' token is the Connected key that links a later
                                    // disconnect message to the device found here.
                                    var pattern = GetPatern(singleLine);
                                    // A new-device line starts a block: the following lines that
                                    // share its 'usb B-P' prefix are gathered, then, for mass
                                    // storage, the ' sd ' lines after them.
                                    if (pattern != null && singleLine.Contains(" new") && singleLine.Contains("USB device"))
                                    {
                                        i++;
                                        List<string> values = new List<string>();
                                        string deviceLine = "";
                                        try
                                        {
                                            // For ' usb 1-2: ' the prefix is 'usb 1-2'. A null
                                            // prefix makes string.Contains throw, the empty catch
                                            // absorbs it, and values stays empty.
                                            deviceLine = GEtPatternUsbLine(singleLine);
                                            while (i < pars.Length && pars[i].Contains(deviceLine))
                                            {
                                                values.Add(pars[i].Trim());
                                                i++;
                                            }

                                        }
                                        catch
                                        {
                                        }



                                        // The storage notice is looked for on the first line after
                                        // the prefixed run. The scan then skips ahead to the first
                                        // ' sd ' line and takes the consecutive run of such lines.
                                        if (i < pars.Length && pars[i].Contains("Mass Storage device detected"))
                                        {
                                            values.Add(pars[i]);

                                            while (!pars[i].Contains(" sd "))
                                            {
                                                i++;
                                                if (i >= pars.Length)
                                                    break;

                                            }
                                            while (i < pars.Length && pars[i].Contains(" sd "))
                                            {
                                                if (i >= pars.Length)
                                                    break;
                                                values.Add(pars[i].Trim());

                                                i++;
                                            }
                                        }
                                        var device = ConstructUsb(values, date, pattern);
                                        if (device != null)
                                        {
                                            // Steps back when the line after the block is another
                                            // USB message, so the loop's increment lands on it
                                            // instead of skipping it.
                                            if (i < pars.Length && pars[i].Contains(" usb"))
                                                i--;
                                            result.ConnectedDevices.Add(device);
                                            _Position[fileName] = i;
                                            // With StartStamp moved to now, later lines in this
                                            // scan and in following scans pass the date check only
                                            // if they were logged after this moment.
                                            StartStamp = DateTime.Now;
                                        }
                                        else
                                        {
                                            // A block that gave no device and ran to the end of
                                            // the file may still be incomplete, so AtWait asks
                                            // Start to rescan. The position is not advanced, so
                                            // the rescan repeats this block.
                                            if (i == pars.Length)
                                            {
                                                AtWait = true;
                                                break;
                                            }

                                        }
                                    }
                                    else if (pattern != null && singleLine.Contains("disconnect"))
                                    {
                                        // Only devices recorded earlier by a new-device block in
                                        // this instance can be matched; an unknown number is
                                        // ignored.
                                        var dis = DisconnectDevice(pattern);
                                        if (dis != null)
                                        {
                                            dis.Connected = false;
                                            // The disconnect's log timestamp becomes the plugged
                                            // time on the returned record.
                                            dis.SetPluggedTime(date);
                                            result.ConnectedDevices.Add(dis);
                                            _Position[fileName] = i;
                                        }
                                    }
                                }

                            }
                        }
                    }

                }
            }

            return result;
        }

        return null;
    }

    /// <summary>
    /// Devices currently treated as plugged in, keyed by the 'number N' token. ConstructUsb adds an
    /// entry when its key is free, and DisconnectDevice removes it.
    /// </summary>
    private Dictionary<string, UsbDeviceDataDto> Connected = new Dictionary<string, UsbDeviceDataDto>();


    /// <summary>
    /// Counts lines exactly equal to the banner text and returns that count plus one: two such
    /// lines give 3, none gives 1.
    /// </summary>
    private long StartSearch(string[] lines)
    {
        long count = 0;
        for (long i = 0; i < lines.Length; i++)
        {
            if (lines[i] == "Booting paravirtualized kernel on bare hardware")
            {
                count++;
            }
        }


        return count = ++count;
    }
    /// <summary>
    /// Extracts the bus-port prefix of a USB message, so ' usb 1-4: ' yields 'usb 1-4'. The bus
    /// must be one digit and the port a plain number directly followed by ':', so a hub path like
    /// 'usb 1-1.4:' returns null.
    /// </summary>
    string GEtPatternUsbLine(string details)
    {
        Regex reg1 = new Regex(@"\susb \d-[0-9]+:\s", RegexOptions.IgnoreCase);
        var m1 = reg1.Match(details);
        if (m1.Success)
        {
            return m1.Value.Split(":")[0].Trim();
        }
        return null;
    }
    /// <summary>
    /// Per file name, the line index at which the next Search resumes.
    /// </summary>
    public Dictionary<string, long> _Position = new Dictionary<string, long>();

    private List<AtaDeviceAdded> _ataDeviceAddeds = new List<AtaDeviceAdded>();
    /// <summary>
    /// Cutoff for Search: lines stamped earlier are skipped. It starts at DateTime.MinValue, so
    /// every dated line passes until it is set.
    /// </summary>
    public DateTime StartStamp { get; set; }

    /// <summary>
    /// Lists /var/log entries whose path contains 'kern.log.' and not 'gz', i.e. rotated
    /// uncompressed copies such as kern.log.1. The live kern.log has no trailing dot and is not
    /// included.
    /// </summary>
    List<string> GetAllFiles()
    {

        return Directory.GetFiles("/var/log/").Where(y => y.Contains("kern.log.") && !y.Contains("gz")).ToList();

    }

    /// <summary>
    /// Returns the first of those files whose last write time is not earlier than the current
    /// moment, or null if there is none.
    /// </summary>
    string GetCurrFileName()
    {
        var files = Directory.GetFiles("/var/log/").Where(y => y.Contains("kern.log.") && !y.Contains("gz"));

        foreach (var file in files)
        {
            FileInfo info = new FileInfo(file);
            if (info.LastWriteTime >= DateTime.Now)
                return file;
        }

        return null;
    }
    /// <summary>
    /// Set by Search when a USB block runs to end of file; Start clears it and rescans.
    /// </summary>
    public bool AtWait { get; internal set; }

    /// <summary>
    /// For 'sd 2:0:0:0: [sdb] Write Protect is off' returns 'sdb': the text before '] Write' is cut
    /// at its last ' ['. Returns null when protection is on. A line without 'Write Protect is '
    /// makes the [1] index throw.
    /// </summary>
    private string DivideAtaData(string line)
    {

        if (line.Split("Write Protect is ")[1].Contains("off"))
        {
            return line.Split("] Write")[0].Split(" [").LastOrDefault();
        }
        return null;
    }

    /// <summary>
    /// Removes the device from Connected and returns its Clone() result, which the caller then
    /// marks disconnected; returns null when the number is not tracked.
    /// </summary>
    UsbDeviceDataDto DisconnectDevice(string msv)
    {
        if (Connected.TryGetValue(msv, out var item))
        {
            var clone = (UsbDeviceDataDto)item.Clone();
            Connected.Remove(msv);
            return clone;
        }
        return null;
    }

    /// <summary>
    /// Builds a disk record from three consecutive lines. The SATA line gives the port number and
    /// the SSD flag, the second line gives manufacturer, model and serial, and the third gives the
    /// size. Returns null when no manufacturer, serial, size or model was found; an empty size
    /// string counts as not found.
    /// </summary>
    private AtaDeviceAdded ConstructAta(string line, string second, string third, DateTime date)
    {
        AtaDeviceAdded device = new AtaDeviceAdded();

        device.IsSSD = IsSsd(line);

        // For '... ata3: SATA link up' the text between the first 'ata' and the next ':' is '3'.
        // If that fails to parse, Position keeps its default.
        if (int.TryParse(line.Split("ata")[1].Split(":")[0], out var position))
        {
            device.Position = position;
        }

        var file = GetValues(second);
        if (file != null && file.Length != 0)
        {
            // Fields are used only when the comma list has at least two parts, and the serial only
            // with three or more. 'X: A B C, D, E' gives manufacturer 'A', model 'B' (only the
            // second word) and serial 'D'.
            if (file.Length > 1)
            {
                var model = file[0].Trim();
                if (model.Contains(" "))
                {
                    var details = model.Split(" ");
                    device.Manufacturer = details[0];
                    device.Model = details[1];
                }
                else
                {
                    device.Manufacturer = model;
                }

                if (file.Length > 2)
                {
                    device.Serial = file[1].Trim();
                }
            }
        }
        // GetSize throws when ' multi ' or '(depth ' is missing; the error is logged and Size
        // stays unset.
        try
        {
            device.Size = GetSize(third);
        }
        catch (Exception e)
        {
            GlobalData.logger.Error("ConstructAta ex:" + e.Message);
        }

        if (!string.IsNullOrEmpty(device.Manufacturer) || !string.IsNullOrEmpty(device.Serial) || !string.IsNullOrEmpty(device.Size) || !string.IsNullOrEmpty(device.Model))
            return device;

        return null;

    }

    /// <summary>
    /// Takes the text after the last ': ' and splits it on ', '.
    /// </summary>
    private string[] GetValues(string data)
    {
        try
        {
            return data.Split(": ").LastOrDefault()
            .Split(", ");
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Multiplies sector count, depth and the multi value, divides by 10^9 and truncates to whole
    /// GB. '976773168 sectors, multi 1: ... (depth 32)' gives 976773168 × 32 × 1 = 31256741376, so
    /// '31GB'. A result below 1 or a failed parse gives an empty string.
    /// </summary>
    private string GetSize(string data)
    {
        if (long.TryParse(data.Split(" sectors")[0].Trim().Split(": ").LastOrDefault().Trim(), out var sctSize) && int.TryParse(data.Split(" multi ")[1].Split(":")[0], out var mulSector)
                 && int.TryParse(data.Split("(depth ")[1].Split(")")[0], out var depth))
        {
            int size = (int)((sctSize * depth * mulSector) / Math.Pow(10, 9));
            if (size > 0)
            {
                return (size.ToString() + "GB");
            }
        }
        return "";
    }
    /// <summary>
    /// Finds the 'New USB device strings:' line, never checking the first entry, reads as many
    /// following lines as GetRows found values, and parses what remains as storage details. Returns
    /// null when no such line exists or no product, manufacturer or serial was read. The device
    /// goes into Connected under msv only if that key is free, but is returned either way.
    /// </summary>
    private UsbDeviceDataDto ConstructUsb(List<string> sr, DateTime date, string msv)
    {

        for (int i = 1; i < sr.Count; i++)
        {

            var sin = sr[i];

            if (sin.Contains(" New USB device strings:"))
            {

                var rows = GetRows(sin);
                var readStrings = GetReaded(sr.Skip(i + 1).Take(rows.Where(row => row != null).Count()).ToList(), rows);
                if (readStrings.Where(y => y != null).Count() == 0)
                    return null;

                var details = GetDetails(sr.Skip(i + 1 + rows.Where(row => row != null).Count()).ToList());

                UsbDeviceDataDto result = ConvertNewDewice(readStrings[0], readStrings, details.Value, sin);

                if (!Connected.ContainsKey(msv))
                {
                    Connected.Add(msv, result);
                }

                return result;
            }
        }
        return null;
    }


    /// <summary>
    /// The product string becomes the name and starts the description. When no serial was read, the
    /// ID falls back to 'name/manufacturer', e.g. 'Stick/Acme', or 'Stick/' with no manufacturer. A
    /// drive record is attached only when the details mention 'GB'.
    /// </summary>
    private UsbDeviceDataDto ConvertNewDewice(string name, string[] readedStrings, string details, string data)
    {
        UsbDeviceDataDto result = new UsbDeviceDataDto();

        result.Name = name;
        result.Connected = true;
        result.Description = readedStrings[0] + " " + details;
        result.Manufacturer = readedStrings[1];
        result.UsbDeviceID = readedStrings[2] != null ? readedStrings[2] : (name + "/" + (readedStrings[1] != null ? readedStrings[1] : ""));

        if (details != null && details.Contains("GB"))
        {
            result.AddDrive(AddDrive(name, readedStrings, details, data));
        }

        result.DeviceClass = TransformClass(readedStrings[0], details != null && details.Contains("GB"));
        return result;
    }

    /// <summary>
    /// Keywords are checked in a fixed order and the first match wins: 'USB Keyboard' is KEYBOARD
    /// because keyboard is tested before usb. A medium outranks the generic usb and hid checks, but
    /// not camera, media, mouse, keyboard or printer.
    /// </summary>
    private UsbDeviceClass TransformClass(string type, bool isWithMedium)
    {
        string td = type.ToLower();

        if (td.Contains("camera"))
        {
            return UsbDeviceClass.CAMERA;
        }
        if (td.Contains("video") || td.Contains("media"))
        {
            return UsbDeviceClass.MEDIA;
        }
        if (td.Contains("mouse"))
        {
            return UsbDeviceClass.MOUSE;
        }
        if (td.Contains("keyboard"))
        {
            return UsbDeviceClass.KEYBOARD;
        }
        if (td.Contains("printer"))
        {
            return UsbDeviceClass.PRINTER;
        }
        if (isWithMedium)
            return UsbDeviceClass.DISKDRIVE;
        if (td.Contains("usb"))
        {
            return UsbDeviceClass.USB;
        }
        if (td.Contains("hid"))
        {
            return UsbDeviceClass.HIDCLASS;
        }

        return UsbDeviceClass.OTHER;
    }



    /// <summary>
    /// True whenever the line contains 'Gbps', as a SATA link line that reports its speed does.
    /// </summary>
    public bool IsSsd(string data)
    {
        return data.Contains("Gbps");
    }

    /// <summary>
    /// Capacity and usage are filled only when the drive letter contains 'sd'. The serial is the
    /// third read string and may be null.
    /// </summary>
    private DriveInformationDeviceDto AddDrive(string name, string[] readedStrings, string details, string data)
    {
        DriveInformationDeviceDto result = new DriveInformationDeviceDto();

        result.Name = name;
        result.DriveLetter = GetLetter(details);
        if (result.DriveLetter != null && result.DriveLetter.Contains("sd"))
        {
            result.IsReady = true;
            result.MemoryUsed = ConvertUsed(result.DriveLetter);
            result.MemoryCapacity = ConvertAllData(result.DriveLetter);
        }

        result.Serial = readedStrings[2];



        return result;
    }
    /// <summary>
    /// Sums TotalSize over ready drives whose Name begins with the letter and divides by 10^6; with
    /// no match the sum is 0.
    /// </summary>
    private long? ConvertAllData(string driveLetter)
    {
        return DriveInfo.GetDrives().Where(y => y.IsReady && y.Name.StartsWith(driveLetter)).Sum(y => y.TotalSize) / (long)(Math.Pow(10, 6));

    }
    /// <summary>
    /// Null when no ready drive name begins with the letter; otherwise 1 minus free space over
    /// total, each summed across the matches.
    /// </summary>
    private long? ConvertUsed(string driveLetter)
    {
        var test = DriveInfo.GetDrives().Where(y => y.IsReady && y.Name.StartsWith(driveLetter)).ToArray();
        if (test.Length != 0)
            return 1 - (test.Sum(y => y.AvailableFreeSpace) / test.Sum(y => y.TotalSize));
        return null;
    }
    /// <summary>
    /// Relies on the two-space 'Drive:  ' marker written by GetDetailsVaue.
    /// </summary>
    private string GetLetter(string details)
    {
        if (details.Contains("Drive:  "))
        {
            return details.Split("Drive:  ")[1].Trim();
        }
        return null;
    }

    /// <summary>
    /// Details exist only when the first remaining line is the mass-storage notice. The key is then
    /// 'true', otherwise empty; ConstructUsb uses only the value.
    /// </summary>
    private KeyValuePair<string, string> GetDetails(List<string> sr)
    {
        if (sr.Count > 0 && sr[0].Contains("USB Mass Storage device detected"))
        {
            return new KeyValuePair<string, string>("true", GetDetailsVaue(sr.Skip(1)));

        }

        return new KeyValuePair<string, string>("", null);
    }

    /// <summary>
    /// Appends size and write-protect parts and stops at the next '[sd' line, ending with the drive
    /// name; those two checks come first because their lines also contain '[sd'. '[sdb] 1000
    /// 512-byte logical blocks: (15.4 GB/14.3 GiB)', '[sdb] Write Protect is off', '[sdb] Attached'
    /// give 'Size: (15.4 GB/14.3 GiB);Write Protect is off;Drive:  sdb'.
    /// </summary>
    private string GetDetailsVaue(IEnumerable<string> sr)
    {
        string result = "";
        foreach (var item in sr)
        {
            if (item != null)
            {
                if (item.Contains("logical blocks: "))
                {
                    result = result + ("Size: " + item.Split("logical blocks: ")[1] + ";");
                }
                else if (item.Contains("Write Protect is "))
                {
                    result = result + ("Write Protect is " + item.Split(" ").LastOrDefault() + ";");
                }
                else if (item.Contains("[sd"))
                {
                    string data = item.Split("[sd")[1].Split("]")[0];
                    result = result + ("Drive:  sd" + data);
                    return result;
                }
            }

        }
        return result;
    }

    /// <summary>
    /// Reads lines by position: the first as Product, the second as Manufacturer, the third as
    /// SerialNumber. A slot whose GetRows value is missing or 0 is skipped. A missing line throws,
    /// which is logged and leaves that slot null; a line without the expected label also gives
    /// null.
    /// </summary>
    private string[] GetReaded(List<string> sr, int?[] rows)
    {
        string[] result = new string[rows.Length];
        if (rows[0] != null && !(rows[0] == 0))
        {
            try
            {
                result[0] = TransformSubLine(sr[0], "Product: ");
            }
            catch (Exception exc)
            {
                GlobalData.logger.Error("Kernlog GetReaded get Product ex: " + exc.Message);
            }

        }

        if (rows[1] != null && !(rows[1] == 0))
        {
            try
            {
                result[1] = TransformSubLine(sr[1], "Manufacturer: ");
            }
            catch (Exception exc)
            {
                GlobalData.logger.Error("Kernlog GetReaded get Manufacturer ex: " + exc.Message);
            }

        }

        if (rows[2] != null && !(rows[2] == 0))
        {
            try
            {
                result[2] = TransformSubLine(sr[2], "SerialNumber: ");
            }
            catch (Exception exc)
            {
                GlobalData.logger.Error("Kernlog GetReaded get SerialNumber ex: " + exc.Message);
            }

        }

        return result;
    }

    /// <summary>
    /// Returns the text after the first occurrence of the label, or null when the label is absent.
    /// </summary>
    private string TransformSubLine(string line, string pattern)
    {
        if (line.Contains(pattern))
        {
            return line.Split(pattern)[1];
        }

        return null;
    }
    /// <summary>
    /// Parses 'Mfr=1, Product=2, SerialNumber=3' into [2, 1, 3], ordered Product, Mfr, SerialNumber
    /// to match GetReaded. A value that is not numeric leaves its slot null.
    /// </summary>
    private int?[] GetRows(string data)
    {
        int?[] result = new int?[3];
        if (int.TryParse(data.Split("Mfr=")[1].Split(",")[0], out int val1))
        {
            result[1] = val1;
        }

        if (int.TryParse(data.Split("Product=")[1].Split(",")[0], out int val2))
        {
            result[0] = val2;
        }

        if (int.TryParse(data.Split("SerialNumber=")[1], out int val))
        {
            result[2] = val;
        }

        return result;
    }
    /// <summary>
    /// Raised by SearchStart with the ATA disks found in one scan.
    /// </summary>
    public event EventHandler<List<AtaDeviceAdded>> DevicesAdded;
    public event EventHandler<List<AtaDeviceAdded>> DevicesRemoved;
    /// <summary>
    /// Each entry is one scan's list of newly connected devices; SendDevices dequeues whole
    /// entries.
    /// </summary>
    private Queue<List<UsbDeviceDataDto>> _addedUsbDevices = new Queue<List<UsbDeviceDataDto>>();
    /// <summary>
    /// Each entry is one scan's list of disconnected devices, drained after the added queue.
    /// </summary>
    private Queue<List<UsbDeviceDataDto>> _removedUsbDevices = new Queue<List<UsbDeviceDataDto>>();
    /// <summary>
    /// Returns the 'number N' token, e.g. 'number 5' from '... device number 5 using ...'. The
    /// second pattern catches the token at the very end of a line, as in '... device number 5'.
    /// </summary>
    private string GetPatern(string line)
    {
        Regex reg1 = new Regex(@"\snumber\s[0-9]+\s", RegexOptions.IgnoreCase);
        var m1 = reg1.Match(line);
        if (m1.Success)
        {
            return m1.Value.Trim();
        }

        Regex reg = new Regex(@"\snumber\s[0-9]+", RegexOptions.IgnoreCase);
        var m = reg.Match(line);
        if (m.Success)
        {
            return m.Value.Trim();
        }

        return null;
    }
    private bool _isFirst;
    /// <summary>
    /// Finds a stamp such as 'Mar  5 14:03:22' or 'Mar 5 14:03:22.123' and parses it with the
    /// invariant culture; AllowInnerWhite accepts the padded day. The stamp has no year, so the
    /// parsed date takes the current year. No match or a failed parse returns the current time.
    /// </summary>
    private DateTime GetDate(string data)
    {
        Regex r = new Regex(@"[a-zA-Z]+\s+(0?[1-9]|[12][0-9]|3[01])\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\.[0-9]{1,3})?", RegexOptions.IgnoreCase);

        var m = r.Match(data);
        DateTime date;
        if (m.Success)
        {
            try
            {
                date = DateTime.ParseExact(m.Value.Trim(), new[] { "MMM d HH:mm:ss", "MMM d HH:mm:ss.FFF" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite);
            }
            catch
            {
                date = DateTime.Now;
            }
        }
        else
        {
            return DateTime.Now;
        }
        return date;
    }
}
