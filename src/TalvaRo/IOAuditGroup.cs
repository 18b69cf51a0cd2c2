/*
 * Presents a group of audit entries as one IOAuditDataPoint: the explicit interface members report
 * a fixed IOID, a null NValue and FirstTStamp as the timestamp. The description is not a field; it
 * lives in a Desc element inside the XValue XML fragment. The get_Description and set_Description
 * pair parses that fragment and reports failures through the supplied IRaiseMsg, which may be
 * null.
 */
using System;
using System.Xml;
using CodeArchitects.VB6Library;
using System.Data.SqlClient;
using C7mMsgs;
using TalvaRo;
using ZaltaDex;

namespace TalvaRo
{
    [VB6Object("TalvaRo.IOAuditGroup")]
    public class IOAuditGroup : IOAuditDataPoint
    {
		private string mSiteID = "";
		private string mAuditGroupGUID = "";
		private DateTime mFirstTStamp;
		private DateTime mLastTStamp;
		private string mXValue = "";
	
		public string SiteID
		{
			get { return mSiteID; }
			set { mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value)); }
		}
		public string AuditGroupGUID
		{
			get { return mAuditGroupGUID; }
			set { mAuditGroupGUID = value; }
		}
		public DateTime FirstTStamp
		{
			get { return mFirstTStamp; }
			set { mFirstTStamp = value; }
		}
		public DateTime LastTStamp
		{
			get { return mLastTStamp; }
			set { mLastTStamp = value; }
		}
		public string XValue
		{
			get { return mXValue; }
			set { mXValue = value; }
		}
	
		public string get_Description(IRaiseMsg irm)
		{
			var retval = "";
			string strDesc = "";
			XmlNode oXmlNode;
			
			try 
			{
				// With an empty XValue there is nothing to parse, so the description is an empty
				// string.
				if (VB6Helpers.Len(mXValue) == 0) return retval;
				// The //Desc path matches the first Desc element at any depth; if there is none,
				// the result stays empty.
				oXmlNode = UtilityXMLDOMFunctions.ParseXmlFragment(irm, mXValue).SelectSingleNode("//Desc");
				if ((oXmlNode != null)) strDesc = oXmlNode.InnerText;
				retval = strDesc;
			}
			catch (Exception exc) 
			{
				VB6Helpers.SetError(exc);
				if (irm != null) irm.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0344: Cannot parse IOAudit XValue (AuditID=" + this.mAuditGroupGUID + "); " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
			}
			return retval;
		}
		public void set_Description(IRaiseMsg irm, string value)
		{
			XmlDocument oXmlDoc = null;
			
			try 
			{
				// An empty XValue gives no document to edit, so the new description is dropped
				// instead of creating a fragment.
				if (VB6Helpers.Len(mXValue) == 0) return;
				oXmlDoc = UtilityXMLDOMFunctions.ParseXmlFragment(irm, mXValue);
				UtilityXMLDOMFunctions.SetElementText(oXmlDoc.DocumentElement, "Desc", value);
				// Writes the edited XML back into XValue through StripBogusRootElementFromXml,
				// keeping the stored value in the form that ParseXmlFragment reads on the next
				// call.
				mXValue = UtilityXMLDOMFunctions.StripBogusRootElementFromXml(oXmlDoc.OuterXml);
			}
			catch (Exception exc) 
			{
				VB6Helpers.SetError(exc);
				if (irm != null) irm.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0345: Cannot parse IOAudit XValue (AuditID=" + this.mAuditGroupGUID + "); " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
			}
		}

		/// <summary>
		/// The setter discards input, so through the interface a group's IOID always reads
		/// "AuditInfo".
		/// </summary>
		string IOAuditDataPoint.IOID
		{
			get { return "AuditInfo"; }
			set {  }
		}

		object IOAuditDataPoint.NValue
		{
			get { return VB6Helpers.Null; }
			set {  }
		}

		/// <summary>
		/// The interface timestamp reads and writes FirstTStamp; LastTStamp is not exposed through
		/// it.
		/// </summary>
		DateTime IOAuditDataPoint.TStamp
		{
			get { return FirstTStamp; }
			set { FirstTStamp = value; }
		}

    }
}
