/*
 * Event argument for a dial search that carries a Guid SearchId, TransactionCount,
 * TransactionIndex and a list of Pop entries. PopList stays null until assigned because the
 * constructor sets nothing.
 */
using System;
using System.Collections.Generic;
using sydeTix.DialPhonebook;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    public class DialSearchEventArg:AbstractTransactionEvent, IBaseEventArg
    {
        public override string Name
        {
            get { return this.GetType().Name; }
        }

        public Guid SearchId { get; set; }

        public int TransactionCount { get; set; }

        public int TransactionIndex { get; set; }

        public List<Pop> PopList { get; set; }

        public DialSearchEventArg()
        {
            
        }
    }
}
