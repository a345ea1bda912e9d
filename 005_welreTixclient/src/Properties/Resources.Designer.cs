namespace welreTix.client.Properties {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder-Klasse automatisch generiert
    // über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen vorzunehmen, bearbeiten Sie die .ResX-Datei und führen Sie ResGen erneut aus (mit der Option /str)
    // oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Gibt die vom cache verwendete ResourceManager-Instanz dieser Klasse zurück.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("welreTix.client.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen
        ///   Threads für alle Ressourcenzuordnungen, die diese stark typisierte
        ///   Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Accept ähnelt.
        /// </summary>
        public static string accept {
            get {
                return ResourceManager.GetString("accept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Access denied ähnelt.
        /// </summary>
        public static string accessdenied {
            get {
                return ResourceManager.GetString("accessdenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die now ähnelt.
        /// </summary>
        public static string accessnow {
            get {
                return ResourceManager.GetString("accessnow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Period: ähnelt.
        /// </summary>
        public static string accessperiod {
            get {
                return ResourceManager.GetString("accessperiod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Access request: ähnelt.
        /// </summary>
        public static string accessrequest {
            get {
                return ResourceManager.GetString("accessrequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Application is configured for remote support. Your PC will be monitored. ähnelt.
        /// </summary>
        public static string activateremotecaption {
            get {
                return ResourceManager.GetString("activateremotecaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Activating remote services ... ähnelt.
        /// </summary>
        public static string activateremoteservices {
            get {
                return ResourceManager.GetString("activateremoteservices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add Attachment ähnelt.
        /// </summary>
        public static string addattachment {
            get {
                return ResourceManager.GetString("addattachment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Comment before leaving? ähnelt.
        /// </summary>
        public static string addimportcomment {
            get {
                return ResourceManager.GetString("addimportcomment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add maintenance? ähnelt.
        /// </summary>
        public static string addmaintenace {
            get {
                return ResourceManager.GetString("addmaintenace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remote Control is active. Your desktop is visible and can be controlled remotely. ähnelt.
        /// </summary>
        public static string allowremote {
            get {
                return ResourceManager.GetString("allowremote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Assign to ähnelt.
        /// </summary>
        public static string assign {
            get {
                return ResourceManager.GetString("assign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Assignment ähnelt.
        /// </summary>
        public static string assignment {
            get {
                return ResourceManager.GetString("assignment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die At anytime ähnelt.
        /// </summary>
        public static string atanytime {
            get {
                return ResourceManager.GetString("atanytime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Add attachment ähnelt.
        /// </summary>
        public static string attachement {
            get {
                return ResourceManager.GetString("attachement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die During the transmission of the attachment, an error occurred. please inform us about the error. ähnelt.
        /// </summary>
        public static string attachementerror {
            get {
                return ResourceManager.GetString("attachementerror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Attachments ähnelt.
        /// </summary>
        public static string attachments {
            get {
                return ResourceManager.GetString("attachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die The attachment are too big! ähnelt.
        /// </summary>
        public static string attchmentsizeerror {
            get {
                return ResourceManager.GetString("attchmentsizeerror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Attention ähnelt.
        /// </summary>
        public static string attention {
            get {
                return ResourceManager.GetString("attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die >audio call requested< ähnelt.
        /// </summary>
        public static string audiocallrequest {
            get {
                return ResourceManager.GetString("audiocallrequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Backup ähnelt.
        /// </summary>
        public static string backup {
            get {
                return ResourceManager.GetString("backup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Log off ähnelt.
        /// </summary>
        public static string cameralogoff {
            get {
                return ResourceManager.GetString("cameralogoff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Select your camera ähnelt.
        /// </summary>
        public static string cameraselection {
            get {
                return ResourceManager.GetString("cameraselection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cancel ähnelt.
        /// </summary>
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Cancel the ticket? ähnelt.
        /// </summary>
        public static string cancelticket {
            get {
                return ResourceManager.GetString("cancelticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Changes saved. ähnelt.
        /// </summary>
        public static string changeticket {
            get {
                return ResourceManager.GetString("changeticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die >chat requested< ähnelt.
        /// </summary>
        public static string chatrequest {
            get {
                return ResourceManager.GetString("chatrequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close ähnelt.
        /// </summary>
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Close ticket ähnelt.
        /// </summary>
        public static string closeticket {
            get {
                return ResourceManager.GetString("closeticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while closing the ticket. ähnelt.
        /// </summary>
        public static string closeticketerror {
            get {
                return ResourceManager.GetString("closeticketerror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while closing the ticket. ähnelt.
        /// </summary>
        public static string closeticketisstartederror {
            get {
                return ResourceManager.GetString("closeticketisstartederror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Do you really want to close the ticket? ähnelt.
        /// </summary>
        public static string closeticketquestion {
            get {
                return ResourceManager.GetString("closeticketquestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Configure remote services ähnelt.
        /// </summary>
        public static string configureremote {
            get {
                return ResourceManager.GetString("configureremote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Customer ticket ähnelt.
        /// </summary>
        public static string customerticket {
            get {
                return ResourceManager.GetString("customerticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Date ähnelt.
        /// </summary>
        public static string date {
            get {
                return ResourceManager.GetString("date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Application is no longer configured for remote support. ähnelt.
        /// </summary>
        public static string deactivateremotecaption {
            get {
                return ResourceManager.GetString("deactivateremotecaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Deactivating remote services ... ähnelt.
        /// </summary>
        public static string deactivateremoteservices {
            get {
                return ResourceManager.GetString("deactivateremoteservices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Decline ähnelt.
        /// </summary>
        public static string decline {
            get {
                return ResourceManager.GetString("decline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die delvdeskApp ähnelt.
        /// </summary>
        public static string delvdeskapp {
            get {
                return ResourceManager.GetString("delvdeskapp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Detection Interval ähnelt.
        /// </summary>
        public static string detectioninterval {
            get {
                return ResourceManager.GetString("detectioninterval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die How often should the system check if you are available? ähnelt.
        /// </summary>
        public static string detectionintervaltext {
            get {
                return ResourceManager.GetString("detectionintervaltext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Diagnostics ähnelt.
        /// </summary>
        public static string diagnostics {
            get {
                return ResourceManager.GetString("diagnostics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Don't show again ähnelt.
        /// </summary>
        public static string dontshowagain {
            get {
                return ResourceManager.GetString("dontshowagain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Edit deskApp ähnelt.
        /// </summary>
        public static string editvdeskapp {
            get {
                return ResourceManager.GetString("editvdeskapp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Error ähnelt.
        /// </summary>
        public static string error {
            get {
                return ResourceManager.GetString("error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File System Permissions ähnelt.
        /// </summary>
        public static string filesystempermissions {
            get {
                return ResourceManager.GetString("filesystempermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Filter ähnelt.
        /// </summary>
        public static string filter {
            get {
                return ResourceManager.GetString("filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Friday ähnelt.
        /// </summary>
        public static string friday {
            get {
                return ResourceManager.GetString("friday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die from ähnelt.
        /// </summary>
        public static string from {
            get {
                return ResourceManager.GetString("from", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Got Hardware Guid ähnelt.
        /// </summary>
        public static string GotHardwareGuid {
            get {
                return ResourceManager.GetString("GotHardwareGuid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hardwarelib connected ähnelt.
        /// </summary>
        public static string HardwarelibConnected {
            get {
                return ResourceManager.GetString("HardwarelibConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Information ähnelt.
        /// </summary>
        public static string info {
            get {
                return ResourceManager.GetString("info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die info ähnelt.
        /// </summary>
        public static string information {
            get {
                return ResourceManager.GetString("information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Inserted device into DB ähnelt.
        /// </summary>
        public static string InsertedDeviceIntoDB {
            get {
                return ResourceManager.GetString("InsertedDeviceIntoDB", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Jobs ähnelt.
        /// </summary>
        public static string jobs {
            get {
                return ResourceManager.GetString("jobs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maintenance ähnelt.
        /// </summary>
        public static string maintenance {
            get {
                return ResourceManager.GetString("maintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maintenance window is currently active until ähnelt.
        /// </summary>
        public static string maintenanceinfo {
            get {
                return ResourceManager.GetString("maintenanceinfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Maintenance  ähnelt.
        /// </summary>
        public static string maintenancetext {
            get {
                return ResourceManager.GetString("maintenancetext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mesh is working ähnelt.
        /// </summary>
        public static string MeshIsWorking {
            get {
                return ResourceManager.GetString("MeshIsWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die minutes ähnelt.
        /// </summary>
        public static string minutes {
            get {
                return ResourceManager.GetString("minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Misc ähnelt.
        /// </summary>
        public static string misc {
            get {
                return ResourceManager.GetString("misc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Monday ähnelt.
        /// </summary>
        public static string monday {
            get {
                return ResourceManager.GetString("monday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die My maintenance ähnelt.
        /// </summary>
        public static string mymaintenance {
            get {
                return ResourceManager.GetString("mymaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Myself ähnelt.
        /// </summary>
        public static string myself {
            get {
                return ResourceManager.GetString("myself", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New comment ähnelt.
        /// </summary>
        public static string newcomment {
            get {
                return ResourceManager.GetString("newcomment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die New ticket ähnelt.
        /// </summary>
        public static string newticket {
            get {
                return ResourceManager.GetString("newticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No ähnelt.
        /// </summary>
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No attachments ähnelt.
        /// </summary>
        public static string noattachments {
            get {
                return ResourceManager.GetString("noattachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No camera detected ähnelt.
        /// </summary>
        public static string nocamera {
            get {
                return ResourceManager.GetString("nocamera", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No changes ähnelt.
        /// </summary>
        public static string nochanges {
            get {
                return ResourceManager.GetString("nochanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Notification ähnelt.
        /// </summary>
        public static string notification {
            get {
                return ResourceManager.GetString("notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Are you sure that you want to delete the ticket? ähnelt.
        /// </summary>
        public static string okdeleteticket {
            get {
                return ResourceManager.GetString("okdeleteticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die open link ähnelt.
        /// </summary>
        public static string openlink {
            get {
                return ResourceManager.GetString("openlink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Other ähnelt.
        /// </summary>
        public static string otherdevice {
            get {
                return ResourceManager.GetString("otherdevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Password ähnelt.
        /// </summary>
        public static string password {
            get {
                return ResourceManager.GetString("password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die  Please enter a comment ähnelt.
        /// </summary>
        public static string PleaseComment {
            get {
                return ResourceManager.GetString("PleaseComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Please fill out subject and information. ähnelt.
        /// </summary>
        public static string pleasefillsubjectandinormation {
            get {
                return ResourceManager.GetString("pleasefillsubjectandinormation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die private ähnelt.
        /// </summary>
        public static string privateticket {
            get {
                return ResourceManager.GetString("privateticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Shown in the customer deskApp ähnelt.
        /// </summary>
        public static string privatetickettext {
            get {
                return ResourceManager.GetString("privatetickettext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die public ähnelt.
        /// </summary>
        public static string publictickettext {
            get {
                return ResourceManager.GetString("publictickettext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Record remote sessions ähnelt.
        /// </summary>
        public static string recordremote {
            get {
                return ResourceManager.GetString("recordremote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Refresh ähnelt.
        /// </summary>
        public static string refresh {
            get {
                return ResourceManager.GetString("refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Refresh cameras ähnelt.
        /// </summary>
        public static string refreshcameras {
            get {
                return ResourceManager.GetString("refreshcameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remote ähnelt.
        /// </summary>
        public static string remote {
            get {
                return ResourceManager.GetString("remote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remote access ähnelt.
        /// </summary>
        public static string remoteaccess {
            get {
                return ResourceManager.GetString("remoteaccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remote and AutomateIT ähnelt.
        /// </summary>
        public static string remoteandautomateit {
            get {
                return ResourceManager.GetString("remoteandautomateit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die bitte fuellen Sie die unten markieren Felder aus. ähnelt.
        /// </summary>
        public static string requiredfields {
            get {
                return ResourceManager.GetString("requiredfields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restart ähnelt.
        /// </summary>
        public static string restart {
            get {
                return ResourceManager.GetString("restart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Restore ähnelt.
        /// </summary>
        public static string restore {
            get {
                return ResourceManager.GetString("restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Retry ähnelt.
        /// </summary>
        public static string RetryCaption {
            get {
                return ResourceManager.GetString("RetryCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Something went wrong, or mesh is already unresponsive. Try using sudo.. ähnelt.
        /// </summary>
        public static string RetryText {
            get {
                return ResourceManager.GetString("RetryText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Saturday ähnelt.
        /// </summary>
        public static string saturday {
            get {
                return ResourceManager.GetString("saturday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save ähnelt.
        /// </summary>
        public static string save {
            get {
                return ResourceManager.GetString("save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save changes ähnelt.
        /// </summary>
        public static string savechanges {
            get {
                return ResourceManager.GetString("savechanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Save ähnelt.
        /// </summary>
        public static string savemaintenance {
            get {
                return ResourceManager.GetString("savemaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Screenshot ähnelt.
        /// </summary>
        public static string screenshot {
            get {
                return ResourceManager.GetString("screenshot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die &apos;Select your camera&apos; ähnelt.
        /// </summary>
        public static string selectcameratext {
            get {
                return ResourceManager.GetString("selectcameratext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Send ticket ähnelt.
        /// </summary>
        public static string sendticket {
            get {
                return ResourceManager.GetString("sendticket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while openening the ticket. ähnelt.
        /// </summary>
        public static string sendticketerror {
            get {
                return ResourceManager.GetString("sendticketerror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Services ähnelt.
        /// </summary>
        public static string services {
            get {
                return ResourceManager.GetString("services", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Settings ähnelt.
        /// </summary>
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show closed tickets ähnelt.
        /// </summary>
        public static string showclosedtickets {
            get {
                return ResourceManager.GetString("showclosedtickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Show deleted tickets ähnelt.
        /// </summary>
        public static string showdeletedtickets {
            get {
                return ResourceManager.GetString("showdeletedtickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Software catalog ähnelt.
        /// </summary>
        public static string softwareCatalog {
            get {
                return ResourceManager.GetString("softwareCatalog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Start ähnelt.
        /// </summary>
        public static string start {
            get {
                return ResourceManager.GetString("start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Status change ähnelt.
        /// </summary>
        public static string statuschange {
            get {
                return ResourceManager.GetString("statuschange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stop ähnelt.
        /// </summary>
        public static string stop {
            get {
                return ResourceManager.GetString("stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Subject ähnelt.
        /// </summary>
        public static string subject {
            get {
                return ResourceManager.GetString("subject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Success ähnelt.
        /// </summary>
        public static string success {
            get {
                return ResourceManager.GetString("success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sunday ähnelt.
        /// </summary>
        public static string sunday {
            get {
                return ResourceManager.GetString("sunday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Temporary Maintenance ähnelt.
        /// </summary>
        public static string tempmaintenance {
            get {
                return ResourceManager.GetString("tempmaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Use to temporarily modify your system. ähnelt.
        /// </summary>
        public static string tempmaintenancetext {
            get {
                return ResourceManager.GetString("tempmaintenancetext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Terminate ähnelt.
        /// </summary>
        public static string terminate {
            get {
                return ResourceManager.GetString("terminate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Test ähnelt.
        /// </summary>
        public static string test {
            get {
                return ResourceManager.GetString("test", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Third-party apps ähnelt.
        /// </summary>
        public static string thirdpartyapps {
            get {
                return ResourceManager.GetString("thirdpartyapps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Thursday ähnelt.
        /// </summary>
        public static string thursday {
            get {
                return ResourceManager.GetString("thursday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ticket access ähnelt.
        /// </summary>
        public static string ticketaccess {
            get {
                return ResourceManager.GetString("ticketaccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Category ähnelt.
        /// </summary>
        public static string ticketcategory {
            get {
                return ResourceManager.GetString("ticketcategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die An error occurred while saving the changes. Please fill out request_String ähnelt.
        /// </summary>
        public static string ticketediterror {
            get {
                return ResourceManager.GetString("ticketediterror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No matter when. ähnelt.
        /// </summary>
        public static string TicketHistoryDefaultText {
            get {
                return ResourceManager.GetString("TicketHistoryDefaultText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Support ticket ähnelt.
        /// </summary>
        public static string TicketHistoryNoResellerText {
            get {
                return ResourceManager.GetString("TicketHistoryNoResellerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tickets ähnelt.
        /// </summary>
        public static string tickets {
            get {
                return ResourceManager.GetString("tickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Feedback ähnelt.
        /// </summary>
        public static string tickettype_feedback {
            get {
                return ResourceManager.GetString("tickettype_feedback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Other ähnelt.
        /// </summary>
        public static string tickettype_other {
            get {
                return ResourceManager.GetString("tickettype_other", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Support ähnelt.
        /// </summary>
        public static string tickettype_support {
            get {
                return ResourceManager.GetString("tickettype_support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die to ähnelt.
        /// </summary>
        public static string to {
            get {
                return ResourceManager.GetString("to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Tuesday ähnelt.
        /// </summary>
        public static string tuesday {
            get {
                return ResourceManager.GetString("tuesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die turn on ähnelt.
        /// </summary>
        public static string turnon {
            get {
                return ResourceManager.GetString("turnon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ongoing maintenance ähnelt.
        /// </summary>
        public static string twentyfourmaintenance {
            get {
                return ResourceManager.GetString("twentyfourmaintenance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Your IT department has enabled ongoing maintenance. You cannot disable it. ähnelt.
        /// </summary>
        public static string twentyfourmaintenancelocked {
            get {
                return ResourceManager.GetString("twentyfourmaintenancelocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Use to modify your system indefinitely. ähnelt.
        /// </summary>
        public static string twentyfourmaintenancetext {
            get {
                return ResourceManager.GetString("twentyfourmaintenancetext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Username ähnelt.
        /// </summary>
        public static string username {
            get {
                return ResourceManager.GetString("username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Remote Desktop ähnelt.
        /// </summary>
        public static string vdesctop {
            get {
                return ResourceManager.GetString("vdesctop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die >video chat requested< ähnelt.
        /// </summary>
        public static string videochatrequest {
            get {
                return ResourceManager.GetString("videochatrequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Warranty ähnelt.
        /// </summary>
        public static string warranty {
            get {
                return ResourceManager.GetString("warranty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Watched services ähnelt.
        /// </summary>
        public static string watchedservices {
            get {
                return ResourceManager.GetString("watchedservices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wednesday ähnelt.
        /// </summary>
        public static string wednesday {
            get {
                return ResourceManager.GetString("wednesday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Weekday ähnelt.
        /// </summary>
        public static string weekday {
            get {
                return ResourceManager.GetString("weekday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die When ähnelt.
        /// </summary>
        public static string when {
            get {
                return ResourceManager.GetString("when", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sign-on options ähnelt.
        /// </summary>
        public static string windowshello {
            get {
                return ResourceManager.GetString("windowshello", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Improve the convenience of the Automate authentication scheme by configuring options in your Windows PC. ähnelt.
        /// </summary>
        public static string windowshellotext {
            get {
                return ResourceManager.GetString("windowshellotext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Windows services ähnelt.
        /// </summary>
        public static string windowsservices {
            get {
                return ResourceManager.GetString("windowsservices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Write a comment.. ähnelt.
        /// </summary>
        public static string writecomment {
            get {
                return ResourceManager.GetString("writecomment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Yes ähnelt.
        /// </summary>
        public static string yes {
            get {
                return ResourceManager.GetString("yes", resourceCulture);
            }
        }
    }
}
