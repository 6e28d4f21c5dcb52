/*
 * Declares the per-user side of a Wi-Fi context, where profile storage and association are tied to
 * a user name. InitializeCurrentUserClient takes the logged-on user's name and pairs with
 * UninitializeCurrentUserClient.
 */
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;


namespace sydeTix.WiFi
{
    public interface INativeWifiUserContext
    {
        AdapterId DeviceGuid { get; }

        INETAdapterAddressProperties AdapterAddressProperties { get; }

        EnumErrorCode SetUserProfile(string userName, string profileName, string xml);
        EnumErrorCode SetProfile(string xml, string userName);

        EnumErrorCode InitializeCurrentUserClient(string currentLoggedOnUserName);
        void UninitializeCurrentUserClient();

        EnumErrorCode Associate(string strUsername, string profileName);
    }
}
