/*
 * Holds the settings for one account credentials prompt: the account name, a flag set of the items
 * to ask for, the dialog type and a custom prompt text. It is stored as XML text: ToString
 * serializes the instance to indented XML with no declaration, and FromString parses that text
 * back. Both methods swallow every exception, so failure shows up only as an empty string or a
 * null result.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace sydeTix.PluginConstants
{
    [Serializable]
    public class AccountCredentials
    {
        [XmlElement("AccountName")]
        public string AccountName { get; set; }
        [XmlElement("PromptItems")]
        public EnumCredentialPromptType PromptItems { get; set; }

        /// <summary>
        /// True when the prompt asks for the item.
        /// </summary>
        public bool IsPromptItemSet(EnumCredentialPromptType item)
        {
            // All bits of item must be set, not just one. For example, with PromptItems = VPN
            // (Password 4 + Username 64 = 68) and item = Internet (70), 68 & 70 = 68, which is not
            // 70, so the result is false. NoneDefined (0) always gives true.
            return (PromptItems & item) == item;
        }
        [XmlElement("PromptType")]
        public EnumCredentialDialogType PromptType { get; set; }
        [XmlElement("CustomPrompt")]
        public string CustomPrompt { get; set; }

        override public string ToString()
        {
            // Stays empty and is returned as is if creating the writer or serializing throws.
            string strResult = string.Empty;

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
            XmlWriter writer;
            try
            {
                using (writer = XmlWriter.Create(sb, settings))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(AccountCredentials));

                    ser.Serialize(writer, this);
                    strResult = sb.ToString();
                }
            }
            catch { }
            return strResult;
        }

        /// <summary>
        /// Recreates an instance of AccountCredentials class from a string
        /// that is serialized the same way as 
        /// AccountCredentials.ToString() method does. 
        /// </summary>
        public static AccountCredentials FromString(string src)
        {
            AccountCredentials ac = null;
            try
            {
                // Null, empty, or text without an AccountCredentials root tag returns null without
                // calling the serializer; malformed XML also ends as null through the catch below.
                if ((!string.IsNullOrEmpty(src)) && src.Contains("<AccountCredentials"))
                {
                    using (TextReader tr = new StringReader(src))
                    {
                        ac = (AccountCredentials)(new XmlSerializer(typeof(AccountCredentials))).Deserialize(tr);
                    }
                }
            }
            catch { }
            return ac;
        }
    }
}
