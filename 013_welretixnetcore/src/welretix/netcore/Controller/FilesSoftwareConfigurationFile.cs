/*
 * Describes one file entry as XML: a hash, a URL, a size and the operating systems it applies to.
 * The type is anonymous and sits in the Models namespace. Each property is read and written as a
 * child element of that namespace named exactly after it, so renaming a property changes the XML
 * it matches.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;


    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class FilesSoftwareConfigurationFile {
        
        private string hashField;
        
        private FilesSoftwareConfigurationFileOperatingSystems operatingSystemsField;
        
        private uint sizeField;
        
        private string urlField;
        
        public string Hash {
            get {
                return this.hashField;
            }
            set {
                this.hashField = value;
            }
        }
        
        public FilesSoftwareConfigurationFileOperatingSystems OperatingSystems {
            get {
                return this.operatingSystemsField;
            }
            set {
                this.operatingSystemsField = value;
            }
        }
        
        /// <summary>
        /// Parsed as an unsigned int. A missing element leaves 0, while text such as "-1" or
        /// "4294967296" makes the whole Deserialize call fail.
        /// </summary>
        public uint Size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
}
