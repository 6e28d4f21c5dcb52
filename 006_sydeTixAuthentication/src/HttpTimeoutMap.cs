/*
 * Gives a string-to-integer dictionary its own type name without adding behavior.
 */
using System.Collections.Generic;

namespace sydeTix.Authentication
{
	public class HttpTimeoutMap : Dictionary<string, int>
	{
		/// <summary>
		/// Starts empty, using the default key comparison of the base dictionary.
		/// </summary>
		public HttpTimeoutMap()
   		{
     		
		}
	}
}
