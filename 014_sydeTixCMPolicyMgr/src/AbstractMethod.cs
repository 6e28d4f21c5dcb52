using System;
using System.Collections.Generic;
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.AdapterCommon;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This Class is the base class for all the method which being to 
    /// policyMgr.This class provide the generic implementation for 
    /// IMethod Interface.
    /// 
    /// Any method which being added to this PolicyMgr should be derived from this 
    /// class.
    /// </summary>
    abstract class AbstractMethod : IMethod
    {
        #region Data Members

        protected Dictionary<string, object> _methodParameters;
        /// <summary>
        /// Method type.
        /// </summary>
        protected MethodType _methodType;

        protected IAppLog _log;

        #endregion

        public AbstractMethod()
        {
            this._log = new AppLog("`CMP: ", true);
        }

        /// <summary>
        /// Get the Parameter corresponding given to the method parameter.
        /// If method does not have that param or name is empty returns String.empty.
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        protected string GetParamValue(string paramName)
        {
            if (this._methodParameters != null && this._methodParameters.ContainsKey(paramName))
            {
                return this._methodParameters[paramName] as string;
            }
            return string.Empty;
        }

        #region IMethod Members
        /// <summary>
        /// Default Initialize will ensure that all the Arguments paseed to the method are 
        /// added to the method parameter. This also stores the method type.
        /// 
        /// Derived class can overwrite this to adda application specific details.
        /// </summary>
        /// <param name="parameters">Arguments to pass to the method.</param>   
        /// <param name="mt">Method type</param>
        /// <returns>Returns true if success, else returns false.</returns>
        public virtual bool Initialize(MethodParameter[] parameters, MethodType mt)
        {
            // A new dictionary on each call, so a second Initialize discards earlier parameters.
            this._methodParameters = new Dictionary<string, object>();
            this._methodType = mt;
            if (parameters == null)
            {
                return true;
            }
            foreach (MethodParameter conf in parameters)
            {
                // Entries with an empty name or value are dropped, and for duplicate names the
                // first one wins.
                if (!string.IsNullOrEmpty(conf.Name) && !string.IsNullOrEmpty(conf.Value))
                {
                    if (!this._methodParameters.ContainsKey(conf.Name))
                    {
                        this._methodParameters.Add(conf.Name, conf.Value);
                    }
                }

            }
            return true;
        }

        public virtual MethodType GetMethodType()
        {
            return this._methodType;
        }
        /// <summary>
        /// This can be overwritten by derived class to add application specific 
        /// features. if the derived class overwrites this, bassic implementation of this method 
        /// will not execute.
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public virtual bool Stop(EnumPolicyStopReason reason)
        {
            return true;
        }
        #endregion
    }
}
