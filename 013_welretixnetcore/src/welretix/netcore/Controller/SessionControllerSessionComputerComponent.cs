/*
 * Describes one computer component record, together with the Attributes wrapper that carries its
 * attribute list. The component class belongs to the Session namespace but sets the Models
 * namespace on each element. Attributes is itself a Models type with a root element of its own, so
 * it can also be read or written as a standalone document.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionComputerComponent {
        
        private Attributes attributesField;
        
        private string nameField;
        
        private bool showGraphicsOemCustomizedMessageField;
        
        private uint updateIdField;
        
        private string updateStatusField;
        
        /// <summary>
        /// A missing element leaves this null, so readers must check it before reaching the list
        /// inside.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public Attributes Attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public bool ShowGraphicsOemCustomizedMessage {
            get {
                return this.showGraphicsOemCustomizedMessageField;
            }
            set {
                this.showGraphicsOemCustomizedMessageField = value;
            }
        }
        
        /// <summary>
        /// Unsigned: "-1" or a value above 4294967295 fails deserialization rather than reading as
        /// 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public uint UpdateId {
            get {
                return this.updateIdField;
            }
            set {
                this.updateIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
        public string UpdateStatus {
            get {
                return this.updateStatusField;
            }
            set {
                this.updateStatusField = value;
            }
        }
    }

    /// <summary>
    /// XmlRoot lets XmlSerializer read or write an Attributes element as a whole document in the
    /// Models namespace, not only as a child nested inside a component.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=false)]
    public class Attributes {
        
        private list listField;
        
        /// <summary>
        /// The child element is named list and placed in the collections namespace, not Models.
        /// Changing either the property name or this namespace stops incoming list elements from
        /// matching, which leaves the property null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/System.Collections.ObjectModel")]
        public list list {
            get {
                return this.listField;
            }
            set {
                this.listField = value;
            }
        }
    }
}
