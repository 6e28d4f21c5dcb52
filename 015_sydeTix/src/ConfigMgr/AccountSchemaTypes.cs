#pragma warning disable 1591

namespace sydeTix.ConfigMgr
{
    using System.Xml.Serialization;

    // Value types of the account schema elements (Cache, Display, Token, Username, Password).

    [XmlType(AnonymousType=true)]
    public enum AllowEditCache {
        Yes,
        No,
    }

    [XmlType(AnonymousType=true)]
    public enum CacheType {
        Forever,
        Session,
        Interval,
    }

    [XmlType(AnonymousType=true)]
    public enum Show {
        Yes,
        No,
    }

    [XmlType(AnonymousType=true)]
    public enum AllowModify {
        Yes,
        No,
    }

    [XmlType(AnonymousType=true)]
    public enum EnableSave {
        Yes,
        No,
    }

    [XmlType(AnonymousType=true)]
    public enum TokenDataType {
        Alphanumeric,
        Numeric,
    }

    [XmlType(AnonymousType=true)]
    public enum TokenType {
        Static,
        SoftToken,
    }

    [XmlType(AnonymousType=true)]
    public enum PasswordType {
        Static,
        Dynamic,
    }

    [XmlType(AnonymousType=true)]
    public enum UsernameType {
        Static,
        Dynamic,
    }
}

#pragma warning restore 1591
