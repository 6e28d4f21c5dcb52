/*
 * Turns the network filter definitions held by the configuration manager into Filter objects.
 * DeserializeFromXml parses each string from GetAvailableNetworkFilters as XML. A null list gives
 * an empty result, and any exception is logged and rethrown, so one bad definition aborts the
 * whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sydeTix.ConfigMgr;
using sydeTix.Logger;
 
namespace sydeTix.MobilityServiceDataAccess
{
    public class FilterReader
    {
        IAppLog log_;
        public FilterReader()
        {
            log_ = new AppLog(String.Empty, true);
        }

        public FilterReader(IAppLog log)
        {
            log_ = log;
        }
        public List<Filter> CreateCommandList()
        {
            log_.TraceEnter();
            List<Filter> filters = new List<Filter>();
            try
            {
                List<String> infoList = ConfigManager.ConfigManagerInstance.GetAvailableNetworkFilters();
                if (infoList !=null)
                {
                    Filter currentFilter = null;
                    foreach (String filter in infoList)
                    {
                        currentFilter = DeserializeFromXml<Filter>(filter);
                        filters.Add(currentFilter);
                    }
                }
            }
            catch (Exception e)
            {
                log_.Error("Error in reading application's profile configuration file, " + e.Message);
                throw;
            }

            return filters;
        }

        /// <summary>
        /// Works for any type that XmlSerializer can handle, and creates its own logger because the
        /// method is static. A malformed document makes Deserialize throw an
        /// InvalidOperationException.
        /// </summary>
        public static T DeserializeFromXml<T>(string xml)
        {
            IAppLog log_ = new AppLog(String.Empty, true);
            log_.TraceEnter();
            T result;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StringReader(xml))
            {
                result = (T)ser.Deserialize(tr);
            }
            log_.TraceExit();
            return result;
        }
    }
}
