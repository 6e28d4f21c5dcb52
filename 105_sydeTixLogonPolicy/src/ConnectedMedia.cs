/*
 * Answers which network media is connected by querying the command proxy for its mediaType
 * variable. It either returns that value or compares it with a given name. Errors are logged and
 * turned into false or the current value rather than thrown.
 */
using System;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;

namespace sydeTix.LogonPolicy
{
    #region Connected Media
    internal class ConnectedMedia : IConnectedMedia
    {
        #region Create/Destory

        public ConnectedMedia(IAppLog log)
        {
            _log = log;
        }

        #endregion

        #region IConnectedMedia

        /// <summary>
        /// Returns true only when the proxy command returns 0 and the trimmed media name equals the
        /// reported type, ignoring case. A null media throws inside the try and yields false.
        /// </summary>
        public bool IsMediaConnected(string media)
        {
            try
            {
                string mediaType; 

                if (EPCmdProxy.Instance.ExecuteEPCmd("var /get mediaType", out mediaType) != 0)
                {
                    _log.Info("ExecuteEPCmd returned {0} for command mediaType", mediaType);
                    return false;
                }

                media = media.Trim();

                if (media.Equals(mediaType, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }

            return false;
        }

        public string GetConnectedMedia()
        {
            string mediaType = "";
            try
            {
                if (EPCmdProxy.Instance.ExecuteEPCmd("var /get mediaType", out mediaType) != 0)
                {
                    _log.Info("ExecuteEPCmd returned {0} for command mediaType", mediaType);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            // A nonzero command result is only logged, so the caller gets whatever the proxy put
            // in mediaType. The value starts as an empty string.
            return mediaType;
        }

        #endregion //IConnectedMedia

        #region members
        private IAppLog _log;
        #endregion
    }
    #endregion
}
