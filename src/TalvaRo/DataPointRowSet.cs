using System;

using C7mMsgs;

// Added for translation
using Scripting = Microsoft.VisualBasic.Interaction; // for InputBox, Shell
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using CodeArchitects.VB6Library;

namespace TalvaRo
{
[VB6Object("TalvaRo.DataPointRowSet")]
public class DataPointRowSet
{
	private object[,] mvarRowData = null;
	private bool mblnHasXValue = false;

	private DataPointBasic mobjDP = null;
	
	//rowset column indices
	private const int clngColIndex_TStamp = 0;
	private const int clngColIndex_NValue = 1;
	private const int clngColIndex_MC = 2;
	private const int clngColIndex_XValue = 3;
	
	private const int clngColIndex_OccStatus = 4;
	/// <summary>
	/// Rows are the first dimension and columns the second, in the order TStamp, NValue, MC,
	/// XValue, then an optional OccStatus.
	/// </summary>
	internal void Setup(object[,] varRowData, bool blnHasXValue)
	{
		mvarRowData = (object[,])varRowData;
		mblnHasXValue = blnHasXValue;
	}
	
	public int RowCount
	{
		get
		{
			if (mvarRowData == null)
			{
				return 0;
			}
			else
			{
				if (VB6Helpers.IsArray<object>(mvarRowData) == false)
				{
					return 0;
				}
				else
				{
					// Counts the first dimension, so a 3x4 array gives 3 rows.
					return mvarRowData.GetLength(0) - 1 + 1;
				}
			}
		}
	}
	
	public bool HasXValueData
	{
		get
		{
			return mblnHasXValue;
		}
	}
	
	public DateTime GetTStamp(int lngRowIndex)
	{
		return VB6Helpers.CDate(mvarRowData[lngRowIndex, DataPointRowSet.clngColIndex_TStamp]);
	}
	
	public object GetNValue(int lngRowIndex)
	{
		return mvarRowData[lngRowIndex, DataPointRowSet.clngColIndex_NValue];
	}
	
	public object GetMC(int lngRowIndex)
	{
		return mvarRowData[lngRowIndex, DataPointRowSet.clngColIndex_MC];
	}
	
	/// <summary>
	/// Returns "" whenever the rowset was set up without XValue data, whatever the array holds in
	/// column 3.
	/// </summary>
	public string GetXValue(int lngRowIndex)
	{
		if (!mblnHasXValue)
		{
			return "";
		}
		
		return VB6Helpers.CStr(mvarRowData[lngRowIndex, DataPointRowSet.clngColIndex_XValue]);
	}
	
	public string GetTextValue(IRaiseMsg irm, int lngRowIndex)
	{
		//if XValue is parsed as Null by recordset, is set to empty string
		//XValue is a memo field, so is unlikely to be parsed as other than Null
		var strXValue = GetXValue(lngRowIndex);
		
		if (VB6Helpers.Len(strXValue) == 0)
		{
			return "";
		}
		
		// A single DataPointBasic is reused across calls so that parsing each row does not
		// allocate a new one.
		if (mobjDP == null)
		{
			mobjDP = new DataPointBasic();
		}
		
		mobjDP.XValue = strXValue;
		return mobjDP.get_TextValue(irm);
	}

	public object GetOccStatus(int lngRowIndex)
	{
		//Occ status is a new column, (may not be always present).
		if (mvarRowData.GetLength(1) - 1 >= clngColIndex_OccStatus)
		{
			return mvarRowData[lngRowIndex, clngColIndex_OccStatus];
		}
		else
		{
			return VB6Helpers.Null;
		}
	}

	protected internal DataPointRowSet()
	{
	}
}

}
