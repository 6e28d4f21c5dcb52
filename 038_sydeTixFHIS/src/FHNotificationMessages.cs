/*
 * Events that carry FHIS lookup, action, status and error information, all derived from one
 * abstract FHIS event over AbstractMobilityEngineEvent. Each event holds its payload in public
 * readonly fields, which are assigned once in its constructor and cannot change after
 * construction.
 */
using System;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.FHIS
{
    /// <summary>
    /// Adds no members; it only groups the FHIS events under one base type.
    /// </summary>
    public abstract class FHAbstractNotificationEvent :  AbstractMobilityEngineEvent
    {
    }

    public class FHLookupNotificationEvent : FHAbstractNotificationEvent
    {
        public readonly string NextUrl;
        public FHLookupNotificationEvent( string nextUrl )
        {
            NextUrl = nextUrl;
        }
    }

    /// <summary>
    /// The constructor takes the page content first and the base URL second, the reverse of the
    /// field order.
    /// </summary>
    public class FHAuthNotificationEvent : FHAbstractNotificationEvent
    {
        public readonly string PageContent;
        public readonly string BaseUrl;
        public FHAuthNotificationEvent(string pageContent, string baseUrl)
        {
            BaseUrl = baseUrl;
            PageContent = pageContent;
        }
    }

    /// <summary>
    /// Bundles an FHAction with the page content and a configuration string. These are the same
    /// kinds of values FHDbUtil.FindAction yields as its result and its config out parameter.
    /// Nothing here checks Action for null.
    /// </summary>
    public class FHPerformActionEvent : FHAbstractNotificationEvent
    {
        public readonly FHAction Action;
        //captive page content to be passed to ui layer
        public readonly string PageContent;
        //FHIS network config to be passed to UI layer for
        //checking status of the action
        public readonly string Config;
        public FHPerformActionEvent(FHAction action, string pageContent, string config)
        {
            this.Action = action;
            this.PageContent = pageContent;
            this.Config = config;
        }
    }
    public class FHAuthStatusNotificationEvent : FHAbstractNotificationEvent
    { 
        /// <summary>
        /// Unknown is listed first, so it is the value 0 and the default for a field of this type.
        /// </summary>
        public enum Status
        {
            Unknown,
            FindAction,
            PerformAction,
            Success,
            Failure,
            Wait,
            CheckAmIOn
        }
        // variable to check authentication status
        public readonly Status AuthenticationStatus;
        public readonly FHAuthStatusCode FHAuthStatusCode;
        // constructor
        public FHAuthStatusNotificationEvent(Status authenticationStatus, FHAuthStatusCode code)
        {
            AuthenticationStatus = authenticationStatus;
            FHAuthStatusCode = code;
        }
    }
    /// <summary>
    /// The base constructor sets the status and code before the page content is stored here.
    /// </summary>
    public class FHLookupStatusNotificationEvent : FHAuthStatusNotificationEvent
    {
        public readonly string PageContent;
        public FHLookupStatusNotificationEvent(Status authenticationStatus, FHAuthStatusCode code, string pageContent)
            :base(authenticationStatus, code)
        {
            PageContent = pageContent;
        }
    }
    /// <summary>
    /// Carries only a reason text. FHErrorNotificationEvent below also carries an FHAuthStatusCode.
    /// </summary>
    public class FHHttpErrorNotificationEvent : FHAbstractNotificationEvent
    {
        public readonly string FailureReason;
        public FHHttpErrorNotificationEvent(string reason)
        {
            FailureReason = reason;
        }
    }

    public class FHErrorNotificationEvent : FHAbstractNotificationEvent
    {
        public readonly FHAuthStatusCode FHAuthStatusCode;
        public readonly string FailureReason;
        public FHErrorNotificationEvent( FHAuthStatusCode fhStatusCode, string reason )
        {
            FHAuthStatusCode = fhStatusCode;
            FailureReason = reason;
        }
    }
}
