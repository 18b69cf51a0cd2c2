/*
 * Reads data point records for one site through stored procedures and returns them as an earliest
 * timestamp, a Collection6 of records, or a DataPointRowSet built from a two-dimensional row
 * array. Each public path opens a connection from mobjConnectionWrapper with the site's connection
 * string and builds a stored-procedure command. It adds typed parameters, sending empty strings,
 * zeros or minimum dates as null where the option says so, then executes the command and disposes
 * the reader, command and connection in finally blocks. Errors are caught and reported through
 * mobjMain.RaiseMsg with a DBIL code, so callers get a default date, null or an empty row set
 * instead of an exception. Both row-set entry points share one core, which switches to the history
 * procedure when a history description is given.
 */
using CodeArchitects.VB6Library;
using System;
using System.Data;
using System.Data.Common;
using C7mMsgs;
using ZaltaDex;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
	public partial class CedarDBData : ICedarDB, IDisposable
	{
		private DbCommand GetDataPointByProcedure_SetCommandParameters_FirstMCVMC(DbConnection cn, string strStoredProcedure, string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmTStamp, params object[] varMoreArgs)
		{
			DbCommand functionReturnValue = null;
			int intSortDesc = 0;
			string strMCList = "";
			DbCommand objCommand = null;

			try {
				objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strStoredProcedure);

				// This test only passes when varMoreArgs has at least one element, so a call with
				// no extra arguments keeps the defaults. Each value goes through
				// UtilityFunctions.Nz_ before conversion.
				if (VB6Helpers.UBound(varMoreArgs, 1) >= 0) {
					intSortDesc = VB6Helpers.CInt(UtilityFunctions.Nz_(varMoreArgs[0]));
				}

				if (VB6Helpers.UBound(varMoreArgs, 1) >= 1) {
					strMCList = VB6Helpers.CStr(UtilityFunctions.Nz_(varMoreArgs[1]));
				}

				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				ZZIDbCommandExtensions.AddNewParameterInteger(objCommand, "@tagID", DbType.Int32, lngTagID);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@targetDate", DbType.DateTime, 0, dtmTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				// ReplaceZeroWithNull means a sort flag of 0 reaches the procedure as null, not as
				// 0.
				ZZIDbCommandExtensions.AddNewParameterInteger(objCommand, "@sortDescTStamp", DbType.Int32, intSortDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);

				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@mcList", DbType.String, -1, strMCList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

				functionReturnValue = objCommand;
			} catch (Exception ex) {
				VB6Helpers.SetError(ex);
				// The command is disposed here because the caller only receives null on failure
				// and could not release it.
				if (objCommand != null) objCommand.Dispose();
				mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0661b: Cannot load DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				functionReturnValue = default(DbCommand);
				return functionReturnValue;
			}

			return functionReturnValue;
		}

		/// <summary>
		/// Every procedure name, null included, falls to the default branch, so this always returns
		/// true.
		/// </summary>
		private bool GetDataPointByProcedure_IsVMCOnly(string strStoredProcedure)
		{
			switch (strStoredProcedure) {
				default:
					return true;
			}
		}

		/// <summary>
		/// Get the earliest dataPoints timestamp.
		/// </summary>
		[VB6AnnotationAttribute(ParamDefaultValues = new object[] {
			null,
			0,
			""
		})]
		public System.DateTime GetEarliestTStampDataPoints(string strSiteID, int lngTagID = 0, string strIntervalType = "")
		{
			// Stays at its default unless the try block assigns dtmEarliest (EmptyDate when
			// nothing is found) or the catch assigns EmptyDate.
			System.DateTime functionReturnValue = default(System.DateTime);
			DbConnection objConnection = null;
			DbCommand objCommand = null;
			IDataReader objStream = null;
			System.DateTime dtmEarliest;

			//initialize the return value
			dtmEarliest = VB6Helpers.EmptyDate;

			try {
				//get a connection
				objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

				//Get the new command object
				objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_GetEarliestTStamp_DataPoints");

				//all calls must have a SiteID
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

				//optional TagID parameter
				if (lngTagID > 0) {

					// @tagID is added only for a positive tag; with 0 or a negative value the
					// command is sent without it.
					ZZIDbCommandExtensions.AddNewParameterInteger(objCommand, "@tagID", DbType.Int32, lngTagID);
				}

				//optional IntervalType parameter
				if (VB6Helpers.Len(strIntervalType == null ? null : strIntervalType.Trim()) > 0) {
					// Because the test trims first, a string of only spaces leaves the parameter
					// off. A non-blank value is sent untrimmed.
					ZZIDbCommandExtensions.AddNewParameter(objCommand, "@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				}

				//Execute the commmand
				if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objCommand, objConnection, out objStream, "DBIL-0551")) {

					//read through the records
					if (!objStream.Read()) {
						// The procedure returned no row at all, so dtmEarliest stays EmptyDate.
						mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0470: Cannot determine the earliest timestamp in DataPoints table");

					} else {

						//check the earliest date
						if (UtilityFunctions.IsZeroDate(ZZIDbDataReaderExtensions.GetDateTimeSafe(objStream, 0) ?? default(System.DateTime))) {
							//no record found
							mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0471: Unable to get the earliest timestamp in DataPoints table");

						} else {
							// Reached only when column 0 was neither null nor a zero date. Column
							// 0 is read again from the same row.
							dtmEarliest = ZZIDbDataReaderExtensions.GetDateTimeSafe(objStream, 0) ?? default(System.DateTime);

						}
					}

					//finished with the record
					objStream.Close();
				}

				//return the number
				functionReturnValue = dtmEarliest;

			} catch (Exception ex) {
				//trapping the error and reporting it
				VB6Helpers.SetError(ex);
				mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0472: Cannot determine the earliest timestamp in DataPoints table; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				// When ExecuteCommandAndReturnDataReader returns false, no message is raised here
				// and EmptyDate is returned through dtmEarliest. Its DBIL-0551 code is passed to
				// that call.
				functionReturnValue = VB6Helpers.EmptyDate;

			} finally {
				//cleanup all object references
				if (objStream != null) {
					// Released in reverse order of creation: reader, then command, then
					// connection.
					objStream.Dispose();
				}
				if (objCommand != null) {
					objCommand.Dispose();
				}
				if (objConnection != null) {
					objConnection.Dispose();
				}
			}
			return functionReturnValue;
		}
		/// <summary>
		/// Fills a Collection6 with the basic or the history procedure, depending on whether
		/// strHistoryDesc is non-empty. LoadDataPointBasicRecordsIntoCollection executes the
		/// command and reads the rows. The result is returned even if empty or if loading failed,
		/// and it is null only when an exception is caught.
		/// </summary>
		Collection6 GetDataPointsCore(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmFirst, System.DateTime dtmLast, string strHistoryDesc)
		{
			string strSPName = "";
			DbConnection objConnection = null;
			DbCommand objCommand = null;
			Collection6 colDataPoints = new Collection6();
			bool blnHistorical = false;


			try {
				strSPName = "csp_GetDataPoints_Basic_R2";

				//HDR - 6/28/10
				if (VB6Helpers.Len(strHistoryDesc) > 0) {
					blnHistorical = true;
					strSPName = "csp_GetDataPoints_History";
					// An uncommon description only raises a diagnostic message. It is still sent
					// unchanged as @historyDesc.
					if (strHistoryDesc != "Original" && strHistoryDesc != "OriginalNotClipped" && strHistoryDesc != "HDR" && strHistoryDesc != "HDROfflineMC") {
						mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0342: History description '" + strHistoryDesc + "' is not common; the query may return all Null data");
					}

				}

				//1163a
				mobjStatBuilder_GetDataPointsCore.StartTiming(mobjMain);

				//get a connection
				objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

				//create the command using a stored procedure
				objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, strSPName);

				//create the parameters
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				// Unlike GetEarliestTStampDataPoints, @tagID is always added here, even when it is
				// 0.
				ZZIDbCommandExtensions.AddNewParameterInteger(objCommand, "@tagID", DbType.Int32, lngTagID);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				// ReplaceMinDateWithNull sends an unset first or last date as null instead of the
				// minimum date value.
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

				if (blnHistorical) {
					ZZIDbCommandExtensions.AddNewParameter(objCommand, "@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				}

				//Get the DataPoints record
				if (!LoadDataPointBasicRecordsIntoCollection(strSiteID, objCommand, blnHistorical, ref colDataPoints)) {
					// A failed load is only reported. The method still returns the collection,
					// which may hold nothing.
					mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0151: Cannot load DataPoint records");
				}

				//1163a
				mobjStatBuilder_GetDataPointsCore.StopTiming(null);

				//return the collection (even if empty)
				return colDataPoints;

			} catch (Exception ex) {
				//trapping any error and reporting it
				VB6Helpers.SetError(ex);
				mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0152: Cannot load DataPoint records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				mobjStatBuilder_GetDataPointsCore.StopTiming(null);

				// The exception path returns null, whereas GetDataPointsRowSetCore returns its row
				// set object.
				return null;

			} finally {
				if (objCommand != null) {
					objCommand.Dispose();
				}
				if (objConnection != null) {
					objConnection.Dispose();
				}
			}
		}
		public DataPointRowSet GetDataPointsRowSet(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmFirst, System.DateTime dtmLast, bool blnLoadXValue, bool blnLoadOccStatus)
		{
			return GetDataPointsRowSetCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, blnLoadXValue, blnLoadOccStatus, "");
		}
		/// <summary>
		/// Loads rows for one history description through the history procedure. Both load flags
		/// are false, so neither is sent as a parameter.
		/// </summary>
		public DataPointRowSet GetDataPointsHistoryRowSet(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmFirst, System.DateTime dtmLast, string strHistoryDesc)
		{
			return GetDataPointsRowSetCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, false, false, strHistoryDesc);
		}
		/// <summary>
		/// Shared by both row-set methods, and an empty strHistoryDesc selects the non-history
		/// path. The returned DataPointRowSet is always the object created below, whether or not
		/// Setup ran.
		/// </summary>
		private DataPointRowSet GetDataPointsRowSetCore(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmFirst, System.DateTime dtmLast, bool blnLoadXValue, bool blnLoadOccStatus, string strHistoryDesc)
		{
			string strSPName = "";
			DbConnection objConnection = null;
			DbCommand objCommand = null;
			IDataReader objStream = null;
			DataPointRowSet objDataPointRS = new DataPointRowSet();
			bool blnHistorical = false;
			object[,] arr2DataPoints = null;


			try {
				// Default procedure for the non-history path. It is replaced when a history
				// description is given.
				strSPName = "csp_GetDataPoints_BasicVMCX_R2"; //to speed processing we have deprecated the full record

				//HDR - 6/28/10
				if (VB6Helpers.Len(strHistoryDesc) > 0) {
					blnHistorical = true;
					strSPName = "csp_GetDataPoints_History";
					if (strHistoryDesc != "Original" && strHistoryDesc != "OriginalNotClipped" && strHistoryDesc != "HDR" && strHistoryDesc != "HDROfflineMC") {
						mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0509: History description '" + strHistoryDesc + "' is not common; the query may return all Null data");
					}

				}

				//1163a
				mobjStatBuilder_GetDataPointsRowSetCore.StartTiming(mobjMain);

				//get a connection
				objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

				//create the command using a stored procedure
				objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, strSPName);

				//create the parameters
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				ZZIDbCommandExtensions.AddNewParameterInteger(objCommand, "@tagID", DbType.Int32, lngTagID);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				ZZIDbCommandExtensions.AddNewParameter(objCommand, "@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

				if (blnHistorical) {
					ZZIDbCommandExtensions.AddNewParameter(objCommand, "@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				} else {
					//V5.18 Added the @loadXValue and @loadOccStatus options
					ZZIDbCommandExtensions.AddNewParameter(objCommand, "@loadXValue", DbType.Boolean, blnLoadXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
					ZZIDbCommandExtensions.AddNewParameter(objCommand, "@loadOccStatus", DbType.Boolean, blnLoadOccStatus, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				}

				//Execute the command
				if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objCommand, objConnection, out objStream, "DBIL-0552")) {

					//Get the array for the data points
					arr2DataPoints = ZZIDbDataReaderExtensions.GetRows(objStream);

					//Create the rows
					if (arr2DataPoints == null) {
						// A null result from GetRows still calls Setup, so the row set is
						// initialised with no rows.
						objDataPointRS.Setup(null, blnLoadXValue);
					} else {
						// blnLoadXValue is passed so Setup receives the same flag the procedure
						// was given.
						objDataPointRS.Setup(arr2DataPoints, blnLoadXValue);
					}

					objStream.Close();

				} else {
					// If execution fails, Setup is never called and the fresh, unset row set is
					// still returned below.
					mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0510: Cannot load DataPoints rows");
				}

				//1097
				objCommand.Connection = null;

				//1163a
				mobjStatBuilder_GetDataPointsRowSetCore.StopTiming(null);

				// Ownership of the row set passes to the caller. The command and connection are
				// disposed in finally.
				return objDataPointRS;

			} catch (Exception ex) {
				//trapping any error and reporting it
				VB6Helpers.SetError(ex);
				mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0511: Cannot load DataPoints rows; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
				mobjStatBuilder_GetDataPointsRowSetCore.StopTiming(null);
				// The row set is returned even after an exception, so callers can only tell a
				// failure from an empty result through the raised message.
				return objDataPointRS;

			} finally {
				//cleanup all object references
				if (objStream != null) {
					// Released in reverse order of creation: reader, then command, then
					// connection.
					objStream.Dispose();
				}
				if (objCommand != null) {
					objCommand.Dispose();
				}
				if (objConnection != null) {
					objConnection.Dispose();
				}
			}
		}
	}
}
