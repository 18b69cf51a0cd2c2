/*
 * Holds one data point's values: a start date, nullable NValue and MC, and an XML string XValue
 * from which text and original-history values are read or rewritten. Occurrence data is kept
 * either as raw XML or as a parsed DataPointOccData, switching to the parsed form the first time
 * OccData is read. OccStatus and IsLocked change only through internal setters. Methods that parse
 * XValue report failures through an optional IRaiseMsg rather than throwing.
 */
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;


namespace TalvaRo
{
	[VB6Object("TalvaRo.DataPointBasic")]
	public class DataPointBasic : IDataPointBasic
    {

		private DateTime mStartDate;
		public DateTime StartDate
		{
			get
			{
				return mStartDate;
			}
			set
			{
				mStartDate = value;
			}
		}
		private object mNValue = VB6Helpers.Null;
		public object NValue
		{
			get
			{
				return mNValue;
			}
			set
			{
				mNValue = value;
			}
		}
		private object mMC = VB6Helpers.Null;
		public object MC
		{
			get
			{
				return mMC;
			}
			set
			{
				mMC = value;
			}
		}
		private string mXValue = "";
		public string XValue
		{
			get
			{
				return mXValue;
			}
			set
			{
				mXValue = value;
			}
		}
		private object mOccStatus = VB6Helpers.Null;
		public object OccStatus
		{
			get
			{
				return mOccStatus;
			}
		}
		internal void SetOccStatus(object varNewValue)
		{
			mOccStatus = varNewValue; // this function is internal because most outside callers should not be setting this.
		}
		
		private string mOccDataUnparsedXml = "";
		public string OccDataXml
		{
			get
			{
				// Before OccData is first read, the raw string is the only copy and is returned as
				// is; afterwards the parsed object holds the data and is serialised with its
				// wrapper root removed.
				if (mOccData == null)
					return mOccDataUnparsedXml;
				else
					return UtilityXMLDOMFunctions.StripBogusRootElementFromXml(mOccData.xml);
			}
			set
			{
				// Dropping the parsed object makes the new string the only copy, so the next
				// OccData read parses it again.
				mOccData = null;
				mOccDataUnparsedXml = value;
			}
		}
		private DataPointOccData mOccData;
		public DataPointOccData OccData
		{
			get
			{
				if (mOccData == null)
				{
					mOccData = new DataPointOccData(); // be lazy about initializing this
					mOccData.xml = mOccDataUnparsedXml;
					// Clearing the raw string leaves the parsed object as the single copy, which
					// the OccDataXml getter relies on.
					mOccDataUnparsedXml = "";
				}
				return mOccData;
			}
		}
		private bool mIsLocked;
		public bool IsLocked
		{
			get
			{
				return mIsLocked;
			}
		}
		internal void SetIsLocked(bool blnNewValue)
		{
			mIsLocked = blnNewValue;
		}
		public string get_TextValue(IRaiseMsg irm)
		{
			string TextValue = "";
			try
			{
				// An empty XValue skips parsing and yields an empty string.
				if (VB6Helpers.Len(XValue) != 0)
				{
					TextValue = UtilityXMLDOMFunctions.GetNodeText(UtilityXMLDOMFunctions.ParseXmlFragment(null, XValue).DocumentElement, "//TextValue");
				}
				return TextValue;
			}
			catch (Exception eX)
			{
				VB6Helpers.SetError(eX);
				if (irm != null)
					irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0147: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description); // don't localize since it's an error
				// A failed parse or lookup still returns a string, which is empty here.
				return TextValue;
			}
		}
		public void set_TextValue(IRaiseMsg irm, string value)
		{
			System.Xml.XmlDocument xdReturn = null;
			try
			{
				xdReturn = UtilityXMLDOMFunctions.ParseXmlFragment(null, XValue);
				UtilityXMLDOMFunctions.SetElementText(xdReturn.DocumentElement, "//TextValue", value);
				// XValue is replaced only after the edit succeeds, so a parse failure leaves it
				// unchanged.
				XValue = UtilityXMLDOMFunctions.StripBogusRootElementFromXml(xdReturn.DocumentElement.OuterXml);
			}
			catch (Exception eX)
			{
				VB6Helpers.SetError(eX);
				if (irm != null)
					irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0148: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description); // don't localize since it's an error
			}
		}
		public void GetOriginalNValueAndMcFromXValue(IRaiseMsg irm, ref object varNValue, ref object varMC)
		{
			XmlNode xn = null;
			try
			{
				// Resetting first means both outputs read as Null when parsing fails or no
				// Original history entry exists.
				varNValue = VB6Helpers.Null;
				varMC = VB6Helpers.Null;
				xn = UtilityXMLDOMFunctions.ParseXmlFragment(null, XValue).DocumentElement.SelectSingleNode("History[@Desc=\"Original\"]");
				if (xn != null)
				{
					varNValue = UtilityXMLDOMFunctions.GetNodeText(xn, "NValue");
					// Non-numeric text, such as an empty element, becomes Null, while numeric text
					// like 12.5 is kept.
					if (!VB6Helpers.IsNumeric(varNValue))
					{
						varNValue = VB6Helpers.Null;
					}
					varMC = UtilityXMLDOMFunctions.GetNodeText(xn, "MC");
					if (!VB6Helpers.IsNumeric(varMC))
					{
						varMC = VB6Helpers.Null;
					}
				}
			}
			catch (Exception eX)
			{
				VB6Helpers.SetError(eX);
				if (irm != null)
					irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0149: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description); // don't localize since it's an error
				varNValue = VB6Helpers.Null;
				varMC = VB6Helpers.Null;
			}
		}
	}
}
