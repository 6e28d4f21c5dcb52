/*
 * Gives callers one place to read and change a device's mobile broadband settings: bearer and band
 * selection, network scan mode, roaming, APN data, radio state and diagnostics. Every method that
 * talks to the device service uses the same pattern. It reads
 * DeviceServiceFactory.Instance.ServiceProxy fresh and calls it. On any exception it asks
 * ReInitializeProxy to rebuild the proxy and, if that reports true, tries exactly once more; a
 * second exception goes to HandleCommunicationException and the method returns its failure value.
 * The composite "Selection" methods combine a device call with a stored user preference, and on
 * set they apply the device value before saving the preference. Event subscriptions are handed
 * straight to MobilityEngineEventDispatcher.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Diagnostics.CodeAnalysis;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.EventDispatchAndSink;
using IAppLog = sydeTix.Logger.IAppLog;
using AppLog = sydeTix.Logger.AppLog;
namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// Holds no state of its own apart from the logger. Because each call re-reads
    /// DeviceServiceFactory.Instance.ServiceProxy rather than caching it, a proxy rebuilt by
    /// ReInitializeProxy in one method is the one the next call, in any method, will use.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed")]
    public class MobileDataManager : IMobileDataManager
    {
        /// <summary>
        /// Returns the current bearer along with the list of all available and 'may be allowed' bearer types.
        /// </summary>
        /// <param name="currentBearerType"></param>
        /// <param name="bearerTypes"></param>
        /// <returns></returns>
        public EnumMBReturnCodes GetBearerTypeSelection(out EnumBearerType currentBearerType, out List<EnumBearerType> bearerTypes)
        {
            // Assigned up front so the out parameter has a value on every path, including an early
            // failure of GetBearerList.
            currentBearerType = EnumBearerType.TYPE_AUTOMATIC;
            // The device's bearer list is fetched first; only its success lets the stored
            // preference be read at all.
            EnumMBReturnCodes retStatus = GetBearerList(out bearerTypes);
            if (retStatus == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                // A success code that comes back with a null or empty list is turned into
                // ERROR_FAIL, so a caller is never told "success" with nothing to choose from.
                if (bearerTypes == null || bearerTypes.Count == 0)
                {
                    retStatus = EnumMBReturnCodes.ERROR_FAIL;
                }
                else
                {
                    // The preference status is kept separate from retStatus, so a failed
                    // preference read does not fail the whole call; the method's result depends
                    // only on the bearer list.
                    EnumMBReturnCodes prefRetStatus = GetUserPrefBearerSelection(out currentBearerType);
                    if (prefRetStatus == EnumMBReturnCodes.ERROR_SUCCESS)
                    {
                        // For example, with a list of {A, B} and a saved preference of C, the
                        // caller gets TYPE_AUTOMATIC rather than a value it cannot select.
                        if (!bearerTypes.Contains(currentBearerType))
                        {
                            currentBearerType = EnumBearerType.TYPE_AUTOMATIC;
                        }
                    }
                }
            }
            // One exit normalisation for every failure, including the empty-list case above: the
            // caller always gets TYPE_AUTOMATIC and a null list, and any partially returned list
            // is discarded.
            if (retStatus != EnumMBReturnCodes.ERROR_SUCCESS)
            {
                currentBearerType = EnumBearerType.TYPE_AUTOMATIC;
                bearerTypes = null;
            }
            return retStatus;
        }
        /// <summary>
        /// Sets the bearer Type and Save it to user pref
        /// </summary>
        /// <param name="bearerType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SetBearerTypeSelection(EnumBearerType bearerType)
        {
            // The device is changed first and the preference is saved only if the device accepted
            // the type, so a rejected type never reaches the stored preference. If the device call
            // succeeds but the save fails, the save's code is returned while the device keeps the
            // new bearer.
            EnumMBReturnCodes retstatus = SetBearerType(bearerType);
            if (retstatus == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                retstatus = SaveUserPrefBearerSelection(bearerType);
            }
            return retstatus;
        }

        /// <summary>
        /// Gets the Bearer types list on the device
        /// </summary>
        /// <returns></returns>
        EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList)
        {
            // These defaults are what the caller gets when the first call throws and
            // ReInitializeProxy returns false; in that case no retry is made and
            // HandleCommunicationException is not called, since only a failure of the second
            // attempt is reported there.
            EnumMBReturnCodes status = EnumMBReturnCodes.ERROR_FAIL;
            bearerList = null;
            try
            {
                status = DeviceServiceFactory.Instance.ServiceProxy.GetBearerList(out bearerList);
            }
            catch (Exception)
            {
                // Any exception type triggers the rebuild, not only communication errors. For
                // example, a first call that throws, a rebuild that returns true and a retry that
                // succeeds yields the retry's status as if nothing had failed.
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        status = DeviceServiceFactory.Instance.ServiceProxy.GetBearerList(out bearerList);
                    }
                    catch (Exception comEx)
                    {
                        // status is not reset here, but it still holds ERROR_FAIL, because the
                        // retry threw before its result could be assigned.
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Applies the bearer type on the device; SetBearerTypeSelection relies on its result to
        /// decide whether the preference may be saved.
        /// </summary>
        EnumMBReturnCodes SetBearerType(EnumBearerType bearerType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SetBearerType(bearerType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SetBearerType(bearerType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        // Restates the failure code so the caller sees ERROR_FAIL whatever the
                        // retry may have done before it threw.
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Reads the stored preference, not the device's live state. bearerType starts as TYPE_AUTOMATIC
        /// so the out value is defined even when every attempt fails.
        /// </summary>
        EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            bearerType = EnumBearerType.TYPE_AUTOMATIC;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefBearerSelection(out bearerType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefBearerSelection(out bearerType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Persists the bearer choice through the service; in this class it is reached only after
        /// SetBearerType has returned ERROR_SUCCESS.
        /// </summary>
        EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefBearerSelection(bearerType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefBearerSelection(bearerType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns false both when roaming is not allowed and when the service cannot be reached,
        /// so a false result alone does not tell the caller which one happened.
        /// </summary>
        public bool IsRoamingAllowed()
        {
            bool retValue = false;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.IsRoamingAllowed();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.IsRoamingAllowed();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = false;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Gets Current Network Roaming Status
        /// </summary>
        /// 
        /// <returns></returns>
        public EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus)
        {
            // Starts as ERROR_FAIL with an Unknown status, so a caller who ignores the return code
            // still sees Unknown when no call got through.
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            roamingStatus = EnumMBNetworkRoamingType.Unknown;
            try
            {
                retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetCurrentMBNetworkRoamingStatus(out roamingStatus);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetCurrentMBNetworkRoamingStatus(out roamingStatus);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retStatus = EnumMBReturnCodes.ERROR_FAIL;
                        // Resets the out value after a failed retry so that nothing written by a
                        // failed attempt reaches the caller.
                        roamingStatus = EnumMBNetworkRoamingType.Unknown;
                    }
                }
            }
            return retStatus;
        }


        /// <summary>
        /// Gets Network Roaming Status for netwok with networkNumber
        /// </summary>
        /// 
        /// <returns></returns>
        public EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus)
        {
            // The network-specific form of the roaming query; networkNumber is forwarded unchanged
            // on both attempts and is not checked here.
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            roamingStatus = EnumMBNetworkRoamingType.Unknown;
            try
            {
                retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetMBNetworkRoamingStatus(networkNumber, out roamingStatus);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetMBNetworkRoamingStatus(networkNumber, out roamingStatus);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retStatus = EnumMBReturnCodes.ERROR_FAIL;
                        roamingStatus = EnumMBNetworkRoamingType.Unknown;
                    }
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Get Network mode selection
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes GetNetworkModeSelection(out EnumMBNetworkScanMode networkScanMode, out string networkNumber, out List<EnumMBNetworkScanType> networkScanTypes)
        {
            // Defaults are set before any service call so all three outputs are defined even when
            // the enable check fails.
            networkScanMode = EnumMBNetworkScanMode.Automatic;
            networkNumber = string.Empty;
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            // The enable check decides everything. Its return code becomes this method's return
            // value, and the scan types it yields are handed straight to the caller.
            EnumMBReturnCodes retStatusIsEnabled = IsNetworkModeSelectionEnabled(out networkScanTypes);
            if (retStatusIsEnabled == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                // The stored preference, not the device's live mode, supplies the mode and network
                // number.
                retStatus = GetUserPrefMBNetworkScanMode(out networkScanMode, out networkNumber);
                if (retStatus != EnumMBReturnCodes.ERROR_SUCCESS)
                {
                    //failed, get current defaults
                    networkScanMode = EnumMBNetworkScanMode.Automatic;
                    // A failed preference read is hidden from the caller. For example, an enabled
                    // check that succeeds followed by a failed preference read returns
                    // ERROR_SUCCESS with Automatic mode and an empty network number.
                    networkNumber = string.Empty;
                }
            }
            else
            {
                networkScanMode = EnumMBNetworkScanMode.Automatic;
                networkNumber = string.Empty;
                // When selection is not enabled, the scan-type list is cleared so the caller never
                // gets types for a feature it cannot use.
                networkScanTypes = null;
            }
            // The preference status is never returned; only the enable check's code reaches the
            // caller.
            return retStatusIsEnabled;
        }
        /// <summary>
        /// Set Network mode selection
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes SetNetworkModeSelection(EnumMBNetworkScanMode networkScanMode, string networkNumber)
        {
            // Both codes start as ERROR_FAIL. A mode that is neither Automatic nor Manual makes no
            // device call and leaves returnStatus at ERROR_FAIL.
            EnumMBReturnCodes returnStatus = EnumMBReturnCodes.ERROR_FAIL;
            EnumMBReturnCodes saveStatus = EnumMBReturnCodes.ERROR_FAIL;

            switch (networkScanMode)
            {
                case EnumMBNetworkScanMode.Automatic:
                    returnStatus = SetAutomaticNetworkMode();
                    // Clears the number so an Automatic preference is always saved with an empty
                    // network number, whatever the caller passed.
                    networkNumber = string.Empty;
                    break;

                case EnumMBNetworkScanMode.Manual:
                    // The caller's number is passed on as given; nothing here checks that it is
                    // non-empty for Manual mode.
                    returnStatus = SetManualNetworkMode(networkNumber);
                    break;
            }

            //save the preference
            saveStatus = SaveUserPrefMBNetworkScanMode(networkScanMode, networkNumber);
            // Unlike the bearer and band setters, the preference is saved whether or not the
            // device call succeeded. Only a save result of exactly ERROR_FAIL is logged, and the
            // method returns the device result, so a failed save never changes what the caller
            // sees.
            if (saveStatus == EnumMBReturnCodes.ERROR_FAIL)
            {
                _log.Error(@"Failed to save NetworkModeSelection to Userpref ");
            }
            return returnStatus;
        }

        /// <summary>
        /// Switches the device to automatic network selection; SetNetworkModeSelection calls it for
        /// the Automatic case.
        /// </summary>
        EnumMBReturnCodes SetAutomaticNetworkMode()
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SetAutomaticNetworkMode();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SetAutomaticNetworkMode();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Asks the device to register on the given network; SetNetworkModeSelection calls it for
        /// the Manual case.
        /// </summary>
        EnumMBReturnCodes SetManualNetworkMode(string networkNumber)
        {

            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SetManualNetworkMode(networkNumber);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SetManualNetworkMode(networkNumber);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// The list starts as null, so a caller whose call never reached the service gets
        /// ERROR_FAIL with a null list rather than an empty one. The requested network type is
        /// forwarded unchanged.
        /// </summary>
        public EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            mbNetworkList = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetScannedMBNetworks(networkType, out mbNetworkList);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetScannedMBNetworks(networkType, out mbNetworkList);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// save user's mobile network selection scanmode preference to user's database
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber)
        {
            // Receives an empty number for Automatic mode, because SetNetworkModeSelection clears
            // it before calling here.
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Get user's mobile network selection scanmode preference from user's database
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            // Note the number defaults to null here, while GetNetworkModeSelection substitutes an
            // empty string when this read fails.
            scanModePref = EnumMBNetworkScanMode.Automatic;
            prefNetworkNumber = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Calls the proxy's EnableMBNetworkModeSelection and passes its code and allowed scan
        /// types back. GetNetworkModeSelection treats a success code as permission to read the
        /// stored scan-mode preference.
        /// </summary>
        EnumMBReturnCodes IsNetworkModeSelectionEnabled(out List<EnumMBNetworkScanType> allowedNetworks)
        {
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            allowedNetworks = null;
            try
            {
                retStatus = DeviceServiceFactory.Instance.ServiceProxy.EnableMBNetworkModeSelection(out allowedNetworks);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retStatus = DeviceServiceFactory.Instance.ServiceProxy.EnableMBNetworkModeSelection(out allowedNetworks);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retStatus = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retStatus;
        }

        public EnumMBReturnCodes GetBandTypeSelection(out EnumBandType currentBandType, out Dictionary<EnumBandType, EnumBearerType> bandTypes)
        {
            // Assigned first so the out value exists even when GetBandList fails.
            currentBandType = EnumBandType.RADIOBAND_AUTO;
            EnumMBReturnCodes retStatus = GetBandList(out bandTypes);
            if (retStatus == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                // As with bearers, a success code with a null or empty band map is reported as
                // ERROR_FAIL.
                if (bandTypes == null || bandTypes.Count == 0)
                {
                    retStatus = EnumMBReturnCodes.ERROR_FAIL;
                }
                else
                {
                    // Unlike the bearer path, this reads the device's current band rather than the
                    // stored preference, and a failure here fails the whole call.
                    retStatus = GetCurrentBand(out currentBandType);
                }
            }

            // On any failure the outputs are reset to RADIOBAND_AUTO and null, so callers see one
            // consistent failed state.
            if (retStatus != EnumMBReturnCodes.ERROR_SUCCESS)
            {
                // Resets the outputs so a failure in GetCurrentBand also discards the band map
                // that was fetched successfully.
                currentBandType = EnumBandType.RADIOBAND_AUTO;
                bandTypes = null;
            }
            return retStatus;
        }
        /// <summary>
        /// Sets the Band type and Save it to user pref
        /// </summary>
        /// <param name="bandType"></param>
        /// <returns></returns>
        public EnumMBReturnCodes SetBandTypeSelection(EnumBandType bandType)
        {
            // The band is applied on the device first. The preference is saved only after the
            // device accepts it, so a rejected band never becomes the stored choice.
            EnumMBReturnCodes retstatus = SetBandType(bandType);

            if (retstatus == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                retstatus = SaveUserPrefBandSelection(bandType);
            }
            return retstatus;
        }
        /// <summary>
        /// Gets the Band types list on the device
        /// </summary>
        /// <returns></returns>
        EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList)
        {
            // The map pairs each band with a bearer type; no entry is added or removed here. On
            // failure it stays null unless the service supplied one.
            EnumMBReturnCodes status = EnumMBReturnCodes.ERROR_FAIL;
            bandList = null;
            try
            {
                status = DeviceServiceFactory.Instance.ServiceProxy.GetBandList(out bandList);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        status = DeviceServiceFactory.Instance.ServiceProxy.GetBandList(out bandList);
                    }
                    catch (Exception comEx)
                    {
                        // As in GetBearerList, status is not reset here because the throwing retry
                        // never assigned it, so it still holds ERROR_FAIL.
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Applies the band on the device; SetBandTypeSelection uses its result to decide whether
        /// to save the preference.
        /// </summary>
        EnumMBReturnCodes SetBandType(EnumBandType bandType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SetBandType(bandType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SetBandType(bandType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Checks does device support band selection
        /// </summary>
        /// <returns></returns>
        EnumMBReturnCodes IsBandSelectionEnabled()
        {
            // Returns the proxy's EnableBandSelection code, or ERROR_FAIL when the service cannot
            // be reached.
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retStatus = DeviceServiceFactory.Instance.ServiceProxy.EnableBandSelection();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retStatus = DeviceServiceFactory.Instance.ServiceProxy.EnableBandSelection();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retStatus = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retStatus;
        }

        /// <summary>
        /// bandType defaults to RADIOBAND_AUTO, and that is what the caller sees on failure.
        /// </summary>
        EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            bandType = EnumBandType.RADIOBAND_AUTO;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetCurrentBand(out bandType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetCurrentBand(out bandType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Reads the stored band preference, whereas GetBandTypeSelection reports the band
        /// currently in use on the device through GetCurrentBand.
        /// </summary>
        EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            bandType = EnumBandType.RADIOBAND_AUTO;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefBandSelection(out bandType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefBandSelection(out bandType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }
        /// <summary>
        /// Persists the band choice; SetBandTypeSelection reaches it only after SetBandType has
        /// succeeded.
        /// </summary>
        EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefBandSelection(bandType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefBandSelection(bandType);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns false when the service cannot be reached, which the caller cannot tell apart
        /// from editing not being allowed.
        /// </summary>
        public bool IsUserApnEditAllowed()
        {
            bool retValue = false;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.IsUserAPNEditAllowed();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.IsUserAPNEditAllowed();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// The form without a network number; it calls the proxy's GetApnInfo. The overload below
        /// calls GetApnInfoByNetworkNumber instead.
        /// </summary>
        public bool GetApnInfo(out CApnInfo apnInfo)
        {
            bool retValue = false;
            // Set to null first so a caller gets null when neither attempt reaches the service.
            apnInfo = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetApnInfo(out apnInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetApnInfo(out apnInfo);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same retry pattern as the parameterless form, but the network number is forwarded to
        /// GetApnInfoByNetworkNumber on both attempts.
        /// </summary>
        public bool GetApnInfo(string networkNumber, out CApnInfo apnInfo)
        {
            bool retValue = false;
            apnInfo = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetApnInfoByNetworkNumber(networkNumber, out apnInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetApnInfoByNetworkNumber(networkNumber, out apnInfo);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Reads the default APN data for the given network; apnInfo stays null when no call gets
        /// through.
        /// </summary>
        public bool GetDefaultApnInfo(string networkNumber, out CApnInfo apnInfo)
        {
            bool retValue = false;
            apnInfo = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetDefaultApnInfo(networkNumber, out apnInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetDefaultApnInfo(networkNumber, out apnInfo);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Both arguments are forwarded unchanged on each attempt. A false result covers both a
        /// refusal by the service and a failure to reach it.
        /// </summary>
        public bool SaveApnInfo(string networkNumber, CApnInfo apnInfo)
        {
            bool retValue = false;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveApnInfo(networkNumber, apnInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveApnInfo(networkNumber, apnInfo);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns ERROR_FAIL when the service cannot be reached. The path is passed through
        /// unchanged.
        /// </summary>
        public EnumErrorCode ImportUserDefinedApnInfo(string importFilePath)
        {
            EnumErrorCode retValue = EnumErrorCode.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.ImportUserDefinedApnInfo(importFilePath);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.ImportUserDefinedApnInfo(importFilePath);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns ERROR_FAIL when the service cannot be reached. The path is passed through
        /// unchanged.
        /// </summary>
        public EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
        {
            EnumErrorCode retValue = EnumErrorCode.ERROR_FAIL;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.ExportUserDefinedApnInfo(exportFilePath);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.ExportUserDefinedApnInfo(exportFilePath);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns straight from inside the try blocks. Only when both attempts fail, or the
        /// rebuild fails, does it fall through to false.
        /// </summary>
        public bool IsProfileConfigEnabled()
        {
            try
            {
                return DeviceServiceFactory.Instance.ServiceProxy.IsProfileConfigEnabled();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        return DeviceServiceFactory.Instance.ServiceProxy.IsProfileConfigEnabled();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Registration lives in the dispatcher; this class keeps no handler list of its own.
        /// </summary>
        public void SubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler)
        {
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Removal is also left to the dispatcher.
        /// </summary>
        public void UnsubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler)
        {
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Returns nothing and reports no failure, so a caller cannot learn from this method
        /// whether the request reached the service.
        /// </summary>
        public void RequestRadioStatus()
        {
            try
            {
                DeviceServiceFactory.Instance.ServiceProxy.CheckMBRadioStatus();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        DeviceServiceFactory.Instance.ServiceProxy.CheckMBRadioStatus();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
        }
        public EnumMBReturnCodes GetRadioStatusEx(out EnumRadioState softwareRadioState, out EnumRadioState hardwareRadioState)
        {
            // The capability check comes first. If it does not return ERROR_SUCCESS, that code is
            // returned as is and both radio states stay Undefined.
            EnumMBReturnCodes retValue = IsExRadioEnableCapable();

            softwareRadioState = EnumRadioState.Undefined;
            hardwareRadioState = EnumRadioState.Undefined;

            if (retValue == EnumMBReturnCodes.ERROR_SUCCESS)
            {
                // Starts false so that a first call that throws, followed by a rebuild that fails,
                // still ends in ERROR_FAIL at the status check below.
                bool status = false;
                try
                {
                    status = DeviceServiceFactory.Instance.ServiceProxy.GetRadioStateEx(out softwareRadioState, out hardwareRadioState);
                }
                catch (Exception)
                {
                    if (ReInitializeProxy())
                    {
                        //Retry once
                        try
                        {
                            status = DeviceServiceFactory.Instance.ServiceProxy.GetRadioStateEx(out softwareRadioState, out hardwareRadioState);
                        }
                        catch (Exception comEx)
                        {
                            DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                            // Both this reset and the status check below end in ERROR_FAIL for a
                            // failed retry; a call that completes but returns false is caught only
                            // by the check.
                            retValue = EnumMBReturnCodes.ERROR_FAIL;
                        }
                    }
                }
                if (!status)
                {
                    retValue = EnumMBReturnCodes.ERROR_FAIL;
                }
            }
            return retValue;
        }

        /// <summary>
        /// API to check if the platform supports separate software radio state
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes IsExRadioEnableCapable()
        {
            // Returns straight from the try blocks and falls back to ERROR_FAIL when no attempt
            // completes.
            try
            {
                return DeviceServiceFactory.Instance.ServiceProxy.IsExRadioEnableCapable();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        return DeviceServiceFactory.Instance.ServiceProxy.IsExRadioEnableCapable();
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return EnumMBReturnCodes.ERROR_FAIL;
        }

        public EnumMBReturnCodes GetSoftwareRadioStatus(out EnumRadioState softwareRadioState)
        {
            EnumMBReturnCodes retStatus = EnumMBReturnCodes.ERROR_FAIL;
            softwareRadioState = EnumRadioState.Undefined;
            try
            {
                // Reads the stored radio preference through GetUserPrefMBRadioSelection rather
                // than the device's live radio state. This is the value SetSoftwareRadioStatus
                // writes.
                retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefMBRadioSelection(out softwareRadioState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retStatus = DeviceServiceFactory.Instance.ServiceProxy.GetUserPrefMBRadioSelection(out softwareRadioState);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        // Besides the factory's handler, the message and stack trace are logged,
                        // which the other methods in this class do not do.
                        _log.Error(@"SDK call failed: {0}, {1}", comEx.Message, comEx.StackTrace);
                        retStatus = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Saves the software radio state to user pref
        /// </summary>
        /// <returns></returns>
        public EnumMBReturnCodes SetSoftwareRadioStatus(EnumRadioState softwareRadioState)
        {
            EnumMBReturnCodes retValue = EnumMBReturnCodes.ERROR_FAIL;
            try
            {
                // Only the preference is saved; this method makes no device call to change the
                // radio.
                retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefMBRadioSelection(softwareRadioState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.SaveUserPrefMBRadioSelection(softwareRadioState);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                        _log.Error(@"SDK call failed: {0}, {1}", comEx.Message, comEx.StackTrace);
                        retValue = EnumMBReturnCodes.ERROR_FAIL;
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Allows HF to subscribe the event related to ActivateRadio() and DeactivateRadio() API calls.
        /// </summary>
        /// <param name="handler"></param>
        public void SubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler)
        {
            // The dispatcher tells these registrations apart by argument type, so this handler
            // list is separate from the radio status one.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// API to unsubscribe the radio activate/deactivate operations status.
        /// </summary>
        /// <param name="handler"></param>
        public void UnsubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler)
        {
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Allows HF to subscribe the event related to profile callback updates.
        /// </summary>
        /// <param name="handler"></param>
        public void SubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler)
        {
            // Registered the same way, for the profile callback argument type.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// API to unsubscribe the profile callback updates.
        /// </summary>
        /// <param name="handler"></param>
        public void UnsubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler)
        {
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Never throws. Any exception from the factory is logged and turned into false, so callers
        /// can use the result directly to decide whether to retry.
        /// </summary>
        bool ReInitializeProxy()
        {
            bool startStatus = false;
            try
            {
                startStatus = DeviceServiceFactory.Instance.ReInitializeProxy();
                // Logs the result of every rebuild attempt, whether it succeeded or not.
                _log.Info(@"ReInitializing MobileDataManager Proxy. Result : {0}", startStatus);
            }
            catch (Exception ex)
            {
                _log.Error(@"Exception in ReInitializing proxy for MobileDataManager communication {0}", ex.Message);
            }
            return startStatus;
        }

        /// <summary>
        /// The instance logger used by SetNetworkModeSelection, the software radio methods and
        /// ReInitializeProxy.
        /// </summary>
        readonly IAppLog _log = new AppLog("", true);


        /// <summary>
        /// Get the Mobile broadband diagnostics information from cache
        /// </summary>
        /// <param name="mbDiagnosticsInfo"></param>
        /// <returns></returns>
        public bool GetMBDiagnostics(out CMBDiagnosticsInfo mbDiagnosticsInfo)
        {
            bool retValue = false;
            // Starts as null with a false result, which is what the caller gets when neither
            // attempt reaches the service.
            mbDiagnosticsInfo = null;
            try
            {
                retValue = DeviceServiceFactory.Instance.ServiceProxy.GetMBDiagnosticsInfo(out mbDiagnosticsInfo);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    //Retry once
                    try
                    {
                        retValue = DeviceServiceFactory.Instance.ServiceProxy.GetMBDiagnosticsInfo(out mbDiagnosticsInfo);
                    }
                    catch (Exception comEx)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(comEx);
                    }
                }
            }
            return retValue;
        }
    }
}
