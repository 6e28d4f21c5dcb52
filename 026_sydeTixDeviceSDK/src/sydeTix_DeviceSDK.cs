/*
 * Declares the callback signatures that SDK event subscribers must match, each taking a single
 * argument object whose class comes from sydeTix.ClientDefinitions and returning nothing.
 */
#region Using Directives

using System;
using System.ServiceModel;

using sydeTix.ClientDefinitions;

#endregion

namespace sydeTix.DeviceSDK
{
	#region Delegate Declarations

	public delegate void NetworkStatisticsEventsDelegate(CNetworkStatisticsEventArg eventArg);
	public delegate void DeviceEventsDelegate(CDeviceEventArg eventArg);
	public delegate void MBSSCallbackEventsDelegate(CMBSSCallbackEventArg eventArg);
	public delegate void MBSSProfileCallBackEventDelegate(CMBSSProfileCallBackArg eventArg);
	public delegate void SIMEventsDelegate(CSIMEventArg eventArg);
	public delegate void MBRadioEventsDelegate(CMBRadioEventArg eventArg);
	/// <summary>
	/// Like the others, this returns void, so a handler cannot pass a result back to whoever raises
	/// the event.
	/// </summary>
	public delegate void SMSNotificationsDelegate(CSMSEventArg eventArg);

	#endregion
}
