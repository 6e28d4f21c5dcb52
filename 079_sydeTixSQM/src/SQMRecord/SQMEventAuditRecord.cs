/*
 * Builds an event-audit record as one XML-style string. The base class formats first, and on
 * success its output is replaced by an eventAudit element built from a client ID keyed to a cached
 * timestamp, seven named fields and vendor attributes.
 */
using System;// imported from: mscorlib 
using System.Collections.Generic;// imported from: mscorlib 
using System.Text;// imported from: mscorlib 

namespace sydeTix.SQM.SQMRecord {
	public class SQMEventAuditRecord : AbstractSQMRecord {
		public SQMEventAuditRecord(string className, string rootElement, string subClass){
			base.ClassName = className;
			base.RootElement = rootElement;
			base.SubClass = subClass;
		}

		public override SQM_ERR_CODE FormatRecord(ref string formattedData){
			SQM_ERR_CODE result = base.FormatRecord(ref formattedData);
			// A base failure code is returned unchanged, leaving formattedData as the base set it.
			if (result != SQM_ERR_CODE.ERR_SUCCESS) {
				return result;
			}

			string timeStamp = new SQMTimeStamp().GetCachedTimeStamp();

			// This overwrites the base output rather than appending to it, and joins the nine
			// pieces with single spaces.
			formattedData = string.Format(
				"<eventAudit>{0} {1} {2} {3} {4} {5} {6} {7} {8}</eventAudit>",
				base.GetClientIDXMLString(timeStamp),
				base.GetXMLString("companyId", false),
				base.GetXMLString("profileId", false),
				base.GetXMLString("occurrenceTime", false),
				base.GetXMLString("auditGroup", false),
				base.GetXMLString("status", false),
				base.GetXMLString("description", false),
				base.GetXMLString("auditItem", false),
				base.GetVendorAttributeXMLString());
			return result;
		}
	}
}
