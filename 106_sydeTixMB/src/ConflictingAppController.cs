using System;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using sydeTix.Logger;

namespace sydeTix.MB
{
    /// <summary>
    /// Stops processes and services listed in conflictApp.xml next to this assembly.
    /// </summary>
    public class ConflictingAppController
    {
        private const string CONFLICTING_APP_CONFIG_FILE = "conflictApp.xml";
        /// <summary>
        /// Matches only App elements in the cfdb namespace, so entries without that namespace are
        /// never selected.
        /// </summary>
        private const string CONFLICTING_APP_URI         = "/cfdb:ConflictAppDB/cfdb:App";
        private const string APP_TYPE_ATTRIBUTE          = "type";
        private const string APP_TYPE_VALUE_APPLICATION  = "app";
        private const string APP_TYPE_VALUE_SERVICE      = "svc";
        private const string XML_NAMESPACE_PREFIX        = "cfdb";
        private const string XML_NAMESPACE_URI           = "http://www.sydetix.com/ns/cfdb";
        private ServiceController[] scServices;        
        private readonly IAppLog log;

        public ConflictingAppController()
        {
           log = new AppLog("", true);
        }

        /// <summary>
        /// The service list is taken once here and reused for every svc entry in the file.
        /// </summary>
        public void StopConflictingApplications()
        {
            // get path to Conflicting Application config file ..
            string masterPackagePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string configFilePath    = Path.Combine(masterPackagePath, CONFLICTING_APP_CONFIG_FILE);
            // get a list of all the services running on this machine ..
            scServices = ServiceController.GetServices();            
            SeekAndDestroy(configFilePath);
        }

        private void SeekAndDestroy(string filepath)
        {           
            // A missing or unreadable path is only logged, so a machine without the config file
            // still connects.
            if (string.IsNullOrEmpty(filepath))
            {
                log.Info("renneVio : ConflictingAppController : Conflicting App Filepath null or empty");
                return;
            }

            if (!File.Exists(filepath))
            {
                log.Info("renneVio: ConflictingAppController : File {0} does not exist", filepath);
                return;
            }            

            try
            {
                XmlDocument xmlDoc    = new XmlDocument();
                xmlDoc.Load(filepath);                
                XmlNamespaceManager cfdbNamespace = new XmlNamespaceManager(xmlDoc.NameTable);
                cfdbNamespace.AddNamespace(XML_NAMESPACE_PREFIX, XML_NAMESPACE_URI);
                XmlNodeList nodeXml  = xmlDoc.SelectNodes(CONFLICTING_APP_URI, cfdbNamespace);                              

                // get all the app nodes from the conflictApp.xml file 
                foreach (XmlNode nodeApp in nodeXml)
                {
                    // Entries with no type attribute, an empty type or an empty name are skipped.
                    if ((nodeApp.Attributes != null) && 
                        (nodeApp.Attributes[APP_TYPE_ATTRIBUTE]!= null))
                    {
                        string type           = nodeApp.Attributes[APP_TYPE_ATTRIBUTE].Value;
                        string name           = nodeApp.InnerText;
                       
                        if(string.IsNullOrEmpty(type) || string.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        // If type = App then find all the apps with this name and kill them                     
                        if (type.ToLower().Equals(APP_TYPE_VALUE_APPLICATION))
                        {   
                             ShutdownApplication(name);
                        }

                        // If type = svc then stop that service ..
                        else if(type.ToLower().Equals(APP_TYPE_VALUE_SERVICE))
                        {
                            ShutdownService(name);
                        }
                        
                    }
                }
            }
            catch (XmlException e)
            {
                log.Info("renneVio : ConflictingAppController Exception {0}", e.Message);
            }          
            
        }
        
        private void ShutdownApplication(string appName)
        {            
            // check for the extension .exe ..
            if (appName.EndsWith(".exe"))
            {
                // remove the extension .exe
                appName = appName.Replace(".exe", string.Empty);
            }
                      
            // get a list of all the processes running on this machine ..
            Process[] pcsList = Process.GetProcesses();            

            foreach (Process pc in pcsList)
            {   
                try
                {
                    // Prefix match, so an entry "foo" also kills "foobar"; the match is
                    // case-sensitive.
                    if (pc.ProcessName.StartsWith(appName))
                    {
                        pc.Kill();                    
                    }
                }
                catch(Exception e)
                {
                    // A process that has exited meanwhile or may not be killed is skipped, and
                    // the others are still stopped.
                    log.Info("renneVio : ConflictingAppController : Exception while killing Application {0} {1}", appName, e.Message);
                }
            }
        }

        private void ShutdownService(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return;
            }

            try
            {
                foreach (ServiceController sc in scServices)
                {
                    // Service names must match exactly, including case.
                    if (sc.ServiceName == serviceName)
                    {
                        log.Info("renneVio : ConflictingAppController : ShuttingDown Service {0}", serviceName);
                        var svcControl          = new ServiceController(serviceName);
                        // Waits at most 2 seconds; a timeout throws and is logged like any other
                        // failure.
                        TimeSpan controlTimeout = TimeSpan.FromMilliseconds(2000);
                        svcControl.Stop();
                        svcControl.WaitForStatus(ServiceControllerStatus.Stopped, controlTimeout);                                     
                    }                    
                }
            }
            catch(Exception e)
            {
                // One failed stop stops the loop for this name but does not stop the other
                // entries.
                log.Info("renneVio : ConflictingAppController : Exception while ShuttingDown Service {0} {1}", serviceName, e.Message);
            }
        }
    }
}
