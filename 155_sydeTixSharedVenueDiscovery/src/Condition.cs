/*
 * Turns one XML condition definition into a scored test that a venue-discovery caller can run
 * against a network adapter. Initialize stores the adapter type and hands the string to
 * parseConditionString, which fills in the ID, score, resource type and resource name; only a
 * fully successful parse marks the object ready. EvaluateCondition then asks OpcodeFactory for the
 * handler named by the resource type. It passes that handler the shared CONDITION_PARAMS with the
 * current adapter and network filled in, and reports the configured score on a pass or 0
 * otherwise. Initialize must succeed before EvaluateCondition, which otherwise returns
 * ERROR_INITIALIZATION_NOT_DONE.
 */
using System;
using System.Xml;

namespace sydeTix.Shared.VenueDiscovery
{   
    public class Condition : ICondition
    {
        /// <summary>
        /// XPath paths and attribute names read from the condition XML; a string accepted by the
        /// parser has a Condition root with name and score attributes and non-empty ResourceType
        /// and ResourceName children.
        /// </summary>
        const string _CONDITION_ROOT = @"/Condition";
        const string _ID = "name";
        const string _CONDITION_SCORE = "score";
        const string _OPCODE = @"/Condition/ResourceType";
        const string _DATA = @"/Condition/ResourceName";

        string m_Opcode;
        int m_conditionScore;
        string m_conditionID;
        /// <summary>
        /// Parameter block built once in Initialize and reused by every evaluation;
        /// EvaluateCondition overwrites its adapter and network fields on each call, while
        /// Datasource and Data keep their parsed values.
        /// </summary>
        CONDITION_PARAMS m_inputParams;

        /// <summary>
        /// Set only after a complete successful parse; it guards EvaluateCondition and turns
        /// repeated Initialize calls into no-ops.
        /// </summary>
        bool m_initializationDone;
        sydeTix.Logger.IAppLog m_log ;

        /// <summary>
        ///  Constructor
        /// </summary>
        public Condition()
        {
            m_initializationDone = false;
            m_log = new sydeTix.Logger.AppLog("", true);
        }

        /// <summary>
        /// Initialization function 
        /// Parses the condition string and initializes the member variables of the object accordingly
        /// </summary>
        /// <param name="conditionString">Condition string</param>
        /// <param name="adapterType">Adapter Type</param>
        /// <returns>VENUE_DISCOVERY_RETURN_CODES</returns>
        public VENUE_DISCOVERY_RETURN_CODES Initialize(string conditionString, string adapterType)
        {
            try
            {
                // Once initialized, a later call returns SUCCEEDED without parsing the new string
                // or taking the new adapter type.
                if (m_initializationDone  == true)
                {
                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                }
                if (String.IsNullOrEmpty(conditionString)) 
                {
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }

                // Reset before parsing so that values left by an earlier failed attempt are
                // cleared; the flag stays false after a failure, so Initialize can be called
                // again.
                m_Opcode = string.Empty;
                m_conditionID = string.Empty;
                m_conditionScore = 0;
                m_inputParams = new CONDITION_PARAMS();
                m_inputParams.AdapterType = adapterType;

                string locConditionString = conditionString;

                VENUE_DISCOVERY_RETURN_CODES ret;
                ret = parseConditionString(locConditionString);
                if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    m_initializationDone = true;
                }
                else
                {
                    m_log.Info("Condition: Error in parsing condition string" + locConditionString);
                }

                return ret;
            }
            catch (Exception e)
            {
                m_log.Error("Condition: Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Used to parse the Condition string and initialize the member variables such as
        /// conditionID, Probe Type etc
        /// </summary>
        /// <param name="conditionString">Condition string</param>
        private VENUE_DISCOVERY_RETURN_CODES parseConditionString(string conditionString)
        {
            try
            {

                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps LoadXml from fetching external DTDs or entities referenced
                // by the string.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(conditionString);

                // If the root element is not Condition, this is null and the attribute lookup
                // below throws, which the catch turns into FAILED.
                XmlNode rootNode = xmlDoc.SelectSingleNode(_CONDITION_ROOT);

                if (rootNode.Attributes[_ID] != null)
                {
                    m_conditionID = rootNode.Attributes[_ID].Value;
                }
                else
                {
                    m_log.Info("Condition: Condition ID not found");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_CONDITION_ID;
                }
               
                if (rootNode.Attributes[_CONDITION_SCORE] != null)
                {
                    // Convert.ToInt16 accepts only -32768 to 32767; a non-numeric or out-of-range
                    // score throws and ends in FAILED. For example, score="40" stores 40.
                    m_conditionScore = Convert.ToInt16(rootNode.Attributes[_CONDITION_SCORE].Value);
                }
                else
                {
                    m_log.Info("Condition:Condition Score not found");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_CONDITION_SCORE;
                }

                // Always resource, so the opcode handlers treat ResourceName as an ID to look up
                // through ResourceManager rather than as literal static data.
                m_inputParams.Datasource = "resource";
                XmlNode Opcode = xmlDoc.SelectSingleNode(_OPCODE);

                // The resource type text later selects the handler in OpcodeFactory; a missing or
                // empty element rejects the condition.
                if (Opcode != null && Opcode.InnerText != string.Empty)
                {
                    m_Opcode = Opcode.InnerText;
                }
                else
                {
                    m_log.Info("Condition:Condition opcode not found");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_CONDITION_SCORE;
                }

                XmlNode Data = xmlDoc.SelectSingleNode(_DATA);
                if (Data != null && Data.InnerText != string.Empty)
                {
                    m_inputParams.Data = Data.InnerText;
                }
                else
                {
                    m_log.Info("Condition:Condition Data not found");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_DATA_NODE;
                }
              
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                m_log.Error("Condition: Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Evaluates a condition and calculates the score associated with it. If the condition is a probe,
        /// the probe is called. It returns a 0 if the condition fails and the condition score if the condition succeeds
        /// </summary>
        /// <param name="adapterProperties">Adapter Property associated with the evaluating resource</param>
        /// <param name="connectedNetwork">Current connected network</param>
        /// <param name="localLookupOnly">flag indicating if only local lookups are to be performed</param>
        /// <param name="disableTSLogging">flag indicating if troubleshooting is to be disabled</param>
        /// <param name="score">Output parameter for the condition score</param>
        /// <returns>VENUE_DISCOVERY_RETURN_CODES</returns>
        public VENUE_DISCOVERY_RETURN_CODES EvaluateCondition( galroLor.INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly,bool disableTSLogging, out int score)
        {
            try
            {
                // Assigned first so that every return path, including the early ones, reports 0.
                score = 0;
               if (!m_initializationDone)
                {
                    m_log.Info("Condition: Condition Not initialized");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE;
                }

                VENUE_DISCOVERY_RETURN_CODES ret = VENUE_DISCOVERY_RETURN_CODES.FAILED;

                IOpcodeInterface opcode = null;
                // The handler is fetched from the factory on each evaluation rather than kept
                // between calls.
                ret = OpcodeFactory.OpcodeFactoryInstance.GetOpCode(m_Opcode, ref opcode);
                if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    m_log.Info("Condition: Failed to get opcode instance");
                    score = 0;
                    return ret;
                }

                sydeTix.galroLor.VerboseLogger.Instance.Log("......................................................................");
                sydeTix.galroLor.VerboseLogger.Instance.Log(string.Format("Evaluating Condition ID:{0} ResouceType:{1} LookupType:{2}", m_conditionID, m_Opcode, opcode.GetOpcodeProbeType().ToString()));

                // When only local lookups are allowed, a handler of any other probe type is
                // skipped: the score is 0 but the result is SUCCEEDED, so callers see no error.
                if (localLookupOnly == true && opcode.GetOpcodeProbeType() != OpcodeProbeType.LOCAL)
                {
                    score = 0;
                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                }
                
               
                m_inputParams.AdapterProperty = adapterProperties;
                m_inputParams.ConnectedNetwork = connectedNetwork;
                // Success from the handler means the condition held; any other code, including
                // errors, counts as a plain fail with score 0. For example, a score attribute of
                // 40 and a succeeding handler give a score of 40.
                ret = opcode.Execute(m_inputParams, disableTSLogging);
                if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    score = m_conditionScore;
                }
                else
                {
                    score = 0;
                }
                     
                // The Passed/Failed trace depends on the score, so a condition configured with a
                // score of 0 or less logs Failed even when its handler succeeded.
                if ( score > 0)
                {
                     sydeTix.galroLor.VerboseLogger.Instance.Log(string.Format("Condition Evaluation Status : Passed  ConditionScore={0}",score));
                }
                else
                {
                    sydeTix.galroLor.VerboseLogger.Instance.Log(string.Format("Condition Evaluation Status : Failed"));
                }
                sydeTix.galroLor.VerboseLogger.Instance.Log("......................................................................");
                // The return value reports only that evaluation ran; whether the condition held is
                // carried by score alone.
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                m_log.Error("Condition: Exception {0}", e.Message);
                score = 0;
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

    }
}
