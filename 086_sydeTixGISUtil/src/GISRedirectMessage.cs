/*
 * Holds a redirect reply's access procedure, access location, location name, login URL and
 * abort-login URL as five string properties over the base message's parameters dictionary, each
 * with its own key constant. Every getter checks ContainsKey first, so an unset field reads as
 * null instead of throwing. Every setter writes through the indexer, replacing any earlier value
 * under that key. ToString reads all five back through the getters, together with the base message
 * type and response code.
 */
using System;
using System.Text;
using sydeTix.Logger;
using sydeTix.GISUtil;

namespace sydeTix.GISUtil
{
    [Serializable]
    public class GISRedirectMessage : GISMessage
    {
        /// <summary>
        /// Each constant is the dictionary key its property reads and writes, so a property and its
        /// constant must change together.
        /// </summary>
        public const String ACCESS_PROCEDURE       = "AccessProcedure"      ;
        public const String ACCESS_LOCATION        = "AccessLocation"       ;
        public const String LOCATION_NAME          = "LocationName"         ;
        public const String LOGIN_URL              = "LoginURL"             ;
        public const String ABORT_LOGIN_URL        = "AbortLoginURL"        ;
        public GISRedirectMessage(IAppLog log) : base(log)
        {
        }

        public String AccessProcedure
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(ACCESS_PROCEDURE))
                {
                    // The explicit cast throws InvalidCastException if something other than a
                    // string was stored under this key.
                    val = (String)parameters[ACCESS_PROCEDURE];
                }
                return val;
            }
            set
            {
                // Assigning null keeps the key present with a null value, which the getter returns
                // just as it would for an unset key.
                parameters[ACCESS_PROCEDURE] = value;
            }
        }


        public String AccessLocation
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(ACCESS_LOCATION))
                {
                    val = (String)parameters[ACCESS_LOCATION];
                }
                return val;
            }
            set
            {
                parameters[ACCESS_LOCATION] = value;
            }
        }


        public String LocationName
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(LOCATION_NAME))
                {
                    val = (String)parameters[LOCATION_NAME];
                }
                return val;
            }
            set
            {
                parameters[LOCATION_NAME] = value;
            }
        }

        public String LoginURL
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(LOGIN_URL))
                {
                    val = (String)parameters[LOGIN_URL];
                }
                return val;
            }
            set
            {
                parameters[LOGIN_URL] = value;
            }
        }

        public String AbortLoginURL
        {
            get
            {
                String val = null;
                if (parameters.ContainsKey(ABORT_LOGIN_URL))
                {
                    val = (String)parameters[ABORT_LOGIN_URL];
                }
                return val;
            }
            set
            {
                parameters[ABORT_LOGIN_URL] = value;
            }
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // StringBuilder.Append of a null string appends nothing, so an unset field shows as an
            // empty label line rather than the text "null".
            sb.Append("\n [GISRedirectMessage] : ")
                .Append("\n\t").Append("AccessProcedure : ").Append(AccessProcedure)
                .Append("\n\t").Append("AccessLocation  : ").Append(AccessLocation)
                .Append("\n\t").Append("Location Name   : ").Append(LocationName)
                .Append("\n\t").Append("Login URL       : ").Append(LoginURL)
                .Append("\n\t").Append("AbortLogin URL  : ").Append(AbortLoginURL)
                .Append("\n\t").Append("Message Type    : ").Append(MessageType)
                .Append("\n\t").Append("Response Code   : ").Append(ResponseCode);
            return sb.ToString();
        }
    }
    
}
