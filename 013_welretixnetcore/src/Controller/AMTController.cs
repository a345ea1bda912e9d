/*
 * Manages AMT on this machine and reports its state to the server through GlobalData.Connection,
 * covering detection, activation and deactivation through AMTAuthController, and device
 * operations. Most operations launch one of two helper executables with user, decrypted password,
 * machine or target address, command and data as arguments, and take exit code 0 as success. A
 * boolean flag picks both the helper (amtPathNew or amtPath) and, through IsAdmin, the user name
 * ("admin" or "deviceadmin"). The parameterless KVM methods instead use the shared HLAPI instance
 * in amt, which InitializeHLAPI must create first. Full redirection and StopProccess coordinate
 * with other code through GlobalData.CurrentDeployments.
 */
using Intel.Manageability;
using welreTix.netcore;
using welreTix.netcore.Data;
using HardwareLibrary = welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Controller;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security;
using Intel.Manageability.KVM;

namespace welreTix.netcore.Controller;

public static class AMTController
{
    /// <summary>
    /// Configuration tool driven with "/Output console ..." arguments; only CheckForAMT_OLD,
    /// ConfigureAMT_OLD and UnConfigureAMT_OLD use it.
    /// </summary>
    private static string acuPath = Path.Combine(GlobalData.PATH_AGENT_HOME, "ACUConfig.exe");
    /// <summary>
    /// Tool run only by CreateAmtSetupFile.
    /// </summary>
    private static string usbFilePath = Path.Combine(GlobalData.PATH_AGENT_HOME, "USBFile.exe");
    /// <summary>
    /// Profile file handed to the configuration tool's ConfigAMT command in ConfigureAMT_OLD, where
    /// it is wrapped in quotes so a space in the agent home path stays inside one argument.
    /// </summary>
    private static string cfgPath = Path.Combine(GlobalData.PATH_AGENT_HOME, "initAMT.xml");

    /// <summary>
    /// Helper taken when the version flag is false; CheckAmtConnection() without parameters and
    /// ChangePowerState always use it, and StartStorageRedirection uses it unless the target's
    /// NewConfigurationMethod is true.
    /// </summary>
    private static string amtPath = Path.Combine(GlobalData.PATH_AGENT_HOME, "amt",
        "welreTix.amt.exe");

    /// <summary>
    /// Helper taken when the version flag is true; StartFullRedirection always uses it.
    /// </summary>
    private static string amtPathNew = Path.Combine(GlobalData.PATH_AGENT_HOME, "amtnew",
        "welreTix.amtnew.exe");

    /// <summary>
    /// Shared HLAPI connection, written only by InitializeHLAPI and read by CheckPort,
    /// SetDefaultPort(), RemoveDefault() and SetAlarmClock; every reader uses whatever instance the
    /// last successful initialization left.
    /// </summary>
    private static IAMTInstance amt = null;

    /// <summary>
    /// Returns true only when the factory hands back an instance. A null result logs and returns
    /// false, and a ManageabilityException is logged and gives false; exceptions of other types are
    /// not caught and reach the caller.
    /// </summary>
    private static bool InitializeHLAPI(string host, string user, SecureString pw)
    {
        try
        {
            // Clearing first means that if CreateEX throws, amt is left null rather than still
            // holding the instance from an earlier successful call.
            amt = null;
            amt = AMTInstanceFactory.CreateEX(new Intel.Manageability.ConnectionInfoEX(host, user, pw));
            if (amt == null)
            {
                GlobalData.logger.LogInformation("Init HLAPI: amt = null");
                return false;
            }
            else
                GlobalData.logger.LogInformation("Init HLAPI!");
        }
        catch (Intel.Manageability.Exceptions.ManageabilityException ex)
        {
            GlobalData.logger.LogError("InitializeHLAPI: " + ex);
            return false;
        }

        return true;
    }

    /// <summary>
    /// True only when the KVM capabilities report both the default port and the opt-in policy as
    /// enabled. Because the amt dereference sits inside the try, a null amt or any failing call
    /// gives false, the same as a disabled port.
    /// </summary>
    private static bool CheckPort()
    {
        KVMCapabilities kvmD = null;
        try
        {
            kvmD = amt.KVMSetup.GetCapabilities();
        }
        catch (Exception ex)
        {
            GlobalData.logger.LogError("CheckPort: " + ex);
            return false;
        }

        if (kvmD != null)
        {
            return kvmD.IsDefaultPortEnable && kvmD.OptInPolicyEnable ? true : false;
        }


        return false;
    }

    /// <summary>
    /// Three-state result: false when the firewall rule for port 5900 cannot be added, null when
    /// one of the AMT calls throws, and true otherwise. When CheckPort already reports the port and
    /// opt-in as enabled, no AMT call is made. With amt still null, CheckPort gives false and
    /// SetOptInPolicy then throws, so the result is null.
    /// </summary>
    public static bool? SetDefaultPort()
    {
        if (FireWallManager.AddRulePort(5900, false, true))
        {
            if (!CheckPort())
            {
                try
                {
                    // Opt-in is set before the ports; if it fails the method returns null at once
                    // and the port state is left unchanged.
                    amt.KVMSetup.SetOptInPolicy(true);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetDefaultPort set opt in: " + ex);
                    return null;
                }

                try
                {
                    // Enables both the secure and the non-secure ports, after which CheckPort can
                    // report the default port as enabled.
                    amt.KVMSetup.SetPortsState(KVMPortsState.BothSecureAndNonsecure);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetDefaultPort set port: " + ex);
                    return null;
                }
            }

            return true;
        }
        else
            return false;
    }


    /// <summary>
    /// Loads the device's configuration info (null gives false) and its feature configuration, then
    /// runs the action chosen by amtFeature. The result is true whenever the configuration info
    /// exists; the outcome of each helper call is not reflected in it. isPathVersion is passed on
    /// unchanged to pick the helper and user.
    /// </summary>
    public static async Task<bool> DoAmtAction(AmtFeatureEnum amtFeature, bool isPathVersion = true)
    {
        IntelvProDeviceConfigurationInfoDto configInfo =
            await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
        if (configInfo == null)
        {
            return false;
        }

        IntelvProFeatureConfigurationsDto featureData =
            await GlobalData.Connection.GetIntelvProDeviceFeatureConfig();
        AMTAuthController aMTLeaveController = new AMTAuthController();

        switch (amtFeature)
        {
            case AmtFeatureEnum.SetWifiProfile:
                // WlanProfileJson holds the whole profile list; a null or empty list skips both
                // the helper calls and the write-back below.
                var wifiProfiles =
                    JsonConvert.DeserializeObject<List<IntelvProWlanProfile>>(featureData.WlanProfileJson);

                if (wifiProfiles != null && wifiProfiles.Count > 0)
                {
                    foreach (IntelvProWlanProfile wifiProfile in wifiProfiles)
                    {
                        {
                            // New and Updated profiles are sent to AMT, then set to None so the
                            // list written back no longer marks them for sending.
                            if (wifiProfile.Status == IntelvProWlanProfileStatus.New ||
                                wifiProfile.Status == IntelvProWlanProfileStatus.Updated)
                            {
                                SetAmtWifiProfile(configInfo, wifiProfile, isPathVersion);
                                wifiProfile.Status = IntelvProWlanProfileStatus.None;
                            }

                            // Checked after the first branch, so a profile just reset to None is
                            // never deleted in the same pass.
                            if (wifiProfile.Status == IntelvProWlanProfileStatus.Deleted)
                            {
                                DeleteAmtWifiProfile(configInfo, wifiProfile, isPathVersion);
                            }
                        }
                    }

                    // For example, a list of New A, Deleted B and None C is written back as None A
                    // and None C.
                    wifiProfiles.RemoveAll(x => x.Status == IntelvProWlanProfileStatus.Deleted);

                    string jsonResultStr = JsonConvert.SerializeObject(wifiProfiles);
                    featureData.WlanProfileJson = jsonResultStr;
                    // Stores the whole feature configuration, with the rewritten profile list,
                    // back on the server.
                    await GlobalData.Connection.SetIntelvProDeviceFeatureConfig(featureData);
                }

                break;

            // Any enum value not listed here falls through without action and the method still
            // returns true.
            case AmtFeatureEnum.AlarmClock:
                SetAlarmClock(featureData, configInfo, isPathVersion);
                break;

            case AmtFeatureEnum.SetNextBootSource:
                SetNextBootSource(configInfo, isPathVersion);
                break;
        }

        return true;
    }

    /// <summary>
    /// With OnTimer set, runs the helper's AlarmClock command for today's date at the timer's hours
    /// and minutes; without it, clears all alarm clocks through DeleteAlarmClocks. Returns true
    /// only when the helper exits with 0.
    /// </summary>
    private static bool SetAlarmClock(IntelvProFeatureConfigurationsDto featureData,
        IntelvProDeviceConfigurationInfoDto configData,
        bool isPathVersion)
    {
        // Reads amt.AlarmClock only for its value, which is never used; amt stays null unless
        // InitializeHLAPI has run.
        var configState = amt?.AlarmClock;
        // The same flag also feeds IsAdmin below, so the new helper is always paired with "admin"
        // and the old one with "deviceadmin".
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        if (featureData.OnTimer != null)
        {
            // Hours and minutes are two digits with a colon, for example 7:05 gives
            // "2024-3-9T07:05:00", the form the helper's Convert.ToDateTime reads. Month and day
            // are not zero-padded.
            string onTimerConfig =
                $"{DateTime.Now.Year}-{DateTime.Now.Month}-{DateTime.Now.Day}T{(int)featureData.OnTimer?.Hours:D2}:{(int)featureData.OnTimer?.Minutes:D2}:00";

            // Arguments are space-separated: user, decrypted device credential, machine name,
            // command, then the start time.
            using (Process adminProcess = new Process()
                   {
                       StartInfo = new ProcessStartInfo()
                       {
                           FileName = amtinterimPath,
                           Arguments =
                               $"{IsAdmin(isPathVersion)} {HardwareLibrary.Utils.DecryptKey(configData.Credentials, "AgentDeviceKey")} {Environment.MachineName} AlarmClock {onTimerConfig}",
                           UseShellExecute = false,
                           RedirectStandardOutput = true,
                           CreateNoWindow = true
                       }
                   })
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    // ExitCode is read before Close because Close releases the process information
                    // and ExitCode can no longer be read after it.
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }

                    GlobalData.logger.LogInformation("SetAlarmClock!");
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetDefaultAlarm: " + ex);
                    // Close is attempted again but any error from it is ignored, so every failure
                    // on this path ends as false.
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }


        // Reached only when OnTimer is null, so an empty timer removes every alarm clock rather
        // than leaving them in place.
        return DeleteAlarmClocks(configData, isPathVersion);
    }

    /// <summary>
    /// Runs the helper's DeleteAlarmClocks command on this machine with the user and helper picked
    /// by isPathVersion. True only on exit code 0; a start failure or other exception is logged and
    /// gives false.
    /// </summary>
    public static bool DeleteAlarmClocks(IntelvProDeviceConfigurationInfoDto configData,
        bool isPathVersion)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;

        var q = new Process()
        {
            StartInfo = new ProcessStartInfo()
            {
                FileName = amtinterimPath,
                Arguments =
                    $"{IsAdmin(isPathVersion)} {HardwareLibrary.Utils.DecryptKey(configData.Credentials, "AgentDeviceKey")} {Environment.MachineName} DeleteAlarmClocks",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        using (Process adminProcess = q)
        {
            try
            {
                adminProcess.Start();
                adminProcess.WaitForExit();
                int exitCode = adminProcess.ExitCode;
                adminProcess.Close();
                if (exitCode != 0)
                {
                    return false;
                }

                GlobalData.logger.LogInformation("DeleteAlarmClocks!");
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("DeleteAlarmClocks: " + ex);
                try
                {
                    adminProcess.Close();
                }
                catch
                {
                }

                return false;
            }
        }
    }


    /// <summary>
    /// Runs the helper's SetNextBootSource command on this machine, with the helper path logged
    /// first. True only on exit code 0, false on a non-zero code or a logged exception.
    /// </summary>
    public static bool SetNextBootSource(IntelvProDeviceConfigurationInfoDto configData,
        bool isPathVersion)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        var q = new Process()
        {
            StartInfo = new ProcessStartInfo()
            {
                FileName = amtinterimPath,
                Arguments =
                    $"{IsAdmin(isPathVersion)} {HardwareLibrary.Utils.DecryptKey(configData.Credentials, "AgentDeviceKey")} {Environment.MachineName} SetNextBootSource",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        using (Process adminProcess = q)
        {
            try
            {
                GlobalData.logger.LogInformation(adminProcess.StartInfo.FileName);
                adminProcess.Start();
                adminProcess.WaitForExit();
                int exitCode = adminProcess.ExitCode;
                adminProcess.Close();
                if (exitCode != 0)
                {
                    return false;
                }

                GlobalData.logger.LogInformation("SetNextBootSource!");
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("SetNextBootSource: " + ex);
                try
                {
                    adminProcess.Close();
                }
                catch
                {
                    // If Close itself throws here, that exception is rethrown to the caller
                    // instead of the method returning false.
                    throw;
                }

                return false;
            }
        }
    }

    /// <summary>
    /// Starts storage redirection on another device: fetches that device's configuration and
    /// connection string, probes it with FindPort, then launches the helper with
    /// StorageRedirectionBoot (reboot true) or StorageRedirection and an optional storage path. The
    /// helper is started but not awaited, so true only means it was launched. An empty address
    /// returns true without launching anything; any exception is logged and gives false.
    /// </summary>
    public static async Task<bool> StartStorageRedirection(Guid targetDeviceId, string? storagePath, bool reboot)
    {
        try
        {
            IntelvProDeviceConfigurationInfoDto targetInfo =
                await GlobalData.Connection.GetIntelvProDeviceConfigurationInfoForGateWay(targetDeviceId);
            var targetIp = await HardwareLibrary.Utils.GetConnectionsString(targetDeviceId);

            // The connection string's Key is used as the target IP address, both for FindPort and
            // as the helper's address argument.
            if (targetIp.Key != string.Empty)
            {
                GlobalData.logger.LogInformation("StartStorageRedirection: targedIp > " + targetIp.Key);
                string command = string.Empty;
                AMTAuthController aMTLeaveController = new AMTAuthController();
                // Null means neither probed port accepted a connection within its time limit, so
                // nothing is launched.
                var resultPort = await FindPort(targetIp.Key);
                if (resultPort == null)
                {
                    return false;
                }

                bool isPort = (bool)resultPort;
                string amtinterimPath = amtPath;
                string isAdmin = "deviceadmin";
                // A null NewConfigurationMethod counts as false: old helper with "deviceadmin".
                if (targetInfo.NewConfigurationMethod != null && (bool)targetInfo.NewConfigurationMethod)
                {
                    isAdmin = "admin";
                    amtinterimPath = amtPathNew;
                }


                if (reboot)
                {
                    command = "StorageRedirectionBoot";
                }
                else
                {
                    command = "StorageRedirection";
                }


                using (Process adminProcess = new Process()
                       {
                           StartInfo = new ProcessStartInfo()
                           {
                               FileName = amtinterimPath,
                               UseShellExecute = false,
                               RedirectStandardOutput = true,
                               CreateNoWindow = true
                           }
                       })
                {
                    // ArgumentList quotes each entry on its own, so a password or path with spaces
                    // stays one argument; a null decrypted credential becomes an empty string so
                    // the later arguments keep their positions.
                    adminProcess.StartInfo.ArgumentList.Add(isAdmin);
                    adminProcess.StartInfo.ArgumentList.Add(
                        HardwareLibrary.Utils.DecryptKey(targetInfo.Credentials, "AgentDeviceKey") ?? string.Empty);
                    adminProcess.StartInfo.ArgumentList.Add(targetIp.Key);
                    adminProcess.StartInfo.ArgumentList.Add(command);
                    if (!string.IsNullOrEmpty(storagePath))
                    {
                        adminProcess.StartInfo.ArgumentList.Add(storagePath);
                    }

                    GlobalData.logger.LogInformation(adminProcess.StartInfo.FileName);
                    // Disposing the Process at the end of the using block releases only the
                    // handle; the started helper keeps running.
                    adminProcess.Start();

                    GlobalData.logger.LogInformation("StartStorageRedirection!");
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            GlobalData.logger.LogError("StartStorageRedirection: " + ex);
            return false;
        }
    }

    /// <summary>
    /// Firewall removal failing gives false; an AMT call throwing gives null. When CheckPort
    /// reports the port as already off, true is returned without any AMT call.
    /// </summary>
    public static bool? RemoveDefault()
    {
        if (FireWallManager.RemoveRuleAndPort(5900, false, false))
        {
            if (CheckPort())
            {
                try
                {
                    // Opt-in is turned off before the ports are switched to secure only; a failure
                    // here returns null and leaves the port state as it was.
                    amt.KVMSetup.SetOptInPolicy(false);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("RemoveDefault remove default port: " + ex);
                    return null;
                }

                try
                {
                    amt.KVMSetup.SetPortsState(KVMPortsState.OnlySecure);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("InitializeHLAPI: " + ex);
                    return null;
                }

                return false;
            }

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// In test-device mode, reports AMT info from GetInfo with fixed flags. Otherwise waits 30
    /// seconds, starts the LMS service if installed but stopped, and builds a report with every
    /// capability off. If GetInfo gives null that report is sent and false returned; otherwise the
    /// report is filled from the configuration state, connection check, TDT checks and firmware
    /// version, then sent. An exception while filling is logged, no report is sent, and the result
    /// is still true.
    /// </summary>
    public static async Task<bool> CheckForAMT(bool? newConfig, bool amtTestActivated = false,
        bool isPathVersion = false)
    {
        AMTAuthController aMTLeaveController = new AMTAuthController();
        if (GlobalData.amtTestDevice)
        {
            AmtInfo amtInfo = await aMTLeaveController.GetInfo();
            GetConfiguredMode? state = amtInfo.GetConfigState();

            var amtCheckInfo = new IntelvProDeviceInfoDto();
            amtCheckInfo.DeviceId = GlobalData.DeviceId;
            amtCheckInfo.ChipsetInfo = "\tintel(r) amt version -" + amtInfo.Amt;
            amtCheckInfo.HasvProChipset = true;
            amtCheckInfo.TdtIsPossible = CheckIfCpuSupportsTdt();
            amtCheckInfo.AdminControlMode = false;
            amtCheckInfo.vProChipsetIsActive = amtTestActivated;
            amtCheckInfo.CanUseIntelDSA = true;
            amtCheckInfo.IsVirtualDevice = isVirtualMachine();
            amtCheckInfo.DsaServiceIsRunning = ManageServicesController.CheckIfServiceExists("DSAService");
            amtCheckInfo.MeiDriverIsRunning = ManageServicesController.CheckIfServiceExists("LMS");

            await GlobalData.Connection.InsertOrUpdateAmtStatus(amtCheckInfo);
        }
        else
        {
            GlobalData.logger.LogInformation("CheckForAMT");
            await Task.Delay(30000);
            GlobalData.logger.LogInformation("CheckForAMT - awaited");
            // The service is started only when it is installed and not already running; the result
            // of StartService is not checked.
            if (ManageServicesController.CheckIfServiceExists("LMS"))
            {
                if (!ManageServicesController.CheckIfServiceIsRunning("LMS"))
                {
                    GlobalData.logger.LogInformation("LMS exists and is not running");
                    GlobalData.logger.LogInformation("Start LMS");
                    ManageServicesController.StartService("LMS", 10000);
                }
            }

            // These defaults are what gets sent when GetInfo returns null, so on that path
            // TdtIsPossible goes out as false; the TDT fields are computed again inside the try
            // below.
            IntelvProDeviceInfoDto amtInfo = new IntelvProDeviceInfoDto();
            amtInfo.HasvProChipset = false;
            amtInfo.TdtIsPossible = CheckIfCpuSupportsTdt();

            amtInfo.DeviceId = GlobalData.DeviceId;
            amtInfo.ChipsetInfo = "";
            amtInfo.HasvProChipset = false;
            amtInfo.TdtIsPossible = false;
            amtInfo.AdminControlMode = false;
            amtInfo.vProChipsetIsActive = false;
            amtInfo.CanUseIntelDSA = false;
            amtInfo.IsVirtualDevice = isVirtualMachine();
            amtInfo.DsaServiceIsRunning = ManageServicesController.CheckIfServiceExists("DSAService");
            // DsaServiceIsRunning and MeiDriverIsRunning are filled from CheckIfServiceExists, so
            // they reflect whether the service is installed; CanUseIntelDSA follows the DSA one.
            if (amtInfo.DsaServiceIsRunning)
            {
                amtInfo.CanUseIntelDSA = true;
            }

            amtInfo.MeiDriverIsRunning = ManageServicesController.CheckIfServiceExists("LMS");

            AmtInfo amtIiNfo = await aMTLeaveController.GetInfo();
            if (amtIiNfo == null)
            {
                await GlobalData.Connection.InsertOrUpdateAmtStatus(amtInfo);
                return false;
            }

            // A null mode leaves HasvProChipset false, which skips the version and connection
            // checks below.
            GetConfiguredMode? mode = amtIiNfo.GetConfigState();
            amtInfo.ChipsetInfo = "intel(r) amt version - " + amtIiNfo.Amt;
            try
            {
                if (mode != null)
                {
                    amtInfo.HasvProChipset = true;
                    // Only CCM and ACM set a control-mode flag; any other mode still marks the
                    // chipset as present with both flags left false.
                    switch (mode)
                    {
                        case GetConfiguredMode.ActivatedinCCM:
                            amtInfo.UserControlMode = true;
                            break;
                        case GetConfiguredMode.ActivatedinACM:
                            amtInfo.AdminControlMode = true;
                            break;
                    }

                    // Reads the wired adapter's address and DHCP flag; an exception here or later
                    // in the block skips the report upload.
                    amtInfo.StaticIp = amtIiNfo.WiredAdapter.IpAddress;
                    amtInfo.StandartGateway = "";
                    amtInfo.SubNetMask = "";
                    amtInfo.DhcpMode = amtIiNfo.WiredAdapter.DhcpEnabled;
                    amtInfo.NewConfigurationMethod = newConfig;
                }

                if (amtInfo.HasvProChipset)
                {
                    // Major version from the AMT version text, for example "16.1.25" gives 16 and
                    // switches to the new helper, while "11.8.81" gives 11 and keeps the caller's
                    // flag.
                    var intelVersion = GetIntelVersion(amtIiNfo.Amt);
                    GlobalData.logger.LogInformation("GetIntelVersion: " + intelVersion);
                    // The flag can only be raised here, so a caller passing true keeps the new
                    // helper for older firmware too.
                    if (intelVersion >= 16)
                    {
                        isPathVersion = true;
                    }

                    // Active means the helper could log in as deviceadmin or, failing that, as
                    // admin with the device credential.
                    amtInfo.vProChipsetIsActive = await CheckAmtConnection(isPathVersion);
                    amtInfo.MeiDriverIsRunning = ManageServicesController.CheckIfServiceExists("LMS");
                }

                GlobalData.logger.LogInformation("CheckAMTresult: " + (mode is null ? "" : mode.ToString()));
                amtInfo.TdtIsPossible = CheckIfCpuSupportsTdt();
                amtInfo.TdtIsActive = CheckDriverInstalled("inteltdt");
                GlobalData.logger.LogInformation("TdtIsActive: " + amtInfo.TdtIsActive.ToString());
                // Besides the report, the shared GlobalData.IsTDTActiv flag is updated for the
                // rest of the agent.
                GlobalData.IsTDTActiv = amtInfo.TdtIsActive;

                amtInfo.FirmwareVersion = GetIntelFwVersion();
                await GlobalData.Connection.InsertOrUpdateAmtStatus(amtInfo);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("CheckForAMT: " + e);
            }
        }

        return true;
    }

    /// <summary>
    /// Older detection that parses the configuration tool's status output instead of calling
    /// AMTAuthController. Test-device mode sends fixed values. When the tool file is missing
    /// nothing is sent and the result is still true; exceptions while reading are logged and
    /// likewise end as true.
    /// </summary>
    public static async Task<bool> CheckForAMT_OLD(bool amtTestActivated = false)
    {
        if (GlobalData.amtTestDevice)
        {
            var amtInfo = new IntelvProDeviceInfoDto();
            amtInfo.DeviceId = GlobalData.DeviceId;
            amtInfo.ChipsetInfo = "\tintel(r) amt version - 11.8.81";
            amtInfo.HasvProChipset = true;
            amtInfo.TdtIsPossible = true;
            amtInfo.AdminControlMode = false;
            amtInfo.vProChipsetIsActive = amtTestActivated;
            amtInfo.CanUseIntelDSA = true;
            amtInfo.IsVirtualDevice = isVirtualMachine();
            amtInfo.DsaServiceIsRunning = ManageServicesController.CheckIfServiceExists("DSAService");
            amtInfo.MeiDriverIsRunning = ManageServicesController.CheckIfServiceExists("LMS");
            await GlobalData.Connection.InsertOrUpdateAmtStatus(amtInfo);
        }
        else
        {
            GlobalData.logger.LogInformation("CheckForAMT");
            await Task.Delay(30000);
            GlobalData.logger.LogInformation("CheckForAMT - awaited");
            if (ManageServicesController.CheckIfServiceExists("LMS"))
            {
                if (!ManageServicesController.CheckIfServiceIsRunning("LMS"))
                {
                    GlobalData.logger.LogInformation("LMS exists and is not running");
                    GlobalData.logger.LogInformation("Start LMS");
                    ManageServicesController.StartService("LMS", 10000);
                }
            }

            IntelvProDeviceInfoDto amtInfo = new IntelvProDeviceInfoDto();
            if (File.Exists(acuPath))
            {
                using (Process process = new Process()
                       {
                           StartInfo = new ProcessStartInfo()
                           {
                               FileName = acuPath,
                               Arguments = "/Output console status",
                               UseShellExecute = false,
                               RedirectStandardOutput = true,
                               CreateNoWindow = true
                           }
                       })
                {
                    try
                    {
                        process.Start();
                        string returnString = string.Empty;
                        amtInfo.DeviceId = GlobalData.DeviceId;
                        amtInfo.MeiDriverIsRunning = false;
                        amtInfo.AdminControlMode = false;
                        amtInfo.UserControlMode = false;
                        amtInfo.CanUseIntelDSA = true;
                        amtInfo.IsVirtualDevice = isVirtualMachine();
                        // Each output line is lowercased; any line with "version" sets
                        // ChipsetInfo, the last such line winning, and marks the chipset present,
                        // and any line with "admin" sets ACM.
                        while (!process.StandardOutput.EndOfStream)
                        {
                            string line = process.StandardOutput.ReadLine().ToLower();
                            if (line.Contains("version"))
                            {
                                amtInfo.ChipsetInfo = line;
                                amtInfo.HasvProChipset = true;
                            }

                            if (line.Contains("admin"))
                            {
                                amtInfo.AdminControlMode = true;
                                GlobalData.logger.LogInformation("ACM!");
                            }

                            returnString += line + " ";
                        }

                        // All output is read before waiting for exit, so the tool cannot stall on
                        // a full output pipe while this code waits.
                        process.WaitForExit();
                        if (amtInfo.HasvProChipset)
                        {
                            // If "unconfigured" appears anywhere in the joined output,
                            // AdminControlMode becomes null and no connection check runs;
                            // otherwise a non-ACM device is taken to be in UCM.
                            if (!returnString.Contains("unconfigured"))
                            {
                                if (amtInfo.AdminControlMode == false)
                                {
                                    amtInfo.UserControlMode = true;
                                    GlobalData.logger.LogInformation("UCM!");
                                }

                                amtInfo.NewConfigurationMethod = false;
                                GlobalData.logger.LogInformation("!unconfigured");
                                // The parameterless overload always uses the old helper path.
                                amtInfo.vProChipsetIsActive = await CheckAmtConnection();
                            }
                            else
                                amtInfo.AdminControlMode = null;

                            amtInfo.MeiDriverIsRunning = ManageServicesController.CheckIfServiceExists("LMS");
                        }

                        GlobalData.logger.LogInformation("CheckAMTresult: " + returnString);
                        int exitCode = process.ExitCode;
                        amtInfo.TdtIsPossible = CheckIfCpuSupportsTdt();

                        amtInfo.TdtIsActive = CheckDriverInstalled("inteltdt");
                        GlobalData.logger.LogInformation("TdtIsActive: " + amtInfo.TdtIsActive.ToString());
                        GlobalData.IsTDTActiv = amtInfo.TdtIsActive;

                        // On this path TdtIsBlocked is always reported as true.
                        amtInfo.TdtIsBlocked = true;


                        amtInfo.DsaServiceIsRunning = ManageServicesController.CheckIfServiceExists("DSAService");


                        amtInfo.FirmwareVersion = GetIntelFwVersion();
                        await GlobalData.Connection.InsertOrUpdateAmtStatus(amtInfo);
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError("CheckForAMT: " + e);
                    }

                    process.Close();
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Queries WMI Win32_ComputerSystem and returns true when the lowercased Manufacturer or Model
    /// of any entry contains either vendor string; for example "Microsoft Corporation" lowercases
    /// to a match. There is no try block here, so WMI errors reach the caller.
    /// </summary>
    public static bool isVirtualMachine()
    {
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
        using (ManagementObjectCollection collection = searcher.Get())
        {
            foreach (ManagementObject mo in collection)
            {
                string manufacturer = mo["Manufacturer"].ToString().ToLower();

                if (manufacturer.Contains("microsoft corporation") || manufacturer.Contains("vmware"))
                {
                    return true;
                }

                // Model is checked for null before use; Manufacturer is read without that check.
                if (mo["Model"] != null)
                {
                    string model = mo["Model"].ToString().ToLower();
                    if (model.Contains("microsoft corporation") || model.Contains("vmware"))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the FWVersion value under HKLM\Software\Intel\Setup and Configuration
    /// Software\SystemDiscovery\ManageabilityInfo. A missing key anywhere along the path, a value
    /// that is not a string, or any exception gives an empty string.
    /// </summary>
    private static string GetIntelFwVersion()
    {
        try
        {
            using (RegistryKey? intelProngKey = Registry.LocalMachine.OpenSubKey(@"Software", false))
            {
                using (RegistryKey? intelKey = intelProngKey?.OpenSubKey(@"Intel", false))
                {
                    using (RegistryKey
                           manageabilityKey =
                           intelKey?.OpenSubKey(@"Setup and Configuration Software", false)
                               ?.OpenSubKey(@"SystemDiscovery", false)
                               ?.OpenSubKey(@"ManageabilityInfo", false))
                    {
                        // The "as string" cast yields null for non-string registry values, which
                        // then becomes the empty string.
                        return manageabilityKey?.GetValue("FWVersion") as string ?? String.Empty;
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalData.logger.LogError("GetIntelFwVersion: {exception}", e);
            return string.Empty;
        }
    }

    /// <summary>
    /// True for the first Intel processor named Core Ultra, or whose name text after the first "-"
    /// starts with cpuGen; for example "i7-8650U" with cpuGen "8" matches. Errors are logged and
    /// give false.
    /// </summary>
    private static bool CheckIntelCpuGen(string cpuGen)
    {
        try
        {
            using (ManagementObjectSearcher myProcessorObject =
                   new ManagementObjectSearcher("Select * From Win32_processor"))
            using (ManagementObjectCollection obj =
                   myProcessorObject.Get())
            {
                foreach (ManagementObject obj2 in obj)
                {
                    string? cpu = (string)obj2["Name"];
                    if (cpu != null && cpu.Contains("Intel"))
                    {
                        if (cpu.Contains("Core") && cpu.Contains("Ultra"))
                        {
                            return true;
                        }

                        string[] cpuArray = cpu.Split(new String[] { "-" }, StringSplitOptions.None);
                        if (cpuArray != null && cpuArray.Length > 1 && cpuArray[1].StartsWith(cpuGen))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalData.logger.LogError("CheckIntelCpuGen: " + e);
        }

        return false;
    }


    /// <summary>
    /// True for Intel "Core Ultra" names, or when the first two characters after the first "-"
    /// parse to 10 through 19 (10th generation and later). For example, "i7-1185G7" gives 11, which
    /// passes, and "i5-8250U" gives 82, which does not.
    /// </summary>
    private static bool CheckIfCpuSupportsTdt()
    {
        // The catch is outside the processor loop, so an exception on one processor, such as the
        // two-character read on a short model part, ends the whole scan as false.
        try
        {
            using (ManagementObjectSearcher myProcessorObject =
                   new ManagementObjectSearcher("Select * From Win32_processor"))
            using (ManagementObjectCollection obj =
                   myProcessorObject.Get())
            {
                foreach (ManagementObject obj2 in obj)
                {
                    string? cpu = (string)obj2["Name"];
                    if (cpu != null && cpu.Contains("Intel"))
                    {
                        if (cpu.Contains("Core") && cpu.Contains("Ultra"))
                        {
                            return true;
                        }

                        string[] cpuArray = cpu.Split(new String[] { "-" }, StringSplitOptions.None);
                        if (cpuArray != null && cpuArray.Length > 1)
                        {
                            // Substring throws when the text after "-" is shorter than two
                            // characters; the exception is caught below and the result is false.
                            if (int.TryParse(cpuArray[1].Substring(0, 2), out int gen))
                            {
                                if (gen >= 10 && gen < 20)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalData.logger.LogError("CheckIntelCpuGen: " + e);
        }

        return false;
    }

    /// <summary>
    /// Runs driverquery and returns true when any output line contains driverName. Output lines are
    /// lowercased but driverName is not, so only a lowercase name can match. Exceptions are
    /// swallowed, returning whatever was found before the failure.
    /// </summary>
    private static bool CheckDriverInstalled(string driverName)
    {
        bool returnvalue = false;
        Process driverQueryProc = new Process
        {
            StartInfo =
            {
                FileName = "driverquery",
                Arguments = "",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        using (Process adminProcess = driverQueryProc)
        {
            try
            {
                adminProcess.Start();

                while (!adminProcess.StandardOutput.EndOfStream)
                {
                    string line = adminProcess.StandardOutput.ReadLine().ToLower();
                    if (line.Contains(driverName))
                    {
                        returnvalue = true;
                    }
                }

                // Output is read to its end before waiting, so the listing cannot stall on a full
                // output pipe.
                adminProcess.WaitForExit();
            }
            catch (Exception)
            {
            }

            adminProcess.Close();
            return returnvalue;
        }
    }

    /// <summary>
    /// Older activation path: runs the configuration tool's ConfigAMT with the profile file and
    /// decrypted XML password, then switches the AMT admin to "deviceadmin" with the device
    /// credential through the old helper, then enables the default port. Returns false when the
    /// tool is missing, the init config is null, or configuration fails; a failed admin switch or
    /// missing device info first undoes the configuration.
    /// </summary>
    public static async Task<bool> ConfigureAMT_OLD()
    {
        if (File.Exists(acuPath))
        {
            IntelvProConfigurationDto amtData = await GlobalData.Connection.GetIntelvProInitConfig();
            if (amtData == null)
            {
                return false;
            }

            using (Process process = new Process()
                   {
                       StartInfo = new ProcessStartInfo()
                       {
                           FileName = acuPath,
                           Arguments = "/Output console ConfigAMT \"" + cfgPath + "\" /DecryptionPassword " +
                                       HardwareLibrary.Utils.DecryptKey(amtData.XMLCredentials, "AgentDeviceKey"),
                           UseShellExecute = false,
                           RedirectStandardOutput = true,
                           CreateNoWindow = true
                       }
                   })
            {
                try
                {
                    GlobalData.logger.LogInformation("Start ConfigAMT proc: " + process.StartInfo.FileName);
                    process.Start();

                    string returnString = string.Empty;

                    while (!process.StandardOutput.EndOfStream)
                    {
                        string line = process.StandardOutput.ReadLine().ToLower();
                        returnString += line + " ";
                    }

                    process.WaitForExit();

                    int exitCode = process.ExitCode;
                    process.Close();
                    GlobalData.logger.LogInformation(
                        $"Configured AMT:\nResult: {returnString}\nExitCode: {exitCode}");

                    // A non-zero exit is recorded twice: as a local device error log and as a vPro
                    // incident carrying the tool's full output.
                    if (exitCode != 0)
                    {
                        DeviceLoggingController.AddDeviceErrorLog("configureAMT_ERROR", returnString);
                        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
                        {
                            Name = "Intel vPro configuration failed.",
                            Description = "Config Error:\n\n" + returnString,
                            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                            ResellerId = GlobalData.ResellerId,
                            WarningType = "vProConfiguration"
                        }, TicketCustomNotificationType.vPro);

                        return false;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("ConfigAMT: " + ex);
                    try
                    {
                        process.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }

                IntelvProDeviceConfigurationInfoDto devicePassword =
                    await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
                if (devicePassword == null)
                {
                    // The device is already configured at this point, so it is unconfigured again
                    // before returning false.
                    UnConfigureAMT_OLD();
                    return false;
                }


                // Logs in as "admin" with the decrypted initial credentials and creates
                // "deviceadmin" with the device credential, always through the old helper.
                if (SetAmtAdminUser("admin",
                        HardwareLibrary.Utils.DecryptKey(amtData.InitialUserCredentials, "AgentDeviceKey"),
                        Environment.MachineName, "deviceadmin", HardwareLibrary.Utils.DecryptKey(
                            devicePassword.Credentials, "AgentDeviceKey"), false) == false)
                {
                    UnConfigureAMT_OLD();
                    return false;
                }

                // The result of enabling the default port is not checked; the method returns true
                // either way.
                SetDefaultPort("deviceadmin", HardwareLibrary.Utils.DecryptKey(
                    devicePassword.Credentials, "AgentDeviceKey"), Environment.MachineName);
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Activates through AMTAuthController, which returns an error text or null. The error
    /// "testactivate" leads to an attempt to enable the default port with the new helper as "admin"
    /// and returns true on success; otherwise the device is deactivated and an incident is sent.
    /// After a null error, the configuration state is read and the same port step decides between
    /// true and an incident with false.
    /// </summary>
    public static async Task<bool> ConfigureAMT(bool isClient)
    {
        AMTAuthController aMTLeaveController = new AMTAuthController();
        var error = await aMTLeaveController.Activate(isClient);
        if (error != null)
        {
            // If the device info cannot be fetched, the error stays "testactivate" and the
            // deactivation below still runs.
            if (error == "testactivate")
            {
                var devicePassword =
                    await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
                if (devicePassword != null)
                {
                    var resultSetDefault = SetDefaultPort("admin", HardwareLibrary.Utils.DecryptKey(
                        devicePassword.Credentials, "AgentDeviceKey"), Environment.MachineName, true);
                    if (resultSetDefault)
                    {
                        return true;
                    }
                    else
                        error = "device activated, but redirection can't activated";
                }

                // The deactivation outcome is appended to the error text, for example "device
                // activated, but redirection can't activated can't deactivated".
                if (!UnConfigureAMT())
                {
                    error += " can't deactivated";
                }
            }

            GlobalData.logger.LogInformation($"Configured AMT:\nResult: {error}\n");
            await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
            {
                Name = "Intel vPro configuration failed.",
                Description = "Config Error:\n\n" + error,
                WarningType = "vProConfiguration",
                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
                ResellerId = GlobalData.ResellerId,
            }, TicketCustomNotificationType.vPro);
            return false;
        }

        // A null amtInfo leaves errorData empty, so the incident below carries an empty
        // description body.
        AmtInfo amtInfo = await aMTLeaveController.GetInfo();
        var errorData = "";

        if (amtInfo != null)
        {
            var state = amtInfo.GetConfigState();
            // Only ACM or CCM counts as activated; any other or null state reports "not foundded".
            if (state != null && (state == GetConfiguredMode.ActivatedinACM ||
                                  state == GetConfiguredMode.ActivatedinCCM))
            {
                var devicePassword = await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
                if (devicePassword != null)
                {
                    var resultSetDefault = SetDefaultPort("admin", HardwareLibrary.Utils.DecryptKey(
                        devicePassword.Credentials, "AgentDeviceKey"), Environment.MachineName, true);
                    if (resultSetDefault)
                    {
                        return true;
                    }
                    else
                        errorData = "device activated, but redirection can't activated";
                }
                else
                    errorData = "configured state " + state.ToString();
            }
            else
                errorData = "not foundded";
        }

        GlobalData.logger.LogInformation($"Configured AMT:\nResult: {errorData}\n");
        await GlobalData.Connection.SendDeviceIncident(new CreateDeviceTicketDto()
        {
            Name = "Intel vPro configuration failed.",
            Description = "Config Error:\n\n" + errorData,
            WarningType = "vProConfiguration",
            CustomerId = GlobalData.CustomerId ?? Guid.Empty,
            CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
            ResellerId = GlobalData.ResellerId,
        }, TicketCustomNotificationType.vPro);
        return false;
    }

    /// <summary>
    /// Decrypts the given admin password and uses it to create "deviceadmin" with the device
    /// credential, then enables the default port as "deviceadmin". The &amp;&amp; means the port
    /// step runs only when the admin switch succeeded. Returns false without launching anything
    /// when the device info or the AMT info is missing.
    /// </summary>
    public static async Task<bool> ReConfigureAMT(byte[] adminPassword, bool isPathVersion)
    {
        IntelvProDeviceConfigurationInfoDto configInfo =
            await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
        if (configInfo == null)
        {
            return false;
        }

        AMTAuthController aMTLeaveController = new AMTAuthController();
        AmtInfo amtInfo = await aMTLeaveController.GetInfo();
        if (amtInfo == null)
        {
            GlobalData.logger.LogError("ReConfigureAMT amtInfo is NULL");
            return false;
        }

        int intVersion = GetIntelVersion(amtInfo.Amt);

        return (SetAmtAdminUser("admin",
            HardwareLibrary.Utils.DecryptKey(adminPassword, "AgentDeviceKey"),
            Environment.MachineName, "deviceadmin", HardwareLibrary.Utils.DecryptKey(
                configInfo.Credentials, "AgentDeviceKey"), isPathVersion) && SetDefaultPort("deviceadmin",
            HardwareLibrary.Utils.DecryptKey(
                configInfo.Credentials, "AgentDeviceKey"), Environment.MachineName, isPathVersion));
    }


    /// <summary>
    /// Same two steps as ReConfigureAMT, but the admin password arrives in plain form and is passed
    /// on without decryption, and the old helper is always used.
    /// </summary>
    public static async Task<bool> ReConfigureAMTBareMetal(string adminPassword)
    {
        IntelvProDeviceConfigurationInfoDto configInfo =
            await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
        if (configInfo == null)
        {
            return false;
        }


        return (SetAmtAdminUser("admin",
            adminPassword,
            Environment.MachineName, "deviceadmin", HardwareLibrary.Utils.DecryptKey(
                configInfo.Credentials, "AgentDeviceKey"), false) && SetDefaultPort("deviceadmin",
            HardwareLibrary.Utils.DecryptKey(
                configInfo.Credentials, "AgentDeviceKey"), Environment.MachineName));
    }


    /// <summary>
    /// Blocks the calling thread until Deactivate finishes; a null or empty result means success.
    /// If the task faults, Task.WaitAll throws an AggregateException to the caller instead of
    /// returning false.
    /// </summary>
    public static bool UnConfigureAMT()
    {
        AMTAuthController aMTLeaveController = new AMTAuthController();
        var error = aMTLeaveController.Deactivate("LoL");

        Task.WaitAll(error);
        string errorResult = error.Result;
        if (String.IsNullOrEmpty(errorResult) == false)
        {
            GlobalData.logger.LogError("UnConfigureAMT: " + errorResult);
            return false;
        }

        GlobalData.logger.LogInformation("UnConfiguredAMT!");
        return true;
    }

    /// <summary>
    /// Runs the configuration tool's UnConfigure command; there is no File.Exists check, so a
    /// missing tool makes Start throw, which is logged and gives false.
    /// </summary>
    public static bool UnConfigureAMT_OLD()
    {
        Process process = new Process
        {
            StartInfo = new ProcessStartInfo()
            {
                FileName = acuPath,
                Arguments = "/Output console UnConfigure",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        using (Process adminProcess = process)
        {
            try
            {
                adminProcess.Start();
                adminProcess.WaitForExit();
                int exitCode = adminProcess.ExitCode;
                adminProcess.Close();
                if (exitCode != 0)
                {
                    return false;
                }

                GlobalData.logger.LogInformation("UnConfiguredAMT!");
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("UnConfigureAMT: " + ex);
                try
                {
                    adminProcess.Close();
                }
                catch
                {
                }

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Runs the USB file tool with fixed arguments to create setup.bin; nothing from the caller or
    /// the server enters the arguments. True on exit code 0.
    /// </summary>
    public static bool CreateAmtSetupFile()
    {
        Process process = new Process
        {
            StartInfo = new ProcessStartInfo()
            {
                FileName = usbFilePath,
                Arguments =
                    "-create setup.bin admin AMT_SETUP_PASSWORD_PLACEHOLDER -conf 1 -passPolicyFlag 2 -userConsentOption 0 -userConsentPolicy 1 -v 3 -scramble",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            }
        };

        using (Process adminProcess = process)
        {
            try
            {
                adminProcess.Start();
                adminProcess.WaitForExit();
                int exitCode = adminProcess.ExitCode;
                adminProcess.Close();
                if (exitCode != 0)
                {
                    return false;
                }

                GlobalData.logger.LogInformation("CreatedAmtSetupFile!");
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("CreateAmtSetupFile: " + ex);
                try
                {
                    adminProcess.Close();
                }
                catch
                {
                }

                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Runs the helper's UpdateAdmin command: logs in on remotedevice as adminuser and sets
    /// newadminuser with newadminpassword. Returns false without launching when the chosen helper
    /// file is missing. The values are joined with spaces into a single argument string.
    /// </summary>
    public static bool SetAmtAdminUser(string adminuser, string adminpassword, string remotedevice,
        string newadminuser, string newadminpassword, bool isPathVersion = false)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        if (File.Exists(amtinterimPath))
        {
            var q = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = amtinterimPath,
                    Arguments =
                        $"{adminuser} {adminpassword} {remotedevice} UpdateAdmin {newadminuser} {newadminpassword}",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            using (Process adminProcess = q)
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }

                    GlobalData.logger.LogInformation("SetAmtAdminUser!");
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetAmtAdminUser: " + ex);
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }

        return false;
    }

    public static bool SetAmtWifiProfile(IntelvProDeviceConfigurationInfoDto configData,
        IntelvProWlanProfile wifiProfile, bool isPathVersion)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        if (File.Exists(amtinterimPath))
        {
            var q = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = amtinterimPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            // Order: user, decrypted credential, machine name, command, display name, SSID,
            // password. Null values become empty strings so every later argument keeps its
            // position.
            q.StartInfo.ArgumentList.Add(IsAdmin(isPathVersion));
            q.StartInfo.ArgumentList.Add(HardwareLibrary.Utils.DecryptKey(configData.Credentials, "AgentDeviceKey") ?? string.Empty);
            q.StartInfo.ArgumentList.Add(Environment.MachineName);
            q.StartInfo.ArgumentList.Add("SetWifiProfile");
            q.StartInfo.ArgumentList.Add(wifiProfile.DisplayName ?? string.Empty);
            q.StartInfo.ArgumentList.Add(wifiProfile.SSID ?? string.Empty);
            q.StartInfo.ArgumentList.Add(wifiProfile.Password ?? string.Empty);

            using (Process adminProcess = q)
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }

                    GlobalData.logger.LogInformation("SetAmtWifiProfile!");
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetAmtWifiProfile: " + ex);
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the helper's DeleteWifiProfile command; the profile is identified to the helper only by
    /// its DisplayName.
    /// </summary>
    public static bool DeleteAmtWifiProfile(IntelvProDeviceConfigurationInfoDto configData,
        IntelvProWlanProfile wifiProfil, bool isPathVersion)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        if (File.Exists(amtinterimPath))
        {
            var q = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = amtinterimPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            q.StartInfo.ArgumentList.Add(IsAdmin(isPathVersion));
            q.StartInfo.ArgumentList.Add(HardwareLibrary.Utils.DecryptKey(configData.Credentials, "AgentDeviceKey") ?? string.Empty);
            q.StartInfo.ArgumentList.Add(Environment.MachineName);
            q.StartInfo.ArgumentList.Add("DeleteWifiProfile");
            q.StartInfo.ArgumentList.Add(wifiProfil.DisplayName ?? string.Empty);

            using (Process adminProcess = q)
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }

                    GlobalData.logger.LogInformation("DeleteAmtWifiProfile!");
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("DeleteAmtWifiProfile: " + ex);
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks whether the helper can log in with the device credential: it runs the helper with
    /// only user, password and machine, first as "deviceadmin" and, if that fails, as "admin". True
    /// if either exits with 0. A missing helper, missing device info or failed launches give false;
    /// launch errors are logged and count as a failed login.
    /// </summary>
    public static async Task<bool> CheckAmtConnection(bool isPathVersion)
    {
        String amtinterimPath = isPathVersion ? amtPathNew : amtPath;
        GlobalData.logger.LogInformation("CheckAmtConnection Path:  " + amtinterimPath);
        if (File.Exists(amtinterimPath))
        {
            IntelvProDeviceConfigurationInfoDto devicePassword =
                await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
            Boolean deviceadmin = false;
            Boolean admin = false;
            if (devicePassword != null)
            {
                using (Process deviceadminp = new Process()
                       {
                           StartInfo = new ProcessStartInfo()
                           {
                               FileName = amtinterimPath,
                               Arguments = "deviceadmin " +
                                           HardwareLibrary.Utils.DecryptKey(devicePassword.Credentials, "AgentDeviceKey") + " " +
                                           Environment.MachineName,
                               UseShellExecute = false,
                               RedirectStandardOutput = true,
                               CreateNoWindow = true
                           }
                       })
                {
                    try
                    {
                        deviceadminp.Start();
                        deviceadminp.WaitForExit();
                        if (deviceadminp.ExitCode != 0)
                        {
                            GlobalData.logger.LogInformation("AMT cant connect deviceadmin!");
                            deviceadmin = false;
                        }
                        else
                        {
                            GlobalData.logger.LogInformation("AMT Connected deviceadmin!");
                            deviceadmin = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("CheckAmtConnection: " + ex);
                    }

                    deviceadminp.Close();


                    // The second login is tried only when the first failed, so a device on either
                    // account scheme is found with at most two launches.
                    if (deviceadmin == false)
                    {
                        using (Process adminp = new Process()
                               {
                                   StartInfo = new ProcessStartInfo()
                                   {
                                       FileName = amtinterimPath,
                                       Arguments = "admin " +
                                                   HardwareLibrary.Utils.DecryptKey(
                                                       devicePassword.Credentials, "AgentDeviceKey") + " " +
                                                   Environment.MachineName,
                                       UseShellExecute = false,
                                       RedirectStandardOutput = true,
                                       CreateNoWindow = true
                                   }
                               })
                        {
                            try
                            {
                                adminp.Start();
                                adminp.WaitForExit();
                                if (adminp.ExitCode != 0)
                                {
                                    GlobalData.logger.LogInformation("AMT cant connect admin!");
                                    admin = false;
                                }
                                else
                                {
                                    GlobalData.logger.LogInformation("AMT Connected admin!");
                                    admin = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("CheckAmtConnection: " + ex);
                            }

                            adminp.Close();
                        }
                    }
                }
            }

            if (deviceadmin || admin)
                return true;
        }

        return false;
    }


    /// <summary>
    /// Same two-step login check as the overload above, but always with the old helper path;
    /// CheckForAMT_OLD uses it.
    /// </summary>
    public static async Task<bool> CheckAmtConnection()
    {
        if (File.Exists(amtPath))
        {
            IntelvProDeviceConfigurationInfoDto devicePassword =
                await GlobalData.Connection.GetIntelvProDeviceConfigurationInfo();
            Boolean deviceadmin = false;
            Boolean admin = false;
            if (devicePassword != null)
            {
                using (Process deviceadminp = new Process()
                       {
                           StartInfo = new ProcessStartInfo()
                           {
                               FileName = amtPath,
                               Arguments = "deviceadmin " +
                                           HardwareLibrary.Utils.DecryptKey(devicePassword.Credentials, "AgentDeviceKey") + " " +
                                           Environment.MachineName,
                               UseShellExecute = false,
                               RedirectStandardOutput = true,
                               CreateNoWindow = true
                           }
                       })
                {
                    try
                    {
                        deviceadminp.Start();
                        deviceadminp.WaitForExit();
                        if (deviceadminp.ExitCode != 0)
                        {
                            GlobalData.logger.LogInformation("AMT cant connect deviceadmin!");
                            deviceadmin = false;
                        }
                        else
                        {
                            GlobalData.logger.LogInformation("AMT Connected deviceadmin!");
                            deviceadmin = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("CheckAmtConnection: " + ex);
                    }

                    deviceadminp.Close();


                    if (deviceadmin == false)
                    {
                        using (Process adminp = new Process()
                               {
                                   StartInfo = new ProcessStartInfo()
                                   {
                                       FileName = amtPath,
                                       Arguments = "admin " +
                                                   HardwareLibrary.Utils.DecryptKey(
                                                       devicePassword.Credentials, "AgentDeviceKey") + " " +
                                                   Environment.MachineName,
                                       UseShellExecute = false,
                                       RedirectStandardOutput = true,
                                       CreateNoWindow = true
                                   }
                               })
                        {
                            try
                            {
                                adminp.Start();
                                adminp.WaitForExit();
                                if (adminp.ExitCode != 0)
                                {
                                    GlobalData.logger.LogInformation("AMT cant connect admin!");
                                    admin = false;
                                }
                                else
                                {
                                    GlobalData.logger.LogInformation("AMT Connected admin!");
                                    admin = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("CheckAmtConnection: " + ex);
                            }

                            adminp.Close();
                        }
                    }
                }
            }

            if (deviceadmin || admin)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Helper-based counterpart of the parameterless SetDefaultPort: runs the SetDefaultPort
    /// command as adminuser on remotedevice, with isnewamt choosing the helper. The exit code is
    /// logged on every run; true only when it is 0.
    /// </summary>
    public static bool SetDefaultPort(string adminuser, string adminpassword, string remotedevice,
        bool isnewamt = false)
    {
        String amtinterimPath = isnewamt ? amtPathNew : amtPath;
        if (File.Exists(amtinterimPath))
        {
            var q = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = amtinterimPath,
                    Arguments = $"{adminuser} {adminpassword} {remotedevice} SetDefaultPort",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            using (Process adminProcess = q)
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    GlobalData.logger.LogInformation("SetDefaultPort! " + exitCode.ToString());

                    if (exitCode != 0)
                    {
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("SetDefaultPort: " + ex);
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the helper's PowerState command with the enum value's name as the last argument. Always
    /// uses the old helper; false when it is missing, exits non-zero, or fails to launch.
    /// </summary>
    public static bool ChangePowerState(string adminuser, string adminpassword, string remotedevice,
        PowerState newPowerState)
    {
        if (File.Exists(amtPath))
        {
            var q = new Process
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = amtPath,
                    Arguments = $"{adminuser} {adminpassword} {remotedevice} PowerState {newPowerState}",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            using (Process adminProcess = q)
            {
                try
                {
                    adminProcess.Start();
                    adminProcess.WaitForExit();
                    int exitCode = adminProcess.ExitCode;
                    adminProcess.Close();
                    if (exitCode != 0)
                    {
                        return false;
                    }

                    GlobalData.logger.LogInformation("ChangePowerState! " + newPowerState.ToString());
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("ChangePowerState: " + ex);
                    try
                    {
                        adminProcess.Close();
                    }
                    catch
                    {
                    }

                    return false;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Major version is the number before the first dot; for example "16.1.25" gives 16 and "12"
    /// gives 12. Null, empty or non-numeric text such as "x.1" gives 9, which stays below the 16
    /// threshold in CheckForAMT.
    /// </summary>
    private static int GetIntelVersion(string buildNumber)
    {
        if (!string.IsNullOrEmpty(buildNumber))
        {
            if (int.TryParse(buildNumber.Split(".")[0], out int mayor))
            {
                return mayor;
            }

            return 9;
        }

        return 9;
    }

    /// <summary>
    /// Maps the version flag to the AMT user name the helper logs in with: false gives
    /// "deviceadmin", true gives "admin".
    /// </summary>
    private static string IsAdmin(bool isVersion)
    {
        if (!isVersion)
        {
            return "deviceadmin";
        }

        return "admin";
    }

    /// <summary>
    /// Probes the address: a connection on 16994 within 12 seconds gives false, otherwise a
    /// connection on 16995 within a fresh 12 seconds gives true, and null when both fail. An
    /// address that is not a literal IP makes IPAddress.Parse throw in both tries, so the result is
    /// null.
    /// </summary>
    private static async Task<bool?> FindPort(string addtress)
    {
        using (TcpClient tcpClient = new TcpClient())
        {
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(new TimeSpan(0, 0, 12));
            try
            {
                await tcpClient.ConnectAsync(new IPEndPoint(IPAddress.Parse(addtress), 16994), tokenSource.Token);
                tcpClient.Close();
                // False here means the first port answered; StartStorageRedirection only needs the
                // non-null result to go ahead.
                return false;
            }
            catch
            {
                // The first token may already be cancelled, so a new 12-second window is created
                // for the second port, on a new client, as a cancelled connect closes the first
                // one. Both sources are never disposed.
                tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 0, 12));
                try
                {
                    using TcpClient tlsClient = new TcpClient();
                    await tlsClient.ConnectAsync(new IPEndPoint(IPAddress.Parse(addtress), 16995),
                        tokenSource.Token);
                    return true;
                }
                catch
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Launches the new helper as "admin" with the SetOCR command, the target built by GetUrl, the
    /// extra options and optional credentials, then polls GlobalData.CurrentDeployments.OCR every
    /// 100 ms. Returns the OCR value once other code sets it, or false when the helper exits first
    /// with OCR still unset. The helper is not waited on beyond that.
    /// </summary>
    internal static async Task<bool> StartFullRedirection(OcrEndData opt)
    {
        using (Process adminProcess = new Process()
               {
                   StartInfo = new ProcessStartInfo()
                   {
                       FileName = amtPathNew,
                       UseShellExecute = false,
                       RedirectStandardOutput = true,
                       CreateNoWindow = true
                   }
               })
        {
            adminProcess.StartInfo.ArgumentList.Add("admin");
            adminProcess.StartInfo.ArgumentList.Add(HardwareLibrary.Utils.DecryptKey(opt.Pwd, "AgentDeviceKey") ?? string.Empty);
            adminProcess.StartInfo.ArgumentList.Add(Environment.MachineName);
            adminProcess.StartInfo.ArgumentList.Add("SetOCR");
            string ocrTarget = GetUrl(opt.Url, opt.Iso) + (!String.IsNullOrEmpty(opt.Options) ? " " + opt.Options : "");
            foreach (string part in ocrTarget.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                adminProcess.StartInfo.ArgumentList.Add(part);
            }

            // The password is passed only together with a user name.
            if (!String.IsNullOrEmpty(opt.UserName))
            {
                adminProcess.StartInfo.ArgumentList.Add("u=" + opt.UserName);
                if (!String.IsNullOrEmpty(opt.Password))
                {
                    adminProcess.StartInfo.ArgumentList.Add("p=" + opt.Password);
                }
            }

            // Ensures the deployment object exists, since the poll below and StopProccess both
            // read it.
            if (GlobalData.CurrentDeployments == null)
            {
                GlobalData.CurrentDeployments = new AMTDeployment();
            }

            adminProcess.Start();
            // Cleared after Start so a result left over from an earlier run cannot end the loop
            // straight away.
            GlobalData.CurrentDeployments.OCR = null;
            bool? result;
            do
            {
                await Task.Delay(100);
                try
                {
                    adminProcess.Refresh();
                }
                catch
                {
                }


                result = GlobalData.CurrentDeployments.OCR;
            } while (result == null && !adminProcess.HasExited);

            // OCR is read once more after the loop, so a result set after the last poll still
            // counts.
            if (GlobalData.CurrentDeployments.OCR != null)
                return (bool)GlobalData.CurrentDeployments.OCR;
            return false;
        }
    }

    /// <summary>
    /// Waits up to 30 seconds, checking every 100 ms, for GlobalData.CurrentDeployments.Found. True
    /// if it became true before the deadline, false on timeout. CurrentDeployments must already
    /// exist, as StartFullRedirection ensures.
    /// </summary>
    internal static async Task<bool> StopProccess()
    {
        var tokenSource = new CancellationTokenSource();
        tokenSource.CancelAfter(new TimeSpan(0, 0, 30));
        while (!GlobalData.CurrentDeployments.Found && !tokenSource.Token.IsCancellationRequested)
        {
            await Task.Delay(100);
        }

        return !tokenSource.Token.IsCancellationRequested;
    }

    static string? GetUrl(string? url, string? iso)
    {
        if (string.IsNullOrEmpty(url))
        {
            return iso;
        }

        return url + (!String.IsNullOrEmpty(iso) ? "//" + iso : "");
    }
}
