/*
 * Evaluates boolean, integer and string expression trees read from module configuration, and
 * supplies the environment checks those trees can call. XmlExpression.Process walks a tree
 * recursively. It handles constants, variables, logic, arithmetic and comparisons itself, and
 * looks up any other element by its exact runtime type in vocabulary tables taken from an
 * XmlVocabulary. XmlVocabulary fills those tables with one evaluator per element type, for
 * registry, process, service, file, network, media and OS version queries. Variables defined
 * during evaluation live in the XmlExpression instance and persist across later Process calls on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydeTix.Logger;
using sydeTix.NetworkSupport;
using sydeTix.ClientDefinitions;
using ConflictDetectionOsSupport;

namespace ConflictDetection.XmlExpressions
{
	/// <summary>
	/// An exception thrown while evaluating a boolean or integer tree is logged and yields false or
	/// 0 instead of reaching the caller of those Process overloads.
	/// </summary>
	public class XmlExpression
	{
		/// <summary>
		/// Keeps references to the vocabulary's dictionaries, not copies, so entries added to the
		/// XmlVocabulary afterwards are also seen here.
		/// </summary>
		public XmlExpression(IAppLog log, XmlVocabulary v)
		{
			_log = log;
			_boolVocabulary = v.BoolVocabulary;
			_intVocabulary = v.IntVocabulary;
			_stringVocabulary = v.StringVocabulary;
		}

		/// <summary>
		/// Unwraps the expression root and evaluates its single Item; the integer overload below
		/// does the same.
		/// </summary>
		public bool Process(ModuleConfig.BoolExpression expr)
		{
			return Process(expr.Item);
		}

		public int Process(ModuleConfig.IntExpression expr)
		{
			return Process(expr.Item);
		}

		/// <summary>
		/// Checks the built-in element kinds first and only then the vocabulary, so a vocabulary
		/// entry for one of the built-in types would never be reached. An unknown element is
		/// reported and gives false.
		/// </summary>
		public bool Process(ModuleConfig.BoolType elem)
		{
			bool result = false;
			try
			{
				if (elem is ModuleConfig.boolconst)
				{
					result = ((ModuleConfig.boolconst)elem).value;
				}
				else if (elem is ModuleConfig.booldef)
				{
					result = ProcessBoolDef((ModuleConfig.booldef)elem);
				}
				else if (elem is ModuleConfig.boolref)
				{
					result = ProcessBoolRef((ModuleConfig.boolref)elem);
				}
				else if (elem is ModuleConfig.notref)
				{
					result = ProcessNotRef((ModuleConfig.notref)elem);
				}
				else if (elem is ModuleConfig.BoolUnaryOperatorType)
				{
					result = ProcessBoolUnaryOp((ModuleConfig.BoolUnaryOperatorType)elem);
				}
				else if (elem is ModuleConfig.BoolMultiOperatorType)
				{
					result = ProcessBoolMultiOp((ModuleConfig.BoolMultiOperatorType)elem);
				}
				else if (elem is ModuleConfig.IntCompareType)
				{
					result = ProcessIntCompare((ModuleConfig.IntCompareType)elem);			
				}
				else if (elem is ModuleConfig.VersionCompareType)
				{
				result = ProcessVersionCompare((ModuleConfig.VersionCompareType)elem);	
				}
				else if (_boolVocabulary.ContainsKey(elem.GetType()))
				{
					result = _boolVocabulary[elem.GetType()].Execute(elem);
				}
				else
				{
					ReportUnhandledElement("Undefined Bool Operator: '{0}'", new object[] {elem});
				}
			}
			catch (Exception e)
			{
				// Catches failures from any depth below, such as a comparison with fewer than two
				// items or a version check whose file cannot be read, and leaves result false.
				_log.Error(e);
			}
			return result;
		}

		/// <summary>
		/// Uses the same dispatch as the boolean overload, for integers; an unknown element or any
		/// failure gives 0.
		/// </summary>
		public int Process(ModuleConfig.IntType elem)
		{
			int result = 0;
			try
			{
				if (elem is ModuleConfig.intconst)
				{
					result = ((ModuleConfig.intconst)elem).value;
				}
				else if (elem is ModuleConfig.intdef)
				{
					result = ProcessIntDef((ModuleConfig.intdef)elem);
				}
				else if (elem is ModuleConfig.intref)
				{
					result = ProcessIntRef((ModuleConfig.intref)elem);
				}
				else if (elem is ModuleConfig.intneg)
				{
					// Negates the single wrapped item; e.g. intneg of intconst 5 gives -5.
					result = -Process(((ModuleConfig.intneg)elem).Item);
				}
				else if (elem is ModuleConfig.IntMultiOperatorType)
				{
					result = ProcessIntMultiOp((ModuleConfig.IntMultiOperatorType)elem);
				}
				else if (_intVocabulary.ContainsKey(elem.GetType()))
				{
					result = _intVocabulary[elem.GetType()].Execute(elem);
				}
				else
				{
					ReportUnhandledElement("Undefined Int Operator: '{0}'", new object[] { elem });
				}
			}
			catch (Exception e)
			{
				// A zero divisor in intdiv or intmod, or a missing operand, ends here. The error
				// is logged, and the integer Process call that dispatched that operator returns 0.
				_log.Error(e);
			}
			return result;
		}

		/// <summary>
		/// Unlike the boolean and integer overloads, this one has no catch. An exception from a
		/// string vocabulary entry, such as a missing file for FileVersion, therefore propagates to
		/// the caller's handler.
		/// </summary>
		string Process(ModuleConfig.StringType elem)
		{
			string result = string.Empty;

			if (elem is ModuleConfig.stringconst)
			{
				result = ((ModuleConfig.stringconst)elem).value;
			}
			else if (_stringVocabulary.ContainsKey(elem.GetType()))
			{
				result = _stringVocabulary[elem.GetType()].Execute(elem);
			}
			else
			{
				ReportUnhandledElement("Undefined String Operator: '{0}'", new object[] { elem });
			}

			return result;
		}

		/// <summary>
		/// Stores the unevaluated subtree under its id, replacing any earlier one with the same id;
		/// it is evaluated afresh at each reference. The definition itself yields false, so inside
		/// an and list it ends that list with false, and inside an or list it adds nothing.
		/// </summary>
		bool ProcessBoolDef(ModuleConfig.booldef elem)
		{
			_boolVar[elem.id] = elem.Item;
			return false;
		}

		/// <summary>
		/// Evaluates the stored definition at reference time, so environment checks inside it are
		/// read now, not when it was defined. An id not yet defined in this instance is logged and
		/// gives false.
		/// </summary>
		bool ProcessBoolRef(ModuleConfig.boolref elem)
		{
			ModuleConfig.BoolType val;
			if (!_boolVar.TryGetValue(elem.idref, out val))
			{
				_log.Error("Undefined idref {0}", elem.idref);
				return false;
			}

			return Process(val);
		}

		/// <summary>
		/// Uses the same lookup as ProcessBoolRef with the result inverted; an undefined id still
		/// gives false, not true.
		/// </summary>
		bool ProcessNotRef(ModuleConfig.notref elem)
		{
			ModuleConfig.BoolType val;
			if (!_boolVar.TryGetValue(elem.idref, out val))
			{
				_log.Error("Undefined idref {0}", elem.idref);
				return false;
			}

			return !Process(val);
		}

		/// <summary>
		/// Recognises only not here; other unary kinds are reported and give false.
		/// </summary>
		bool ProcessBoolUnaryOp(ModuleConfig.BoolUnaryOperatorType elem)
		{
			bool result = false;
			if (elem is ModuleConfig.not)
			{
				result = !Process(((ModuleConfig.not)elem).Item);
			}
			else
			{
				ReportUnhandledElement("Undefined BoolUnary Logical  Operator: '{0}'", new object[] { elem });
			}
			return result;
		}

		/// <summary>
		/// An and starts at true and stops at the first false item; an or starts at false and stops
		/// at the first true item. Later items, including any environment checks among them, are
		/// then not evaluated. Example: and of [true, false, X] gives false without evaluating X.
		/// An empty and gives true, and an empty or gives false.
		/// </summary>
		bool ProcessBoolMultiOp(ModuleConfig.BoolMultiOperatorType elem)
		{
			bool result = false;
			ModuleConfig.BoolType[] items = elem.Items;
			if (elem is ModuleConfig.and)
			{
				result = true;
				foreach (ModuleConfig.BoolType item in items)
				{
					result &= Process(item);
					if (!result)
						break;
				}
			}
			else if (elem is ModuleConfig.or)
			{
				result = false;
				foreach (ModuleConfig.BoolType item in items)
				{
					result |= Process(item);
					if (result)
						break;
				}
			}
			else
			{
				ReportUnhandledElement("Undefined BoolMulti Logical Operator: '{0}'", new object[] { elem });
			}
			return result;
		}

		/// <summary>
		/// Stores the integer subtree under its id for later intref lookups and yields 0, which
		/// adds nothing to an intadd but makes an intmul product 0.
		/// </summary>
		int ProcessIntDef(ModuleConfig.intdef elem)
		{
			_intVar[elem.id] = elem.Item;
			return 0;
		}

		/// <summary>
		/// Evaluates the stored subtree at reference time; an unknown id is logged and gives 0.
		/// </summary>
		int ProcessIntRef(ModuleConfig.intref elem)
		{
			ModuleConfig.IntType val;
			if (!_intVar.TryGetValue(elem.idref, out val))
			{
				_log.Error("Undefined var {0}", elem.idref);
				return 0;
			}
			return Process(val);
		}

		/// <summary>
		/// intadd and intmul fold over all items, so an empty intadd gives 0 and an empty intmul
		/// gives 1. intsub, intdiv and intmod use only the first two items and ignore the rest.
		/// Integer division truncates toward zero, e.g. -7 / 2 gives -3 and -7 % 2 gives -1. Any
		/// other multi-operator type falls through to the integer vocabulary.
		/// </summary>
		int ProcessIntMultiOp(ModuleConfig.IntMultiOperatorType elem)
		{
			int result = 0;
			ModuleConfig.IntType[] items = elem.Items;
			if (elem is ModuleConfig.intadd)
			{
				result = 0;
				foreach (ModuleConfig.IntType item in items)
				{
					result += Process(item);
				}
			}
			else if (elem is ModuleConfig.intmul)
			{
				result = 1;
				foreach (ModuleConfig.IntType item in items)
				{
					result *= Process(item);
				}
			}
			else if (elem is ModuleConfig.intsub)
			{
				result = Process(items[0]) - Process(items[1]);
			}
			else if (elem is ModuleConfig.intdiv)
			{
				result = Process(items[0]) / Process(items[1]);
			}
			else if (elem is ModuleConfig.intmod)
			{
				result = Process(items[0]) % Process(items[1]);
			}
			else if (_intVocabulary.ContainsKey(elem.GetType()))
			{
				result = _intVocabulary[elem.GetType()].Execute(elem);
			}
			else
			{
				ReportUnhandledElement("Undefined IntMultiOp Opera Operator'", new object[] { elem });
			}
			return result;
		}

		/// <summary>
		/// Evaluates both operands before checking the operator kind, so an unknown comparison
		/// still runs them. Items beyond the second are ignored; fewer than two throws, and the
		/// boolean Process logs that and returns false.
		/// </summary>
		bool ProcessIntCompare(ModuleConfig.IntCompareType elem)
		{
			ModuleConfig.IntType[] items = elem.Items;
			int x = Process(items[0]);
			int y = Process(items[1]);
			bool result = false;
			if (elem is ModuleConfig.intneq)
			{
				result = x != y;
			}
			else if (elem is ModuleConfig.intlt)
			{
				result = x < y;
			}
			else if (elem is ModuleConfig.intleq)
			{
				result = x <= y;
			}
			else if (elem is ModuleConfig.inteq)
			{
				result = x == y;
			}
			else if (elem is ModuleConfig.intgeq)
			{
				result = x >= y;
			}
			else if (elem is ModuleConfig.intgt)
			{
				result = x > y;
			}
			else
			{
				ReportUnhandledElement("Undefined IntCompare Operator: '{0}'", new object[] { elem });
			}

			return result;
		}

		/// <summary>
		/// Compares two strings through VersionCompare, reading a negative result as x before y,
		/// zero as equal and positive as x after y. When VersionCompare reports the pair as not
		/// valid version numbers, every operator gives false, versionneq included. Example: a
		/// result of -1 makes versionlt, versionleq and versionneq true and the other three false.
		/// </summary>
		bool ProcessVersionCompare(ModuleConfig.VersionCompareType elem)
		{
			ModuleConfig.StringType[] items = elem.Items;
			string x = Process(items[0]);
			string y = Process(items[1]);
			bool result = false;

			bool isValidVersionNumber;
			int ret = VersionCompare.Compare(x, y, out isValidVersionNumber);
			if (!isValidVersionNumber)
			{
				return false;
			}
			else
			{
				if (elem is ModuleConfig.versionneq)
				{
					result = ret != 0;
				}
				else if (elem is ModuleConfig.versionlt)
				{
					result = ret < 0;
				}
				else if (elem is ModuleConfig.versionleq)
				{
					result = ret <= 0;
				}
				else if (elem is ModuleConfig.versioneq)
				{
					result = ret == 0;
				}
				else if (elem is ModuleConfig.versiongeq)
				{
					result = ret >= 0;
				}
				else if (elem is ModuleConfig.versiongt)
				{
					result = ret > 0;
				}
				else
				{
					ReportUnhandledElement("Undefined VersionCompare Operator: '{0}'", new object[] { elem });
				}

				return result;
			}
		}

		/// <summary>
		/// Asserts with the message and also writes it to this instance's log.
		/// </summary>
		void ReportUnhandledElement(string strFormat, params object[] args)
		{
			sydeTix.Logger.Logic.Assert(false, strFormat, args);
			_log.Error(strFormat, args);
		}

		readonly IAppLog _log;
		/// <summary>
		/// Holds named boolean subtrees from booldef for the life of this instance, shared by every
		/// Process call on it.
		/// </summary>
		readonly IDictionary<string, ModuleConfig.BoolType> _boolVar = new Dictionary<string, ModuleConfig.BoolType>();
		/// <summary>
		/// Holds named integer subtrees from intdef, with the same lifetime as the boolean table.
		/// </summary>
		readonly IDictionary<string, ModuleConfig.IntType> _intVar = new Dictionary<string, ModuleConfig.IntType>();
		/// <summary>
		/// Evaluators keyed by exact element type, assigned from the vocabulary in the constructor.
		/// </summary>
		readonly IDictionary<Type, IBoolMethod> _boolVocabulary = null;
		readonly IDictionary<Type, IIntMethod> _intVocabulary = null;
		readonly IDictionary<Type, IStringMethod> _stringVocabulary = null;
	}

	/// <summary>
	/// Builds the lookup tables XmlExpression uses for element types it does not evaluate itself.
	/// Each type has one evaluator object, reused by every evaluation.
	/// </summary>
	public class XmlVocabulary
	{
		/// <summary>
		/// The network delegate is stored, not invoked. Each network check calls it again on every
		/// Execute, so results follow the current network list.
		/// </summary>
		public XmlVocabulary(IAppLog log, IEngineAccess engineAccess, GetAvailaleNetworksDelegate getAvailaleNetworks)
		{
			_log = log;
			_getAvailaleNetworks = getAvailaleNetworks;
			_os = new OsSupport(log);

			BoolVocabulary = new Dictionary<Type, IBoolMethod>();
			BoolVocabulary[typeof(ModuleConfig.IsConnectionStateEq)] = new IsConnectionStateEqDefinition(log, getAvailaleNetworks);
			BoolVocabulary[typeof(ModuleConfig.IsMediaManaged)] = new IsMediaManagedDefinition(log, engineAccess);
			BoolVocabulary[typeof(ModuleConfig.IsRegistryPresent)] = new IsRegistryPresentDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsRegistryEq)] = new IsRegistryEqDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsProcessRunning)] = new IsProcessRunningDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsServiceExist)] = new IsServiceExistDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsServiceRunning)] = new IsServiceRunningDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsServicePaused)] = new IsServicePausedDefinition(log);
			BoolVocabulary[typeof(ModuleConfig.IsFileExist)] = new IsFileExistDefinition();
			BoolVocabulary[typeof(ModuleConfig.IsDirExist)] = new IsDirExistDefinition();
			BoolVocabulary[typeof(ModuleConfig.IsNetworkPresent)] = new IsNetworkPresentDefinition(log, getAvailaleNetworks);
			BoolVocabulary[typeof(ModuleConfig.IsConnectedToCorporateNetwork)] = new IsConnectedToCorporateNetworkDefinition(log, getAvailaleNetworks);
			
			IntVocabulary = new Dictionary<Type, IIntMethod>();
			IntVocabulary[typeof(ModuleConfig.OSVersionMajor)] = new OSVersionMajorDefinition();
			IntVocabulary[typeof(ModuleConfig.OSVersionMinor)] = new OSVersionMinorDefinition();

			StringVocabulary = new Dictionary<Type, IStringMethod>();
			StringVocabulary[typeof(ModuleConfig.FileVersion)] = new FileVersionDefinition();
		}

		/// <summary>
		/// Supplies the current networks; each network-related check calls it fresh.
		/// </summary>
		public delegate IEnumerable<CNetwork> GetAvailaleNetworksDelegate();

		private class IsMediaManagedDefinition : IBoolMethod
		{
			public IsMediaManagedDefinition(IAppLog log, IEngineAccess engineAcess)
			{
				_log = log;
				_engineAcess = engineAcess;
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsMediaManaged boolean = (ModuleConfig.IsMediaManaged)obj;
				return string.Format("IsMediaManaged({0})", boolean.MediaType);
			}

			/// <summary>
			/// Converts the configured media type to the engine's enumeration and asks the engine
			/// whether it manages that media.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsMediaManaged boolean = (ModuleConfig.IsMediaManaged)obj;
				return _engineAcess.IsMediaManaged(MediaConverter.Convert(boolean.MediaType));
			}

			readonly IEngineAccess _engineAcess;
			readonly IAppLog _log;
		}

		private class IsConnectionStateEqDefinition : IBoolMethod
		{
			public IsConnectionStateEqDefinition(IAppLog log, GetAvailaleNetworksDelegate GetAvailaleNetworks)
			{
				_log = log;
				_getAvailaleNetworks = GetAvailaleNetworks;
				_networkSupport = new NetworkSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsConnectionStateEq boolean = (ModuleConfig.IsConnectionStateEq)obj;
				var mediaType = (boolean.MediaTypeSpecified) ? boolean.MediaType.ToString() : "All";
				return string.Format("IsConnectionStateEq(media={0}, state={1})", mediaType, boolean.ConnectionState);
			}

			/// <summary>
			/// Reads the network list, then narrows it to the configured media type when one is
			/// given; otherwise every medium counts. The filter is lazy, so it runs during the
			/// searches below.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsConnectionStateEq elem = (ModuleConfig.IsConnectionStateEq)obj;

				var networks = _getAvailaleNetworks();

				if (elem.MediaTypeSpecified)
				{
					var mediaType = MediaConverter.Convert(elem.MediaType);
					networks = networks.Where(net => net.MediaType == mediaType);
				}

				bool success = false;

				// Disconnected holds only while no network is in the Warm state
				if (elem.ConnectionState == ModuleConfig.ConnectionState.Disconnected)
				{
					// Example: with no networks at all, or none of the requested media,
					// Disconnected is true and every other state is false.
					var warmNetwork = networks.FirstOrDefault(net => _networkSupport.IsConnectionStateEq(net, ModuleConfig.ConnectionState.Warm));
					if (warmNetwork != null)
					{
						success = false;
					}
					else
					{
						success = true;
					}
				}
				else
				{
					// Any other state holds when at least one remaining network matches it, as
					// judged by NetworkSupport.
					var matchingNetwork = networks.FirstOrDefault(net => _networkSupport.IsConnectionStateEq(net, elem.ConnectionState));
					if (matchingNetwork != null)
					{
						success = true;
					}
					else
					{
						success = false;
					}
				}

				return success;
			}

			readonly GetAvailaleNetworksDelegate _getAvailaleNetworks;
			readonly IAppLog _log;
			readonly NetworkSupport _networkSupport;
		}

		/// <summary>
		/// Each OS-backed definition creates its own OsSupport with the shared log.
		/// </summary>
		private class IsRegistryPresentDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsRegistryPresentDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			/// <summary>
			/// Example: Key K with ValueName V gives IsRegistryPresent(K, V); with no value name it
			/// gives IsRegistryPresent(K).
			/// </summary>
			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsRegistryPresent boolean = (ModuleConfig.IsRegistryPresent)obj;

				string values = string.IsNullOrEmpty(boolean.ValueName) ? "" : string.Format(", {0}", boolean.ValueName);
				return string.Format("IsRegistryPresent({0}{1})", boolean.Key, values);
			}

			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsRegistryPresent elem = (ModuleConfig.IsRegistryPresent)obj;
				string key = elem.Key;
				// A missing value name is passed on as an empty string rather than null.
				string valueName = elem.ValueName ?? string.Empty;

				return _os.IsRegistryPresent(key, valueName);
			}
		}

		private class IsRegistryEqDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsRegistryEqDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsRegistryEq boolean = (ModuleConfig.IsRegistryEq)obj;

				string values = string.IsNullOrEmpty(boolean.ValueName) ? "" : string.Format(", {0}", boolean.ValueName);
				return string.Format("IsRegistryEq({0}{1}, {2})", boolean.Key, values, boolean.To);
			}

			/// <summary>
			/// As with IsRegistryPresent, a null value name becomes empty; the expected value To is
			/// passed on unchanged.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsRegistryEq elem = (ModuleConfig.IsRegistryEq)obj;
				string key = elem.Key;
				string valueName = elem.ValueName ?? string.Empty;

				return _os.IsRegistryEq(key, valueName, elem.To);
			}
		}

		private class IsProcessRunningDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsProcessRunningDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsProcessRunning boolean = (ModuleConfig.IsProcessRunning)obj;
				return string.Format("IsProcessRunning({0})", boolean.ProcessName);
			}

			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsProcessRunning elem = (ModuleConfig.IsProcessRunning)obj;
				return _os.IsProcessRunning(elem.ProcessName);
			}
		}

		private class IsServiceExistDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsServiceExistDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServiceExist boolean = (ModuleConfig.IsServiceExist)obj;
				return string.Format("IsServiceExist({0})", boolean.ServiceName);
			}

			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServiceExist elem = (ModuleConfig.IsServiceExist)obj;
				return _os.IsServiceExist(elem.ServiceName);
			}
		}

		private class IsServiceRunningDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsServiceRunningDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServiceRunning boolean = (ModuleConfig.IsServiceRunning)obj;
				return string.Format("IsServiceRunning({0})", boolean.ServiceName);
			}

			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServiceRunning elem = (ModuleConfig.IsServiceRunning)obj;
				string serviceName = elem.ServiceName;

				return _os.IsServiceRunning(serviceName);
			}
		}

		private class IsServicePausedDefinition : IBoolMethod
		{
			public readonly OsSupport _os;

			public IsServicePausedDefinition(IAppLog log)
			{
				_os = new OsSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServicePaused boolean = (ModuleConfig.IsServicePaused)obj;
				return string.Format("IsServicePaused({0})", boolean.ServiceName);
			}

			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsServicePaused elem = (ModuleConfig.IsServicePaused)obj;

				string serviceName = elem.ServiceName;

				return _os.IsServicePaused(serviceName);
			}
		}

		private class IsFileExistDefinition : IBoolMethod
		{
			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsFileExist boolean = (ModuleConfig.IsFileExist)obj;

				return string.Format("IsFileExist({0})", boolean.FileName);
			}

			/// <summary>
			/// Expands environment variable references such as %TEMP% before checking. File.Exists
			/// returns false rather than throwing for an empty, invalid or inaccessible path. A
			/// null FileName makes ExpandEnvironmentVariables throw, and Process logs that as
			/// false.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsFileExist boolean = (ModuleConfig.IsFileExist)obj;
				string file = System.Environment.ExpandEnvironmentVariables(boolean.FileName);

				return System.IO.File.Exists(file);
			}
		}

		private class IsDirExistDefinition : IBoolMethod
		{
			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsDirExist boolean = (ModuleConfig.IsDirExist)obj;

				return string.Format("IsDirExist({0})", boolean.DirName);
			}

			/// <summary>
			/// Uses the same expansion as IsFileExist, then Directory.Exists, which also returns
			/// false when the path names a file.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsDirExist boolean = (ModuleConfig.IsDirExist)obj;
				string dir = System.Environment.ExpandEnvironmentVariables(boolean.DirName);

				return System.IO.Directory.Exists(dir);
			}
		}

		private class IsNetworkPresentDefinition : IBoolMethod
		{
			public IsNetworkPresentDefinition(IAppLog log, GetAvailaleNetworksDelegate GetAvailaleNetworks)
			{
				_getAvailaleNetworks = GetAvailaleNetworks;
				_networkSupport = new NetworkSupport(log);
			}

			/// <summary>
			/// Lists only the fields marked as specified, each followed by a space; e.g. a
			/// NetworkName of N alone gives IsNetworkPresent(NetworkName=N ).
			/// </summary>
			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsNetworkPresent boolean = (ModuleConfig.IsNetworkPresent)obj;

				var mt = (boolean.MediaTypeSpecified) ? string.Format("MediaType={0} ", boolean.MediaType) : "";
				var name = string.IsNullOrEmpty(boolean.NetworkName) ? "" : string.Format("NetworkName={0} ", boolean.NetworkName);
				var cs = (boolean.ConnectionStateSpecified) ? string.Format("ConnectionState={0} ", boolean.ConnectionState) : "";
				var is8021x = (boolean.Is8021xSpecified) ? string.Format("Is8021x={0} ", boolean.Is8021x) : "";
				var isNonBroadcast = (boolean.IsNonBroadcastSpecified) ? string.Format("IsNonBroadcast={0} ", boolean.IsNonBroadcast) : "";
				return string.Format("IsNetworkPresent({0}{1}{2}{3}{4})", mt, name, cs, is8021x, isNonBroadcast);
			}
			
			/// <summary>
			/// Each optional field whose Specified flag is unset becomes null. An unset field
			/// therefore reaches NetworkSupport apart from an explicit false or enum default. The
			/// network name is passed as read, even when null or empty.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsNetworkPresent boolean = (ModuleConfig.IsNetworkPresent)obj;

				IEnumerable<CNetwork> nets = _getAvailaleNetworks();

				sydeTix.Constants.EnumMediaType? mediaType = boolean.MediaTypeSpecified ? MediaConverter.Convert(boolean.MediaType) : (sydeTix.Constants.EnumMediaType?)null;
				ModuleConfig.ConnectionState? connState = boolean.ConnectionStateSpecified ? boolean.ConnectionState : (ModuleConfig.ConnectionState?)null;
				bool? is8021x = boolean.Is8021xSpecified ? boolean.Is8021x : (bool?)null;
				bool? isNonBroadcast = boolean.IsNonBroadcastSpecified ? boolean.IsNonBroadcast : (bool?)null;

				return _networkSupport.IsNetworkPresent(nets, boolean.NetworkName, mediaType, connState, is8021x, isNonBroadcast);
			}

			readonly GetAvailaleNetworksDelegate _getAvailaleNetworks;
			readonly NetworkSupport _networkSupport;
		}

		private class IsConnectedToCorporateNetworkDefinition : IBoolMethod
		{
			public IsConnectedToCorporateNetworkDefinition(IAppLog log, GetAvailaleNetworksDelegate GetAvailaleNetworks)
			{
				_getAvailaleNetworks = GetAvailaleNetworks;
				_networkSupport = new NetworkSupport(log);
			}

			public string ToString(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsConnectedToCorporateNetwork boolean = (ModuleConfig.IsConnectedToCorporateNetwork)obj;

				var cndName = string.Format("CNDName={0} ", boolean.CNDName);
				return string.Format("IsConnectedToCorporateNetwork({0})", cndName);
			}

			/// <summary>
			/// Passes the current networks and the configured name to NetworkSupport, which decides
			/// the match.
			/// </summary>
			public bool Execute(ModuleConfig.BoolType obj)
			{
				ModuleConfig.IsConnectedToCorporateNetwork boolean = (ModuleConfig.IsConnectedToCorporateNetwork)obj;

				IEnumerable<CNetwork> nets = _getAvailaleNetworks();

				return _networkSupport.IsConnectedToCorporateNetwork(nets, boolean.CNDName);
			}

			readonly GetAvailaleNetworksDelegate _getAvailaleNetworks;
			readonly NetworkSupport _networkSupport;
		}

		private class OSVersionMajorDefinition : IIntMethod
		{
			public string ToString(ModuleConfig.IntType obj)
			{
				ModuleConfig.OSVersionMajor boolean = (ModuleConfig.OSVersionMajor)obj;

				return string.Format("OSVersionMajor");
			}

			/// <summary>
			/// Reports the major part of Environment.OSVersion for the running process; the
			/// element's own fields are not read.
			/// </summary>
			public int Execute(ModuleConfig.IntType obj)
			{
				return System.Environment.OSVersion.Version.Major;
			}
		}

		private class OSVersionMinorDefinition : IIntMethod
		{
			public string ToString(ModuleConfig.IntType obj)
			{
				ModuleConfig.OSVersionMinor boolean = (ModuleConfig.OSVersionMinor)obj;

				return string.Format("OSVersionMinor");
			}

			public int Execute(ModuleConfig.IntType obj)
			{
				return System.Environment.OSVersion.Version.Minor;
			}
		}

		private class FileVersionDefinition : IStringMethod
		{
			public string ToString(ModuleConfig.StringType obj)
			{
				return string.Format("FileVersion");
			}

			/// <summary>
			/// Returns ProductVersion, not FileVersion, from the file's version resource, after
			/// expanding environment variables in the path. A missing file makes GetVersionInfo
			/// throw FileNotFoundException.
			/// </summary>
			public string Execute(ModuleConfig.StringType obj)
			{
				ModuleConfig.FileVersion elem = (ModuleConfig.FileVersion)obj;
				string file = System.Environment.ExpandEnvironmentVariables(elem.FileName);

				System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);

				return versionInfo.ProductVersion;
			}
		}

		/// <summary>
		/// These public, mutable tables are handed by reference to each XmlExpression built from
		/// this vocabulary.
		/// </summary>
		public readonly Dictionary<Type, IBoolMethod> BoolVocabulary;
		public readonly Dictionary<Type, IIntMethod> IntVocabulary;
		public readonly Dictionary<Type, IStringMethod> StringVocabulary;
		readonly IAppLog _log;
		readonly GetAvailaleNetworksDelegate _getAvailaleNetworks;
		readonly OsSupport _os;
	}
}
