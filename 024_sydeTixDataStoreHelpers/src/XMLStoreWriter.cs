using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Handles writing of XDS based information into an XML file
    /// It is responsible for creating a new XmlNode and Inserting into XML file
    /// Also for setting or updating the existing XmlNode with new XmlNode information
    /// </summary>
    public class XMLStoreWriter : IXMLStoreWriter
    {
        /// <summary>
        /// XML reader handle to thte file
        /// </summary>
        private XmlTextReader _xmlReader;

        /// <summary>
        /// XML document handle
        /// </summary>
        private XmlDocument _xmlDoc;

        /// <summary>
        /// Whether data provider is open or not
        /// </summary>
        private bool _bIsOpen;

        /// <summary>
        /// Whether document has been loaded or not
        /// </summary>
        private bool _bIsLoaded;

        /// <summary>
        /// File path of the document
        /// </summary>
        private string _filePath;

        /// <summary>
        /// Reference for appLog class
        /// </summary>
        IAppLog log_;

        /// <summary>
        /// Default Constructor
        /// </summary>
        private XMLStoreWriter()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath">File Path of XML</param>
        public XMLStoreWriter(string filePath) : this(filePath, new AppLog("", true))
        {            
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filePath">File Path of XML</param>
        /// <param name="log">reference to AppLog</param>
        public XMLStoreWriter(string filePath, IAppLog log)
        {
            log_ = log;
            _filePath = filePath;
        }

        /// <summary>
        /// Writes the Data Value to the object of specified type
        /// </summary>
        /// <param name="data">Data to be written to file</param>
        /// <param name="type">Type of data to be serialized</param>
        /// <returns></returns>
        public bool SerializeAllItems(object data, Type type)
        {
            try
            {
                return XMLDataSerializer.WriteFile(this._filePath, data, type);
            }
            catch (Exception ex)
            {
                string error = ex.Message;
            }
            return false;
        }

         /// <summary>
        /// Open The XML Data Provider
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            bool bResult = true;
            string errorMessage;
            try
            {
                if (null == this._filePath)
                {
                    // The message text is passed as the parameter name, so the exception's message
                    // differs from the text given here.
                    throw new ArgumentNullException("XML file path is invalid");
                }
                if (null == this.log_)
                {
                    throw new ArgumentNullException("AppLog is invalid");
                }

                if (this._filePath != null)
                {
                    // Constructing the reader does not open the file, so a missing file only shows
                    // up at the first write's Load.
                    this._xmlReader = new XmlTextReader(this._filePath);
                    // A null resolver stops external entities and DTDs from being fetched while
                    // the file is parsed.
                    this._xmlReader.XmlResolver = null;
                    this._xmlDoc = new XmlDocument();
                    this._xmlDoc.XmlResolver = null;
                    if (this._xmlReader == null || this._xmlDoc == null)
                    {
                        this._bIsOpen = bResult = false;
                    }
                    else
                        this._bIsOpen = true;
                }
                return bResult;
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Close the XMLDataProvider Hanlde
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            bool bResult = true;

            this._xmlReader = null;
            this._xmlDoc = null;
            this._bIsOpen = false;
            this._bIsLoaded = false;

            return bResult;
        }

        /// <summary>
        /// Gwts the value of whether XML Provider handle is open
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _bIsOpen;
            }
        }

        /// <summary>
        /// Sets the store Value of specified XML Node
        /// </summary>
        /// <param name="itemName">XPath of the node to be applied value on</param>
        /// <param name="itemValue">XML text to be set as value</param>
        /// <returns></returns>
        public bool SetStoreItem(string itemName, object itemValue)
        {
            bool bResult = true;
            string nodeXPath;
            XmlNode xmlNode;
            XmlElement xmlElement;
            string errorMessage;

            try
            {
                if (null == itemValue)
                {
                    throw new ArgumentNullException("Value to be stored can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    bResult = this._bIsOpen;
                    bResult = false;
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                nodeXPath = "/";
                nodeXPath += itemName;

                //Load the XML stop level element
                xmlElement = this._xmlDoc.DocumentElement;

                //Select the node
                xmlNode = xmlElement.SelectSingleNode(nodeXPath);

                if (null == xmlNode)
                {
                    return false;
                }

                // A non-string value fails the cast, so the node and the file are left unchanged.
                xmlNode.InnerXml = (string)itemValue;

                // Each change saves the whole document back to the file straight away.
                this._xmlDoc.Save(this._filePath);
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Creates new XML node
        /// </summary>
        /// <param name="parentXpath">XPath of the parent node where the new node should be added</param>
        /// <param name="newXMLElementName">Name of the new element to be created</param>
        /// <param name="attributeList">list of attributes that needs to be set for newly inserted node</param>
        /// <param name="elementInnerXML">XML text that has to be added as inner xml in newly inserted node</param>
        /// <returns></returns>
        public bool CreateStoreItem(string parentXpath, string newXMLElementName, List<Dictionary<string, string>> attributeList, object elementInnerXML)
        {
            bool bResult = true;
            string newNodeXPath;
            XmlNode parentNode;
            XmlElement newXmlElement;
            XmlNode addedNode;
            string errorMessage;

            try
            {
                if (null == elementInnerXML)
                {
                    throw new ArgumentNullException("Value to be stored can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    bResult = this._bIsOpen;
                    bResult = false;
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                newNodeXPath = "/";
                newNodeXPath += parentXpath;

                //Load the XML stop level element
                XmlElement xmlElement = this._xmlDoc.DocumentElement;

                //Select the parent node for addition of new node
                parentNode = xmlElement.SelectSingleNode(newNodeXPath);

                if (null == parentNode)
                {
                    return false;
                }

                //Create new element
                newXmlElement = this._xmlDoc.CreateElement(newXMLElementName);

                //Copy the innter xml
                newXmlElement.InnerXml = (string)elementInnerXML;

                //Set the attributes of the element
                if (attributeList.Count > 0)
                {
                    foreach (var item in attributeList)
                    {
                        string attributeName = item["name"];
                        string attributeValue = item["value"];
                        newXmlElement.SetAttribute(attributeName, attributeValue);
                    }
                }

                addedNode = parentNode.AppendChild(newXmlElement);
                if (null == addedNode)
                {
                    return false;
                }

                this._xmlDoc.Save(this._filePath);
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Add node as inner xml
        /// </summary>
        /// <param name="parentXPath"></param>
        /// <param name="innerXML"></param>
        /// <returns></returns>
        public bool AppendNodeAsInnerXml(string parentXPath, string innerXML)
        {
            bool bResult = true;
            string nodeXPath;
            XmlNode parentXmlNode;
            XmlElement xmlElement;
            string errorMessage;

            try
            {
                if (null == innerXML)
                {
                    throw new ArgumentNullException("Value to be stored can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    bResult = this._bIsOpen;
                    bResult = false;
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                nodeXPath = "/";
                nodeXPath += parentXPath;

                //Load the XML stop level element
                xmlElement = this._xmlDoc.DocumentElement;

                //Select the node
                parentXmlNode = xmlElement.SelectSingleNode(nodeXPath);

                if (null == parentXmlNode)
                {
                    return false;
                }

                //create a new document
                XmlDocument nodeFromInnerXmlDoc = new XmlDocument();
                // The fragment parser also gets no resolver, so its text cannot pull in external
                // entities.
                nodeFromInnerXmlDoc.XmlResolver = null;
                nodeFromInnerXmlDoc.LoadXml(innerXML);

                //create import of each child node of new doc and append to parent
                foreach (XmlNode nodeToImport in nodeFromInnerXmlDoc.ChildNodes)
                {
                    // Nodes from another document must be imported before they can be appended; a
                    // deep import copies the whole subtree.
                    parentXmlNode.AppendChild(_xmlDoc.ImportNode(nodeToImport, true));
                }
                this._xmlDoc.Save(this._filePath);
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Removes a node fromm XML
        /// </summary>
        /// <param name="NodeXPath">XPath of the node to be removed</param>
        /// <returns></returns>
        public bool RemoveStoreItem(string NodeXPath)
        {
            bool bResult = true;
            string nodeXPath;
            XmlNode xmlNode;
            XmlElement xmlElement;
            string errorMessage;

            try
            {
                if (null == NodeXPath)
                {
                    throw new ArgumentNullException("NodeXPath  can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    bResult = this._bIsOpen;
                    bResult = false;
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                nodeXPath = "/";
                nodeXPath += NodeXPath;

                //Load the XML stop level element
                xmlElement = this._xmlDoc.DocumentElement;

                //Select the node
                xmlNode = xmlElement.SelectSingleNode(nodeXPath);

                if (null == xmlNode)
                {
                    return false;
                }

                //Remove child node
                xmlNode.ParentNode.RemoveChild(xmlNode);

                this._xmlDoc.Save(this._filePath);
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Sets the value of the node with specified attribute condition
        /// </summary>
        /// <param name="itemName">XPath of the node to be updated</param>
        /// <param name="attributeName">Attribute Name as condition to selecting node</param>
        /// <param name="attributeValue">Attribute Value as condition to selecting node</param>
        /// <param name="itemValue">Value to be applied on node</param>
        /// <returns></returns>
        public bool SetStoreItem(string itemName, string attributeName, string attributeValue, string itemValue)
        {
            bool bResult = false;
            string nodeXPath;
            XmlNode xmlNode;
            string condition;
            XmlElement xmlElement;
            string errorMessage;

            try
            {
                if (null == itemValue)
                {
                    throw new ArgumentNullException("Value to be stored can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                nodeXPath = "/";
                nodeXPath += itemName;

                //Create the condition string
                if ((attributeName != null) && (attributeValue != null))
                {
                    // The value is quoted as an XPath literal so quotes inside it cannot end the
                    // string early; the attribute name is inserted unquoted.
                    condition = "[@" + attributeName + "=" + ToXPathLiteral(attributeValue) + "]";
                    nodeXPath += condition;
                }

                //Load the XML stop level element
                xmlElement = this._xmlDoc.DocumentElement;
                if (null == xmlElement)
                {
                    throw new ArgumentNullException("XmlElement is invalid");
                }

                //Select the node
                xmlNode = xmlElement.SelectSingleNode(nodeXPath);

                if (null == xmlNode)
                {
                    throw new ArgumentNullException("Could not get a XML node object from specified node attribute and attribute value");
                }

                //Set the value
                xmlNode.InnerXml = itemValue;

                this._xmlDoc.Save(this._filePath);

                bResult = true;

            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }

        /// <summary>
        /// Quotes a value as an XPath string literal
        /// </summary>
        /// <param name="value">Value to be quoted</param>
        /// <returns></returns>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Sets the attribute on the specified node
        /// </summary>
        /// <param name="itemName">XPath of the node</param>
        /// <param name="attributeName">Attribute Name which needs to be set</param>
        /// <param name="attributeValue">Attribute Value which needs to be applied</param>
        /// <returns></returns>
        public bool SetAttribute(string itemName, string attributeName, string attributeValue)
        {
            bool bResult = false;
            string nodeXPath;
            XmlNode xmlNode;
            XmlNode parentNode;
            XmlNode topNode;
            XmlElement xmlElement;
            XmlAttribute xmlAttribute;
            string parentName;
            string grandParentName;
            string errorMessage;

            try
            {
                if (null == itemName)
                {
                    throw new ArgumentNullException("Value to be stored can not be null");
                }

                //File not open
                if (false == this._bIsOpen)
                {
                    return bResult;
                }

                //Load the file in XDoc
                if (false == this._bIsLoaded)
                {
                    this._xmlDoc.Load(this._xmlReader);
                    this._xmlReader.Close();
                    this._bIsLoaded = true;
                }

                nodeXPath = itemName;
                parentNode = null;
                topNode = null;

                //Load the XML stop level element
                xmlElement = this._xmlDoc.DocumentElement;
                if (null == xmlElement)
                {
                    throw new ArgumentNullException("XmlElement is invalid");
                }

                // Appending an attribute with a name already on the node replaces the old one, so
                // this acts as set-or-update.
                xmlAttribute = this._xmlDoc.CreateAttribute(attributeName);
                xmlAttribute.Value = attributeValue;

                //Select the node
                xmlNode = xmlElement.SelectSingleNode(nodeXPath);
                if (null == xmlNode)
                {
                    //Create Node with Xpath
                    parentName = itemName.Substring(itemName.LastIndexOf("/") + 1, itemName.Length - itemName.LastIndexOf("/") - 1);
                    grandParentName = itemName.Substring(0, itemName.Length - parentName.Length - 1);

                    xmlNode = this._xmlDoc.CreateNode(XmlNodeType.Element, parentName, string.Empty);
                    xmlNode.Attributes.Append(xmlAttribute);

                    parentNode = xmlElement.SelectSingleNode(grandParentName);

                    if (parentNode != null)
                    {
                        parentNode.AppendChild(xmlNode);
                        bResult = true;
                    }
                    else
                    {
                        // At most one missing ancestor is created; when the grandparent is also
                        // missing, nothing is added and the result is false.
                        parentName = grandParentName.Substring(grandParentName.LastIndexOf("/") + 1, grandParentName.Length - grandParentName.LastIndexOf("/") - 1);
                        grandParentName = grandParentName.Substring(0, grandParentName.Length - parentName.Length - 1);

                        parentNode = xmlElement.SelectSingleNode(grandParentName);
                        topNode = this._xmlDoc.CreateNode(XmlNodeType.Element, parentName, string.Empty);
                        topNode.AppendChild(xmlNode);
                        if (parentNode != null)
                        {
                            parentNode.AppendChild(topNode);
                            bResult = true;
                        }
                        else
                        {
                            bResult = false;
                        }
                    }

                }
                else
                {
                    xmlNode.Attributes.Append(xmlAttribute);
                    bResult = true;
                }

                // Saves even when no node could be added, writing back an unchanged document.
                this._xmlDoc.Save(this._filePath);
            }
            catch (Exception exception)
            {
                bResult = false;
                errorMessage = (exception.InnerException != null) ? exception.InnerException.Message : exception.Message;
                if (this.log_ != null)
                    this.log_.Info(errorMessage);
            }
            return bResult;
        }
    }
}
