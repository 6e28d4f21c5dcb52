/*
 * Holds per-adapter monitoring state. MonitorProperties carries what to monitor, the current role,
 * route options and three AutoResetEvents that a monitor loop waits on. ConnectedAdapterProperties
 * adds the adapter, its network and the local IP used for tests. Its constructor starts with both
 * monitoring flags off, all route options off and every event unsignalled.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using System.Net;
using System.Threading;

namespace sydeTix.NetworkConnectionsProfiler
{
    public abstract class MonitorProperties
    {
        #region Properties

        public bool MonitorQuality { get; set; }

        public bool MonitorRoute { get; set; }
        
        public MONITORROLE CurrentRole { get; set; }

        /// <summary>
        /// An AutoResetEvent releases one waiter per Set and then resets, so each signal is
        /// consumed once. The adapter cache sets Exit whenever it removes an entry.
        /// </summary>
        public AutoResetEvent Exit { get; set; }

        public AutoResetEvent ToggleRole { get; set; }

        public AutoResetEvent ReTest { get; set; }

        public RouteMonitorProperties RouteMonProperties { get; set; }

        #endregion

        #region Constructors

        protected MonitorProperties()
            : base()
        {
        }
        
        #endregion
    }

    public class ConnectedAdapterProperties 
        : MonitorProperties
    {
        #region Properties

        public GenericAdapter Adapter { get; set; }

        public OpenMobileNetwork Network { get; set; }

        /// <summary>
        /// Passed to ConnectionQualityTester as the local address for test traffic.
        /// </summary>
        public IPAddress ConnectedIP { get; set; }

        #endregion

        #region Constructors

        public ConnectedAdapterProperties() : base()
        {
            this.MonitorQuality = false;
            this.MonitorRoute = false;
            this.RouteMonProperties = new RouteMonitorProperties();
            this.RouteMonProperties.MonitorByCost = false;
            this.RouteMonProperties.CostMonitorByQuality = false;
            this.RouteMonProperties.MonitorByHighestBandwidth = false;
            Exit = new AutoResetEvent(false);
            ToggleRole = new AutoResetEvent(false);
            ReTest = new AutoResetEvent(false);
        }

        #endregion
    }

    /// <summary>
    /// CostPreferenceOrder is copied into ConnectionQualityEvent whenever route monitoring is on.
    /// </summary>
    public class RouteMonitorProperties
    {
        public bool MonitorByCost { get; set; }
        public bool MonitorByHighestBandwidth { get; set; }
        public bool CostMonitorByQuality { get; set; }
        public EnumConnectionQuality MinQuality { get; set; }
        public int CostPreferenceOrder { get; set; }
    }
}
