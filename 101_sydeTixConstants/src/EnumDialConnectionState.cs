/*
 * Dial connection states whose wire strings drop the CONN_STATE_ prefix, e.g. CONN_STATE_CONNECTED
 * is written as "Connected"; CONN_STATE_CONNECTING, at 0, is the default.
 */
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
    public enum EnumDialConnectionState
    {
        [EnumMember(Value="Connecting")]				CONN_STATE_CONNECTING = 0,        
		[EnumMember(Value="Connected")]					CONN_STATE_CONNECTED = 1,        
		[EnumMember(Value="Disconnecting")]				CONN_STATE_DISCONNECTING = 2,        
		[EnumMember(Value="Disconnected")]				CONN_STATE_DISCONNECTED = 3,  
	}
	
  }
