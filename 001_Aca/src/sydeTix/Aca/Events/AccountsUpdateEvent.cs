/*
 * Engine event whose Name is set to its runtime type name when constructed.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.Aca.Events
{
    public class AccountsUpdateEvent : AbstractMobilityEngineEvent
    {
        public AccountsUpdateEvent()
        {
            base.Name = this.GetType().Name;
        }
    }
}
