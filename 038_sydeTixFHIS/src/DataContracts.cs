/*
 * Object model for the FHIS configuration JSON. A document holds footprints, each pairing a regex
 * with an action id, and actions keyed by id. An action may carry a Response that picks a
 * follow-up action id, success or failure, by whether its regex matches the page. ActionPayload is
 * a plain internal holder outside the JSON model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace sydeTix.FHIS
{
    #region fhisconfig.json object model

    /// <summary>
    /// Each DataMember Name gives the exact JSON key for its property. For a DataContract type,
    /// members without DataMember are not serialized.
    /// </summary>
    [DataContract]
    public class FHData
    {
        [DataMember(Name = "footprints")]
        public Footprint[] Footprints { get; set; }

        [DataMember(Name = "actions")]
        public FHAction[] Actions { get; set; }
    }

    /// <summary>
    /// FHDbUtil.FindAction runs Regex against the page with RegexOptions.Singleline. On a match,
    /// Actionid is compared with each FHAction.Id in the same document.
    /// </summary>
    [DataContract]
    public class Footprint
    {
        [DataMember(Name = "regex")]
        public string Regex { get; set; }

        [DataMember(Name = "actionid")]
        public string Actionid { get; set; }
    }

    [DataContract]
    public class FHAction
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "actionType")]
        public string ActionType { get; set; }

        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "response")]
        public Response Response { get; set; }
    }

    /// <summary>
    /// FHDbUtil.FindResponseAction uses Success or Failure as an action id, depending on whether
    /// Regex matches the page.
    /// </summary>
    [DataContract]
    public class Response
    {
        [DataMember(Name = "regex")]
        public string Regex { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "success")]
        public string Success { get; set; }

        [DataMember(Name = "failure")]
        public string Failure { get; set; }
    }
    #endregion

    /// <summary>
    /// Has no contract attributes, so it is not part of the JSON document above.
    /// </summary>
    internal class ActionPayload
    {
        public string ActionUrl { get; set; }
        public Dictionary<string, string> ActionUrlParams { get; set; }
        public string ActionMethod { get; set; }
        public string ActionId { get; set; }
        public string BaseUrl { get; set; }
    }
}
