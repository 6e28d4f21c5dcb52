/*
 * Extends the Enabled switch of EnableableFeature with a list of token provider names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class TokenAuthentication : EnableableFeature
    {
        #region Schema Elements

        /// <summary>
        /// Because XmlElement is on a list, repeated TokenProviderName elements sit directly under
        /// the parent with no wrapper. Each element's text becomes one list entry.
        /// </summary>
        [XmlElement("TokenProviderName")] 
        public List<string> TokenProviderName { get { return this._tokenProviderNameList; } set { this._tokenProviderNameList = value; } }

        #endregion
        
        #region private members
        private List<String> _tokenProviderNameList = new List<string>();
        #endregion
    }
}
