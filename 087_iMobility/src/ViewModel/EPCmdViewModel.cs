using System;
using System.Windows.Controls;
using System.Threading;



using System.Windows;


namespace iMobility.ViewModel
{
    /// <summary>
    /// Enumeration of hide character options
    /// </summary>
    public enum HideCharacters
    {
        False,
        True,
        /// <summary>
        /// Allow is a third state beyond a plain boolean, so this cannot be swapped for a bool.
        /// </summary>
        Allow
    }

    /// <summary>
    /// Enum of the type of account form to display
    /// </summary>
    public enum EnumAccountFormType
    {
        /// <summary>
        /// MYACCOUNT is pinned to zero, making it the default form type.
        /// </summary>
        MYACCOUNT = 0,
        CONNECT_CREDENTIALS,
        VPNCONNECT_CREDENTIALS,
        RECONNECT_CREDENTIALS
    }

    /// <summary>
    /// Enum of Mode for network profile edit form
    /// </summary>
    public enum NetworkProfileMode : int
    {
        /// <summary>
        /// Only two modes exist; InternetSharingMode takes the value 1.
        /// </summary>
        EditNetworkProfileMode = 0,
        InternetSharingMode
    }

    /// <summary>
    /// This enum defines all the possible final buttons supported by the
    /// WICSComponent.dll version 2.1.
    /// </summary>
    [Flags]
    public enum ConnectionStatusButton
    {
        /// <summary>
        /// None is zero, so a test such as (value &amp; OK) != 0 is the way to check for a button.
        /// </summary>
        None    = 0x00000000,
        Close   = 0x00000001,
        OK      = 0x00000002,
        Cancel  = 0x00000004,
        Yes     = 0x00000008,
        No      = 0x00000010
    }

    /// <summary>
    /// EnumSimCommandStatus defines all the possible states of the SIM as 
    /// supplied by the SIM Change notification sent by MB Devices.
    /// </summary>
    internal enum EnumSIMCommandStatus
    {
        /// <summary>
        /// Undefined is zero, so a status that was never set reads as Undefined.
        /// </summary>
        Undefined = 0,
        ErrorNoSIM,
        ErrorIncompatibleSIM,
        ErrorConnectionActive,
        ErrorMEPPUKed,
        ErrorMEPLocked,
        Change,
        Enable,
        Unlock,
        UnPUK,
        CustomPinRequired,
        Pin2Required,
        DeviceSIMPinRequired,
        DeviceFirstSIMPinRequired,
        NetworkPinRequired,
        NetworkSubsetPinRequired,
        SvcProviderPinRequired,
        CorporatePinRequired,
        SubsidyPinRequired,
        /// <summary>
        /// Two catch-all states are kept apart: one for unknown SIM states and one for known states
        /// that are not handled.
        /// </summary>
        UnHandledSIMState,
        KnownUnHandledSIMState
    }
   
    /// <summary>
    /// Members carry implicit values in listed order, so adding one in the middle renumbers those
    /// after it.
    /// </summary>
    public enum EnumTest
    {
        AskUserConsent,
        AuthenticationFailover,
        BrowserLogin,
        ConfigUpdate,
        ConnectionStatus,
        Credentials,
        DelayHide,
        DialWindow,
        DispatcherQueue,
        ExecuteEPCmd,
        ExportXAMLImages,
        GenericToken,
        GetUserLocale,
        Help,
        MBSimulator,
        MessageWithQuotes,
        NetworkSorting,
        NoNetworks,
        PrivilegesList,
        RemoveFirstNetwork,
        RepeatAuthentication,
        ShowDialog,
        SmartCardPin,
        SortVersionEx,
        ThreadPool,
        ToggleEthernet,
        ToggleOpacity,
        UnsecureActiveProfile,
        WifiKeyRequired,
        WorkingSetDisplay,
        None
    }
}
