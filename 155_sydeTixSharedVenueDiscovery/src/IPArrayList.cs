/*
 * Keeps a list of IPv4 numbers, each reduced by one mask, and answers whether an address falls in
 * the same masked network as any stored entry. Add masks the number and marks the list unsorted;
 * Check sorts on its first use after a change and then binary searches the masked input.
 */
using System;
using System.Collections;
using System.Text;

namespace sydeTix.Shared.VenueDiscovery
{
	/// <summary>
	/// Class that allows for masked IP address comparison (not belonging to range).
	/// </summary>
	
    class IPArrayList
	{
        private ArrayList ipNumList = new ArrayList();
        private bool isSorted = false;
        private uint ipmask;
        public IPArrayList(uint mask)
		{
			ipmask = mask;
		}
        public void Add(uint IPNum)
		{
			isSorted = false;
			ipNumList.Add(IPNum & ipmask);
		}
        public bool Check(uint IPNum)
		{
			bool contains = false;
			if (ipNumList.Count > 0)
			{
				if (!isSorted)
				{
					ipNumList.Sort();
					isSorted = true;
				}
				IPNum = IPNum & ipmask;
				if (ipNumList.BinarySearch(IPNum) >= 0) contains = true;
			}
			return contains;
		}
		public void Clear()
		{
			ipNumList.Clear();
			isSorted = false;
		}
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			foreach (uint ipNum in ipNumList)
			{
                if (buf.Length > 0) buf.Append("\r\n");
                buf.Append(((int)ipNum & 0xFF000000L) >> 24).Append('.');
                buf.Append(((int)ipNum & 0xFF0000) >> 16).Append('.');
                buf.Append(((int)ipNum & 0xFF00) >> 8).Append('.');
                buf.Append((int)ipNum & 0xFF);
			}
			return buf.ToString();
		}
		public uint Mask
		{
			get {return ipmask;}
		}
    }
}
