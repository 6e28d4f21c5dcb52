/*
 * Shared base for the policy kinds: a subclass Initialize fills _policy, _policyCriteria and
 * _action from a configured Policy, and the base methods tear them down later. Uninitialize
 * releases the criteria and the action, and Stop passes only the stop reason to the action, so
 * checking the media type is left to overrides.
 */
namespace sydeTix.CMPolicyMgr
{
    using System;
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;
    using sydeTix.ConfigMgr;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;
    using sydeTix.MobilityServiceDataAccess;

    public abstract class AbsPolicy : ICMPolicyImpl
    {
        /// <summary>
        /// Criteria
        /// </summary>
        protected ICriteria _policyCriteria;

        /// <summary>
        /// Action
        /// </summary>
        protected IAction _action;
        protected IAppLog _log;
        protected Policy _policy;
        public AbsPolicy()
        {
            _log = new AppLog("`CMP: ", true);
        }

        public abstract bool Initialize(Policy p);

        public virtual bool Uninitialize()
        {
            if (_policyCriteria != null)
            {
                _policyCriteria.Uninitialize();
            }

            if (_action != null)
            {
                _action.Uninitialize();
            }

            return true;
        }

        /// <summary>
        /// Both base methods return true whether or not a criteria or an action was built.
        /// </summary>
        public virtual bool Stop(EnumMediaType mediaType, EnumPolicyStopReason reason)
        {
            if (_action != null)
            {
                _action.Stop(reason);
            }

            return true;
        }
    }
}
