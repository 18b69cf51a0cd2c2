/*
 * Holds one audit data point for the IOAuditDataPoint interface: each property reads and writes
 * its own backing field, the strings start empty, and only SiteID changes its input.
 */
using System;
using CodeArchitects.VB6Library;
using System.Data.SqlClient;
using C7mMsgs;
using TalvaRo;
using ZaltaDex;

namespace TalvaRo
{
    [VB6Object("TalvaRo.IOAuditDataPointClass")]
    public class IOAuditDataPointClass : IOAuditDataPoint
    {
		private string mAuditGroupGUID = "";
		private string mSiteID = "";
		private string mIOID = "";
		private DateTime mTStamp;
		private object mNValue;
		private string mXValue = "";
	
		public string AuditGroupGUID
		{
			get { return mAuditGroupGUID; }
			set { mAuditGroupGUID = value; }
		}
		public string SiteID
		{
			get { return mSiteID; }
			// Upper-cases and then trims, so " ab1 " is stored as "AB1", which keeps site IDs
			// uniform whatever the caller's casing or padding.
			set { mSiteID = VB6Helpers.Trim(VB6Helpers.UCase(value)); }
		}
		public string IOID
		{
			get { return mIOID; }
			set { mIOID = value; }
		}
		public DateTime TStamp
		{
			get { return mTStamp; }
			set { mTStamp = value; }
		}
		public object NValue
		{
			get { return mNValue; }
			set { mNValue = value; }
		}
		public string XValue
		{
			get { return mXValue; }
			set { mXValue = value; }
		}
    }
}
