/*
 * Maps engine event arguments to the matching client event arguments, with one Convert overload
 * for each event type, and callers reach it through IEventTranslator. Each overload returns null
 * for a null source. Otherwise it builds a new target object and fills it property by property
 * from the source. No state is kept between calls, so the overloads can be called in any order and
 * from separate callers.
 */
using sydeTix.ClientDefinitions;
using sydeTix.ClientTranslation;
using sydeTix.EngineDefinitions;
using sydeTix.TranslationBase;

namespace sydeTix.ClientTranslation
{
    public class EventTranslator : IEventTranslator
    {
        /// <summary>
        /// Carries over the notification code, message and progress state. A null source gives
        /// null, not an empty argument object.
        /// </summary>
        public CClientUpdateEventArg Convert(ClientUpdateEventArg src)
        {
            CClientUpdateEventArg dst = null;
            if (src != null)
            {
                dst = new CClientUpdateEventArg
                {
                    UpdateNotificationCode = src.UpdateNotificationCode,
                    NotificationMessage = src.NotificationMessage,
                    UpdateProgressState = src.UpdateProgressState
                };
            }
            return dst;
        }

        public CConfigFileUpdatedEvent Convert(ConfigFileUpdatedEvent src)
        {
            CConfigFileUpdatedEvent dst = null;
            if (src != null)
            {
                dst =  new CConfigFileUpdatedEvent();
                // The file entries are appended with AddRange to the list the new object exposes
                // rather than assigned. The result keeps the source's entries in their original
                // order.
                dst.UpdatedFiles.AddRange(src.UpdatedFiles);
            }
            return dst;
        }

        /// <summary>
        /// Copies the command, its transaction ID and the target process ID into the client-side
        /// pipe argument.
        /// </summary>
        public CPluginPipeArg Convert(PluginPipeArg src)
        {
            CPluginPipeArg dst = null;
            if (src != null)
            {
                dst = new CPluginPipeArg
                {
                    Command = src.Command,
                    CommandTransactionId = src.CommandTransactionId,
                    TargetProcessId = src.TargetProcessId
                };
            }
            return dst;
        }

        /// <summary>
        /// Transfers the progress value together with the email, domain list, activation code and
        /// token, which are the only five properties set here.
        /// </summary>
        public CAcaProgressEventArg Convert(AcaProgressEventArg src)
        {
            CAcaProgressEventArg dst = null;
            if (src != null)
            {
                dst = new CAcaProgressEventArg
                {
                    ACAProgress = src.ACAProgress,
                    Email = src.Email,
                    DomainList = src.DomainList,
                    ActivationCode = src.ActivationCode,
                    Token = src.Token
                };
            }
            return dst;
        }

        public CProvisionProgressEventArg Convert(ProvisionProgressEventArg src)
        {
            CProvisionProgressEventArg dst = null;
            if (src != null)
            {
                dst = new CProvisionProgressEventArg
                {
                    ProvsionProgress = src.ProvisionProgress
                };
            }
            return dst;
        }
    }
}
