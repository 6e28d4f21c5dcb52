/*
 * Converts the engine's dial event arguments into client-side event argument objects. The nested
 * payloads, the connection data and each phonebook Pop, are handed to the static
 * Translate2ClientContract mappers. Both overloads return null for a null event, so a caller can
 * forward the result without checking it first.
 */
using System;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.DialTranslation
{
	public class EventTranslator : IEventTranslator
	{
		private static readonly IAppLog _log = new AppLog("EvtTrans: ", true);

        #region IEventTranslator Members
        
        public sydeTix.ClientDefinitions.CDialConnectionStatusEventArg Convert(sydeTix.EngineDefinitions.DialConnectionStatusEventArg src)
        {
            sydeTix.ClientDefinitions.CDialConnectionStatusEventArg o = null;
            if (null != src)
            {
                o = new ClientDefinitions.CDialConnectionStatusEventArg();
                // The callback data goes through the ConnectionCallbackData mapper, which casts
                // its raw action and state values to client enums.
                o.DialConnectionData = Translate2ClientContract.Convert(src.DialConnectionData);
                o.Name = src.Name;
            }
            return o;
        }

        public sydeTix.ClientDefinitions.CDialSearchEventArg Convert(sydeTix.EngineDefinitions.DialSearchEventArg src)
        {
            sydeTix.ClientDefinitions.CDialSearchEventArg o = null;
            if (null != src)
            {
                o = new ClientDefinitions.CDialSearchEventArg();

                o.SearchId = src.SearchId;
                o.TransactionCount = src.TransactionCount;
                o.TransactionIndex = src.TransactionIndex;

                // A null PopList stays null rather than becoming an empty list. Otherwise
                // ConvertAll builds a new list of the same length and order, with one CDialPop per
                // Pop.
                o.PopList = src.PopList == null ? null :
                    src.PopList.ConvertAll<sydeTix.ClientDefinitions.CDialPop>(
                        new Converter<sydeTix.DialPhonebook.Pop, sydeTix.ClientDefinitions.CDialPop>(Translate2ClientContract.Convert));
            }
            return o;
        }

        #endregion
    }
}
