/*
 * Checks whether a remote URL answers an HTTP GET with status "OK". Execute picks where the URL
 * comes from using inputParams.Datasource. With "resource", it looks up a resource id through the
 * shared ResourceManager and tries each listed URI in turn until one passes. With "static",
 * inputParams.Data is itself the single URL. A pass returns SUCCEEDED and, unless disableTSLogging
 * is set, writes a troubleshooting entry; other outcomes map to an error code or FAILED, and
 * exceptions are caught and logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using sydeTix.Http;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// Reported as a REMOTE probe; its only state is the logger, so Execute depends only on its
    /// arguments and the shared ResourceManager.
    /// </summary>
    public class OpcodeURL : IOpcodeInterface
    {
        /// <summary>
        /// Datasource values are compared with ==, so matching is case-sensitive: "Resource" or
        /// "STATIC" falls through to the invalid-datasource branch.
        /// </summary>
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        /// <summary>
        /// Compared against HttpConnector.Status, which is a short string code here, not a numeric
        /// HTTP status.
        /// </summary>
        private const string _HTTP_STATUS_OK = "OK";
        private const string _HTTP_STATUS_REDIRECT = "RD";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;

        private IAppLog m_log;

        public OpcodeURL()
        {
            m_log = new AppLog("", true);
        }

        public OpcodeProbeType GetOpcodeProbeType()
        {
            return _PROBETYPE;
        }

        /// <summary>
        /// Returns SUCCEEDED on the first URL answering OK. It returns ERROR_INVALID_RESOURCE_ID
        /// when the resource lookup fails, and ERROR_NULL_OR_INVALID_INPUT_DATA for an empty static
        /// URL or an unknown datasource. It returns FAILED otherwise, including when a resource has
        /// no URI that passes or any step throws.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams, bool disableTSLogging)
        {
            try
            {
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resources = new List<RESOURCE_DATA>();

                    // GetResource fills resource through the ref argument and reports its own
                    // result code; the resource data is only read after SUCCEEDED.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);

                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeURL :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }

                    resources = resource.GetResourceData();

                    // URIs are tried in list order and the method returns at the first one
                    // answering OK, so list order sets priority. Empty URIs are skipped without
                    // logging, and an empty or all-failing list reaches the final FAILED.
                    for (int i = 0; i < resources.Count; i++)
                    {
                        string uri = string.Empty;

                        uri = resources[i].URI;

                        if (!string.IsNullOrEmpty(uri))
                        {
                            m_log.Info(string.Format("OpcodeURL: Connecting to URL {0}", uri));
                            VerboseLogger.Instance.Log(String.Format("Connecting to URL {0}", uri));

                            HttpConnector httpConnector = new HttpConnector(uri, "GET", false, string.Empty);

                            if (httpConnector != null)
                            {
                                // Status is only read after Connect returns true; disableTSLogging
                                // is passed through to the connector in this branch.
                                bool isConnected = httpConnector.Connect(disableTSLogging);

                                if (isConnected)
                                {
                                    VerboseLogger.Instance.Log(String.Format("HTTP status code = {0}", httpConnector.Status));
                                    m_log.Info("OpcodeURL : HTTP status code = " + httpConnector.Status);
                                    if (httpConnector.Status == _HTTP_STATUS_OK)
                                    {
                                        // The troubleshooting entry records the URI that passed;
                                        // with disableTSLogging set, the result shows only in the
                                        // application log.
                                        if (!disableTSLogging)
                                        {
                                            TSLogger tsLogger = new TSLogger();
                                            tsLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "URL", uri);
                                        }
                                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                    }
                                    else
                                    {
                                        m_log.Info("OpcodeURL : HTTP status code" + uri);
                                    }
                                }
                                else
                                {
                                    m_log.Info("OpcodeURL :Could not connect to url " + uri);
                                }
                            }
                            else
                            {
                                m_log.Info("OpcodeURL :Could not create HttpConnector object");
                            }
                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // In static mode Data holds the URL itself rather than a resource id, so
                    // exactly one address is tried.
                    string uri = inputParams.Data;

                    if (string.IsNullOrEmpty(uri))
                    {
                        m_log.Info("OpcodeURL : Data string is Null or empty");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    // Uses the connector's single-argument constructor, unlike the resource
                    // branch.
                    HttpConnector httpConnector = new HttpConnector(uri);

                    if (httpConnector != null)
                    {
                        bool isConnected = httpConnector.Connect(false);

                        if (isConnected)
                        {
                            m_log.Info("OpcodeURL : HTTP status code = " + httpConnector.Status);

                            if (httpConnector.Status == _HTTP_STATUS_OK)
                            {
                                if (!disableTSLogging)
                                {
                                    TSLogger tsLogger = new TSLogger();
                                    tsLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "URL", uri);
                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                            else
                            {
                                m_log.Info("OpcodeURL : HTTP status code" + uri);
                            }
                        }
                        else
                        {
                            m_log.Info("OpcodeURL :Could not connect to url " + uri);
                        }
                        // A non-OK status or a failed connection ends here with FAILED; static
                        // mode has no fallback URL.
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }
                    else
                    {
                        m_log.Info("OpcodeURL :Could not create HttpConnector object");
                    }
                }
                else
                {
                    m_log.Info("OpcodeURL : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception excp)
            {
                m_log.Error("OpcodeURL :Exception {0}", excp.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }

            // Reached when the resource branch finds no URI answering OK, or in static mode when
            // the connector reference is null.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
