/*
 * Resolves a fixed path for the state machine simulation XML under the common application data
 * folder, can write a default SimulationParams file there, and reads it back. The static
 * constructor sets the path once, and each public method calls SetSimulationFile again, which
 * fills the path only while it is empty. GetSimulationParams falls back to default-constructed
 * params when the file is absent or fails to deserialize.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.XMLConfig.Simulation
{
   public static class SimulationConfig
   {
      private static string SimulationFileName;

      #region Constructor
      /// <summary>
      /// The field is cleared first so that SetSimulationFile takes its empty branch and builds the
      /// path.
      /// </summary>
      static SimulationConfig()
      {
         SimulationFileName = String.Empty;
         SetSimulationFile();
      }
      #endregion

      #region Utilities
      static void SetSimulationFile()
      {
         if (String.IsNullOrEmpty(SimulationFileName))
         {
            string companyDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // ValidateSimulationFile writes into this folder without creating it, so the folder
            // must already exist.
            string logPath = Path.Combine(companyDataPath, "NGC\\Logs");
            SimulationFileName = Path.Combine(logPath, "StateMachineSimulation.xml");
         }
      }

      public static void ValidateSimulationFile()
      {
         SetSimulationFile();

         // The file is written only when absent, and an existing file is left untouched even if
         // its content is invalid.
         if (!File.Exists(SimulationFileName))
         {
            SimulationParams simulateParams = new SimulationParams();
            XmlSerializer serializer = new XmlSerializer(typeof(SimulationParams));
            // Errors from opening or serializing are not caught here and reach the caller, unlike
            // in GetSimulationParams.
            TextWriter textWriter = new StreamWriter(SimulationFileName);
            serializer.Serialize(textWriter, simulateParams);
            textWriter.Close();
         }
      }

      private static T DeserializeFromXml<T>(string path)
      {
         T t;
         XmlSerializer oXmlSerializer = new XmlSerializer(typeof(T));
         // The reader comes from SecuredXML with UnSecureOption.None, and the using block disposes
         // it after deserializing.
         using (TextReader oTextReader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
         {
            t = (T)oXmlSerializer.Deserialize(oTextReader);
         }
         return t;
      }
      #endregion

      #region Public Methods
      public static SimulationParams GetSimulationParams()
      {
         SetSimulationFile();

         SimulationParams simulateParams = new SimulationParams();
         if (File.Exists(SimulationFileName))
         {
            try
            {
               simulateParams = DeserializeFromXml<SimulationParams>(SimulationFileName);
            }
            catch (Exception ex)
            {
               // After reporting the message through Logic.Warning, the method still returns the
               // default params it built before reading.
               Logic.Warning(false, "GetSimulationParams: Error: {0}", ex.Message);
            }
         }

         return simulateParams;
      }
      #endregion
   }
}
