#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Cache {
        
        private AllowEditCache allowEditCacheField;
        
        private bool allowEditCacheFieldSpecified;

        private CacheType typeField;

        private string intervalField;
        
        public AllowEditCache AllowEditCache {
            get {
                return this.allowEditCacheField;
            }
            set {
                this.allowEditCacheField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowEditCacheSpecified {
            get {
                return this.allowEditCacheFieldSpecified;
            }
            set {
                this.allowEditCacheFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CacheType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Interval {
            get {
                return this.intervalField;
            }
            set {
                this.intervalField = value;
            }
        }
    }
}

#pragma warning restore 1591
