using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", ElementName="activationConfirmation", IsNullable=false)]
public partial class ActivationConfirmationRecord {
    
    private string commentsField;
    
    private string companyIdField;
    
    private string guidField;
    
    private string pinField;
    
    private string profileIdField;
    
    private string profileVersionField;
    
    private string statusField;
    
    private ActivationConfirmationBundleRequest bundleRequestField;
    
    private ActivationConfirmationPrincipal principalField;
    
    public ActivationConfirmationRecord() {
        this.principal = new ActivationConfirmationPrincipal();
        this.bundleRequest = new ActivationConfirmationBundleRequest();
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string comments {
        get {
            return this.commentsField;
        }
        set {
            this.commentsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string companyId {
        get {
            return this.companyIdField;
        }
        set {
            this.companyIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string guid {
        get {
            return this.guidField;
        }
        set {
            this.guidField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string pin {
        get {
            return this.pinField;
        }
        set {
            this.pinField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string profileId {
        get {
            return this.profileIdField;
        }
        set {
            this.profileIdField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string profileVersion {
        get {
            return this.profileVersionField;
        }
        set {
            this.profileVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string status {
        get {
            return this.statusField;
        }
        set {
            this.statusField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("bundleRequest", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ActivationConfirmationBundleRequest bundleRequest {
        get {
            return this.bundleRequestField;
        }
        set {
            this.bundleRequestField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("principal", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ActivationConfirmationPrincipal principal {
        get {
            return this.principalField;
        }
        set {
            this.principalField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ActivationConfirmationBundleRequest {
    
    private string bundleClassField;
    
    private string nameField;
    
    private string platformField;
    
    private string versionField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string bundleClass {
        get {
            return this.bundleClassField;
        }
        set {
            this.bundleClassField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string platform {
        get {
            return this.platformField;
        }
        set {
            this.platformField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ActivationConfirmationPrincipal {
    
    private string emailField;
    
    private ActivationConfirmationPrincipalUser userField;
    
    internal ActivationConfirmationPrincipal() {
        this.user = new ActivationConfirmationPrincipalUser();
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string email {
        get {
            return this.emailField;
        }
        set {
            this.emailField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("user", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public ActivationConfirmationPrincipalUser user {
        get {
            return this.userField;
        }
        set {
            this.userField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class ActivationConfirmationPrincipalUser {
    
    private string naiField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string nai {
        get {
            return this.naiField;
        }
        set {
            this.naiField = value;
        }
    }
}
