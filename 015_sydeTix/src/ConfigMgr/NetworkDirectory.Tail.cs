namespace sydeTix.ConfigMgr {
    using System.Xml.Serialization;
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PEAPTLSAuthModeUserCredentialSource {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UserCertificate")]
        public CertificateType Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PEAPTLSAuthModeUserOuterTunnel {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UserSpecified", typeof(object))]
        [System.Xml.Serialization.XmlElementAttribute("DefinedCredentialSource", typeof(CertificateCredentialSourceType))]
        [System.Xml.Serialization.XmlElementAttribute("Predefined", typeof(PEAPTLSAuthModeUserOuterTunnelPredefined))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class PEAPTLSAuthModeUserOuterTunnelPredefined {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PEAPTLSAuthModeUserOuterTunnelPredefinedValue Value;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class TLS {
        
        /// <remarks/>
        public TLSAuthMode AuthMode;
        
        /// <remarks/>
        public ServerCertificate ServerCertificate;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthMode {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Machine", typeof(TLSAuthModeMachine))]
        [System.Xml.Serialization.XmlElementAttribute("User", typeof(TLSAuthModeUser))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeMachine {
        
        /// <remarks/>
        public TLSAuthModeMachineCredentialSource CredentialSource;
        
        /// <remarks/>
        public TLSAuthModeMachineOuterTunnel OuterTunnel;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeMachineCredentialSource {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MachineCertificate")]
        public CertificateType Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeMachineOuterTunnel {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DefinedCredentialSource", typeof(CertificateCredentialSourceType))]
        [System.Xml.Serialization.XmlElementAttribute("Predefined", typeof(TLSAuthModeMachineOuterTunnelPredefined))]
        [System.Xml.Serialization.XmlElementAttribute("UserSpecified", typeof(object))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeMachineOuterTunnelPredefined {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TLSAuthModeMachineOuterTunnelPredefinedValue Value;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeUser {
        
        /// <remarks/>
        public TLSAuthModeUserCredentialSource CredentialSource;
        
        /// <remarks/>
        public TLSAuthModeUserOuterTunnel OuterTunnel;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeUserCredentialSource {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UserCertificate")]
        public CertificateType Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeUserOuterTunnel {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DefinedCredentialSource", typeof(CertificateCredentialSourceType))]
        [System.Xml.Serialization.XmlElementAttribute("Predefined", typeof(TLSAuthModeUserOuterTunnelPredefined))]
        [System.Xml.Serialization.XmlElementAttribute("UserSpecified", typeof(object))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class TLSAuthModeUserOuterTunnelPredefined {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public TLSAuthModeUserOuterTunnelPredefinedValue Value;
    }
}
