/*
 * Defines the migrator event arguments and a static publisher; subscribers of OnIPCMigratorEvent
 * receive the private singleton instance as the sender.
 */
using System;

namespace sydeTix.Migrator
{
    abstract class AbstractMigratorEvent : EventArgs
    {
    }

    class UninstallCompletedEvent : AbstractMigratorEvent
    {        
    }

    class MigratorEventPublisher
    {
        private static MigratorEventPublisher _instance = new MigratorEventPublisher();

        private MigratorEventPublisher()
        {
        }

        public static event EventHandler<AbstractMigratorEvent> OnIPCMigratorEvent;

        public static void RaiseEvent(AbstractMigratorEvent e)
        {
            // The delegate is copied first, so a subscriber detaching after the null check cannot
            // cause a null call.
            EventHandler<AbstractMigratorEvent> handler = OnIPCMigratorEvent;
            if (handler != null)
            {
                handler(_instance, e);
            }
        }        
    }
}
