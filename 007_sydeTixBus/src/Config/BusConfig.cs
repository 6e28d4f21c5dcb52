using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace sydeTix.Bus.Config
{
    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class BusConfig
    {
        private BusConfigLoad[] loadField;
        private BusConfigSecurity securityField;

        [XmlElement("Load", Form = XmlSchemaForm.Unqualified)]
        public BusConfigLoad[] Load
        {
            get { return loadField; }
            set { loadField = value; }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public BusConfigSecurity Security
        {
            get { return securityField; }
            set { securityField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    public class BusConfigLoad
    {
        private string pluginField;

        [XmlAttribute]
        public string Plugin
        {
            get { return pluginField; }
            set { pluginField = value; }
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [XmlType(AnonymousType = true)]
    public class BusConfigSecurity
    {
        private BusConfigSecurityUnsignedPluginAction unsignedPluginActionField;
        private bool unsignedPluginActionFieldSpecified;

        [XmlAttribute]
        public BusConfigSecurityUnsignedPluginAction UnsignedPluginAction
        {
            get { return unsignedPluginActionField; }
            set { unsignedPluginActionField = value; }
        }

        [XmlIgnore]
        public bool UnsignedPluginActionSpecified
        {
            get { return unsignedPluginActionFieldSpecified; }
            set { unsignedPluginActionFieldSpecified = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class Plugin
    {
        private PluginCommand[] commandField;
        private PluginService[] serviceField;
        private string[] installField;
        private string[] uninstallField;
        private string idField;
        private string nameField;
        private string versionField;
        private string providerNameField;
        private string providerUrlField;

        [XmlElement("Command", Form = XmlSchemaForm.Unqualified)]
        public PluginCommand[] Command
        {
            get { return commandField; }
            set { commandField = value; }
        }

        [XmlElement("Service", Form = XmlSchemaForm.Unqualified)]
        public PluginService[] Service
        {
            get { return serviceField; }
            set { serviceField = value; }
        }

        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        [XmlArrayItem("RunCLI", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] Install
        {
            get { return installField; }
            set { installField = value; }
        }

        [XmlArrayItem("RunCLI", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArray(Form = XmlSchemaForm.Unqualified)]
        public string[] Uninstall
        {
            get { return uninstallField; }
            set { uninstallField = value; }
        }

        [XmlAttribute]
        public string Id
        {
            get { return idField; }
            set { idField = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlAttribute]
        public string Version
        {
            get { return versionField; }
            set { versionField = value; }
        }

        [XmlAttribute]
        public string ProviderName
        {
            get { return providerNameField; }
            set { providerNameField = value; }
        }

        [XmlAttribute(DataType = "anyURI")]
        public string ProviderUrl
        {
            get { return providerUrlField; }
            set { providerUrlField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class PluginCommand
    {
        private string[] runCLIField;
        private PluginCommandRunDLL[] runDLLField;
        private string nameField;
        private PluginCommandContext contextField;

        public PluginCommand()
        {
            contextField = PluginCommandContext.User;
        }

        [XmlElement("RunCLI", Form = XmlSchemaForm.Unqualified)]
        public string[] RunCLI
        {
            get { return runCLIField; }
            set { runCLIField = value; }
        }

        [XmlElement("RunDLL", Form = XmlSchemaForm.Unqualified)]
        public PluginCommandRunDLL[] RunDLL
        {
            get { return runDLLField; }
            set { runDLLField = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlAttribute]
        [DefaultValue(PluginCommandContext.User)]
        public PluginCommandContext Context
        {
            get { return contextField; }
            set { contextField = value; }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DesignerCategory("code")]
    public class PluginCommandRunDLL
    {
        private string fileField;
        private string classField;

        [XmlAttribute]
        public string File
        {
            get { return fileField; }
            set { fileField = value; }
        }

        [XmlAttribute]
        public string Class
        {
            get { return classField; }
            set { classField = value; }
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough]
    public class PluginService
    {
        private string[] runCLIField;
        private PluginServiceRunDLL[] runDLLField;
        private string nameField;
        private PluginCommandContext contextField;
        private int priorityField;

        public PluginService()
        {
            contextField = PluginCommandContext.User;
            priorityField = 0;
        }

        [XmlElement("RunCLI", Form = XmlSchemaForm.Unqualified)]
        public string[] RunCLI
        {
            get { return runCLIField; }
            set { runCLIField = value; }
        }

        [XmlElement("RunDLL", Form = XmlSchemaForm.Unqualified)]
        public PluginServiceRunDLL[] RunDLL
        {
            get { return runDLLField; }
            set { runDLLField = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [DefaultValue(PluginCommandContext.User)]
        [XmlAttribute]
        public PluginCommandContext Context
        {
            get { return contextField; }
            set { contextField = value; }
        }

        [DefaultValue(0)]
        [XmlAttribute]
        public int Priority
        {
            get { return priorityField; }
            set { priorityField = value; }
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public class PluginServiceRunDLL
    {
        private string fileField;
        private string classField;

        [XmlAttribute]
        public string File
        {
            get { return fileField; }
            set { fileField = value; }
        }

        [XmlAttribute]
        public string Class
        {
            get { return classField; }
            set { classField = value; }
        }
    }
}
