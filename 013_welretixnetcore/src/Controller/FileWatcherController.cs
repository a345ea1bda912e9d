/*
 * Watches configured folders and raises device incident tickets through GlobalData.Connection when
 * a watched file is renamed, deleted, grows past a size limit, or changes. InitFileWatcher takes
 * the watch list from GlobalData.ActualFileWatchData, disposes any earlier watchers, resolves
 * regex entries to a concrete file name and starts one FileSystemWatcher per distinct folder. The
 * three event handlers look up the event's file name in FilesToWatch and send a ticket depending
 * on that entry's flags. After a change ticket, SendAttachment can upload the file itself in
 * chunks to the ticket's task. InitFileWatcher must run before events can arrive, and calling it
 * again replaces all watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// All state lives in static properties, so there is one set of watchers per process.
    /// </summary>
    public static class FileWatcherController
    {
        /// <summary>
        /// Same list instance as GlobalData.ActualFileWatchData after init. InitFileWatcher and the
        /// rename handler change FileName on its entries in place, so those edits also show through
        /// GlobalData.
        /// </summary>
        public static List<FileWatchDto> FilesToWatch { get; set; }
        /// <summary>
        /// One watcher per distinct folder path, rebuilt on every InitFileWatcher call.
        /// </summary>
        public static List<FileSystemWatcher> FileSystemWatchers { get; set; }

        public static void InitFileWatcher()
        {
            // With no watch data nothing changes, and any watchers from an earlier call keep
            // running.
            if (GlobalData.ActualFileWatchData != null)
            {
                FilesToWatch = GlobalData.ActualFileWatchData;

                if (FileSystemWatchers == null)
                {
                    FileSystemWatchers = new List<FileSystemWatcher>();
                }
                else if (FileSystemWatchers.Count > 0)
                {
                    // Old watchers are disposed before the list is rebuilt so that earlier folders
                    // stop raising events into the handlers.
                    foreach (var watcher in FileSystemWatchers)
                    {
                        watcher.Dispose();
                    }

                    FileSystemWatchers.Clear();
                }

                // Holds the folder paths already watched in this call. The comparison is exact and
                // case-sensitive, so "C:\Logs" and "c:\logs" would get two watchers.
                var addWatchList = new List<string>();

                if (FilesToWatch != null && FilesToWatch.Count > 0)
                {
                    foreach (var watch in FilesToWatch)
                    {
                        if (watch.IsRegex)
                        {
                            var folderInfo = new DirectoryInfo(watch.FileFolderPath);
                            if (folderInfo != null)
                            {
                                try
                                {
                                    // Newest file first, so the most recently created file whose
                                    // name matches the pattern wins.
                                    var files = folderInfo.GetFiles().OrderByDescending(x => x.CreationTime)
                                        .ToList();
                                    // The pattern is unanchored: "log" matches both app.log and
                                    // catalog.txt.
                                    var regex = new Regex(watch.FileName);
                                    foreach (var file in files)
                                    {
                                        if (regex.Match(file.Name).Success)
                                        {
                                            // Overwrites the pattern with the concrete name,
                                            // because the handlers compare FileName literally. A
                                            // later init then sees this name rather than the
                                            // pattern. With no match, FileName keeps the pattern
                                            // text.
                                            watch.FileName = file.Name;
                                            GlobalData.logger.LogInformation("InitFileWatcher Regex Match: " + watch.FileName+" "+ file.Name);
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A missing folder makes GetFiles throw. It is logged and the
                                    // loop goes on, and the watcher creation below logs its own
                                    // error for the same path.
                                    GlobalData.logger.LogError("InitFileWatcher Regex: " + ex);
                                }
                            }
                        }

                        if (!addWatchList.Contains(watch.FileFolderPath))
                        {
                            try
                            {
                                // No filter is set, so the watcher reports every file in the
                                // folder but not in subfolders, since IncludeSubdirectories
                                // defaults to false. The handlers pick out the watched names.
                                var fileWatcher = new FileSystemWatcher(watch.FileFolderPath);
                                fileWatcher.EnableRaisingEvents = true;
                                fileWatcher.Changed += _fileWatcher_Changed;
                                fileWatcher.Deleted += _fileWatcher_Deleted;
                                fileWatcher.Renamed += _fileWatcher_Renamed;
                                FileSystemWatchers.Add(fileWatcher);
                                // The path is recorded only after success, so a folder that failed
                                // is tried again for the next entry with that path.
                                addWatchList.Add(watch.FileFolderPath);
                                GlobalData.logger.LogInformation("Init FileSystemWatcher on: " + watch.FileFolderPath);
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("InitFileWatcher on " + watch.FileFolderPath + ": " + ex);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the old name, case-insensitively and regardless of folder, and acts only when
        /// WatchForChanges is set. Setting FileName to the new name keeps later Changed and Deleted
        /// events matching the file.
        /// </summary>
        private static void _fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                var renamedFile = FilesToWatch?.FirstOrDefault(n => n.FileName.ToLower() == e.OldName.ToLower());
                if (renamedFile != null && renamedFile.WatchForChanges)
                {
                    renamedFile.FileName = e.Name;
                    // The update and the ticket run in order inside a started task that the
                    // handler does not wait for. The surrounding catch covers only the lookup and
                    // the start of that task.
                    Task.Factory.StartNew(async () =>
                    {
                        // Sends the entry, now carrying its new FileName, through the connection
                        // before the ticket goes out.
                        await GlobalData.Connection.UpdateFileWatchData(renamedFile);

                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            Name = "File (" + e.OldName + ") renamed!",
                            Description = $"The file {e.OldName} was renamed to {e.Name}.",
                            HardwareId = GlobalData.DeviceId,
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            WarningType = "FileWatcherIncidentOn" + e.OldName
                        }, TicketCustomNotificationType.FileWatcher);
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("_fileWatcher_Renamed: " + ex);
            }
        }

        /// <summary>
        /// Acts only for entries with WatchForDeleted. The entry stays in FilesToWatch, so a file
        /// of the same name that appears later is still matched.
        /// </summary>
        private static void _fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                var deletedFile = FilesToWatch?.FirstOrDefault(n => n.FileName.ToLower() == e.Name.ToLower());
                if (deletedFile != null && deletedFile.WatchForDeleted)
                {
                    // The send is not awaited here. "FileWatcherIncidentOn" plus the name is the
                    // same WarningType that every handler uses for this file.
                    GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                    {
                        Name = "File (" + e.Name + ") is deleted!",
                        Description = "The file " + e.Name + " is deleted.",
                        HardwareId = GlobalData.DeviceId,
                        ResellerId = GlobalData.ResellerId,
                        CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                        CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                        WarningType = "FileWatcherIncidentOn" + e.Name
                    }, TicketCustomNotificationType.FileWatcher).FireAndForget();
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("_fileWatcher_Deleted: " + ex);
            }
        }

        /// <summary>
        /// async void because it is an event handler, and the whole body sits in one try so that no
        /// exception escapes. The size check and the content check are independent, so one Changed
        /// event can send two tickets.
        /// </summary>
        private static async void _fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                var changedFile = FilesToWatch?.FirstOrDefault(n => n.FileName.ToLower() == e.Name.ToLower());
                // File.Exists skips files that are gone by the time the event is handled.
                if (changedFile != null && changedFile.WatchForSize && File.Exists(e.FullPath))
                {
                    FileInfo info = new FileInfo(e.FullPath);

                    double fileSizeInKb = 0.0;
                    double fileSizeInMb = 0.0;
                    double fileSizeInGb = 0.0;

                    // Units are decimal (1000, not 1024), and the first division is on long, so KB
                    // is truncated: 2,500,999 bytes gives 2500 KB, 2.5 MB and 0.0025 GB.
                    long fileSizeInBytes = info.Length;
                    fileSizeInKb = (info.Length / 1000);
                    fileSizeInMb = (fileSizeInKb / 1000);
                    fileSizeInGb = (fileSizeInMb / 1000);

                    bool maxSizeExceeded = false;
                    string info2 = string.Empty;

                    // Only the configured unit is compared, and the limit is inclusive: a 2.5 MB
                    // file with MaxFileSize 2.5 and unit MB raises the warning. Any other SizeUnit
                    // value leaves maxSizeExceeded false.
                    switch (changedFile.SizeUnit)
                    {
                        case FileSizeUnit.KB:
                            if (fileSizeInKb >= changedFile.MaxFileSize)
                            {
                                maxSizeExceeded = true;
                                info2 = $"The file size ({fileSizeInKb}KB) has exceeded the threshold of {changedFile.MaxFileSize}KB";
                            }

                            break;
                        case FileSizeUnit.MB:
                            if (fileSizeInMb >= changedFile.MaxFileSize)
                            {
                                maxSizeExceeded = true;
                                info2 = $"The file size ({fileSizeInMb}MB) has exceeded the threshold of {changedFile.MaxFileSize}MB";
                            }

                            break;
                        case FileSizeUnit.GB:
                            if (fileSizeInGb >= changedFile.MaxFileSize)
                            {
                                maxSizeExceeded = true;
                                info2 = $"The file size ({fileSizeInGb}GB) has exceeded the threshold of {changedFile.MaxFileSize}GB";
                            }

                            break;
                    }

                    if (maxSizeExceeded)
                    {
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            HardwareId = changedFile.DeviceId,
                            Name = "File size (" + e.Name + ") Warning!",
                            Description = info2,
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            WarningType = "FileWatcherIncidentOn" + e.Name
                        }, TicketCustomNotificationType.FileWatcher);
                    }
                }

                if (changedFile != null && changedFile.WatchForChanges)
                {
                    // Collects the search strings that occur in the file text.
                    List<string> searchInFile = new List<string>();

                    if (!string.IsNullOrEmpty(changedFile.SearchStrings))
                    {
                        // SearchStrings holds a JSON array of strings, for example
                        // ["ERROR","FATAL"]. Text that is not such an array throws, the outer
                        // catch logs it, and no change ticket is sent.
                        var findingsList = JsonConvert.DeserializeObject<List<string>>(changedFile.SearchStrings);

                        string completeFileText = string.Empty;
                        // A read failure, such as a sharing violation while another process holds
                        // the file, is ignored and leaves the text empty, so the plain change
                        // ticket is sent instead.
                        try
                        {
                            completeFileText = File.ReadAllText(e.FullPath);
                        }
                        catch (Exception)
                        {
                        }

                        if (!string.IsNullOrEmpty(completeFileText) && findingsList != null)
                        {
                            foreach (var find in findingsList)
                            {
                                // Ordinal, case-sensitive substring test. Each string is reported
                                // at most once, however often it occurs.
                                if (completeFileText.Contains(find))
                                {
                                    searchInFile.Add(find);
                                }
                            }
                        }
                    }

                    galrinorTicketDto ticket = null;

                    if (searchInFile.Count > 0)
                    {
                        // With both entries found, the description reads "The following entries
                        // where found: ERROR FATAL ." because each entry is followed by a space.
                        string f = string.Empty;
                        foreach (var found in searchInFile)
                        {
                            f += found + " ";
                        }

                        ticket = await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            HardwareId = changedFile.DeviceId,
                            Name = "Entries were found in the file (" + e.Name + ").",
                            Description = "The following entries where found: " + f + ".",
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            WarningType = "FileWatcherIncidentOn" + e.Name
                        }, TicketCustomNotificationType.FileWatcher);
                    }
                    else
                    {
                        ticket = await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            HardwareId = changedFile.DeviceId,
                            Name = "File (" + e.Name + ") has changed!",
                            Description = "The file " + e.Name + " has changed.",
                            ResellerId = GlobalData.ResellerId,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            WarningType = "FileWatcherIncidentOn" + e.Name
                        }, TicketCustomNotificationType.FileWatcher);
                    }

                    // The ticket's TaskId becomes the attachment reference. When no ticket came
                    // back, nothing is uploaded.
                    if (ticket != null && changedFile.SendWatchedFile)
                    {
                        FileInfo f = new FileInfo(e.FullPath);
                        GlobalData.logger.LogInformation("FileWatcher upload: " + e.FullPath);
                        var fileUploaded = await SendAttachment(f, ticket.TaskId);
                        GlobalData.logger.LogInformation("FileWatcher uploaded: " + fileUploaded);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("_fileWatcher_Changed: " + ex);
            }
        }

        /// <summary>
        /// Uploads the file as a task attachment. It announces name, size, extension and a SHA-1
        /// hex checksum, then sends the bytes in 4 MB parts numbered from 1 up to the TotalParts
        /// the server returns. It returns true only after the part loop finishes; an exception from
        /// the initial call is logged and gives false.
        /// </summary>
        private static async Task<bool> SendAttachment(FileInfo sf, Guid ticketId)
        {
            var fileUploaded = false;

            string checkSumResult;
            var checkSumExt = sf.Extension;

            using (var md5 = System.Security.Cryptography.SHA1.Create())
            {
                using (var stream = sf.OpenRead())
                {
                    // Lowercase hex without dashes: 40 characters for SHA-1.
                    checkSumResult = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }

            var newAttachemnt = new welreTix.netcore.Data.AttachmentDto
            {
                AttachmentName = sf.Name,
                AttachmentDescription = "",
                ReferenceId = ticketId,
                ReferenceClass = welreTix.netcore.Data.AttachmentReferenceClass.Task,
                FileSize = sf.Length,
                FileType = checkSumExt,
                Checksum = checkSumResult,
                UploadedBy = Guid.Empty,
                ViewRestriction = welreTix.netcore.Data.AttachmentRestriction.None,
            };

            var chunkSize = 1024 * 1024 * 4; // 4MB in bytes
            var sendAttachment = new UploadAttachmentModel()
                { NewAttachment = newAttachemnt, PackageSize = chunkSize };

            try
            {
                var backresult = await GlobalData.Connection.InitAttachmentUpload(sendAttachment);
                if (backresult != null && backresult.AttachmentId != Guid.Empty)
                {
                    // The whole file is read into memory once, and each part is a slice of that
                    // array.
                    var fileBytes = File.ReadAllBytes(sf.FullName);
                    for (var chunkPart = 1; chunkPart <= backresult.TotalParts; chunkPart++)
                    {
                        int counter = 0;
                        welreTix.netcore.Data.PartialUploadInfoModel mod;
                        do
                        {
                            // Part n covers bytes (n-1)*4 MB up to n*4 MB. For a 10 MB file with
                            // TotalParts 3, part 3 holds the last 2 MB.
                            var chunk = fileBytes.Skip((chunkPart - 1) * chunkSize)
                                .Take(chunkSize)
                                .ToArray();

                            var model = new welreTix.netcore.Data.PartialAttachmentPackageModel()
                            {
                                Part = chunkPart,
                                AttachmentId = backresult.AttachmentId,
                                PackageData = chunk
                            };

                            try
                            {
                                mod = await GlobalData.Connection.UploadAttachmentPartial(model);
                            }
                            catch
                            {
                                // A throwing part call is retried after 300 ms. Counter climbs
                                // from 0 to 11 over the first eleven failures, so the twelfth
                                // failure of one part abandons the whole upload with false.
                                if (counter > 10)
                                {
                                    return false;
                                }
                                else
                                {
                                    await Task.Delay(300);
                                    counter++;
                                    mod = null;
                                }
                            }
                        } while (mod == null);
                    }

                    fileUploaded = true;
                    await Task.Delay(200);
                }
            }
            catch (Exception e)
            {
                // Logged at information level, after which the method returns false.
                GlobalData.logger.LogInformation("Send Attachements ERROR: " + e);
            }

            return fileUploaded;
        }
    }
}
