using System;
using System.Xml.XPath;
using System.Collections.Generic;

namespace sydeTix.DataStoreHelpers
{
	/// <summary>
	/// Write-side XML store contract; writes require an open store.
	/// </summary>
	public interface IXMLStoreWriter
	{

		#region Methods

		#region Server Connection
		/// <summary>
		/// Start the channel.
		/// </summary>
		/// <returns></returns>
		bool Open();

		/// <summary>
		/// Close the channel.
		/// </summary>
		/// <returns></returns>
		bool Close();

		/// <summary>
		/// True between a successful Open and Close.
		/// </summary>
		bool IsOpen { get; }
		#endregion

		#region Write
		/// <summary>
		/// Adds new item to the store.
		/// </summary>
		/// <param name="itemName">Name of the item which has to add to the store.</param>
		/// <param name="itemValue">Value of the item which has to add to the store.</param>
		/// <returns>Adding item is successful.</returns>
		bool SetStoreItem(string itemName, object itemValue);
		/// <summary>
		/// Writes the value into the node that carries the given attribute value.
		/// </summary>
		bool SetStoreItem(String itemName, String attributeName, String attributeValue, String itemValue);
		/// <summary>
		/// Write a serialized data too.
		/// </summary>
		/// <param name="type">Type of the data which has to be serialized</param>
		/// <returns></returns>
		bool SerializeAllItems(object data, Type type);
		
		/// <summary>
		/// Creates a new node under the XML element identified by the xpath with attributes.
		/// </summary>
		/// <param name="parentXpath">the xpath identifying the parent element</param>
		/// <param name="newXMLElementName">new element name</param>
		/// <param name="attributeList">list of dictionaries</param>
		/// <returns></returns>
		bool CreateStoreItem(String parentXpath, String newXMLElementName, List<Dictionary<String, String>> attributeList, object elementInnerXML);

		/// <summary>
		/// Removes a node from the XML document identified by the xpath.
		/// </summary>
		/// <param name="NodeXPath">the xpath of the node to be removed from the document</param>
		/// <returns></returns>
		bool RemoveStoreItem(String NodeXPath);

		/// <summary>
		/// Adds a new node with the given innerXML as the parent's first child.
		/// </summary>
		/// <param name="parentXPath">the xpath of</param>
		/// <param name="innerXML"></param>
		/// <returns></returns>
		bool AppendNodeAsInnerXml(string parentXPath, string innerXML);

		/// <summary>
		/// Assign an attribute to an element.
		/// </summary>
		/// <param name="itemName"></param>
		/// <param name="attributeName"></param>
		/// <param name="attributeValue"></param>
		/// <returns></returns>
		bool SetAttribute(String itemName, String attributeName, String attributeValue);

		#endregion

		#endregion
	}
}
