/*
 * Parses an XML rule made of a pass score and a run of condition elements, then scores a network
 * adapter against it. Initialize hands the XML to parseRulesString, which reads the score and
 * builds one Condition per element, giving each the stored adapter type; only a complete parse
 * marks the rule ready. EvaluateRule must follow a successful Initialize: it asks each Condition,
 * in document order, for a score, adds the scores up and reports success as soon as the running
 * total reaches the pass score. Failures, thrown exceptions included, come back as return codes
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    public class DiscoveryCriteria : IDiscoveryCriteria
    {
        /// <summary>
        /// Absolute XPath paths from the document root, so the rule XML must have DiscoveryCriteria
        /// as its root element; the Condition path only locates the first condition.
        /// </summary>
        private const string _RULE_PASS_SCORE = "/DiscoveryCriteria/PassScore";
        private const string _RULE_CONDITION = "/DiscoveryCriteria/Condition";

        //List of conditions in this rule
        private List<Condition> m_conditions;

        //Passing score for this rule
        private int m_passScore;

        //Unique rule identifier
        private string m_ruleID;

        //Is rule initialized
        private bool m_initializationDone;

        /// <summary>
        /// Set by Initialize and handed unchanged to every Condition.Initialize call, so it must be
        /// set before parsing starts.
        /// </summary>
        private string m_adapterType;

        //Logging instance
        private IAppLog m_log;

        /// <summary>
        /// The rule starts unusable: EvaluateRule refuses to run until Initialize has succeeded.
        /// </summary>
        public DiscoveryCriteria()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
            m_initializationDone = false;
        }

        #region Interface Functions

        /// <summary>
        /// Only a non-empty ID replaces the stored one; null or empty returns false and keeps any
        /// earlier ID. Here the ID appears only in verbose log lines.
        /// </summary>
        public bool SetRuleID(string ruleID)
        {
            if (!string.IsNullOrEmpty(ruleID))
            {
                m_ruleID = ruleID;
                return true;
            }

            return false;
        }
   
        public VENUE_DISCOVERY_RETURN_CODES Initialize(string ruleString,string adaptType)
        {
            try
            {
                // A second call after success returns SUCCEEDED without reading the new rule
                // string or adapter type, so the first successful rule stays in force.
                if (m_initializationDone)
                {
                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                }

                if (string.IsNullOrEmpty(ruleString))
                {
                    m_log.Info("Rule: Rule string is Empty or NULL");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }

                //Initialize list of conditions
                m_conditions = new List<Condition>();
                // Reset before every parse attempt so that conditions left behind by an earlier
                // failed attempt are discarded.
                m_passScore = 0;

                m_adapterType = adaptType;
                String rulesString = ruleString;

                VENUE_DISCOVERY_RETURN_CODES ret = parseRulesString(rulesString);

                // On a failed parse the flag stays false, so EvaluateRule keeps returning
                // ERROR_INITIALIZATION_NOT_DONE and a later Initialize may try again.
                if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    m_initializationDone = true;
                else
                    m_log.Info("Condition: Error in parsing condition string" + rulesString);
                
               return ret;

            }
            catch (Exception e)
            {
                m_log.Error("Condition: Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        } 

        /// <summary>
        /// Returns the first error met: missing or empty pass score, no Condition element, or the
        /// failure code of a Condition. Malformed XML, as an exception from LoadXml, becomes
        /// FAILED.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES parseRulesString(String ruleString)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the rule text are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(ruleString);

                //Get pass score
                XmlNode passScoreNode = xmlDoc.SelectSingleNode(_RULE_PASS_SCORE);

                if (passScoreNode != null && passScoreNode.InnerText != string.Empty)
                {
                    // Convert.ToInt16 throws for non-numeric text or values outside -32768 to
                    // 32767; the catch below turns that into FAILED rather than
                    // ERROR_INVALID_PASS_SCORE.
                    m_passScore = Convert.ToInt16(passScoreNode.InnerText);
                }
                else
                {
                    m_log.Info("Rule: Pass score not found");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_PASS_SCORE;
                }

                // A successful parse therefore always holds at least one condition, because the
                // walk starts from an element found by this query.
                XmlNode conditionNode = xmlDoc.SelectSingleNode(_RULE_CONDITION);

                if (conditionNode == null)
                {
                    m_log.Info("Rule: no condition data");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NO_CONDITION_DATA_FOR_RULES;
                }

                while (conditionNode != null)
                {
                    if (conditionNode.NodeType != XmlNodeType.Element)
                    {
                        conditionNode = conditionNode.NextSibling;
                        continue;
                    }
                    Condition conditionObj = new Condition();

                    VENUE_DISCOVERY_RETURN_CODES ret = conditionObj.Initialize(conditionNode.OuterXml, m_adapterType);

                    if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_conditions.Add(conditionObj);
                    }
                    else
                    {
                        // Conditions already added stay in the list, but the rule is not marked
                        // initialized, so they are never evaluated.
                        return ret;
                    }

                    // Every following element sibling is treated as a condition, whatever its
                    // name; comments are skipped above. Siblings are expected to be Conditions.
                    conditionNode = conditionNode.NextSibling;
                }

                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                m_log.Error("Rule: Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Example: pass score 5 and conditions scoring 3, 0 and 2 give running totals 3, 3 and 5,
        /// so the rule passes on the third; with scores 3 and 1 it ends at 4 and returns FAILED. A
        /// condition that returns anything but SUCCEEDED stops evaluation and its code is returned
        /// as is.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES EvaluateRule(INETAdapterAddressProperties adapterProperties, 
                                                        String connectedNetwork,
                                                        bool localLookupOnly,
                                                        bool disableTSLogging)
        {
            try
            {
                int score = 0;
                int individualScore = 0;
                if (!m_initializationDone)
                {
                    m_log.Info("Rule: Rule Not initialized");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE;
                }

                VerboseLogger.Instance.Log(string.Format("Evaluating conditions for rule ID:{0} PassScore:{1}", 
                                          m_ruleID,m_passScore));

                for (int index = 0; index < m_conditions.Count; index++)
                {
                    VENUE_DISCOVERY_RETURN_CODES ret = m_conditions[index].EvaluateCondition(adapterProperties, 
                                                                                            connectedNetwork, 
                                                                                            localLookupOnly,
                                                                                            disableTSLogging,
                                                                                            out individualScore);

                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        return ret;
                    }
                    else
                    {
                        score += individualScore;
                        VerboseLogger.Instance.Log(string.Format("Current Score = {0}",score));
                    }

                    // Checked after each condition, so later conditions are skipped once the total
                    // is reached; a pass score of 0 or less passes on the first condition that
                    // returns a score of 0 or more.
                    if (score >= m_passScore)
                    {
                        VerboseLogger.Instance.Log(string.Format("Rule ID:{0}  Status:Passed",
                            m_ruleID));
                        m_log.Info("Rule: Passed");

                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }

                    individualScore = 0;
                }

                VerboseLogger.Instance.Log(string.Format("Rule ID:{0}  Status:Failed", 
                    m_ruleID));
                // Reached only when every condition succeeded but their total stayed below the
                // pass score.
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            catch (Exception e)
            {
                m_log.Error("Rule: Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }
        #endregion
    }
}
