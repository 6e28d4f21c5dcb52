/*
 * Lists progress and outcome states for data-contract serialization, numbered contiguously from 0
 * to 17 with wire strings equal to member names; Undefined, at 0, is the default.
 */
using System.Runtime.Serialization;


namespace sydeTix.Constants
{
	[DataContract(Namespace="http://sydeTix.MobilityService")]
    public enum EnumACAProgress
    {
		[EnumMember(Value="Undefined")]					
		Undefined = 0,                               
		
		[EnumMember(Value="AcaMigrated")]				
		AcaMigrated = 1,                        
	
		[EnumMember(Value="EmailRequired")]				
		EmailRequired = 2,                         
	
		[EnumMember(Value="EmailSent")]					
		EmailSent = 3,                             
	
		[EnumMember(Value="ACADeactivated")]			
		ACADeactivated = 4,                        
	
		[EnumMember(Value="FavouriteProfileNotFound")]	
		FavouriteProfileNotFound = 5,             
		
		[EnumMember(Value="InvalidEmail_CompanyNotFound")]				
		InvalidEmail_CompanyNotFound = 6,         
		
		[EnumMember(Value="ServiceNotEnabled")]			
		ServiceNotEnabled = 7,                    
		
		[EnumMember(Value="ServerError")]				
		ServerError = 8,                          
		
		[EnumMember(Value="ActivateByCode")]			
		ActivateByCode = 9,                       

		[EnumMember(Value="ActivateByToken")]			
		ActivateByToken = 10,                   
	
		/// <summary>
		/// These Deactivate_ values are 11 and 12, while EnumActivationState numbers its similarly
		/// named states 3 and 4, so a plain numeric cast between the two enums does not carry the
		/// meaning across.
		/// </summary>
		[EnumMember(Value="Deactivate_UserSuspended")]	
		Deactivate_UserSuspended = 11,             
	
		[EnumMember(Value="Deactivate_DeviceUnregistered")]				
		Deactivate_DeviceUnregistered = 12,        
		
		[EnumMember(Value="ProfileReloaded")]		
		ProfileReloaded = 13,                      
		
		[EnumMember(Value="Failure_General")]		
		Failure_General = 14,                     
		
		[EnumMember(Value="Failure_ActivationDataInvalid")]				
		Failure_ActivationDataInvalid = 15,       
		
		[EnumMember(Value="Error")]					
		Error = 16,                                
		
		/// <summary>
		/// This is the highest value, 17; every member has an explicit number, so inserting a
		/// member elsewhere in the list does not renumber the ones after it.
		/// </summary>
		[EnumMember(Value="SWUpdateDuringActivation")]	
		SWUpdateDuringActivation = 17,            
   }
}
