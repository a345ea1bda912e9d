/*
 * Describes an operating system record as XML elements in the Models namespace under a
 * Session-namespace type. It shares the bitness, release id and version elements with
 * SessionControllerSessionDetectedOperatingSystem. It also adds a name and a string id, and it
 * uses IsServer instead of IsWindowsServer, so XML written for one does not fill the other's
 * server flag.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionOperatingSystem {
        
        private string intelIdField;
        
        private bool is64BitField;
        
        private bool isServerField;
        
        private string nameField;
        
        private string releaseIdField;
        
        private decimal versionField;
        
        /// <summary>
        /// Kept as a string, so any text is accepted without parsing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string IntelId {
            get {
                return this.intelIdField;
            }
            set {
                this.intelIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool Is64Bit {
            get {
                return this.is64BitField;
            }
            set {
                this.is64BitField = value;
            }
        }
        
        /// <summary>
        /// An absent element reads as false, the same as an explicit false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool IsServer {
            get {
                return this.isServerField;
            }
            set {
                this.isServerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <summary>
        /// Nillable, so a null value round-trips as xsi:nil; an absent element also leaves null.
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
        /// Must be decimal text: "10.0" parses, while "10.0.1" fails the whole read, and a missing
        /// element leaves 0.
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
