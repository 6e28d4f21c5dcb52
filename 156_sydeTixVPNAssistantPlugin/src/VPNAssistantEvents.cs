/*
 * Defines the event types the VPN assistant exchanges, all derived from
 * AbstractMobilityEngineEvent. Abstract request, response, input-required, input-provided and
 * disconnected bases group the concrete events, so code can match a whole family with one type
 * test. Ten of the twelve concrete events declare no members and signal only by their type. Only
 * the connect request and the account-info-provided event add payloads.
 */
using System;
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
using sydeTix.PluginConstants;

namespace sydeTix.VPNAssistantPlugin
{
    public abstract class VpnRequestEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Protected, so only derived request events can construct this base.
        /// </summary>
        protected VpnRequestEvent()
        {

        }
    }

    public class VpnConnectRequestEvent : VpnRequestEvent
    {
        /// <summary>
        /// The setter stores the caller's dictionary reference without copying its entries, so the
        /// caller and this event share one dictionary; a null value is stored as is.
        /// </summary>
        public Dictionary<String, String> ConnectionParams
        {
            get
            {
                return _connParameters;    
            }
            set
            {
                _connParameters = value;
            }
        }

        public VPNAccount AccountConfig
        {
            get
            {
                return _accountConfig;
            }
            set
            {
                _accountConfig = value;
            }
        }

        /// <summary>
        /// Both payload fields start non-null, so a handler can read them even when the sender set
        /// neither.
        /// </summary>
        private Dictionary<String, String> _connParameters = new Dictionary<String, String>();
        private VPNAccount _accountConfig = new VPNAccount();
    }

    public class VpnDisconnectRequestEvent : VpnRequestEvent
    {

    }

    public abstract class VpnResponseEvent : AbstractMobilityEngineEvent
    {
        protected VpnResponseEvent()
        {

        }
    }

    public class VpnConnectFailedEvent : VpnResponseEvent
    {

    }

    /// <summary>
    /// Derives straight from the engine base rather than VpnResponseEvent, so a type test for the
    /// response family does not match it.
    /// </summary>
    public class VpnConnectFailureDetectedEvent : AbstractMobilityEngineEvent
    {

    }

    public class VpnConnectSuccessEvent : VpnResponseEvent
    {

    }

    public class VpnPreConnectFailedEvent : VpnResponseEvent
    {

    }

    public class VpnDisconnectFailedEvent : VpnResponseEvent
    {

    }

    public class VpnDisconnectSuccessEvent : VpnResponseEvent
    {

    }

    public class VpnPostDisconnectFailedEvent : VpnResponseEvent
    {

    }

    public class VpnPostDisconnectSuccessEvent : VpnResponseEvent
    {

    }

    public abstract class VpnInputRequiredEvent : AbstractMobilityEngineEvent
    {
        protected VpnInputRequiredEvent()
        {

        }
    }

    public class VpnAccountInfoRequiredEvent : VpnInputRequiredEvent
    {

    }

    public abstract class VpnInputProvidedEvent : AbstractMobilityEngineEvent
    {
        protected VpnInputProvidedEvent()
        {

        }
    }

    public class VpnAccountInfoProvidedEvent : VpnInputProvidedEvent
    {
        public VPNUserInfo UserInfo
        {
            get
            {
                return _info;
            }
            set
            {
                // Copies each field into the event's own instance instead of keeping the caller's
                // object, so later changes to that object do not reach the event; a null value
                // throws NullReferenceException inside CopyFrom.
                _info.CopyFrom(value);
            }
        }

        private VPNUserInfo _info = new VPNUserInfo();
    }

    public abstract class VpnDisconnectedEvent : AbstractMobilityEngineEvent
    {
        protected VpnDisconnectedEvent()
        {

        }
    }
}
