/*
 * Converts a WebHeaderCollection into a dictionary keyed by lowercase header names, returning null
 * for a null collection.
 */
using System.Collections.Generic;
using System.Net;

namespace sydeTix.Http
{
    public class HttpUtil
    {
        public static Dictionary<string, string> GetHeaders(WebHeaderCollection webHeadersCol)
        {
            Dictionary<string, string> headersList = null;
            if (webHeadersCol != null)
            {
                headersList = new Dictionary<string, string>();
                for (int index = 0; index < webHeadersCol.Count; index++)
                {
                    string headerKey = webHeadersCol.GetKey(index);
                    string headerValue = webHeadersCol.Get(index);
                    // WebHeaderCollection names are unique ignoring case, so lowercasing cannot
                    // create duplicate keys; a repeated header comes back from Get as one
                    // comma-joined value.
                    headersList.Add(headerKey.ToLower(), headerValue);
                }
            }
            return headersList;
        }
    }
}
