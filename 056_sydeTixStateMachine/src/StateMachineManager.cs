/*
 * Looks up running FiniteStateMachine instances through MobilityEngineTaskManager.Instance. The
 * parameterless Get passes false for includeChildren, and GetGyId returns null when the id's task
 * is not a FiniteStateMachine.
 */
using System;
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.StateMachine
{
    // NOTE: There is no explicit 'sync' being done.
    public static class StateMachineManager
    {
        public static List<SmType> Get<SmType>(bool includeChildren) where SmType: FiniteStateMachine
        {
            return MobilityEngineTaskManager.Instance.Get<SmType>(includeChildren);
        }

        //---------------------------------------------------------------------

        public static List<SmType> Get<SmType>() where SmType : FiniteStateMachine
        {
            return Get<SmType>(false);
        }

        //---------------------------------------------------------------------

        public static FiniteStateMachine GetGyId(Guid id)
        {
            return MobilityEngineTaskManager.Instance.GetById(id) as FiniteStateMachine;
        }
    }
}
