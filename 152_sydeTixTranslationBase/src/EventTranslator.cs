/*
 * Receives engine events through one shared task, converts each to a client event with a
 * registered translator, and hands the result to listeners. Initialize registers DispatchEvent
 * with the engine dispatcher for IBaseEventArg. Each event goes through TranslatorManager.Convert,
 * which finds a translator method by reflection, and a non-null result is passed to the combined
 * listener delegate under a lock. Dispose clears the listeners, and Uninitialize drops the shared
 * instance so the next Instance call builds a fresh one.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;

namespace sydeTix.TranslationBase
{
    public delegate void EventTranslatorDelegate(CBaseEventArgs arg);

    public sealed class EventTranslatorTask : MobilityEngineTask
    {
        private EventTranslatorDelegate _translatorDelegate;
        private static EventTranslatorTask _instance;
        private TranslatorManager _translationManager = new TranslatorManager();
        private readonly object _translatorDelegateLock = new object();

        public static EventTranslatorTask Instance
        {
            get
            {
                if (_instance == null)
                {
                    // If two threads race here, only the first instance is published; the other
                    // thread's new object is discarded.
                    Interlocked.CompareExchange(ref _instance, new EventTranslatorTask(), null);
                }
                return _instance;
            }
        }

        private EventTranslatorTask() : base("EventTranslator")
        {            
        }

        public void RegisterListener(EventTranslatorDelegate del)
        {
            lock (_translatorDelegateLock)
            {
                // Removing before adding means registering the same delegate twice still invokes
                // it only once per event.
                _translatorDelegate -= del;
                _translatorDelegate += del;
            }
        }

        public void RegisterTranslator(ITranslator translator)
        {
            _translationManager.RegisterTranslator(translator);
        }

        private CBaseEventArgs Convert(IBaseEventArg arg)
        {
            return _translationManager.Convert(arg) as CBaseEventArgs;
        }

        public override void Dispose()
        {
            Stop();
            base.Dispose();
            lock (_translatorDelegateLock)
            {
                _translatorDelegate = null;
            }            
        }

        private void DispatchEvent(IBaseEventArg arg)
        {
            Logic.Assert(arg != null, "Event parameter cannot be null");

            CBaseEventArgs convertedArg = Convert(arg);

            Logic.Warning(convertedArg != null, "Failed to convert the event of type {0}.{1}",
                          arg.GetType().Namespace, arg.GetType().Name);
            // Listeners run while the lock is held, so another thread calling RegisterListener or
            // Dispose waits until dispatch finishes.
            lock (_translatorDelegateLock)
            {
                if ((convertedArg != null) && (_translatorDelegate != null))
                {
                    _translatorDelegate(convertedArg);
                }
            }
        }

        public override void Initialize()
        {
            MobilityEngineEventDispatcher.RegisterEvent(typeof (IBaseEventArg), new BaseEventDelegate(DispatchEvent));
        }

        public override void Terminate()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new BaseEventDelegate(DispatchEvent));
            base.Terminate();
        }

        public static void Uninitialize()
        {
            // Must follow at least one Instance call; a second call before Instance is used again
            // finds _instance null and throws.
            _instance.Dispose();
            _instance = null;
        }
    }

    public class TranslatorManager
    {
        /// <summary>
        /// Queue order is registration order, which sets translator priority in Convert.
        /// </summary>
        private Queue translatorList = Queue.Synchronized(new Queue());

        /// <summary>
        /// Tries translators in registration order and invokes each public Convert method that has
        /// one parameter accepting the argument's runtime type and a class or interface return
        /// type. The first non-null result wins, and a null argument or no match returns null.
        /// </summary>
        public object Convert(object arg)
        {
            object convertedObj = null;
            if (arg != null)
            {
                lock (translatorList.SyncRoot)
                {
                    foreach (object trans in translatorList)
                    {
                        MethodInfo[] methods = trans.GetType().GetMethods();
                        foreach (MethodInfo transMethod in methods)
                        {
                            if (transMethod.Name == "Convert")
                            {
                                ParameterInfo[] parms = transMethod.GetParameters();
                                if ((parms.Length == 1) && (parms[0].ParameterType.IsAssignableFrom(arg.GetType())))
                                {
                                    if ((transMethod.ReturnParameter != null) && (transMethod.ReturnParameter.ParameterType != null))
                                    {
                                        if ((transMethod.ReturnParameter.ParameterType.IsClass) || (transMethod.ReturnParameter.ParameterType.IsInterface))
                                        {
                                            convertedObj = transMethod.Invoke(trans, new[] { arg });
                                            // A null result lets the search go on to this
                                            // translator's other Convert overloads, then to later
                                            // translators.
                                            if (convertedObj != null)
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        if (convertedObj != null)
                            break;
                    }
                }
            }
            return convertedObj;
        }

        public void RegisterTranslator(ITranslator translator)
        {
            bool alreadyExists = false;
            lock (translatorList.SyncRoot)
            {
                foreach (object obj in translatorList)
                {
                    // Duplicates are found by exact runtime type, so a second instance of an
                    // already registered class is ignored, while a subclass counts as new.
                    if (obj.GetType() == translator.GetType())
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                if (!alreadyExists)
                {
                    translatorList.Enqueue(translator);
                }
            }
        }

    }
}
