namespace sydeTix.ConfigMgr
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class NetworkDirectory {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("AuthProcedure", IsNullable=false)]
        public NetworkDirectoryAuthProcedure[] AuthProcedureList;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WifiEntryPoint")]
        public WifiEntryPoint[] WifiEntryPoint;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string delimiter;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NetworkDirectoryAuthProcedure {
        
        /// <remarks/>
        public NetworkDirectoryAuthProcedureProtocol Protocol;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class NetworkDirectoryAuthProcedureProtocol {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FAST-MSCHAPV2", typeof(FASTMSCHAPV2))]
        [System.Xml.Serialization.XmlElementAttribute("PEAP-GTC", typeof(PEAPGTC))]
        [System.Xml.Serialization.XmlElementAttribute("PEAP-MSCHAPV2", typeof(PEAPMSCHAPV2))]
        [System.Xml.Serialization.XmlElementAttribute("PEAP-TLS", typeof(PEAPTLS))]
        [System.Xml.Serialization.XmlElementAttribute("TLS", typeof(TLS))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("FAST-MSCHAPV2", Namespace="", IsNullable=false)]
    public class FASTMSCHAPV2 {
        
        /// <remarks/>
        public FASTMSCHAPV2AuthMode AuthMode;
        
        /// <remarks/>
        public ServerCertificate ServerCertificate;
        
        /// <remarks/>
        public bool FastReconnect;
        
        /// <remarks/>
        public UsePACType UsePAC;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthMode {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Machine", typeof(FASTMSCHAPV2AuthModeMachine))]
        [System.Xml.Serialization.XmlElementAttribute("User", typeof(FASTMSCHAPV2AuthModeUser))]
        public object Item;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FASTMSCHAPV2AuthModeMachine {
        
        /// <remarks/>
        public FASTMSCHAPV2AuthModeMachineCredentialSource CredentialSource;
        
        /// <remarks/>
        public FASTMSCHAPV2AuthModeMachineOuterTunnel OuterTunnel;
    }
}
