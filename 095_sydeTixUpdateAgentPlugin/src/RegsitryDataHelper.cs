/*
 * Parses a command-line style parameter string into a registry location, value name, value and
 * type name, and maps a type name to a RegistryValueKind. ParseParameters reads the keys p, n, v
 * and t from the pairs that CommandLineParser.ParseToDictionary produces; the resulting Type text
 * can then go to GetRegistryValueType.
 */
namespace sydeTix.UpdateAgent.Plugin
{
    using System;
    using System.Collections.Generic;
    using sydeTix.galroLor;
    using Microsoft.Win32;

    /// <summary>
    /// Every field stays as text; Type holds a name such as "dword" rather than a
    /// RegistryValueKind.
    /// </summary>
    internal class RegistryData
    {
        public string Path { get; set; }
        public string KeyName { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
    }

    internal class RegsitryDataHelper
    {
        public const string QUOTE = "\"";
        public const string SPACE = " ";


        /// <summary>
        /// Returns true whenever the pair dictionary is non-null after parsing, even when none of
        /// the four keys were present.
        /// </summary>
        static public bool ParseParameters(string parameter, out RegistryData tokenParams)
        {
            bool ret = false;
            Dictionary<string, string> myPairs = new Dictionary<string, string>();
            List<string> myParams = new List<string>();

            myParams.Clear();
            myPairs.Clear();
            tokenParams = new RegistryData();

            CommandLineParser.ParseToDictionary(parameter, ref myParams, ref myPairs, false);

            if (myPairs != null)
            {
                string strVal = "";

                // TryGetValue sets strVal to null on a miss, so a missing key leaves its property
                // null rather than reusing the previous key's value.
                myPairs.TryGetValue("p", out strVal);
                tokenParams.Path =  strVal;
                myPairs.TryGetValue("n", out strVal);
                tokenParams.KeyName = strVal;
                myPairs.TryGetValue("v", out strVal);
                tokenParams.Value = strVal;

                strVal = "";
                myPairs.TryGetValue("t", out strVal);
                tokenParams.Type = strVal;
                ret = true;
            }

            return ret;
        }

        public static RegistryValueKind GetRegistryValueType(string registryValueKind)
        {
            RegistryValueKind vtype = RegistryValueKind.Unknown;
            // Matching ignores case, so "DWord" lowers to "dword" and gives DWord; unmatched names
            // give Unknown, and a null argument makes ToLower throw.
            switch (registryValueKind.ToLower())
            {
                default:
                    break;
                case "string":
                    vtype = RegistryValueKind.String;
                    break;;
                case "expandstring":
                    vtype = RegistryValueKind.ExpandString;
                    break;;
                case "binary":
                    vtype = RegistryValueKind.Binary;
                    break;;
                case "dword":
                    vtype = RegistryValueKind.DWord;
                    break;;
                case "multistring":
                    vtype = RegistryValueKind.MultiString;
                    break;;
                case  "qword":
                    vtype = RegistryValueKind.QWord;
                        break;
            }
            return vtype;
        }
    }
}
