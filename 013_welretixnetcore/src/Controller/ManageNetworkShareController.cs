using welreTix.netcore;

using Microsoft.Extensions.Logging;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace welreTix.netcore.Controller
{
    public static class NetworkShareController
    {
        #region Dlls & Constants
        /// <summary>
        /// The function directly invokes WNetUseConnection Windows Networking API
        /// </summary>
        /// <param name="hwndOwner">
        /// A handle to the owner window for any dialog boxes that this function displays.
        /// </param>
        /// <param name="lpNetResource">
        /// A pointer to a NETRESOURCE structure that specifies details about the proposed connection.
        /// </param>
        /// <param name="lpPassword">
        /// A pointer to the password to be used for establishing the connection.
        /// </param>
        /// <param name="lpUserID">
        /// A pointer to the user name to be used for establishing the connection.
        /// </param>
        /// <param name="dwFlags">
        /// Flags that indicate whether to save connection information or register the connection with any
        /// Windows-based services that deal with network connections.
        /// </param>
        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult);

        /// <summary>
        /// The function directly imports WNetCancelConnection windows networking
        /// </summary>
        /// <param name="lpName">
        /// A pointer to a constant null-terminated string that specifies the name of either the redirected
        /// local device or the remote network resource to disconnect from.
        /// 
        /// If this parameter specifies a redirected local device, the function will disconnect the device redirection.
        /// If this parameter specifies a remote network resource, the function cancels remembered
        /// connections that are not currently in use.
        /// </param>
        /// <param name="fForce">
        /// A value that specifies whether the disconnection should occur if there are open files or jobs 
        /// on the connection.
        /// 
        /// If this parameter is FALSE, the function fails if there are open files or jobs.
        /// </param>
        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection(
            string lpName,
            bool fForce);
        #endregion Dlls & Constants

        #region NetUseConnection ErrorCodes
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;
        private const int NO_ERROR = 0;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_ALREADY_ASSIGNED = 85;
        private const int ERROR_BAD_DEVICE = 1200;
        private const int ERROR_BAD_NET_NAME = 67;
        private const int ERROR_BAD_PROVIDER = 1204;
        private const int ERROR_CANCELLED = 1223;
        private const int ERROR_EXTENDED_ERROR = 1208;
        private const int ERROR_INVALID_ADDRESS = 487;
        private const int ERROR_INVALID_PARAMETER = 87;
        private const int ERROR_INVALID_PASSWORD = 1216;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int ERROR_NO_NET_OR_BAD_PATH = 1203;
        private const int ERROR_NO_NETWORK = 1222;
        private const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219; // user passed illegal username & network connect fails
        private const int ERROR_BAD_PROFILE = 1206;
        private const int ERROR_CANNOT_OPEN_PROFILE = 1205;
        private const int ERROR_DEVICE_IN_USE = 2404;
        private const int ERROR_NOT_CONNECTED = 2250;
        private const int ERROR_OPEN_FILES = 2401;
        #endregion

        #region ONLY NetUseConnection METHOD
        /// <summary>
        /// Connects to a network share with the given credentials.
        /// Returns null on success, otherwise an error message.
        /// </summary>
        /// <param name="uri">
        /// The UNC network data source, currently doesn't throw errors
        /// if incorrect formatting is supplied.
        /// </param>
        /// <param name="username">
        /// The username used for the network connection.
        /// </param>
        /// <param name="password">
        /// The password used for the network connection.
        /// </param>
        public static string ConnectToShare(string uri, string username, string password)
        {
            // The NETRESOURCE field defaults are kept except the type and remote name. dwScope and
            // dwUsage stay 0.
            var resource = new NETRESOURCE();
            resource.dwType = RESOURCETYPE_DISK;
            resource.lpRemoteName = uri;

            // The flags are 0, so CONNECT_UPDATE_PROFILE is not set and the connection is not
            // remembered after logoff. No local name is given, so no drive letter is mapped.
            int ret = WNetUseConnection(IntPtr.Zero, resource, password, username, 0, null, null, null);

            if (ret == 0/*NO_ERROR*/)
            {
                return null;
            }

            return GetError(ret);
        }

        /// <summary>
        /// Disconnects from a network share.
        /// Returns null on success, otherwise an error message.
        /// </summary>
        /// <param name="uri">
        /// The UNC network data source, currently doesn't throw errors
        /// if incorrect formatting is supplied.
        /// </param>
        /// <param name="force">
        /// Whether to disconnect even if there are open files or jobs on the connection.
        /// </param>
        public static string DisconnectFromShare(string uri, bool force)
        {
            // When the name is a remote resource and force is false, the call fails while files or
            // jobs are open on the connection.
            int ret = WNetCancelConnection(uri, force);

            if (ret == 0/*NO_ERROR*/)
            {
                return null;
            }

            return GetError(ret);
        }
        #endregion ONLY NetUseConnection METHOD

        #region HELPER METHODS
        /// <summary>
        /// Returns a logical response on Windows Network response when checking network response
        /// and error codes.
        /// </summary>
        /// <param name="errNum">
        /// The error number to search the ERROR_LIST object for a match.
        /// </param>
        private static string GetError(int errNum)
        {
            // The first matching entry wins. Codes not in ERROR_LIST produce "Error: Unknown, "
            // followed by the number, for example "Error: Unknown, 53".
            foreach (ErrorClass er in ERROR_LIST)
            {
                if (er.num == errNum)
                {
                    return er.message;
                }
            }
            return "Error: Unknown, " + errNum.ToString();
        }

        /// <summary>
        /// Doubles backslashes and escapes single quotes for use inside a quoted WQL literal. Null
        /// becomes an empty string.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }
        #endregion HELPER METHODS

        #region Variables & Objects
        private static ErrorClass[] ERROR_LIST = new ErrorClass[] {
        new ErrorClass(ERROR_ACCESS_DENIED, "Error: Access Denied"),
        new ErrorClass(ERROR_ALREADY_ASSIGNED, "Error: Already Assigned"),
        new ErrorClass(ERROR_BAD_DEVICE, "Error: Bad Device"),
        new ErrorClass(ERROR_BAD_NET_NAME, "Error: Bad Net Name"),
        new ErrorClass(ERROR_BAD_PROVIDER, "Error: Bad Provider"),
        new ErrorClass(ERROR_CANCELLED, "Error: Cancelled"),
        new ErrorClass(ERROR_EXTENDED_ERROR, "Error: Extended Error"),
        new ErrorClass(ERROR_INVALID_ADDRESS, "Error: Invalid Address"),
        new ErrorClass(ERROR_INVALID_PARAMETER, "Error: Invalid Parameter"),
        new ErrorClass(ERROR_INVALID_PASSWORD, "Error: Invalid Password"),
        new ErrorClass(ERROR_MORE_DATA, "Error: More Data"),
        new ErrorClass(ERROR_NO_MORE_ITEMS, "Error: No More Items"),
        new ErrorClass(ERROR_NO_NET_OR_BAD_PATH, "Error: No Net Or Bad Path"),
        new ErrorClass(ERROR_NO_NETWORK, "Error: No Network"),
        new ErrorClass(ERROR_BAD_PROFILE, "Error: Bad Profile"),
        new ErrorClass(ERROR_CANNOT_OPEN_PROFILE, "Error: Cannot Open Profile"),
        new ErrorClass(ERROR_DEVICE_IN_USE, "Error: Device In Use"),
        new ErrorClass(ERROR_EXTENDED_ERROR, "Error: Extended Error"),
        new ErrorClass(ERROR_NOT_CONNECTED, "Error: Not Connected"),
        new ErrorClass(ERROR_OPEN_FILES, "Error: Open Files"),
        new ErrorClass(ERROR_SESSION_CREDENTIAL_CONFLICT, "Error: Credential Conflict")
        };
        #endregion Variables & Objects

        #region Objects
        /// <summary>
        /// The class is laid out sequentially so its fields match the native NETRESOURCE order.
        /// Being a class, it is passed to WNetUseConnection by reference as the API's pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }

        private struct ErrorClass
        {
            public int num;
            public string message;
            public ErrorClass(int num, string message)
            {
                this.num = num;
                this.message = message;
            }
        }
        #endregion Objects

        /// <summary>
        /// Adds an inherited read-and-execute allow rule for the named account to the folder's NTFS
        /// ACL. It returns false on any exception, including an unknown account or a missing
        /// folder.
        /// </summary>
        public static bool SetNtfsPermissions(string folderPath, string userAccount)
        {
            try
            {
                var dirInfo = new DirectoryInfo(folderPath);

                // Vorhandene ACL holen
                var dirSecurity = dirInfo.GetAccessControl(AccessControlSections.Access);

                // Benutzer und Rechte definieren
                var account = userAccount;
                var rights = FileSystemRights.ReadAndExecute;

                var rule = new FileSystemAccessRule(
                    account,
                    rights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                bool modified;
                // ModifyAccessRule merges with an existing matching rule, and modified false is
                // only logged. SetAccessControl still runs, so the method returns true in that
                // case.
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out modified);

                if (!modified)
                {
                    GlobalData.logger.LogWarning("NTFS-Berechtigung konnte nicht hinzugefügt werden – möglicherweise bereits vorhanden.");
                }

                // Änderungen anwenden
                dirInfo.SetAccessControl(dirSecurity);

                GlobalData.logger.LogInformation($"NTFS-Berechtigung für '{userAccount}' auf '{folderPath}' erfolgreich gesetzt.");
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("NetworkShareController | SetNtfsPermissions | EX : " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set NTFS-Permissions by using the SID of a user (Thread Impersonation is needed)
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="sidString"></param>
        /// <returns></returns>
        public static bool SetNtfsPermissionsBySid(string folderPath, string sidString)
        {
            try
            {
                // An invalid SID string throws here and is reported as false by the catch below.
                var sid = new SecurityIdentifier(sidString);
                var dirInfo = new DirectoryInfo(folderPath);

                var dirSecurity = dirInfo.GetAccessControl(AccessControlSections.Access);

                var rights = FileSystemRights.ReadAndExecute;

                var rule = new FileSystemAccessRule(
                    sid,
                    rights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);

                bool modified;
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out modified);

                if (!modified)
                {
                    GlobalData.logger.LogWarning("NTFS-Berechtigung konnte nicht gesetzt werden für SID '" + sidString + "'.");
                }

                dirInfo.SetAccessControl(dirSecurity);
                GlobalData.logger.LogInformation($"NTFS-Berechtigung für SID '{sidString}' auf '{folderPath}' erfolgreich gesetzt.");
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("SetNtfsPermissionsBySid | EX: " + ex.Message);
                return false;
            }

            return true;
        }

        public static bool ShareDirectory(string folderPath, bool withUpdate)
        {
            try
            {
                // The share name is the last path segment. For "D:\Images\Scan" this is "Scan".
                // With a trailing backslash it is empty, and Create then gets an empty name.
                string shareName = folderPath.Split('\\').Last();

                GlobalData.logger.LogInformation("shareName: " + shareName);

                ManagementClass shareClass = new ManagementClass("Win32_Share");
                ManagementBaseObject inParams = shareClass.GetMethodParameters("Create");

                inParams["Description"] = string.Empty;
                inParams["Name"] = shareName;
                inParams["Path"] = folderPath;
                // Type 0 asks Win32_Share.Create for a disk drive share.
                inParams["Type"] = 0;

                ManagementBaseObject outParams = shareClass.InvokeMethod("Create", inParams, null);

                // Create reports failure through ReturnValue, not by throwing. Only 0 counts as
                // success, and every other value falls through to return false without a server
                // update.
                uint shareReturn = (uint)outParams.Properties["ReturnValue"].Value;

                GlobalData.logger.LogInformation($"ShareDirectory {folderPath} returnValue {shareReturn}");

                if (shareReturn == 0)
                {
                    GlobalData.logger.LogInformation("Der Ordner " + folderPath + " wurde erfolgreich freigegeben.");

                    // The server is told the folder is Free only after Create returned 0. An
                    // exception thrown by the update is caught below and makes the method return
                    // false even though the share exists.
                    if (withUpdate)
                    {
                        var folderDto = new welreTix.netcore.Data.DeviceImageFilesFolderDto()
                        {
                            DeviceId = GlobalData.DeviceId,
                            FolderName = shareName,
                            FolderPath = folderPath,
                            NetworkAccess = welreTix.netcore.Data.FolderNetworkAccess.Free
                        };
                        GlobalData.Connection.UpdateImageFileFolderNetworkState(folderDto);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("ShareDirectory: " + ex.Message);
            }

            return false;
        }

        public static bool RemoveNetworkShare(string sharePath)
        {
            bool found = false;
            try
            {
                // The share is looked up by the last path segment only, so any share with that
                // name is deleted, whatever folder it points to.
                string shareName = sharePath.Split('\\').Last();

                // Suche den Share basierend auf dem Namen
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Share WHERE Name = '" + EscapeWql(shareName) + "'"))
                {
                    using (ManagementObjectCollection shares = searcher.Get())
                    {
                        foreach (ManagementObject share in shares)
                        {
                            // Wenn die Freigabe gefunden wurde, führe die "Delete"-Methode aus
                            share.InvokeMethod("Delete", null);
                            GlobalData.logger.LogInformation("Freigabe '" + sharePath + "' wurde erfolgreich entfernt.");

                            found = true;
                        }

                        if (!found)
                        {
                            GlobalData.logger.LogInformation("Freigabe '" + sharePath + "' wurde nicht gefunden.");
                        }
                    }
                }

                // The server is set to None only when a share was found. If nothing matched, the
                // server state is left as it was.
                if (found)
                {
                    var folderDto = new welreTix.netcore.Data.DeviceImageFilesFolderDto()
                    {
                        DeviceId = GlobalData.DeviceId,
                        FolderName = shareName,
                        FolderPath = sharePath,
                        NetworkAccess = welreTix.netcore.Data.FolderNetworkAccess.None
                    };
                    GlobalData.Connection.UpdateImageFileFolderNetworkState(folderDto);
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged at information level and the method returns whatever
                // found was at the point of failure.
                GlobalData.logger.LogInformation("Fehler beim Entfernen der Freigabe: " + ex.Message);
            }

            return found;
        }

        /// <summary>
        /// Hinzufügen eines Benutzers zur Share und Vergabe von Rechten 
        /// funktioniert aber nur in Verbindung mit ShareDirectory
        /// </summary>
        /// <param name="shareName"></param>
        /// <param name="userName"></param>
        /// <param name="permissions"></param>
        public static bool SetSharePermissions(string shareName, string userName, string permissions)
        {
            try
            {
                // Suche die Freigabe nach Namen
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalShareSecuritySetting WHERE Name = '" + EscapeWql(shareName) + "'"))
                {
                    // If no share has this name the loop never runs and the method returns true
                    // without changing anything. When it does run, the first failing share throws
                    // and stops the rest.
                    foreach (ManagementObject securitySetting in searcher.Get())
                    {
                        // Hole den aktuellen Security Descriptor
                        ManagementBaseObject outParams = securitySetting.InvokeMethod("GetSecurityDescriptor", null, null);

                        // The descriptor is read first so its other fields are kept when it is
                        // written back with the new DACL.
                        if (outParams == null || outParams["Descriptor"] == null)
                        {
                            throw new Exception("Security descriptor konnte nicht abgerufen werden.");
                        }

                        ManagementBaseObject securityDescriptor = (ManagementBaseObject)outParams["Descriptor"];

                        // Hole den SID des Benutzers
                        var account = new NTAccount(userName);
                        // Translate throws IdentityNotMappedException for an unknown name, which
                        // the outer catch turns into a false return.
                        var sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
                        byte[] sidBytes = new byte[sid.BinaryLength];
                        sid.GetBinaryForm(sidBytes, 0);

                        // Erstelle ACE (Access Control Entry)
                        ManagementObject ace = new ManagementClass(new ManagementPath("Win32_Ace"), null).CreateInstance();
                        ManagementObject trustee = new ManagementClass(new ManagementPath("Win32_Trustee"), null).CreateInstance();

                        trustee["Name"] = userName.Contains("\\") ? userName.Split('\\')[1] : userName;
                        trustee["Domain"] = userName.Contains("\\") ? userName.Split('\\')[0] : Environment.MachineName;
                        trustee["SID"] = sidBytes;
                        // The mask is the read value only for "Read", compared without case. Any
                        // other text, including a misspelling, grants the full-access mask.
                        ace["AccessMask"] = permissions.Equals("Read", StringComparison.OrdinalIgnoreCase) ? 1179817 : 1245631; // Read or Full Access
                        ace["AceType"] = 0; // Access Allowed
                        ace["AceFlags"] = 3; // Objekt wird gevererbt
                        ace["Trustee"] = trustee;

                        // ACL aktualisieren
                        var existingDacl = securityDescriptor["DACL"] as ManagementBaseObject[];
                        securityDescriptor["DACL"] = (existingDacl ?? new ManagementBaseObject[0]).Concat(new ManagementBaseObject[] { ace }).ToArray();

                        // Neue Sicherheitsbeschreibung setzen
                        ManagementBaseObject inParams = securitySetting.GetMethodParameters("SetSecurityDescriptor");
                        inParams["Descriptor"] = securityDescriptor;

                        ManagementBaseObject setResult = securitySetting.InvokeMethod("SetSecurityDescriptor", inParams, null);

                        // SetSecurityDescriptor reports failure in ReturnValue, not by throwing. A
                        // nonzero value is turned into an exception so it takes the false path.
                        uint returnValue = (uint)setResult.Properties["ReturnValue"].Value;
                        if (returnValue != 0)
                        {
                            throw new Exception($"SetSecurityDescriptor fehlgeschlagen mit Fehlercode {returnValue}.");
                        }

                        GlobalData.logger.LogInformation($"Freigabe '{shareName}' erfolgreich angepasst. {userName} hat nun {permissions}-Rechte.");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("Fehler beim Anpassen der Freigabe: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shares through net.exe rather than WMI. An existing share with the same name is reused
        /// only if it points at folderPath, in which case only the read grant is added. Otherwise a
        /// new share is created with read for the resolved user.
        /// </summary>
        public static bool ShareDirectoryWithNet(string folderPath, string shareName, string userName)
        {
            try
            {
                string effectiveUser = ResolveShareUser(userName);

                // ShareExists, SharePointsToPath and ShareUserHasPermission each start their own
                // "net share" run, so one call can launch net.exe up to four times.
                if (ShareExists(shareName))
                {
                    // Share existiert – Pfad prüfen, dann Benutzer ergänzen
                    if (!SharePointsToPath(shareName, folderPath))
                    {
                        GlobalData.logger.LogError($"Freigabe '{shareName}' existiert bereits, zeigt aber nicht auf '{folderPath}'.");
                        return false;
                    }

                    if (ShareUserHasPermission(shareName, effectiveUser))
                    {
                        GlobalData.logger.LogInformation($"Benutzer '{effectiveUser}' ist bereits in der Freigabe '{shareName}' berechtigt.");
                        return true;
                    }

                    return GrantSharePermission(shareName, effectiveUser);
                }

                // Share neu anlegen
                return CreateShare(folderPath, shareName, effectiveUser);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("ShareDirectoryWithNet | EX: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Empty or whitespace names become "Everyone". A name that cannot be mapped to a SID falls
        /// back to "Authenticated Users", so the returned name has already been checked by
        /// translation, except for the fallback itself.
        /// </summary>
        private static string ResolveShareUser(string userName)
        {
            // Ohne Benutzernamen wird "Everyone" verwendet, ansonsten in der Form "Domäne\Benutzer" oder "Machine\Benutzer"
            string effectiveUser = string.IsNullOrWhiteSpace(userName) ? "Everyone" : userName;

            // Prüfen, ob sich der Name in eine SID auflösen lässt
            try
            {
                // The result is discarded; the call only proves the name maps to a SID. Exceptions
                // other than IdentityNotMappedException go to the caller.
                new NTAccount(effectiveUser).Translate(typeof(SecurityIdentifier));
                return effectiveUser;
            }
            catch (IdentityNotMappedException)
            {
                GlobalData.logger.LogWarning("Benutzername '" + effectiveUser + "' konnte nicht aufgelöst werden. Fallback auf 'Authenticated Users'.");
                return "Authenticated Users";
            }
        }

        private static bool ShareExists(string shareName)
        {
            var result = RunCmd("share", shareName);
            return result.ExitCode == 0;
        }

        private static bool SharePointsToPath(string shareName, string folderPath)
        {
            var result = RunCmd("share", shareName);
            if (result.ExitCode != 0)
                return false;

            // net share Ausgabe enthält den Pfad – Backslashes vereinheitlichen
            string normalizedOutput = result.Output.Replace("/", "\\").ToLowerInvariant();
            // GetFullPath resolves relative parts, and the trailing backslash is trimmed. For
            // example "C:\Data\Img\" becomes "c:\data\img", which is then looked for anywhere in
            // the lowered output.
            string normalizedPath = System.IO.Path.GetFullPath(folderPath).TrimEnd('\\').ToLowerInvariant();

            return normalizedOutput.Contains(normalizedPath);
        }

        private static bool CreateShare(string folderPath, string shareName, string effectiveUser)
        {
            var result = RunCmd("share", $"{shareName}={folderPath}", $"/grant:{effectiveUser},READ");

            if (result.ExitCode != 0)
            {
                GlobalData.logger.LogError($"net share create Fehler (ExitCode {result.ExitCode}) | Output: {result.Output} | Error: {result.Error}");
                return false;
            }

            GlobalData.logger.LogInformation($"Freigabe '{shareName}' erfolgreich erstellt für '{effectiveUser}' auf '{folderPath}'.");
            return true;
        }

        private static bool GrantSharePermission(string shareName, string effectiveUser)
        {
            var result = RunCmd("share", shareName, $"/grant:{effectiveUser},READ");

            if (result.ExitCode != 0)
            {
                GlobalData.logger.LogError($"net share grant Fehler (ExitCode {result.ExitCode}) | Output: {result.Output} | Error: {result.Error}");
                return false;
            }
            GlobalData.logger.LogInformation($"Berechtigung für '{effectiveUser}' auf Freigabe '{shareName}' gesetzt.");
            return true;
        }

        private static bool ShareUserHasPermission(string shareName, string effectiveUser)
        {
            var result = RunCmd("share", shareName);
            if (result.ExitCode != 0)
                return false;

            // Der Benutzername taucht in der Ausgabe der Freigabe auf
            string output = result.Output ?? string.Empty;
            // This is a case-insensitive substring test on the whole text of "net share <name>",
            // not a parse of the permission list.
            return output.Contains(effectiveUser, StringComparison.OrdinalIgnoreCase);
        }

        private sealed record CmdResult(int ExitCode, string Output, string Error);

        /// <summary>
        /// Runs net.exe with the given arguments and no window, and returns its exit code with the
        /// captured standard output and error text. A nonzero exit code is the only failure signal
        /// the callers check.
        /// </summary>
        private static CmdResult RunCmd(params string[] args)
        {
            var psi = new ProcessStartInfo("net.exe")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // Each argument goes into ArgumentList, which quotes it on its own. A share name or
            // path with spaces therefore reaches net.exe as one argument, and a null argument
            // becomes an empty one.
            foreach (var arg in args)
            {
                psi.ArgumentList.Add(arg ?? string.Empty);
            }

            // Both streams are read to the end before WaitForExit, so ExitCode is only read once
            // net.exe has closed its output.
            using var proc = Process.Start(psi)!;
            string output = proc.StandardOutput.ReadToEnd();
            string error = proc.StandardError.ReadToEnd();
            proc.WaitForExit();

            return new CmdResult(proc.ExitCode, output, error);
        }
    }

    #region UserFolderData
    public class UserFolderData
    {
        public string FolderPath { get; set; }
        public string UserName { get; set; }
        public Guid UserReferenceId { get; set; }
    }
    #endregion UserFolderData
}
