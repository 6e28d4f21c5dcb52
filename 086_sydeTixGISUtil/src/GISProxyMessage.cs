/*
 * Carries a proxy reply's next URL and delay in the base message's parameters dictionary under the
 * NextURL and Delay keys. It exposes them as typed properties and prints them, with the base type
 * and response code, in ToString.
 */
using System;
using System.Text;
using sydeTix.Logger;
using sydeTix.GISUtil;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISProxyMessage : GISMessage
    {
        public const String NEXT_URL = "NextURL" ;
        public const String DELAY    = "Delay"   ;
        public GISProxyMessage(IAppLog log) : base(log)
        {
        }

        public String NextURL
        {
            get
            {
                String val = null;
                // An unset key yields null instead of a KeyNotFoundException.
                if (parameters.ContainsKey(NEXT_URL))
                {
                    val = (String)parameters[NEXT_URL];
                }
                return val;
            }
            set
            {
                parameters[NEXT_URL] = value;
            }
        }

        public int Delay
        {
            get
            {
                // Absent, non-string or empty values read as 0. A non-numeric string makes
                // Convert.ToInt32 throw FormatException.
                if (parameters.ContainsKey(DELAY) && !String.IsNullOrEmpty(parameters[DELAY] as String))
                {
                    return System.Convert.ToInt32(parameters[DELAY]);
                }
                return 0;
            }
            set
            {
                // Kept as text, so a delay of 5 is stored as "5" alongside the string parameters.
                parameters[DELAY] = System.Convert.ToString(value);
            }
        }
        
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Goes through the getters, so an unset NextURL appends nothing and an unset Delay
            // prints 0.
            sb.Append("\n [GISProxyMessage] : ")
                .Append("\n\t").Append("NextURL       : ").Append(NextURL)
                .Append("\n\t").Append("Delay         : ").Append(Delay)
                .Append("\n\t").Append("Message Type  : ").Append(MessageType)
                .Append("\n\t").Append("Response Code : ").Append(ResponseCode);
            return sb.ToString();
        }
    }
}
