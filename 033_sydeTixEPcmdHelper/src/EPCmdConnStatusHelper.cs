/*
 * Reads, changes and rewrites the connection status held in the "connectionStatus" bus variable.
 * Each call fetches the XML through EPCmdProxy, deserializes it into a ConnectionStatus, and then
 * either queries it or edits it. Edits are serialized again and written back with SetBusVariable.
 * Nothing is cached between calls, so every query reflects the bus at that moment. Two updates
 * that run at the same time could each read the same old value and write back over each other.
 */
using sydeTix.Constants;
using sydeTix.Logger;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.EPcmdHelper
{
    public class EPCmdConnStatusHelper
    {
        #region Private Members
        /// <summary>
        /// Shared by all calls; the prefix marks this helper's log lines.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("EpMH: ", true);
        /// <summary>
        /// Built once, when the type is first used; the private constructor keeps it the only
        /// instance.
        /// </summary>
        private static readonly EPCmdConnStatusHelper _instance = new EPCmdConnStatusHelper();
        #endregion

        #region Constructors
        private EPCmdConnStatusHelper()
        {
        }
        #endregion

        #region Public Methods

        public static EPCmdConnStatusHelper Instance
        {
            get { return _instance; }
        }

        #region Set Variable Methods 

        /// <summary>
        /// Inserts or updates one adapter entry and then writes the whole status back. Adapters are
        /// matched by ID without regard to case (see GetEpAdapter). If none matches, a new adapter
        /// of the media's type is appended. If one matches, it is updated in place. A media type
        /// with no case, such as Undefined, changes nothing but still rewrites the status.
        /// </summary>
        public void UpdateConnection(EnumVarMode varMode, EnumMediaType mediaType, string adapterId,
                                                                string networkName, string connectionStatus, string inheritedConnection)
        {
            // When the variable is missing or cannot be parsed, the update starts from an empty
            // status instead of failing. Any other adapters stored there are then dropped when the
            // status is written back.
            ConnectionStatus connStatus = GetConnectionStatus();
            if (connStatus == null)
            {
                connStatus = new ConnectionStatus();
            }

            // check for inherited connection info
            string sInherited = string.IsNullOrEmpty(inheritedConnection) ? null : inheritedConnection;

            EpAdapter adapter = null;

            switch (mediaType)
            {
                case EnumMediaType.WiFi:

                    // The list is taken by reference from the deserialized status, so the Add
                    // below changes what SetConnectionStatus serializes.
                    ArrayList wiFiAdapters = connStatus.WiFi.WiFiAdapters;
                    adapter = GetEpAdapter(wiFiAdapters, adapterId);

                    EpWiFiAdapter wiFi = null;

                    if (adapter == null)
                    {
                        wiFi = new EpWiFiAdapter();
                        wiFi.ID = adapterId;
                        wiFi.NetworkName = networkName;
                        wiFi.ConnectionStatus = connectionStatus;
                        wiFi.Inherited = sInherited;
                        wiFiAdapters.Add(wiFi);
                    }
                    else
                    {
                        // The cast assumes the list only holds EpWiFiAdapter items, which the
                        // XmlArrayItem mapping on WiFi produces when it deserializes.
                        wiFi = (EpWiFiAdapter)adapter;
                        wiFi.NetworkName = networkName;
                        wiFi.ConnectionStatus = connectionStatus;
                        // An empty inheritedConnection is stored as null, so the Inherited value
                        // is left out of the XML rather than written as an empty string.
                        wiFi.Inherited = sInherited;
                    }

                    break;

                case EnumMediaType.Ethernet:

                    ArrayList enetAdapters = connStatus.Ethernet.EnetAdapters;

                    adapter = GetEpAdapter(enetAdapters, adapterId);

                    EpEnetAdapter enet = null;

                    if (adapter == null)
                    {
                        enet = new EpEnetAdapter();
                        enet.ID = adapterId;
                        enet.NetworkName = networkName;
                        enet.ConnectionStatus = connectionStatus;
                        enet.Inherited = sInherited;
                        enetAdapters.Add(enet);
                    }
                    else
                    {
                        enet = (EpEnetAdapter)adapter;
                        enet.NetworkName = networkName;
                        enet.ConnectionStatus = connectionStatus;
                        enet.Inherited = sInherited;
                    }

                    break;

                // Mobile broadband, DSL and dial-up entries carry no Inherited value;
                // inheritedConnection is ignored for them.
                case EnumMediaType.MobileData:

                    ArrayList mbAdapters = connStatus.MobileBroadband.MBAdapters;

                    adapter = GetEpAdapter(mbAdapters, adapterId);

                    EpMBAdapter mb = null;

                    if (adapter == null)
                    {
                        mb = new EpMBAdapter();
                        mb.ID = adapterId;
                        mb.NetworkName = networkName;
                        mb.ConnectionStatus = connectionStatus;
                        mbAdapters.Add(mb);
                    }
                    else
                    {
                        mb = (EpMBAdapter)adapter;
                        mb.NetworkName = networkName;
                        mb.ConnectionStatus = connectionStatus;
                    }

                    break;

                case EnumMediaType.DSL:

                    ArrayList dslAdapters = connStatus.DSL.DSLAdapters;

                    adapter = GetEpAdapter(dslAdapters, adapterId);

                    EpDSLAdapter dsl = null;

                    if (adapter == null)
                    {
                        dsl = new EpDSLAdapter();
                        dsl.ID = adapterId;
                        dsl.NetworkName = networkName;
                        dsl.ConnectionStatus = connectionStatus;
                        dslAdapters.Add(dsl);
                    }
                    else
                    {
                        dsl = (EpDSLAdapter)adapter;
                        dsl.NetworkName = networkName;
                        dsl.ConnectionStatus = connectionStatus;
                    }

                    break;

                case EnumMediaType.Dial:

                    ArrayList dialAdapters = connStatus.Dial.DialAdapters;

                    adapter = GetEpAdapter(dialAdapters, adapterId);

                    EpDialAdapter dial = null;

                    if (adapter == null)
                    {
                        dial = new EpDialAdapter();
                        dial.ID = adapterId;
                        dial.NetworkName = networkName;
                        dial.ConnectionStatus = connectionStatus;
                        dialAdapters.Add(dial);
                    }
                    else
                    {
                        dial = (EpDialAdapter)adapter;
                        dial.NetworkName = networkName;
                        dial.ConnectionStatus = connectionStatus;
                    }

                    break;

            }

            // Update the bus variable with the new connection info
            SetConnectionStatus(connStatus, varMode);
        }

        /// <summary>
        /// Clears the adapter lists of all five media types but keeps the group objects.
        /// XmlSerializer omits null members, so the written XML holds empty groups. When the
        /// variable cannot be read, a fresh empty status is written and the failure is logged.
        /// </summary>
        public void RemoveConnectionStatus(EnumVarMode varMode)
        {
            ConnectionStatus connStatus = GetConnectionStatus();
            if (connStatus != null)
            {
                connStatus.WiFi.WiFiAdapters = null;
                connStatus.Ethernet.EnetAdapters = null;
                connStatus.MobileBroadband.MBAdapters = null;
                connStatus.DSL.DSLAdapters = null;
                connStatus.Dial.DialAdapters = null;
            }
            else
            {
                connStatus = new ConnectionStatus();

                _log.Info("Failed to get connection status from Bus. Resetting it");
            }

            SetConnectionStatus(connStatus, varMode);
        }

        #endregion

        #region Get Variable Methods
        /// <summary>
        /// Checks WiFi, Ethernet, mobile broadband, DSL and dial-up in that order and returns at
        /// the first one with a "Connected" adapter. An unreadable status counts as not connected.
        /// </summary>
        public bool IsAnyAdapterConnected()
        {
            ConnectionStatus connStatus = GetConnectionStatus();

            if (connStatus == null)
            {
                return false;
            }

            WiFi wifi = connStatus.WiFi;
            if (wifi.IsAnyConnected())
            {
                return true;
            }

            Ethernet enet = connStatus.Ethernet;
            if (enet.IsAnyConnected())
            {
                return true;
            }

            MobileBroadband mb = connStatus.MobileBroadband;
            if (mb.IsAnyConnected())
            {
                return true;
            }

            DSL dsl = connStatus.DSL;
            if (dsl.IsAnyConnected())
            {
                return true;
            }

            Dial dialup = connStatus.Dial;
            if (dialup.IsAnyConnected())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Undefined and any media type with no case here give false, as does an unreadable status.
        /// </summary>
        public bool IsMediaConnected(EnumMediaType media)
        {
            ConnectionStatus connStatus = GetConnectionStatus();

            if (connStatus == null)
            {
                return false;
            }

            bool bRet = false;

            switch (media)
            {
                case EnumMediaType.WiFi:
                    WiFi wifi = connStatus.WiFi;
                    bRet = wifi.IsAnyConnected();
                    break;

                case EnumMediaType.Ethernet:
                    Ethernet enet = connStatus.Ethernet;
                    bRet = enet.IsAnyConnected();
                    break;

                case EnumMediaType.MobileData:
                    MobileBroadband mb = connStatus.MobileBroadband;
                    bRet = mb.IsAnyConnected();
                    break;

                case EnumMediaType.DSL:
                    DSL dsl = connStatus.DSL;
                    bRet = dsl.IsAnyConnected();
                    break;

                case EnumMediaType.Dial:
                    Dial dialup = connStatus.Dial;
                    bRet = dialup.IsAnyConnected();
                    break;

            }

            return bRet;
        }

        /**
         * determine if the existing network connection is inherited - used in WiFi ready verifier plugin
         * true - yes  false - no
         */
        public bool IsWifiConnectionInherited()
        {
            // Returns true unless some WiFi adapter has Inherited equal to "false" while at least
            // one WiFi adapter is connected. So it is also true when there are no WiFi adapters or
            // none is connected. Only a missing or unreadable status gives false.
            ConnectionStatus connStatus = GetConnectionStatus();

            if (connStatus == null)
            {
                _log.Info("ConnectionStatus is null, returning false");
                return false;
            }

            WiFi wifi = connStatus.WiFi;
            if (wifi.IsAnyNotInherited())
            {
                _log.Info("WiFi adapter is connected and not inherited, returning false");
                return false;
            }

            return true;
        }

        /**
         * determine if any networking connection is non-local - used in network monitor verifier plugin
         */
        public bool IsAnyConnectionNotInherited()
        {
            // Returns true as soon as WiFi reports a non-inherited adapter, or mobile broadband,
            // dial-up or DSL has a connected adapter. Ethernet is not examined. Most branches only
            // add log lines to explain a negative result.
            ConnectionStatus connStatus = GetConnectionStatus();

            if (connStatus == null)
            {
                _log.Info("ConnectionStatus is null, returning false");
                return false;
            }

            WiFi wifi = connStatus.WiFi;
            if (wifi.IsAnyNotInherited())
            {
                _log.Info("WiFi adapter is connected and not inherited, returning true");
                return true;
            }
            else
            {
                // These three branches only pick which log line to write; the checks continue
                // below whichever one runs.
                if (wifi.WiFiAdapters == null)
                {
                    _log.Info("WiFiAdapters is null");
                }
                else if (wifi.WiFiAdapters.Count == 0)
                {
                    _log.Info("No WiFi adapters found in BUS variable");
                }
                else
                {
                    _log.Info("No non-inherited WiFi connections found");
                }
            }

            MobileBroadband mbb = connStatus.MobileBroadband;

            if (mbb.IsAnyConnected())
            {
                _log.Info("3G-adapter is connected, returning true");
                return true;
            }
            else
            {
                _log.Info("MBAdapters.Count = {0}", mbb.MBAdapters.Count);
                _log.Info("3G-adapter is not connected");
            }

            Dial dialup = connStatus.Dial;
            if (dialup.IsAnyConnected())
            {
                return true;
            }

            DSL dsl = connStatus.DSL;
            if (dsl.IsAnyConnected())
            {
                return true;
            }

            return false;
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Asks for the variable with ignoreNotFound set, so a missing variable comes back as an
        /// empty string and this returns null without logging. Malformed XML is logged and also
        /// gives null, so callers cannot tell a missing status from a corrupt one.
        /// </summary>
        private ConnectionStatus GetConnectionStatus()
        {
            ConnectionStatus connStatus = null;

            string xmlConnStatus = EPCmdProxy.Instance.GetBusVariableValue("connectionStatus", true);
            if (!string.IsNullOrEmpty(xmlConnStatus))
            {
                try
                {
                    StringReader sr = new StringReader(xmlConnStatus);

                    // Deserialization runs ConnectionStatus's constructor first, so any group
                    // absent from the XML keeps its empty list.
                    XmlSerializer serializer = new XmlSerializer(typeof(ConnectionStatus));

                    connStatus = (ConnectionStatus)serializer.Deserialize(sr);

                    sr.Close();
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }

            return connStatus;
        }

        /// <summary>
        /// Serializes the status as indented XML without a declaration and writes it to the
        /// "connectionStatus" variable in the given scope. If serialization throws, the string
        /// stays null and the bus variable is left unchanged.
        /// </summary>
        private void SetConnectionStatus(ConnectionStatus connStatus, EnumVarMode varMode)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            string xmlGeneratedString = null;

            try
            {
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ConnectionStatus));

                    serializer.Serialize(writer, connStatus);

                    // Read inside the using block. Depending on what the writer has flushed by
                    // this point, the builder may not hold the whole document yet.
                    xmlGeneratedString = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            if (!string.IsNullOrEmpty(xmlGeneratedString))
            {
                var busVariable = new BusVariable(
                    "connectionStatus",
                    xmlGeneratedString,
                    varMode);

                // The value goes through SetBusVariable, which also stores it in EPCmdProxy's
                // variable cache.
                bool setResult = EPCmdProxy.Instance.SetBusVariable(busVariable);

                _log.Verbose("VarConnectionStatus bus variable set : {0}", setResult);
            }
        }

        /// <summary>
        /// The ID comparison ignores case and uses the current culture; the first match wins.
        /// ConnectionStatus.GetAdapter matches with case instead.
        /// </summary>
        private EpAdapter GetEpAdapter(ArrayList adapters, string adapterId)
        {
            EpAdapter adapter = null;

            foreach (EpAdapter a in adapters)
            {
                if (a.ID.Equals(adapterId, StringComparison.CurrentCultureIgnoreCase))
                {
                    adapter = a;
                    break;
                }
            }

            return adapter;
        }

        #endregion

    }
}
