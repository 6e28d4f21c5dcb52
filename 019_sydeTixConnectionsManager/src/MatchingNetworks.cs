/*
 * Builds the list of authenticated networks that match a unique network id for a connecting
 * network. The candidates are the connecting network followed by its `_matchingNetworks`. They are
 * filtered by id, and also by directory auth method unless the method is Any or BrowserLogin. Each
 * match is then wrapped as an `AuthenticatedNetwork`, and a later entry that equals an earlier one
 * is dropped.
 */
using System;
using System.Collections.Generic;
using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.ConnectionsManager
{
  public class MatchingNetworks
  {
    public List<AuthenticatedNetwork> GetMatchingNetworks(UniqueNetworkId id, AuthenticationMethod authMethod, OpenMobileNetwork connectingNetwork)
    {
      List<OpenMobileNetwork> matchingNetworks;
      OpenMobileNetwork matchingNetwork;

      List<OpenMobileNetwork> allNetworks = this.GetDirMatchingNetworks(id, connectingNetwork);

      switch (authMethod)
      {
        case AuthenticationMethod.Any:
          // Any keeps every candidate whose id matches, whatever its auth method.
          matchingNetworks = allNetworks.FindAll(om => om.GetUniqueNetworkId().Equals(id));
          break;

        case AuthenticationMethod.BrowserLogin:
          // BrowserLogin keeps only the first id match in candidate order, which is the connecting
          // network itself when its id matches.
          matchingNetwork = allNetworks.Find(om => om.GetUniqueNetworkId().Equals(id));
          matchingNetworks = new List<OpenMobileNetwork>();
          matchingNetworks.Add(matchingNetwork);
          break;

        default:
          string authMethodCode = this.GetAuthMethodCode(authMethod);
          // Any other method also requires `DirAuthMethod` to equal the mapped code; for example,
          // GIS needs "GI".
          matchingNetworks = allNetworks.FindAll(om => om.GetUniqueNetworkId().Equals(id) && om.DirAuthMethod == authMethodCode);
          break;
      }

      List<AuthenticatedNetwork> authNetworks = this.ConvertToAuthenticatedNetworks(matchingNetworks);

      return authNetworks;
    }

    /// <summary>
    /// Maps GIS, GC, CG and FH to their directory codes; any other value fails an assertion and
    /// returns an empty code.
    /// </summary>
    private string GetAuthMethodCode(AuthenticationMethod authMethod)
    {
      string authMethodCode;

      switch (authMethod)
      {
        case AuthenticationMethod.GIS:
          authMethodCode = "GI";
          break;

        case AuthenticationMethod.GC:
          authMethodCode = "GC";
          break;

        case AuthenticationMethod.CG:
          authMethodCode = "CG";
          break;

        case AuthenticationMethod.FH:
          authMethodCode = "FH";
          break;

        default:
          Logic.Assert(false, "Unexpected AuthenticationMethod={0}", authMethod);
          authMethodCode = "";
          break;
      }

      return authMethodCode;
    }

    private List<AuthenticatedNetwork> ConvertToAuthenticatedNetworks(List<OpenMobileNetwork> networks)
    {
      List<AuthenticatedNetwork> authNetworks = new List<AuthenticatedNetwork>();
      // This one dictionary is shared by every `AuthenticatedNetwork` built in this call.
      Dictionary<string, AuthenticationInfo> failedInprogressAuthenticationInfo = new Dictionary<string, AuthenticationInfo>();

      foreach (OpenMobileNetwork omNetwork in networks)
      {
        AuthenticatedNetwork authNetwork = new AuthenticatedNetwork(omNetwork, failedInprogressAuthenticationInfo);
        // Keeps the first of any networks that compare equal, so the output follows the input
        // order.
        bool isDuplicate = this.IsDuplicateNetwork(authNetworks, authNetwork);
        if (!isDuplicate)
          authNetworks.Add(authNetwork);
      }

      return authNetworks;
    }

    /// <summary>
    /// Scans the whole list and returns true if any entry equals the new network.
    /// </summary>
    private bool IsDuplicateNetwork(List<AuthenticatedNetwork> authNetworks, AuthenticatedNetwork authNetwork)
    {
      bool isDuplicate = false;
      if (authNetworks.Count > 0)
      {
        foreach (AuthenticatedNetwork authNet in authNetworks)
        {
          if (authNet.Equals(authNetwork))
            isDuplicate = true;
        }
      }
      return isDuplicate;
    }

    private List<OpenMobileNetwork> GetDirMatchingNetworks(UniqueNetworkId networkId, OpenMobileNetwork connectingNetwork)
    {
      List<OpenMobileNetwork> matchingNetworks = new List<OpenMobileNetwork>();
      // The connecting network goes first, so it leads the candidate order that the BrowserLogin
      // case relies on.
      matchingNetworks.Add(connectingNetwork);
      matchingNetworks.AddRange(connectingNetwork._matchingNetworks);

      return matchingNetworks;
    }
  }
}
