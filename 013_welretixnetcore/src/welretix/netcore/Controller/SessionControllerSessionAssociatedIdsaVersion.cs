/*
 * Maps the four parts of a version number to XML elements named _Major, _Minor, _Build and
 * _Revision, which is the field layout a serialized System.Version carries. The type belongs to
 * the Session namespace, but each element declares the System namespace. Dropping that argument
 * would move the elements into the Session namespace, and every part would then read as 0.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionAssociatedIdsaVersion {
        
        /// <summary>
        /// A System.Version writes -1 for an unset build or revision, so the parts are signed.
        /// </summary>
        private int _BuildField;
        
        private int _MajorField;
        
        private int _MinorField;
        
        private int _RevisionField;
        
        /// <summary>
        /// Elements are written in declaration order, with _Build first. To turn these parts back
        /// into a System.Version, leave out any part that is -1, because its constructors reject
        /// negative components.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/System")]
        public int _Build {
            get {
                return this._BuildField;
            }
            set {
                this._BuildField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/System")]
        public int _Major {
            get {
                return this._MajorField;
            }
            set {
                this._MajorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/System")]
        public int _Minor {
            get {
                return this._MinorField;
            }
            set {
                this._MinorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.datacontract.org/2004/07/System")]
        public int _Revision {
            get {
                return this._RevisionField;
            }
            set {
                this._RevisionField = value;
            }
        }
    }
}
