using System.IO.Compression;
using welreTix.netcore.Data.RemoteObjects.Files;
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Enum;
using Microsoft.AspNetCore.SignalR.Client;
using System.Security.Principal;
using System.Security.Cryptography;
using System.DirectoryServices.AccountManagement;
using System.Security.AccessControl;

namespace welreTix.netcore.Listener
{
    public  class FileCompression
    {

        public List<DrivePermission> DrivePermissions { get; set; }

        public DriveInfo ActualDriver { get; set; }
        public DriveSollalor[] OldDrives { get; set; }
        public List<string> RootDirectories { get; set; }


        public DirectoryInfo? CurrentDirectory { get; set; }



        public DirectoryInfo? PreviousDirectory { get; set; }


        public DirectoryPermission CurrentPermission { get; set; }


        public List<CancelDownloadModel> CancelledDownloadFiles { get; set; }


        public List<CancelUploadModel> CancelUploadFiles { get; set; }

        public void SetRootDirectories(List<string> rootdir)
        {
            this.RootDirectories = rootdir;
        }
        public FileCompression()
        {
            CancelledDownloadFiles = [];
            CancelUploadFiles = [];
            this.RootDirectories = [];
  
        }
        


        public FileExtention[] GetFiles()
        {
            FileExtention[] fileExtentions = null;

            try
            {
                fileExtentions = CurrentDirectory.GetFiles().Select(x =>
                {
                    var FileExtention = new FileExtention
                    {
                        IsDirectory = false,
                        IsFirst = false,
                        LastModificationTime = x.LastWriteTimeUtc,
                        Name = x.Name,
                        Path = CurrentDirectory.FullName,
                        Size = x.Length
                    };
                    return FileExtention;

                }).ToArray();
            }
            catch (Exception ex)
            {
            }

            return fileExtentions;

        }
        
        public byte[] UploadFile(string name)
        {
            byte[] filecontent;
            if (!string.IsNullOrEmpty(name) && File.Exists(name))
            {
                FileStream fileStream = new FileStream(name, FileMode.Open, FileAccess.Read);

                int length = (int)fileStream.Length;
                filecontent = new byte[length];
                int index = 0;
                int count = 0;
                while ((count = fileStream.Read(filecontent, index, length - index)) > 0)
                {
                    index += count;
                }

                fileStream.Close();
            }
            else
            {
                filecontent = null;
            }

            return filecontent;
        }

        public bool IsFreeSpace(long length)
        {
            if (ActualDriver.AvailableFreeSpace != 0 && ActualDriver.TotalSize != 0 && (ActualDriver.AvailableFreeSpace / ActualDriver.TotalSize) < 0.11 && length + (400 * Math.Pow(10, 6)) < ActualDriver.AvailableFreeSpace)
                return true;
            else return false;
        }
        internal bool Ok(string path)
        {
            if (DrivePermissions != null && DrivePermissions.Count > 0)
            {
                var el = DrivePermissions.FirstOrDefault(x => x.Name == ActualDriver.Name);
                if (el == null) return false;
                else
                {
                    if (el.StartDirectory == null) return false;
                    if (string.IsNullOrEmpty(path)) return false;
                    string fullPath;
                    try
                    {
                        fullPath = Path.GetFullPath(path);
                    }
                    catch
                    {
                        return false;
                    }
                    return fullPath.Contains(el.StartDirectory.Name) == true && PermissionGranded(fullPath, el.Permission);
                }
            }
            else return true;
        }
        private bool PermissionGranded(string path, List<DirectoryPermission> permission)
        {
            string[] midModel = path.Split('\\').Skip(1).ToArray();
            path = path.Split('\\').FirstOrDefault();
            for (var i = 0; i < midModel.Count(); i++)
            {
                path = path + "\\" + midModel[i];
                var drr = permission.Where(x => x.Name.Contains(path)).ToList();

                if (permission.Count() != 0)
                {
                    if (permission.Any(x => x.Permission == null))
                    {
                        return true;
                    }
                }
                if (permission.Count() != 0)
                {
                    permission = drr.SelectMany(x => x.Permission).ToList();
                }
                else return false;
            }
            return false;
        }
        public EventChange SaveFile(string filename, byte[] filecontent, bool rewrite)
        {
            try
            {
                   
                    if (File.Exists(filename) && rewrite == false)
                {
                    return welreTix.netcore.Enum.EventChange.Exist;
                }
                else if (File.Exists(filename) == false)
                {
                    File.Create(filename).Dispose();
                }

                File.WriteAllBytes(filename, filecontent ?? []);

                return EventChange.Yes;

            }
            catch
            {
                if (CurrentDirectory.Attributes == FileAttributes.ReadOnly)
                {
                    return EventChange.RewriteCanceled;
                }
                else
                {
                    return EventChange.No;
                }
            }
        }





        public void SetActualDirectory(string directoryName)
        {
            CurrentDirectory = new DirectoryInfo(directoryName);
            if( CurrentPermission == null || CurrentPermission.Permission == null)
            {
                this.CurrentPermission = new DirectoryPermission();
                this.CurrentPermission.Name = directoryName;
            }
            else
                CurrentPermission = CurrentPermission.Permission.FirstOrDefault(x => x.Name == directoryName);
        }

        public void SetActualDriver(string drivername, Guid taskId)
        {
            ActualDriver = new DriveInfo(drivername);
            CurrentDirectory = ActualDriver.RootDirectory;
            DrivePermissions = null;
        }
        public List<FileExtention> GetDirectories()
        {
            List<FileExtention> folders = new List<FileExtention>();
            if (CurrentDirectory.FullName != ActualDriver.RootDirectory.FullName && RootDirectories.Contains(CurrentDirectory.FullName) == false)
            {
                PreviousDirectory = CurrentDirectory;
            }

            try
            {
                folders.AddRange(CurrentDirectory.GetDirectories().Where(x => CurrentPermission != null && (CurrentPermission.Permission == null || CurrentPermission.Permission.Any(y => y.Name == x.Name)))
                    .Select(x =>
                    {
                        var FileExtention = new FileExtention()
                        {
                            IsDirectory = true,
                            LastModificationTime = x.LastWriteTimeUtc,
                            Size = GetSize(x),
                            Name = x.Name,
                            Path = x.FullName
                        };
                        return FileExtention;

                    }));

                return folders;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        private long GetSize(DirectoryInfo info)
        {
            try
            {
                return info.GetFiles("*.*", SearchOption.AllDirectories).Select(x => x.Length).Sum();
            }
            catch (Exception ex)
            {

                return 0;
            }
        }
        public DriveSollalor[] GetDrivers()
        {
            DriveSollalor[] drivers = null;

            try
            {
                drivers = DriveInfo.GetDrives().Where(x => x.IsReady).Select(x =>
                {
                    var drive= new DriveSollalor()
                    {
                        Capacity = x.TotalSize,
                        FreeCapacity = x.TotalFreeSpace,
                        IsAllowed = DrivePermissions != null && DrivePermissions.Any(y => x.Name == y.Name),
                        Driver = x.Name,
                        IsSelected = this.ActualDriver!= null && this.ActualDriver.Name== x.Name
                    };
                    

                    return drive;
                }
                ).ToArray();
                var driveSelected = drivers.FirstOrDefault(x=>x.Driver == this.ActualDriver.Name);
                if(driveSelected !=null)
                {
                    driveSelected.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
            }
            return drivers;
        }
        
        public bool CanRemoveFile(string file)
        {
            try
            {
                File.Delete(file);
                return true;
            }
            catch
            {

                return true;
            }
        }
        public bool CanRemoveFolder(string path)
        {
            try
            {
                Directory.Delete(path);
                return true;
            }
            catch
            {

                return false;
            }
        }
        public bool FileAccessDenied(string path)
        {
            FileAttributes attributes = File.GetAttributes(path);
            if ((attributes == FileAttributes.System) || (attributes == FileAttributes.Offline))
            {
                return false;
            }
            return true;
        }

        public bool IsFolderWritable(string path)
        {
            bool result = false;
            var security = new DirectorySecurity(path, AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
            if (security == null)
            {
                return false;
            }
            var acl = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (acl == null)
            {
                return false;
            }
            foreach (FileSystemAccessRule accessRule in acl)
            {
                if ((((int)FileSystemRights.CreateFiles |
                      (int)FileSystemRights.WriteData |
                      (int)FileSystemRights.Write) & (int)accessRule.FileSystemRights) == (int)(FileSystemRights.CreateFiles |
                      FileSystemRights.WriteData |
                      FileSystemRights.Write))
                {
                    if (accessRule.AccessControlType == AccessControlType.Deny)
                    {
                        return false;
                    }
                    else if (accessRule.AccessControlType == AccessControlType.Allow)
                    {
                        result = true;
                    }
                }
            }

            return result;

        }

        public bool IsFolderAccessable(string path)
        {
            bool result = false;
            var security = new DirectorySecurity(path, AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
            if (security == null)
            {
                return false;
            }
            var acl = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (acl == null)
            {
                return false;
            }
            foreach (FileSystemAccessRule accessRule in acl)
            {
                if ((((int)FileSystemRights.ListDirectory |
                      (int)FileSystemRights.ReadData |
                      (int)FileSystemRights.Read) & (int)accessRule.FileSystemRights) == (int)(FileSystemRights.ListDirectory |
                      FileSystemRights.ReadData |
                      FileSystemRights.Read)
                    )
                {
                    if (accessRule.AccessControlType == AccessControlType.Deny)
                    {
                        return false;
                    }
                    else if (accessRule.AccessControlType == AccessControlType.Allow)
                    {
                        result = true;
                    }
                }
            }

            return result;

        }
        public async Task<long> SplitFile(long cap, string inputFile, int chunkSize, string path, Guid ticketid, Guid fileId, HubConnection connection, string connectionId)
        {
            try
            {
                var buffer = new byte[20480];
                int index = 0;
                using (var fileStream = File.OpenRead(path))
                {
                    var length = fileStream.Length;
                    if (cap * 2 + Math.Pow(10, 8) <= length)
                    {
                        return -1;
                    }
                    while (fileStream.Position < fileStream.Length)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            
                            var bytesToRead = chunkSize;
                            int bytesRead;
                            while (bytesToRead > 0 &&
                                   (bytesRead = fileStream.Read(buffer, 0, Math.Min(bytesToRead, 20480))) > 0)
                            {
                                memoryStream.Write(buffer, 0, bytesRead);
                                bytesToRead -= bytesRead;
                            }

                            byte[] chunk = memoryStream.ToArray();
                            bool isLastChunk = false;
                            if (chunk.Length < chunkSize)
                            {
                                isLastChunk = true;
                            }

                            memoryStream.Dispose();
                            var el = this.CancelledDownloadFiles.FirstOrDefault(x =>
                                x.DeviceId == GlobalData.DeviceId && x.TaskId == ticketid && x.Name == inputFile &&
                                x.Path == path);
                            if (el == null)
                            {
                                int i = 0;
                                await connection.SendAsync("FileDownloadedPart", connectionId, new FileChannel()
                                {
                                    Id = fileId,
                                    IsLast = isLastChunk,
                                    Part = index,
                                    Val = chunk
                                });

                                GlobalData.FileChannelDownload.FileLoad.Add(new FileLoad()
                                {
                                    Id = fileId,
                                    Name = inputFile,
                                    Part = index,
                                    Path = path
                                });
                                index++;
                                while ((GlobalData.FileChannelDownload.FileLoad.Any(x => x.Id == fileId &&
                                                                                           x.Part == index &&
                                                                                           x.Sended.HasValue) ==
                                        false && i < 10000) || connection.State != HubConnectionState.Connected)
                                {
                                    await Task.Delay(200);
                                    i++;
                                }

                                if (i >= 10000)
                                {



                                    var filePart = GlobalData.FileChannelDownload.FileLoad.FirstOrDefault(x =>
                                        x.Id == fileId &&
                                        x.Part == index);
                                    if (filePart != null)
                                        GlobalData.FileChannelDownload.FileLoad.Remove(filePart);


                                    CancelledDownloadFiles.Remove(el);
                                    return -3;
                                }
                                
                                else
                                {
                                    if (connection.State == HubConnectionState.Connected)
                                    {
                                        var el1 = GlobalData.FileChannelDownload.FileLoad.FirstOrDefault(x =>
                                              x.Id == fileId &&
                                              x.Part == index && x.Sended.HasValue);
                                            
                                        if (el1 is not null)
                                        {
                                            var el2 = GlobalData.FileChannelDownload.FileLoad.FirstOrDefault(x =>
                                                x.Id == fileId);
                                            if (el2 is not null)
                                                GlobalData.FileChannelDownload.FileLoad.Remove(el2);
                                            continue;

                                        }
                                        else
                                        {
                                            var sendedfile = GlobalData.FileChannelDownload.FileLoad.FirstOrDefault(x => x.Id == fileId);
                                            if(sendedfile != null)
                                                GlobalData.FileChannelDownload.FileLoad.Remove(sendedfile);
                                            return -2;
                                        }

                                    }

                                }

                            }
                            else
                            {
                                var setfilelist = GlobalData.FileChannelDownload.FileLoad.Where(el =>
                                    el.Id == fileId);
                                if (setfilelist != null)
                                {
                                    setfilelist.ToList().ForEach(el =>
                                    {
                                        GlobalData.FileChannelDownload.FileLoad.Remove(el);
                                    });
                                }

                                CancelledDownloadFiles.Remove(el);
                                if (fileId == Guid.Empty)
                                {
                                    return -2;
                                }

                                return -3;
                            }
                        }
                    }

                }

                return index;
            }
            catch (Exception e)
            {
                return -1;
            }
        }
       
       
        public bool Zip(string name)
        {

            try
            {
                var dirtonamame = name.Split('\\').LastOrDefault();

                var dirInfo = new DirectoryInfo(name);
                var drivinfo = new DriveInfo("C:");
                if (drivinfo.TotalFreeSpace < Math.Pow(10, 7) + (2 * drivinfo.AvailableFreeSpace))
                {
                    return false;
                }
                if (Directory.Exists(Path.GetTempPath() + dirtonamame) == false)
                {
                    Directory.CreateDirectory(Path.GetTempPath() + dirtonamame);
                }
                ZipFile.CreateFromDirectory(name, Path.GetTempPath() + dirtonamame);
                return true;
            }
            catch
            {
                return false;
            }

        }
        public bool Unzip(string name)
        {
            try
            {
                var dirtonamame = name.Split('.').FirstOrDefault();

                if (Directory.Exists(dirtonamame) == false)
                {
                    Directory.CreateDirectory(dirtonamame);
                }
                ZipFile.ExtractToDirectory(name, dirtonamame);
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
    }
}
