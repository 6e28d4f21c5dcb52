/*
 * Derives a machine identifier by hashing a MAC address, a volume serial and the logged-in
 * username. get scans the LAN devices, builds a key string from them and passes it to
 * GenerateSHA1Hash, which returns the SHA-1 digest as Base64.
 */
using System;
using System.Security.Cryptography;

using sydeTix;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Shared;
using System.Collections.Generic;
using sydeTix.galroLor;


namespace sydeTix.Aca
{
    class MachineId
    {
        internal static string get()
        {
            LANDeviceHelper LANDH = new LANDeviceHelper();
            List<GenericDeviceInfo> gDevList = LANDH.GetDevices(); //getting LAN devices + Adding LAN_LIST to Registry
            string wiredMacAddr = String.Empty;
            string wirelessMacAddr = String.Empty;
            
            // Only internal adapters with a non-null Id count. If several WiFi or Ethernet
            // adapters qualify, the last one enumerated of each kind wins, because each match
            // overwrites the variable.
            foreach (GenericDeviceInfo devInfo in gDevList)
            {
                if (null != (AdapterId)devInfo.Id)
                {
                    if (!devInfo.IsExternal) //not external, better to use the default connections
                    {
                        if (devInfo.Media == EnumMediaType.WiFi)
                        {
                            LANDeviceInfo wirelessInfo = devInfo as LANDeviceInfo;
                            wirelessMacAddr = wirelessInfo.MacAddress;
                        }
                        else if (devInfo.Media == EnumMediaType.Ethernet)
                        {
                            LANDeviceInfo wiredInfo = devInfo as LANDeviceInfo;
                            wiredMacAddr = wiredInfo.MacAddress;
                        }
                    }
                }
           }//end of for
           string volumeSerialKey = galroLor.WinPlatform.GetVolumeSerial();
           string machineKey = string.Empty;
           // The wired MAC is preferred over the wireless one. For example, wired MAC "W" and
           // volume serial "V" give "W:V". If neither MAC was found, the key stays empty and the
           // volume serial is left out entirely.
           if (!string.IsNullOrEmpty(wiredMacAddr))
           {
               machineKey = string.Format("{0}:{1}", wiredMacAddr, volumeSerialKey);
           }
           else if (!string.IsNullOrEmpty(wirelessMacAddr))
           {
               machineKey = string.Format("{0}:{1}", wirelessMacAddr, volumeSerialKey);
           }
           // The username is appended with no separator, so "W:V" and user "u1" become "W:Vu1".
           machineKey = machineKey + CurrentUserUtils.GetCurrentLoggedInUsername();
           return GenerateSHA1Hash(machineKey);
        }

        private static string GenerateSHA1Hash(string id)
        {
            byte[] hash;
            // Copies the raw UTF-16 code units, two bytes per char, so a 10-character key hashes
            // 20 bytes; the 20-byte SHA-1 digest encodes to a 28-character Base64 string.
            byte[] buffer = new byte[id.Length * sizeof(Char)];
            System.Buffer.BlockCopy(id.ToCharArray(), 0, buffer, 0, buffer.Length);
            SHA1 sha = new SHA1CryptoServiceProvider(); 
            hash = sha.ComputeHash(buffer);
            return Convert.ToBase64String(hash);            
        }
    }
}
