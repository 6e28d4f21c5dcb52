/*
 * Defines the PAC configuration classes used by CCampusAuthProtocol.PACConfig. A new CPACConfig
 * builds the full chain: its ProvisionModes holds an AutoMode with an empty Types list and a
 * ManualMode.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{

    #region CPACConfig

    [Serializable]
    public class CPACConfig
    {
        public CPACConfig()
        {
            ProvisionModes = new CProvisionModes();
        }

        [DataMember]
        public CProvisionModes ProvisionModes { get; set; }
    }

    [Serializable]
    public class CProvisionModes
    {
        public CProvisionModes()
        {
            AutoMode = new CPACAutoMode();
            ManualMode = new CPACManualMode();
        }

        [DataMember]
        public CPACAutoMode AutoMode { get; set; }
        
        [DataMember]
        public CPACManualMode ManualMode { get; set; }
    }

    [Serializable]
    public class CPACAutoMode
    {
        public CPACAutoMode()
        {
            Types = new System.Collections.Generic.List<string>();
        }

        [DataMember]
        public System.Collections.Generic.List<string> Types { get; set; }

        /// <summary>
        /// Returns a fixed "Auto" label whatever Types holds.
        /// </summary>
        public override string ToString()
        {
            return "Auto";
        }
    }

    [Serializable]
    public class CPACManualMode
    {
        /// <summary>
        /// Returns a fixed "Manual" label, the counterpart of the auto mode's label.
        /// </summary>
        public override string ToString()
        {
            return "Manual";
        }
    }
    #endregion
}
