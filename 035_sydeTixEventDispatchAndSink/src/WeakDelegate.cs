/*
 * Holds an event handler as a weak reference to its target plus the handler's MethodInfo, so
 * holding the handler does not keep the target alive. Once the target is collected, invoking does
 * nothing and returns null.
 */
using System;
using System.Reflection;
using sydeTix.Logger;

namespace sydeTix.EventDispatchAndSink
{
    public class WeakDelegate : WeakReference
    {
        public WeakDelegate(Delegate delg) : base(delg.Target)
        {
            // A static handler has no target, so the weak reference would hold nothing; this check
            // reports that case.
            Logic.Assert(Target != null, "{0}.Target is null.  Make sure you have not defined a static event handler.", delg.GetType());
            
            Method = delg.Method;
        }

        public MethodInfo Method { get; set; }

        public object DynamicInvoke(params object[] args)
        {
            object ret = null;

            try
            {
                // A collected target makes IsAlive false, so the method is not called; any
                // exception from the handler is logged and the caller gets null.
                if (Method != null && this.IsAlive)
                {
                    ret = Method.Invoke(Target, args);
                }
            }
            catch(Exception e)
            {
                IAppLog _log = new AppLog("", true);
                _log.Error(e);
            }

            return ret;
        }

        public override bool Equals(object obj)
        {
            // A plain Delegate or another WeakDelegate counts as equal when both target and method
            // match.
            if (obj is System.Delegate)
                return Target == (obj as System.Delegate).Target && Method == (obj as System.Delegate).Method;
            else if (obj is WeakDelegate)
                return Target == (obj as WeakDelegate).Target && Method == (obj as WeakDelegate).Method;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            if (IsAlive)
            {
                return Target.GetHashCode() << 8 + Method.GetHashCode();
            }
            else
            {
                return Method.GetHashCode();
            }
        }
    }
}
