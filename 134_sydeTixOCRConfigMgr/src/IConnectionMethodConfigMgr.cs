using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using System.Collections.Generic;
using System.Linq;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// Store operations for campus connection methods, keyed by method name.
    /// </summary>
    internal interface IConnectionMethodConfigMgr
    {
        /// <summary>
		/// Adds the given connecting method to the campus networks file
		/// </summary>
		/// <param name="campusConMethodData">The campus con method data.</param>
		/// <returns></returns>
        bool AddCampusConMethod(CampusConMethod campusConMethodData);

        /// <summary>
		/// Deletes the specified campus con method.
		/// </summary>
		/// <param name="campusConMethod">The campus con method.</param>
		/// <returns></returns>
        bool DeleteCampusConMethod(string campusConMethod);

		/// <summary>
		/// Gets the names of all the campus connection methods configured.
		/// </summary>
		/// <param name="campusConnectionMethodList">The campus connection method list.</param>
		/// <returns></returns>
        bool GetCampusConMethods(ref List<string> campusConnectionMethodList);

		/// <summary>
		/// Gets the specified campus conn method.
		/// </summary>
		/// <param name="campusMethodName">Name of the campus method.</param>
		/// <param name="campusConMethod">The campus con method.</param>
		/// <returns></returns>
        bool GetCampusConnMethod(string campusMethodName, ref CampusConMethod campusConMethod);

        /// <summary>
        /// Returns true if existing campus connection method, false if connection 
        /// method does not exist, also if some error occurs during checking 
        /// </summary>
        /// <param name="conMethodName">connection method name to check if exists </param>
        /// <returns></returns>
        bool IsConnectionMethodExists(string conMethodName);

        /// <summary>
		/// Modifies the connection method.
		/// </summary>
		/// <param name="oldConMethodName">Name of the old con method.</param>
		/// <param name="campusConMethod">The campus con method.</param>
		/// <returns></returns>
        bool ModifyConnectionMethod(string oldConMethodName, CampusConMethod campusConMethod);

		/// <summary>
		/// Gets the campus con method from directory.
		/// </summary>
		/// <param name="campusMethodName">Name of the campus method.</param>
		/// <param name="directoryPath">The directory path.</param>
		/// <param name="campusConMethod">The campus con method.</param>
		/// <returns></returns>
         bool GetCampusConnMethodFromDirectory(string campusMethodName, string directoryPath, ref CampusConMethod campusConMethod);

		/// <summary>
		/// Gets the campus connection method from win profile XML.
		/// </summary>
		/// <param name="profileXml">The profile XML.</param>
		/// <param name="connectionMethod">The connection method.</param>
		/// <returns></returns>
         EnumErrorCode GetCampusConnectionMethodFromWinProfileXml(string profileXml, out CampusConMethod connectionMethod);

    }
}
