namespace ModuleConfig {
    using System.Xml.Serialization;

    // The module configuration's expressions, triggers and actions, as 016 reads them. Element
    // names follow the file's own: a dotted name such as "bool.def" is the class "booldef".

    public enum MediaType { Ethernet, WiFi, MB }

    public enum ConnectionState { Disconnected, Warm, Connected }

    public enum RegistryKind { Unknown, String, ExpandString, Binary, DWord, MultiString, QWord }

    public enum RunContext { User, System }

    public abstract class BoolType { }

    public abstract class IntType { }

    public abstract class StringType { }

    public class BoolExpression {
        public BoolType Item;
    }

    public class IntExpression {
        public IntType Item;
    }

    public abstract class BoolUnaryOperatorType : BoolType {
        [XmlElement("and", typeof(@and))]
        [XmlElement("or", typeof(@or))]
        [XmlElement("not", typeof(@not))]
        [XmlElement("bool.const", typeof(boolconst))]
        [XmlElement("bool.def", typeof(booldef))]
        [XmlElement("bool.ref", typeof(boolref))]
        [XmlElement("not.ref", typeof(notref))]
        [XmlElement("int.eq", typeof(inteq))]
        [XmlElement("int.neq", typeof(intneq))]
        [XmlElement("int.lt", typeof(intlt))]
        [XmlElement("int.leq", typeof(intleq))]
        [XmlElement("int.gt", typeof(intgt))]
        [XmlElement("int.geq", typeof(intgeq))]
        [XmlElement("version.eq", typeof(versioneq))]
        [XmlElement("version.neq", typeof(versionneq))]
        [XmlElement("version.lt", typeof(versionlt))]
        [XmlElement("version.leq", typeof(versionleq))]
        [XmlElement("version.gt", typeof(versiongt))]
        [XmlElement("version.geq", typeof(versiongeq))]
        [XmlElement("IsConnectionStateEq", typeof(IsConnectionStateEq))]
        [XmlElement("IsMediaManaged", typeof(IsMediaManaged))]
        [XmlElement("IsRegistryPresent", typeof(IsRegistryPresent))]
        [XmlElement("IsRegistryEq", typeof(IsRegistryEq))]
        [XmlElement("IsProcessRunning", typeof(IsProcessRunning))]
        [XmlElement("IsServiceExist", typeof(IsServiceExist))]
        [XmlElement("IsServiceRunning", typeof(IsServiceRunning))]
        [XmlElement("IsServicePaused", typeof(IsServicePaused))]
        [XmlElement("IsFileExist", typeof(IsFileExist))]
        [XmlElement("IsDirExist", typeof(IsDirExist))]
        [XmlElement("IsNetworkPresent", typeof(IsNetworkPresent))]
        [XmlElement("IsConnectedToCorporateNetwork", typeof(IsConnectedToCorporateNetwork))]
        public BoolType Item;
    }

    public abstract class BoolMultiOperatorType : BoolType {
        [XmlElement("and", typeof(@and))]
        [XmlElement("or", typeof(@or))]
        [XmlElement("not", typeof(@not))]
        [XmlElement("bool.const", typeof(boolconst))]
        [XmlElement("bool.def", typeof(booldef))]
        [XmlElement("bool.ref", typeof(boolref))]
        [XmlElement("not.ref", typeof(notref))]
        [XmlElement("int.eq", typeof(inteq))]
        [XmlElement("int.neq", typeof(intneq))]
        [XmlElement("int.lt", typeof(intlt))]
        [XmlElement("int.leq", typeof(intleq))]
        [XmlElement("int.gt", typeof(intgt))]
        [XmlElement("int.geq", typeof(intgeq))]
        [XmlElement("version.eq", typeof(versioneq))]
        [XmlElement("version.neq", typeof(versionneq))]
        [XmlElement("version.lt", typeof(versionlt))]
        [XmlElement("version.leq", typeof(versionleq))]
        [XmlElement("version.gt", typeof(versiongt))]
        [XmlElement("version.geq", typeof(versiongeq))]
        [XmlElement("IsConnectionStateEq", typeof(IsConnectionStateEq))]
        [XmlElement("IsMediaManaged", typeof(IsMediaManaged))]
        [XmlElement("IsRegistryPresent", typeof(IsRegistryPresent))]
        [XmlElement("IsRegistryEq", typeof(IsRegistryEq))]
        [XmlElement("IsProcessRunning", typeof(IsProcessRunning))]
        [XmlElement("IsServiceExist", typeof(IsServiceExist))]
        [XmlElement("IsServiceRunning", typeof(IsServiceRunning))]
        [XmlElement("IsServicePaused", typeof(IsServicePaused))]
        [XmlElement("IsFileExist", typeof(IsFileExist))]
        [XmlElement("IsDirExist", typeof(IsDirExist))]
        [XmlElement("IsNetworkPresent", typeof(IsNetworkPresent))]
        [XmlElement("IsConnectedToCorporateNetwork", typeof(IsConnectedToCorporateNetwork))]
        public BoolType[] Items;
    }

    public abstract class IntUnaryOperatorType : IntType {
        [XmlElement("int.const", typeof(intconst))]
        [XmlElement("int.def", typeof(intdef))]
        [XmlElement("int.ref", typeof(intref))]
        [XmlElement("int.neg", typeof(intneg))]
        [XmlElement("int.add", typeof(intadd))]
        [XmlElement("int.sub", typeof(intsub))]
        [XmlElement("int.mul", typeof(intmul))]
        [XmlElement("int.div", typeof(intdiv))]
        [XmlElement("int.mod", typeof(intmod))]
        [XmlElement("OSVersionMajor", typeof(OSVersionMajor))]
        [XmlElement("OSVersionMinor", typeof(OSVersionMinor))]
        public IntType Item;
    }

    public abstract class IntMultiOperatorType : IntType {
        [XmlElement("int.const", typeof(intconst))]
        [XmlElement("int.def", typeof(intdef))]
        [XmlElement("int.ref", typeof(intref))]
        [XmlElement("int.neg", typeof(intneg))]
        [XmlElement("int.add", typeof(intadd))]
        [XmlElement("int.sub", typeof(intsub))]
        [XmlElement("int.mul", typeof(intmul))]
        [XmlElement("int.div", typeof(intdiv))]
        [XmlElement("int.mod", typeof(intmod))]
        [XmlElement("OSVersionMajor", typeof(OSVersionMajor))]
        [XmlElement("OSVersionMinor", typeof(OSVersionMinor))]
        public IntType[] Items;
    }

    public abstract class IntCompareType : BoolType {
        [XmlElement("int.const", typeof(intconst))]
        [XmlElement("int.def", typeof(intdef))]
        [XmlElement("int.ref", typeof(intref))]
        [XmlElement("int.neg", typeof(intneg))]
        [XmlElement("int.add", typeof(intadd))]
        [XmlElement("int.sub", typeof(intsub))]
        [XmlElement("int.mul", typeof(intmul))]
        [XmlElement("int.div", typeof(intdiv))]
        [XmlElement("int.mod", typeof(intmod))]
        [XmlElement("OSVersionMajor", typeof(OSVersionMajor))]
        [XmlElement("OSVersionMinor", typeof(OSVersionMinor))]
        public IntType[] Items;
    }

    public abstract class VersionCompareType : BoolType {
        [XmlElement("string.const", typeof(stringconst))]
        [XmlElement("FileVersion", typeof(FileVersion))]
        public StringType[] Items;
    }

    public abstract class VocabularyBoolType : BoolType { }

    public abstract class VocabularyIntType : IntType { }

    public abstract class VocabularyStringType : StringType { }

    public class boolconst : BoolType {
        [XmlAttribute] public bool value;
    }

    /// <remarks>A definition holds one expression under its id.</remarks>
    public class booldef : BoolUnaryOperatorType {
        [XmlAttribute] public string id;
    }

    public class boolref : BoolType {
        [XmlAttribute] public string idref;
    }

    public class notref : BoolType {
        [XmlAttribute] public string idref;
    }

    public class @not : BoolUnaryOperatorType { }

    public class @and : BoolMultiOperatorType { }

    public class @or : BoolMultiOperatorType { }

    public class inteq : IntCompareType { }

    public class intneq : IntCompareType { }

    public class intlt : IntCompareType { }

    public class intleq : IntCompareType { }

    public class intgt : IntCompareType { }

    public class intgeq : IntCompareType { }

    public class versioneq : VersionCompareType { }

    public class versionneq : VersionCompareType { }

    public class versionlt : VersionCompareType { }

    public class versionleq : VersionCompareType { }

    public class versiongt : VersionCompareType { }

    public class versiongeq : VersionCompareType { }

    public class intconst : IntType {
        [XmlAttribute] public int value;
    }

    public class intdef : IntUnaryOperatorType {
        [XmlAttribute] public string id;
    }

    public class intref : IntType {
        [XmlAttribute] public string idref;
    }

    public class intneg : IntUnaryOperatorType { }

    public class intadd : IntMultiOperatorType { }

    public class intsub : IntMultiOperatorType { }

    public class intmul : IntMultiOperatorType { }

    public class intdiv : IntMultiOperatorType { }

    public class intmod : IntMultiOperatorType { }

    public class stringconst : StringType {
        [XmlAttribute] public string value;
    }

    public class IsConnectionStateEq : VocabularyBoolType {
        [XmlAttribute] public MediaType MediaType;
        [XmlIgnore] public bool MediaTypeSpecified;
        [XmlAttribute] public ConnectionState ConnectionState;
    }

    public class IsMediaManaged : VocabularyBoolType {
        [XmlAttribute] public MediaType MediaType;
    }

    public class IsRegistryPresent : VocabularyBoolType {
        [XmlAttribute] public string Key;
        [XmlAttribute] public string ValueName;
    }

    public class IsRegistryEq : VocabularyBoolType {
        [XmlAttribute] public string Key;
        [XmlAttribute] public string ValueName;
        [XmlAttribute] public string To;
    }

    public class IsProcessRunning : VocabularyBoolType {
        [XmlAttribute] public string ProcessName;
    }

    public class IsServiceExist : VocabularyBoolType {
        [XmlAttribute] public string ServiceName;
    }

    public class IsServiceRunning : VocabularyBoolType {
        [XmlAttribute] public string ServiceName;
    }

    public class IsServicePaused : VocabularyBoolType {
        [XmlAttribute] public string ServiceName;
    }

    public class IsFileExist : VocabularyBoolType {
        [XmlAttribute] public string FileName;
    }

    public class IsDirExist : VocabularyBoolType {
        [XmlAttribute] public string DirName;
    }

    public class IsNetworkPresent : VocabularyBoolType {
        [XmlAttribute] public MediaType MediaType;
        [XmlIgnore] public bool MediaTypeSpecified;
        [XmlAttribute] public string NetworkName;
        [XmlAttribute] public ConnectionState ConnectionState;
        [XmlIgnore] public bool ConnectionStateSpecified;
        [XmlAttribute] public bool Is8021x;
        [XmlIgnore] public bool Is8021xSpecified;
        [XmlAttribute] public bool IsNonBroadcast;
        [XmlIgnore] public bool IsNonBroadcastSpecified;
    }

    public class IsConnectedToCorporateNetwork : VocabularyBoolType {
        [XmlAttribute] public string CNDName;
    }

    public class OSVersionMajor : VocabularyIntType { }

    public class OSVersionMinor : VocabularyIntType { }

    public class FileVersion : VocabularyStringType {
        [XmlAttribute] public string FileName;
    }

    public class NetworkPresence {
        [XmlAttribute] public MediaType MediaType;
        [XmlIgnore] public bool MediaTypeSpecified;
        [XmlAttribute] public string NetworkName;
        [XmlAttribute] public ConnectionState ConnectionState;
        [XmlIgnore] public bool ConnectionStateSpecified;
        [XmlAttribute] public bool Is8021x;
        [XmlIgnore] public bool Is8021xSpecified;
        [XmlAttribute] public bool IsNonBroadcast;
        [XmlIgnore] public bool IsNonBroadcastSpecified;
    }

    [XmlRoot(Namespace="", IsNullable=false)]
    public class PollInterval {
        /// <remarks>A time of day read as a length of time, e.g. "00:00:10".</remarks>
        [XmlAttribute(DataType="time")] public System.DateTime TimeInterval;
    }

    [XmlRoot(Namespace="", IsNullable=false)]
    public class Resources {
        [XmlArrayItem("bool.def", typeof(booldef), IsNullable=false)]
        [XmlArrayItem("int.def", typeof(intdef), IsNullable=false)]
        public object[] Variables;

        public Actions Actions;
    }

    // Triggers

    public abstract class TriggerPoint { }

    public class OnCondition : BoolUnaryOperatorType { }

    public class OnConditionRef : TriggerPoint {
        [XmlAttribute] public string idref;
    }

    public class OnPollInterval : TriggerPoint { }

    public class OnUserRequest : TriggerPoint {
        [XmlAttribute] public string Message;
    }

    public class OnServiceStart : TriggerPoint { }

    public class OnServiceStop : TriggerPoint { }

    public class OnWakeup : TriggerPoint { }

    public class OnLaunchingUI : TriggerPoint { }

    public class OnExitingUI : TriggerPoint { }

    public class OnInternetPreconnect : TriggerPoint { }

    public class OnInternetDisconnected : TriggerPoint { }

    // Actions

    public abstract class Action { }

    public class actiondef {
        [XmlAttribute] public string id;

        [XmlElement("action.ref", typeof(actionref))]
        [XmlElement("DebugAssert", typeof(DebugAssert))]
        [XmlElement("DebugMessage", typeof(DebugMessage))]
        [XmlElement("InformUser", typeof(InformUser))]
        [XmlElement("ManageMedia", typeof(ManageMedia))]
        [XmlElement("PauseService", typeof(PauseService))]
        [XmlElement("RemoveRegistry", typeof(RemoveRegistry))]
        [XmlElement("ReprobeNetwork", typeof(ReprobeNetwork))]
        [XmlElement("ReprobeNetworks", typeof(ReprobeNetworks))]
        [XmlElement("ResumeService", typeof(ResumeService))]
        [XmlElement("SetRegistry", typeof(SetRegistry))]
        [XmlElement("Sleep", typeof(Sleep))]
        [XmlElement("StartProcess", typeof(StartProcess))]
        [XmlElement("StartService", typeof(StartService))]
        [XmlElement("StopProcess", typeof(StopProcess))]
        [XmlElement("StopService", typeof(StopService))]
        [XmlElement("UnmanageMedia", typeof(UnmanageMedia))]
        [XmlElement("While", typeof(While))]
        public Action[] Items;
    }

    public class actionref : Action {
        [XmlAttribute] public string idref;
    }

    public class DebugMessage : Action {
        [XmlAttribute] public string Message;
    }

    public class DebugAssertCondition : BoolUnaryOperatorType { }

    public class DebugAssert : Action {
        [XmlAttribute] public string Message;
        public DebugAssertCondition Condition;
    }

    public class WhileCondition : BoolUnaryOperatorType { }

    public class While : Action {
        [XmlAttribute] public int MaxCount;
        [XmlIgnore] public bool MaxCountSpecified;
        [XmlAttribute(DataType="time")] public System.DateTime MaxTime;
        [XmlIgnore] public bool MaxTimeSpecified;
        public WhileCondition Condition;

        [XmlArrayItem("action.ref", typeof(actionref))]
        [XmlArrayItem("DebugAssert", typeof(DebugAssert))]
        [XmlArrayItem("DebugMessage", typeof(DebugMessage))]
        [XmlArrayItem("InformUser", typeof(InformUser))]
        [XmlArrayItem("ManageMedia", typeof(ManageMedia))]
        [XmlArrayItem("PauseService", typeof(PauseService))]
        [XmlArrayItem("RemoveRegistry", typeof(RemoveRegistry))]
        [XmlArrayItem("ReprobeNetwork", typeof(ReprobeNetwork))]
        [XmlArrayItem("ReprobeNetworks", typeof(ReprobeNetworks))]
        [XmlArrayItem("ResumeService", typeof(ResumeService))]
        [XmlArrayItem("SetRegistry", typeof(SetRegistry))]
        [XmlArrayItem("Sleep", typeof(Sleep))]
        [XmlArrayItem("StartProcess", typeof(StartProcess))]
        [XmlArrayItem("StartService", typeof(StartService))]
        [XmlArrayItem("StopProcess", typeof(StopProcess))]
        [XmlArrayItem("StopService", typeof(StopService))]
        [XmlArrayItem("UnmanageMedia", typeof(UnmanageMedia))]
        [XmlArrayItem("While", typeof(While))]
        public Action[] Actions;
    }

    public class InformUser : Action {
        [XmlAttribute] public string Message;
    }

    public class Sleep : Action {
        [XmlAttribute(DataType="time")] public System.DateTime Time;
    }

    public class SetRegistry : Action {
        [XmlAttribute] public string Key;
        [XmlAttribute] public string ValueName;
        [XmlAttribute] public string Value;
        [XmlAttribute] public RegistryKind ValueKind;
        [XmlIgnore] public bool ValueKindSpecified;
    }

    public class RemoveRegistry : Action {
        [XmlAttribute] public string Key;
    }

    public class StartProcess : Action {
        [XmlAttribute] public string ProcessName;
        [XmlAttribute] public string Args;
        [XmlAttribute] public RunContext Context;
    }

    public class StopProcess : Action {
        [XmlAttribute] public string ProcessName;
    }

    public class StartService : Action {
        [XmlAttribute] public string ServiceName;
    }

    public class StopService : Action {
        [XmlAttribute] public string ServiceName;
    }

    public class PauseService : Action {
        [XmlAttribute] public string ServiceName;
    }

    public class ResumeService : Action {
        [XmlAttribute] public string ServiceName;
    }

    public class ReprobeNetworksNetwork {
        [XmlAttribute] public string NetworkName;
    }

    public class ReprobeNetworks : Action {
        [XmlAttribute] public MediaType MediaType;
        [XmlElement("Network")] public ReprobeNetworksNetwork[] Network;
    }

    public class ReprobeNetwork : Action {
        [XmlAttribute] public MediaType MediaType;
        [XmlAttribute] public string NetworkName;
    }

    public class ManageMedia : Action {
        [XmlAttribute] public MediaType MediaType;
    }

    public class UnmanageMedia : Action {
        [XmlAttribute] public MediaType MediaType;
    }
}
