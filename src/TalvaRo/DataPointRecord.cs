/*
 * Holds one data point's fields. Its occurrence data is kept either as a raw XML string or as a
 * parsed DataPointOccData: setting OccDataXml drops the parsed object, and the first read of
 * OccData parses the stored string and then clears it. The text value and the "Original" history
 * values are read from, or written into, the XValue XML through UtilityXMLDOMFunctions. Parse or
 * lookup failures are reported through the optional IRaiseMsg instead of being thrown.
 */
using System;

using C7mMsgs;

// Added for translation
using Scripting = Microsoft.VisualBasic.Interaction; // for InputBox, Shell
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Xml;
using CodeArchitects.VB6Library;
using ZaltaDex;
using static CodeArchitects.VB6Library.VB6Helpers;

namespace TalvaRo
{
[VB6Object("TalvaRo.DataPointRecord")]
public class DataPointRecord 
{
	private string mRecordGUID = "";
	private string mSiteID = "";
	private int mTagID = 0;
	private string mIntervalType = "";
	private System.DateTime mStartDate = new System.DateTime();
	/// <summary>
	/// NValue and MC start as VB6 Null rather than zero, so an unset value stays distinct from a
	/// numeric 0.
	/// </summary>
	private object mNValue = VB6Helpers.Null;
	private object mMC = VB6Helpers.Null;
	private string mXValue = "";
	private string mOccDataUnparsedXml = "";
	private DataPointOccData mOccData = null;
	private bool mIsLocked = false;
	
	public object Tag = null;
	public string RecordGUID
	{
		get
		{
			return mRecordGUID;
		}
		set
		{
			mRecordGUID = value;
		}
	}
	
	public string SiteID
	{
		get
		{
			return mSiteID;
		}
		set
		{
			mSiteID = value;
		}
	}
	
	public int TagID
	{
		get
		{
			return mTagID;
		}
		set
		{
			mTagID = value;
		}
	}
	
	public string IntervalType
	{
		get
		{
			return mIntervalType;
		}
		set
		{
			mIntervalType = value;
		}
	}
	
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
	
	public string OccDataXml
	{
		get
		{
			// Until OccData has been read, the raw string is returned as stored; after that the
			// XML is rebuilt from the object, so edits made through it show up here.
			if (mOccData == null)
			{
				//empty
				return mOccDataUnparsedXml;
			}
			else
			{
				return UtilityXMLDOMFunctions.StripBogusRootElementFromXml(mOccData.xml);
			}
		}
		set
		{
			mOccData = null;
			mOccDataUnparsedXml = value;
		}
	}
	
	public DataPointOccData OccData
	{
		get
		{
			//If not initialized, create member object with contents from the
			// raw XML string.
			// Note this is the only place where the oc data is imported; nothing
			// is done with it unless this property is accessed.
			if(mOccData == null)
			{
				mOccData = new DataPointOccData();
				mOccData.xml = mOccDataUnparsedXml;
				
				// The raw string is cleared once it is handed over, leaving the object as the only
				// copy that OccDataXml reads back from.
				mOccDataUnparsedXml = "";
			}
			
			return mOccData;
		}
	}
	
	public bool IsLocked
	{
		get
		{
			return mIsLocked;
		}
	}
	
	/// <summary>
	/// This is internal, so only code in this assembly can change the lock state; to other callers
	/// IsLocked is read-only.
	/// </summary>
	internal void SetIsLocked(bool blnNewValue)
	{
		mIsLocked = blnNewValue;
	}
	
	
	public string get_TextValue(IRaiseMsg irm)
	{
		string s = "";

		try
		{
			// An empty XValue returns "" without parsing, so a record with no XML raises no error
			// message.
			if (XValue.Length == 0)
			{
				return s;
			}
			var XmlDoc = UtilityXMLDOMFunctions.ParseXmlFragment(XValue: XValue);
			s = UtilityXMLDOMFunctions.GetNodeText(XmlDoc.DocumentElement, xpath: "//TextValue");
		}
		catch (Exception e)
		{
			VB6Helpers.SetError(e);
			
            if (irm != null)
            {
                // The error is stored first, so the message can carry its number and description;
                // s is still "" and is returned as such.
                irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0797: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
		}
		return s;
	}

	public void set_TextValue(IRaiseMsg irm, string value)
	{
		
		XmlDocument XmlDoc = null;
		// Unlike the getter, an empty XValue is not skipped here. If anything fails, XValue keeps
		// its old contents because the final assignment is never reached.
		try
		{
			//load XValue into an XML structure
			XmlDoc = UtilityXMLDOMFunctions.ParseXmlFragment(XValue: XValue);
			//get/set text value element
			UtilityXMLDOMFunctions.SetElementText(XmlDoc.DocumentElement, xpath: "//TextValue",  value);
			//update XValue
			XValue = UtilityXMLDOMFunctions.StripBogusRootElementFromXml(XmlDoc.DocumentElement.OuterXml);
		}
		catch (Exception e)
		{
			VB6Helpers.SetError(e);
			
            if (irm != null)
            {
                irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0787: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
		}
	}

	public void GetOriginalNValueAndMcFromXValue(IRaiseMsg irm, ref object varNValue, ref object varMC)
	{
		XmlNode XmlNodeOriginal = null;
		try
		{
			// Both outputs are reset up front, so a missing "Original" history node leaves them
			// Null.
			varNValue = VB6Helpers.Null;
			varMC = VB6Helpers.Null;

			XmlNodeOriginal = UtilityXMLDOMFunctions.ParseXmlFragment(XValue: XValue).DocumentElement.SelectSingleNode("History[@Desc=\"Original\"]");

			if (XmlNodeOriginal != null)
			{
				varNValue = UtilityXMLDOMFunctions.GetNodeText(XmlNodeOriginal, xpath: "NValue");
				// Text that IsNumeric rejects becomes Null; accepted text is returned as the
				// string itself, not converted to a number.
				if (VB6Helpers.IsNumeric(varNValue) == false)
				{
					varNValue = VB6Helpers.Null;
				}
				varMC = UtilityXMLDOMFunctions.GetNodeText(XmlNodeOriginal, xpath: "MC");
				if (VB6Helpers.IsNumeric(varMC) == false)
				{
					varMC = VB6Helpers.Null;
				}
			}
		}
		catch (Exception e)
		{
			VB6Helpers.SetError(e);
            
			if (irm != null)
			{
                irm.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0788: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
			
			// On any failure both outputs go back to Null, so the caller never gets one value set
			// and the other stale.
			varNValue = VB6Helpers.Null;
			varMC = VB6Helpers.Null;
        }
    }
    public DataPointRecord()
    {
    }
}

}
