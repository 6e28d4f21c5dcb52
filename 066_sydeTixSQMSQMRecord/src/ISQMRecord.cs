using System.Collections.Generic;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Class Representation of a SQMRecord
    /// </summary>
    public interface ISQMRecord
    {
        /// <summary>
        /// Class Name of the SQM Record
        /// </summary>
        string ClassName
        {
            // The interface exposes these as read-only. AbstractSQMRecord adds public setters, so
            // only code holding the concrete type can change them.
            get;
        }

        /// <summary>
        /// Root Element of the SQM Record
        /// </summary>
        string RootElement
        {
            get;
        }

        /// <summary>
        /// Record Sub Class
        /// </summary>
        string SubClass
        {
            get;
        }

        /// <summary>
        /// Format the current record and remove any empty tags
        /// </summary>
        /// <param name="formattedData">formatted Record as string</param>
        /// <returns>Result of Formatting</returns>
        SQM_ERR_CODE FormatRecord(ref string formattedData);

        /// <summary>
        /// Sets the attribute and its value as attribute value pairs/nodes
        /// </summary>
        /// <param name="attribute">name of the attribute</param>
        /// <param name="value">value of the attribute</param>
        /// <returns>status of the operation</returns>
        SQM_ERR_CODE SetAttribute(string attribute, string value);

        /// <summary>
        /// Gets the undefined attribute value pairs/node names and their values with aligning defined/declared avps
        /// </summary>
        /// <returns>undefined attribute value pair</returns>
        Dictionary<string, SQMAttributeData> GetAttributeValuePairs();

        /// <summary>
        /// Sets the attribute value pairs   
        /// </summary>
        /// <param name="avps">list of attribute value pairs/node names and values</param>
        /// <param name="newAVPList">List of Records of each media type</param>
        void SetAttributeValuePairs(Dictionary<string, SQMAttributeData> avps, Dictionary<string, SQMAttributeData> newAVPList);

        /// <summary>
        /// Flag that indicates whether to log transformations during filtering or not
        /// </summary>
        bool LogTransformations
        {
            // Unlike the identifying properties, this flag can be set through the interface.
            get;
            set;
        }
    }
}
