/*
 * Carries a record count for one site, tag and interval type. The SiteID and IntervalType setters
 * trim surrounding whitespace and pass null through unchanged, and the constructor can be reached
 * only from inside the assembly or from subclasses.
 */
using System;

//Added for Type Library
using CodeArchitects.VB6Library;
// Added for translation
using Scripting = Microsoft.VisualBasic.Interaction; // for InputBox, Shell
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TalvaRo
{
[VB6Object("TalvaRo.DataPointRecordCount")]
public class DataPointRecordCount
{
	private string mstrSiteID = "";
	private string mstrIntervalType = "";
	public int TagID = 0;
	public decimal RecordCount = 0;
	
	public string SiteID
	{
		get
		{
			return mstrSiteID;
		}
		set
		{
			mstrSiteID = value == null ? null : value.Trim();
		}
	}
	
	public string IntervalType
	{
		get
		{
			return mstrIntervalType;
		}
		set
		{
			mstrIntervalType = value == null ? null : value.Trim();
		}
	}
	
	protected internal DataPointRecordCount()
	{
	}
}

}
