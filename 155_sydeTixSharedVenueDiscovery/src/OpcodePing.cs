/*
 * Tests whether a host answers a ping and maps the outcome to a venue discovery return code. Host
 * names come either from a configured resource or directly from the condition data. Each host is
 * pinged through a NetUtilities instance created per call, with RETRY_ATTEMPTS passed along. The
 * first host whose ping returns code zero produces SUCCEEDED and, unless disabled, a
 * troubleshooting pass record.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodePing : IOpcodeInterface
    {
        /// <summary>
        /// This attempt count is passed to PingHost for every host in both datasource modes.
        /// </summary>
        private const int RETRY_ATTEMPTS = 3;
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;
        private sydeTix.Logger.IAppLog m_log;
        /// <summary>
        /// Each instance owns its own application log, and Execute keeps no other state between
        /// calls.
        /// </summary>
        public OpcodePing()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return OpcodeProbeType.REMOTE;
        }
        /// <summary>
        /// Exceptions are logged and become FAILED, the same code as an unanswered ping.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Execute(sydeTix.Shared.VenueDiscovery.CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                NetUtilities objNetUtilities = new NetUtilities();

                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    VENUE_DISCOVERY_RETURN_CODES retStatus = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (retStatus != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodePing :Could not get resource associated to resource id"+ inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    // Hosts are pinged in resource order, and the first reply ends the loop, so
                    // later hosts are not contacted. Blank host addresses are skipped, and if no
                    // host answers the method returns FAILED.
                    for(int i = 0; i < resourceData.Count; i++)
                    {
                        string host = resourceData[i].HostAddress;
                        if (!string.IsNullOrEmpty(host))
                        {

                            m_log.Info(string.Format("OpcodePing: Pinging Host {0}",host));
                            VerboseLogger.Instance.Log(string.Format("Pinging Host {0}",host));
                            NETUTIL_ERROR_CODES retVal = objNetUtilities.PingHost(host, RETRY_ATTEMPTS);
                            // A zero NetUtilities code means the ping succeeded; any other code
                            // counts as no reply and moves to the next entry.
                            if (retVal == 0)
                            {
                                m_log.Info(string.Format("OpcodePing: Ping Succeeded "));
                                VerboseLogger.Instance.Log(string.Format("Ping Succeeded "));
                                if (!disableTSLogging)
                                {
								    TSLogger objLogger=new TSLogger();
                                    objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Host Machine", host });

                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                            m_log.Info(string.Format("OpcodePing: Ping Failed "));
                            VerboseLogger.Instance.Log(string.Format("Ping Failed "));
                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // Static mode pings the single host named in the condition data. An empty
                    // value is an input error, not a failed ping.
                    string host = inputParams.Data;
                    if (string.IsNullOrEmpty(host))
                    {
                        m_log.Info("OpcodePing : Data string is Null or empty");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    NETUTIL_ERROR_CODES retVal = objNetUtilities.PingHost(host, RETRY_ATTEMPTS);
                    // Unlike resource mode, a failed static ping writes no log line before falling
                    // through to FAILED.
                    if (retVal == 0)
                    {
                        if (!disableTSLogging)
                        {
                            TSLogger objLogger = new TSLogger();
                            objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Host Machine", host });

                        }
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                }
                else
                {
                    // An unknown or null datasource is reported as invalid input.
                    m_log.Info("OpcodePing : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception exception)
            {
               m_log.Error("OpcodePing :Exception {0}", exception.Message);
               return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // This is reached when no host answered.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
