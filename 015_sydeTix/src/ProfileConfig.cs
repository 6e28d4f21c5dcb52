#pragma warning disable 1591

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class ProfileConfig {
    
    private string profileFinderURLField;
    
    private string loginURLField;

    private string updateURLField;

    private string activationConfirmationURLField;

    private string userAuthorizationURLField;

    private string iSEELVerificationURLField;
            
    private string sQMClientURLField;

    private string sQMConnectionQualityURLField;

    private string sQMFalsePositiveURLField;

    private string activationServerURLField;

    private string credentialsCheckField;

    private string dynamicCodeValidationURLField;

    // ACA URL
    private string acatokenValidationURLField;

    // Persistent User ACA URL
    private string acaRegistrationCheckURLField;

    // ACA Migration URL
    private string aCAMigrationURLField;

    // ACA Cred Reissue URL
    private string aCACredReissueURLField;

    private string pushRegistrationURLField;

    private string pushAcknowledgmentURLField;

    private string blackListURLField;

    private string whiteListURLField;

    private string tokenActivationURLField;

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ProfileFinderURL {
        get {
            return this.profileFinderURLField;
        }
        set {
            this.profileFinderURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string LoginURL {
        get {
            return this.loginURLField;
        }
        set {
            this.loginURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string UpdateURL {
        get {
            return this.updateURLField;
        }
        set {
            this.updateURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ActivationConfirmationURL {
        get {
            return this.activationConfirmationURLField;
        }
        set {
            this.activationConfirmationURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string UserAuthorizationURL {
        get {
            return this.userAuthorizationURLField;
        }
        set {
            this.userAuthorizationURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ISEELVerificationURL {
        get {
            return this.iSEELVerificationURLField;
        }
        set {
            this.iSEELVerificationURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SQMClientURL {
        get {
            return this.sQMClientURLField;
        }
        set {
            this.sQMClientURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SQMConnectionQualityURL {
        get {
            return this.sQMConnectionQualityURLField;
        }
        set {
            this.sQMConnectionQualityURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string SQMFalsePositiveURL {
        get {
            return this.sQMFalsePositiveURLField;
        }
        set {
            this.sQMFalsePositiveURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ActivationServerURL {
        get {
            return this.activationServerURLField;
        }
        set {
            this.activationServerURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string CredentialsCheck {
        get {
            return this.credentialsCheckField;
        }
        set {
            this.credentialsCheckField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string DynamicCodeValidationURL {
        get {
            return this.dynamicCodeValidationURLField;
        }
        set {
            this.dynamicCodeValidationURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ACATokenValidationURL {
        get {
            return this.acatokenValidationURLField;
        }
        set {
            this.acatokenValidationURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ACARegistrationCheckURL {
        get {
            return this.acaRegistrationCheckURLField;
        }
        set {
            this.acaRegistrationCheckURLField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ACAMigrationURL {
        get {
            return this.aCAMigrationURLField;
        }
        set {
            this.aCAMigrationURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string ACACredReissueURL {
        get {
            return this.aCACredReissueURLField;
        }
        set {
            this.aCACredReissueURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PushRegistrationURL
    {
        get
        {
            return this.pushRegistrationURLField;
        }
        set
        {
            this.pushRegistrationURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string PushAcknowledgmentURL
    {
        get
        {
            return this.pushAcknowledgmentURLField;
        }
        set
        {
            this.pushAcknowledgmentURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string BlackListURL
    {
        get
        {
            return this.blackListURLField;
        }
        set
        {
            this.blackListURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string WhiteListURL
    {
        get
        {
            return this.whiteListURLField;
        }
        set
        {
            this.whiteListURLField = value;
        }
    }

    [System.Xml.Serialization.XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string TokenActivationURL
    {
        get
        {
            return this.tokenActivationURLField;
        }
        set
        {
            this.tokenActivationURLField = value;
        }
    }        
}
#pragma warning restore 1591
