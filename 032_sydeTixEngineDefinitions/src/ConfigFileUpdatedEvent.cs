/*
 * Event that lists the configuration files that changed, starting with an empty list, and reports
 * itself under its runtime type name.
 */
using sydeTix.EventDispatchAndSink;
using System.Collections.Generic;

namespace sydeTix.EngineDefinitions
{
    public class ConfigFileUpdatedEvent : AbstractTransactionEvent, IBaseEventArg
    {
        protected List<string> _updatedFiles = new List<string>();

        public List<string> UpdatedFiles
        {
            get { return _updatedFiles; }
            set { _updatedFiles = value; }
        }

        public override string Name
        {
            get
            {
                // GetType returns the runtime type, so a subclass reports its own class name here.
                return base.GetType().Name;
            }
        }
    }
}
