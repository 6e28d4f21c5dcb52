/*
 * Declares device SMS operations: capability checks, sending and cancelling a send, and deleting
 * or reading SMSContent items chosen by EnumSMSRetrieveType.
 */
using System;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;

namespace sydeTix.DeviceAPI
{
    public interface ISubSMSEvents
    {
        bool EnableSMSFeature( );
        bool IsDeviceSMSCapable();
        void GetSMSCapabilities(out Boolean mtCapable, out Boolean moCapable );
        Boolean SendSMS(String targetMobileNumber, String smsMessage);
        void CancelSMSSend();
        Boolean DeleteSMS(SMSContent sms);
        List<SMSContent> ReadSMS(EnumSMSRetrieveType type);
    }
}
