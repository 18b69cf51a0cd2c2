/*
 * Reads occurrence rows from a prepared command into DataPointRecord objects and appends to the
 * caller's collection only those that pass an excludability filter and an optional tag or unit
 * filter. The filter enum is turned into two flags, and the ID argument (an array or a single
 * numeric value) is sorted into a tag dictionary and a unit dictionary before the query runs. Each
 * row is then loaded and tested on its downtime and excursion parts. The reader, the passed-in
 * command and the connection are disposed on every exit, so the caller cannot reuse the command.
 */
using C7mMsgs;
using CodeArchitects.VB6Library;
using System.Data;
using System.Data.Common;
using Microsoft.CSharp.RuntimeBinder;
using System.Linq.Expressions;
using ZaltaDex;

namespace TalvaRo
{
	public partial class CedarDBData : System.IDisposable, ICedarDB
	{
		/// <summary>
		/// Accepts a filled command object and loads all OccData records into the provided collection object.
		/// </summary>
		private bool LoadOccurrenceDataPointRecordsIntoCollection(string strSiteID, DbCommand cmd, OccurrenceExclusionFilter lngExcludeFilter, dynamic varUnitOrTagIDList, ref Collection6 col)
		{
			const string M_MODULE = "CedarDBData.LoadOccurrenceDataPointRecordsIntoCollection";

			DbConnection conn = null;
			IDataReader dr = null;
			DataPointRecord objCurrentDataPointRecord = null;
			bool blnShowExcludableOnly = false;
			bool blnShowNonExcludable = false;
			VB6Dictionary objTagsToMatchList = new VB6Dictionary();
			VB6Dictionary objUnitsToMatchList = new VB6Dictionary();
			bool blnAddCurrentDPDRecordToCollection = false;
			int lngExcursionTagID = 0;
			int lngDowntimeTagID = 0;
			int lngIndex = 0;

			// A filter value other than these three leaves both flags false, so no row is ever
			// added.
			switch (lngExcludeFilter)
			{
				case OccurrenceExclusionFilter.ShowAll:		// Show both excludable and non-excludable
					blnShowExcludableOnly = true;
					blnShowNonExcludable = true;
					break;
				case OccurrenceExclusionFilter.ShowOnlyExcludable:	// Show only excludable recs (shows exctable dt & ex occs as well)
					blnShowExcludableOnly = true;
					blnShowNonExcludable = false;
					break;
				case OccurrenceExclusionFilter.DontShowExcludable:	// Show only nonexcludable recs (hides exctable dt & ex occs)
					blnShowExcludableOnly = false;
					blnShowNonExcludable = true;
					break;
			}

			// Sort the requested IDs into tags (PIDs) and units (numbers from 0 to 19).
			if (varUnitOrTagIDList != null && VB6Helpers.IsArray(varUnitOrTagIDList))
			{
				for (lngIndex = VB6Helpers.LBound(varUnitOrTagIDList); lngIndex <= VB6Helpers.UBound(varUnitOrTagIDList); lngIndex++)
				{
					// Each element is tried as a PID first; a non-PID value between 0 and 19
					// counts as a unit, and anything else is silently dropped.
					if (PIDFunctions.IsPID(varUnitOrTagIDList[lngIndex]))
						objTagsToMatchList.Add(varUnitOrTagIDList[lngIndex], true);
					else if (VB6Helpers.CDbl(varUnitOrTagIDList[lngIndex]) >= 0 && VB6Helpers.CDbl(varUnitOrTagIDList[lngIndex]) <= 19)
						objUnitsToMatchList.Add(varUnitOrTagIDList[lngIndex], true);
				}
			}
			else if (!VB6Helpers.IsEmpty(varUnitOrTagIDList) && VB6Helpers.IsNumeric(varUnitOrTagIDList))
			{
				if (PIDFunctions.IsPID(varUnitOrTagIDList))
					objTagsToMatchList.Add(varUnitOrTagIDList, true);
				else if (VB6Helpers.CDbl(varUnitOrTagIDList) >= 0 && VB6Helpers.CDbl(varUnitOrTagIDList) <= 19)
					objUnitsToMatchList.Add(varUnitOrTagIDList, true);
			}

			// A null collection is replaced through the ref parameter; an existing one is appended
			// to, not cleared.
			if (col == null)
				col = new Collection6();

			// Execute the SELECT statement
			try
			{
				// Reconnection is disabled, so a failed connection is not retried here.
				conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), bolAttemptReconnect:false);
				// If execution fails, control falls to the final return false after the finally
				// block has disposed everything.
				if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0554"))
				{
					while (dr.Read())
					{
						objCurrentDataPointRecord = new DataPointRecord();
						LoadOccurrenceDataPointRecordObjectFromCurrentRecord(objCurrentDataPointRecord, dr);
						blnAddCurrentDPDRecordToCollection = false;
						// Both IDs are reset to -1 for every row so a row lacking downtime or
						// excursion cannot match on the previous row's tag IDs.
						lngDowntimeTagID = -1;
						lngExcursionTagID = -1;
						{
							var withBlock = objCurrentDataPointRecord.OccData;
							if (withBlock.HasDowntime)
							{
								lngDowntimeTagID = withBlock.DowntimeSourceTagID;
								// A row is kept if either part passes; under ShowOnlyExcludable,
								// excludable downtime with non-excludable excursion still keeps
								// the row.
								if (withBlock.DowntimeIsExcludable & blnShowExcludableOnly)
									blnAddCurrentDPDRecordToCollection = true;
								else if (!withBlock.DowntimeIsExcludable & blnShowNonExcludable)
									blnAddCurrentDPDRecordToCollection = true;
							}
							if (withBlock.HasExcursion)
							{
								lngExcursionTagID = withBlock.ExcursionSourceTagID;
								if (withBlock.ExcursionIsExcludable & blnShowExcludableOnly)
									blnAddCurrentDPDRecordToCollection = true;
								else if (!withBlock.ExcursionIsExcludable & blnShowNonExcludable)
									blnAddCurrentDPDRecordToCollection = true;
							}
						}
						// Further Refine Input if blnAddCurrentDPDRecordToCollection is True if filtering exists
						if (blnAddCurrentDPDRecordToCollection)
						{
							if (objTagsToMatchList.Count > 0)
							{
								// A tag list replaces the excludability result: the row survives
								// only if its downtime or excursion source tag is listed.
								blnAddCurrentDPDRecordToCollection = objTagsToMatchList.Exists(lngDowntimeTagID) || objTagsToMatchList.Exists(lngExcursionTagID);
							}
							// With both lists given, a row is kept on a tag match or when either
							// source tag's unit part is listed; for example, tags {X} and units
							// {3} keep a row whose downtime tag lies in unit 3 even though X does
							// not match. With units only, the first term is false.
							if (objUnitsToMatchList.Count > 0)
							{
								// If the value we get from the query isn't unit ONLY, a Parse call needs to be done.
								// A record that matched a listed tag above is kept as well.
								blnAddCurrentDPDRecordToCollection = (objTagsToMatchList.Count > 0 && blnAddCurrentDPDRecordToCollection)
										|| objUnitsToMatchList.Exists(PIDFunctions.GetPIDPart(lngDowntimeTagID, PIDPartEnum.clngPIDPart_Unit))
										|| objUnitsToMatchList.Exists(PIDFunctions.GetPIDPart(lngExcursionTagID, PIDPartEnum.clngPIDPart_Unit));
							}
						}

						if (blnAddCurrentDPDRecordToCollection)
						{
							DBILInternalConstants.AddObjectToCollection(mobjMain, col, objCurrentDataPointRecord, "DBIL-0223: Cannot load DataPoint record");
						}
					}
					dr.Close();
					// True means the query ran, even if no row was added.
					return true;
				}
			}
			finally
			{
				// There is no catch, so exceptions propagate, but only after these disposals run.
				if (dr != null)
					dr.Dispose();
				if (cmd != null)
					cmd.Dispose();
				if (conn != null)
					conn.Dispose();
			}

			return false;
		}
	}
}
