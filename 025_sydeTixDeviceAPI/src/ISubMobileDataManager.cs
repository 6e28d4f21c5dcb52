/*
 * Declares the mobile broadband operations a device layer supplies: roaming status, automatic or
 * manual network selection, network scans, radio state, bearer and band choice, and saving and
 * reading the user's preferences for scan mode, bearer, radio and band. Most calls report through
 * an EnumMBReturnCodes value and return data through out parameters; three return a plain bool
 * instead.
 */
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.MB;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;

namespace sydeTix.DeviceAPI
{
    public interface ISubMobileDataManager
    {
        bool IsRoamingAllowed( );
        EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus);
        /// <summary>
        /// Roaming is looked up for a given network number, passed as a string.
        /// </summary>
        EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus );
        EnumMBReturnCodes EnableMBNetworkModeSelection( out List<EnumMBNetworkScanType> allowedNetworks );
        EnumMBReturnCodes SetAutomaticNetworkMode( );        
        EnumMBReturnCodes SetManualNetworkMode( string networkNumber );        
        EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList);
        /// <summary>
        /// Success comes back as a bool, not a return code, with two separate radio states in the
        /// out parameters.
        /// </summary>
        bool GetMBRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState);
        EnumMBReturnCodes IsExMBRadioEnableCapable();
        bool IsProfileConfigEnabled();
        /// <summary>
        /// A scan mode is saved together with a preferred network number.
        /// </summary>
        EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber );
        EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber);
        EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList);
        EnumMBReturnCodes EnableBearerSelection();
        EnumMBReturnCodes SetBearerType(EnumBearerType bearerType);
        EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType);
        EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType);
        EnumMBReturnCodes GetUserPrefMBRadioSelection(out EnumRadioState mbRadioType);
        EnumMBReturnCodes SaveUserPrefMBRadioSelection(EnumRadioState mbRadioType);
        //Band API
        EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList);
        EnumMBReturnCodes EnableBandSelection();
        EnumMBReturnCodes SetBandType(EnumBandType bandType);        
        EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType);
        EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType);
        EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType);
    }
}
