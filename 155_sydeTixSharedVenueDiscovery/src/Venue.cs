/*
 * Models one venue parsed from a Venue XML element. Initialize reads its type, ID, optional
 * display message and one DiscoveryCriteria per adapter type into a dictionary, and EvaluateVenue
 * runs the single rule that fits an adapter. Initialize must succeed first, or evaluation returns
 * ERROR_INITIALIZATION_NOT_DONE. After one successful Initialize, later calls do nothing. When the
 * chosen rule succeeds, the venue's ID, type and message are handed back; otherwise the outputs
 * stay empty.
 */
using System;
using sydeTix.galroLor;
using sydeTix.Logger;
using System.Collections.Generic;
using System.Xml;

namespace sydeTix.Shared.VenueDiscovery
{
    public class Venue : IVenue
    {
        ///////////////////////////////////////////
        //    PRIVATE Objects and Constants      //
        ///////////////////////////////////////////
       
        private IAppLog m_log = new AppLog(LogCategory.TYPE_VENUE, true);

        // VENUE specific constants
        private const string _VENUE_TYPE = "type";
        /// <summary>
        /// The venue ID and each rule's ID both come from a name attribute, each read from its own
        /// element.
        /// </summary>
        private const string _VENUE_ID = "name";
        private const string _RULE_ADAPTER_TYPE = "adapterType";
        private const string _RULE_ID = "name";
        private const string _VENUE = "Venue";
        /// <summary>
        /// These paths are absolute from the document root, so the XML passed to Initialize must
        /// have Venue as its document element.
        /// </summary>
        private const string _VENUE_DISPLAY = "/Venue/MessageUponDiscovery";
        private const string _VENUE_RULE = "/Venue/DiscoveryCriteria";

        private string m_venueType;
        private string m_venueID;
        private string m_displayString;
        /// <summary>
        /// Keyed by the adapterType attribute exactly as written in the XML; for a given key only
        /// the first rule is kept.
        /// </summary>
        private Dictionary<string, DiscoveryCriteria> m_rulesList;
        /// <summary>
        /// Set only after a complete successful parse; it both short-circuits later Initialize
        /// calls and gates EvaluateVenue.
        /// </summary>
        private bool m_initializationDone;

        //**********************************
        //  INITIALIZE
        //********************************** 

        public VENUE_DISCOVERY_RETURN_CODES Initialize(string xmlVenueStr)
        {
            try
            {
                // A repeat call after success returns at once without reading the new XML, so
                // different content needs a fresh Venue instance.
                if (m_initializationDone == true)
                {
                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                }

                if (String.IsNullOrEmpty(xmlVenueStr))
                {
                    m_log.Info("Venue: Venue string is Empty or NULL");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }

                // The dictionary is recreated on every attempt, so rules from an earlier failed
                // parse do not linger.
                m_rulesList = new Dictionary<string, DiscoveryCriteria>();

                String conditionStr = xmlVenueStr;

                VENUE_DISCOVERY_RETURN_CODES retCode = parseVenueString(conditionStr);

                if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    m_initializationDone = true;
                }
                else
                {
                    m_log.Info("Venue: Error in parsing condition string" + conditionStr);
                }
                return retCode;
            }
            catch (Exception Ex)
            {
                m_log.Error("Venue: Exception {0}", new object[] { Ex.Message });
                // Any exception that escapes the parse becomes FAILED and leaves the venue
                // uninitialized.
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Fills type, ID, display message and rules, returning at the first missing piece. A
        /// partial venue is never marked initialized, but fields assigned before the failure keep
        /// their values.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES parseVenueString(String xmlVenueStr)
        {
            try
            {
                XmlDocument venueDoc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities.
                venueDoc.XmlResolver = null;
                venueDoc.LoadXml(xmlVenueStr);

                // Without a leading slash this XPath is relative to the document node, so it
                // matches only a root element named Venue.
                XmlNode venueNode = venueDoc.SelectSingleNode(_VENUE);
                if (venueNode == null)
                {
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                // Type and ID are both required; a missing type is reported before a missing ID is
                // checked.
                if (venueNode.Attributes != null)
                {
                    if (venueNode.Attributes[_VENUE_TYPE] != null)
                    {
                        m_venueType = venueNode.Attributes[_VENUE_TYPE].Value;
                    }
                    else
                    {
                        m_log.Info("Venue: Venue type not found"); ;
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_UNKNOWN_VENUE_TYPE;
                    }

                    if (venueNode.Attributes[_VENUE_ID] != null)
                    {
                        m_venueID = venueNode.Attributes[_VENUE_ID].Value;
                    }
                    else
                    {
                        m_log.Info("Venue: Venue ID not found");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_UNKNOWN_VENUE_ID;
                    }
                }
                else
                {
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                XmlNode venueDisplayNode = venueDoc.SelectSingleNode(_VENUE_DISPLAY);

                //this is optional field we need to check for NULL
                if (venueDisplayNode != null && venueDisplayNode.InnerText != String.Empty)
                {
                    m_displayString = venueDisplayNode.InnerText;
                }

                // now for the rules.
                XmlNode ruleNode = venueDoc.SelectSingleNode(_VENUE_RULE);

                // At least one DiscoveryCriteria element is required.
                if (ruleNode == null)
                {
                    m_log.Info("Venue: Rule not not found");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                string adapterType = "any";
                String ruleID;
                String ruleXML;
                // Walks every following sibling of the first DiscoveryCriteria, skipping comments;
                // any sibling without the required attributes ends the parse with an error.
                while (ruleNode != null)
                {
                    if (ruleNode.NodeType != XmlNodeType.Element)
                    {
                        ruleNode = ruleNode.NextSibling;
                        continue;
                    }
                    // The walk continues past every later sibling element. If MessageUponDiscovery
                    // comes after the first DiscoveryCriteria, it is read as a rule without
                    // adapterType and the parse fails, so it must come first.
                    if (ruleNode.Attributes[_RULE_ADAPTER_TYPE] != null)
                    {
                        adapterType = ruleNode.Attributes[_RULE_ADAPTER_TYPE].Value;
                    }
                    // Adapter type node is mandatory..
                    else
                    {
                        m_log.Info("Venue: Venue ID not found");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_UNKNOWN_VENUE_ID;
                    }


                    ruleID = String.Empty;
                    if (ruleNode.Attributes[_RULE_ID] != null)
                    {
                        ruleID = ruleNode.Attributes[_RULE_ID].Value;
                    }
                    else
                    {
                        m_log.Info("Venue: Rule ID not found");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RULE_ID;
                    }

                    // The rule receives the whole element, attributes included, as its own XML.
                    ruleXML = ruleNode.OuterXml;

                    DiscoveryCriteria rule = new DiscoveryCriteria();

                    // A rejected rule ID fails the whole venue with plain FAILED.
                    if (!rule.SetRuleID(ruleID))
                    {
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }

                    VENUE_DISCOVERY_RETURN_CODES retCode = rule.Initialize(ruleXML, adapterType);
                    if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        // Duplicate adapter types are allowed: with two rules both marked
                        // Ethernet, both are initialized but only the first is stored, and the
                        // second is dropped without a message.
                        if (m_rulesList.ContainsKey(adapterType) == false)
                        {
                            m_rulesList.Add(adapterType, rule);
                        }
                    }
                    else
                    {
                        m_log.Info("Venue: Failed to initialize rule");
                        // The rule's own error code is passed up unchanged, and no later rules are
                        // read.
                        return retCode;
                    }
                    ruleNode = ruleNode.NextSibling;
                } // End of while

                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception Ex)
            {
                m_log.Error("Venue: Exception {0}", new object[] { Ex.Message });
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }        

        /// <summary>
        /// Looks up the rule for the lowercased adapter type and falls back to the rule stored
        /// under "any" only if there is none, so exactly one rule runs per call. Example: with
        /// rules keyed "wireless" and "any", adapter "WIRELESS" runs only the wireless rule, and
        /// its failure is returned without trying "any".
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES EvaluateVenue(string adapterType, INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly, bool disableTSLogging, out string venueDisplayMsg, out string venueID, out string venueType)
        {
            try
            {
                // *************         Initialization      *************
                venueID = String.Empty;
                // The out parameters must be assigned before any return, so all three are cleared
                // before the initialization check.
                venueDisplayMsg = String.Empty;
                venueType = String.Empty;

                // If the Venue is not initialized may be because of startup failure
                // or some failure with in Venue folder
                if (m_initializationDone != true)
                {
                    m_log.Info("Venue: Venue Not initialized");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE;
                }

                // A null adapterType throws here; the catch then returns FAILED with empty
                // outputs.
                string tempAdapterType = adapterType.ToLower();

                VerboseLogger.Instance.Log("\n---------------------------------------------------------------------------------");
                VerboseLogger.Instance.Log(String.Format("Evaluating Venue ID:{0} Type:{1} Description:{2}",
                                                   m_venueID, m_venueType, m_displayString));

                if (m_rulesList.ContainsKey(tempAdapterType))
                {
                    VerboseLogger.Instance.Log(String.Format("Evaluating rule for adapter type:" + tempAdapterType));

                    VENUE_DISCOVERY_RETURN_CODES retCode = m_rulesList[tempAdapterType].EvaluateRule(adapterProperties, connectedNetwork, localLookupOnly, disableTSLogging);
                    if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        // m_displayString stays null when the XML had no message, so a success can
                        // return a null display message.
                        venueDisplayMsg = m_displayString;
                        venueID = m_venueID;
                        venueType = m_venueType;
                    }
                    else
                    {
                        venueDisplayMsg = String.Empty;
                        venueID = String.Empty;
                        venueType = String.Empty;
                    }
                    return retCode;

                }
                else
                {
                    VerboseLogger.Instance.Log(String.Format("No adapter specific rules configured for adapterType= {0}",
                                                       adapterType));

                    VerboseLogger.Instance.Log(String.Format("Checking for rules configured with adapterType=any"));

                    //************  Evaluation of Venue configured for ADAPTER TYPE= ANY  ************
                    if (m_rulesList.ContainsKey("any"))
                    {
                        // The fallback key is the literal lowercase "any", so it matches only
                        // rules whose adapterType attribute is written that way.
                        VENUE_DISCOVERY_RETURN_CODES retCode = m_rulesList["any"].EvaluateRule(adapterProperties, connectedNetwork, localLookupOnly, disableTSLogging);
                        if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                        {
                            venueDisplayMsg = m_displayString;
                            venueID = m_venueID;
                            venueType = m_venueType;
                        }
                        else
                        {
                            venueDisplayMsg = String.Empty;
                            venueID = String.Empty;
                            venueType = String.Empty;
                        }
                        return retCode;
                    }
                    VerboseLogger.Instance.Log(String.Format("Venue: No rule to evaluate for adapter " + tempAdapterType));
                    //This could be a common error where venue only cinfigured with explicit 
                    // adapter type and we are scanning for an adapter for wchich venue was not
                    // configured. No need of error message here.
                    m_log.Info("Venue: No rule to evaluate for adapter " + tempAdapterType);
                    // Returned when neither the adapter's type nor "any" has a rule; VenueManager
                    // then moves on to its next venue.
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NO_RULE_FOR_ADAPTER;

                }
            }
            catch (Exception Ex)
            {
                m_log.Error("Venue: Exception {0}", new object[] { Ex.Message });
                venueID = String.Empty;
                venueDisplayMsg = String.Empty;
                venueType = String.Empty;
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
       }
    }
}
