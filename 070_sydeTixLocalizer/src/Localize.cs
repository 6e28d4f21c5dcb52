using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using sydeTix.galroLor;
using System.Reflection;

namespace sydeTix.Localizer
{
    internal interface ILocalize
    {
        #region Interface methods

        /// <summary>
        /// Read all locale resources using user's locale from the translation file.
        /// </summary>
        /// <param name="messages">Out parameter - Dictionary of content</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        bool ReadLocaleMessages(out Dictionary<string, string> messages);

        /// <summary>
        /// Read all locale resources using the specified locale from the translation file.
        /// </summary>
        /// <param name="locale">The specified locale.</param> 
        /// <param name="messages">Out parameter – Dictionary of content</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        bool ReadLocaleMessages(string locale, out Dictionary<string, string> messages);

        /// <summary>
        /// Reads the specified resource from the translation file.
        /// </summary>
        /// <param name="id">Resource id from the translation file.</param>
        /// <param name="value">Resource text value.</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        bool GetResourceByID(string id, out string value);

        /// <summary>
        /// Reads the specified resource from the translation file.
        /// </summary>
        /// <param name="locale">The specified locale.</param> 
        /// <param name="id">Resource id from the translation file.</param>
        /// <param name="value">Out parameter – Resource text value.</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        bool GetResourceByID(string locale, string id, out string value);
        #endregion
    }

    /// <summary>
    /// Methods for localization of messages
    /// </summary>
    public class Localize : ILocalize
    {
        #region fields and constants

        private const string DEF_LANGUAGE = "en-US";
        private const string KEY_LANGUAGE = "Language";
        private const string DEF_RESOURCES_STRING = "Resources";
        
        // Constants for file name masks
       
        private const string RESOURCE_FILE_FORMAT = "-{0}.xml";

        // XML xPath constants
        private const string ALL_RESOURCES_XPATH_FORMAT = "/{0}/Resource";
        private const string RESOURCE_XPATH_FORMAT = "/Resource[@ID='{0}']";
        private const string ID_XPATH = "ID";

        private readonly string _resourcePathFormat;
        private readonly string _allResourcesXPath;
        private readonly string _resourceXPath;
        private const string VALUE_XPATH = "Value";

        #endregion

        #region c'tors

        static Localize()
        {
            // The trailing {0} stays in the format string, so the locale also picks the subfolder.
            // A locale of de-DE reads "<dir>\de-DE\Resources-de-DE.xml".
            DefaultLocalizer = new Localize(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\{0}");
        }

        /// <summary>
        /// Constructor for Localize
        /// </summary>
        /// <param name="localizedResourcesPath">Path to translation resource files</param>
        public Localize(string localizedResourcesPath) : this(localizedResourcesPath, DEF_RESOURCES_STRING)
        {
        }

        public Localize(string localizedResourcesPath, string localizedResourcesFilename)
        {
            // The {0} in RESOURCE_FILE_FORMAT is passed in as an argument, so it survives as a
            // placeholder for the locale. Any {0} already inside localizedResourcesPath also
            // survives. With the path "C:\res" this gives "C:\res\Resources-{0}.xml", and the
            // locale fr-FR later yields "C:\res\Resources-fr-FR.xml".
            _resourcePathFormat = string.Format("{0}\\{1}{2}", localizedResourcesPath, localizedResourcesFilename,
                                                RESOURCE_FILE_FORMAT);
            // For the default file name this is "/Resources/Resource". The root element must carry
            // the same name as the file prefix.
            _allResourcesXPath = string.Format(ALL_RESOURCES_XPATH_FORMAT, localizedResourcesFilename);
            // This is joined by concatenation, not string.Format, so {0} is left for the id. The
            // expression has no leading slash, so it is evaluated from the document node and only
            // matches a root element named after the file name, e.g.
            // "Resources/Resource[@ID='{0}']".
            _resourceXPath = localizedResourcesFilename + RESOURCE_XPATH_FORMAT;
        }

        #endregion

        #region properties

        /// <summary>
        /// This is assigned once, in the static constructor, and points at files beside the
        /// executing assembly.
        /// </summary>
        public static Localize DefaultLocalizer { get; private set; }

        #endregion

        #region ILocalize impl

        /// <summary>
        /// Read all locale resources using user's locale from the translation file.
        /// </summary>
        /// <param name="messages">Out parameter - Dictionary of content</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        public bool ReadLocaleMessages(out Dictionary<string, string> messages)
        {
            return ReadLocaleMessages(CurrentUserUtils.GetUserLocale(), out messages);
        }

        /// <summary>
        /// Read all locale resources using the specified locale from the translation file.
        /// </summary>
        /// <param name="locale">The specified locale.</param> 
        /// <param name="messages">Out parameter – Dictionary of content</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        public bool ReadLocaleMessages(string locale, out Dictionary<string, string> messages)
        {
            bool functionReturnValue = false;
            // The dictionary is never null. On failure it may still hold the entries added before
            // the error, because it is not cleared in the catch.
            messages = new Dictionary<string, string>();
            // A null or empty locale returns false without falling back to en-US.
            if (!String.IsNullOrEmpty(locale))
            {
                try
                {
                    string fileName = GetResourcesPath(locale);
                    if (File.Exists(fileName))
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc = SecuredXML.ReadXML(fileName);
                        string xPath = _allResourcesXPath;
                        XmlNodeList xmlList = xmlDoc.SelectNodes(xPath);

                        // Check if xml document contains any resources- translations.
                        foreach (XmlNode node in xmlList)
                        {
                            // Resource elements with no child nodes are skipped rather than added
                            // with an empty value.
                            if (node != null)
                            {
                                if (node.HasChildNodes)
                                {
                                    string value = node.SelectSingleNode(VALUE_XPATH).InnerText;
                                    string id = node.Attributes[ID_XPATH].Value.ToString();
                                    // A duplicate ID makes Add throw. The whole call then returns
                                    // false, even though earlier entries remain in messages.
                                    messages.Add(id, value);
                                }
                            }
                        }
                        // This is true even when the file holds no matching Resource nodes, in
                        // which case messages is empty.
                        functionReturnValue = true;
                    }
                }
                catch
                {
                    functionReturnValue = false;
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Reads the specified resource from the translation file.
        /// </summary>
        /// <param name="id">Resource id from the translation file.</param>
        /// <param name="value">Resource text value.</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        public bool GetResourceByID(string id, out string value)
        {
            return GetResourceByID(CurrentUserUtils.GetUserLocale(), id, out value);
        }

        /// <summary>
        /// Reads the specified resource from the translation file.
        /// </summary>
        /// <param name="locale">The specified locale.</param> 
        /// <param name="id">Resource id from the translation file.</param>
        /// <param name="value">Out parameter – Resource text value.</param>
        /// <returns>Returns true if the file was parsed successfully, false otherwise.</returns>
        public bool GetResourceByID(string locale, string id, out string value)
        {
            bool functionReturnValue = false;
            // The value stays empty whenever the method returns false.
            value = string.Empty;
            if (!string.IsNullOrEmpty(id))
            {
                // An id containing a single quote produces an invalid XPath expression. The
                // resulting exception is caught below and the method returns false.
                string currentResourceXPath = string.Format(_resourceXPath, id);

                try
                {
                    string fileName = GetResourcesPath(locale);
                    if (File.Exists(fileName))
                    {
                        var xmlDoc = new XmlDocument();
                        xmlDoc = SecuredXML.ReadXML(fileName);
                        // If several Resource nodes share the id, only the first one in document
                        // order is used.
                        XmlNode node = xmlDoc.SelectSingleNode(currentResourceXPath);
                        if (node != null)
                        {
                            if (node.HasChildNodes)
                            {
                                // A Resource element with children but no Value child throws here.
                                // That is caught, so the method returns false.
                                value = node.SelectSingleNode(VALUE_XPATH).InnerText;
                                functionReturnValue = true;
                            }
                        }
                    }
                }
                catch
                {
                    functionReturnValue = false;
                }
            }
            return functionReturnValue;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Return the file name and path of the file containing the translated values requested according to the provided locale. 
        /// </summary>
        /// <param name="locale">The requested locale.</param>
        /// <returns>Returns string - the file name with path.</returns>
        private string GetResourcesPath(string locale)
        {
            string filename = String.Format(_resourcePathFormat, locale);
            // If the fallback en-US file is also missing, the non-existent path is returned
            // anyway. The callers' File.Exists check then makes them return false.
            if (!File.Exists(filename))
            {
                // Use default as fallback instead of needing every resource in every language
                filename = String.Format(_resourcePathFormat, DEF_LANGUAGE);
            }
            return filename;
        }

        #endregion
    }
}
