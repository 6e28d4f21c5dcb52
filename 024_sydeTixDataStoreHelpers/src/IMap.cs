/*
 * Declares string-keyed getting and setting of object values, each reporting success.
 */
using System;

namespace sydeTix.DataStoreHelpers
{
	public interface IMap
	{
		bool GetItem(String id, out Object value);
		bool SetItem(String id, Object value);
	}
}
