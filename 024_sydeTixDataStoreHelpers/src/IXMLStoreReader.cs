using System;

namespace sydeTix.DataStoreHelpers
{
    /// <summary>
    /// Read-only XML store access; every read returns false until Open succeeds.
    /// </summary>
    public interface IXMLStoreReader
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

        #region Read
        /// <summary>
        /// Reads item from the store.
        /// </summary>
        /// <param name="itemName">Name of the item which has to be retrieved.</param>
        /// <param name="itemValue">Value of the item.</param>
        /// <returns>Retrieving item is success.</returns>
        bool GetItem(string itemName, out object itemValue);


        /// <summary>
        /// Like GetItem, but returns the node's outer XML.
        /// </summary>
        bool GetItemAsOuterXml(string itemName, out object itemValue);

        /// <summary>
        /// Reads item from the store.
        /// </summary>
        /// <param name="itemName">Name of the item which has to be retrieved.</param>
        /// <param name="itemValue">Value of the item.</param>
        /// <returns>Retrieving item is success.</returns>
        bool GetItem(string itemName, string attributeName, string attributeValue, out object itemValue);

        /// <summary>
        /// Reads all the items present in the store.
        /// </summary>
        /// <returns>List of Name value Pairs.</returns>
        bool GetAllItems(string itemName, out object itemValue);

        /// <summary>
        /// Gets all the items of a specific Node.
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns>List of values</returns>
        bool GetItems(string itemName, out object itemValue);

		/// <summary>
		/// Returns every matching node's outer XML.
		/// </summary>
		bool GetItemsAsOuterXml(string itemName, out object itemValue);

        /// <summary>
        /// Maps each matched element's attribute dictionary to that element's value.
        /// </summary>
        bool GetAttributesAndValue(string node, out object outVal);
        
        /// <summary>
        /// Retrieves a serialized data too.
        /// </summary>
        /// <param name="type">Type of the data which has to be serialized</param>
        /// <returns></returns>
        bool DeserializeAllItems(Type type, out object data);
        /// <summary>
        /// Gets all the child node inner text for given nodename, returns true if found atleast one node with child nodes otherwise returns false.
        /// </summary>
        /// <param name="itemName">Nodename</param>
        /// <param name="itemValue">Collection of Key,Value pairs i.e node names as string and inner text of child nodes as object</param>
        /// <returns>true(atleast one node with child nodes found) or false (otherwise)</returns>
        bool GetAllChildNodes(String itemName, out Object itemValue);

        /// <summary>
        /// Gets the value of the specified attribute from the specified node.
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <returns></returns>
        bool GetAttribute(String itemName, String attributeName, out String attributeValue);

        #endregion

        #endregion
    }
}
