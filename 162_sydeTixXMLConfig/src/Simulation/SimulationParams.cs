/*
 * Root object of the simulation XML: three failure switches default to false, and a nested
 * SimulateLongAmIOn element is created with defaults.
 */
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.XMLConfig.Simulation
{
   public class SimulationParams
   {
      [XmlElement]
      public bool SimulateWiFiLinkFailure = false;

      [XmlElement]
      public bool SimulateAmIOnFailure = false;

      [XmlElement]
      public bool SimulateGisFailure = false;

      [XmlElement]
      public SimulateLongAmIOn SimulateLongAmIOn = new SimulateLongAmIOn();   
   }
}
