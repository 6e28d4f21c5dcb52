#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class DisplayText {
        
        private string resourceIDField;

        private string resourceFileField;
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceID {
            get {
                return this.resourceIDField;
            }
            set {
                this.resourceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResourceFile {
            get {
                return this.resourceFileField;
            }
            set {
                this.resourceFileField = value;
            }
        }            

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}

#pragma warning restore 1591
