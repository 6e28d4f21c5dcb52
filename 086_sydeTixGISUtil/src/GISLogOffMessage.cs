/*
 * Represents a logoff reply, which carries no fields beyond the base message type and response
 * code. ToString prints those two and throws KeyNotFoundException if either is missing.
 */
using System;
using System.Text;
using sydeTix.Logger;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISLogOffMessage : GISMessage
    {
        public GISLogOffMessage(IAppLog log)
            : base(log)
        {
        }

        public GISLogOffMessage()
        {
        }

        public override string ToString()
        {
            StringBuilder data = new StringBuilder();

            data.Append("\n [GISLogOffMessage] : ")
                .Append("\n\t").Append("Message Type    : ").Append(this.MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);

            return data.ToString();
        }
    }
}
