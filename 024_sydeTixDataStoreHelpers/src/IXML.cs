using System;
using System.Collections.Generic;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Combined read and write contract for XML stores, merging the reader and writer operations.
    /// </summary>
    public interface IXML
    {
        #region Methods
        #region Common
        /// <summary>
        /// Gets all the child node inner text for given nodename, returns true if found atleast one node with child nodes otherwise returns false.
        /// </summary>
        /// <param name="itemName">Nodename</param>
        /// <param name="itemValue">Collection of Key,Value pairs i.e node names as string and inner text of child nodes as object</param>
        /// <returns>true(atleast one node with child nodes found) or false (otherwise)</returns>
        bool GetAllChildNodes(string itemName, out Object itemValue);

        #endregion

        #region Read
        /// <summary>
        /// Reads the value of the node carrying the given attribute value.
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="itemValue"></param>
        /// <returns></returns>
        bool GetItem(String itemName, String attributeName, String attributeValue, out Object itemValue);

        /// <summary>
        /// Returns a single node. Only Value with no tags.
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="itemValue"></param>
        /// <returns></returns>
        bool GetItem(String itemName, out Object itemValue);

        /// <summary>
        /// Reads all the items present in the store.
        /// </summary>
        /// <returns>List of Name value Pairs.</returns>
        bool GetAllItems(String itemName, out Object itemValue);
        /// <summary>
        /// Gets all the items of a specific Node.
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns>List of values</returns>
        bool GetItems(string itemName, out Object itemValue);

        /// <summary>
        /// Retrieves a serialized data too.
        /// </summary>
        /// <param name="type">Type of the data which has to be serialized</param>
        /// <returns></returns>
        bool DeserializeAllItems(Type type, out object data);
        /// <summary>
        /// Provides a view for the given condition.
        /// </summary>
        /// <param name="conditionString"></param>
        /// <returns></returns>
        bool GetView(String conditionString, out Object itemValue);

        /// <summary>
        /// Maps each matched element's attribute dictionary to that element's value.
        /// </summary>
        bool GetAttributesAndValue(string node, out Object outVal);

		/// <summary>
		/// Returns a node's markup with its tags rather than just its text.
		/// </summary>
		bool GetItemAsOuterXml(string itemName, out object itemValue);

		bool GetItemsAsOuterXml(string itemName, out object itemValue);
        #endregion

        #region Write
        /// <summary>
        /// Creates or Sets a new value if already present for the specified itemName.
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="itemValue"></param>
        /// <returns></returns>
        bool SetStoreItem(String itemName, Object itemValue);
        /// <summary>
        /// Writes the value into the node that carries the given attribute value.
        /// </summary>
        bool SetStoreItem(String itemName, String attributeName,String attributeValue, String itemValue);

        /// <summary>
        /// Write a serialized data too.
        /// </summary>
        /// <param name="type">Type of the data which has to be serialized</param>
        /// <returns></returns>
        bool SerializeAllItems(object data, Type type);

		/// <summary>
		/// Checks the document against an XSD schema. The optional xsdPath parameter lets a caller
		/// name a schema file; the failure comes back through the out parameter.
		/// </summary>
		bool IsSchemaValid(out System.Exception validationException, string xsdPath = null);
		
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
		/// Returns the value of an attribute from an element.
		/// </summary>
		/// <param name="itemName"></param>
		/// <param name="attributeName"></param>
		/// <param name="attributeValue"></param>
		/// <returns></returns>
		bool GetAttribute(String itemName, String attributeName, out String attributeValue);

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
