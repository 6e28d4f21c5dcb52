/*
 * Runs action lists read from the module configuration. Named action definitions are stored by id.
 * Each action in a list is dispatched by its runtime type to one of these: logging, user messages,
 * sleeps, registry, process and service changes through an OS helper, user-context process starts,
 * or network and media calls on the engine. A reference action looks up a stored list and runs it
 * recursively, so ProcessDefs must run before any list that refers to those ids. A While action
 * repeats a nested list under count, time and condition limits. Each action runs in its own try
 * block, so a failing action is logged and later ones still run.
 */
using System;
using System.Collections.Generic;
using System.Text;

using sydeTix.Logger;
using sydeTix.Constants;
using ConflictDetection.XmlExpressions;

namespace ConflictDetection
{
    /// <summary>
    /// Holds the injected services plus the table of named action lists shared by every call on
    /// this instance.
    /// </summary>
    public class XmlActions
    {
        private readonly IAppLog _log;
        private readonly IEngineAccess _engine;
        private readonly IUserContext _userContext;
        private readonly IUserInteraction _userInteraction;
        private readonly ConflictDetectionOsSupport.OsSupport _os;
        /// <summary>
        /// Maps a definition id to its action list; filled by ProcessDefs and read when an
        /// actionref is resolved.
        /// </summary>
        private readonly Dictionary<string, ModuleConfig.Action[]> _actions = new Dictionary<string, ModuleConfig.Action[]>();


        public XmlActions(IAppLog log,
            IEngineAccess engine,
            IUserContext userContext,
            IUserInteraction userInteraction)
        {
            _log = log;
            _engine = engine;
            _userContext = userContext;
            _userInteraction = userInteraction;
            // The OS helper is built here from the same log rather than injected, so registry,
            // process and service work always goes through this instance.
            _os = new ConflictDetectionOsSupport.OsSupport(log);
        }

        /// <summary>
        /// A null array is a no-op. Each definition is stored under its id, and a later definition
        /// with the same id replaces an earlier one because the indexer assigns rather than adds.
        /// </summary>
        public void ProcessDefs(ModuleConfig.actiondef[] actionDefs)
        {
            if (actionDefs == null)
            { return; }
            foreach (ModuleConfig.actiondef action in actionDefs)
            {
                _actions[action.id] = action.Items;
            }
        }

        /// <summary>
        /// Runs the actions in array order, and a null list is a no-op. Used for top-level lists,
        /// referenced definitions and While bodies alike.
        /// </summary>
        public void ProcessActions(ModuleConfig.Action[] actions, XmlExpression xmlExpr)
	    {
		    if (actions == null)
		    {
			    return;
		    }
		    foreach (ModuleConfig.Action action in actions)
		    {
			    ProcessAction(action, xmlExpr);
		    }
	    }

	    private void ProcessAction(ModuleConfig.Action action,  XmlExpression xmlExpr)
	    {
            // This prefix is put in front of log lines and handed to the OS helper so their output
            // lines up under one action marker.
            string indent = "  + Action: ";
		    try
            {
                    // Dispatches on the runtime type of the action. A type not tested here falls
                    // through to the final branch, which logs an error.
                    if (action is ModuleConfig.actionref)
                    {
                        ModuleConfig.actionref actionRef = (ModuleConfig.actionref)action;
                        // An unknown reference id logs an error and skips only this action; the
                        // enclosing list continues.
                        if (!_actions.ContainsKey(actionRef.idref))
                        {
                            _log.Error("User defined action {0} is undefined", actionRef.idref);
                            return;
                        }
                        // The referenced list runs with the same expression evaluator, so its
                        // conditions see the same state as the caller's.
                        ProcessActions(_actions[actionRef.idref], xmlExpr);
                    }
                    else if (action is ModuleConfig.DebugMessage)
                    {
                        ModuleConfig.DebugMessage debugMessage = (ModuleConfig.DebugMessage)action;
                        _log.Info(debugMessage.Message);
                    }
                    else if (action is ModuleConfig.DebugAssert)
                    {
                        ProcessDebugAssert((ModuleConfig.DebugAssert)action, xmlExpr);
                    }
                    else if (action is ModuleConfig.While)
                    {
                        ProcessWhile((ModuleConfig.While)action, xmlExpr);
                    }
                    else if (action is ModuleConfig.InformUser)
                    {
                        ModuleConfig.InformUser inform = (ModuleConfig.InformUser)action;
                        _userInteraction.Inform(inform.Message);
                    }
                    else if (action is ModuleConfig.Sleep)
                    {
                        ModuleConfig.Sleep sleep = (ModuleConfig.Sleep)action;
                        // The Time value's ticks are read as a duration from zero. For example,
                        // 00:00:02 on the minimum date is 20,000,000 ticks, giving 2000 ms.
                        DateTime sleepTime = sleep.Time;
                        int ms = DateTimeToMilliseconds(sleepTime);
                        _log.Info("{0}Sleep({1})", indent, ms);
                        System.Threading.Thread.Sleep(ms);
                    }
                    else if (action is ModuleConfig.SetRegistry)
                    {
                        ModuleConfig.SetRegistry info = (ModuleConfig.SetRegistry)action;
                        // When no kind is given in the configuration, Unknown is passed on to the
                        // OS helper.
                        Microsoft.Win32.RegistryValueKind kind = info.ValueKindSpecified ? Convert(info.ValueKind) : Microsoft.Win32.RegistryValueKind.Unknown;
                        _os.SetRegistry(indent,
                            info.Key,
                            info.ValueName,
                            info.Value,
                            kind);
                    }
                    else if (action is ModuleConfig.RemoveRegistry)
                    {
                        ModuleConfig.RemoveRegistry info = (ModuleConfig.RemoveRegistry)action;
                        _os.RemoveRegistry(indent,
                            info.Key);
                    }
                    else if (action is ModuleConfig.StartProcess)
                    {
                        ModuleConfig.StartProcess info = (ModuleConfig.StartProcess)action;
                        // Environment variables in the process name are expanded before either
                        // branch runs; the arguments are passed unexpanded.
                        string expandedName = System.Environment.ExpandEnvironmentVariables(info.ProcessName);
                        // A Context value other than User or System matches no case, so nothing is
                        // started and nothing is logged.
                        switch (info.Context)
                        {
                            case ModuleConfig.RunContext.User:
                                // This branch logs before and after the user-context call itself;
                                // the System branch passes the indent to the OS helper instead.
                                _log.Info("{0}<delegating to UserContext> StartProcess({1} {2}) ...", indent, expandedName, info.Args);
                                _userContext.StartProcess(expandedName, info.Args);
                                _log.Info("{0} ... Done", indent);
                                break;
                            case ModuleConfig.RunContext.System:
                                _os.StartProcess(indent, expandedName, info.Args);
                                break;
                        }
                    }
                    else if (action is ModuleConfig.StopProcess)
                    {
                        ModuleConfig.StopProcess info = (ModuleConfig.StopProcess)action;
                        _os.StopProcess(indent, info.ProcessName);
                    }
                    else if (action is ModuleConfig.StartService)
                    {
                        ModuleConfig.StartService info = (ModuleConfig.StartService)action;
                        _os.StartService(indent, info.ServiceName);
                    }
                    else if (action is ModuleConfig.StopService)
                    {
                        ModuleConfig.StopService info = (ModuleConfig.StopService)action;
                        _os.StopService(indent, info.ServiceName);
                    }
                    else if (action is ModuleConfig.PauseService)
                    {
                        ModuleConfig.PauseService info = (ModuleConfig.PauseService)action;
                        _os.PauseService(indent, info.ServiceName);
                    }
                    else if (action is ModuleConfig.ResumeService)
                    {
                        ModuleConfig.ResumeService info = (ModuleConfig.ResumeService)action;
                        _os.ResumeService(indent, info.ServiceName);
                    }
                    else if (action is ModuleConfig.ReprobeNetworks)
                    {
                        ModuleConfig.ReprobeNetworks info = (ModuleConfig.ReprobeNetworks)action;
                        // Builds the network names for the log line. The separator is empty before
                        // the first name, so networks A and B give "A, B".
                        StringBuilder sb = new StringBuilder("");
                        string comma = "";
                        foreach (ModuleConfig.ReprobeNetworksNetwork network in info.Network)
                        {
                            sb.AppendFormat("{0}{1}", comma, network.NetworkName);
                            comma = ", ";
                        }
                        _log.Info("{0}ReprobeNetworks({1}, [{2}])",
                            indent,
                            info.MediaType,
                            sb.ToString());
                        // The media type is converted once, then each listed network is reprobed
                        // in order with it.
                        EnumMediaType mediaType = MediaConverter.Convert(info.MediaType);
                        foreach (ModuleConfig.ReprobeNetworksNetwork network in info.Network)
                        {
                            _engine.ReprobeNetwork(mediaType, network.NetworkName);
                        }
                    }
                    else if (action is ModuleConfig.ReprobeNetwork)
                    {
                        ModuleConfig.ReprobeNetwork info = (ModuleConfig.ReprobeNetwork)action;
                        _log.Info("{0}ReprobeNetwork({1}, {2})",
                            indent,
                            info.MediaType,
                            info.NetworkName);
                        _engine.ReprobeNetwork(MediaConverter.Convert(info.MediaType), info.NetworkName);

                    }
                    else if (action is ModuleConfig.ManageMedia)
                    {
                        ModuleConfig.ManageMedia info = (ModuleConfig.ManageMedia)action;
                        _log.Info("{0}ManageMedia({1})",
                            indent,
                            info.MediaType);
                        // The same engine call serves both managing and unmanaging; the flag
                        // chooses which.
                        _engine.ManageMedia(MediaConverter.Convert(info.MediaType), true);
                    }
                    else if (action is ModuleConfig.UnmanageMedia)
                    {
                        ModuleConfig.UnmanageMedia info = (ModuleConfig.UnmanageMedia)action;
                        _log.Info("{0}UnmanageMedia({1})",
                            indent,
                            info.MediaType);
                        // False releases the media type that ManageMedia with true would take
                        // over.
                        _engine.ManageMedia(MediaConverter.Convert(info.MediaType), false);
                    }
                    else
                    {
                        // The action is logged through its string form so the unrecognized type
                        // shows in the error.
                        _log.Error("Unhandled action {0}", action);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from this single action is logged and swallowed, so
                    // ProcessActions goes on with the next action in the list.
                    _log.Error(e);
                }
	    }


        /// <summary>
        /// A missing condition triggers Logic.Assert and returns. A true condition does nothing. A
        /// false one logs an error, and execution of the list continues either way.
        /// </summary>
        private void ProcessDebugAssert(ModuleConfig.DebugAssert def, XmlExpression xmlExpr)
        {
            string message = def.Message;
            // A missing Condition wrapper and an empty Item are both treated as no condition.
            ModuleConfig.BoolType condition = def.Condition == null || def.Condition.Item == null ? null : def.Condition.Item;
            if (condition == null)
            {
                Logic.Assert(false, "Missing Condition for DebugAssert({0})", message);
                return;
            }
            if (xmlExpr.Process(condition))
            {
                return;
            }
            _log.Error("DebugAssert Failure: '{0}'", message);
        }

        /// <summary>
        /// Before each pass the loop checks, in order, the count, the deadline, the condition and
        /// the action list; the first failing check ends the loop. With MaxCount 3 the
        /// post-decrement sees 3, 2 and 1, then 0, giving three passes.
        /// </summary>
        private void ProcessWhile(ModuleConfig.While def, XmlExpression xmlExpr)
        {
            // Without limits, the count defaults to int.MaxValue and the time to 3,600,000 ms, one
            // hour, so a While with neither limit nor condition stops after an hour.
            int maxCount = def.MaxCountSpecified ? def.MaxCount : int.MaxValue;
            int msDelay = def.MaxTimeSpecified ? DateTimeToMilliseconds(def.MaxTime) : 3600000;
            // The deadline is fixed once before the loop. Because it is only compared between
            // passes, a slow pass can run past it.
            DateTime endTime = DateTime.UtcNow.AddMilliseconds(msDelay);
            ModuleConfig.BoolType condition = def.Condition == null || def.Condition.Item == null ? null : def.Condition.Item;
            ModuleConfig.Action[] actions = def.Actions;
            while (true)
            {
                if (maxCount-- <= 0)
                { return; }
                if (DateTime.UtcNow > endTime)
                { return; }
                // With no condition, only the count and time limits end the loop.
                if (condition != null)
                {
                    if (!xmlExpr.Process(condition))
                    { return; }
                }
                // A While with no actions returns here on the first pass, after the limit and
                // condition checks.
                if (def.Actions == null)
                { return; }
                ProcessActions(actions, xmlExpr);
            }
        }

        private static int DateTimeToMilliseconds(DateTime t)
        {
            // A tick is 100 ns, so 10,000 ticks make a millisecond. For example, 15,000,000 ticks
            // become 1500 ms, and the result is cast to int.
            int ms = (int)(t.Ticks / (10000L));
            return ms;
        }

        /// <summary>
        /// Maps each configuration registry kind to the Win32 kind of the same name; Unknown and
        /// any unlisted value map to Unknown.
        /// </summary>
        private Microsoft.Win32.RegistryValueKind Convert(ModuleConfig.RegistryKind kind)
        {
            switch (kind)
            {
                case ModuleConfig.RegistryKind.DWord:
                    return Microsoft.Win32.RegistryValueKind.DWord;
                case ModuleConfig.RegistryKind.QWord:
                    return Microsoft.Win32.RegistryValueKind.QWord;
                case ModuleConfig.RegistryKind.ExpandString:
                    return Microsoft.Win32.RegistryValueKind.ExpandString;
                case ModuleConfig.RegistryKind.String:
                    return Microsoft.Win32.RegistryValueKind.String;
                case ModuleConfig.RegistryKind.Binary:
                    return Microsoft.Win32.RegistryValueKind.Binary;
                case ModuleConfig.RegistryKind.MultiString:
                    return Microsoft.Win32.RegistryValueKind.MultiString;
                case ModuleConfig.RegistryKind.Unknown:
                default:
                    return Microsoft.Win32.RegistryValueKind.Unknown;
            }
        }
    }
}
