#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    using System.Xml.Serialization;

    /// <summary>
    /// The active profile's Notifications.xml: whether smart phone notifications are on and, per
    /// platform, the string resources of their text and title.
    /// </summary>
    [XmlRoot("Notifications", Namespace="", IsNullable=false)]
    public class Notifications {

        public NotificationsSmartPhone SmartPhone;
    }

    [XmlType(AnonymousType=true)]
    public class NotificationsSmartPhone {

        [XmlAttribute()]
        public SmartPhoneEnabled Enabled;

        [XmlArrayItem("Notification", IsNullable=false)]
        public NotificationType[] PlatformNotifications;
    }

    public enum SmartPhoneEnabled {
        Yes,
        No,
    }

    public class NotificationType {

        [XmlAttribute()]
        public string Name;

        public NotificationResource Resource;
    }

    public class NotificationResource {

        [XmlAttribute()]
        public string FileName;

        [XmlAttribute()]
        public string ID;

        [XmlAttribute()]
        public string TitleResourceID;
    }
}

#pragma warning restore 1591
