using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This Abstract class is the Implementation of IAction interface and 
    /// it provide the simple implementation of all methods defined in interface
    /// </summary>
    abstract class AbsAction : IAction
    {
        /// <summary>
        /// Holds the methods built from configuration, in configured order; the Execute loops in
        /// derived classes run them in that order.
        /// </summary>
        protected List<IMethod> _methodsList;

        public AbsAction()
        {
            this._methodsList = new List<IMethod>();

        }
        /// <summary>
        /// This method is used for default initialziation of action class
        /// 
        /// This will create each configured method and add it to the method list,
        /// 
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public virtual bool Initialize(Method[] m)
        {
            // A null method array is not an error: the action stays valid with an empty method
            // list.
            if (m == null)
            {
                return true;
            }
            IMethod action;
            foreach (Method conf in m)
            {
                // Methods the factory cannot build come back null and are skipped, so a bad entry
                // does not fail the whole action.
                action = MethodsFactory.GetMethod(conf);
                if (action != null)
                {
                    _methodsList.Add(action);
                }

            }
            return true;
        }
        /// <summary>
        /// Uninitialize will be default to clear all the external method references.
        /// </summary>
        /// <returns></returns>

        public virtual bool Uninitialize()
        {
            _methodsList.Clear();
            return true;
        }

        /// <summary>
        /// This will cause stop on all the internal methods
        /// 
        /// This will run the stop on each of the action of the method in the method list,
        /// 
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public virtual bool Stop(EnumPolicyStopReason reason)
        {
            // The list is created in the constructor and only cleared, so this guard only matters
            // if a derived class sets it to null.
            if (_methodsList == null)
            {
                return false;
            }
            // Execute all methods
            foreach (IMethod method in _methodsList)
            {
                method.Stop(reason);
            }
            return true;

        }
    }
}
