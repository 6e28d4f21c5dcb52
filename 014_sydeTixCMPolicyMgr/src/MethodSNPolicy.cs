/*
 * Policy methods that each rewrite flags on OpenMobileNetwork objects inside the CCParams they
 * receive. They disable, hide, rename, annotate, sort or exempt the current network, or disable
 * every other non-WiFi, non-virtual network in the list. Each Execute changes the objects in place
 * and sets IsTransformed on what it changed; a true return means the change was made. Apart from
 * MethodShowAsDisabled, each one first checks for null parameters or a null current network and
 * returns false without touching anything.
 */
using System;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    internal abstract class AbstractMethodSNPolicy : AbstractMethod, IMethodSNPolicy
    {
        public abstract bool Execute(ref CCParams networkParams);
    }

    /// <summary>
    /// Performs no null checks, so CCParams and its CurrentNetwork must both be set.
    /// </summary>
    internal class MethodShowAsDisabled : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            OpenMobileNetwork network = networkParams.CurrentNetwork;

            network.AllowConnect = false;
            network.AllowAutoConnect = false;
            network.ShowAsDisabled = true;
            network.IsTransformed = true;
            // -100 is the opposite of the 100 that MethodSortToTop and the home-network flag
            // assign.
            network.SortPriorityScore = -100;

            return true;
        }
    }

    internal class MethodDisableAllOtherConnections : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            if (networkParams.NetworkList == null)
            {
                return false;
            }

            foreach (OpenMobileNetwork network in networkParams.NetworkList)
            {
                // Only WiFi and virtual networks keep their state; every other media type in the
                // list is blocked from connecting and shown as disabled.
                if (network.MediaType != EnumMediaType.WiFi && 
                    network.MediaType != EnumMediaType.Virtual)
                {
                    network.AllowAutoConnect = false;
                    network.AllowConnect = false;
                    network.ShowAsDisabled = true;
                    network.IsTransformed = true;
                }                
            }
            // set the current network to allowConnect
            currentNetwork.AllowAutoConnect = true;
            currentNetwork.AllowConnect = true;
            currentNetwork.ShowAsDisabled = false;
            currentNetwork.IsTransformed = true;


            return true;
        }
    }

    internal class MethodDisableAutoConnect : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            // Manual connection is left as it was; only automatic connection is turned off.
            currentNetwork.AllowAutoConnect = false;
            currentNetwork.IsTransformed = true;

            return true;
        }
    }

    internal class MethodDoNotShow : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }


            // Only IsHidden changes; AllowConnect and the other flags keep their values.
            currentNetwork.IsHidden = true;
            currentNetwork.IsTransformed = true;

            return true;
        }
    }

    internal class MethodRename : AbstractMethodSNPolicy
    {
        private const string RenameParamName = "NetworkName";

        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams==null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            string renameTo = GetParamValue(RenameParamName);
            // An empty or missing NetworkName parameter sets DisplayName back to the network's own
            // NetworkName, which undoes an earlier rename.
            string newName = string.IsNullOrEmpty(renameTo) ? currentNetwork.NetworkName : renameTo;
            currentNetwork.DisplayName = newName;
            currentNetwork.IsTransformed = true;
            
            return true;
        }
    }

    internal class MethodSortToTop : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            List<OpenMobileNetwork> networkList = networkParams.NetworkList;

            if (networkList == null)
            {
                return false;
            }
            // With zero or one network there is nothing to reorder, so nothing changes and false
            // is returned.
            if (networkList.Count <= 1)
            {
                return false;
            }
            
            // this method does not re-new network list. Only considers the sort priority property of the current network.
            currentNetwork.IsTransformed = true;
            currentNetwork.SortPriorityScore = 100;

            // need to make sure this network is usable
            currentNetwork.AllowAutoConnect = true;
            // The network is also made connectable. If MethodShowAsDisabled or
            // MethodDisableAllOtherConnections ran on it earlier, this reverses their effect.
            currentNetwork.AllowConnect = true;
            currentNetwork.ShowAsDisabled = false;
           
            return true;
        }
    }

    internal class MethodAnnotate : AbstractMethodSNPolicy
    {
        private const string AnnotationParamName = "Annotation";

        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            string annotation = GetParamValue(AnnotationParamName);

            // An empty annotation returns false and leaves any existing annotations in place.
            if (string.IsNullOrEmpty(annotation))
                return false;
            
            List<AnnotationItem> annotationList = new List<AnnotationItem>();

            AnnotationItem item = new AnnotationItem();
            item.Type = EnumAnnotationType.TEXT;
            item.Value = annotation;
            annotationList.Add(item);
            
            // Replaces the whole list, so annotations set earlier on this network are dropped
            // rather than added to.
            currentNetwork.AnnotationItemList = annotationList;
            currentNetwork.IsTransformed = true;

            return true;
        }
    }

    internal class MethodIgnoreAmIOn : AbstractMethodSNPolicy
    {
        public override bool Execute(ref CCParams networkParams)
        {
            if (networkParams == null)
            {
                return false;
            }

            OpenMobileNetwork currentNetwork = networkParams.CurrentNetwork;

            if (currentNetwork == null)
            {
                return false;
            }

            currentNetwork.IgnoreAmIOn = true;
            currentNetwork.IsTransformed = true;
            return true;
        }
    }
}
