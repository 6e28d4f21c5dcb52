/*
 * Executes the command of an ICommandSource. A routed command is sent to the source's
 * CommandTarget, or to the source itself when no target is set and the source is an input element.
 * Any command runs only when its CanExecute returns true.
 */
using System.Windows.Input;
using System.Security;
using System.Windows;

namespace sydeTix.Presentation.Utils {
    public class CommandHelpers {
        [SecurityCritical, SecurityTreatAsSafe]
        public static void ExecuteCommandSource(ICommandSource commandSource) {
            // The userInitiated flag is passed as false and is not read by
            // CriticalExecuteCommandSource.
            CriticalExecuteCommandSource(commandSource, false);
        }
        [SecurityCritical]
        internal static void CriticalExecuteCommandSource(ICommandSource commandSource, bool userInitiated) {
            var command = commandSource.Command;
            if (command != null) {
                object param = commandSource.CommandParameter;
                IInputElement commandTarget = commandSource.CommandTarget;
                var routedCommand = command as RoutedCommand;
                if (routedCommand != null) {
                    // When the source isn't an IInputElement either, the target stays null and is
                    // passed to the routed command as null.
                    if (commandTarget == null)
                        commandTarget = commandSource as IInputElement;
                    if (routedCommand.CanExecute(param, commandTarget))
                        routedCommand.Execute(param, commandTarget);
                }
                else if (command.CanExecute(param))
                    command.Execute(param);
            }
        }
    }
}
