using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Text;
using System.Data;

using sydeTix.Logger;

using sydeTix.galroLor;

namespace sydeTix.DataStoreHelpers
{
	/// <summary>
	/// this class uses the XPathNavigator,XPathExpression,XPathNodeIterator classes of System.Xml.XPath namespace.
	/// XPathNavigator->
	/// Provides a cursor model for navigating and editing XML information items as instances of the XQuery 1.0 and XPath 2.0 Data Model
	/// XPathExpression->
	/// represents a compiled XPath expression that can be evaluated by the System.Xml.XPath.XPathNavigator class.
	/// XPathNodeIterator->
	/// Provides the ability to iterate over a set of nodes
	/// </summary>
	public class XMLStoreReader : IXMLStoreReader
	{
		/// <summary>
		/// Built once per Open from the decrypted file content; Close drops it, so every read must
		/// follow a successful Open.
		/// </summary>
		XPathDocument _reader;
		XPathNavigator _nav;
		private string _filePath;
		private IAppLog log_;
		bool _bIsOpen;

		#region public methods

		/// <summary>
		/// Hidden so that a reader always carries a file path and a log.
		/// </summary>
		private XMLStoreReader()
		{
		}
		public XMLStoreReader(string filePath)
		{
			_filePath = filePath;
			// Readers built without a log get a default AppLog, so the null-log check in Open only
			// trips through the two-argument constructor.
			log_ = new AppLog("", true);
		}
		public XMLStoreReader(string filePath, IAppLog log)
		{
			_filePath = filePath;
			log_ = log;
		}
		public bool Open()
		{
			bool bResult = true;
			try
			{
				// ArgumentNullException here takes the text as its parameter name; the outer catch
				// logs it and Open returns false rather than throwing.
				if (_filePath == null)
					throw new ArgumentNullException("XML file path is invalid");

				if (log_ == null)
					throw new ArgumentNullException("AppLog is invalid");

				if (_filePath != null)
				{
					// Set before the load is attempted; the null-document check below clears it
					// again if nothing could be loaded.
					_bIsOpen = true;

					try
					{
						// The file is passed through SecuredXML, which decrypts a secured file before
						// parsing, so encrypted and plain store files share this one path.
						_reader = new XPathDocument(sydeTix.galroLor.SecuredXML.ReadXMLWithReader(_filePath, galroLor.SecuredXML.UnSecureOption.None));
					}
					catch (Exception excep)
					{
						string msg = excep.Message;

						// Only a missing file whose path contains "gisprofile" is created on
						// demand; any other load failure leaves the document null and Open returns
						// false.
						if (!File.Exists(_filePath) && _filePath.Contains("gisprofile"))
						{
							// Writes an XML declaration and an empty Profile root, then loads that
							// new file directly, not through the decrypting reader.
							XmlTextWriter wr = new XmlTextWriter(_filePath, System.Text.Encoding.UTF8);
							wr.Formatting = System.Xml.Formatting.Indented; //For new line.
							wr.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
							wr.WriteStartElement("Profile");
							wr.Close();
							_reader = new XPathDocument(_filePath);
						}
					}

					// A document still null here means the load failed and no profile file was
					// created in its place.
					if (_reader == null)
					{
						_bIsOpen = bResult = false;
						return bResult;
					}
					_nav = _reader.CreateNavigator();
					if (_nav == null)
						_bIsOpen = bResult = false;
				}
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;

				if (log_ != null)
					log_.Info(msg);
			}
			return bResult;
		}
		/// <summary>
		/// Always returns true; after it, every read returns false until Open succeeds again.
		/// </summary>
		public bool Close()
		{
			bool bResult = true;
			_reader = null;
			_nav = null;
			_bIsOpen = false;
			return bResult;
		}

		public bool IsOpen
		{
			get
			{
				return _bIsOpen;
			}
		}

		/// <summary>
		/// to read a particular child node of the root node (<Config>-Root Node <UserPreferences>-Child Node)
		/// </summary>
		/// <param name="itemName">Name of the node</param>
		/// <returns>value of the child element </returns>
		public bool GetItem(string itemName, out object itemValue)
		{
			// Every failure path leaves itemValue null, so callers can test the return value
			// alone.
			itemValue = null;
			bool bResult = true;
			try
			{
				if (!_bIsOpen)
					return false;

				XPathExpression xpathCompiled;
				// Item names are joined to a leading slash, so they are paths from the document
				// root, e.g. "Config/UserPreferences" becomes "/Config/UserPreferences".
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				//If Node not present return false.
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					// When several nodes match, each one overwrites itemValue, so the text of the
					// last match is returned.
					while (nodeIt.MoveNext())
					{
						XPathNavigator nav2 = nodeIt.Current.Clone();
						itemValue = nav2.Value;
					}
				}
				return bResult;
			}
			catch (Exception excep)
			{
				// Malformed XPath and other errors are swallowed here and reported only as false.
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			return bResult;
		}

		/// <summary>
		/// Same lookup as GetItem, but returns the matched node's markup, tags included, instead of
		/// its text value.
		/// </summary>
		public bool GetItemAsOuterXml(string itemName, out object itemValue)
		{
			itemValue = null;
			bool bResult = true;
			try
			{
				if (!_bIsOpen)
					return false;

				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				//If Node not present return false.
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					// As in GetItem, the last matching node wins.
					while (nodeIt.MoveNext())
					{
						XPathNavigator nav2 = nodeIt.Current.Clone();
						itemValue = nav2.OuterXml;
					}
				}
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			return bResult;
		}

		/// <summary>
		/// Query using attributes of a Node 
		/// <element>
		///     <node attributeName="attributeValue"/>
		/// </element>
		/// </summary>
		/// <param name="itemName"></param>
		/// <param name="attributeName"></param>
		/// <param name="attributeValue"></param>
		/// <param name="itemValue"></param>
		/// <returns>Node Value</returns>
		public bool GetItem(string itemName, string attributeName, string attributeValue, out object itemValue)
		{
			itemValue = null;
			bool bResult = true;
			try
			{
				if (!_bIsOpen)
					return false;

				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				String attributeString;
				
				// The attribute filter is applied only when both name and value are given;
				// otherwise this behaves like the single-argument GetItem.
				if ((attributeName != null) && (attributeValue != null))
				{
					// The attribute value is quoted as an XPath literal, while the attribute name
					// is inserted as given.
					attributeString = "[@" + attributeName + "=" + ToXPathLiteral(attributeValue) + "]";
					xpath += attributeString;
				}
				xpathCompiled = _nav.Compile(xpath);
				
				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				//If Node not present return false.
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					while (nodeIt.MoveNext())
					{
						XPathNavigator nav2 = nodeIt.Current.Clone();
						itemValue = nav2.Value;
					}
				}
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			return bResult;
		}


		/// <summary>
		/// Gets all the child nodes of the given nodename, returns true if it found atleast one node with child nodes
		/// otherwise it returns false.
		/// </summary>
		/// <param name="itemName">Nodename</param>
		/// <param name="itemValue">Returns <string, object> collection with node names as string and the inner text of child nodes as object</param>
		/// <returns>true if found atleast one node with respective nodename otherwise returns false</returns>
		public bool GetAllChildNodes(string itemName, out object itemValue)
		{
			// Starts false and turns true only after a matched node's children have been read.
			bool bResult = false;
			Dictionary<string, object> nodeNamesAndValue = new Dictionary<string, object>();

			try
			{
				if (!_bIsOpen)
				{
					// A closed reader still hands back an empty dictionary, not null.
					itemValue = nodeNamesAndValue;
					return false;
				}


				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);

				while (nodeIt.MoveNext())
				{
					XPathNavigator nav2 = nodeIt.Current.Clone();

					// The first child may be a text node, in which case its name is the empty
					// string.
					if (!nav2.MoveToFirstChild()) { bResult = true; continue; }
					string innerText = nav2.Value;
					string nodeName = nav2.Name;

					// Dictionary.Add throws on a repeated name, for example two sibling elements
					// with the same tag or the same name under two matched nodes; the catch then
					// returns false with the entries gathered so far.
					nodeNamesAndValue.Add(nodeName, innerText);

					while (nav2.MoveToNext())
					{
						innerText = nav2.Value;
						nodeName = nav2.Name;
						nodeNamesAndValue.Add(nodeName, innerText);
					}
					// Set for every matched node, even one with no children.
					bResult = true;
				}


			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.Message;
			}

			// Always non-null: an open reader returns the pairs gathered before any exception.
			itemValue = nodeNamesAndValue;

			return bResult;
		}

		/// <summary>
		/// Keys each match by the value of its first attribute, or by its 1-based position among
		/// the matches when it has none; values are the node texts.
		/// </summary>
		public bool GetAllItems(string itemName, out object itemValue)
		{
			bool bResult = true;
			// The counter advances for every match, so a node without attributes three places down
			// is keyed "3" even when earlier matches used their attribute values.
			int i = 0;
			try
			{
				if (!_bIsOpen)
				{
					itemValue = null;
					return false;
				}

				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				Dictionary<string, object> itemNodeList = new Dictionary<string, object>();
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					while (nodeIt.MoveNext())
					{
                        i++;
                        XPathNavigator nav2 = nodeIt.Current.Clone();
                        String attributeNameValue = "";
                        if(nav2.HasAttributes)
                        {
                            XmlNamespaceManager ns = new XmlNamespaceManager(nav2.NameTable);
                            // Only the first attribute is used as the key; any other attributes
                            // are ignored.
                            XPathNavigator attributeNav = nav2.SelectSingleNode("./@*");
                            String type =attributeNav.LocalName;
                            attributeNameValue = attributeNav.Value;
                        }
                        else
                        {
                            attributeNameValue = i.ToString();
                        }
						// A repeated key throws, so the whole call returns false with a null
						// value.
						itemNodeList.Add(attributeNameValue , nav2.Value);
						nav2 = null;
					}
				}
				itemValue = itemNodeList;
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			// Reached only through the catch path.
			itemValue = null;
			return bResult;
		}


		/// <summary>
		/// Returns the text of every match in document order; a list is returned even when nothing
		/// matched, together with false.
		/// </summary>
		public bool GetItems(string itemName, out object itemValue)
		{
			bool bResult = true;
			try
			{
				if (!_bIsOpen)
				{
					itemValue = null;
					return false;
				}
				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				List<string> itemNodeList = new List<string>();
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					while (nodeIt.MoveNext())
					{
						XPathNavigator nav2 = nodeIt.Current.Clone();
						itemNodeList.Add(nav2.Value);
					}
				}

				itemValue = itemNodeList;
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			itemValue = null;
			return bResult;
		}

		/// <summary>
		/// Same as GetItems, but each entry holds the node's full markup.
		/// </summary>
		public bool GetItemsAsOuterXml(string itemName, out object itemValue)
		{
			bool bResult = true;
			try
			{
				if (!_bIsOpen)
				{
					itemValue = null;
					return false;
				}
				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
				List<string> itemNodeList = new List<string>();
				if (nodeIt.Count == 0)
				{
					bResult = false;
				}
				else
				{
					while (nodeIt.MoveNext())
					{
						XPathNavigator nav2 = nodeIt.Current.Clone();
						itemNodeList.Add(nav2.OuterXml);
					}
				}

				itemValue = itemNodeList;
				return bResult;
			}
			catch (Exception excep)
			{
				bResult = false;
				string msg = excep.InnerException != null ? excep.InnerException.Message : excep.Message;
				itemValue = null;
			}
			itemValue = null;
			return bResult;
		}

		/// <summary>
		/// Reads the whole file through XMLDataSerializer and does not depend on Open, so it works
		/// on a closed reader.
		/// </summary>
		public bool DeserializeAllItems(Type type, out object data)
		{
			data = null;
			try
			{
				data = XMLDataSerializer.ReadFile(_filePath, type);
				if (data != null)
				{
					return true;
				}
				return false;
			}
			catch (Exception excep)
			{
				String msg = excep.Message;
				return false;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Chooses quoting that XPath 1.0 can parse: single quotes, then double quotes, then concat
		/// when the value holds both. For example, it's "x" becomes concat('it',"'",'s "x"').
		/// </summary>
		private static string ToXPathLiteral(string value)
		{
			if (!value.Contains("'"))
				return "'" + value + "'";
			if (!value.Contains("\""))
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#endregion
        /// <summary>
        /// Collects the attributes of every element matched by the given xpath and maps each element's
        /// attribute dictionary to the element's value.
        /// </summary>
        /// <param name="node">the xpath of the elements</param>
        /// <returns>true if at least one matched element has attributes, otherwise false</returns>
        public bool GetAttributesAndValue(string node,out object outVal)
        {
            // Each key is a new dictionary, compared by reference, so entries can only be reached
            // by enumerating them.
            bool bResult = false;
            Dictionary<Dictionary<string, object>, object> dict = new Dictionary<Dictionary<string, object>, object>();
            
            try
            {
                if (!_bIsOpen)
                {
                    outVal = null;
                    return false;
                }
                XPathExpression xpathCompiled;
                string xpath = "/";
                xpath += node;
                xpathCompiled = _nav.Compile(xpath);

                XPathNodeIterator nodeIt = _nav.Select(xpathCompiled);
                while (nodeIt.MoveNext())
                {
                    XPathNavigator nav = nodeIt.Current.Clone();
                    if (nav.HasAttributes)
                    {
                        Dictionary<string, object> attributes = new Dictionary<string, object>();
                        // Taken before the navigator moves onto the attributes, because moving it
                        // changes what Value returns.
                        String val = nav.Value;
                        
                        nav.MoveToFirstAttribute();
                        string attName = nav.Name;
                        string attVal = nav.Value;
                        attributes.Add(attName, attVal);
                        while (nav.MoveToNextAttribute())
                        {
                            attName = nav.Name;
                            attVal = nav.Value;
                            attributes.Add(attName, attVal);
                        }
                        dict.Add(attributes, val);
                        bResult = true;
                    }
                }
                

            }
            catch (Exception excep)
            {
                string msg = excep.Message;
            }
            // Any exception keeps the entries gathered so far.
            outVal = dict;
            return bResult;
        }

		public bool GetAttribute(string itemName, string attributeName, out string attributeValue)
		{
			bool bResult = false;
			// Empty while the element is missing; null only when the reader is closed.
			attributeValue = string.Empty;

			try
			{
				if (!_bIsOpen)
				{
					attributeValue = null;
					return false;
				}

				XPathExpression xpathCompiled;
				string xpath = "/";
				xpath += itemName;
				xpathCompiled = _nav.Compile(xpath);

				// Only the first matching element is read.
				XPathNavigator nav = _nav.SelectSingleNode(xpathCompiled);
				
				//If Item exists get attribute value.
				if(nav != null)
				{
					// Returns an empty string and still reports true when the element lacks the
					// attribute.
					attributeValue = nav.GetAttribute(attributeName, string.Empty);
					bResult = true;
				}


			}
			catch (Exception excep)
			{
				string msg = excep.Message;
			}

			return bResult;
		}
	}//End of class XMLStoreReader
}
