/*
 * Adds a settable transaction Guid to the base event and includes it in CopyFrom.
 */
using System;

namespace sydeTix.EventDispatchAndSink
{
    #region AbstractTransactionEvent

    [global::System.Serializable]
    public abstract class AbstractTransactionEvent : AbstractMobilityEngineEvent, ITransactionEvent
    {
        protected AbstractTransactionEvent()
        {
        }

        protected AbstractTransactionEvent(int id) : base(id)
        {
        }

        #region ITransactionEvent Members

        public Guid TransactionId { get; set; }

        #endregion

        public override void CopyFrom(IMobilityEngineEvent evt)
        {
            // A source without a transaction leaves this event's TransactionId unchanged, while ID
            // and Name are copied either way.
            if (evt is ITransactionEvent)
            {
                TransactionId = (evt as ITransactionEvent).TransactionId;
            }
            base.CopyFrom(evt);
        }
    }

    #endregion
}
