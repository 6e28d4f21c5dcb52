using System;
using System.IO;
using System.Net;


namespace sydeTix.MB
{
    /// <summary>
    /// Reads carrier access point settings from an INI file whose sections are keyed by network
    /// number.
    /// </summary>
    internal class ApnIniFile
    {
        private readonly IniFile iniFile;

        public ApnIniFile(String apn_ini) 
        {
            // Fails at construction so a missing settings file is reported once, not on every
            // lookup.
            if (!File.Exists(apn_ini))
            {
                throw new ApnFileNotFoundException(String.Format("renneVio file was not found on {0}", apn_ini));
            }
            iniFile = new IniFile(apn_ini);
        }

        public ApnNetworkEntryStruct QueryNetwork(String networkNumber)
        {
            var apnInfo = new ApnNetworkEntryStruct();
            String networkName = networkNumber;
            apnInfo.NetworkNumber = networkNumber;
            apnInfo.Country = iniFile.IniReadValue(networkName, EnumApnFieldName.Country.ToString(), "");
            apnInfo.NetworkName = iniFile.IniReadValue(networkName, EnumApnFieldName.NetworkName.ToString(), "");
            apnInfo.APN = iniFile.IniReadValue(networkName, EnumApnFieldName.APN.ToString(), "");
            // A section counts as missing only when Country, NetworkName and APN are all empty;
            // any one of them is enough to accept it.
            if (String.IsNullOrEmpty(apnInfo.Country) && String.IsNullOrEmpty(apnInfo.NetworkName) && String.IsNullOrEmpty(apnInfo.APN))
            {
                throw new ApnNetworkNotFoundException(String.Format("Network {0} was not found.", networkNumber));
            }
            apnInfo.UserName = iniFile.IniReadValue(networkName, EnumApnFieldName.UserName.ToString(), "");
            apnInfo.Password = iniFile.IniReadValue(networkName, EnumApnFieldName.Password.ToString(), "");
            apnInfo.IPAddress = apnInfo.DNS1 = apnInfo.DNS2 = IPAddress.Parse("0.0.0.0");
            // A present but malformed address makes IPAddress.Parse throw FormatException out of
            // this method.
            String ip = iniFile.IniReadValue(networkName, EnumApnFieldName.IPAddress.ToString(),"0.0.0.0");
            if (!String.IsNullOrEmpty(ip))
            {
                apnInfo.IPAddress = IPAddress.Parse(ip);
            }
            ip  = iniFile.IniReadValue(networkName, EnumApnFieldName.DNS1.ToString(),"0.0.0.0");
            if (!String.IsNullOrEmpty(ip))
            {
                apnInfo.DNS1 = IPAddress.Parse(ip);
            }
            ip  = iniFile.IniReadValue(networkName, EnumApnFieldName.DNS2.ToString(),"0.0.0.0");
            if (!String.IsNullOrEmpty(ip))
            {
                apnInfo.DNS2 = IPAddress.Parse(ip);
            }
            apnInfo.QOS = 0;
            apnInfo.Domain = iniFile.IniReadValue(networkName, EnumApnFieldName.Domain.ToString(), "");
            apnInfo.DialString = iniFile.IniReadValue(networkName, EnumApnFieldName.DialString.ToString(), "");
            // The file carries no credential type, so both types stay NOT_DEFINED.
            apnInfo.UserNameType = ApnUserNameType.NOT_DEFINED;
            apnInfo.PasswordType = ApnPasswordType.NOT_DEFINED;
            return apnInfo;
        }
    }
}
