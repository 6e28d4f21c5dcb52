using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Net.Cache;

namespace iMobility.View
{
    /// <summary>
    /// This enum is only in play for service providers that use
    /// real browser login/logout support
    /// </summary>
    internal enum WebWizardMode
    {
        /// <summary>
        /// Default is the zero value, so a new wizard starts in plain login mode.
        /// </summary>
        Default,
        ActivationCode,
        ActivationToken,
        ActivationInProgress,
        SWUpdateDuringActivation
    }
   }
