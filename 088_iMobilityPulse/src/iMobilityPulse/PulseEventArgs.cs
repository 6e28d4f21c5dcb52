#region Using directives

using System;

#endregion

namespace iMobilityPulse
{
    /// <summary>
    /// Class that denotes event args to be sent to caller/handler.
    /// </summary>
    public class PulseEventArgs: EventArgs    
    {
        /// <summary>
        /// The JunoNetwork
        /// </summary>
        public JunoNetwork network;

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        public PulseEventArgs()
        {
        }
    }    
}
