/*
 * Holds an Enabled switch and a Time value, default 10000, as XML elements.
 */
using System.Xml.Serialization;

namespace sydeTix.XMLConfig.Simulation
{
   public class SimulateLongAmIOn
   {
      [XmlElement]
      public bool Enabled = false;

      [XmlElement]
      public int Time = 10000;
   }
}
