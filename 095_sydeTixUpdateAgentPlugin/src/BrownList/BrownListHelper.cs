/*
 * Builds the download URL for black or white list data and turns the server's JSON reply into
 * pending download manifests. One shared instance creates its client utility manager the first
 * time a URL is requested. The base URL comes from that manager, and the query string comes from a
 * stored list ID variable; without a stored ID, every known region is requested at version V0.
 * Each region in the JSON reply becomes one manifest, with its format chosen from the region's
 * content type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;

namespace sydeTix.UpdateAgent.Plugin.BrownList
{
    public class BrownListHelper
    {
        public const string SERVICE_NAME = "Brownlist";
        public const string JOB_ID = "{48AA1422-7741-4CD3-8649-309F94AA1EDA}";

        public enum EnumListType
        {
            BlackList,
            WhiteList
        }

        #region singleton

        /// <summary>
        /// Created when the type is first used, and the private constructor stops other code from
        /// creating another instance.
        /// </summary>
        private static BrownListHelper _singleton = new BrownListHelper();

        private BrownListHelper() {
            _log = new AppLog("`UA: ", true);
        }

        public static BrownListHelper Instance
        {
            get
            {
                return _singleton;
            }
        }

        #endregion

        IAppLog _log;

        /// <summary>
        /// Stays null until the first GetDownloadURL call creates it; the manifest and format
        /// methods don't use it.
        /// </summary>
        IClientUtilityMgr _clientUtilityMgr;


        /// <summary>
        /// The result is the base URL followed directly by the query string, with no separator
        /// added between them, or an empty string when the base URL is missing.
        /// </summary>
        public string GetDownloadURL(EnumListType type)
        {
            // Try to initialize ClientUtilityMgr if it is null
            if (_clientUtilityMgr == null)
                _clientUtilityMgr = new ClientUtilityMgr();

            string hqURL = (type == EnumListType.WhiteList)
                ? _clientUtilityMgr.GetWhiteListUrl()
                : _clientUtilityMgr.GetBlackListUrl();

            // Callers get an empty string rather than a partial URL, so they must treat an empty
            // result as failure.
            if (string.IsNullOrEmpty(hqURL))
            {
                _log.Error("{0} URL is empty", type);
                return string.Empty;
            }

            // A stored list ID, when present, is used as the whole query string in place of the
            // per-region list below.
            string requestUrlParams = GetRequestUrlParams(type);

            if (string.IsNullOrEmpty(requestUrlParams))
            {
                StringBuilder sb = new StringBuilder();

                string[] allRegions = Consts.BrownListRegions.AllRegions;

                // Without stored list IDs, every region is requested at version V0, e.g.
                // "regionid=A.V0&regionid=UNKNOWN.V0".
                for(int i =0; i < allRegions.Length; i++)
                {
                    string s = string.Format("{0}={1}.V0", "regionid", allRegions[i]);
                    sb.Append(s);
                    // The ampersand is left off only after the region named UNKNOWN, so the string
                    // ends without a trailing separator when that region is last in the array.
                    sb.Append(("UNKNOWN" == allRegions[i]) ? "" : "&");
                }

                requestUrlParams = sb.ToString();
            }

            string url = string.Format("{0}{1}", hqURL, requestUrlParams);
            return url;
        }

        /// <summary>
        /// Maps the list type to the name of its stored variable; any other type yields an empty
        /// string, which GetDownloadURL treats the same as a missing ID.
        /// </summary>
        private string GetRequestUrlParams(BrownListHelper.EnumListType type)
        {
            string paramString;
            if (type == BrownListHelper.EnumListType.WhiteList)
            {
                paramString = EPCmdProxy.Instance.ReadVariable("whitelistID");
            }
            else if (type == BrownListHelper.EnumListType.BlackList)
            {
                paramString = EPCmdProxy.Instance.ReadVariable("blacklistID");
            }
            else
            {
                paramString = string.Empty;
            }

            return paramString;
        }

        /// <summary>
        /// Appends one manifest per region to the caller's list and returns true. Any exception is
        /// logged together with the raw JSON and turns into false, and manifests appended before
        /// the failure stay in the list.
        /// </summary>
        public bool GetDownloadFileManifests(string type, string json, ref List<FileManifest> fileManifests)
        {
            bool success;
            try
            {
                // If the result is not a Regions object, regions is null and the loop below
                // throws, which the catch turns into false.
                Regions regions = new JsonSerializer(_log).Deserialize(typeof(Regions), json) as Regions;
                _log.Info("success parsing brownlist regions JSON");

                foreach (Region region in regions.RegionsList)
                {
                    BrownListFileManifest fm = new BrownListFileManifest();

                    fm.Type = type;
                    fm.RegionId = region.RegionId;
                    fm.Checksum = region.MD5Sum;
                    fm.Compressed = false;
                    fm.Direction = Direction.Download;
                    fm.Encrypted = false;
                    fm.Format = GetFormat(region);
                    fm.Status = ResourceStatus.Pending;
                    fm.Signed = false;
                    // A missing, non-numeric or out-of-range size makes int.Parse throw, which
                    // fails the whole call.
                    fm.Size = int.Parse(region.DownloadSize);
                    fm.URLs = new List<string>();
                    fm.URLs.Add(region.DownloadURL);

                    fileManifests.Add(fm);
                }
                success = true;
            }
            catch (Exception e)
            {
                _log.Error("Error populating file manifest to custom JOB info");
                _log.Error(e);
                _log.Verbose("Error adding file manifest using JSON: {0}", json);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Matching is case-insensitive, so "SQL/DB" gives SQLite and "sql/text" gives SQL; a null
        /// region or any other content type gives Other.
        /// </summary>
        private Format GetFormat(Region region)
        {
            if(region == null)
                return Format.Other;

            
            if(region.ContentType.Equals("sql/db", StringComparison.OrdinalIgnoreCase))
            {
                return Format.SQLite;
            }

            if (region.ContentType.Equals("sql/text", StringComparison.OrdinalIgnoreCase))
            {
                return Format.SQL;
            }

            return Format.Other;
        }
    }
}
