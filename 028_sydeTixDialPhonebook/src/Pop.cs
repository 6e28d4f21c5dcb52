/*
 * Parses one comma-separated access-point line into typed properties by fixed token positions. The
 * fields past the older layout (media bits, login procedure, broadband speed and site details) are
 * read only when the line has exactly POP_TOKENS tokens. The ISEEL flag comes from a second,
 * pipe-separated split of the combo token. The caller's flag records whether the line came from
 * the main or the customer phonebook, and GetSpeed picks between the ISDN and modem speeds.
 */
using System;

namespace sydeTix.DialPhonebook
{
    public class Pop
    {
        #region [ POP FIELD PROPERTIES ]
        /// <summary>
        /// These are zero-based indexes into the comma-split line; changing one shifts which value
        /// each property receives.
        /// </summary>
        private const int COUNTRY           = 0;
        private const int REGION            = 1;
        private const int CITY              = 2;
        private const int AREA_CODE         = 3;
        private const int PHONE_NUMBER      = 4;
        private const int POP               = 5;
        private const int SCRIPT            = 6;
        private const int PREFIX            = 7;
        private const int SUFFIX            = 8;
        private const int RATE_UNIT_FLD     = 9;
        private const int CERT_ISSUED_TO    = 10;
        private const int TIME_END          = 11;
        private const int USAGE_START       = 12;
        private const int USAGE_END         = 13;
        private const int PRICE             = 14;
        private const int MAX_SPEED         = 15;
        private const int ISDN              = 16;
        private const int COMBO             = 17;
        private const int CHAP              = 18;   // No longer used
        private const int STATIC_DNS        = 19;
        private const int DNS_IP            = 20;
        private const int QOS               = 21;
        private const int SUPPORT_PHONE     = 22;   // No longer used
        private const int SUPPORT_MESG      = 23;
        private const int ALL_CITY          = 24;
        private const int SORT_ORDER        = 25;
        private const int MEDIA             = 26;
        private const int BILL_CODE         = 27;
        private const int MEDIA_ACCESS_TYPE = 28;
        private const int LOGIN_PROCEDURE   = 29;
        private const int MAX_BBSPEED       = 30;
        private const int SITE_NAME         = 31;
        private const int SITE_TYPE         = 32;
        private const int SITE_ADDRESS      = 33;
        private const int SITE_PHONE        = 34;

        //Used for ENET TOKEN(17Th Token) only
        private const int NETWORK_NAME      = 0;
        /// <summary>
        /// These are counted from 0 within the combo token after splitting on '|'; only the ISEEL
        /// index is read below.
        /// </summary>
        private const int TIME_DAY_STARTS   = 1;
        private const int LOCATION_GROUP_ID = 2;
        private const int ISEEL_ENABLED     = 3;

        //Used for ENET, and must be changed if the previous two value added or reduced
        private const int MIN_COMBO_FIELDS = 5;   

        private const string ACCESS_MODEM = "MODEM";
        private const string ACCESS_ISDN  = "ISDN";
        #endregion

        private int _usageStart;
        private int _usageEnd;
        private string _supportMsg = string.Empty;
        private string _billCode = string.Empty;
        private string _media = string.Empty;
        /// <summary>
        /// Index 0 counts a "MODEM" media token and index 1 an "ISDN" one; each constructor call
        /// raises at most one of them to 1.
        /// </summary>
        private int[] _accessType = new int[2];
        private string _loginProc = string.Empty;
        private string _bbMaxSpeed = string.Empty;

        /// <summary>
        /// Numeric fields stay 0, while the strings not listed, such as the site fields and
        /// CertIssuedTo, stay null.
        /// </summary>
        public Pop()
        {
            PopID = string.Empty;
            CountryCode = string.Empty;
            RegionCode = string.Empty;
            City = string.Empty;
            AreaCode = string.Empty;
            PhoneNumber = string.Empty;
            ScriptFile = string.Empty;
            Prefix = string.Empty;
            Suffix = string.Empty;
            DnsIP = string.Empty;
        }

        /// <summary>
        /// The two source flags are always opposite: isiPassPop true marks a main-phonebook entry,
        /// false a customer one.
        /// </summary>
        public Pop(string popDetail, bool isiPassPop)
        {
            string tmp = string.Empty;

            Tokenizer buffer = new Tokenizer(popDetail, ',');

            PopID        = buffer.GetToken(POP)   ?? string.Empty;   
            CountryCode  = buffer.GetToken(COUNTRY) ?? string.Empty; 
            RegionCode   = buffer.GetToken(REGION)  ?? string.Empty;
            City         = buffer.GetToken(CITY)    ?? string.Empty; 
            AreaCode     = buffer.GetToken(AREA_CODE) ?? string.Empty;
            PhoneNumber  = buffer.GetToken(PHONE_NUMBER) ?? string.Empty;
            MaxSpeed     = buffer.GetIntToken(MAX_SPEED);
            // ModemSpeed copies MaxSpeed, so a MAX_SPEED token of 56000 makes GetSpeed(0) return
            // 56000.
            ModemSpeed   = MaxSpeed;
            ScriptFile   = buffer.GetToken(SCRIPT) ?? string.Empty;
            Prefix       = buffer.GetToken(PREFIX) ?? string.Empty;
            Suffix       = buffer.GetToken(SUFFIX) ?? string.Empty;
            QoS          = buffer.GetIntToken(QOS);
            _supportMsg  = buffer.GetToken(SUPPORT_MESG) ?? string.Empty;
            AllCity      = buffer.GetIntToken(ALL_CITY);
            SortOrder    = buffer.GetIntToken(SORT_ORDER);
            RateUnit     = buffer.GetIntToken(RATE_UNIT_FLD);
            CertIssuedTo = buffer.GetToken(CERT_ISSUED_TO) ?? string.Empty;
            _usageStart  = buffer.GetIntToken(USAGE_START);
            _usageEnd    = buffer.GetIntToken(USAGE_END);
            // bool.TryParse accepts only "true" or "false" in any letter case, so a token such as
            // "1" reads as false.
            IsStaticDns  = buffer.GetBoolToken(STATIC_DNS);
            DnsIP        = buffer.GetToken(DNS_IP) ?? string.Empty;
            HasIsdn      = buffer.GetIntToken(ISDN);
            _media       = buffer.GetToken(MEDIA) ?? string.Empty;
            _billCode    = buffer.GetToken(BILL_CODE) ?? string.Empty;
            sydeTixPop     = isiPassPop;
            CustomerPop  = !isiPassPop;

            // The comparison is exact and case-sensitive; any other media text leaves both
            // counters at 0.
            if (_media == ACCESS_MODEM)
            {
                _accessType[0]++;
            }
            else if (_media == ACCESS_ISDN)
            {
                _accessType[1]++;
            }

            // Are we processing a new format?
            if (buffer.TokenCount == DialerDef.POP_TOKENS)
            {
                // Convert.ToInt32 in base 16 accepts an optional "0x" prefix, so "0x0C" gives 12,
                // modem plus ethernet; non-hex text throws FormatException, and an empty token
                // leaves MediaAccType at 0.
                tmp = buffer.GetToken(MEDIA_ACCESS_TYPE);
                if (tmp.Length > 0)
                {
                    MediaAccType = Convert.ToInt32(tmp, 16);
                }
                _loginProc    = buffer.GetToken(LOGIN_PROCEDURE) ?? string.Empty;
                _bbMaxSpeed   = buffer.GetToken(MAX_BBSPEED) ?? string.Empty;
                SiteName      = buffer.GetToken(SITE_NAME) ?? string.Empty;
                SiteType      = buffer.GetToken(SITE_TYPE) ?? string.Empty;
                SiteAddress   = buffer.GetToken(SITE_ADDRESS) ?? string.Empty;
                SitePhone     = buffer.GetToken(SITE_PHONE) ?? string.Empty;
            }

            // Get the ENet combo info
            string combo = buffer.GetToken(COMBO);
            buffer = new Tokenizer(combo, '|');
            // With at least five pipe-separated fields, field 3 decides and only the exact text
            // "1" enables ISEEL; with fewer, including a combo token with no '|', the access point
            // counts as enabled.
            if (buffer.TokenCount >= MIN_COMBO_FIELDS)
            {
                iSEELEnabled = buffer.GetToken(ISEEL_ENABLED) == "1";
            }
            else
            {
                iSEELEnabled = true;
            }
        }

        #region [ ENET PROPERTIES ]
        public bool sydeTixPop    { get; private set; }

        public bool CustomerPop { get; private set; }
        
        public bool iSEELEnabled { get; private set; }
        #endregion

        // Created by bitmask values - PopDefs:Dialer [2.5.0]
        public int MediaAccType { get; private set; }
        public string CountryCode { get; private set; }

        public string RegionCode { get; private set; }

        public string City { get; private set; }

        public string PhoneNumber { get; private set; }

        public int MaxSpeed { get; private set; }

        public string AreaCode { get; private set; }

        public double Price { get; private set; }

        public int HasIsdn { get; private set; }

        /// <summary>
        /// Multiplies the ISDN token by 64000, e.g. 2 gives 128000.
        /// </summary>
        public int ISDNSpeed { get { return HasIsdn * 64000; } }

        public int ModemSpeed { get; private set; }

        #region [ ENET PSEUDO PROPERTIES ]
        public string PopID { get; private set; }

        public string ScriptFile { get; private set; }

        public string Prefix { get; private set; }

        public string Suffix { get; private set; }

        public int SortOrder { get; private set; }

        public int AllCity { get; private set; }

        public int QoS { get; private set; }

        public string SiteName { get; private set; }

        public string SiteType { get; private set; }

        public string SiteAddress { get; private set; }

        public string SitePhone { get; private set; }

        public string CertIssuedTo { get; private set; }

        public int RateUnit { get; private set; }

        public bool IsStaticDns { get; private set; }

        public string DnsIP { get; private set; }
        #endregion

        /// <summary>
        /// Any non-zero media argument returns the same value as ISDNSpeed, and 0 returns
        /// ModemSpeed; e.g. HasIsdn 1 and MaxSpeed 56000 give 64000 for media 1 and 56000 for media
        /// 0.
        /// </summary>
        public int GetSpeed(int media)
        {
            if (media != 0)
            {
                return HasIsdn * 64000;
            }
            else
            {
                return ModemSpeed;
            }

        }
    }
}
