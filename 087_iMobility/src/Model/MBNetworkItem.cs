using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
  //
  // Encapsulation of the Network Information
  //
  public class MBNetworkItem : BaseModel
  {
    //
    // Network Number field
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
    // Roaming Status field
    //
    public EnumMBNetworkRoamingType RoamingStatus
    {
      get
      {
        return _fields.RoamingStatus;
      }
      set
      {
        SetValue(ref _fields.RoamingStatus, value, "RoamingStatus");
      }
    }

    //
    // Cloning related
    //
    public override object Clone()
    {
      // A clone is a new instance filled through CopyFrom, so it holds no reference to the
      // source's struct.
      MBNetworkItem c = new MBNetworkItem();
      c.CopyFrom(this);
      return c;
    }
    public void CopyFrom(MBNetworkItem other)
    {
      // The struct assignment copies both fields together, so CopyFrom stays correct when a field
      // is added to SimpleFields.
      _fields = other._fields;
      base.CopyFrom(other);
    }

    //
    // Simple member variables wrapped in a struct to faciliate cloning
    //
    struct SimpleFields
    {
      public string NetworkNumber;
      public EnumMBNetworkRoamingType RoamingStatus;
    }
    /// <summary>
    /// Both fields start at their defaults, a null network number and the zero value of the roaming
    /// enum.
    /// </summary>
    private SimpleFields _fields = new SimpleFields();
  }
}    
