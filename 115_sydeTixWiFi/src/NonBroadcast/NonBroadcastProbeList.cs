/*
 * Holds the non-broadcast networks to probe, one entry per name, each with counters and timestamps
 * that probe and link code update by name. Every update method looks the entry up by name and does
 * nothing when it is absent. The found and not-found counters reset each other and both next-cycle
 * counters, so a success streak and a failure streak are never counted at the same time.
 * PrintStatus writes every entry to the log as a fixed-width table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.WiFi.NonBroadcast
{
  using System; 
  /// <summary>
  /// Deriving from List exposes Add, Remove and the other list members directly, so entries added
  /// that way skip the name check in AddNBNetworkToProbe.
  /// </summary>
  class NonBroadcastProbeList : List<NonBroadcastNetwork>
  {
    private IAppLog _log;

    public NonBroadcastProbeList()
    {
      _log = new AppLog("NB: ", true);
    }

    #region Public_Methods

    /// <summary>
    /// The duplicate check matches the name only, so a name already present from one source is not
    /// added again for another source; the method returns true only when a new entry was appended.
    /// </summary>
    public bool AddNBNetworkToProbe(string networkName, NBNetworkSource nbsource)
    {
      bool status = false;

      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork == null)
      {
        NonBroadcastNetwork probeNetwork = new NonBroadcastNetwork(networkName,nbsource);

        Add(probeNetwork);

        status = true;
      }

      return status;
    }

    /// <summary>
    /// Unlike adding, removal needs both the name and the source to match, so an entry held under
    /// another source stays in the list.
    /// </summary>
    public bool RemoveNBNetwork(string networkName, NBNetworkSource nbSource)
    {
      bool status = false;

      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName, nbSource);

      if (nbNetwork != null)
      {
        status = Remove(nbNetwork);
      }

      return status;
    }

    public void RemoveNBNetwork(NBNetworkSource nbSource)
    {
      // Removes every entry from that source and logs the count, including zero.
      int removed = RemoveAll(delegate (NonBroadcastNetwork nbn) { return nbn.Source == nbSource; });
      _log.Info("NB Networks removed : {0} for {1}", removed, nbSource);
    }

    public List<string> GetNetworks()
    {
      List<string> networks = new List<string>();

      foreach (NonBroadcastNetwork nbNetwork in this)
      {
        networks.Add(nbNetwork.NetworkName);
      }

      return networks;
    }

    public void UpdateProbeNetwork(string networkName, bool probeNetwork)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        nbNetwork.ProbeNetwork = probeNetwork;
        // The probe time is stamped as local-time ticks on each call, whether or not the flag
        // changed.
        nbNetwork.LastProbedTime = DateTime.Now.Ticks;
      }
    }

    public void UpdateProbeFoundCounter(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        // A hit extends the found streak and clears the not-found streak and both next-cycle
        // counters; for example found 2 and not-found 0 become 3 and 0.
        nbNetwork.ProbeFoundCounter += 1;
        nbNetwork.ProbeNotFoundCounter = 0;
        nbNetwork.NotFoundNextCycleCounter = 0;
        nbNetwork.FoundNextCycleCounter = 0;
      }
    }

    public void UpdateProbeNotFoundCounter(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        // Mirror of the found case: for example found 3 and not-found 0 become 0 and 1.
        nbNetwork.ProbeNotFoundCounter += 1;
        nbNetwork.ProbeFoundCounter = 0;
        nbNetwork.NotFoundNextCycleCounter = 0;
        nbNetwork.FoundNextCycleCounter = 0;
      }
    }

    public void UpdateFoundNextCycleCounter(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        // Next-cycle counters only ever grow here; they are cleared only by the two streak updates
        // above.
        nbNetwork.FoundNextCycleCounter += 1;
      }
    }

    public void UpdateNotFoundNextCycleCounter(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        nbNetwork.NotFoundNextCycleCounter += 1;
      }
    }

    public void UpdateNetwork(string networkName, Network scannedNetwork)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        nbNetwork.ScannedNetwork = scannedNetwork;
      }
    }

    public void UpdateLinkSuccess(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        nbNetwork.LinkSuccessCounter += 1;
      }
    }

    public void UpdateLinkFailure(string networkName)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        nbNetwork.LinkFailureCounter += 1;
      }
    }

    public void UpdateConnectionHistory(string networkName,int connAttempts)
    {
      NonBroadcastNetwork nbNetwork = FindNBNetwork(networkName);

      if (nbNetwork != null)
      {
        // The attempt count replaces the earlier score instead of being added to it.
        nbNetwork.ConnectionScore = connAttempts;
      }
    }

    public void SetLastProbedOnOtherNetworks(string networkName, bool lastProbed)
    {
      // Selects every entry whose name differs, so the named entry keeps its own LastProbed value
      // and has to be set separately.
      List<NonBroadcastNetwork> nbNetworks = FindNotMatchingNBNetworks(networkName);

      if (nbNetworks != null)
      {
        foreach (NonBroadcastNetwork nbNetwork in nbNetworks)
        {
          nbNetwork.LastProbed = lastProbed;
        }
      }
    }
    #endregion Public_Methods

    #region Private_Methods

    /// <summary>
    /// Returns the first entry with this name, or null; entries added through AddNBNetworkToProbe
    /// are unique by name.
    /// </summary>
    private NonBroadcastNetwork FindNBNetwork(string networkName)
    {
      NonBroadcastNetwork nbNetwork = null;

      if (Count > 0)
      {
        // The == comparison on strings is ordinal and case-sensitive, so names that differ only in
        // letter case count as different networks.
        nbNetwork = Find(delegate (NonBroadcastNetwork nbn) { return nbn.NetworkName == networkName; });
      }
      return nbNetwork;
    }

    private NonBroadcastNetwork FindNBNetwork(string networkName, NBNetworkSource nbSource)
    {
      NonBroadcastNetwork nbNetwork = null;

      if (Count > 0)
      {
        nbNetwork = Find(delegate (NonBroadcastNetwork nbn) { return nbn.NetworkName == networkName && nbn.Source == nbSource; });
      }
      return nbNetwork;
    }

    private List<NonBroadcastNetwork> FindNotMatchingNBNetworks(string networkName)
    {
      return FindAll((nbn) => { return nbn.NetworkName != networkName; });
    }

    #endregion Private_Methods

    public void PrintStatus(string message)
    {
      if (Count > 0)
      {
        // Negative alignments left-align each value and pad it to a fixed width, so the two header
        // rows and every data row line up column by column.
        string fmt = "\nNB: |{0, -24}|{1, -9}| {2, -7} | {3, -6} | {4, -20} | {5, -5} | {6, -8} | {7, -9} | {8, -9} | {9, -23} | {10, -7} | {11, -7} | {12, -22} |";

        StringBuilder sbProbeStatus = new StringBuilder();
        sbProbeStatus.AppendFormat("\nNB: -------------------------------------------------------------------------- [{0}] ---------------------------------------------------------------------------------", message);
        sbProbeStatus.AppendFormat(fmt, "Network", "Connect", "Probe", "Last", "Last", "Found", "NotFound", "Found", "NotFound", "Initialization", "Link", "Link", "Source");
        sbProbeStatus.AppendFormat(fmt, "To Probe", "Count", "Network", "Probed", "Probed Time", "Count", "Count", "NextCycle", "NextCycle", "Time", "Success", "Failure", "");
        sbProbeStatus.Append("\nNB: ----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");

        List<NonBroadcastNetwork> networks = this.ToList();
        foreach (NonBroadcastNetwork nn in networks)
        {
          // Columns follow the header order, with time fields shown as dates and flags padded to
          // equal width.
          sbProbeStatus.AppendFormat(fmt
                                   , nn.NetworkName
                                   , nn.ConnectionScore
                                   , Bool2String(nn.ProbeNetwork)
                                   , Bool2String(nn.LastProbed)
                                   , LongTime2String(nn.LastProbedTime)
                                   , nn.ProbeFoundCounter
                                   , nn.ProbeNotFoundCounter
                                   , nn.FoundNextCycleCounter
                                   , nn.NotFoundNextCycleCounter
                                   , LongTime2String(nn.InitTime)
                                   , nn.LinkSuccessCounter
                                   , nn.LinkFailureCounter
                                   , nn.Source);
        }
        sbProbeStatus.Append("\nNB: ----------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");

        _log.Info(sbProbeStatus.ToString());
      }
      else
      {
        _log.Info("No Non-Broadcast networks ({0})", message);
      }

    }

    /// <summary>
    /// The true text carries a trailing space so that both results are five characters wide and
    /// keep the column aligned.
    /// </summary>
    private string Bool2String(bool value)
    {
      if (value == false)
        return "False";

      return "True ";
    }

    /// <summary>
    /// A zero value means the time was never set and prints as an empty string; any other value is
    /// read as ticks and formatted with the current culture's default pattern.
    /// </summary>
    private string LongTime2String(long value)
    {
      string time = "";
      if (value != 0)
      {
        System.DateTime dt = new System.DateTime(value);
        time = dt.ToString();
      }

      return time;
    }
  }
}
