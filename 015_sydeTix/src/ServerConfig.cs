#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class ServerConfig {
    
    private string profileServerField;

    private string dataCollectorServerField;

    private string activationServerField;

    private string pushRegistrationServerField;

    private string hotspotFinderDefaultHostNameField;

    private string rtnDnsHostNameField;

    private string rtnKeyExchangeURLField;

    private string rtnCdbUploadURLField;

    private string defaultProfileIDField;

    private string defaultCompanyIDField;

    private string privacyPolicyURL;
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ProfileServer {
        get {
            return this.profileServerField;
        }
        set {
            this.profileServerField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DataCollectorServer {
        get {
            return this.dataCollectorServerField;
        }
        set {
            this.dataCollectorServerField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ActivationServer {
        get {
            return this.activationServerField;
        }
        set {
            this.activationServerField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PushRegistrationServer
    {
        get {
                return this.pushRegistrationServerField;
        }
        set {
            this.pushRegistrationServerField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string HotspotFinderDefaultHostName {
        get {
            return this.hotspotFinderDefaultHostNameField;
        }
        set {
            this.hotspotFinderDefaultHostNameField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RtnDnsHostName
    {
        get
        {
            return this.rtnDnsHostNameField;
        }
        set
        {
            this.rtnDnsHostNameField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RtnKeyExchangeURL {
        get {
            return this.rtnKeyExchangeURLField;
        }
        set {
            this.rtnKeyExchangeURLField = value;
        }
    }

	[System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string RtnCdbUploadURL {
        get {
            return this.rtnCdbUploadURLField;
        }
        set {
            this.rtnCdbUploadURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DefaultProfileID {
        get {
            return this.defaultProfileIDField;
        }
        set {
            this.defaultProfileIDField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DefaultCompanyID {
        get {
            return this.defaultCompanyIDField;
        }
        set {
            this.defaultCompanyIDField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PrivacyPolicyURL
    {
        get {
            return this.privacyPolicyURL;
        }
        set {
            this.privacyPolicyURL = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class NewDataSet {
    
    private ServerConfig[] itemsField;
    
    [System.Xml.Serialization.XmlElementAttribute("ServerConfig")]
    public ServerConfig[] Items {
        get {
            return this.itemsField;
        }
        set {
            this.itemsField = value;
        }
    }
}
#pragma warning restore 1591
