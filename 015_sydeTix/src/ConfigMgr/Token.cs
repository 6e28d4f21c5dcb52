#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Token {
       
        private Cache cacheField;

        private Display displayField;
        
        private string defaultValueField;
        
        private string tokenProviderField;
        
        private string minLengthField;

        private string maxLengthField;

        private TokenDataType dataTypeField;

        private TokenType typeField;

        public Token() {
            this.dataTypeField = TokenDataType.Alphanumeric;
        }
        
        public Cache Cache {
            get {
                return this.cacheField;
            }
            set {
                this.cacheField = value;
            }
        }
        
        public Display Display {
            get {
                return this.displayField;
            }
            set {
                this.displayField = value;
            }
        }
        
        public string DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string TokenProvider {
            get {
                return this.tokenProviderField;
            }
            set {
                this.tokenProviderField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string MinLength {
            get {
                return this.minLengthField;
            }
            set {
                this.minLengthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified, DataType = "integer")]
        public string MaxLength {
            get {
                return this.maxLengthField;
            }
            set {
                this.maxLengthField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.ComponentModel.DefaultValueAttribute(TokenDataType.Alphanumeric)]
        public TokenDataType DataType {
            get {
                return this.dataTypeField;
            }
            set {
                this.dataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TokenType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}

#pragma warning restore 1591
