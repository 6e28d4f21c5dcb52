using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.MB;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.Utils;
using sydeTix.BasicStructs;
using System;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.AdapterCommon;


namespace sydeTix.DeviceAPI
{

    /// <summary>
    /// This class provides the methods to invoke the actions that control the behavior of the user's Mobile Broadband Radio device, such as configuring the type of bands and Network Mode,
    /// getting the status of the device etc. These methods inturn calls appropriate ADAPTER Layer methods to do the job.
    /// This class abstracts the underlying device from the user. It is responsible for checking
    /// with config manager if user is allowed to perform the tasks listed. It sends the command to the active MB adapter
    /// and returns a result code to the caller indicating the status of the operation. 
    /// </summary>
    public class SubMobileDataManager : ISubMobileDataManager
    {
        #region Methods


        /// <summary>
        /// Gets the instance of the SubMobileDataManager object. This static method allows the class to manage it own singleton.
        /// </summary>
        /// <returns> Returns the instance of <CODE>SubMobileDataManager</CODE> object.</returns>
        public static ISubMobileDataManager GetInstance()
        {
            // Always returns the same instance, created in the static field initializer.
            return _instance;
        }

        /// <summary>
        /// Check if band selection is allowed as per policy
        /// </summary>
        /// <returns>True, if band selection is allowed, False otherwise</returns>
        private bool IsBandSelectionAllowed()
        {
            // The starting value is overwritten on every path: by the policy answer, or by false
            // if policy lookup throws MBException. Policy errors therefore deny band selection
            // rather than allow it.
            bool allowBandSelect = true;
            try
            {
                allowBandSelect = ConfigManager.ConfigManagerInstance.IsBandSelectionAllowed();
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                allowBandSelect = false;
            }
            return allowBandSelect;
        }

        /// <summary>
        /// This method returns the device's supported Band list.
        /// </summary>
        /// <param name="bandList"> Band types supported by the device, with their bearer types.
        /// If the device does not support Band types, an empty list is passed along and the return code indicates the reason.</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList)
        {
            // Callers always get a non-null dictionary. It stays empty on every path except
            // SUCCESS.
            bandList = new Dictionary<EnumBandType, EnumBearerType>();

            // new EnumMBReturnCodes() is the enum's zero value. It is returned as-is on any path
            // below that assigns nothing.
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            if (IsBandSelectionAllowed())
            {
                // Call MB Adapter method to obtains the Band list. 
                MBAdapter mbAdapter = null;
                if (GetActiveMBAdapter(out mbAdapter))
                {
                    // When an adapter is reported but the cast gave null, no branch sets retCode,
                    // so it keeps the default value from new EnumMBReturnCodes() and the band list
                    // stays empty.
                    if (mbAdapter != null)
                    {
                        try
                        {
                            // Support is checked before reading the list. Devices without band
                            // support return DEVICE_BAND_SELECTION_NOT_SUPPORTED together with the
                            // empty list created above.
                            if (mbAdapter.IsBandTypeSupported() == true)
                            {
                                retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                                bandList = mbAdapter.GetBandlist();
                            }
                            else
                            {
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                                _log.Info("DeviceUtility :GetBandList . MB device does not support band type");
                            }

                        }
                        catch (MBException mbe)
                        {
                            _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                            retCode = EnumMBReturnCodes.ERROR_FAIL;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
            }

            return retCode;
        }


        /// <summary>
        /// This method sets the specified Band Types of a MB device.
        /// </summary>
        /// <param name="bandType"> Band type</param>
        /// <returns>Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes SetBandType(EnumBandType bandType)
        {
            // Stays at the zero value if the adapter is null or if SetBand returns false; SUCCESS
            // is set only when SetBand reports true.
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            // NONE is rejected before any policy or device call, so it is logged and returns
            // FAILED even when no adapter is present.
            if (bandType == EnumBandType.RADIOBAND_NONE)
            {
                _log.Info("DeviceUtility :SetBandType .Invalid band type specified");
                return EnumMBReturnCodes.ERROR_FAIL;
            }

            if (IsBandSelectionAllowed())
            {
                // Call MB Adapter method to set the band. 
                MBAdapter mbAdapter = null;
                if (GetActiveMBAdapter(out mbAdapter))
                {
                    if (mbAdapter != null)
                    {
                        try
                        {
                            if (mbAdapter.IsBandTypeSupported() == true)
                            {
                                // A false result from the device does not set FAILED; retCode
                                // keeps its default value.
                                if (mbAdapter.SetBand(bandType))
                                {
                                    retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                                }
                            }
                            else
                            {
                                _log.Info("DeviceUtility :SetBandType . MB device does not support band type");
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                            }
                        }
                        catch (MBException mbe)
                        {
                            _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                            retCode = EnumMBReturnCodes.ERROR_FAIL;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
            }

            return retCode;
        }


        /// <summary>
        /// Checks whether band selection is allowed by policy and supported by the device.
        /// </summary>
        /// <returns>Result code indicating the status of the operation</returns>
        public EnumMBReturnCodes EnableBandSelection()
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            MBAdapter mbAdapter = null;

            // Unlike GetBandList, the adapter is looked up before policy, so a missing adapter
            // reports MB_UNAVAILABLE even when policy forbids band selection.
            if (GetActiveMBAdapter(out mbAdapter))
            {
                if (mbAdapter != null)
                {
                    try
                    {
                        if (IsBandSelectionAllowed())
                        {
                            if (mbAdapter.IsBandTypeSupported())
                            {
                                retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                            }
                            else
                            {
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                            }
                        }
                        else
                        {
                            retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                        }
                    }
                    catch (MBException mbe)
                    {
                        _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                        retCode = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
            }

            return retCode;
        }

        /// <summary>
        /// This method returns the current Band type of the specified MB device.
        /// </summary>
        /// <param name="bandType"> Band type</param>
        /// <returns>Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            // NONE is returned with every non-SUCCESS code.
            bandType = EnumBandType.RADIOBAND_NONE;

            try
            {
                // Call MB Adapter method to obtain the current band. 
                MBAdapter mbAdapter = null;
                if (GetActiveMBAdapter(out mbAdapter))
                {
                    if (mbAdapter != null)
                    {
                        // CurrentBand is read without a policy check, so the current band can be
                        // read even when band selection is forbidden.
                        bandType = mbAdapter.CurrentBand;
                        retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;

        }


        /// <summary>
        /// This method returns the band selection preferred by the user.
        /// </summary>
        /// <param name="bandType"> Preferred Band type</param>
        /// <returns>Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            bandType = EnumBandType.RADIOBAND_NONE;
            try
            {
                if (IsBandSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    // The adapter is checked for null before DeviceInfo is read here.
                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // The saved preference is keyed by the adapter's device Id string. A false
                        // result from ConfigManager leaves retCode at its default value.
                        if (ConfigManager.ConfigManagerInstance.GetUserPrefMBBandSelection(out bandType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }

        /// <summary>
        /// This method saves the user prefered Band selection and reloads the user preferences of the MB device.
        /// </summary>
        /// <param name="bandType"> Preferred Band type</param>
        /// <returns>Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType)
        {

            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            // NONE is rejected up front with FAILED, before policy or adapter checks, so nothing
            // is saved for it.
            if (bandType == EnumBandType.RADIOBAND_NONE)
            {
                _log.Info("DeviceUtility :SaveUserPrefBearerSelection .Invalid Radio band specified");
                return EnumMBReturnCodes.ERROR_FAIL;
            }

            try
            {
                if (IsBandSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // The preference is keyed by the adapter's device Id string, so each modem
                        // keeps its own saved band.
                        if (ConfigManager.ConfigManagerInstance.SaveUserPrefBandSelection(bandType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            // The reload runs only after a successful save, so the per-device
                            // preferences in use match what was just stored. A failed save leaves
                            // retCode at its default value.
                            ConfigManager.ConfigManagerInstance.ReloadUserPrefByDevice(mbAdapter.DeviceInfo.Id.ToString());
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }


        /// <summary>
        /// Checks if user is allowed to performa any mobile roaming activity.
        /// </summary>
        /// <returns>True, if roaming is allowed, False otherwise </returns>
        public bool IsRoamingAllowed()
        {
            // Policy answer only: no adapter is consulted, and MBException from ConfigManager is
            // not caught here.
            return ConfigManager.ConfigManagerInstance.IsRoamingAllowed();
        }

        /// <summary>
        /// This method returns the device's supported Bearer list.
        /// </summary>
        /// <param name="bearerList"> Bearer types supported by the device.
        /// If the device does not support Bearer types, an empty list is passed along and the return code indicates the reason.</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList)
        {
            // Callers always get a non-null list. It stays empty unless the device supports bearer
            // types.
            bearerList = new List<EnumBearerType>();

            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            if (IsBearerSelectionAllowed())
            {
                // Call MB Adapter method to obtains the bearer list. 
                MBAdapter mbAdapter = null;
                if (GetActiveMBAdapter(out mbAdapter))
                {
                    if (mbAdapter != null)
                    {
                        try
                        {

                            // Support is checked before the list is read, so unsupported devices
                            // report DEVICE_BEARER_SELECTION_NOT_SUPPORTED and not an empty
                            // SUCCESS.
                            if (mbAdapter.IsBearerTypeSupported() == true)
                            {
                                retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                                bearerList = mbAdapter.GetBearerList();

                            }
                            else
                            {
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                                _log.Info("DeviceUtility :GetBearerList . MB device does not support bearer type");
                            }

                        }
                        catch (MBException mbe)
                        {
                            _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                            retCode = EnumMBReturnCodes.ERROR_FAIL;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
            }

            return retCode;
        }

        /// <summary>
        /// This method sets the specified Bearer Types of a MB device.
        /// </summary>
        /// <param name="bearerType"> Bearer type</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes SetBearerType(EnumBearerType bearerType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            if (IsBearerSelectionAllowed())
            {
                // Call MB Adapter method to set the bearer type. 
                MBAdapter mbAdapter = null;
                if (GetActiveMBAdapter(out mbAdapter))
                {
                    if (mbAdapter != null)
                    {
                        try
                        {
                            if (mbAdapter.IsBearerTypeSupported() == true)
                            {
                                // A false result leaves retCode at its default value; FAILED is
                                // set only by MBException.
                                if (mbAdapter.SetBearerType(bearerType))
                                {
                                    retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                                }
                            }
                            else
                            {
                                _log.Info("DeviceUtility :SetBearerType . MB device does not support bearer type");
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                            }

                        }
                        catch (MBException mbe)
                        {
                            _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                            retCode = EnumMBReturnCodes.ERROR_FAIL;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
            }

            return retCode;
        }


        /// <summary>
        /// Checks whether bearer selection is allowed by policy and supported by the device.
        /// </summary>
        /// <returns>Result code indicating the status of the operation</returns>
        public EnumMBReturnCodes EnableBearerSelection()
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            MBAdapter mbAdapter = null;
            // Adapter lookup comes before the policy check, so MB_UNAVAILABLE wins over
            // FEATURE_NOT_ALLOWED in this method.
            if (GetActiveMBAdapter(out mbAdapter))
            {
                if (mbAdapter != null)
                {
                    try
                    {
                        if (IsBearerSelectionAllowed())
                        {
                            if (mbAdapter.IsBearerTypeSupported())
                            {
                                retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                            }
                            else
                            {
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                            }

                        }
                        else
                        {
                            retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                        }
                    }
                    catch (MBException mbe)
                    {
                        _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                        retCode = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
            }

            return retCode;
        }

        /// <summary>
        /// This method returns the bearer type selected by the user.
        /// </summary>
        /// <param name="bearerType"> Preferred Bearer type</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            bearerType = EnumBearerType.TYPE_AUTOMATIC;
            try
            {
                if (IsBearerSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    // The adapter is checked for null before DeviceInfo is read.
                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // The preference is read per device Id. A false result keeps the NONE
                        // default set above.
                        if (ConfigManager.ConfigManagerInstance.GetUserPrefMBBearerSelection(out bearerType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }

                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }


        /// <summary>
        /// Method to save the user prefered Bearer selection and reload the user preferences of the MB device.
        /// Check for the ReturnCodes for the return status.
        /// </summary>
        /// <param name="bearerType">MB bearer type preference of the user</param>
        /// <returns>Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            try
            {
                if (IsBearerSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // Unlike the band save, no NONE check is made here, so NONE is passed to
                        // ConfigManager as given.
                        if (ConfigManager.ConfigManagerInstance.SaveUserPrefMBBearerSelection(bearerType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            // Reloads only after a successful save, so the device's active
                            // preferences pick up the new bearer.
                            ConfigManager.ConfigManagerInstance.ReloadUserPrefByDevice(mbAdapter.DeviceInfo.Id.ToString());
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }



        /// <summary>
        /// This method returns the Radio state (On/Off) selected by the user.
        /// </summary>
        /// <param name="mbRadioType"> Preferred Radio type</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes GetUserPrefMBRadioSelection(out EnumRadioState mbRadioType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            // UNDEFINED is what callers receive on every non-SUCCESS path unless ConfigManager has
            // assigned a value.
            mbRadioType = EnumRadioState.Undefined;
            try
            {
                if (IsMBRadioSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // The preference is read per device Id. A false result leaves the state
                        // UNDEFINED unless ConfigManager assigned it.
                        if (ConfigManager.ConfigManagerInstance.GetUserPrefMBRadioSelection(out mbRadioType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }

        /// <summary>
        /// Method to save the user prefered Radio state (On/Off) and reload the user preferences of the MB device.
        /// Check for the ReturnCodes for the return status.
        /// </summary>
        /// <param name="mbRadioType">MB Radio state (On/Off) preference of the user</param>
        /// <returns> Result code indicating the status of the operation </returns>
        public EnumMBReturnCodes SaveUserPrefMBRadioSelection(EnumRadioState mbRadioType)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            try
            {
                if (IsMBRadioSelectionAllowed())
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // UNDEFINED is not filtered out; the state is passed to ConfigManager as
                        // given.
                        if (ConfigManager.ConfigManagerInstance.SaveUserPrefMBRadioSelection(mbRadioType, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            // Reloads only after a successful save, so the device's active
                            // preferences pick up the new radio state.
                            ConfigManager.ConfigManagerInstance.ReloadUserPrefByDevice(mbAdapter.DeviceInfo.Id.ToString());
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }


        /// <summary>
        /// Checks if user is allowed to change the Bearer on the device as per the policy.
        /// </summary>
        /// <returns>True, if preference changes are allowed, False otherwise</returns>
        private bool IsBearerSelectionAllowed()
        {
            // A failed policy lookup (MBException) denies bearer selection; the initial true is
            // never returned on its own.
            bool allowBearerSelect = true;
            try
            {
                allowBearerSelect = ConfigManager.ConfigManagerInstance.IsBearerSelectionAllowed();
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                allowBearerSelect = false;
            }
            return allowBearerSelect;
        }


        /// <summary>
        /// Checks if user is allowed to change the Radio (On/Off) on the device according to the policy.
        /// </summary>
        /// <returns>True, if preference changes are allowed, False otherwise</returns>
        private bool IsMBRadioSelectionAllowed()
        {
            // A failed policy lookup (MBException) denies radio state changes.
            bool allowMBRadioSelect = true;
            try
            {
                allowMBRadioSelect = ConfigManager.ConfigManagerInstance.IsMBRadioSelectionAllowed();
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                allowMBRadioSelect = false;
            }
            return allowMBRadioSelect;
        }

        /// <summary>
        /// Method to enable Network selection on the mobile device and get network lists selection capability
        /// </summary>
        /// <param name="allowedNetworks">out type containing the supported list of network modes</param>
        /// <returns>code indicating status</returns>
        public EnumMBReturnCodes EnableMBNetworkModeSelection(out List<EnumMBNetworkScanType> allowedNetworks)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            allowedNetworks = new List<EnumMBNetworkScanType>();
            MBAdapter mbAdapter = null;
            EnumMBNetworkScanType policyAllowedNetworks = new EnumMBNetworkScanType();
            // Policy is checked before the adapter lookup, so FEATURE_NOT_ALLOWED takes precedence
            // over MB_UNAVAILABLE here.
            if (!IsMBNetworkSelectionAllowed(out policyAllowedNetworks))
            {
                retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
            }
            else if (GetActiveMBAdapter(out mbAdapter))
            {
                if (mbAdapter != null)
                {
                    try
                    {
                        bool supportsNetworkListSelection = mbAdapter.IsMBNetworkModeSelectionSupported();
                        if (supportsNetworkListSelection)
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                            // The policy answer decides which scan types the caller may offer.
                            // SELECT_USER_PREFERENCE gives all three, MANUAL gives manual plus
                            // auto, and AUTO gives auto only. Auto is in every case, so the device
                            // can always be returned to automatic selection.
                            switch (policyAllowedNetworks)
                            {
                                case EnumMBNetworkScanType.AllNetworks:
                                    {
                                        //give user default
                                        allowedNetworks.Add(EnumMBNetworkScanType.AllNetworks);
                                        allowedNetworks.Add(EnumMBNetworkScanType.PreferredNetworks);
                                        allowedNetworks.Add(EnumMBNetworkScanType.HomeNetworks);
                                        break;
                                    }
                                case EnumMBNetworkScanType.HomeNetworks:
                                    {
                                        //give auto
                                        allowedNetworks.Add(EnumMBNetworkScanType.HomeNetworks);
                                        break;
                                    }
                                case EnumMBNetworkScanType.PreferredNetworks:
                                    {
                                        //give manual
                                        allowedNetworks.Add(EnumMBNetworkScanType.PreferredNetworks);
                                        allowedNetworks.Add(EnumMBNetworkScanType.HomeNetworks);
                                        break;
                                    }
                                // Any other policy value leaves allowedNetworks empty while
                                // retCode is still SUCCESS. Callers must handle an empty list on
                                // success.
                                default:
                                    break;

                            }
                        }
                        else
                        {
                            retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                        }
                    }
                    catch (MBException mbe)
                    {
                        _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                        retCode = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
            }

            return retCode;
        }

        /// <summary>
        /// Checks if user is allowed to perform Network selection on the device according to the policy
        /// </summary>
        /// <param name="allowedNetworks">Out structure containing allowed network modes</param>
        /// <returns>True, if preference changes are allowed, False otherwise</returns>
        private bool IsMBNetworkSelectionAllowed(out EnumMBNetworkScanType allowedNetworks)
        {
            bool allowNetworkSelect = true;
            // Seeds the out value before the call so it is assigned even if ConfigManager throws.
            // On MBException the method still returns false, so callers must not act on this value
            // then.
            allowedNetworks = EnumMBNetworkScanType.AllNetworks;
            try
            {
                allowNetworkSelect = ConfigManager.ConfigManagerInstance.IsMBNetworkSelectionAllowed(out allowedNetworks);
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                allowNetworkSelect = false;
            }
            return allowNetworkSelect;
        }

        /// <summary>
        /// This method stores the given Network Scan mode as the user's preference to the userpref file and reloads
        /// the user preferences of the mobile device
        /// </summary>
        /// <param name="scanModePref">User preference for the scan mode</param>
        /// <param name="prefNetworkNumber">User preference for the Network -> Only needed when the mode is set to MANUAL</param>
        /// <returns> Status of the method call</returns>
        public EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, String prefNetworkNumber)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            try
            {

                EnumMBNetworkScanType policyAllowedNetworks = new EnumMBNetworkScanType();
                // Only the allow/deny result matters here; the scan types the policy allows are
                // not checked against scanModePref.
                if (IsMBNetworkSelectionAllowed(out policyAllowedNetworks))
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // Saves the user prefered network scan mode
                        if (ConfigManager.ConfigManagerInstance.SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            // Reloads only after a successful save so the new scan mode applies to
                            // this device.
                            ConfigManager.ConfigManagerInstance.ReloadUserPrefByDevice(mbAdapter.DeviceInfo.Id.ToString());
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }

                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }
            return retCode;
        }

        /// <summary>
        /// This method returns the Network Mode selected by the user.
        /// </summary>
        /// <param name="scanModePref"> Preferred Network Mode</param>
        /// <param name="prefNetworkNumber">If available, the preferred network number</param>
        /// <returns> Result code indicating the status of the operation </returns>        
        public EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out String prefNetworkNumber)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            // These defaults (AUTO, empty number) are what callers see whenever the method does
            // not return SUCCESS, unless ConfigManager has already written the out values.
            scanModePref = EnumMBNetworkScanMode.Automatic;
            prefNetworkNumber = string.Empty;
            try
            {
                EnumMBNetworkScanType policyAllowedNetworks = new EnumMBNetworkScanType();
                if (IsMBNetworkSelectionAllowed(out policyAllowedNetworks))
                {
                    MBAdapter mbAdapter = null;

                    if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                    {
                        // Both out values come from the device's saved preferences, looked up by
                        // the adapter's device Id string.
                        if (ConfigManager.ConfigManagerInstance.GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber, mbAdapter.DeviceInfo.Id.ToString()))
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }

            return retCode;
        }

        /// <summary>
        /// This method sets the mobile device's network type to automatic i.e device should search and register automatically with the strongest available network
        /// </summary>
        /// <returns>Result code indicating the status of the operation</returns>
        public EnumMBReturnCodes SetAutomaticNetworkMode()
        {
            // All network mode changes go through SetNetworkMode, so they share one policy check,
            // adapter lookup and error mapping.
            return SetNetworkMode((o => o.SetAutomaticNetworkMode()));
        }

        /// <summary>
        /// Method to retrieve the roaming status of the device on the Network Provider it is currently registered on
        /// </summary>
        /// <param name="roamingStatus">enum containing roaming status (ON/OFF) if available</param>
        /// <returns>return indicating status of API call</returns>
        public EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus)
        {
            // No policy check is made: roaming status is read whenever an adapter is present.
            return GetMBAdapterValue(o => o.GetCurrentMBNetworkRoamingStatus(), out roamingStatus);
        }

        /// <summary>
        /// Method to get the roaming status of the device on a specific network
        /// </summary>
        /// <param name="networkNumber">PLMN ID (number without the special PLMN id characters) of the network being queried about</param>
        /// <param name="roamingStatus">enum containing roaming status (ON/OFF) if available</param>
        /// <returns>return indicating status of API call</returns>
        public EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus)
        {
            // networkNumber goes to the adapter unchecked; null or empty values are handled only
            // by the adapter.
            return GetMBAdapterValue(o => o.GetMBNetworkRoamingStatus(networkNumber), out roamingStatus);
        }

        /// <summary>
        /// Helper method to get a value from the active MB adapter
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="getStatus">Function to be executed on the MB adapter</param>
        /// <param name="value">out value</param>
        /// <returns>Result code indicating the status of the operation</returns>
        private EnumMBReturnCodes GetMBAdapterValue<T>(Func<MBAdapter, T> getStatus, out T value)
        {
            // FAILED stays as the result when the adapter lookup succeeds but yields null; value
            // then stays default(T).
            var retCode = EnumMBReturnCodes.ERROR_FAIL;
            value = default(T);
            try
            {
                MBAdapter mbAdapter;
                if (!GetActiveMBAdapter(out mbAdapter))
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                else if (mbAdapter != null)
                {
                    // Only MBException is caught. Any other exception from the delegate reaches
                    // the caller.
                    value = getStatus(mbAdapter);
                    retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }
            return retCode;
        }

        /// <summary>
        /// This method sets the device's network type to manual i.e device will search and register with the specified network identified by the input parameter
        /// Network number is expected to be in standard format i.e "PLMN + Operator Code" for GSM Networks.
        /// Note: Network number can be retrieved using GetScannedMBNetworks.
        /// </summary>
        /// <param name="networkNumber">Network Number</param>
        /// <returns>Result code indicating the status of the operation</returns>
        public EnumMBReturnCodes SetManualNetworkMode(String networkNumber)
        {
            var retCode = EnumMBReturnCodes.ERROR_FAIL;
            // A blank number fails before any policy check, so the caller gets FAILED and not
            // FEATURE_NOT_ALLOWED.
            if (string.IsNullOrEmpty(networkNumber))
            {
                _log.Info("DeviceAPI : SetManualNetworkMode.Network number is null or empty");
            }
            else
            {
                // The adapter call is reached only with a non-empty number; null or empty input
                // returns FAILED without consulting policy or the adapter.
                retCode = (SetNetworkMode(o => o.SetManualNetworkMode(networkNumber)));
            }
            return retCode;
        }

        /// <summary>
        /// Helper method to handle setting network mode on the MBAdapter
        /// </summary>
        /// <param name="setNetworkModeOnAdapter">Action to be executed on the MB adapter</param>
        /// <returns>Result code indicating the status of the operation</returns>
        private EnumMBReturnCodes SetNetworkMode(Func<MBAdapter, bool> setNetworkModeOnAdapter)
        {
            var retCode = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                EnumMBNetworkScanType policyAllowedNetworks;

                MBAdapter mbAdapter;
                // The allowed scan types the policy returns are not consulted; any allowed policy
                // lets both automatic and manual mode be set.
                if (!IsMBNetworkSelectionAllowed(out policyAllowedNetworks))
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
                else if (!GetActiveMBAdapter(out mbAdapter))
                {
                    retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
                else if (mbAdapter != null && setNetworkModeOnAdapter(mbAdapter))
                {
                    retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                }

            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }
            return retCode;
        }

        /// <summary>
        /// Scans available networks of the given network type.
        /// </summary>
        /// <param name="networkType">Scan type</param>
        /// <param name="mbNetworkList">List of available networks (if any)</param>
        /// <returns>Result code indicating the status of the operation</returns>
        public EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList)
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();
            // mbNetworkList stays null, not empty, on every path where the adapter is not reached,
            // so callers must check for null.
            mbNetworkList = null;
            try
            {
                // The policy's allowed scan types are not compared with networkType; any allowed
                // policy permits any scan type.
                EnumMBNetworkScanType policyAllowedNetworks = new EnumMBNetworkScanType();
                if (IsMBNetworkSelectionAllowed(out policyAllowedNetworks))
                {
                    MBAdapter mbAdapter = null;

                    // Here a missing adapter returns MB_UNAVAILABLE, while a present but null
                    // adapter ends with the default code.
                    if (GetActiveMBAdapter(out mbAdapter) == true)
                    {
                        // mbNetworkList is whatever the adapter writes, even when it returns
                        // false; SUCCESS is set only when it reports true.
                        if (mbAdapter != null && mbAdapter.GetScannedMBNetworks(networkType, out mbNetworkList))
                        {
                            retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                        }
                    }
                    else
                    {
                        retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                    }
                }
                else
                {
                    retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                }
            }
            catch (MBException mbe)
            {
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                retCode = EnumMBReturnCodes.ERROR_FAIL;
            }
            return retCode;
        }


        /// <summary>
        /// Used to check whether the current MB radio state of the device Hardware and Software Switch are ON or OFF.
        /// During Roaming session in some devices the RF switch is turned OFF even when Software switch is kept ON. This API distinguishes
        /// the States of both the switches separately indicating whether the MB device is in operational state of not... Check returned parameter values.
        /// </summary>
        /// <param name="currSWRadioState">Software(Notification driven) RF switching state of device.</param>
        /// <param name="currHWRadioState">Hardware RF switching state of device.</param>
        /// <returns>True if query successfully completed. False indicating adapter does not support MB or any unhandled exception during query. </returns>
        public bool GetMBRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState)
        {
            bool retVal = false;
            currSWRadioState = EnumRadioState.Undefined;
            currHWRadioState = EnumRadioState.Undefined;
            try
            {
                MBAdapter mbAdapter = null;

                // A true result with a null adapter is treated like no adapter here: both radio
                // states stay UNDEFINED and the method returns false.
                if (GetActiveMBAdapter(out mbAdapter) == true && mbAdapter != null)
                {
                    // Both states are passed by ref, so they stay UNDEFINED unless the adapter
                    // writes them. They may be filled even when the call returns false.
                    if (mbAdapter.GetMBRadioStateEx(ref currSWRadioState, ref currHWRadioState))
                    {
                        retVal = true;
                    }
                }
            }
            catch (MBException mbe)
            {
                // The exception is logged and swallowed; the caller sees only false with whatever
                // states were set before the throw.
                _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
            }

            return retVal;
        }

        /// <summary>
        /// Indicates whether the Mobile Radio switch supports extended control, i.e. whether the software and hardware
        /// radio states of the device can be reported separately.
        /// </summary>
        /// <returns>SUCCESS if the device supports extended radio control, otherwise a code indicating the reason.</returns>
        public EnumMBReturnCodes IsExMBRadioEnableCapable()
        {
            EnumMBReturnCodes retCode = new EnumMBReturnCodes();

            MBAdapter mbAdapter = null;
            // Adapter first, then policy, then device capability. Each failed step returns its own
            // code: MB_UNAVAILABLE, FEATURE_NOT_ALLOWED or DEVICE_RADIO_STATE_CHANGE_NOT_ALLOWED.
            if (GetActiveMBAdapter(out mbAdapter))
            {
                if (mbAdapter != null)
                {
                    try
                    {
                        if (IsMBRadioSelectionAllowed())
                        {
                            // Permission for this capability comes from the radio selection
                            // policy, not from a separate policy of its own.
                            if (mbAdapter.IsExMBRadioEnableCapable())
                            {
                                retCode = EnumMBReturnCodes.ERROR_SUCCESS;
                            }
                            else
                            {
                                retCode = EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
                            }

                        }
                        else
                        {
                            retCode = EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY;
                        }
                    }
                    catch (MBException mbe)
                    {
                        _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                        retCode = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            else
            {
                retCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
            }

            return retCode;

        }


        /// <summary>
        /// Used to check if profile configuration is enabled on the device
        /// </summary>
        /// <returns>True indicates device profile configuration is enabled</returns>
        public bool IsProfileConfigEnabled()
        {
            // False on every path except a successful adapter answer, including an exception or a
            // null adapter. No policy check is made.
            bool isProfileConfigEnabled = false;

            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(out mbAdapter))
            {
                if (mbAdapter != null)
                {
                    try
                    {
                        // Only MBException is caught here; other exceptions from the adapter reach
                        // the caller.
                        isProfileConfigEnabled = mbAdapter.IsProfileConfigEnabled();

                    }
                    catch (MBException mbe)
                    {
                        _log.Info("Exception thrown: Reason code {0}, Exception {1}", mbe.ReasonCode, mbe);
                        isProfileConfigEnabled = false;
                    }
                }
            }
            else
            {
                isProfileConfigEnabled = false;
            }

            return isProfileConfigEnabled;
        }
        #endregion


        #region Helper Methods

        /// <summary>
        /// This method returns the Activate MB Adapter.
        /// </summary>
        /// <param name="mbAdapter"> MB Adapter type</param>
        /// <returns>true, if an active MB adapter found. False, if no MB adapter is found</returns>
        private bool GetActiveMBAdapter(out MBAdapter mbAdapter)
        {
            // get the instance of the media manager
            IMSMediaManager mediaMgr = MSMediaManager.GetInstance;
            // Stays null if the media manager has no preferred MB adapter. returnValue then stays
            // false and callers report MB_UNAVAILABLE.
            GenericAdapter prefferedMBAdapter = null;
            bool returnValue = false;
            mbAdapter = null;

            // Get the preferred adapter by media
            if (mediaMgr.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out prefferedMBAdapter)
                    && prefferedMBAdapter != null)
            {
                // The preferred MB-media adapter may not be an MBAdapter, in which case "as"
                // yields null while this method still returns true. That is why callers test for a
                // null adapter separately from the boolean result.
                mbAdapter = prefferedMBAdapter as MBAdapter;
                returnValue = true;
            }

            return returnValue;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so all calls on the single instance share one logger.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Created once when the type is first used. The private constructor makes GetInstance the
        /// only way to get an instance, and every caller shares the same object.
        /// </summary>
        private static readonly SubMobileDataManager _instance = new SubMobileDataManager();

        private SubMobileDataManager()
        {
        }

        #endregion
    }
}
