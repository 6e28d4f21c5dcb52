/*
 * Declares the callback signature for Ethernet device notifications and two contracts:
 * IENetContext, the per-device link, listener and IP operations that ENetContext implements, and
 * IENetAdapter, which extends IGenericAdapter with address properties, a connection query,
 * notification registration and IP release and renew.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.galroLor;

namespace sydeTix.Ethernet
{
    ///<summary>
    ///Callback function prototype
    ///</summary>
    public delegate void ENetNotificationDelegate(DeviceEventArg notify);

    ///<summary>
    ///Interface for the adapter contacts
    ///</summary>
    public interface IENetContext
    {
        AdapterId DeviceGuid { get; }

        INETAdapterAddressProperties AdapterAddressProperties { get; }

        EnumErrorCode Attach();

        EnumErrorCode Detach();

        EnumErrorCode GetNetworkList(ref sydeTix.NetworkStructs.NetworkList netList);

        bool LinkedUp { get; }

        /// <summary>
        /// ENetContext keeps the callback only after Attach and ignores it otherwise.
        /// </summary>
        void RegisterENetNotification(ENetNotificationDelegate ENetEvents);

        EnumErrorCode ReleaseIP();

        EnumErrorCode RenewIP();

        EnumErrorCode Scan();

        void UnRegisterENetNotification(ENetNotificationDelegate ENetEvents);

        EnumAdapterLinkState LinkState { get; }

        /// <summary>
        /// Feeds a link change into the same duplicate-filtered path as the system notifier.
        /// </summary>
        void SendDeviceEvent(EnumNETAdapterLinkChangeType type);
    }

    ///<summary>
    ///Interface for the adapter
    ///</summary>
    public interface IENetAdapter : IGenericAdapter
    {
        INETAdapterAddressProperties AdapterAddressProperties { get; }

        bool IsConnected();

        void RegisterENetNotification(ENetNotificationDelegate notify);

        EnumErrorCode ReleaseIP();

        EnumErrorCode RenewIP();
    }
}
