using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", ElementName="TokenActivationData", IsNullable=false)]
public partial class TokenActivationResponse {
    
    private string encryptedActivationDataField;
    
    private string decryptKeyField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string EncryptedActivationData {
        get {
            return this.encryptedActivationDataField;
        }
        set {
            this.encryptedActivationDataField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DecryptKey {
        get {
            return this.decryptKeyField;
        }
        set {
            this.decryptKeyField = value;
        }
    }
}
