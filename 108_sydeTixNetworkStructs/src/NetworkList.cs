using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class NetworkList : List<Network> {

		private IAppLog _log = null;


		public NetworkList() {
			_log = new AppLog("", true);
		}

		/// <summary>
		/// Matches by Key only, so differing devices or signal values do not make networks
		/// distinct.
		/// </summary>
		private bool HasNetwork(Network network) {
			var key = network.Key;
			return (null != this.Find(netwk => netwk.Key == key));
		}

		/// <summary>
		/// Duplicates by Key are skipped, and the first instance added is kept.
		/// </summary>
		public void AddNetwork(Network network) {
			if (!HasNetwork(network))
				this.Add(network);
		}

		/// <summary>
		/// Equal counts plus every item of inList found by Key; duplicates added through Add
		/// instead of AddNetwork can make this give true for sets that differ.
		/// </summary>
		public bool IsEqual(NetworkList inList) {
			return (inList.Count == this.Count && inList.TrueForAll(HasNetwork));
		}

		/// <summary>
		/// Returns a new list with the elements of this collection that are not in the given argument (takeAway)
		/// </summary>
		/// <param name="takeAway"></param>
		/// <returns></returns>
		public NetworkList Subtract(NetworkList takeAway) {
			NetworkList result = new NetworkList();
			foreach (Network network in this) {
				// Uses the other list's key lookup, so removal is by media type and name, not by
				// reference.
				if (!takeAway.HasNetwork(network))
					result.Add(network);
			}

			return result;
		}
	}

	public delegate void NetworksDelegate(NetworkList networks);
	public delegate void MBNetworksDelegate(List<MBNetwork> networks);
}
