/*
 * Reports the state of the cellular link and decides whether the network the device is on may be
 * used. Network info, signal level, network type and statistics come from the driver through
 * ManagedTWWAWrapper; QueryCurrentNetworkInfo combines the first three into an MBNetwork, and the
 * NetworkStats getter fills gaps in the stored statistics from cached values.
 * IsAttachedNetworkAllowed and IsNetworkAllowed first check the number's format, the preferred
 * bearer and the network mode, then hand off to AllowNetwork. AllowNetwork checks the home,
 * home-equivalent and preferred-roaming lists in that order and records the outcome in
 * _currentRoamingStatus. Results are cached in shared fields such as _nCachedNetworkType,
 * _currentNetworkType, _attachedNetworkNumber and _nCachedSignalPercent. QueryNetworkType and
 * IsNetworkAttached hold the _currentTwwaDeviceInUse lock while they call the driver.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

using sydeTix.AdapterCommon;
using sydeTix.Logger;
using sydeTix.ManagedTWWA;
using sydeTix.NetworkStructs;
using sydeTix.Constants;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region Private Methods

        /// <summary>
        /// Returns the signal percentage and caches it in _nCachedSignalPercent. When sniffing is
        /// cancelled or the device is not servicable, the driver is not called and 0 is both cached
        /// and returned. Otherwise the level comes from the driver, and the RSRP or RSCP values are
        /// refreshed as well.
        /// </summary>
        private int QuerySignalLevel()
        {                
            ushort RSSI = 0;
            ushort SignalPercent = 0;
            // The empty branch leaves RSSI and SignalPercent at 0, so the assignment after the
            // if/else still overwrites the cache with 0.
            if (IsNetworkSniffCancelled() || !IsDeviceServicable())
            {
            }
            else
            {
                TwwaReasonCodeEnum iResult = ManagedTWWAWrapper.QuerySignalLevel(ref RSSI, ref SignalPercent);
                if (iResult != TwwaReasonCodeEnum.TWWA_SUCCESS)
               {                   
                        // A failed driver query is reported as 30 percent rather than 0, so a
                        // failed read still gives a nonzero level. Whatever the driver wrote into
                        // SignalPercent before failing is replaced.
                        SignalPercent = 30;   
                }
                // The branch reads _currentNetworkType as last set elsewhere in this class, for
                // example by QueryNetworkType. In QueryCurrentNetworkInfo this method runs before
                // QueryNetworkType, so the choice here uses the type from the earlier query.
                if (this._currentNetworkType == NetworkTypeEnum.LTE)
                {
                    QueryRSRPandRSSI();
                }
                else
                {
                    QueryRSCPandRSSI();  
                }
            }            
            _nCachedSignalPercent = SignalPercent;
            return SignalPercent;
        }

        /// <summary>
        /// Builds a fresh MBNetworkStats from the driver. The object is returned with default
        /// values when the connection is not CONNECTED or the statistics call fails. Otherwise its
        /// fields are filled from the driver structure, and then from the device power, system
        /// power and location area code queries.
        /// </summary>
        private MBNetworkStats QueryNetworkStats()
        {
            MBNetworkStats networkStats = new MBNetworkStats();      
            
            if (_connectionStatus != ConnectionStatusEnum.CONNECTED)
            {
                return networkStats;
            }

            TwwaNetStatsStruct tStatsM = new TwwaNetStatsStruct();
            // cbSize is set to the structure's marshaled size before the call, so the native side
            // receives the size of the structure it is filling.
            tStatsM.cbSize = (uint)Marshal.SizeOf(typeof(TwwaNetStatsStruct));

            TwwaReasonCodeEnum iResult = ManagedTWWAWrapper.GetNetworkStatistics(ref tStatsM);
            if (iResult != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                // if an error occured, return the default object.
                return networkStats;
            }
            networkStats.HasSignalPercent = tStatsM.bSignalPercent;
            networkStats.SignalPercent = tStatsM.nSignalPercent;
            networkStats.HasBLER = tStatsM.bBLER;
            networkStats.BLER = tStatsM.nBLER;
            networkStats.HasCellID = tStatsM.bCellID;
            networkStats.CellID = tStatsM.szCellID;
            networkStats.HasNetworkID = tStatsM.bNetworkID;
            networkStats.NetworkID = tStatsM.szNetworkID;
            networkStats.IsRoaming = tStatsM.bRoaming;
            // The network type is copied only when the driver marks it valid. Otherwise
            // HasCurrentNetworkType and CurrentNetworkType keep the defaults of the new object.
            if (tStatsM.bCurrentNetworkType != false)
            {
                networkStats.HasCurrentNetworkType = tStatsM.bCurrentNetworkType;
                networkStats.CurrentNetworkType = (NetworkTypeEnum)tStatsM.nCurrentNetworkType;
            }
            else
            {
                _log.Info("renneVio: bCurrentNetworkType is false");
            }
            networkStats.NetworkID = tStatsM.szNetworkID;
            networkStats.HasAvailableNetworks = tStatsM.bAvailableNetworks;
            networkStats.ServiceType = tStatsM.nServiceType;
            networkStats.HasServiceType = tStatsM.bServiceType;
            networkStats.AvailableNetworks = new List<NetworkTypeEnum>();
            // Zero entries in the fixed byte array are skipped. For example, bytes 3, 0, 5, 0
            // produce a list of two network types.
            foreach (byte network in tStatsM.nAvailableNetworks)
            {
                if (network != 0)
                {
                    networkStats.AvailableNetworks.Add((NetworkTypeEnum)network);
                }
            }

            // Both locals start at 10. Only nRSSI ends up in the result, taken after the call.
            char nRSSI = (char)10;
            char nSignalPercent = (char)10;
            ManagedTWWAWrapper.QueryDevicePower(ref nRSSI, ref nSignalPercent);
            // Convert.ToInt16 on a char gives its numeric code, so a value of (char)10 becomes the
            // string "10".
            networkStats.DevicePower = (Convert.ToInt16(nRSSI)).ToString();

            uint iPowerSourceStatus = 0;
            uint nRemainingLifeTimeInSec = 0;
            bool bIsOnACPower = false;           

            ManagedTWWAWrapper.GetSystemPower(ref iPowerSourceStatus, ref nRemainingLifeTimeInSec, ref bIsOnACPower);            
            // Only the battery and AC statuses get a name. Any other reported value, including one
            // left at 0 by the call, becomes "Unknown".
            switch ((PowerSourceStatusEnum)iPowerSourceStatus)
            {
                case PowerSourceStatusEnum.BATTERY_SYSTEM_POWER_SOURCE_STATUS:
                    {
                        networkStats.PowerSource = "Battery";
                        break;
                    }
                case PowerSourceStatusEnum.AC_POWER_SYSTEM_POWER_SOURCE_STATUS:
                    {
                        networkStats.PowerSource = "External";
                        break;
                    }
                default:
                    {
                        networkStats.PowerSource = "Unknown";
                        break;
                    }
            }                   
            // HostPower holds the remaining lifetime in seconds as a decimal string, for example
            // "5400".
            networkStats.HostPower = nRemainingLifeTimeInSec.ToString();

            int nLAC = 0;            

            // A failed result and an exception both leave HasLocationAreaCode false, and
            // LocationAreaCode is set only on success. The method therefore always returns a stats
            // object, even when this query fails.
            try
            {
                nLAC = 0;
                iResult = ManagedTWWAWrapper.GetLocationAreaCode(ref nLAC);
                if (iResult == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    networkStats.HasLocationAreaCode = true;
                    networkStats.LocationAreaCode = nLAC;
                }
                else
                {
                    networkStats.HasLocationAreaCode = false;
                }
            }
            catch (Exception)
            {
                networkStats.HasLocationAreaCode = false;
            }  
            return networkStats;
        }

        /// <summary>
        /// Get the current MBNetwork roaming status.
        /// </summary>
        /// <returns> MBNetworkRoamingType</returns>
        public EnumMBNetworkRoamingType GetCurrentMBNetworkRoamingStatus()
        {
            // Returns the status last recorded by AllowNetwork, IsAttachedNetworkAllowed or
            // IsNetworkAllowed. No network is queried here.
            return _currentRoamingStatus;
        }

        /// <summary>
        /// Formats the cached _iRSCP and _iRSSI fields without querying the driver, so the values
        /// are only as fresh as the last refresh of those fields.
        /// </summary>
        public void GetRSCPandRSSI(out string rscp, out string rssi)
        {
            rscp = _iRSCP.ToString();
            rssi = _iRSSI.ToString();
        }

        /// <summary>
        /// Same as GetRSCPandRSSI but for the LTE value. Both methods share the single cached
        /// _iRSSI.
        /// </summary>
        public void GetRSRPandRSSI(out string rsrp, out string rssi)
        {
            rsrp = _iRSRP.ToString();
            rssi = _iRSSI.ToString();
        }

        /// <summary>
        /// Reports the running totals held in ConnectionStat as they currently stand. The values
        /// are logged before they are returned.
        /// </summary>
        public void GetConnectionDataStats(out uint bytesSent, out uint bytesRcvd)
        {
            this._log.Info("renneVio: GetConnectionDataStats: bytesSent: {0}  bytesRcvd: {1}", ConnectionStat.TxTotal, ConnectionStat.RxTotal);

            bytesSent = ConnectionStat.TxTotal;
            bytesRcvd = ConnectionStat.RxTotal;
        }

        /// <summary>
        /// Get the current Network Mode
        /// return auto, manual, unknown
        /// </summary>
        /// <returns>string</returns>
        public string GetCurrentNetworkMode()
        {
            // Any mode other than AUTOMATIC or MANUAL, including one not yet determined, maps to
            // "unknown".
            if(this._currentNetworkMode == NetworkModesEnum.AUTOMATIC)
                return "auto";
            if (this._currentNetworkMode == NetworkModesEnum.MANUAL)
                return "manual";
            return "unknown";
        }

        /// <summary>
        /// Get the current registration status
        /// </summary>
        /// <returns>string</returns>
        public string GetCurrentNetworkRegistrationStatus()
        {
            // Reading NetworkStats runs the whole getter below, including driver power queries and
            // an APN lookup, just to get ServiceType. A service type outside the three cases
            // returns an empty string.
            string currentRegistrationStatus = string.Empty;

            switch (this.NetworkStats.ServiceType)
            {
                case NWI_SERVICE_TYPE.NWI_SERVICE_CIRCUIT_SWITCH:
                    currentRegistrationStatus = "circuit";
                    break;
                case NWI_SERVICE_TYPE.NWI_SERVICE_COMBINED:
                    currentRegistrationStatus = "mixed";
                    break;
                case NWI_SERVICE_TYPE.NWI_SERVICE_PACKET_SWITCH:
                    currentRegistrationStatus = "packet";
                    break;
            }

            return currentRegistrationStatus;
        }

        /// <summary>
        /// Decides whether the network the device is attached to right now may be kept. The network
        /// number comes from the driver through GetAttachedNetworkNumber; apart from that the
        /// checks match IsNetworkAllowed. CDMA-family devices skip every check and are recorded as
        /// Home.
        /// </summary>
        private bool IsAttachedNetworkAllowed()
        {
            if (IsCDMAFamily)
            {
                this._currentRoamingStatus = EnumMBNetworkRoamingType.Home;
                return true;
            }
            bool IsAllowed = false;
            // disallow attach if the network number is invalid. 
            string network = GetAttachedNetworkNumber();
            _log.Info("renneVio: IsAttachedNetworkAllowed: Current Attached network number: {0}", network);
            // An empty or null number skips the format check and continues to the later checks. A
            // value such as "31041A" throws FormatException and is refused. Only FormatException
            // is caught, so a number beyond the Int32 range raises OverflowException to the caller
            // instead.
            if (!String.IsNullOrEmpty(network))
            {
                try
                {
                    int test = Int32.Parse(network);
                }
                catch (FormatException)
                {
                    _log.Info("renneVio: IsAttachedNetworkAllowed: Network number {0} is not a valid network number. Not allowed to attach", network);
                    return false;
                }
            }

            /// Selective Bearer Feature
            if (MBHelper.Instance.IsBearerSelectionAllowed() == true)
            {
                _log.Info("renneVio: IsAttachedNetworkAllowed: Bearer selection allowed");                
                // QueryNetworkType runs here, before the comparison, because it also sets
                // _networkTypeUnknown, which the condition below reads.
                _currentNetworkType = QueryNetworkType();
                string currentBearer = GetBearerType(_currentNetworkType);
                EnumBearerType prefBearer = MBHelper.Instance.GetPreferredBearer();                
                string prefbearerregval = GetBearerType(prefBearer);

                _log.Info("renneVio: IsAttachedNetworkAllowed: Current bearer: {0} : User pref bearer: {1}", currentBearer, prefbearerregval);

                // if currentBearer & prefBearer are same then return true
                if ((prefBearer != EnumBearerType.TYPE_AUTOMATIC) && (currentBearer.Equals(prefbearerregval) == false) && (_networkTypeUnknown == false))
                {
                    // Rejection needs all three conditions: a specific bearer is preferred, the
                    // bearer strings differ, and the network type is known. A TYPE_AUTOMATIC
                    // preference never rejects. A type that QueryNetworkType had to default also
                    // passes.
                    _log.Info("renneVio: IsAttachedNetworkAllowed: Current bearer !=  User pref bearer. Returning error");
                    return false;
                }
            }

            // WWAn .. Added below strings for the purpose of Tshooting.
            _log.Info("renneVio: IsAttachedNetworkAllowed: Current network mode: {0}", ((NetworkModesEnum)_currentNetworkMode).ToString());
            // In AUTOMATIC mode AllowNetwork alone decides. In MANUAL mode the user's chosen
            // network passes outright and any other network falls back to AllowNetwork. Any other
            // mode returns false.
            if (_currentNetworkMode == NetworkModesEnum.AUTOMATIC)
            {
                IsAllowed = AllowNetwork(network);
                _log.Info("renneVio: IsAttachedNetworkAllowed: AllowNetwork returns {0}", IsAllowed);
                return IsAllowed;
            }
            else if (_currentNetworkMode == NetworkModesEnum.MANUAL)
            {
                // The comparison is exact, so a 6-digit attached number does not match a 5-digit
                // stored preference here. That case falls through to AllowNetwork, whose home and
                // list checks do trim 6-digit numbers.
                if (network != null && network.Equals(_manualModePreferredNetworkNumber) == true)
                {
                    _log.Info("renneVio: IsAttachedNetworkAllowed: Success. Current Attached Net Number = manual user pref net number");
                    return true;
                }
                else
                {
                    /// Driver network selection failed to reconnect to preferred session ! 
                    IsAllowed = AllowNetwork(network);
                    _log.Info("renneVio: IsAttachedNetworkAllowed: AllowNetwork returns {0}", IsAllowed);
                    return IsAllowed;
                }
            }
            else
            {
                /// Should never come this far.
                return IsAllowed;
            }
        }

        /// <summary>
        /// R3.2.3 <br/>
        /// Description : determine if network number to attach is an allowable network, based on IsHomeNetwork, IsHomeEquivalentNetwork methods.<br/>
        /// parameter : String SNetwrorkNumber
        /// </summary>
        /// <returns>
        /// true if the network may be attached</returns>
        private bool IsNetworkAllowed(string sNetwrorkNumber)
        {
            // Applies the same format, bearer and mode checks as IsAttachedNetworkAllowed, but to
            // a number supplied by the caller instead of one read from the driver. It also updates
            // _currentRoamingStatus through AllowNetwork or the CDMA shortcut.
            if (IsCDMAFamily)
            {
                this._currentRoamingStatus = EnumMBNetworkRoamingType.Home;
                return true;
            }
            bool IsAllowed = false;
            if (!String.IsNullOrEmpty(sNetwrorkNumber))
            {
                try
                {
                    int test = Int32.Parse(sNetwrorkNumber);
                }
                catch (FormatException)
                {
                    _log.Info("renneVio: IsNetworkAllowed: Network number {0} is not a valid network number. Not allowed to attach", sNetwrorkNumber);
                    return false;
                }
            }

            /// Selective Bearer Feature
            if (MBHelper.Instance.IsBearerSelectionAllowed() == true)
            {
                _log.Info("renneVio: IsNetworkAllowed: Bearer selection allowed");
                _currentNetworkType = QueryNetworkType();
                string currentBearer = GetBearerType(_currentNetworkType);
                EnumBearerType prefBearer = MBHelper.Instance.GetPreferredBearer();                
                string prefbearerregval = GetBearerType(prefBearer);

                _log.Info("renneVio: IsNetworkAllowed: Current bearer: {0} : User pref bearer: {1}", currentBearer, prefbearerregval);

                // if currentBearer & prefBearer are same then return true
                if ((prefBearer != EnumBearerType.TYPE_AUTOMATIC) && (currentBearer.Equals(prefbearerregval) == false) && (_networkTypeUnknown == false))
                {
                    _log.Info("renneVio: IsNetworkAllowed: Current bearer !=  User pref bearer. Returning error");
                    return false;
                }
            }

            // WWAn .. Added below strings for the purpose of Tshooting.
            _log.Info("renneVio: IsNetworkAllowed: Current network mode: {0}", ((NetworkModesEnum)_currentNetworkMode).ToString());
            if (_currentNetworkMode == NetworkModesEnum.AUTOMATIC)
            {
                IsAllowed = AllowNetwork(sNetwrorkNumber);
                _log.Info("renneVio: IsNetworkAllowed: AllowNetwork returns {0}", IsAllowed);
                return IsAllowed;
            }
            else if (_currentNetworkMode == NetworkModesEnum.MANUAL)
            {
                if (sNetwrorkNumber.Equals(_manualModePreferredNetworkNumber) == true)
                {
                    _log.Info("renneVio: IsNetworkAllowed: Success. Current Attached Net Number = manual user pref net number");
                    return true;
                }
                else
                {
                    /// Driver network selection failed to reconnect to preferred session ! 
                    IsAllowed = AllowNetwork(sNetwrorkNumber);
                    _log.Info("renneVio: IsNetworkAllowed: AllowNetwork returns {0}", IsAllowed);
                    return IsAllowed;
                }
            }
            else
            {
                /// Should never come this far.
                return IsAllowed;
            }
        }

        /// <summary>
        /// Classifies a network number without changing _currentRoamingStatus. The order matches
        /// AllowNetwork, but the outcomes differ. With the PreferredNetworks setting, a non-listed
        /// number is Roaming. With the AllNetworks setting, a non-listed number is Unknown. With
        /// HomeNetworks, or when roaming is not allowed, the result is Unknown. An empty number is
        /// Unknown.
        /// </summary>
        public EnumMBNetworkRoamingType GetMBNetworkRoamingStatus(string networkNumber)
        {	       
            NetworkNumberType networkNumberType;
            _log.Info("renneVio: GetMBNetworkRoamingStatus..");
            EnumMBNetworkRoamingType eStatus = EnumMBNetworkRoamingType.Unknown;

            if (String.IsNullOrEmpty(networkNumber))
            {
                return EnumMBNetworkRoamingType.Unknown;
            }

            // IsHomeNetwork always returns HOME for CDMA-family devices, so those always classify
            // as Home here. NOT_HOME and FAILED fall through to the next check.
            networkNumberType = IsHomeNetwork(networkNumber);
            if (networkNumberType == NetworkNumberType.HOME)
            {
                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is Home Equivalent network", networkNumber);
                eStatus = EnumMBNetworkRoamingType.Home;
                return eStatus;
            }
            else if (networkNumberType == NetworkNumberType.INVALID_NETWORK_NUMBER)
            {
                eStatus = EnumMBNetworkRoamingType.Unknown;
                _log.Info("renneVio: AllowNetwork: {0} Is Invalid Network Number", networkNumber);
                return eStatus;
            }

            // Only HOME_EQUIVALENT and INVALID_NETWORK_NUMBER end the search here.
            // NOT_HOME_EQUIVALENT and FAILED, which comes back for an empty list for example,
            // continue to the roaming checks.
            networkNumberType = IsHomeEquivalentNetwork(networkNumber);
            if (networkNumberType == NetworkNumberType.HOME_EQUIVALENT)
            {
                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is Home network", networkNumber);
                eStatus = EnumMBNetworkRoamingType.HomeEquivalent;
                return eStatus;
            }
            else if (networkNumberType == NetworkNumberType.INVALID_NETWORK_NUMBER)
            {
                eStatus = EnumMBNetworkRoamingType.Unknown;
                _log.Info("renneVio: GetMBNetworkRoamingStatus {0} Is Home network", networkNumber);
                return eStatus;
            }


            // Need to figure out whether network is home, HEN, PRN, or roaming net
            // Want to check the preferred lists from most pref to least pref - Home, HEN, PRN, roaming net

            EnumMBNetworkScanType eRoamingAllowed = EnumMBNetworkScanType.PreferredNetworks;

            // IsRoamingAllowed fills eRoamingAllowed through ref. The switch runs only when the
            // call returns true.
            if (MBHelper.Instance.IsRoamingAllowed(ref eRoamingAllowed))
            {
                switch (eRoamingAllowed)
                {
                    case EnumMBNetworkScanType.PreferredNetworks:
                        {
                            networkNumberType = IsPreferredRoamingNetwork(networkNumber);
                            if (networkNumberType == NetworkNumberType.PREFERRED_ROAMING)
                            {
                                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is PreferredRoaming Network", networkNumber);
                                eStatus = EnumMBNetworkRoamingType.PreferredRoaming;
                            }
                            else if (networkNumberType == NetworkNumberType.INVALID_NETWORK_NUMBER)
                            {   
                                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is Home network", networkNumber);
                                // eStatus is still Unknown at this point, so an invalid home
                                // number gives Unknown.
                                return eStatus;
                            }
                            else
                            {
                                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is Roaming Network", networkNumber);
                                eStatus = EnumMBNetworkRoamingType.Roaming;
                            }
                        }
                        break;
                    case EnumMBNetworkScanType.HomeNetworks:
                        {
                            eStatus = EnumMBNetworkRoamingType.Unknown;
                        }
                        break;
                    case EnumMBNetworkScanType.AllNetworks:
                        {
                            networkNumberType = IsPreferredRoamingNetwork(networkNumber);
                            if (networkNumberType == NetworkNumberType.PREFERRED_ROAMING)
                            {
                                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is PreferredRoaming Network", networkNumber);
                                eStatus = EnumMBNetworkRoamingType.PreferredRoaming;
                            }
                            else if (networkNumberType == NetworkNumberType.INVALID_NETWORK_NUMBER)
                            {   
                                _log.Info("renneVio: GetMBNetworkRoamingStatus: {0} Is Home network", networkNumber);
                                return eStatus;
                            }
                            else
                            {
                                eStatus = EnumMBNetworkRoamingType.Unknown;
                            }
                        }
                        break;
                    default:
                        {
                            eStatus = EnumMBNetworkRoamingType.Unknown;
                        }
                        break;
                }
            }
            else
            {
                eStatus = EnumMBNetworkRoamingType.Unknown;
            } 
            _log.Info("renneVio: GetMBNetworkRoamingStatus :Roaming status of network number {0} is {1}", networkNumber, eStatus);
	        return eStatus;
        }

        /// <summary>
        /// Allows or refuses a network by checking, in order, the home number, the home-equivalent
        /// list and the preferred-roaming list. Each allowing outcome records the matching roaming
        /// status. A refusal caused by an invalid number, or by roaming not being allowed, leaves
        /// _currentRoamingStatus unchanged. Example: with home "310410", the input "31041" matches
        /// the trimmed home number and is allowed as Home.
        /// </summary>
        private bool AllowNetwork(string networkNumber)
        {
            _log.Info  ("renneVio: AllowNetwork Evaluation..");
            NetworkNumberType eStatus = NetworkNumberType.INVALID_NETWORK_NUMBER;

            eStatus = IsHomeNetwork(networkNumber);
            if (eStatus == NetworkNumberType.HOME)
            {
                _log.Info("renneVio: AllowNetwork: {0} Is Home network", networkNumber);
                this._currentRoamingStatus= EnumMBNetworkRoamingType.Home;
                return true;
            }
            else if (eStatus == NetworkNumberType.INVALID_NETWORK_NUMBER)
            {
                _log.Info("renneVio: AllowNetwork: {0} Is Invalid Network Number", networkNumber);
                return false;
            }

            // Reached only for NOT_HOME or FAILED. FAILED includes an empty input number, which
            // then also fails the list lookups below.
            eStatus = IsHomeEquivalentNetwork(networkNumber);
            if (eStatus == NetworkNumberType.HOME_EQUIVALENT)
            {
                _log.Info("renneVio: AllowNetwork: {0} Is Home Equivalent network", networkNumber);
                this._currentRoamingStatus= EnumMBNetworkRoamingType.HomeEquivalent;
                return true;
            }
            else if (eStatus == NetworkNumberType.INVALID_NETWORK_NUMBER)
            {
                _log.Info("renneVio: AllowNetwork: {0} Is Invalid Network Number", networkNumber);
                return false;
            }
            // Need to figure out whether network is home, HEN, PRN, or roaming net
            // Want to check the preferred lists from most pref to least pref - Home, HEN, PRN, roaming net

            EnumMBNetworkScanType eRoamingAllowed = EnumMBNetworkScanType.PreferredNetworks;

            if (MBHelper.Instance.IsRoamingAllowed(ref eRoamingAllowed))
            {
                switch (eRoamingAllowed)
                {
                    // Any valid network passes under this setting. Listed networks are recorded as
                    // PreferredRoaming, and every other network as Roaming.
                    case EnumMBNetworkScanType.PreferredNetworks:
                        {
                            eStatus = IsPreferredRoamingNetwork(networkNumber);
                            if (eStatus == NetworkNumberType.PREFERRED_ROAMING)
                            {
                                _log.Info("renneVio: AllowNetwork: {0} Is PRN", networkNumber);
                                this._currentRoamingStatus= EnumMBNetworkRoamingType.PreferredRoaming;
                                return true;
                            }
                            else if (eStatus == NetworkNumberType.INVALID_NETWORK_NUMBER)
                            {
                                _log.Info("renneVio: AllowNetwork: {0} Is Invalid Network Number", networkNumber);
                                return false;
                            }
                            else
                            {
                                _log.Info("renneVio: AllowNetwork: {0} Is Roaming. Not PRN", networkNumber);
                                _currentRoamingStatus = EnumMBNetworkRoamingType.Roaming;
                                return true;
                            }
                        }

                    // This setting refuses every non-home, non-equivalent network and records
                    // Unknown.
                    case EnumMBNetworkScanType.HomeNetworks:
                        {
                            // Currently functionality not in-place
                            this._currentRoamingStatus = EnumMBNetworkRoamingType.Unknown;
                            return false;
                        }

                    // Only networks on the preferred-roaming list pass under this setting. Any
                    // other network is refused and recorded as Unknown.
                    case EnumMBNetworkScanType.AllNetworks:
                        {
                            eStatus = IsPreferredRoamingNetwork(networkNumber);
                            if (eStatus == NetworkNumberType.PREFERRED_ROAMING)
                            {
                                _log.Info("renneVio: AllowNetwork: {0} Is PRN", networkNumber);
                                this._currentRoamingStatus = EnumMBNetworkRoamingType.PreferredRoaming;
                                return true;
                            }
                            else if (eStatus == NetworkNumberType.INVALID_NETWORK_NUMBER)
                            {
                                _log.Info("renneVio: AllowNetwork: {0} Is Invalid Network Number", networkNumber);
                                return false;
                            }
                            else
                            {
                                _currentRoamingStatus = EnumMBNetworkRoamingType.Unknown;
                                return false;
                            }
                        }

                    // An unrecognised setting breaks out to the final return false and leaves
                    // _currentRoamingStatus unchanged.
                    default:
                        break;
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads the attached network number from the driver. A success, or the
        /// TWWA_NOTIFY_RADIO_AF_BLOCKED result, counts as usable and updates
        /// _attachedNetworkNumber. Any other result returns an empty string. When the device is not
        /// servicable, the field of the unqueried structure is returned and the cache is not
        /// updated.
        /// </summary>
        private string GetAttachedNetworkNumber()
        {
            TwwaNetworkInfoStruct tNetInfo = new TwwaNetworkInfoStruct();
            tNetInfo.cbSize = (uint)Marshal.SizeOf(tNetInfo.GetType());
            if (IsDeviceServicable())
            {
                TwwaReasonCodeEnum iResult = ManagedTWWAWrapper.QueryNetworkInfo(ref tNetInfo);
                if (iResult == TwwaReasonCodeEnum.TWWA_SUCCESS || iResult == TwwaReasonCodeEnum.TWWA_NOTIFY_RADIO_AF_BLOCKED)
                {
                    // This cached copy is what AttachedNetworkNumber returns later.
                    _attachedNetworkNumber = (tNetInfo.szNetworkNumber).ToString();
                    return tNetInfo.szNetworkNumber;
                }
                else
                {
                    _log.Info("renneVio: MBAdapter: QueryNetworkInfo failed");
                    return string.Empty;
                }
            }
            else
            {
                return tNetInfo.szNetworkNumber;
            }            
        }

        /// R3.2.3.1 <br/>
        /// Description : determines whether network is Home network.<br/>
        /// parameter : string networkNumber - network number.
        /// <putput : NetworkNumberType - HOME, False (NOT_HOME), INVALID_NETWORK_NUMBER, Failed.
        private NetworkNumberType IsHomeNetwork(string networkNumber)
        {
            // Compares a number with the SIM home number and returns HOME, NOT_HOME,
            // INVALID_NETWORK_NUMBER (no home number), or FAILED (empty input). For a 6-digit home
            // number its first five digits also match. Example: home "310410" accepts "310410" and
            // "31041". A 5-digit home number accepts only itself.
            if (IsCDMAFamily)
            {
                return NetworkNumberType.HOME;
            }
            string home = GetHomeNetworkNumber();

            if (String.IsNullOrEmpty(home))
                return NetworkNumberType.INVALID_NETWORK_NUMBER;

            string shortHomeNetNumber = string.Empty;
            _log.Info("renneVio: IsHomeNetwork: Input net number: {0} : Home net number: {1}", networkNumber, home);

            /// Normalize SIM plmn number length
            if (home.Length == 6)
                shortHomeNetNumber = home.Substring(0, home.Length - 1);

            if (!String.IsNullOrEmpty(networkNumber))
            {
                if (networkNumber.Equals(home) == true || networkNumber.Equals(shortHomeNetNumber) == true)
                {
                    _log.Info("renneVio: IsHomeNetwork: True");
                    return NetworkNumberType.HOME;
                }
                else
                {
                    _log.Info("renneVio: IsHomeNetwork: False");
                    return NetworkNumberType.NOT_HOME;
                }
            }
            else
            {
                _log.Info("renneVio: IsHomeNetwork: False");
                return NetworkNumberType.FAILED;
            }
        }

        /// R3.2.3.2 <br/>
        /// Description: determine if the network number is an HEN network.<br/>
        /// parameter : String NetworkNumber (can be 5 or 6 digits )<br/>
        /// return : NetworkNumberType
        private NetworkNumberType IsHomeEquivalentNetwork(string networkNumber)
        {
            // Looks the number up in the home-equivalent list configured for the home number. The
            // result is HOME_EQUIVALENT when the number, or the first five digits of a 6-digit
            // number, is listed. It is NOT_HOME_EQUIVALENT for an unlisted 6-digit number, and
            // FAILED for an empty list or an unlisted number of another length. Example: input
            // "310410" against list ["31041"] matches on the second try.
            string homeNetNumber = GetHomeNetworkNumber();

            if (String.IsNullOrEmpty(homeNetNumber))
                return NetworkNumberType.INVALID_NETWORK_NUMBER;

            List<string> HENList = new List<string>();
            HENList = MBHelper.Instance.GetConfiguredNetworkList(EnumMBNetworkScanType.HomeNetworks, homeNetNumber);

            _log.Info("renneVio: IsHomeEquivalentNetwork: Input net number: {0}", networkNumber);
            _log.Info("renneVio: IsHomeEquivalentNetwork: Configured HEN list for home number {0}", homeNetNumber);
            foreach (string str in HENList)
            {
                _log.Verbose("renneVio: IsHomeEquivalentNetwork: Configured HEN net number: {0}", str);
            }

            /// Normalize plmn number length
            if (HENList.Count > 0)
            {
                // A null input is passed to Contains without error. It simply does not match, and
                // the length check that follows skips it.
                if (HENList.Contains(networkNumber))
                {
                    _log.Info("renneVio: IsHomeEquivalentNetwork: True");
                    return NetworkNumberType.HOME_EQUIVALENT;
                }
                else
                {
                    /// Check more if the input network number is 6 digit => get the first 5 digits from
                    /// the input and check if it is contained in the HENList
                    if (networkNumber != null && networkNumber.Length == 6)
                    {
                        string shortNetworkNumber = networkNumber.Substring(0, networkNumber.Length - 1);

                        if (HENList.Contains(shortNetworkNumber))
                        {
                            _log.Info("renneVio: IsHomeEquivalentNetwork: True");
                            return NetworkNumberType.HOME_EQUIVALENT;
                        }
                        else
                        {
                            _log.Info("renneVio: IsHomeEquivalentNetwork: False");
                            return NetworkNumberType.NOT_HOME_EQUIVALENT;
                        }
                    }
                }
            }

            _log.Info("renneVio: IsHomeEquivalentNetwork: False");
            return NetworkNumberType.FAILED;
        }

        /// R3.2.3.3 <br/>
        /// Description : Determines if the network is a Preferred roaming network <br/>
        /// parameter : String NetworkNumber - the network number in string format which can contain 5/6 digits 
        /// return : NetworkNumberType
        private NetworkNumberType IsPreferredRoamingNetwork(string networkNumber)
        {
            // Same lookup pattern as IsHomeEquivalentNetwork, but against the list configured
            // under AllNetworks for the home number. Callers treat NOT_PREFERRED_ROAMING and
            // FAILED alike; only INVALID_NETWORK_NUMBER and PREFERRED_ROAMING are handled
            // separately.
            string homeNetNumber = GetHomeNetworkNumber();

            if (String.IsNullOrEmpty(homeNetNumber))            
                return NetworkNumberType.INVALID_NETWORK_NUMBER;

            List<string> PRNList = new List<string>();
            PRNList = MBHelper.Instance.GetConfiguredNetworkList(EnumMBNetworkScanType.AllNetworks, homeNetNumber);
            
            _log.Info("renneVio: IsPreferredRoamingNetwork: Input net number: {0}", networkNumber);
            _log.Info("renneVio: IsPreferredRoamingNetwork: Configured PRN list for home number {0}", homeNetNumber);
            foreach (string str in PRNList)
            {
                _log.Verbose("renneVio: IsPreferredRoamingNetwork: Configured HEN net number: {0}", str);
            }

            /// Normalize plmn number length
            if (PRNList.Count > 0)
            {
                if (PRNList.Contains(networkNumber))
                {
                    _log.Info("renneVio: IsPreferredRoamingNetwork: True");
                    return NetworkNumberType.PREFERRED_ROAMING;
                }
                else
                {
                    /// Check more if the input network number is 6 digit => get the first 5 digits from
                    /// the input and check if it is contained in the PRNList
                    if (networkNumber != null && networkNumber.Length == 6)
                    {
                        string shortNetworkNumber = networkNumber.Substring(0, networkNumber.Length - 1);

                        if (PRNList.Contains(shortNetworkNumber))
                        {
                            _log.Info("renneVio: IsPreferredRoamingNetwork: True");
                            return NetworkNumberType.PREFERRED_ROAMING;
                        }
                        else
                        {
                            _log.Info("renneVio: IsPreferredRoamingNetwork: False");
                            return NetworkNumberType.NOT_PREFERRED_ROAMING;
                        }
                    }
                }
            }

            _log.Info("renneVio: IsPreferredRoamingNetwork: False");
            return NetworkNumberType.FAILED;
        }

        /// R3.2.3.0 <br/>
        /// Description : Gets the Network info. from MBN and creates a Network (MBN) object.<br/>
        /// Parameter :  none <br/>
        /// Return : MBNetwork - Network object
        private MBNetwork QueryCurrentNetworkInfo()
        {
            // Returns null when sniffing is cancelled or the device is not servicable, so callers
            // must handle null. A failed network info query throws MBException, except on
            // CDMA-family devices. Those continue and build the network from whatever the
            // structure holds. The signal level is read before the network type, and
            // BuildMBNetwork fills the object created here.
            MBNetwork mbNetwork = null;

            if (IsNetworkSniffCancelled() || !IsDeviceServicable())
            {
            }
            else
            {
                mbNetwork = new MBNetwork();
                // Query the current network for Network Number etc. and create the object.
                TwwaNetworkInfoStruct tNetInfo = new TwwaNetworkInfoStruct();
                tNetInfo.cbSize = (uint)Marshal.SizeOf(tNetInfo.GetType());

                TwwaReasonCodeEnum iResult = ManagedTWWAWrapper.QueryNetworkInfo(ref tNetInfo);

                // Both TWWA_SUCCESS and TWWA_NOTIFY_RADIO_AF_BLOCKED are treated as usable
                // results, as in GetAttachedNetworkNumber.
                switch (iResult)
                {
                    case TwwaReasonCodeEnum.TWWA_SUCCESS:
                        break;
                    case TwwaReasonCodeEnum.TWWA_NOTIFY_RADIO_AF_BLOCKED:
                        break;
                    default:
                        if (!IsCDMAFamily)
                        {
                            _log.Info("renneVio: MBAdapter: QueryNetworkInfo failed");
                            throw new MBException(iResult);
                        }
                        break;
                }

                int signalPercent = QuerySignalLevel();
                BuildMBNetwork(tNetInfo, signalPercent, QueryNetworkType(), mbNetwork);
                _log.Info("renneVio: Network Details : {0} - {1} - {2} - {3}", mbNetwork.NetworkName, mbNetwork.SignalStrength, mbNetwork.FriendlyNetworkType, mbNetwork.ConnectionState);                
            }
            return mbNetwork;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Get the Current Attached Network Number. This is required only for CDMA and has been added for the same
        /// </summary>
        /// <returns>current attached Network Number</returns>
        public string AttachedNetworkNumber()
        {
            // Returns the value cached by the last usable query in GetAttachedNetworkNumber,
            // without a driver call. It stays at its previous value while queries fail.
            return _attachedNetworkNumber;
        }

        /// <summary>
        /// Queries the statistics of the current network
        /// </summary>
        /// <returns>Returns the statistics</returns>
        public MBNetworkStats NetworkStats
        {
            // Builds the statistics handed to consumers. The stored _networkStats is the base;
            // gaps in it are filled from cached adapter state, and roaming, power and APN fields
            // are recomputed on every read. Each read calls the driver for power information.
            get
            {
                // Retrieves the existing NetworkStats object and return the deep-copy to the consumer
                MBNetworkStats netStatsCopy = new sydeTix.MB.MBNetworkStats();
                // Only the read of _networkStats is done under _networkStatLock. The adjustments
                // below run outside the lock.
                lock (_networkStatLock)
                {
                    netStatsCopy = _networkStats;
                }

                /// Populate default values if WMI doesn't return the following fields
                if ((netStatsCopy.CurrentNetworkType == NetworkTypeEnum.NO_SERVICE) || (netStatsCopy.CurrentNetworkType == NetworkTypeEnum.UNKNOWN)) //Incase WMIfails
                {
                    // NO_SERVICE and UNKNOWN are both replaced by the type last cached in
                    // _currentNetworkType.
                    netStatsCopy.CurrentNetworkType = _currentNetworkType;
                }
                    

                if (netStatsCopy.SignalPercent == 0)
                {
                    // A signal of 0 is replaced by the current network's strength cast to ushort.
                    netStatsCopy.SignalPercent = (ushort)_currentNetwork.SignalStrength;
                }

                if (netStatsCopy.HasNetworkID == false)
                {
                    // HasNetworkID is forced true even when the current network number is itself
                    // empty.
                    netStatsCopy.HasNetworkID = true;
                    netStatsCopy.NetworkID = _currentNetwork.NetworkNumber;
                }

                {
                    // The roaming flag from the driver is overridden by the adapter's own
                    // classification. PreferredRoaming and Roaming map to true; Home,
                    // HomeEquivalent and Unknown map to false.
                    EnumMBNetworkRoamingType eStatus = GetCurrentMBNetworkRoamingStatus();
                    if (eStatus == EnumMBNetworkRoamingType.PreferredRoaming || eStatus == EnumMBNetworkRoamingType.Roaming)
                    {
                        netStatsCopy.IsRoaming = true;
                    }
                    else
                    {
                        netStatsCopy.IsRoaming = false;                   
                    }
                }

                // Same device power and system power mapping as in QueryNetworkStats, repeated on
                // every read of this property.
                char nRSSI = (char)10;
                char nSignalPercent = (char)10;
                ManagedTWWAWrapper.QueryDevicePower(ref nRSSI, ref nSignalPercent);
                netStatsCopy.DevicePower = (Convert.ToInt16(nRSSI)).ToString();

                uint iPowerSourceStatus = 0;
                uint nRemainingLifeTimeInSec = 0;
                bool bIsOnACPower = false;

                ManagedTWWAWrapper.GetSystemPower(ref iPowerSourceStatus, ref nRemainingLifeTimeInSec, ref bIsOnACPower);
                switch ((PowerSourceStatusEnum)iPowerSourceStatus)
                {
                    case PowerSourceStatusEnum.BATTERY_SYSTEM_POWER_SOURCE_STATUS:
                        {
                            netStatsCopy.PowerSource = "Battery";
                            break;
                        }
                    case PowerSourceStatusEnum.AC_POWER_SYSTEM_POWER_SOURCE_STATUS:
                        {
                            netStatsCopy.PowerSource = "External";
                            break;
                        }
                    default:
                        {
                            netStatsCopy.PowerSource = "Unknown";
                            break;
                        }
                }
                netStatsCopy.HostPower = nRemainingLifeTimeInSec.ToString();

                // APN and Country are filled only on non-CDMA devices with a known network number.
                // With a user-defined APN, APN is _sqmAPNName, or empty when none is set, and
                // Country still comes from the lookup. Otherwise both come from the lookup. An
                // exception during the lookup is caught, and the rest of the stats are still
                // returned.
                if (!IsCDMAFamily)
                {
                    netStatsCopy.IsCDMA = false;
                    if (!string.IsNullOrEmpty(_currentNetwork.NetworkNumber))
                    {
                        string netNum = _currentNetwork.NetworkNumber;
                        try
                        {
                            if (_usingUserDefinedAPN)
                            {
                                netStatsCopy.APN = string.Empty;
                                netStatsCopy.Country = string.Empty;
                                if (!string.IsNullOrEmpty(_sqmAPNName))
                                {
                                    netStatsCopy.APN = _sqmAPNName;
                                }
                                ApnNetworkEntryStruct APN = MBHelper.Instance.QueryApnNetwork(netNum);
                                if (!string.IsNullOrEmpty(APN.Country))
                                {
                                    netStatsCopy.Country = APN.Country;
                                }
                            }
                            else
                            {
                                ApnNetworkEntryStruct APN = MBHelper.Instance.QueryApnNetwork(netNum);
                                netStatsCopy.APN = APN.APN;
                                netStatsCopy.Country = APN.Country;
                            }
                        }
                        catch (Exception ex) 
                        { 
                        }
                    }
                }
                else
                {
                    netStatsCopy.IsCDMA = true;
                }

                /// return a deep-copy - this will be used by the sqm, com etc.
                return new MBNetworkStats(netStatsCopy);
            }
        }

        /// <summary>
        /// Query the network Attachment
        /// return TRUE if Network is Attached
        /// return FALSE if Network is not attached
        /// Calling this method was causing the connection to toggle 
        /// between connecting and connected states. So added a wait.
        /// </summary>
        public bool IsNetworkAttached()
        {
            // Returns true only when the driver reports status 1 or 48. A failed query is retried
            // once after a pause.
            TwwaReasonCodeEnum iResult = TwwaReasonCodeEnum.TWWAERR_FAIL;
            byte iStatus = 0;
            if (IsDeviceServicable())
            {
                lock (MBAdapter._currentTwwaDeviceInUse)
                {
                    iStatus = 0;
                    iResult = ManagedTWWAWrapper.QueryNetworkAttached(ref iStatus);
                    if (iResult == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        // A status of 1 or 48 counts as attached; any other value reported with
                        // TWWA_SUCCESS means not attached, and no retry is made in that case.
                        if (iStatus == 48 || iStatus == 1) //support bring-up WCDMA network
                            return true;
                        else
                            return false;
                    }
                    else
                    {
                        // The pause happens while _currentTwwaDeviceInUse is held, so other code
                        // locking the same object waits for the sleep and the retry to finish.
                        Thread.Sleep(SCAN_NETWORK_INTERVAL_ON_NET_UNATTACHED);
                        iResult = ManagedTWWAWrapper.QueryNetworkAttached(ref iStatus);
                        if (iResult == TwwaReasonCodeEnum.TWWA_SUCCESS)
                        {
                            if (iStatus == 48 || iStatus == 1) //support bring-up WCDMA network
                                return true;
                        }
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        // Description : get the Attached network type from MBN driver
        /// parameter : none
        /// Return :  Integer (0 indicates UNKNOWN)
        private NetworkTypeEnum QueryNetworkType()
        {
            // Returns the network type and stores it in _currentNetworkType and
            // _nCachedNetworkType. A cached value of 16, which the code's comments call unknown,
            // triggers a default: CDMA_1XRTT (9) for CDMA-family devices, GPRS (6) otherwise. When
            // sniffing is cancelled or the device is not servicable, 0 is returned and no field
            // changes.
            byte iNetworkType = 0;

            if (IsNetworkSniffCancelled() || !IsDeviceServicable())
            {
            }
            else
            {
                lock (MBAdapter._currentTwwaDeviceInUse)
                {
                    TwwaReasonCodeEnum iResult = ManagedTWWAWrapper.QueryNetworkType(ref iNetworkType);

                    if (iResult != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        // On a failed query, a known cached type is reused. If the cache is 16,
                        // the default is used instead, but it is not written back to the cache,
                        // and _networkTypeUnknown is set. When the cached type is known,
                        // _networkTypeUnknown keeps its previous value.
                        _log.Info("renneVio: QueryNetworkType: Returned error {0}. Defaulting to CDMA_1XRTT", iResult);
                        /// Use a default network type - CDMA_1XRTT                   
                        if (_nCachedNetworkType == 16)
                        {
                            _networkTypeUnknown = true;
                            if (this.IsCDMAFamily == true)
                            {
                                _log.Info("renneVio: QueryNetworkType: Defaulting to CDMA_1XRTT");
                                iNetworkType = 9;
                            }                            
                            else
                            {
                                _log.Info("renneVio: QueryNetworkType: Defaulting to GPRS");
                                iNetworkType = 6;
                            }
                        }
                        else
                        {
                            iNetworkType = _nCachedNetworkType;
                        }
                    }
                    else
                    {
                        // A successful query first clears the unknown flag, and the branches below
                        // may set it again.
                        _networkTypeUnknown = false;
                        
                        /// CDMA handset network type detection
                        /// Occassionally we seem to be getting a network type of 16 (unknown) even though the network type was determined to be cdma at install.
                        /// This causes QueryNetworkType() API to return TWWA_SUCCESS. In such cases return CDMA 1x since that is the default for CDMA.
                        if (iNetworkType == 16 && _nCachedNetworkType == 16)
                        {
                            // Trace for a non-CDMA device: with cache 16 and a report of 16, the
                            // result is 6, the cache becomes 6 and the flag is true. On the next
                            // call another report of 16 returns the cached 6 with the flag false.
                            _networkTypeUnknown = true;
                            if (this.IsCDMAFamily == true) //if we first validated the type of technology during installation as CDMA
                            {
                                _log.Info("renneVio: QueryNetworkType: Defaulting to CDMA_1XRTT");
                                iNetworkType = 9;
                            }
                            else
                            {
                                _log.Info("renneVio: QueryNetworkType: Defaulting to GPRS");
                                iNetworkType = 6;
                            }
                            _nCachedNetworkType = iNetworkType;
                        }
                        else if (iNetworkType == 16) // If we have 16 still, return cached info.
                        {
                            iNetworkType = _nCachedNetworkType;
                        }
                        else
                        {
                            _nCachedNetworkType = iNetworkType;
                        }
                    }
                    // Runs on every path through the locked branch, so a defaulted or cached type
                    // also becomes _currentNetworkType.
                    _currentNetworkType = (NetworkTypeEnum)iNetworkType;
                }
            }
            return (NetworkTypeEnum)iNetworkType;
        }
        #endregion Public Methods
    }
}
