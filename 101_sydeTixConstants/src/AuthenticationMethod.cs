/*
 * Lists authentication methods for data-contract serialization; each wire string equals its member
 * name, and Any, being 0, is what an unset field of this type holds.
 */
using System;
using System.Runtime.Serialization;


namespace sydeTix.Constants
{
    [DataContract(Namespace="http://sydeTix.MobilityService")]
    public enum AuthenticationMethod
    {
        [EnumMember(Value="Any")] 
        Any = 0, 

        [EnumMember(Value="GIS")] 
        GIS = 1, 

        [EnumMember(Value="BrowserLogin")] 
        BrowserLogin = 2,
        
        [EnumMember(Value="GC")] 
        GC = 3, 

        [EnumMember(Value="CG")] 
        CG = 4, 

        [EnumMember(Value="FH")] 
        FH = 5 
    }
       
}
