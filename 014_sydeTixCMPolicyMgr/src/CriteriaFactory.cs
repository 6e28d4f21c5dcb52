namespace sydeTix.CMPolicyMgr
{
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.ConfigMgr;
    using sydeTix.Logger;
    using sydeTix.CMPolicyMgr;

    /// <summary>
    /// Factory to create criteria object 
    /// </summary>
    internal class CriteriaFactory
    {
        /// <summary>
        /// Gets criteria based on the type
        /// This is a recursive function, it constructs the nodes of the branch and passes to child
        /// nodes to create the child nodes.
        /// </summary>
        /// <param name="ct"></param>
        /// <returns></returns>
        public static ICriteria GetCriteria(CriteriaType ct)
        {
            IAppLog log = new AppLog("`CMP: ", true);
            try
            {
                // Returns null for a missing item, an unknown item type, a failed Initialize or
                // any exception; callers treat null as no criteria.
                if ((ct != null)
                    && (ct.Item != null))
                {
                    if (ct.Item is Condition)
                    {
                        ConditionCriteria c = new ConditionCriteria();
                        if (c.Initialize(ct.Item as Condition))
                        {
                            return c;
                        }

                    }
                    else if (ct.Item is LogicalNodeType)
                    {
                        LogicalCriteria l = new LogicalCriteria();
                        if (l.Initialize(ct.Item as LogicalNodeType))
                        {
                            return l;
                        }
                    }
                    else
                    {
                        log.Info("Unknown condition");
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Info("Exception in getting criteria");
                log.Info(e);
            }
            return null;
        }
    }
}
