/*
 * Event argument for one ACA progress step, carrying the email, domain list, activation code and
 * token reported with it.
 */
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
namespace sydeTix.EngineDefinitions
{
    public class AcaProgressEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public EnumACAProgress ACAProgress { get; set; }
        public string Email { get; set; }
        public string[] DomainList { get; set; }
        public string ActivationCode { get; set; }
        public string Token { get; set; }

    }
}
