/*
 * Describes, for XmlSerializer, a tree of inventory nodes in the DSAServiceCore.Models data
 * contract namespace, plus one session-update wrapper from another namespace. The tree has a fixed
 * depth: RootNode holds an array of level-one nodes, each level's Children array holds the next
 * level's class, and the fifth level ends with a Children typed as plain object. Every level
 * declares the same nine members, but their CLR types change from level to level (object or
 * string), so code that copies values between depths must convert them. Reading starts from a
 * RootNode element.
 */
namespace welreTix.netcore.Controller {
    using System.Xml.Serialization;

    /// <summary>
    /// Top of the tree and the only class here with XmlRoot, so a serializer built for it reads and
    /// writes a RootNode element in the data contract namespace. Category, Name, ResourceKey and
    /// Value are all typed object at this level, unlike the deeper levels where several of them are
    /// strings.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models", IsNullable=false)]
    public class RootNode {
        
        private object categoryField;
        
        /// <summary>
        /// Typed to the level-one class; because each level points to its own distinct class, the
        /// depth of SystemInventoryNode elements that map to typed nodes is limited by this chain.
        /// </summary>
        private RootNodeSystemInventoryNode[] childrenField;
        
        private bool excludeFromReportField;
        
        private bool isValueVariableField;
        
        private object nameField;
        
        private bool nameOnlyField;
        
        private bool nodeExternallyAddedField;
        
        private object resourceKeyField;
        
        private object valueField;
        
        /// <summary>
        /// IsNullable=true makes a null Category be written as an element with xsi:nil="true"
        /// instead of being left out. Because the property is typed object, content read here is
        /// not necessarily a string. Members are declared in alphabetical order, and XmlSerializer
        /// writes elements in declaration order, so keep new members in that order to keep the
        /// output order unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <summary>
        /// Serialized as a Children element that wraps one SystemInventoryNode element per entry,
        /// and IsNullable=false keeps entries from being written as nil. When no Children element
        /// is read, the array stays null, so check for null before iterating.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("SystemInventoryNode", IsNullable=false)]
        public RootNodeSystemInventoryNode[] Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
        
        /// <summary>
        /// Booleans carry no IsNullable setting: XmlSerializer always writes them, and when the
        /// element is missing on read the field keeps its default of false.
        /// </summary>
        public bool ExcludeFromReport {
            get {
                return this.excludeFromReportField;
            }
            set {
                this.excludeFromReportField = value;
            }
        }
        
        public bool IsValueVariable {
            get {
                return this.isValueVariableField;
            }
            set {
                this.isValueVariableField = value;
            }
        }
        
        /// <summary>
        /// Like Category, a null Name is written as nil rather than omitted, and read content is
        /// held as object.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool NameOnly {
            get {
                return this.nameOnlyField;
            }
            set {
                this.nameOnlyField = value;
            }
        }
        
        public bool NodeExternallyAdded {
            get {
                return this.nodeExternallyAddedField;
            }
            set {
                this.nodeExternallyAddedField = value;
            }
        }

        /// <summary>
        /// Null ResourceKey and Value are also written as nil at the root level.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object ResourceKey {
            get {
                return this.resourceKeyField;
            }
            set {
                this.resourceKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// First level under RootNode, read from each SystemInventoryNode element inside the root's
    /// Children. Category, Name and ResourceKey are strings here, while Value stays typed object.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class RootNodeSystemInventoryNode {
        
        private string categoryField;
        
        private RootNodeSystemInventoryNodeSystemInventoryNode[] childrenField;
        
        private bool excludeFromReportField;
        
        private bool isValueVariableField;
        
        private string nameField;
        
        private bool nameOnlyField;
        
        private bool nodeExternallyAddedField;
        
        private string resourceKeyField;
        
        private object valueField;
        
        /// <summary>
        /// Category has no IsNullable setting, so a null string is left out of the output instead
        /// of being written as nil.
        /// </summary>
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <summary>
        /// Entries map to the level-two class under the same SystemInventoryNode element name, so
        /// nesting in the XML mirrors nesting of the classes.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("SystemInventoryNode", IsNullable=false)]
        public RootNodeSystemInventoryNodeSystemInventoryNode[] Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
        
        public bool ExcludeFromReport {
            get {
                return this.excludeFromReportField;
            }
            set {
                this.excludeFromReportField = value;
            }
        }
        
        public bool IsValueVariable {
            get {
                return this.isValueVariableField;
            }
            set {
                this.isValueVariableField = value;
            }
        }
        
        /// <summary>
        /// A null Name is omitted on write, as with Category.
        /// </summary>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool NameOnly {
            get {
                return this.nameOnlyField;
            }
            set {
                this.nameOnlyField = value;
            }
        }
        
        public bool NodeExternallyAdded {
            get {
                return this.nodeExternallyAddedField;
            }
            set {
                this.nodeExternallyAddedField = value;
            }
        }
        
        /// <summary>
        /// Unlike Category and Name, a null ResourceKey is written as an xsi:nil element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ResourceKey {
            get {
                return this.resourceKeyField;
            }
            set {
                this.resourceKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Level two of the tree. ResourceKey goes back to object at this depth, while the levels above
    /// and below it use string, so a value copied across levels needs conversion.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class RootNodeSystemInventoryNodeSystemInventoryNode {
        
        private string categoryField;
        
        /// <summary>
        /// Points to the level-three class, continuing the fixed chain of node types.
        /// </summary>
        private RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode[] childrenField;
        
        private bool excludeFromReportField;
        
        private bool isValueVariableField;
        
        private string nameField;
        
        private bool nameOnlyField;
        
        private bool nodeExternallyAddedField;
        
        /// <summary>
        /// Typed object, unlike the string ResourceKey one level up.
        /// </summary>
        private object resourceKeyField;
        
        private object valueField;
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SystemInventoryNode", IsNullable=false)]
        public RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode[] Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
        
        public bool ExcludeFromReport {
            get {
                return this.excludeFromReportField;
            }
            set {
                this.excludeFromReportField = value;
            }
        }
        
        public bool IsValueVariable {
            get {
                return this.isValueVariableField;
            }
            set {
                this.isValueVariableField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool NameOnly {
            get {
                return this.nameOnlyField;
            }
            set {
                this.nameOnlyField = value;
            }
        }
        
        public bool NodeExternallyAdded {
            get {
                return this.nodeExternallyAddedField;
            }
            set {
                this.nodeExternallyAddedField = value;
            }
        }
        
        /// <summary>
        /// Null ResourceKey and Value are written as nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object ResourceKey {
            get {
                return this.resourceKeyField;
            }
            set {
                this.resourceKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public object Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Level three of the tree. Every text member is a string here, Value included, so element
    /// content at this depth is read as text rather than held as object.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode {
        
        private string categoryField;
        
        /// <summary>
        /// Points to the fourth and last node class.
        /// </summary>
        private RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode[] childrenField;
        
        private bool excludeFromReportField;
        
        private bool isValueVariableField;
        
        private string nameField;
        
        private bool nameOnlyField;
        
        private bool nodeExternallyAddedField;
        
        private string resourceKeyField;
        
        private string valueField;
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        /// <summary>
        /// Children at this depth map to the leaf class, whose own Children is no longer an array.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("SystemInventoryNode", IsNullable=false)]
        public RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode[] Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
        
        public bool ExcludeFromReport {
            get {
                return this.excludeFromReportField;
            }
            set {
                this.excludeFromReportField = value;
            }
        }
        
        public bool IsValueVariable {
            get {
                return this.isValueVariableField;
            }
            set {
                this.isValueVariableField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool NameOnly {
            get {
                return this.nameOnlyField;
            }
            set {
                this.nameOnlyField = value;
            }
        }
        
        public bool NodeExternallyAdded {
            get {
                return this.nodeExternallyAddedField;
            }
            set {
                this.nodeExternallyAddedField = value;
            }
        }
        
        /// <summary>
        /// Null ResourceKey is written as nil at this level.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ResourceKey {
            get {
                return this.resourceKeyField;
            }
            set {
                this.resourceKeyField = value;
            }
        }
        
        /// <summary>
        /// Value is a string with nil support, the first level where Value is typed as text.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Deepest node class. Children is a plain object with no array attributes, so nested
    /// SystemInventoryNode elements below this depth are not mapped to node classes and any
    /// Children content lands in this single object.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public class RootNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNodeSystemInventoryNode {
        
        private string categoryField;
        
        /// <summary>
        /// Plain object instead of a typed array, which ends the typed tree here.
        /// </summary>
        private object childrenField;
        
        private bool excludeFromReportField;
        
        private bool isValueVariableField;
        
        private string nameField;
        
        private bool nameOnlyField;
        
        private bool nodeExternallyAddedField;
        
        private string resourceKeyField;
        
        private string valueField;
        
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        public object Children {
            get {
                return this.childrenField;
            }
            set {
                this.childrenField = value;
            }
        }
        
        public bool ExcludeFromReport {
            get {
                return this.excludeFromReportField;
            }
            set {
                this.excludeFromReportField = value;
            }
        }
        
        public bool IsValueVariable {
            get {
                return this.isValueVariableField;
            }
            set {
                this.isValueVariableField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool NameOnly {
            get {
                return this.nameOnlyField;
            }
            set {
                this.nameOnlyField = value;
            }
        }
        
        public bool NodeExternallyAdded {
            get {
                return this.nodeExternallyAddedField;
            }
            set {
                this.nodeExternallyAddedField = value;
            }
        }
        
        /// <summary>
        /// ResourceKey and Value lack IsNullable at this level, so a null value is left out on
        /// write rather than emitted as nil as in the levels above.
        /// </summary>
        public string ResourceKey {
            get {
                return this.resourceKeyField;
            }
            set {
                this.resourceKeyField = value;
            }
        }
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    /// <summary>
    /// Wrapper in the DSAServiceCore.Controllers.Session namespace holding one member. It carries
    /// no XmlRoot attribute, unlike RootNode.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Controllers.Session")]
    public class SessionControllerSessionUpdates {
        
        private list listField;
        
        /// <summary>
        /// The element's namespace differs from the class's own namespace; XmlSerializer matches by
        /// name and namespace, so a list element in any other namespace is not bound on read.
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
