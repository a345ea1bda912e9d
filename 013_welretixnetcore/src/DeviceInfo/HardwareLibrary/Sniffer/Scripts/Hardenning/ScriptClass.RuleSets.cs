namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Scripts.Hardenning
{
    /// <summary>
    /// The hardening rule sets GetFile names. Each rule is one line of fourteen comma-separated fields
    /// (see CheckHeader.Scan): Id, Category, Name, Method, MethodArgument, RegistryPath, RegistryItem,
    /// ClassName, Namespace, Property, DefaultValue, RecommendedValue, Operator, Severity.
    /// Sets that depend on the Windows version answer for the versions they cover and are empty otherwise.
    /// </summary>
    partial class ScriptClass
    {
        private static bool IsServer2016To2022(string os) => os != null && (os.Contains("2016") || os.Contains("2019") || os.Contains("2022"));

        private string[] GetEdge()
        {
            return new[]
            {
                @"1600,Microsoft Edge,SmartScreen: Configure Microsoft Defender SmartScreen,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Edge,SmartScreenEnabled,,,,,1,=,Medium",
                @"1601,Microsoft Edge,SmartScreen: Prevent bypassing Microsoft Defender SmartScreen prompts for sites,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Edge,PreventSmartScreenPromptOverride,,,,,1,=,Medium",
                @"1602,Microsoft Edge,Allow users to proceed from the SSL warning page,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Edge,SSLErrorOverrideAllowed,,,,,0,=,Medium",
            };
        }

        private string[] GetAntivirus()
        {
            return new[]
            {
                @"1700,Microsoft Defender Antivirus,Real-time protection,MpPreference,DisableRealtimeMonitoring,,,,,,,false,=,High",
                @"1701,Microsoft Defender Antivirus,Behavior monitoring,MpPreference,DisableBehaviorMonitoring,,,,,,,false,=,Medium",
                @"1702,Microsoft Defender Antivirus,Scan all downloaded files and attachments,MpPreference,DisableIOAVProtection,,,,,,,false,=,Medium",
                @"1703,Microsoft Defender Antivirus,Potentially unwanted applications,MpPreference,PUAProtection,,,,,,,1,=,Medium",
            };
        }

        private string[] GetFirewall()
        {
            return new[]
            {
                @"1800,Windows Firewall,Domain Profile: Firewall state,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\WindowsFirewall\DomainProfile,EnableFirewall,,,,,1,=,High",
                @"1801,Windows Firewall,Private Profile: Firewall state,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\WindowsFirewall\PrivateProfile,EnableFirewall,,,,,1,=,High",
                @"1802,Windows Firewall,Public Profile: Firewall state,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\WindowsFirewall\PublicProfile,EnableFirewall,,,,,1,=,High",
                @"1803,Windows Firewall,Public Profile: Inbound connections,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\WindowsFirewall\PublicProfile,DefaultInboundAction,,,,,1,=,Medium",
            };
        }

        private string[] GetTLS()
        {
            return new[]
            {
                @"1900,TLS,SSL 3.0 Server disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\SSL 3.0\Server,Enabled,,,,,0,=,High",
                @"1901,TLS,TLS 1.0 Server disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.0\Server,Enabled,,,,,0,=,Medium",
                @"1902,TLS,TLS 1.1 Server disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server,Enabled,,,,,0,=,Medium",
                @"1903,TLS,TLS 1.2 Server enabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server,Enabled,,,,,1,=,Medium",
            };
        }

        private string[] GetTLSFuture()
        {
            return new[]
            {
                @"1950,TLS,RC4 128/128 disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\RC4 128/128,Enabled,,,,,0,=,Medium",
                @"1951,TLS,Triple DES 168 disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Ciphers\Triple DES 168,Enabled,,,,,0,=,Low",
                @"1952,TLS,TLS 1.3 Server enabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.3\Server,Enabled,,,,,1,=,Low",
            };
        }

        private string[] GetOfficeSettingsMachineFor2004()
        {
            return new[]
            {
                @"2000,Microsoft Office,Block macros from running in Office files from the Internet (Word),Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Office\16.0\Word\Security,blockcontentexecutionfrominternet,,,,,1,=,High",
                @"2001,Microsoft Office,Restrict legacy JScript execution for Office,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_RESTRICT_LEGACY_JSCRIPT_PER_SECURITY_ZONE,winword.exe,,,,,69632,=,Medium",
            };
        }

        private string[] GetOfficeSettingsUserFor2004()
        {
            return new[]
            {
                @"2050,Microsoft Office,VBA macro notification settings (Excel),Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Office\16.0\Excel\Security,vbawarnings,,,,,3,=,High",
                @"2051,Microsoft Office,VBA macro notification settings (Word),Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Office\16.0\Word\Security,vbawarnings,,,,,3,=,High",
            };
        }

        private string[] GetOfficeSettingsMachineFor21H2()
        {
            return new[]
            {
                @"2100,Microsoft Office,Block macros from running in Office files from the Internet (Excel),Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Office\16.0\Excel\Security,blockcontentexecutionfrominternet,,,,,1,=,High",
                @"2101,Microsoft Office,Block macros from running in Office files from the Internet (Word),Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Office\16.0\Word\Security,blockcontentexecutionfrominternet,,,,,1,=,High",
                @"2102,Microsoft Office,Disable all Trust Bar notifications for security issues,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Office\16.0\Common\TrustCenter,trustbar,,,,,0,=,Low",
            };
        }

        private string[] GetOfficeSettingsUserFor21H2()
        {
            return new[]
            {
                @"2150,Microsoft Office,VBA macro notification settings (PowerPoint),Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Office\16.0\PowerPoint\Security,vbawarnings,,,,,3,=,High",
                @"2151,Microsoft Office,Disable Trust Bar notification for unsigned application add-ins,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Office\16.0\Word\Security,notbpromptunsignedaddin,,,,,1,=,Medium",
            };
        }

        private string[] Get110Machine(string os)
        {
            if (!IsServer2016To2022(os))
            {
                return new string[0];
            }
            return new[]
            {
                @"1100,Account Policies,Minimum password length,accountpolicy,Minimum password length,,,,,,,14,>=,Medium",
                @"1101,Account Policies,Account lockout threshold,accountpolicy,Account lockout threshold,,,,,,,10,<=,Medium",
                @"1102,Security Options,Network security: LAN Manager authentication level,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\Lsa,LmCompatibilityLevel,,,,,5,=,High",
                @"1103,Advanced Audit Policy Configuration,Logon/Logoff: Audit Logon,auditpol,{0CCE9215-69AE-111D-BA6B-00C04FD8A9C4},,,,,,,Success and Failure,=,Low",
            };
        }

        private string[] Get110User(string os)
        {
            if (!IsServer2016To2022(os))
            {
                return new string[0];
            }
            return new[]
            {
                @"1150,Administrative Templates: Control Panel,Personalization: Password protect the screen saver,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\Control Panel\Desktop,ScreenSaverIsSecure,,,,,1,=,Medium",
                @"1151,Administrative Templates: Control Panel,Personalization: Screen saver timeout,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\Control Panel\Desktop,ScreenSaveTimeOut,,,,,900,<=,Low",
            };
        }

        private string[] Get120Machine(string os)
        {
            if (!IsServer2016To2022(os))
            {
                return new string[0];
            }
            return new[]
            {
                @"1200,Security Options,Network access: Do not allow anonymous enumeration of SAM accounts and shares,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\Lsa,RestrictAnonymous,,,,,1,=,Medium",
                @"1201,Security Options,Microsoft network server: Digitally sign communications (always),Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\LanManServer\Parameters,RequireSecuritySignature,,,,,1,=,Medium",
                @"1202,Administrative Templates: Network,Lanman Workstation: Enable insecure guest logons,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\LanmanWorkstation,AllowInsecureGuestAuth,,,,,0,=,Medium",
            };
        }

        private string[] Get120User(string os)
        {
            if (!IsServer2016To2022(os))
            {
                return new string[0];
            }
            return new[]
            {
                @"1250,Administrative Templates: Windows Components,Attachment Manager: Do not preserve zone information in file attachments,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Attachments,SaveZoneInformation,,,,,2,=,Medium",
                @"1251,Administrative Templates: Windows Components,Windows Installer: Always install with elevated privileges,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\Installer,AlwaysInstallElevated,,,,,0,=,High",
            };
        }

        private string[] GetStigV2R1DcMachine(string os)
        {
            if (!os.Contains("2019") && !os.Contains("2022"))
            {
                return new string[0];
            }
            return new[]
            {
                @"V-205906,Domain Controller,LDAP server signing requirements,Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\NTDS\Parameters,LDAPServerIntegrity,,,,,2,=,Medium",
                @"V-205913,Domain Controller,Refuse machine account password changes,Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\Netlogon\Parameters,RefusePasswordChange,,,,,0,=,Medium",
            };
        }

        private string[] GetStigMemberV2R1Machine(string os)
        {
            if (!os.Contains("2019") && !os.Contains("2022"))
            {
                return new string[0];
            }
            return new[]
            {
                @"V-205804,Member Server,WDigest Authentication must be disabled,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\SecurityProviders\WDigest,UseLogonCredential,,,,,0,=,Medium",
                @"V-205919,Member Server,Local administrator accounts must have their privileged token filtered on network logons,Registry,,HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System,LocalAccountTokenFilterPolicy,,,,,0,=,Medium",
            };
        }

        private string[] GetMsftMachine()
        {
            return new[]
            {
                @"3000,Security Options,User Account Control: Admin Approval Mode for the Built-in Administrator account,Registry,,HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System,FilterAdministratorToken,,,,,1,=,Medium",
                @"3001,Security Options,User Account Control: Run all administrators in Admin Approval Mode,Registry,,HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System,EnableLUA,,,,,1,=,High",
                @"3002,MS Security Guide,SMB v1 client driver,Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\mrxsmb10,Start,,,,,4,=,Medium",
            };
        }

        /// <summary>The security baseline for the machine; Windows Server 2022 adds its server rules.</summary>
        private string[] GetMsftMachine(string os)
        {
            var rules = GetMsftMachine().ToList();
            if (os != null && os.Contains("2022"))
            {
                rules.Add(@"3050,MS Security Guide,Configure SMB v1 server,Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\LanmanServer\Parameters,SMB1,,,,,0,=,Medium");
            }
            return rules.ToArray();
        }

        private string[] GetMsftDC(string os)
        {
            if (os == null || !os.Contains("2022"))
            {
                return new string[0];
            }
            return new[]
            {
                @"3100,Domain Controller,Domain controller: LDAP server signing requirements,Registry,,HKLM:\SYSTEM\CurrentControlSet\Services\NTDS\Parameters,LDAPServerIntegrity,,,,,2,=,Medium",
                @"3101,Domain Controller,Domain controller: Allow server operators to schedule tasks,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\Lsa,SubmitControl,,,,,0,=,Low",
            };
        }

        private string[] GetCisEnterpriceMachine(string os)
        {
            return new[]
            {
                @"4000,Account Policies,Password must meet complexity requirements,secedit,System Access\PasswordComplexity,,,,,,,1,=,Medium",
                @"4001,Account Policies,Length of password history maintained,accountpolicy,Length of password history maintained,,,,,,,24,>=,Low",
                @"4002,Administrative Templates: System,Credentials Delegation: Encryption Oracle Remediation,Registry,,HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System\CredSSP\Parameters,AllowEncryptionOracle,,,,,0,=,Medium",
            };
        }

        private string[] GetCisEnterpriceUser(string os)
        {
            return new[]
            {
                @"4050,Administrative Templates: Windows Components,Cloud Content: Do not suggest third-party content in Windows spotlight,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\CloudContent,DisableThirdPartySuggestions,,,,,1,=,Low",
                @"4051,Administrative Templates: Start Menu and Taskbar,Notifications: Turn off toast notifications on the lock screen,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\CurrentVersion\PushNotifications,NoToastApplicationNotificationOnLockScreen,,,,,1,=,Low",
            };
        }

        private string[] GetBasicForMachine()
        {
            return new[]
            {
                @"5000,Basic,Remote Desktop: Require Network Level Authentication,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations\RDP-Tcp,UserAuthentication,,,,,1,=,High",
                @"5001,Basic,AutoPlay: Turn off AutoPlay on all drives,Registry,,HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer,NoDriveTypeAutoRun,,,,,255,=,Medium",
                @"5002,Basic,PowerShell: Script Block Logging,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\PowerShell\ScriptBlockLogging,EnableScriptBlockLogging,,,,,1,=,Low",
            };
        }

        private string[] GetBasicForUser()
        {
            return new[]
            {
                @"5050,Basic,Show file name extensions,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Advanced,HideFileExt,,,,,0,=,Low",
                @"5051,Basic,Screen saver requires password,Registry,,HKCU:\Control Panel\Desktop,ScreenSaverIsSecure,,,,,1,=,Medium",
            };
        }

        private string[] GetHdMachine()
        {
            return new[]
            {
                @"6000,BSI High Demand,Credential Guard: Virtualization based security,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\DeviceGuard,EnableVirtualizationBasedSecurity,,,,,1,=,High",
                @"6001,BSI High Demand,LSA protection,Registry,,HKLM:\SYSTEM\CurrentControlSet\Control\Lsa,RunAsPPL,,,,,1,=,High",
                @"6002,BSI High Demand,Telemetry: Allow Diagnostic Data,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\DataCollection,AllowTelemetry,,,,,0,=,Medium",
            };
        }

        private string[] GetHdUser()
        {
            return new[]
            {
                @"6050,BSI High Demand,Do not allow users to enable or disable add-ons,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Internet Explorer\Restrictions,NoExtensionManagement,,,,,1,=,Low",
            };
        }

        private string[] GetNdMachine()
        {
            return new[]
            {
                @"6100,BSI Normal Demand,Windows Update: Configure Automatic Updates,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU,NoAutoUpdate,,,,,0,=,Medium",
                @"6101,BSI Normal Demand,Windows Remote Management: Allow Basic authentication,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\WinRM\Service,AllowBasic,,,,,0,=,Medium",
            };
        }

        private string[] GetNdUser()
        {
            return new[]
            {
                @"6150,BSI Normal Demand,Attachment Manager: Notify antivirus programs when opening attachments,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Attachments,ScanWithAntiVirus,,,,,3,=,Medium",
            };
        }

        private string[] GetNeMachine()
        {
            return new[]
            {
                @"6200,BSI Normal Enterprise,Windows Defender SmartScreen for Explorer,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\System,EnableSmartScreen,,,,,1,=,Medium",
                @"6201,BSI Normal Enterprise,Turn off multicast name resolution,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows NT\DNSClient,EnableMulticast,,,,,0,=,Medium",
            };
        }

        private string[] GetNeUser()
        {
            return new[]
            {
                @"6250,BSI Normal Enterprise,Turn off Windows Spotlight collection on Desktop,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\CloudContent,DisableSpotlightCollectionOnDesktop,,,,,1,=,Low",
            };
        }

        private string[] GetDodUser()
        {
            return new[]
            {
                @"V-253457,DoD,Toast notifications to the lock screen must be turned off,Registry,,HKCU:\SOFTWARE\Policies\Microsoft\Windows\CurrentVersion\PushNotifications,NoToastApplicationNotificationOnLockScreen,,,,,1,=,Low",
                @"V-253458,DoD,Zone information must be preserved when saving attachments,Registry,,HKCU:\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Attachments,SaveZoneInformation,,,,,2,=,Medium",
            };
        }

        private string[] GetDodMachine()
        {
            return new[]
            {
                @"V-253283,DoD,Autoplay must be turned off for non-volume devices,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\Explorer,NoAutoplayfornonVolume,,,,,1,=,High",
                @"V-253386,DoD,Windows Installer Always install with elevated privileges must be disabled,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\Installer,AlwaysInstallElevated,,,,,0,=,High",
                @"V-253416,DoD,The Windows Remote Management client must not use Basic authentication,Registry,,HKLM:\SOFTWARE\Policies\Microsoft\Windows\WinRM\Client,AllowBasic,,,,,0,=,High",
            };
        }
    }
}
