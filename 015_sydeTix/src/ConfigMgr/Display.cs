#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Display {
        
        private Show showField;

        private AllowModify allowModifyField;
        
        private bool allowModifyFieldSpecified;
        
        private DisplayText displayTextField;

        private EnableSave enableSaveField;
        
        private bool enableSaveFieldSpecified;

        public Show Show {
            get {
                return this.showField;
            }
            set {
                this.showField = value;
            }
        }
        
        public AllowModify AllowModify {
            get {
                return this.allowModifyField;
            }
            set {
                this.allowModifyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowModifySpecified {
            get {
                return this.allowModifyFieldSpecified;
            }
            set {
                this.allowModifyFieldSpecified = value;
            }
        }
        
        public DisplayText DisplayText {
            get {
                return this.displayTextField;
            }
            set {
                this.displayTextField = value;
            }
        }
        
        public EnableSave EnableSave {
            get {
                return this.enableSaveField;
            }
            set {
                this.enableSaveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableSaveSpecified {
            get {
                return this.enableSaveFieldSpecified;
            }
            set {
                this.enableSaveFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591
