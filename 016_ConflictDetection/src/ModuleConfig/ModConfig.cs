#pragma warning disable 1591

namespace ModuleConfig {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Actions {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("action.def")]
        public actiondef[] actiondef;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Variables {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("bool.def", typeof(booldef))]
        [System.Xml.Serialization.XmlElementAttribute("int.def", typeof(intdef))]
        public object[] Items;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Conflict {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictIsApplicable IsApplicable;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictInitialize Initialize;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictResolveConflict ResolveConflict;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictRestoreState RestoreState;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="ID")]
        public string id;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictIsApplicable : BoolUnaryOperatorType {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictInitialize {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("action.ref", typeof(actionref), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugAssert", typeof(DebugAssert), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugMessage", typeof(DebugMessage), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("InformUser", typeof(InformUser), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ManageMedia", typeof(ManageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("PauseService", typeof(PauseService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("RemoveRegistry", typeof(RemoveRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetwork", typeof(ReprobeNetwork), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetworks", typeof(ReprobeNetworks), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ResumeService", typeof(ResumeService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("SetRegistry", typeof(SetRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Sleep", typeof(Sleep), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartProcess", typeof(StartProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartService", typeof(StartService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopProcess", typeof(StopProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopService", typeof(StopService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("UnmanageMedia", typeof(UnmanageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("While", typeof(While), IsNullable=false)]
        public Action[] Actions;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictResolveConflict {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("OnConditionRef", typeof(OnConditionRef), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnCondition", typeof(OnCondition), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnExitingUI", typeof(OnExitingUI), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnInternetDisconnected", typeof(OnInternetDisconnected), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnInternetPreconnect", typeof(OnInternetPreconnect), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnLaunchingUI", typeof(OnLaunchingUI), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnPollInterval", typeof(OnPollInterval), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnServiceStart", typeof(OnServiceStart), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnServiceStop", typeof(OnServiceStop), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnUserRequest", typeof(OnUserRequest), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnWakeup", typeof(OnWakeup), IsNullable=false)]
        public object[] Triggers;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictResolveConflictCondition Condition;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("action.ref", typeof(actionref), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugAssert", typeof(DebugAssert), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugMessage", typeof(DebugMessage), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("InformUser", typeof(InformUser), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ManageMedia", typeof(ManageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("PauseService", typeof(PauseService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("RemoveRegistry", typeof(RemoveRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetwork", typeof(ReprobeNetwork), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetworks", typeof(ReprobeNetworks), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ResumeService", typeof(ResumeService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("SetRegistry", typeof(SetRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Sleep", typeof(Sleep), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartProcess", typeof(StartProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartService", typeof(StartService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopProcess", typeof(StopProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopService", typeof(StopService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("UnmanageMedia", typeof(UnmanageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("While", typeof(While), IsNullable=false)]
        public Action[] Actions;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictResolveConflictCondition : BoolUnaryOperatorType {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictRestoreState {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("OnCondition", typeof(OnCondition), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnWakeup", typeof(OnWakeup), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnConditionRef", typeof(OnConditionRef), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnExitingUI", typeof(OnExitingUI), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnInternetDisconnected", typeof(OnInternetDisconnected), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnInternetPreconnect", typeof(OnInternetPreconnect), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnLaunchingUI", typeof(OnLaunchingUI), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnPollInterval", typeof(OnPollInterval), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnServiceStart", typeof(OnServiceStart), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnServiceStop", typeof(OnServiceStop), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("OnUserRequest", typeof(OnUserRequest), IsNullable=false)]
        public object[] Triggers;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("action.ref", typeof(actionref), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugAssert", typeof(DebugAssert), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DebugMessage", typeof(DebugMessage), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("InformUser", typeof(InformUser), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ManageMedia", typeof(ManageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("PauseService", typeof(PauseService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("RemoveRegistry", typeof(RemoveRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetwork", typeof(ReprobeNetwork), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ReprobeNetworks", typeof(ReprobeNetworks), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ResumeService", typeof(ResumeService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("SetRegistry", typeof(SetRegistry), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Sleep", typeof(Sleep), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartProcess", typeof(StartProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StartService", typeof(StartService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopProcess", typeof(StopProcess), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("StopService", typeof(StopService), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("UnmanageMedia", typeof(UnmanageMedia), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("While", typeof(While), IsNullable=false)]
        public Action[] Actions;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Triggers {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OnConditionRef", typeof(OnConditionRef))]
        [System.Xml.Serialization.XmlElementAttribute("OnCondition", typeof(OnCondition))]
        [System.Xml.Serialization.XmlElementAttribute("OnExitingUI", typeof(OnExitingUI))]
        [System.Xml.Serialization.XmlElementAttribute("OnInternetDisconnected", typeof(OnInternetDisconnected))]
        [System.Xml.Serialization.XmlElementAttribute("OnInternetPreconnect", typeof(OnInternetPreconnect))]
        [System.Xml.Serialization.XmlElementAttribute("OnLaunchingUI", typeof(OnLaunchingUI))]
        [System.Xml.Serialization.XmlElementAttribute("OnPollInterval", typeof(OnPollInterval))]
        [System.Xml.Serialization.XmlElementAttribute("OnServiceStart", typeof(OnServiceStart))]
        [System.Xml.Serialization.XmlElementAttribute("OnServiceStop", typeof(OnServiceStop))]
        [System.Xml.Serialization.XmlElementAttribute("OnUserRequest", typeof(OnUserRequest))]
        [System.Xml.Serialization.XmlElementAttribute("OnWakeup", typeof(OnWakeup))]
        public object[] Items;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Conflicts {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Conflict")]
        public Conflict[] Conflict;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class ConflictDetectionConfig {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int ProfileID;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ConflictDetectionConfigDebug Debug;
        
        /// <remarks/>
        public PollInterval PollInterval;
        
        /// <remarks/>
        public Resources Resources;
        
        /// <remarks/>
        public Conflicts Conflicts;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ConflictDetectionConfigDebug {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool WatchConfigFile;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WatchConfigFileSpecified;
    }
}

#pragma warning restore 1591
