/*
 * Watches for newly launched instances of configured applications and issues a connect command
 * when one appears. Start loads the application list from an XML file in the active profile, then
 * blocks in a loop that caches running process ids per listed name and polls every two seconds. An
 * unseen id, or a running name with no cache entry, triggers a connect and a cache refresh. Names
 * with no running process leave the cache, so their next launch counts as new.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;

namespace sydeTix.talnoDor
{
    public class ApplicationMonitor
    {
        private const string APP_DB = "AutoConnectAppDB.xml";

        private AutoConnectAppDB _appDB= null;

        /// <summary>
        /// Maps an application name to the process ids already seen for it; written by
        /// RefreshAppCache and read or pruned by CheckNewInstances.
        /// </summary>
        private readonly Dictionary<string, List<int>> _allInstances = new Dictionary<string, List<int>>();

        private void RefreshAppCache()
        {
            if (_appDB != null && _appDB.ApplicationList != null)
            {
                foreach (AutoApplication app in _appDB.ApplicationList)
                {
                    if (String.IsNullOrEmpty(app.Name)) continue;
                    Process[] instances = Process.GetProcessesByName(app.Name);
                    if (instances.Length > 0)
                    {
                        List<int> pids = new List<int>();
                        foreach (Process instance in instances)
                        {
                            // The list is taken out and re-added on every instance so Add never
                            // meets an existing key. With instances 10 and 20 and no entry, the
                            // first pass stores [10] and the second reuses that list to store [10,
                            // 20].
                            if (_allInstances.ContainsKey(app.Name))
                            {
                                pids = _allInstances[app.Name];
                                _allInstances.Remove(app.Name);
                            }
                            if (!pids.Contains(instance.Id))
                                pids.Add(instance.Id);

                            _allInstances.Add(app.Name, pids);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Never returns, so Start blocks its calling thread for as long as the process runs.
        /// </summary>
        private void StartMonitor()
        {
            RefreshAppCache();
            while (true)
            {
                Thread.Sleep(2000);
                CheckNewInstances();
            }
        }
        
        private void CheckNewInstances()
        {
            if (_appDB.ApplicationList == null) return;
            foreach (AutoApplication app in _appDB.ApplicationList)
            {
                if (String.IsNullOrEmpty(app.Name)) continue;
                Process[] instances = Process.GetProcessesByName(app.Name);
                if (instances.Length > 0)
                {
                    List<int> pids = new List<int>();
                    if(_allInstances.ContainsKey(app.Name))
                    {
                        pids = _allInstances[app.Name];
                        foreach (Process instance in instances)
                        {
                            if(!pids.Contains(instance.Id))
                            {
                                TriggerAutoConnect(app.ConnectType);
                                RefreshAppCache();
                                // Returning after the refresh allows at most one connect per poll;
                                // new instances of other listed applications are absorbed into the
                                // cache without a trigger of their own.
                                return;
                            }
                        }
                    }
                    else
                    {
                        TriggerAutoConnect(app.ConnectType);
                        RefreshAppCache();
                        return;
                    }
                }
                else
                {
                    // Dropping the entry makes the next launch of this name take the else branch
                    // above and trigger a connect.
                    if(_allInstances.ContainsKey(app.Name))
                        _allInstances.Remove(app.Name);
                }
            }
        }

        private void TriggerAutoConnect(string connectType)
        {
            // Any exception is swallowed, so a failed connect never stops the polling loop.
            try
            {
                if (String.IsNullOrEmpty(connectType)) return;
                string res = string.Empty;

                // Matches "vpn" in any letter case; any other non-empty type only runs the forced
                // connection manager command.
                if (connectType.ToLower().Equals("vpn"))
                {
                    string connectCmd = String.Format(" {0} force", "sydeTix.ConnManager.Connect"); // force always in auto mode
                    EPCmdProxy.Instance.ExecuteEPCmdWithoutLog(connectCmd, out res);

                    EPCmdProxy.Instance.ExecuteEPCmdWithoutLog("sydeTix.VPNAssistant.Connect", out res);
                }
                else
                {
                    string connectCmd = String.Format(" {0} force", "sydeTix.ConnManager.Connect"); // force always in auto mode
                    EPCmdProxy.Instance.ExecuteEPCmdWithoutLog(connectCmd, out res);
                }
            }
            catch(Exception)
            { }
        }

        public void Start()
        {
            if (InitializeApplicationList())
            {
                StartMonitor();
            }
        }

        private void UnInitialize()
        { }

        /// <summary>
        /// Returns false when the file is absent or deserializes to null; in either case Start
        /// returns without monitoring.
        /// </summary>
        private bool InitializeApplicationList()
        {
            bool ret = false;
            string appPath = Path.Combine(ActivePath.GetActiveProfilePath(), APP_DB);
            if(File.Exists(appPath))
            {
                _appDB = DeserializeFromXml<AutoConnectAppDB>(appPath);
                ret = (_appDB !=null);
            }
            return ret;
        }
        /// <summary>
        /// Reads the file through SecuredXML with no unsecure option and deserializes it with
        /// XmlSerializer; read and parse errors are not caught here.
        /// </summary>
        private T DeserializeFromXml<T>(string path)
        {
            var x = new XmlSerializer(typeof(T));
            T result;
            using (TextReader reader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
            {
                result = (T)x.Deserialize(reader);
            }
            return result;
        }
    }
}
