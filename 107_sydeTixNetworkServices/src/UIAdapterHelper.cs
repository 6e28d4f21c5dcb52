/*
 * Renders the hot network and the rest of the list as one line of text, which UIAdapter logs and
 * also compares to decide whether a report changed. The hot entry comes first, then active
 * networks under Warm and disconnected ones under Cold. Each network is rendered by
 * FormatNetworkInfo as its name, bracketed signal details and a non-disconnected state.
 */
using System;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.NetworkStructs;
using System.Collections.Generic;
using sydeTix.Logger;
using System.Text;
using sydeTix.EventDispatchAndSink;
using System.Linq;

namespace sydeTix.NetworkServices
{
    static class UIAdapterHelper
    {
        /// <summary>
        /// Warm is written only when non-empty, while Cold=[] is always written. A separator
        /// follows every item, and the final ", " is removed by shortening the builder.
        /// </summary>
        public static string Format(HotNetwork hot, List<OpenMobileNetwork> availableNetworks)
        {
            StringBuilder sb = new StringBuilder();

            if (hot != null)
            {
                OpenMobileNetwork hotNetwork = availableNetworks.FirstOrDefault(o => o.GetUniqueNetworkId() == hot.UniqueNetworkId);
                if (hotNetwork == null)
                {
                    // A hot network missing from the list is reported through Logic.Fail and
                    // written with its own ToString.
                    Logic.Fail("Could not find HotNetwork '{0}' in AvailableNetworks", hot.NetworkName);
                    sb.Append(hot);
                }
                else
                {
                    // Checks that the state UIAdapter wrote back into the list matches the hot
                    // record.
                    Logic.Assert(hot.ConnectionState == hotNetwork.Network.ConnectionState, "ConnectionState mismatch ({0}) : {1} != {2}", hot.NetworkName, hot.ConnectionState, hotNetwork.Network.ConnectionState);
                    sb.Append(hot.ToString(FormatNetworkInfo(hotNetwork)));
                }
            }

            var warm = availableNetworks.FindAll(o => o.Network.ConnectionState != ConnectionState.Disconnected && (hot == null || !hot.UniqueNetworkId.Equals(o.GetUniqueNetworkId())));
            if (warm.Count > 0)
            {
                sb.Append(" `Warm=[");
                foreach (OpenMobileNetwork o in warm)
                {
                    sb.Append(FormatNetworkInfo(o)).Append(", ");
                }

                sb.Length -= ", ".Length;
                sb.Append(']');
            }

            {
                var cold = availableNetworks.FindAll(o => o.Network.ConnectionState == ConnectionState.Disconnected);
                sb.Append(" `Cold=[");
                if (cold.Count > 0)
                {
                    foreach (OpenMobileNetwork o in cold)
                    {
                        sb.Append(FormatNetworkInfo(o)).Append(", ");
                    }

                    sb.Length -= ", ".Length;
                }

                sb.Append(']');
                return sb.ToString();
            }
        }

        /// <summary>
        /// Example: WiFi network Home with 3 bars, OCN -1 and state Connected gives
        /// Home&lt;3&gt;(Connected); with OCN 2 it gives Home&lt;3:2&gt;(Connected). Media other
        /// than MobileData and WiFi get no bracketed part.
        /// </summary>
        private static string FormatNetworkInfo(OpenMobileNetwork network)
        {
            List<object> props = new List<object>();
            switch (network.MediaType)
            {
                case EnumMediaType.MobileData:
                    props.Add(network.SignalStrengthBars);
                    props.Add(((MBNetwork)network.Network).RoamingStatus);
                    break;
                case EnumMediaType.WiFi:
                    // WiFi with a negative OCN and zero bars gets no brackets at all.
                    if (network.OCN >= 0)
                    {
                        props.Add(network.SignalStrengthBars);
                        props.Add(network.OCN);
                    }
                    else if (network.SignalStrengthBars > 0)
                    {
                        props.Add(network.SignalStrengthBars);
                    }
                    break;
            }

            var sb = new StringBuilder(network.NetworkName);
            if (props.Count > 0)
            {
                sb.Append('<');
                foreach (var o in props)
                {
                    sb.Append(o).Append(':');
                }

                sb.Length -= 1;
                sb.Append('>');
            }

            if (network.Network.ConnectionState != ConnectionState.Disconnected)
            {
                sb.Append('(').Append(network.Network.ConnectionState).Append(')');
            }

            return sb.ToString();
        }
    }
}
