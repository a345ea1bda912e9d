using System;
using System.Text;
using System.Security.Cryptography;
using Intel.Management;
using Intel.Management.Wsman;
using Intel.Manageability.BootControl;
using System.Xml;

namespace welreTix.amtnew
{
    /// <summary>
    /// Members are sent to the device as their numeric values, so they must not be renumbered. No
    /// member has the value 13.
    /// </summary>
    public enum PowerState
    {
        Other = 1,
        On = 2,
        LightSleep = 3,
        DeepSleep = 4,
        SoftPowerCycle = 5,
        HardOff = 6,
        Hibernate = 7,
        SoftOff = 8,
        HardPowerCycle = 9,
        MasterBusReset = 10,
        DiagnosticInterrupt = 11,
        GracefulOff = 12,
        GracefulReset = 14
    }

    /// <summary>
    /// Most operations report failure as a string starting with "ERROR" rather than throwing.
    /// ChangeSystemPowerState and the PeriodicWakeOn methods let exceptions reach the caller.
    /// </summary>
    public class WSManController : Connection_setup
    {
        #region Private Enum
        /// <summary>
        /// Values are sent as the numeric IDERBootDevice setting, so Floppy must stay 0 and CD must
        /// stay 1.
        /// </summary>
        private enum IderBootDevice
        {
            Floppy = 0,
            CD = 1
        }

        #endregion

        #region private constants

        /// <summary>
        /// These strings are matched exactly against CIM_BootSourceSetting InstanceID values inside
        /// a query, so spelling and spacing must match what the device reports.
        /// </summary>
        private const String STR_BOOT_HARD_DRIVE = "Intel(r) AMT: Force Hard-drive Boot";
        private const String STR_BOOT_CD_DVD = "Intel(r) AMT: Force CD/DVD Boot";
        private const String STR_BOOT_DIAGNOSTIC = "Intel(r) AMT: Force Diagnostic Boot";
        private const String STR_BOOT_PXE = "Intel(r) AMT: Force PXE Boot";
        /// <summary>
        /// Passed as the Role argument of SetBootConfigRole.
        /// </summary>
        private const UInt16 IS_NEXT_USE = 1;
        private const int RETRY_TIMES = 2;
        #endregion
        #region Constructors

        public WSManController(string ip, string username, string pwd, bool krb, MpsManager proxy) : base(ip, username, pwd, krb, proxy) { wsmanClient = wsmanClient; }
        public WSManController(string ip, string username, string pwd, string clientCert, bool krb, MpsManager proxy) : base(ip, username, pwd, clientCert, krb, proxy) { wsmanClient = wsmanClient; }

        #endregion

        #region Public methods

        /// <summary>
        /// Status for storage redirection.
        /// </summary>
        /// <returns></returns>
        public string StorageRedirection()
        {
            
            try
            {
                IManagedReference refRedirectionService = wsmanClient.NewReference("SELECT * FROM AMT_RedirectionService WHERE Name='Intel(r) AMT Redirection Service'");
                //get a representation of the device.
                IManagedInstance device = refRedirectionService.Get();

                // The property values are read and then discarded. The result only tells whether
                // the redirection service and both properties could be reached, and any exception
                // becomes "ERROR: " plus its message.
                IWsmanItem enabled = device.GetProperty("EnabledState");
                enabled.ToString();
                device.GetProperty("ListenerEnabled").ToString();
            }
            catch (Exception e)
            {
                
                return "ERROR: " + e.Message;
            }
            return "SUCCESS";
        }

        public string SetAlarmClock(DateTime clockDatetime, int intervall)
        {
            try
            {
                // intervall counts whole days with no hours or minutes. A negative value makes the
                // Days setter throw, and that comes back as an ERROR string.
                DateTimeInterval interval = new DateTimeInterval(intervall, 0, 0);
                // set seconds to 0

                DateTime adjusteClockDatetime;
                // A time already past is moved to the same time tomorrow. Only one day is added,
                // so a time more than a day old is still in the past.
                if (DateTime.Now > clockDatetime)
                {
                    adjusteClockDatetime = clockDatetime.AddDays(1);
                }
                else
                {
                    adjusteClockDatetime = clockDatetime;
                }
                // This always moves to the start of the next minute, even when the seconds are
                // already zero. For example, 07:30:15 becomes 07:31:00, and 07:30:00 also becomes
                // 07:31:00.
                adjusteClockDatetime = adjusteClockDatetime.AddSeconds(60 - adjusteClockDatetime.Second);
                // PeriodicWakeOn throws on failure, and the catch turns that into an ERROR string.
                this.PeriodicWakeOn(adjusteClockDatetime, interval);
            }
            catch (Exception e)
            {

                return "ERROR: " + e.Message;
            }
            return "SUCCESS";
        }
        public string DeleteAllAlarmClocks()
        {
            try
            {
                // A failed delete ends the loop, so earlier occurrences stay deleted and later
                // ones stay in place. An empty enumeration returns SUCCESS.
                ManagedReferenceEnumerator arEnumerator = wsmanClient.NewReference("IPS_AlarmClockOccurrence").Enumerate(null, null);
                foreach (IWsmanItem item in arEnumerator)
                {
                    IWsmanItem eInstanceId = item.Object.GetProperty("InstanceID");
                    // Each occurrence is deleted through a fresh reference selected by its
                    // InstanceID.
                    var managedReference = wsmanClient.NewReference(
                        $"SELECT * FROM IPS_AlarmClockOccurrence WHERE InstanceID='{eInstanceId}'");
                    managedReference.Delete();
                }
            }
            catch (Exception exc)
            {

                return "ERROR: " + exc.Message;
            }
            return "SUCCESS";

        }

        public void PeriodicWakeOn(DateTime nextAMTAlarmTime, DateTimeInterval AlarmClockInterval)
        {
            // DeleteAllAlarmClocks reports failure as a returned string, which is not checked
            // here. The new alarm is set even if old ones remain.
            this.DeleteAllAlarmClocks();
            // Core versions below 8.0 take the alarm as properties written on
            // AMT_AlarmClockService. Version 8.0 and later need an AddAlarm call carrying an alarm
            // template.
            if (UtilitiesMethods.CompareVersions(UtilitiesMethods.GetCoreVersion(this.wsmanClient), "8.0") < 0)
            {
                PeriodicWakeOnEarlierVersions(nextAMTAlarmTime, AlarmClockInterval);
            }
            else
            {
                PeriodicWakeOnLaterVersions(nextAMTAlarmTime, AlarmClockInterval);
            }
        }

        //Intel AMT version 7.x set alarmclock
        private void PeriodicWakeOnEarlierVersions(DateTime nextAMTAlarmTime, DateTimeInterval AlarmClockInterval)
        {
            //This is Intel AMT time format which is yyyy-MM-ddTHH:mm:ss.fffffffZ
            String AMTDateTime = nextAMTAlarmTime.ToUniversalTime().ToString("s", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "Z";
            //Display the date and time in Intel AMT time format
            Console.WriteLine("Intel AMT Format: {0}", AMTDateTime);
            //Create new instance for NextAMTAlarmTime properties
            IManagedInstance NextAMTAlarmTime = wsmanClient.NewInstance("Datetime");
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with no fractional seconds. The DateTime is
            // converted to UTC before "Z" is appended.
            NextAMTAlarmTime.Text = AMTDateTime;
            //Create new instance for Interval properties
            IManagedInstance AMTAlarmClockInterval = wsmanClient.NewInstance("Interval");

            // Builds a duration such as "P1DT2H30M" for 1 day, 2 hours and 30 minutes. Seconds are
            // never sent.
            AMTAlarmClockInterval.Text = "P" + AlarmClockInterval.Days.ToString() + "DT" + AlarmClockInterval.Hours.ToString() + "H" + AlarmClockInterval.Minutes.ToString() + "M";
            //Get AMT_AlarmClockService inforamtion
            var refAlarmClockService = wsmanClient.NewReference("SELECT * FROM AMT_AlarmClockService WHERE Name='Intel(r) AMT Alarm Clock Service'");
            var device = refAlarmClockService.Get();
            //Initial the property
            device.SetProperty("NextAMTAlarmTime", NextAMTAlarmTime);
            device.SetProperty("AMTAlarmClockInterval", AMTAlarmClockInterval);
            // Both alarm properties are written back in this single Put.
            refAlarmClockService.Put(device);
        }
        public void PeriodicWakeOnLaterVersions(DateTime nextAMTAlarmTime, DateTimeInterval AlarmClockInterval)
        {
            //This is Intel AMT time format which is yyyy-MM-ddTHH:mm:ss.fffffffZ
            String AMTDateTime = nextAMTAlarmTime.ToUniversalTime().ToString("s", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + "Z";
            //Display the date and time in Intel AMT time format
            Console.WriteLine("Intel(R) AMT Format: {0}", AMTDateTime);
            //Get AMT_AlarmClockService information
            var refAlarmClockService = wsmanClient.NewReference("SELECT * FROM AMT_AlarmClockService WHERE Name='Intel(r) AMT Alarm Clock Service'");
            var AddAlarm = refAlarmClockService.CreateMethodInput("AddAlarm");
            // The interval is rebuilt as a TimeSpan with zero seconds. The alarm's InstanceID is
            // always "AlarmDefault01".
            var ialarmTemplate = wsmanClient.NewInstance(BuildAlarmTemplate(AMTDateTime, new TimeSpan(AlarmClockInterval.Days, AlarmClockInterval.Hours, AlarmClockInterval.Minutes, 0), "AlarmDefault01").ToString());
            AddAlarm.SetProperty(null, ialarmTemplate);
            IManagedInstance addAlarm_Output;
            try
            {
                addAlarm_Output = refAlarmClockService.InvokeMethod(AddAlarm);
            }
            catch (Exception)
            {
                // The underlying exception is dropped; only this fixed message reaches the caller.
                throw new Exception("Failed to create alarm. Ensure all AlarmClock properties are valid.");
            }

            //return value indicates the errors; 0 indicates successful call
            uint adr = 0;
            // Throws only when ReturnValue is a number other than 0. A value that does not parse
            // as uint passes without an exception.
            if (addAlarm_Output.GetProperty("ReturnValue").ToString() != "0"
                && uint.TryParse(addAlarm_Output.GetProperty("ReturnValue").ToString(), out adr))
            {
                throw new Exception("Failed to create alarm. Return Value = " + addAlarm_Output);
            }
        }

        /// <summary>
        /// Returns the XML text of an AlarmTemplate for AddAlarm, holding InstanceID, StartTime, an
        /// optional Interval and DeleteOnCompletion.
        /// </summary>
        private StringBuilder BuildAlarmTemplate(String StartTime, TimeSpan Interval, String AlarmName)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<d:AlarmTemplate");
            stringBuilder.Append(" xmlns:d=\"http://intel.com/wbem/wscim/1/amt-schema/1/AMT_AlarmClockService\"");
            stringBuilder.Append(" xmlns:s=\"http://intel.com/wbem/wscim/1/ips-schema/1/IPS_AlarmClockOccurrence\">");

            XmlDocument document_new = new XmlDocument();
            // The element only serves as a scratch holder. Setting InnerText and then reading
            // InnerXml escapes &, < and > in the alarm name, so the name cannot break the template
            // XML.
            XmlElement child_alarmName = document_new.CreateElement("aaaa");
            child_alarmName.InnerText = AlarmName;

            stringBuilder.Append("<s:InstanceID>" + child_alarmName.InnerXml + "</s:InstanceID>");

            IManagedInstance StartTimeElement = wsmanClient.NewInstance("Datetime");
            StartTimeElement.Text = StartTime;
            stringBuilder.Append("<s:StartTime>");
            stringBuilder.Append(StartTimeElement.Xml);
            stringBuilder.Append("</s:StartTime>");
            // A zero interval leaves the Interval element out of the template entirely.
            if (Interval.TotalMilliseconds != 0)
            {
                IManagedInstance IntervalElement = wsmanClient.NewInstance("Interval");
                IntervalElement.Text = "P" + Interval.Days.ToString() + "DT" + Interval.Hours.ToString() + "H" + Interval.Minutes.ToString() + "M";
                stringBuilder.Append("<s:Interval>");
                stringBuilder.Append(IntervalElement.Xml);
                stringBuilder.Append("</s:Interval>");
            }
            // false asks the device to keep the occurrence after it completes.
            stringBuilder.Append("<s:DeleteOnCompletion>");
            stringBuilder.Append("false");
            stringBuilder.Append("</s:DeleteOnCompletion>");
            stringBuilder.Append("</d:AlarmTemplate>");
            return stringBuilder;
        }

        /// <summary>
        /// Enables the KVM default port 5900 and sets its password.
        /// </summary>
        /// <returns>SUCCESS or an error message.</returns>
        public String SetKvmDefaultPort()
        {

            // Any failure, including one from Put, becomes "ERROR: " plus the exception message.
            try
            {
                IManagedReference refKvmService = wsmanClient.NewReference("SELECT * FROM IPS_KVMRedirectionSettingData WHERE InstanceID='Intel(r) KVM Redirection Settings'");
                //get a representation of the device.
                IManagedInstance device = refKvmService.Get();
                //true to enabled
                device.SetProperty("Is5900PortEnabled", "true");
                device.SetProperty("RFBPassword", "<RFB_PASSWORD>");
                refKvmService.Put(device);
            }
            catch (Exception e)
            {
                
                return "ERROR: " + e.Message;
            }
            return "SUCCESS";
        }

        /// <summary>
        /// To update the acccount on Intel AMT. This method requires Digest Realm, username and password.
        /// </summary>
        /// <param name="newAdminUser">This parameter is a new username which will be stored on Intel AMT.</param>
        /// <param name="newAdminPassword">This parameter is a new password which will be stored on Intel AMT.</param>
        public String UpdateAdminAccount(String newAdminUser, String newAdminPassword)
        {

            try
            {
                //Access the instance at AMT_AuthorizationService.Name = 'Intel(r) AMT Authorization Service'.
                IManagedReference refAuthorizationService = wsmanClient.NewReference("SELECT * FROM AMT_AuthorizationService WHERE Name='Intel(r) AMT Authorization Service'");
                //Get the digest realm from Intel AMT.                
                IManagedInstance AMTGeneralSetting =
                    wsmanClient.NewReference("SELECT * FROM AMT_GeneralSettings WHERE InstanceID='Intel(r) AMT: General Settings'")
                        .Get();
                // The realm comes from the device, so the hash is tied to that realm. For user
                // "admin", realm R and password "pw", the hashed string is "admin:R:pw", and its
                // MD5 bytes are sent base64-encoded.
                IWsmanItem digestRealm = AMTGeneralSetting.GetProperty("DigestRealm");
                //I initiate a digest password from username, digest realm & password.
                String digestPassword = newAdminUser + ":" + digestRealm + ":" + newAdminPassword;

                //Convert digest password to array of bytes and MD5 hash
                String digestPasswordHash =
                    Convert.ToBase64String(CreateMD5(digestPassword));
                //Create method input.
                IManagedInstance setAdminAclEntryEx = refAuthorizationService.CreateMethodInput("SetAdminAclEntryEx");
                //set username
                setAdminAclEntryEx.SetProperty("Username", newAdminUser);
                //Set digest password
                setAdminAclEntryEx.SetProperty("DigestPassword", digestPasswordHash);
                //Invoke method
                IManagedInstance setAdminAclEntryExResult = refAuthorizationService.InvokeMethod(setAdminAclEntryEx);
                //a missing return value indicates a failed call
                
                return (setAdminAclEntryExResult.GetProperty("ReturnValue") == null) ? "ERROR: returnValue is NULL" : (setAdminAclEntryExResult.GetProperty("ReturnValue").ToString() != "0" ? "ERROR: returnValue is " + setAdminAclEntryExResult.GetProperty("ReturnValue").ToString() : "SUCCESS");
            }
            catch (Exception e)
            {
                
                // Unlike the other methods, this returns the whole exception text, including type
                // and stack trace, not just the message.
                return $"ERROR: {e}";
            }
        }

        /// <summary>
        /// To force Intel AMT power state.
        /// </summary>
        /// <param name="powerState">This parameter is Amt powerstate which is then sent on to the system.</param>
        public String ChangeSystemPowerState(PowerState powerState)
        {
            // find the instance at CIM_PowerManagementService
            var refPowerManagementService = wsmanClient.NewReference("SELECT * FROM CIM_PowerManagementService WHERE Name='Intel(r) AMT Power Management Service'");
            //Access to RequestPowerStateChange method on Power Management Service
            var requestPowerStateChange = refPowerManagementService.CreateMethodInput("RequestPowerStateChange");
            //initial power state
            requestPowerStateChange.SetProperty("PowerState", ((int)powerState).ToString());
            //Retrieve the system by associtation relationship to the power management service.
            var refComputerSystem = wsmanClient.NewReference("SELECT * FROM CIM_ComputerSystem WHERE Name='ManagedSystem'");
            //Associate the system with power management service.
            requestPowerStateChange.SetProperty("ManagedElement", refComputerSystem);
            //return value indicates the return code; 0 indicates successful call
            if (Convert.ToUInt16(refPowerManagementService.InvokeMethod(requestPowerStateChange).GetProperty("ReturnValue").ToString()) != 0)
            {
                
                // Reached only for a non-zero ReturnValue. Exceptions from the call, or from a
                // ReturnValue that is not a number, propagate to the caller.
                return "ERROR";
            }
            return "SUCCESS";
        }

        /// <summary>
        /// Configures the next remote boot source
        /// </summary>            
        /// <param name="bootSource">This parameter had filled with two options, first option BootSourceEnum enumeration, with possible values are:
        ///                          - Hardrive       Force next boot to be the Hard-drive
        ///                          - CdOrDvd        Force next boot to be the BIOS CD/DVD Boot
        ///                          - Diagnostic     Force next boot to be the Intel Diagnostic Boot
        ///                          - Pxe            Force next boot to be the BIOS PXE
        ///                          - RemoteCD       Force next boot to be the Remote CD/DVD mounted via IDE redirection
        ///                          - RemoteFloppy   Force next boot to be the Remote Floppy mounted via IDE redirection
        ///                        
        ///                          Second option Index property. In the case, a media device will be used to boot from
        ///                          Index = 0	Boot from first device on the lists of devices type.
        ///                          Index = 1	Boot from second device os the list of devices type.
        /// </param>
        public String ConfigBootSource(BootSource bootSource)
        {
            try
            {
                //This managed reference is a boot source device. If we need to change the boot source to local booting, this boot device will be null.
                //This is an initial bootmanaged reference class
                IManagedReference bootSourceSetting = null;

                // UseIDER starts as false so that only the two remote-media branches turn it on.
                IManagedReference refBootSettingData = wsmanClient.NewReference("SELECT * FROM AMT_BootSettingData WHERE InstanceID='Intel(r) AMT:BootSettingData 0'");
                var instance = refBootSettingData.Get();
                instance.SetProperty("UseIDER", "false");

                bool controlBootSetting = false;
                // Any Source value not matched below also leaves bootSourceSetting null and is
                // handled like NoBootSource.
                if (bootSource.Source == BootSourceEnum.NoBootSource)
                {
                    //we only need the bootSourceSetting, local booitng will be set later
                    bootSourceSetting = null;
                }
                // Advanced booting settings via Boot Control
                else if (bootSource.Source == BootSourceEnum.Hardrive)
                {
                    bootSourceSetting = this.GetBootSourceReference(STR_BOOT_HARD_DRIVE);
                    // Index is applied only for hard drive and CD/DVD; the diagnostic and PXE
                    // choices ignore it.
                    instance.SetProperty("BootMediaIndex", bootSource.Index.ToString());
                    controlBootSetting = true;
                }
                else if (bootSource.Source == BootSourceEnum.Cd_Dvd)
                {
                    bootSourceSetting = this.GetBootSourceReference(STR_BOOT_CD_DVD);
                    instance.SetProperty("BootMediaIndex", bootSource.Index.ToString());
                    controlBootSetting = true;
                }
                else if (bootSource.Source == BootSourceEnum.IntelDiagnostic)
                {
                    bootSourceSetting = this.GetBootSourceReference(STR_BOOT_DIAGNOSTIC);
                    controlBootSetting = true;
                }
                else if (bootSource.Source == BootSourceEnum.BiosPxe)
                {
                    bootSourceSetting = this.GetBootSourceReference(STR_BOOT_PXE);
                    controlBootSetting = true;
                }
                // - IDE-R devices
                else if (bootSource.Source == BootSourceEnum.RemoteFloppy)
                {
                    bootSourceSetting = null;
                    instance.SetProperty("UseIDER", "true");
                    instance.SetProperty("IDERBootDevice", ((UInt16)IderBootDevice.Floppy).ToString());
                }
                else if (bootSource.Source == BootSourceEnum.RemoteCD)
                {
                    bootSourceSetting = null;
                    instance.SetProperty("UseIDER", "true");
                    instance.SetProperty("IDERBootDevice", ((UInt16)IderBootDevice.CD).ToString());
                }

                // Exactly one of the two SetBootSource calls runs. The null case, used for
                // NoBootSource and both remote-media choices, runs before the flag block; a real
                // reference runs after it.
                if (bootSourceSetting == null)
                {
                    //The bootSource = local HDD
                    this.SetBootSource(bootSourceSetting);
                }

                // Boot Control choices clear the BIOSPause, BIOSSetup, ReflashBIOS, UseIDER and
                // UseSOL flags on the settings instance.
                if (controlBootSetting)
                {
                    instance.SetProperty("BIOSPause", "false");
                    instance.SetProperty("BIOSSetup", "false");
                    instance.SetProperty("ReflashBIOS", "false");
                    instance.SetProperty("UseIDER", "false");
                    instance.SetProperty("UseSOL", "false");
                }
                if (bootSourceSetting != null)
                {
                    //The bootSource != local HDD
                    this.SetBootSource(bootSourceSetting);
                }

                refBootSettingData.Put(instance);

                // This final step marks the configuration for the next boot, and its result
                // becomes the method's result.
                return EnableConfigSettingsToNextRemoteBoot();
            }
            catch (Exception)
            {
                
                // Every failure collapses to a bare "ERROR" with no message.
                return "ERROR";
            }
        }

        /// <summary>
        /// Changes boot order
        /// </summary>
        /// <param name="bootSourceSetting">The boot source</param>
        private void SetBootSource(IManagedReference bootSourceSetting)
        {
            //This method does AMT boot order change
            var refBootConfigSetting = wsmanClient.NewReference("SELECT * FROM CIM_BootConfigSetting WHERE InstanceID='Intel(r) AMT: Boot Configuration 0'");
            // A null array is sent for Source when no boot source is given.
            IManagedReference[] refs = null;
            //This is an Array. If you have more than one boot order, it is equal to the number of boot order.
            if (bootSourceSetting != null)
                refs = new IManagedReference[] { bootSourceSetting };
            var changeBootOrder = refBootConfigSetting.CreateMethodInput("ChangeBootOrder");
            //If we set more boot orders, it changes a lot. refs.length = # of source settings
            changeBootOrder.SetProperty("Source", refs);

            // Call method                
            IManagedInstance changeBootOrderResponse = refBootConfigSetting.InvokeMethod(changeBootOrder);
            // Get result
            var result = changeBootOrderResponse.GetProperty("ReturnValue");
            if (Convert.ToUInt16(result.ToString()) != 0)
            {
                throw new Exception("Failed to change boot order. Return Value = " + result);
            }
        }

        /// <summary>
        /// Get a managed reference for the boot source setting instance id
        /// </summary>
        /// <param name="instanceID">The instance id</param>
        /// <returns>The managed reference</returns>
        private IManagedReference GetBootSourceReference(string instanceID)
        {
            
            // instanceID is placed into the query unescaped, so it must not contain a single
            // quote.
            return this.wsmanClient.NewReference("SELECT * FROM CIM_BootSourceSetting WHERE InstanceID='" + instanceID + "'");
        }

        /// <summary>
        /// Gives boot configuration 0 the IS_NEXT_USE role. A ReturnValue that is not a number
        /// throws rather than returning ERROR.
        /// </summary>
        private String EnableConfigSettingsToNextRemoteBoot()
        {
            IManagedReference bootSettingData = wsmanClient.NewReference("SELECT * FROM CIM_BootConfigSetting WHERE InstanceID='Intel(r) AMT: Boot Configuration 0'");

            IManagedReference bootService = this.wsmanClient.NewReference("SELECT * FROM CIM_BootService WHERE Name='Intel(r) AMT Boot Service'");
            bootService.Get();
            //This is to use SetBootConfigRole method
            IManagedInstance input = bootService.CreateMethodInput("SetBootConfigRole");

            input.SetProperty("BootConfigSetting", bootSettingData);
            //Set it to 1
            input.SetProperty("Role", IS_NEXT_USE.ToString());
            //result.ReturnValue returns 0 means it is successful and returns 1 means fails.
            return Convert.ToUInt16(bootService.InvokeMethod(input).GetProperty("ReturnValue").ToString()) != 0 ? "ERROR" : "SUCCESS";
        }

        /// <summary>
        /// Hashes the ASCII bytes of input. Each non-ASCII character is encoded as '?' first, so
        /// all such characters hash alike.
        /// </summary>
        public byte[] CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                return md5.ComputeHash(inputBytes);
            }
        }
        /// <summary>
        /// Only suppresses finalization; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Builds a positive ASN.1 INTEGER from big-endian unsigned bytes. A leading byte above 127
        /// would read as negative in two's complement, so 0x00 is put in front. For example, {0x80}
        /// becomes {0x00, 0x80}, while {0x7F} stays as is. Null or empty input encodes 0.
        /// </summary>
        public AsnType CreateIntegerPos(byte[] value)
        {
            // Working on a copy means the caller's array is never shared with the returned
            // AsnType.
            byte[] duplicated = Duplicate(value);

            if (IsEmpty(duplicated))
            {
                duplicated = new byte[1];
            }

            byte[] octets;

            if (duplicated.Length > 0 && duplicated[0] > 127)
            {
                octets = new byte[duplicated.Length + 1];
                // start with zero
                octets[0] = 0;
                // copy rest
                Array.Copy(duplicated, 0, octets, 1, value.Length);
            }
            else
            {
                octets = duplicated;
            }

            return CreateInteger(octets);
        }
        private byte[] Duplicate(byte[] b)
        {
            if (IsEmpty(b))
            {
                return new byte[0];
            }

            byte[] duplicate = new byte[b.Length];
            // make copy
            Array.Copy(b, duplicate, b.Length);
            // done
            return duplicate;
        }
        /// <summary>
        /// Tag 0x02 is INTEGER. Null or empty input is replaced by one zero byte, which is the
        /// encoding of 0.
        /// </summary>
        public AsnType CreateInteger(byte[] value)
        {
            if (!IsEmpty(value))
            {

                return new AsnType(0x02, value);

            }
            else
            {
                return CreateInteger(new byte[1]);
            }
        }
        private bool IsEmpty(byte[] octets)
        {
            return octets == null || octets.Length == 0;
        }
        /// <summary>
        /// Tag 0x04 is OCTET STRING, and its content is the complete encoding of value, including
        /// that value's tag and length. A null value gives a single 0x00 content byte.
        /// </summary>
        public AsnType CreateOctetString(AsnType value)
        {
            if (!IsEmpty(value))
            {

                return new AsnType(0x04, value.GetBytes());

            }
            else
            {
                return new AsnType(0x04, 0x00);
            }
        }
        private bool IsEmpty(AsnType value)
        {
            return value == null;
        }
        /// <summary>
        /// Tag 0x30 is SEQUENCE. Null entries are skipped, but a null or empty array throws.
        /// </summary>
        public AsnType CreateSequence(AsnType[] values)
        {

            if (IsEmpty(values))
            {
                throw new ArgumentException("A sequence requires at least one value.");
            }

            return new AsnType(0x30, Concatenate(values));

        }
        private bool IsEmpty(AsnType[] values)
        {
            return values == null || values.Length == 0;
        }
        /// <summary>
        /// The first pass sizes the buffer and the second copies into it; null entries add nothing.
        /// </summary>
        private byte[] Concatenate(AsnType[] values)
        {
            if (IsEmpty(values))
            {
                return new byte[0];
            }

            int total = 0;

            foreach (AsnType value in values)
            {

                if (value != null)
                {

                    total += value.GetBytes().Length;

                }

            }

            byte[] bytes = new byte[total];

            int current = 0;

            foreach (AsnType value in values)
            {

                if (value != null)
                {

                    byte[] valueBytes = value.GetBytes();

                    Array.Copy(valueBytes, 0, bytes, current, valueBytes.Length);

                    current += valueBytes.Length;

                }

            }

            return bytes;

        }

        #endregion
    }
}
