/*
 * Describes the network currently being acted on: its connection state, the action in progress,
 * whether cancel is allowed, an optional message and input-request type. It also carries a nested
 * bundle of notifications such as a failure reason, an external authentication status or a
 * captcha. ToString builds a compact log line that shows the notifications only when one of them
 * is set. Clone copies the nested objects, so a copy's notifications can change without touching
 * the original.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.BasicStructs
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class HotNetwork : AbstractActiveNetwork, ICloneable
    {
        [Serializable]
        [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public class Notifications : ICloneable
        {
            public Notifications () { }

            public Notifications (ConnectionFailure? connectionFailure, int sqmErrorCode)
            {
                // A nonzero SqmErrorCode is expected only alongside a failure; null with 0 is the
                // normal no-failure case.
                Logic.Assert (sqmErrorCode == 0 || connectionFailure.HasValue, "sqmErrorCode '{0}' should be zero if connectionFailure is null", sqmErrorCode);
                ConnectionFailure = connectionFailure;
                SqmErrorCode = sqmErrorCode;
            }

            [IgnoreDataMember]
            public bool IsAvailable
            {
                get
                {
                    // SqmErrorCode is not checked because it only accompanies a ConnectionFailure,
                    // so a bundle holding only an error code counts as empty.
                    return ConnectionFailure != null || ExternalAuthenticationStatus != null || NewAuthenticationMethodRequest || CaptchaInfo != null;
                }
            }

            [DataMember]
            public ConnectionFailure? ConnectionFailure { get; set; }

            [DataMember]
            public int SqmErrorCode { get; set; }

            [DataMember]
            public ExternalAuthenticationStatus? ExternalAuthenticationStatus { get; set; }

            [DataMember]
            public bool NewAuthenticationMethodRequest { get; set; }

            [DataMember]
            public CaptchaInfo CaptchaInfo { get; set; }

            public override string ToString ()
            {
                StringBuilder  builder = new StringBuilder (" `Notifications=[");

                // The builder already holds the prefix, so a length beyond it means an item was
                // written and a separator is needed. Example: "
                // `Notifications=[AuthenticationFailure(SqmErrorCode=5), Open]".
                Action <StringBuilder> delimit = isdst =>
                {
                    if (isdst.Length > " `Notifications=[".Length)
                        isdst.Append(", ");
                };

                if (ConnectionFailure != null)
                {
                    delimit (builder);
                    builder.Append (ConnectionFailure.Value);

                    if (SqmErrorCode != 0)
                        builder.AppendFormat ("(SqmErrorCode={0})", SqmErrorCode);
                }

                if (ExternalAuthenticationStatus != null)
                {
                    delimit (builder);
                    builder.Append (ExternalAuthenticationStatus.Value);
                }

                if (NewAuthenticationMethodRequest)
                {
                    delimit(builder);
                    builder.Append("NewAuthenticationMethodRequest");
                }

                // Read once into a local so the null test and the append see the same value.
                CaptchaInfo captchaInfo = CaptchaInfo;
                if (captchaInfo != null)
                {
                    delimit(builder);
                    builder.Append(captchaInfo);
                }

                builder.Append ("]");
                return builder.ToString ();
            }

            public object Clone ()
            {
                Notifications clone = (Notifications)MemberwiseClone ();
                // MemberwiseClone would share the CaptchaInfo object, so it is cloned separately;
                // the other members are plain or nullable values and are copied by the memberwise
                // copy.
                clone.CaptchaInfo = CaptchaInfo == null ? null : (CaptchaInfo)CaptchaInfo.Clone ();
                return clone;
            }
        }

        [Serializable]
        [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public class CaptchaInfo : ICloneable
        {
            [DataMember]
            public string CaptchaUrl { get; set; }

            [DataMember]
            public ExternalAuthenticationStatus? Status { get; set; }

            public override string ToString ()
            {
                return string.Format("CaptchaInfo({0},{1})", Status != null ? Status.Value.ToString() : "null", CaptchaUrl);
            }

            public object Clone ()
            {
                // A shallow copy is enough because the members are a string and a nullable enum,
                // and neither can be changed in place.
                return MemberwiseClone ();
            }
        }

        [DataMember]
        public Notifications HotNotifications { get; set; }


        [DataMember]
        public HotAction HotAction { get; set; }

        [DataMember]
        public ConnectionState ConnectionState { get; set; }

        [DataMember]
        public bool AllowCancel { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public EnumWlanInputRequestType WlanInputRequestType { get; set; }


        public override string ToString ()
        {
            return ToString (NetworkName);
        }

        public string ToString (string formattedNetworkInfo)
        {
            StringBuilder builder = new StringBuilder (" `Hot={");


            builder.Append(formattedNetworkInfo);
            // Example: with formattedNetworkInfo "Home" this yields " `Hot={Home(Connected)
            // Action=Connecting AllowCancel=False" before the optional message and notifications
            // are added and the brace is closed.
            builder.AppendFormat ("({0}) Action={1} AllowCancel={2}", ConnectionState, HotAction, AllowCancel);

            if (!string.IsNullOrEmpty (Message))
            {
                builder.AppendFormat (" Message='{0}'", Message);
            }

            Notifications notifications = HotNotifications;
            if (notifications != null)
            {
                if (notifications.IsAvailable)
                {
                    builder.Append (notifications);
                }
            }

            builder.Append ("}");

            return builder.ToString ();
        }

        public object Clone ()
        {
            HotNetwork clone = (HotNetwork)MemberwiseClone ();
            // Only the notifications are copied deeply; the copy and the original still share the
            // UniqueNetworkId, whose fields are all readonly.
            clone.HotNotifications = HotNotifications == null ? null : (Notifications)HotNotifications.Clone ();
            return clone;
        }
    }
}
