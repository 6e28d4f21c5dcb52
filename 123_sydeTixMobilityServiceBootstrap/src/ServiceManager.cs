/*
 * Hosts the WCF service together with the event translator task. Start starts the translator
 * before running the WCF initialise command. Close runs the uninitialise command first and then
 * uninitialises the translator, so shutdown happens in reverse order. Both commands share one
 * hosting context.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.qualeRex;
using sydeTix.Logger;
using sydeTix.TranslationBase;

namespace sydeTix.MobilityServiceBootstrap
{
    public class ServiceManager:IWcfHostMgr
    {
        private IWCFHostingContext _serviceInstallerContext;
        protected IAppLog _log;

        /// <summary>
        /// Builds its own hosting context and log; the other constructor lets callers supply both.
        /// </summary>
        public ServiceManager()
        {
            this._serviceInstallerContext= new WCFHostingContext();
            this._log = new AppLog("",true);
        }

        public ServiceManager(IAppLog log, IWCFHostingContext serviceInstallerContext)
        {
            this._serviceInstallerContext = serviceInstallerContext;
            this._log = log;
        }

        public void Start()
        {
            EventTranslatorTask.Instance.Start();
            Command initCommand = new WCFServiceInitializeCommand(this._serviceInstallerContext);
            initCommand.HandleRequest();
        }

        public void Close()
        {
            Command unInitCommand = new WCFServiceUnInitializeCommand(this._serviceInstallerContext);
            unInitCommand.HandleRequest();
            EventTranslatorTask.Uninitialize();
        }
    } // Class ends
}
