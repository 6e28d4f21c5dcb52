using System.Collections.Generic;

namespace sydeTix.Http
{
    /// <summary>
    /// Each Connect returns true when the server answered without error; status, headers and body
    /// are read from the members afterwards.
    /// </summary>
    interface IHttpConnector
    {
        bool Connect(bool disableTSLogging = false);

        bool Connect(Dictionary<string, string> formData, bool disableTSLogging = false);

        /// <summary>
        /// Returns the value corresponding to "Location" header
        /// </summary>
        /// <returns>value corresponding to "Location"</returns>
        string GetLocationHeader();

        string GetResponseHeader(string headerKey);

        /// <summary>
        /// Returns responses from the server
        /// </summary>
        string ResponseData { get; }

        /// <summary>
        /// Gets the headers from the server
        /// </summary>
        Dictionary<string, string> ResponseHeaders { get; }

        /// <summary>
        /// Returns status code
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Returns status message
        /// </summary>
        string StatusMessage { get; }
    }
}
