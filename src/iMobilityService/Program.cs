using System.ServiceProcess;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// The engine's Windows service "iMobilityService": hands the service control manager's
    /// callbacks to WindowsServiceImpl, which runs the start-up state machine.
    /// </summary>
    public class MobilityService : ServiceBase
    {
        private readonly IWindowsService _service = new WindowsServiceImpl();

        public MobilityService()
        {
            ServiceName = "iMobilityService";
            CanShutdown = true;
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
        }

        public static void Main()
        {
            Run(new MobilityService());
        }

        protected override void OnStart(string[] args)
        {
            _service.ServiceMain(args);
            _service.OnStart(args);
        }

        protected override void OnStop()
        {
            _service.OnStop();
        }

        protected override void OnShutdown()
        {
            _service.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            return _service.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            _service.OnSessionChange(changeDescription.Reason);
        }
    }
}
