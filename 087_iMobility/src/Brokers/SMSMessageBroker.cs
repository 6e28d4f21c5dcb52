/*
 * Copies SMS data between the client-definition CSMSContent type and the model SMSMessage type,
 * with one Convert overload for each direction; both overloads return null when given null.
 */
using iMobility.Model;
using sydeTix.ClientDefinitions;

namespace iMobility.Brokers
{
    public class SMSMessageBroker
    {
        public SMSMessage Convert(CSMSContent src)
        {
            SMSMessage dest = null;

            if (src != null)
            {
                dest = new SMSMessage();
                // A message converted from CSMSContent always starts unread, and the reverse
                // overload does not copy IsReadMessage back, so read state lives only on the model
                // side.
                dest.IsReadMessage = false;
                dest.IsNewMessage = src.IsNewMessage;
                dest.MessageIndex = src.MessageIndex;
                dest.Message = src.Message;
                dest.PhoneNumber = src.PhoneNumber;
                dest.TimeStamp = src.TimeStamp;
            }

            return dest;
        }

        public CSMSContent Convert(SMSMessage src)
        {
            CSMSContent dest = null;

            if (src != null)
            {
                dest = new CSMSContent();
                dest.IsNewMessage = src.IsNewMessage;
                dest.MessageIndex = src.MessageIndex;
                dest.Message = src.Message;
                dest.PhoneNumber = src.PhoneNumber;
                dest.TimeStamp = src.TimeStamp;
            }

            return dest;
        }
    }
}
