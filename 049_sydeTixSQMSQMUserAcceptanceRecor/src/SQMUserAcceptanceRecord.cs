/*
 * Builds a userAcceptance XML record once the base formatting succeeds, joining a client-id
 * element tied to a cached timestamp, four field elements and the vendor attributes into one
 * space-separated string.
 */
using System;

using sydeTix.SQM.SQMRecord;

namespace sydeTix.SQM.SQMUserAcceptanceRecord
{
	public class SQMUserAcceptanceRecord : AbstractSQMRecord
	{
		public SQMUserAcceptanceRecord(String className, String rootElement, String subClass)
		{
			ClassName = className;
			RootElement = rootElement;
			SubClass = subClass;
		}

		public override SQM_ERR_CODE FormatRecord(ref String formattedData)
		{
			// A base failure code is returned at once, before any element is built.
			SQM_ERR_CODE errCode = base.FormatRecord(ref formattedData);
			if(errCode != SQM_ERR_CODE.ERR_SUCCESS)
				return errCode;

			SQMTimeStamp t = new SQMTimeStamp();
			String timeStamp = t.GetCachedTimeStamp();

			String clientId = GetClientIDXMLString(timeStamp); 
			String sessionId	= GetXMLString("sessionId", false);
			String accepted		= GetXMLString("accepted", false);
			String date			= GetXMLString("date", false);
			String matter		= GetXMLString("matter", false);
			String data = String.Format(
				"<userAcceptance>{0} {1} {2} {3} {4} {5}</userAcceptance>",
				clientId, 
				sessionId, 
				accepted, 
				date, 
				matter,
				GetVendorAttributeXMLString()
				);

			// The output is overwritten, not appended to, so it replaces any value the base call
			// left there.
			formattedData = data;

			// This is always ERR_SUCCESS here, since failures returned earlier.
			return errCode;
		}
	}
}
