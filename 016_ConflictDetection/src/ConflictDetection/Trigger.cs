/*
 * Defines trigger objects whose only state is a caption, which also serves as their string form.
 * Triggers built with no arguments take the caption from their runtime class name. The two UI
 * triggers that carry an Id build the caption from that Id.
 */
using System;

namespace ConflictDetection
{
    public abstract class AbstractTrigger
    {
        public readonly string Caption;

        public AbstractTrigger()
        {
            // base.ToString() is object's, which returns the full name of the runtime type, so for
            // a ServiceStartTrigger "ConflictDetection.ServiceStartTrigger" becomes
            // "ServiceStartTrigger" after the last dot.
            var clsname = base.ToString();
            Caption = clsname.Substring(clsname.LastIndexOf('.')+1);
        }

        public AbstractTrigger(string caption)
        {
            Caption = caption;
        }

        public override string ToString()  { return Caption; }
    }

    public class ServiceStartTrigger : AbstractTrigger
    {
        public ServiceStartTrigger() { }
    }

    public class ServiceStopTrigger : AbstractTrigger
    {
        public ServiceStopTrigger() { }
    }

    public class WakeupTrigger : AbstractTrigger
    {
        public WakeupTrigger() { }
    }

    public class UILunchTrigger : AbstractTrigger
    {
        public UILunchTrigger() { }
    }

    public class UIExitTrigger : AbstractTrigger
    {
        public UIExitTrigger() { }
    }

    public abstract class UITriger : AbstractTrigger
    {
        public readonly string Id;
        public UITriger(string caption, string id) : base(caption)
        {
            Id = id;
        }
    }

    public class UIResolveTrigger : UITriger
    {
        /// <summary>
        /// With id "42" the caption is "UIResolveTrigger(42)" and Id is "42".
        /// </summary>
        public UIResolveTrigger(string id) : base(string.Format("UIResolveTrigger({0})", id), id) { }
    }

    public class UIRestoreTrigger : UITriger
    {
        public UIRestoreTrigger(string id) : base(string.Format("UIRestoreTrigger({0})", id), id) { }
    }

    public class PreconnectTrigger : AbstractTrigger
    {
        public PreconnectTrigger() { }
    }

    public class DisconnectTrigger : AbstractTrigger
    {
        public DisconnectTrigger() { }
    }
}
