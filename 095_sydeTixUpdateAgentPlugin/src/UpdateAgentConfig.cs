using System;
using System.Xml.Serialization;
using System.Xml;


namespace sydeTix.UpdateAgent.Plugin
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class UpdateAgentConfig
    {
        
        private string profileIDField;

        private UpdateAgentConfigProxy[] proxyField;

        /// <remarks/>
        public string ProfileID
        {
            get
            {
                return this.profileIDField;
            }
            set
            {
                this.profileIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Proxy")]
        public UpdateAgentConfigProxy[] Proxy
        {
            get
            {
                return this.proxyField;
            }
            set
            {
                this.proxyField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class UpdateAgentConfigProxy
    {
        
        private UpdateAgentConfigProxyCredentialSource credentialSourceField;

        private string maxCredentialPromptField;
        
        /// <remarks/>
        public UpdateAgentConfigProxyCredentialSource CredentialSource
        {
            get
            {
                return this.credentialSourceField;
            }
            set
            {
                this.credentialSourceField = value;
            }
        }
        
        /// <remarks/>
        public string MaxCredentialPrompt
        {
            get
            {
                return this.maxCredentialPromptField;
            }
            set
            {
                this.maxCredentialPromptField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class UpdateAgentConfigProxyCredentialSource
    {

        private object itemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AccountName", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("UseWindowsCredential", typeof(bool))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }
}
