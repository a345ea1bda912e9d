/*
 * Describes a detected operating system as XML: bitness, a server flag, a release id and a numeric
 * version. Each is an element in the Models namespace under a Session-namespace type. The server
 * flag here is named IsWindowsServer, while SessionControllerSessionOperatingSystem uses IsServer,
 * so XML for one does not fill the other's flag.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionDetectedOperatingSystem {
        
        private bool is64BitField;
        
        private bool isWindowsServerField;
        
        private string releaseIdField;
        
        private decimal versionField;
        
        /// <summary>
        /// Accepts only "true", "false", "1" or "0"; an absent element reads as false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool Is64Bit {
            get {
                return this.is64BitField;
            }
            set {
                this.is64BitField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool IsWindowsServer {
            get {
                return this.isWindowsServerField;
            }
            set {
                this.isWindowsServerField = value;
            }
        }
        
        /// <summary>
        /// Nillable: a null id is written as xsi:nil and read back as null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=true)]
        public string ReleaseId {
            get {
                return this.releaseIdField;
            }
            set {
                this.releaseIdField = value;
            }
        }
        
        /// <summary>
        /// Parsed as a decimal: "10.0" reads as 10.0, but a dotted value like "10.0.1" fails the
        /// Deserialize call, and a missing element leaves 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public decimal Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }
}
