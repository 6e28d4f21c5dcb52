/*
 * Holds the settings of one mobile broadband connection profile: device and network identifiers,
 * APN and dial settings, authentication and credentials, plus three IPAddressInfo objects for the
 * IP address and two DNS addresses. Each simple property keeps its value in one private
 * SimpleFields struct and writes it through the base SetValue helper, passing the field by
 * reference with the property name. The three address objects sit outside the struct, so validity,
 * validation mode and copying are each forwarded to them explicitly. Clone builds a fresh instance
 * and fills it through CopyFrom.
 */
using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
  //
  // Encapsulation of the network information
  //
  public class MBNetworkInfo : BaseModel
  {
    //
    // CDMA field
    //
    public bool IsCDMA
    {
      get
      {
        return _fields.IsCDMA;
      }
      set
      {
        SetValue(ref _fields.IsCDMA, value, "IsCDMA");
      }
    }

    //
    // Network Type field
    //
    public string NetworkType
    {
      get
      {
        return _fields.NetworkType;
      }
      set
      {
        SetValue(ref _fields.NetworkType, value, "NetworkType");
      }
    }

    //
    // QOS level field
    //
    public byte QOSLevel
    {
      get
      {
        return _fields.QOSLevel;
      }
      set
      {
        // The backing field is a byte, so only levels 0 to 255 can be stored.
        SetValue(ref _fields.QOSLevel, value, "QOSLevel");
      }
    }

    //
    // Domain field
    //
    public string Domain
    {
      get
      {
        return _fields.Domain;
      }
      set
      {
        SetValue(ref _fields.Domain, value, "Domain");
      }
    }

    //
    // Fallback Connection field
    //
    public string Fallback
    {
      get
      {
        return _fields.Fallback;
      }
      set
      {
        SetValue(ref _fields.Fallback, value, "Fallback");
      }
    }

    //
    // IMEI field
    //
    public string IMEI
    {
      get
      {
        return _fields.IMEI;
      }
      set
      {
        SetValue(ref _fields.IMEI, value, "IMEI");
      }
    }

    //
    // HNI field
    //
    public string HNI
    {
      get
      {
        return _fields.HNI;
      }
      set
      {
        SetValue(ref _fields.HNI, value, "HNI");
      }
    }

    //
    // DirectoryAccountName field
    //
    public string DirectoryAccountName
    {
      get
      {
        return _fields.DirectoryAccountName;
      }
      set
      {
        SetValue(ref _fields.DirectoryAccountName, value, "DirectoryAccountName");
      }
    }

    //
    // Device name and serial number fields
    //
    public string DeviceName
    {
      get
      {
        return _fields.DeviceName;
      }
      set
      {
        SetValue(ref _fields.DeviceName, value, "DeviceName");
      }
    }
    public string DeviceSerialNumber
    {
      get
      {
        return _fields.DeviceSerialNumber;
      }
      set
      {
        SetValue(ref _fields.DeviceSerialNumber, value, "DeviceSerialNumber");
      }
    }

    //
    // Mobile Network Number field
    //
    public string NetworkNumber
    {
      get
      {
        return _fields.NetworkNumber;
      }
      set
      {
        SetValue(ref _fields.NetworkNumber, value, "NetworkNumber");
      }
    }

    //
    // Access Point Name field
    //
    public string AccessPointName
    {
      get
      {
        return _fields.AccessPointName;
      }
      set
      {
        SetValue(ref _fields.AccessPointName, value, "AccessPointName");
      }
    }

    //
    // Enable APN field
    //
    public bool EnableAPN
    {
      get
      {
        return _fields.EnableAPN; 
      }
      set
      {
        SetValue(ref _fields.EnableAPN, value, "EnableAPN");
      }
    }

    //
    // Dial String field
    //
    public string DialString
    {
      get
      {
        return _fields.DialString;
      }
      set
      {
        SetValue(ref _fields.DialString, value, "DialString");
      }
    }

    //
    // IPAddress field
    //
    public IPAddressInfo IpAddress
    {
      // Unlike the struct-backed properties, this auto-property does not go through SetValue, so
      // replacing the object passes no property name; the same holds for both DNS addresses.
      get; set;
    }

    //
    // DNSAddress Field
    //
    public IPAddressInfo DNSAddress1
    {
      get; set;
    }
    public IPAddressInfo DNSAddress2
    {
      get; set;
    }

    //
    // Authentication Type field
    //
    public EnumMBAuthType AuthenticationType
    {
      get
      {
        return _fields.AuthenticationType;
      }
      set
      {
        SetValue(ref _fields.AuthenticationType, value, "AuthenticationType");
      }
    }

    //
    // PDP Type field
    //
    public EnumMBPDPType PDPTypeSetting
    {
      get
      {
        return _fields.PDPTypeSetting;
      }
      set
      {
        SetValue(ref _fields.PDPTypeSetting, value, "PDPTypeSetting");
      }
    }

    //
    // UseSydeTixCredentials field
    //
    public bool UseSydeTixCredentials
    {
      get
      {
        return _fields.UseSydeTixCredentials;
      }
      set
      {
        // Raising "UseCarrierCredentials" along with "UseSydeTixCredentials" keeps bindings to the
        // derived property current, since that property has no field of its own and never raises a
        // change itself.
        SetValue(ref _fields.UseSydeTixCredentials, value, "UseSydeTixCredentials", "UseCarrierCredentials");
      }
    }
    public bool UseCarrierCredentials
    {
      get
      {
        // Derived from UseSydeTixCredentials, so the two are always opposites; setting either one
        // stores a single flag.
        return (!UseSydeTixCredentials);
      }
      set
      {
        // Routes through the UseSydeTixCredentials setter, so both property names reach SetValue;
        // for example, setting this to true stores false in the single flag.
        UseSydeTixCredentials = !value;
      }
    }

    //
    // Username field
    //
    public string UserName
    {
      get
      {
        return _fields.UserName;
      }
      set
      {
        SetValue(ref _fields.UserName, value, "UserName");
      }
    }

    //
    // Password field
    //
    public string Password
    {
      get
      {
        return _fields.Password;
      }
      set
      {
        SetValue(ref _fields.Password, value, "Password");
      }
    }

    //
    // IsValidForm related
    //
    public override bool IsValidForm
    {
      get
      {
        // The && chain stops at the first false term, so if the base check fails the address
        // objects are not consulted; all three address objects must be non-null, since each is
        // dereferenced once the base check passes.
        return (base.IsValidForm         &&
                IpAddress.IsValidForm    && 
                DNSAddress1.IsValidForm  && 
                DNSAddress2.IsValidForm);
      }
    }

    public override EnumPropertyValidationMode ValidationMode
    {
      get
      {
        return base.ValidationMode;
      }
      set
      {
        // The base mode is set first, then the chained assignment on the next line gives all three
        // address objects the same value, so IsValidForm judges this object and its addresses
        // under one mode.
        base.ValidationMode = value;
        IpAddress.ValidationMode = DNSAddress1.ValidationMode = DNSAddress2.ValidationMode = value;
      }
    }

    //
    // Clone related
    //
    public override object Clone()
    {
      // The copy is filled through CopyFrom rather than a member-wise clone, so the new instance
      // uses its own address objects instead of sharing the originals.
      MBNetworkInfo c = new MBNetworkInfo();
      c.CopyFrom(this);
      return c;
    }
    public void CopyFrom(MBNetworkInfo other)
    {
      // Assigning the struct copies all nineteen simple values at once without calling any
      // property setter; string references are shared, but strings are immutable.
      _fields = other._fields;
      // Copies into the address object this instance already holds instead of replacing it, so
      // that object must already exist on the target.
      this.IpAddress.CopyFrom(other.IpAddress);
      this.DNSAddress1.CopyFrom(other.DNSAddress1);
      this.DNSAddress2.CopyFrom(other.DNSAddress2);
      // Runs after the struct and address objects have been copied.
      base.CopyFrom(other);
    }

    //
    // Member variables related - simple fields wrapped in a struct to facilitate cloning
    //
    struct SimpleFields
    {
      /// <summary>
      /// Each public property except the three address objects and UseCarrierCredentials has its
      /// storage here, so a single struct assignment copies them all.
      /// </summary>
      public bool IsCDMA;
      public string NetworkType;
      public byte QOSLevel;
      public string Domain;
      public string Fallback;
      public string IMEI;
      public string HNI;
      public string DirectoryAccountName;
      public string DeviceName;
      public string DeviceSerialNumber;
      public string NetworkNumber;
      public string AccessPointName;
      public bool EnableAPN;
      public string DialString;
      public EnumMBAuthType AuthenticationType;
      public EnumMBPDPType PDPTypeSetting;
      public bool UseSydeTixCredentials;
      public string UserName;
      public string Password;
    }
    /// <summary>
    /// Left uninitialised, so a new instance starts with every string null, each bool false,
    /// QOSLevel 0 and both enums at 0; UseCarrierCredentials therefore reads true until
    /// UseSydeTixCredentials is set.
    /// </summary>
    private SimpleFields _fields;
  }
}
