/*
 * Evaluates a local registry condition. Each entry of a configured resource names a registry value
 * by its full path and gives an expected value, and the first entry whose current value equals the
 * expected one produces SUCCEEDED. Execute loads the resource, splits each URI into hive, subkey
 * path and value name, opens the subkey read-only, and reads the value and its kind. It then
 * compares by kind: numbers after parsing the expected text, strings ignoring case. An entry that
 * cannot be opened, read, parsed or matched is skipped for the next one. Apart from success, only
 * a bad resource id, an unsupported datasource or an exception returns early.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeRegistry : IOpcodeInterface
    {
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;
        private sydeTix.Logger.IAppLog m_log;
        /// <summary>
        /// Each instance owns its own application log, and Execute keeps no other state between
        /// calls.
        /// </summary>
        public OpcodeRegistry()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }
        /// <summary>
        /// This probe reports LOCAL, unlike the network probes that report REMOTE.
        /// </summary>
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return OpcodeProbeType.LOCAL;
        }
        public VENUE_DISCOVERY_RETURN_CODES Execute(sydeTix.Shared.VenueDiscovery.CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {

                // Only the resource datasource is handled here. Static, like any other value, goes
                // to the invalid-input branch.
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    // An unknown resource id returns ERROR_INVALID_RESOURCE_ID before any registry
                    // access.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeRegistry :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    
                    // Entries are tried in order, and the first match returns. Entries with an
                    // empty URI are skipped, and a resource with no entries falls through to
                    // FAILED.
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        string strPath = string.Empty;
                        strPath = resourceData[i].URI;
                        if (!string.IsNullOrEmpty(strPath))
                        {
                            // A missing expected value becomes the empty string, so the string
                            // comparisons below never call ToLower on null. The numeric kinds then
                            // fail to parse it and skip the entry.
                            string value = resourceData[i].Value;
                            
                            if (string.IsNullOrEmpty(value))
                                value = string.Empty;

                            // For example, with URI HKEY_LOCAL_MACHINE\Software\Foo\Bar the first
                            // separator is at 18 and the last at 31. That gives root
                            // HKEY_LOCAL_MACHINE, value name Bar, and path Substring(19, 13) =
                            // Software\Foo\ with its trailing separator kept. A URI with no
                            // backslash is skipped.
                            Int32 lastSeparator = strPath.LastIndexOf("\\");
                            if (lastSeparator != -1)
                            {
                                Int32 firstSeparator = strPath.IndexOf("\\");
                                if (firstSeparator != -1)
                                {
                                    string key = strPath.Substring(lastSeparator + 1);
                                    // A URI that ends in a backslash yields an empty value name
                                    // and is skipped.
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        // When the URI has only one separator, the first and last
                                        // separators coincide and path is the empty string.
                                        string path = strPath.Substring(firstSeparator + 1, lastSeparator - firstSeparator);
                                        string root = strPath.Substring(0, firstSeparator);
                                        if (!string.IsNullOrEmpty(root))
                                        {
                                            RegistryKey registryKey = null;

                                            // Hive names are matched ignoring case. An
                                            // unrecognised root skips to the next resource entry,
                                            // because continue here targets the enclosing for
                                            // loop.
                                            switch (root.ToUpper())
                                            {
                                                case "HKEY_CLASSES_ROOT":
                                                    // Every hive opens the key read-only, since only
                                                    // reading is needed.
                                                    registryKey = Registry.ClassesRoot.OpenSubKey(path, false);
                                                    break;
                                                case "HKEY_CURRENT_USER":
                                                    registryKey = Registry.CurrentUser.OpenSubKey(path, false);
                                                    break;
                                                case "HKEY_LOCAL_MACHINE":
                                                    registryKey = Registry.LocalMachine.OpenSubKey(path, false);
                                                    break;
                                                case "HKEY_USERS":
                                                    registryKey = Registry.Users.OpenSubKey(path, false);
                                                    break;
                                                case "HKEY_CURRENT_CONFIG":
                                                    registryKey = Registry.CurrentConfig.OpenSubKey(path, false);
                                                    break;
                                                default:
                                                    continue;
                                            }
                                            if (registryKey != null)
                                            {
                                                m_log.Info(string.Format("OpcodeRegistry: Getting value of RegistryKey:{0} from path {1}{2}", key, root, path));
                                                VerboseLogger.Instance.Log(string.Format("Getting value of RegistryKey:{0} from path {1}{2}", key, root, path));
                                                // GetValue returns null for an absent value.
                                                // GetValueKind is called only when the value is
                                                // present, because it throws for a missing value.
                                                object regValue = registryKey.GetValue(key);
                                                RegistryValueKind valueKind = RegistryValueKind.Unknown;
                                                if (regValue != null)
                                                    valueKind = registryKey.GetValueKind(key);

                                                // The key is closed before any comparison, so each
                                                // continue and return below leaves no registry
                                                // handle open.
                                                registryKey.Close();

                                                if (regValue != null)
                                                {
                                                    // Every mismatch, parse failure or unsupported kind,
                                                    // such as binary or multi-string, continues with the
                                                    // next entry. That also skips the "Registry Key Not
                                                    // Found" line below.
                                                    switch (valueKind)
                                                    {
                                                        case RegistryValueKind.Unknown:
                                                            continue;
                                                        case RegistryValueKind.DWord:
                                                            // DWORD data comes back as Int32, so a stored
                                                            // 0xFFFFFFFF reads as -1 and the configured text
                                                            // must be "-1" to match. Text that is not a valid
                                                            // decimal Int32, such as "4294967295" or "0x10",
                                                            // skips the entry.
                                                            Int32 regDWordValue = Convert.ToInt32(regValue);
                                                            Int32 expDWordValue = 0;
                                                            bool dwordParsed = Int32.TryParse(value, out expDWordValue);
                                                                if (!dwordParsed)
                                                                    continue;

                                                            m_log.Info(string.Format("OpcodeRegistry: Comparing Current Value {0} with Configured value {1}", regDWordValue, expDWordValue));
                                                            VerboseLogger.Instance.Log(string.Format("Comparing Current Value {0} with Configured value {1}", regDWordValue, expDWordValue));
                                                            if ( expDWordValue != regDWordValue)
                                                                continue;
                                                            if (!disableTSLogging)
                                                            {
                                                                TSLogger objLogger = new TSLogger();
                                                                objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Registry", strPath });

                                                            }
                                                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                                        case RegistryValueKind.ExpandString:
                                                            // By default GetValue expands environment variables
                                                            // in REG_EXPAND_SZ data, so the configured value
                                                            // must equal the expanded text, ignoring case.
                                                            String expandStringRegValue = regValue as String;
                                                            m_log.Info(string.Format("OpcodeRegistry:Comparing Current Value {0} with Configured value {1}", expandStringRegValue, value));
                                                            VerboseLogger.Instance.Log(string.Format("Comparing Current Value {0} with Configured value {1}", expandStringRegValue, value));
                                                            if (!expandStringRegValue.ToLower().Equals(value.ToLower()))
                                                                continue;
                                                            if (!disableTSLogging)
                                                            {
                                                                TSLogger objLogger = new TSLogger();
                                                                objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Registry", strPath });

                                                            }
                                                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                                        case RegistryValueKind.QWord:
                                                            // QWORD values are compared as Int64, the same way
                                                            // as DWORDs, after the configured text is parsed as
                                                            // a decimal Int64.
                                                            Int64 regQWordValue = Convert.ToInt64(regValue);
                                                            Int64 expQWordValue = 0;
                                                            bool qwordParsed = Int64.TryParse(value, out expQWordValue);
                                                            if (!qwordParsed)
                                                                continue;
                                                            m_log.Info(string.Format("OpcodeRegistry:Comparing Current Value {0} with Configured value {1}", regQWordValue, expQWordValue));
                                                            VerboseLogger.Instance.Log(string.Format("Comparing Current Value {0} with Configured value {1}", regQWordValue, expQWordValue));
                                                            if (expQWordValue != regQWordValue)
                                                                continue;
                                                            if (!disableTSLogging)
                                                            {
                                                                TSLogger objLogger = new TSLogger();
                                                                objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Registry", strPath });

                                                            }
                                                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                                        case RegistryValueKind.String:
                                                            String singleStringRegValue = regValue as String;
                                                            m_log.Info(string.Format("OpcodeRegistry:Comparing Current Value {0} with Configured value {1}", singleStringRegValue, value ));
                                                            VerboseLogger.Instance.Log(string.Format("Comparing Current Value {0} with Configured value {1}", singleStringRegValue, value));
                                                            // Plain strings are compared ignoring case. ToLower
                                                            // uses the current culture, so the match follows
                                                            // that culture's casing rules.
                                                            if (!singleStringRegValue.ToLower().Equals(value.ToLower()))
                                                                continue;
                                                            if (!disableTSLogging)
                                                            {
                                                                TSLogger objLogger = new TSLogger();
                                                                objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Registry", strPath });

                                                            }
                                                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                                            
                                                        default:
                                                            continue;
                                                            
                                                    }
                                                }
                                                // This line is reached only when the value is
                                                // missing from the opened key, because every other
                                                // outcome of the switch above continues or returns.
                                                VerboseLogger.Instance.Log("Registry Key Not Found");
                                                
                                            }
                                            else
                                            {
                                                // OpenSubKey returns null for a missing subkey,
                                                // which skips only this entry. An access error
                                                // instead throws and ends the whole evaluation as
                                                // FAILED through the catch block.
                                                m_log.Info("OpcodeRegistry : Registry path {0} not available", path);
                                                
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                else
                {
                    // Any datasource other than resource, including static and null, is reported
                    // as invalid input.
                    m_log.Info("OpcodeRegistry : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception exception)
            {
               m_log.Error("OpcodeRegistry :Exception {0}", exception.Message);
               return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // This is reached when no entry matched, including when the resource has no entries.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
