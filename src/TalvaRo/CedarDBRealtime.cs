/*
 * Reads and writes a site's realtime database through stored procedures: current data, IO, UI and
 * health values, history data, message records, several definition tables and some database-level
 * queries. Each database method first resolves the site's connection string through Main. It then
 * gets a connection from the shared ConnectionWrapper, builds a typed stored-procedure command,
 * runs it, and maps the result to a bool, a collection, a row set or a single value. Setup must
 * run before any of this, because it creates the wrapper and the StatisticBuilder timers; Teardown
 * releases them. Readers follow a Core → Load...IntoCollection → per-row mapper chain, and errors
 * are caught, reported through Main.RaiseMsg and turned into false, null or a default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using CodeArchitects.VB6Library;
using C7mMsgs;
using ZaltaDex;

using static CodeArchitects.VB6Library.VB6Helpers;
using static System.Convert;
using static ZaltaDex.UtilityFunctions;
using static ZaltaDex.DBConstants;


namespace TalvaRo
{

/// <summary>
/// Realtime database access object behind ICedarDB. It holds no per-call state: every method builds
/// and disposes its own command and connection. The only state kept between calls is the Main
/// reference, the connection wrapper, the timing builders and the cached username. It is usable
/// only between Setup and Teardown, since the members read those fields without null checks.
/// </summary>
[VB6Object("TalvaRo.CedarDBRealtime")]
public class CedarDBRealtime : IDisposable, ICedarDB
{
	
	/// <summary>
	/// Source of connection strings per site ID, and the context passed into every
	/// UtilityDbFunctions call and timing call. Every caught error is reported through its
	/// RaiseMsg. Null before Setup and after Teardown.
	/// </summary>
	private Main mobjMain;
	/// <summary>
	/// Shared source of connections for all data methods, created and configured in Setup and torn
	/// down in Teardown. Each method disposes the connection it gets from here in its finally
	/// block.
	/// </summary>
	private ConnectionWrapper mobjConnectionWrapper;
	/// <summary>
	/// One StatisticBuilder per timed operation, all created in Setup with a fixed description. A
	/// timed method calls StartTiming near the top of its try block and StopTiming on both its
	/// success path and its catch path, so the timing it started is closed whether the work returns
	/// normally or throws.
	/// </summary>
	private StatisticBuilder mobjStatBuilder_DeleteOldHistoryData;
	private StatisticBuilder mobjStatBuilder_DeleteOldMessageRecords;
	private StatisticBuilder mobjStatBuilder_GetCurrentDataBasic;
	private StatisticBuilder mobjStatBuilder_GetCurrentDataHistoryBasic;
	private StatisticBuilder mobjStatBuilder_GetCurrentHealthBasic;
	private StatisticBuilder mobjStatBuilder_GetCurrentIORecordsCore;
	private StatisticBuilder mobjStatBuilder_GetCurrentIORowSetCore;
	private StatisticBuilder mobjStatBuilder_GetCurrentUIRecordsCore;
	private StatisticBuilder mobjStatBuilder_GetNewMessageRecords;
	private StatisticBuilder mobjStatBuilder_UpdateCurrentDataMultiple;
	private StatisticBuilder mobjStatBuilder_UpdateCurrentHealthMultiple;
	private StatisticBuilder mobjStatBuilder_UpdateCurrentIOMultiple;
	private StatisticBuilder mobjStatBuilder_UpdateCurrentUIMultiple;
	private StatisticBuilder mobjStatBuilder_UpdateMsgState;
	private StatisticBuilder mobjStatBuilder_UpdateMsgsState;
		
		/// <summary>
		/// Reached from Dispose(bool), so disposing the object runs the same Teardown that
		/// ICedarDB.Teardown runs.
		/// </summary>
		void Class_Terminate_VB6() {
			Teardown();
		}
	/// <summary>
	/// The explicit ICedarDB members forward to the same-named members below, so callers through
	/// the interface and direct callers run the same code.
	/// </summary>
	void ICedarDB.Setup(Main objMain)
	{
		Setup(objMain);
	}
	
	void ICedarDB.Teardown()
	{
		Teardown();
	}
	
	string ICedarDB.GetConnectionString(string strSiteID)
	{
		return GetConnectionString(strSiteID);
	}
	
	DbConnection ICedarDB.GetNewReadOnlyConnection(string  strSiteID, out string strConnectionErrorMsg)
	{
		return GetNewReadOnlyConnection(strSiteID, out strConnectionErrorMsg);
	}
	
	DbConnection ICedarDB.GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
	{
		return GetNewReadWriteConnection(strSiteID, out strConnectionErrorMsg);
	}
	
	/// <summary>
	/// Must run before any data method. It stores Main, then creates a new ConnectionWrapper and
	/// sets it up with the value 60000. Finally it creates each StatisticBuilder with its
	/// description. Nothing here opens a database connection; connections are fetched per call
	/// later.
	/// </summary>
	internal void Setup(Main objMain) {
		mobjMain = objMain;
		mobjConnectionWrapper = new ConnectionWrapper();
		mobjConnectionWrapper.Setup(60000);
		
		mobjStatBuilder_DeleteOldHistoryData = new StatisticBuilder();
		mobjStatBuilder_DeleteOldHistoryData.Description = "DBIL-0329:RealtimeDB:DeleteOldHistoryData";
		
		mobjStatBuilder_DeleteOldMessageRecords = new StatisticBuilder();
		mobjStatBuilder_DeleteOldMessageRecords.Description = "DBIL-0330:RealtimeDB:DeleteOldMessageRecords";
		
		mobjStatBuilder_GetCurrentDataBasic = new StatisticBuilder();
		mobjStatBuilder_GetCurrentDataBasic.Description = "DBIL-0331:RealtimeDB:GetCurrentDataBasic";
		
		mobjStatBuilder_GetCurrentDataHistoryBasic = new StatisticBuilder();
		mobjStatBuilder_GetCurrentDataHistoryBasic.Description = "DBIL-0332:RealtimeDB:GetCurrentDataHistoryBasic";
		
		mobjStatBuilder_GetCurrentHealthBasic = new StatisticBuilder();
		mobjStatBuilder_GetCurrentHealthBasic.Description = "DBIL-0733:RealtimeDB:GetCurrentHealthBasic";
		
		mobjStatBuilder_GetCurrentIORecordsCore = new StatisticBuilder();
		mobjStatBuilder_GetCurrentIORecordsCore.Description = "DBIL-0333:RealtimeDB:GetCurrentIORecordsCore";
		
		mobjStatBuilder_GetCurrentIORowSetCore = new StatisticBuilder();
		mobjStatBuilder_GetCurrentIORowSetCore.Description = "DBIL-0507:RealtimeDB:GetCurrentIORowSetCore";
		
		mobjStatBuilder_GetCurrentUIRecordsCore = new StatisticBuilder();
		mobjStatBuilder_GetCurrentUIRecordsCore.Description = "DBIL-0364:RealtimeDB:GetCurrentUIRecordsCore";
		
		mobjStatBuilder_GetNewMessageRecords = new StatisticBuilder();
		mobjStatBuilder_GetNewMessageRecords.Description = "DBIL-0334:RealtimeDB:GetNewMessageRecords";
		
		mobjStatBuilder_UpdateCurrentDataMultiple = new StatisticBuilder();
		mobjStatBuilder_UpdateCurrentDataMultiple.Description = "DBIL-0335:RealtimeDB:UpdateCurrentDataMultiple";
		
		mobjStatBuilder_UpdateCurrentHealthMultiple = new StatisticBuilder();
		mobjStatBuilder_UpdateCurrentHealthMultiple.Description = "DBIL-0729:RealtimeDB:UpdateCurrentHealthMultiple";
		
		mobjStatBuilder_UpdateCurrentIOMultiple = new StatisticBuilder();
		mobjStatBuilder_UpdateCurrentIOMultiple.Description = "DBIL-0336:RealtimeDB:UpdateCurrentIOMultiple";
		
		mobjStatBuilder_UpdateCurrentUIMultiple = new StatisticBuilder();
		mobjStatBuilder_UpdateCurrentUIMultiple.Description = "DBIL-0365:RealtimeDB:UpdateCurrentUIMultiple";
		
		mobjStatBuilder_UpdateMsgState = new StatisticBuilder();
		mobjStatBuilder_UpdateMsgState.Description = "DBIL-0790:RealtimeDB:UpdateMsgState";
		
		mobjStatBuilder_UpdateMsgsState = new StatisticBuilder();
		mobjStatBuilder_UpdateMsgsState.Description = "DBIL-0482:RealtimeDB:UpdateMsgsState";
	}
	/// <summary>
	/// Tears down the wrapper only when one exists and nulls it, so a second call skips that step
	/// and only clears Main again. After this, data methods would dereference null fields until
	/// Setup runs again.
	/// </summary>
	internal void Teardown() {
		if (mobjConnectionWrapper != null) { 
			mobjConnectionWrapper.Teardown();
			mobjConnectionWrapper = null;
		}
		mobjMain = null;
	}
	
	/// <summary>
	/// Read-only access to the Main object given to Setup; returns null before Setup or after
	/// Teardown.
	/// </summary>
	public Main Main
	{
		get
		{
			return mobjMain;
		}
	}
	
	/// <summary>
	/// Every data method routes its site ID through here, so Main alone decides which realtime
	/// database a site ID maps to.
	/// </summary>
	public string GetConnectionString(string strSiteID) {
		return mobjMain.GetConnectionString_RealtimeDB(strSiteID);
	}
	
	/// <summary>
	/// Same lookup, but through Main's two-argument overload with blnAllowMsgs; the data methods in
	/// this class use the one-argument form.
	/// </summary>
	public string GetConnectionString2(string strSiteID, bool blnAllowMsgs) {
		return mobjMain.GetConnectionString_RealtimeDB(strSiteID, blnAllowMsgs);
	}
	
	/// <summary>
	/// Unlike the data methods, which take connections from the shared wrapper, these two build a
	/// fresh connection through UtilityDbFunctions.GetNewConnection. The bool argument is false
	/// here and true in the read-write variant, and a connection error text comes back through the
	/// out parameter.
	/// </summary>
	internal DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
	{
		return UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), false, out strConnectionErrorMsg);
	}
	
	internal DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
	{
		return UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), true, out strConnectionErrorMsg);
	}
	
	
	/// <summary>
	/// Writes one tag's current value through csp_UpdateCurrentDataR3 on a read-write connection.
	/// It returns the executor's bool, or false after an exception is reported. varNValue and varMC
	/// arrive untyped and are converted to nullable decimal and nullable int before binding. The
	/// decimal also carries the NValue precision and scale constants, so its binding matches the
	/// column definition.
	/// </summary>
	public bool UpdateCurrentData(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmTStamp, object varNValue, 
			object varMC, string strFlags, string strXValue, DateTime dtmNextExpectedUpdate, bool blnWriteToHistory)
	{
		bool UpdateCurrentDataRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentDataRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentDataR3");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input);
			cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// Date parameters throughout this class are bound with the ReplaceMinDateWithNull
			// option and string parameters with ReplaceEmptyStringWithNull, so callers pass
			// DateTime.MinValue or "" where they have no value.
			cmd.AddNewParameter("@tstamp", DbType.DateTime, 0, dtmTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
			cmd.AddNewParameterInteger("@mc", DbType.Int32, UtilityFunctions.ConvertDynamicToNullableInt(varMC), ParameterDirection.Input);
			cmd.AddNewParameter("@flags", DbType.AnsiString, clngDBFieldLength_DataPoints_Flags, strFlags, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// dtmNextExpectedUpdate goes through ConvertDynamicToNullableDateTime before binding,
			// unlike dtmTStamp, which is bound as given.
			cmd.AddNewParameter("@nextUpdate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmNextExpectedUpdate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@writeToHistory", DbType.Boolean, blnWriteToHistory, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UpdateCurrentDataRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0576", "Update CurrentData record");
		}
		catch (Exception e)
		{
			// The message text reads Err.Number and Err.Description, which is why SetError on the
			// caught exception comes first; every catch in this class uses the same order.
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0202: Cannot update CurrentData record; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateCurrentDataRet = false;
		}
		finally
		{
			// Command then connection are disposed on every path; the null-conditional calls cover
			// an exception thrown before either was created.
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentDataRet;
	}
	
	public bool UpdateCurrentDataMultiple(string strSiteID, string strNewDataXml, DateTime dtmNextExpectedUpdate)
	{
		bool UpdateCurrentDataMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentDataMultipleRet = false;
		try
		{
			mobjStatBuilder_UpdateCurrentDataMultiple.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentDataMultipleR4");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xNewData", DbType.String, -1, strNewDataXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@nextUpdate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmNextExpectedUpdate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UpdateCurrentDataMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0577", "Update CurrentData records");
			// StopTiming appears both here and in the catch, so the timing is closed once on
			// whichever path runs.
			mobjStatBuilder_UpdateCurrentDataMultiple.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0288: Cannot update CurrentData records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateCurrentDataMultiple.StopTiming(null);
			UpdateCurrentDataMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentDataMultipleRet;
	}
	
	public bool UpdateCurrentHealthMultiple(string strSiteID, string strNewDataXml)
	{
		bool UpdateCurrentHealthMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentHealthMultipleRet = false;
		try
		{
			mobjStatBuilder_UpdateCurrentHealthMultiple.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentHealthMultiple");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xData", DbType.String, -1, strNewDataXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateCurrentHealthMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0730", "Update CurrentHealth records");
			mobjStatBuilder_UpdateCurrentHealthMultiple.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0731: Cannot update CurrentHealth records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateCurrentHealthMultiple.StopTiming(null);
			UpdateCurrentHealthMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentHealthMultipleRet;
	}
	
	/// <summary>
	/// Reads the site's current health rows through csp_GetCurrentHealth_Basic on a read-only
	/// connection. If loading fails, a message is raised but the collection is still returned,
	/// possibly empty. The method returns null only when an exception reaches the catch.
	/// </summary>
	public Collection6 GetCurrentHealthBasic(string strSiteID)
	{
		Collection6 GetCurrentHealthBasicRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		GetCurrentHealthBasicRet = null;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			mobjStatBuilder_GetCurrentHealthBasic.StartTiming(mobjMain);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetCurrentHealth_Basic");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// @clock is declared as an output parameter with no input value; the rows themselves
			// come back through the reader in the load helper.
			cmd.AddNewParameter("@clock", DbType.DateTime, ParameterDirection.Output);
			// The helper executes the command and disposes it, so the command must be fully
			// parameterized before this call.
			if (! LoadCurrentHealthBasicRecordsIntoCollection(strSiteID, cmd, ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0734: Cannot load CurrentHealth records");
			}

			GetCurrentHealthBasicRet = objCol;
			mobjStatBuilder_GetCurrentHealthBasic.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0735: Cannot load CurrentHealth records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetCurrentHealthBasic.StopTiming(null);
			GetCurrentHealthBasicRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetCurrentHealthBasicRet;
	}
	
	/// <summary>
	/// Gets its own connection from the wrapper, with the site ID trimmed for the connection-string
	/// lookup, and runs the caller's command on it. It has no catch, so exceptions reach the
	/// caller's handler after the finally has disposed the reader, command and connection. It
	/// returns false when execution reports failure, and otherwise the recordset loader's result.
	/// </summary>
	private bool LoadCurrentHealthBasicRecordsIntoCollection(string strSiteID, DbCommand cmd, ref Collection6 col)
	{
		DbConnection objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
		IDataReader dr = null;
		try
		{
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0736"))
			{
				return CurrentHealthRecordsetLoaderFunctions.LoadCurrentHealthBasicRecordsFromRecordset(mobjMain, dr, ref col);
			}
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return false;
	}
	/// <summary>
	/// Writes one IO channel value through csp_UpdateCurrentIO2. The IO ID is bound as ANSI text of
	/// length 50, the numeric value is converted to a nullable decimal with the NValue precision
	/// and scale, and blnIsHDR travels as a boolean. It returns the executor's bool, or false after
	/// reporting an exception.
	/// </summary>
	public bool UpdateCurrentIO(string strSiteID, string strIOID, bool blnIsHDR, DateTime dtmTStamp, object varNValue, string strXValue)
	{
		bool UpdateCurrentIORet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentIORet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentIO2");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@ioID", DbType.AnsiString, 50, strIOID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@tstamp", DbType.DateTime, 0, dtmTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
			cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@isHDR", DbType.Boolean, blnIsHDR, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UpdateCurrentIORet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0578", "Update CurrentIO record");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0203: Cannot update CurrentIO record; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateCurrentIORet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentIORet;
	}
	
	public bool UpdateCurrentIOMultiple(string strSiteID, string strNewIOXml)
	{
		bool UpdateCurrentIOMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentIOMultipleRet = false;
		try
		{
			mobjStatBuilder_UpdateCurrentIOMultiple.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentIOMultipleR2");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xNewIO", DbType.String, -1, strNewIOXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateCurrentIOMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0579", "Update CurrentIO records");
			mobjStatBuilder_UpdateCurrentIOMultiple.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0200: Cannot update CurrentIO records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateCurrentIOMultiple.StopTiming(null);
			UpdateCurrentIOMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentIOMultipleRet;
	}
	
	public bool ClearCurrentIO(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearCurrentIORet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearCurrentIORet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearCurrentIO");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// Raises the command timeout to 120 seconds for this bulk delete; the other Clear*
			// methods and the old-record deletes set the same value.
			cmd.CommandTimeout = 120;
			ClearCurrentIORet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0580", "Delete CurrentIO records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0371: Cannot delete CurrentIO records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearCurrentIORet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearCurrentIORet;
	}
	
	/// <summary>
	/// The three overloads only fill defaults for GetCurrentIORecordsCore. The first two pass
	/// EmptyDate for no earliest time stamp, an empty IO ID list and no record IDs. The third
	/// always includes HDR channels and lets the caller choose the ID list and whether record IDs
	/// are returned.
	/// </summary>
	public Collection6 GetCurrentIORecords(string strSiteID, bool blnIncludeHDRChannels)
	{
		return GetCurrentIORecordsCore(strSiteID, VB6Helpers.EmptyDate, "", false, blnIncludeHDRChannels);
	}
	
	public Collection6 GetCurrentIORecords2(string strSiteID, bool blnIncludeHDRChannels, DateTime dtmEarliestTStamp)
	{
		return GetCurrentIORecordsCore(strSiteID, dtmEarliestTStamp, "", false, blnIncludeHDRChannels);
	}
	
	public Collection6 GetCurrentIORecords3(string strSiteID, DateTime dtmEarliestTStamp, string strIOIDList, bool blnReturnRecordIDs)
	{
		return GetCurrentIORecordsCore(strSiteID, dtmEarliestTStamp, strIOIDList, blnReturnRecordIDs, true);
	}
	
	/// <summary>
	/// Shared reader for current IO: it binds five filter parameters to csp_GetCurrentIO2 on a
	/// read-only connection and lets the load helper fill a collection keyed by IOID. A failed load
	/// raises DBIL-0215 yet still returns the collection; the method returns null only after an
	/// exception.
	/// </summary>
	private Collection6 GetCurrentIORecordsCore(string strSiteID, DateTime dtmEarliestTStamp, string strIOIDList, bool blnReturnRecordIDs, bool blnIncludeHDRChannels)
	{
		Collection6 GetCurrentIORecordsCoreRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		GetCurrentIORecordsCoreRet = null;
		try
		{
			mobjStatBuilder_GetCurrentIORecordsCore.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetCurrentIO2");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@earliestTStamp", DbType.DateTime, 0, dtmEarliestTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@ioIDs", DbType.AnsiString, -1, strIOIDList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@returnRecordIDs", DbType.Boolean, blnReturnRecordIDs, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@includeHDRChannels", DbType.Boolean, blnIncludeHDRChannels, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			if (!LoadCurrentIORecordsIntoCollection(strSiteID, cmd, ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0215: Cannot load CurrentIO records");
			}

			GetCurrentIORecordsCoreRet = objCol;
			mobjStatBuilder_GetCurrentIORecordsCore.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0216: Cannot load CurrentIO records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetCurrentIORecordsCore.StopTiming(null);
			GetCurrentIORecordsCoreRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetCurrentIORecordsCoreRet;
	}
	
	/// <summary>
	/// Runs the prepared command on a trimmed-site connection and turns each row into a
	/// RealtimeCurrentIO. A null collection passed in is replaced with a new one. It returns true
	/// once the reader is drained, and false only when execution reports failure. The reader,
	/// command and connection are disposed in the finally.
	/// </summary>
	private bool LoadCurrentIORecordsIntoCollection(string strSiteID, DbCommand cmd, ref Collection6 col)
	{
		DbConnection objCN = default;
		IDataReader dr = null;
		var objRCI = default(RealtimeCurrentIO);
		
		if(col == null) {
			col = new Collection6();
		}
		
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0581"))
			{
				while (dr.Read())
				{
					objRCI = new RealtimeCurrentIO();
					LoadCurrentIOObjectFromCurrentRecord(objRCI, dr);
					try
					{
						// Each item is keyed by its IOID. If Add throws, for example because
						// another row already used that key, the inner catch reports that one row
						// and clears Err. The loop then goes on, so a single bad row never stops
						// the load.
						col.Add(objRCI, objRCI.IOID);
					}
					catch (Exception e)
					{
						e.SetError();
						mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0217: Cannot load CurrentIO record; "  + Err.Number.CStr() + ", " + Err.Description);
						Err.Clear();
					}
				}
				dr.Close();
				return true;
			}
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return false;
	}
	
	/// <summary>
	/// Column order is fixed by the procedure's result set: 0 record GUID, 1 site ID (trimmed), 2
	/// IO ID, 3 time stamp, 4 numeric value, 5 extended value.
	/// </summary>
	private void LoadCurrentIOObjectFromCurrentRecord(RealtimeCurrentIO rci, IDataReader dr)
	{
		rci.RecordGUID = dr.GetGuidSafeAsString(0);
		rci.SiteID = dr.GetStringSafe(1)?.Trim();
		rci.IOID = dr.GetStringSafe(2);
		// A NULL time stamp comes back as a null nullable and becomes default(DateTime) through
		// GetValueOrDefault.
		rci.TStamp = dr.GetDateTimeSafe(3).GetValueOrDefault();
		// GetValue is not typed, so a NULL numeric value arrives as DBNull.Value rather than null.
		rci.NValue = dr.GetValue(4);
		rci.XValue = dr.GetStringSafe(5);
	}
	
	/// <summary>
	/// Row-set counterparts of GetCurrentIORecords with the same defaults. They call the same
	/// procedure but return the raw rows as a two-dimensional array wrapped in a CurrentIORowSet
	/// instead of building one object per row.
	/// </summary>
	public CurrentIORowSet GetCurrentIORowSet(string strSiteID, bool blnIncludeHDRChannels)
	{
		return GetCurrentIORowSetCore(strSiteID, VB6Helpers.EmptyDate, "", false, blnIncludeHDRChannels);
	}
	
	public CurrentIORowSet GetCurrentIORowSet2(string strSiteID, bool blnIncludeHDRChannels, DateTime dtmEarliestTStamp)
	{
		return GetCurrentIORowSetCore(strSiteID, dtmEarliestTStamp, "", false, blnIncludeHDRChannels);
	}
	
	public CurrentIORowSet GetCurrentIORowSet3(string strSiteID, DateTime dtmEarliestTStamp, string strIOIDList, bool blnReturnRecordIDs)
	{
		return GetCurrentIORowSetCore(strSiteID, dtmEarliestTStamp, strIOIDList, blnReturnRecordIDs, true);
	}
	
	/// <summary>
	/// Executes csp_GetCurrentIO2 directly, without a load helper, and hands the reader's rows to a
	/// CurrentIORowSet. Unlike the collection readers, it never returns null after the row set
	/// exists. On failure it returns the row set as it stands, with a raised message.
	/// </summary>
	private CurrentIORowSet GetCurrentIORowSetCore(string strSiteID, DateTime dtmEarliestTStamp, string strIOIDList, bool blnReturnRecordIDs, bool blnIncludeHDRChannels)
	{
		CurrentIORowSet GetCurrentIORowSetCoreRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		CurrentIORowSet objRowSet = null;
		object[,] objRows;
		try
		{
			mobjStatBuilder_GetCurrentIORowSetCore.StartTiming(mobjMain);
			objRowSet = new CurrentIORowSet();
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetCurrentIO2");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@earliestTStamp", DbType.DateTime, 0, dtmEarliestTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@ioIDs", DbType.AnsiString, -1, strIOIDList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@returnRecordIDs", DbType.Boolean, blnReturnRecordIDs, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@includeHDRChannels", DbType.Boolean, blnIncludeHDRChannels, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0582"))
			{
				// GetRows collects all remaining rows as object[rows, columns]; a null result
				// still sets the row set up, with null.
				objRows = dr.GetRows();
				if (objRows == null)
				{
					objRowSet.Setup(null);
				}
				else
				{
					objRowSet.Setup(objRows);
				}
				dr.Close();
			}
			else
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0505: Cannot load CurrentIO rows");
			}
			// The command is detached from its connection before both are disposed in the finally.
			cmd.Connection = null;
			GetCurrentIORowSetCoreRet = objRowSet;
			mobjStatBuilder_GetCurrentIORowSetCore.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0506: Cannot load CurrentIO rows; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetCurrentIORowSetCore.StopTiming(null);
			// Returns objRowSet here instead of null. It is null only if the exception came from
			// StartTiming, before the row set was constructed.
			GetCurrentIORowSetCoreRet = objRowSet;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetCurrentIORowSetCoreRet;
	}
	
	/// <summary>
	/// Writes one UI item through csp_UpdateCurrentUI. Class, item ID and item name are bound with
	/// their Realtime field-length constants. The name is Unicode (DbType.String) while class and
	/// ID are ANSI, and the XML-style value has no length limit (-1).
	/// </summary>
	public bool UpdateCurrentUI(string strSiteID, string strUIClass, string strItemID, string strItemName, string  strXValue)
	{
		bool UpdateCurrentUIRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentUIRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentUI");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@uiClass", DbType.AnsiString, clngDBFieldLength_Realtime_UIClass, strUIClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@itemID", DbType.AnsiString, clngDBFieldLength_Realtime_UIItemID, strItemID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@itemName", DbType.String, clngDBFieldLength_Realtime_UIItemName, strItemName, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateCurrentUIRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0583", "Update CurrentUI record");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0366: Cannot update CurrentUI record; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateCurrentUIRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentUIRet;
	}
	
	public bool UpdateCurrentUIMultiple(string strSiteID, string strNewDataXml)
	{
		bool UpdateCurrentUIMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateCurrentUIMultipleRet = false;
		try
		{
			mobjStatBuilder_UpdateCurrentUIMultiple.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateCurrentUIMultiple");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xNewData", DbType.String, -1, strNewDataXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateCurrentUIMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0584", "Update CurrentUI records");
			mobjStatBuilder_UpdateCurrentUIMultiple.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0367: Cannot update CurrentUI records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateCurrentUIMultiple.StopTiming(null);
			UpdateCurrentUIMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateCurrentUIMultipleRet;
	}
	
	/// <summary>
	/// Deletes the UI rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout; returns false on execution failure
	/// or after a reported exception.
	/// </summary>
	public bool ClearCurrentUI(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearCurrentUIRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearCurrentUIRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearCurrentUI");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearCurrentUIRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0585", "Delete CurrentUI records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0372: Cannot delete CurrentUI records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearCurrentUIRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearCurrentUIRet;
	}
	
	/// <summary>
	/// GetCurrentUIRecords1 asks for every item of one UI class by passing an empty ID list;
	/// GetCurrentUIRecords2 narrows to the given item IDs.
	/// </summary>
	public Collection6 GetCurrentUIRecords1(string strSiteID, string strUIClass)
	{
		return GetCurrentUIRecordsCore(strSiteID, strUIClass, "");
	}
	
	public Collection6 GetCurrentUIRecords2(string strSiteID, string strUIClass, string strIDList)
	{
		return GetCurrentUIRecordsCore(strSiteID, strUIClass, strIDList);
	}
	
	/// <summary>
	/// Binds site, UI class and item-ID list to csp_GetCurrentUI on a read-only connection and
	/// fills a collection keyed by ItemID. As with the IO reader, a failed load still returns the
	/// collection, and null comes back only after an exception.
	/// </summary>
	private Collection6 GetCurrentUIRecordsCore(string strSiteID, string strUIClass, string strIDList)
	{
		Collection6 GetCurrentUIRecordsCoreRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		GetCurrentUIRecordsCoreRet = null;
		try
		{
			mobjStatBuilder_GetCurrentUIRecordsCore.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetCurrentUI");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@uiClass", DbType.AnsiString, clngDBFieldLength_Realtime_UIClass, strUIClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@itemIDs", DbType.String, -1, strIDList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			if (!LoadCurrentUIRecordsIntoCollection(strSiteID, cmd, ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0368: Cannot load CurrentUI records");
			}

			GetCurrentUIRecordsCoreRet = objCol;
			mobjStatBuilder_GetCurrentUIRecordsCore.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0369: Cannot load CurrentUI records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetCurrentUIRecordsCore.StopTiming(null);
			GetCurrentUIRecordsCoreRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetCurrentUIRecordsCoreRet;
	}
	
	/// <summary>
	/// Same flow as the IO loader: it uses a trimmed-site connection, replaces a null collection
	/// with a new one, and maps one RealtimeCurrentUI per row. Each item is keyed by ItemID, and a
	/// failing Add is reported per row and skipped. It returns false only when execution fails.
	/// </summary>
	private bool LoadCurrentUIRecordsIntoCollection(string strSiteID, DbCommand cmd, ref Collection6 col)
	{
		DbConnection objCN = default;
		IDataReader dr = null;
		var objRCI = default(RealtimeCurrentUI);
		
		if(col == null) {
			col = new Collection6();
		}
		
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0586"))
			{
				while (dr.Read())
				{
					objRCI = new RealtimeCurrentUI();
					LoadCurrentUIObjectFromCurrentRecord(objRCI, dr);
					try
					{
						col.Add(objRCI, objRCI.ItemID);
					}
					catch (Exception e)
					{
						e.SetError();
						mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0370: Cannot load CurrentUI record; "  + Err.Number.CStr() + ", " + Err.Description);
						Err.Clear();
					}
				}
				dr.Close();
				return true;
			}
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return false;
	}
	
	/// <summary>
	/// The UI result set has its own column order: 0 site ID (trimmed), 1 UI class, 2 item ID, 3
	/// item name, 4 extended value, 5 modification date, and the record GUID last at 6.
	/// </summary>
	private void LoadCurrentUIObjectFromCurrentRecord(RealtimeCurrentUI rci, IDataReader dr)
	{
		rci.SiteID = dr.GetStringSafe(0)?.Trim();
		rci.UIClass = dr.GetStringSafe(1);
		rci.ItemID = dr.GetStringSafe(2);
		rci.ItemName = dr.GetStringSafe(3);
		rci.XValue = dr.GetStringSafe(4);
		rci.ModDate = dr.GetDateTimeSafe(5).GetValueOrDefault();
		rci.RecordGUID = dr.GetGuidSafeAsString(6);
	}
	
	/// <summary>
	/// Builds the arguments for UpdateMsgState from a message object. UpdateMsgState catches its
	/// own database errors, so this catch mainly covers failures while reading objRecord's
	/// properties, such as a null record.
	/// </summary>
	public bool UpdateMsgState_Internal(IRealtimeMsg objRecord, bool blnUpdateState, bool blnUpdateResponseXValue)
	{
		bool UpdateMsgState_InternalRet = default;
		bool blnRet = default;
		try
		{
			// When the response is not being updated, "" is sent in place of the record's
			// ResponseXValue. The update flags are passed on as well, so the procedure can tell
			// which columns to change.
			if (!blnUpdateResponseXValue)
			{
				blnRet = UpdateMsgState(objRecord.SiteID, objRecord.RecordGUID, objRecord.State, "", blnUpdateState, blnUpdateResponseXValue);
			}
			else
			{
				blnRet = UpdateMsgState(objRecord.SiteID, objRecord.RecordGUID, objRecord.State, objRecord.ResponseXValue, blnUpdateState, blnUpdateResponseXValue);
			}
			UpdateMsgState_InternalRet = blnRet;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0204: Cannot update Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateMsgState_InternalRet = false;
		}
		return UpdateMsgState_InternalRet;
	}
	/// <summary>
	/// Same as UpdateMsgState_Internal, but it carries the record's plain ResponseValue through
	/// UpdateMsgState2 instead of the extended ResponseXValue.
	/// </summary>
	public bool UpdateMsgState2_Internal(IRealtimeMsg objRecord, bool blnUpdateState, bool blnUpdateResponseValue)
	{
		bool UpdateMsgState2_InternalRet = default;
		bool blnRet = default;
		try
		{
			if (!blnUpdateResponseValue)
			{
				blnRet = UpdateMsgState2(objRecord.SiteID, objRecord.RecordGUID, objRecord.State, "", blnUpdateState, blnUpdateResponseValue);
			}
			else
			{
				blnRet = UpdateMsgState2(objRecord.SiteID, objRecord.RecordGUID, objRecord.State, objRecord.ResponseValue, blnUpdateState, blnUpdateResponseValue);
			}
			UpdateMsgState2_InternalRet = blnRet;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0525: Cannot update Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateMsgState2_InternalRet = false;
		}
		return UpdateMsgState2_InternalRet;
	}
	public bool UpdateMsgState(string strSiteID, string strRecordGUID, string strState, string strResponseXValue, bool blnUpdateState, bool blnUpdateResponseXValue)
	{
		bool UpdateMsgStateRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateMsgStateRet = false;
		try
		{
			mobjStatBuilder_UpdateMsgState.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateMessage");
			cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@state", DbType.AnsiString, 255, strState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xResponse", DbType.String, -1, strResponseXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@updateState", DbType.Boolean, blnUpdateState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@updateResponse", DbType.Boolean, blnUpdateResponseXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UpdateMsgStateRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0587", "Update Message record");
			mobjStatBuilder_UpdateMsgState.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0205: Cannot update Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateMsgState.StopTiming(null);
			UpdateMsgStateRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateMsgStateRet;
	}
	public bool UpdateMsgState2(string strSiteID, string strRecordGUID, string strState, string strResponseValue, bool blnUpdateState, bool blnUpdateResponseValue)
	{
		bool UpdateMsgState2Ret = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateMsgState2Ret = false;
		try
		{
			mobjStatBuilder_UpdateMsgState.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateMessage2");
			cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@state", DbType.AnsiString, 255, strState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@response", DbType.String, -1, strResponseValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@updateState", DbType.Boolean, blnUpdateState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@updateResponse", DbType.Boolean, blnUpdateResponseValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UpdateMsgState2Ret = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0588", "Update Message record");
			mobjStatBuilder_UpdateMsgState.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0526: Cannot update Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateMsgState.StopTiming(null);
			UpdateMsgState2Ret = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateMsgState2Ret;
	}
	
	public bool UpdateMsgsState(string strSiteID, string strCommaDelimitedRecordIdList, string strState)
	{
		bool UpdateMsgsStateRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateMsgsStateRet = false;
		try
		{
			mobjStatBuilder_UpdateMsgsState.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateMessagesState");
			cmd.AddNewParameter("@recordIDs", DbType.String, -1, strCommaDelimitedRecordIdList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@state", DbType.AnsiString, 255, strState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateMsgsStateRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0589", "Update State of Message records");
			mobjStatBuilder_UpdateMsgsState.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0481: Cannot update State of Message records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_UpdateMsgsState.StopTiming(null);
			UpdateMsgsStateRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateMsgsStateRet;
	}
	
	/// <summary>
	/// Convenience form of CreateMsgRecord2 that passes EmptyDate for the do-not-process-before
	/// time.
	/// </summary>
	public bool CreateMsgRecord(ref string strRecordGUID, string strSiteID, string strMsgClass, string strMsgXValue, string strSource,
			string strDestination, string strRecordSource)
	{
		return CreateMsgRecord2(ref strRecordGUID, strSiteID, strMsgClass, strMsgXValue, strSource, strDestination, strRecordSource, VB6Helpers.EmptyDate);
	}
	
	/// <summary>
	/// Inserts a message through csp_InsertMessageR2 and reads the new record's GUID from the first
	/// column of the first result row into strRecordGUID. It returns true whenever execution
	/// succeeds, even if no row came back. In that case a message is raised and strRecordGUID keeps
	/// the caller's value.
	/// </summary>
	public bool CreateMsgRecord2(ref string strRecordGUID, string strSiteID, string strMsgClass, string strMsgXValue, string strSource,
			string strDestination, string strRecordSource, DateTime dtmDoNotProcessBefore)
	{
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_InsertMessageR2");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgClass", DbType.AnsiString, 50, strMsgClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgXValue", DbType.String, -1, strMsgXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@source", DbType.AnsiString, 50, strSource, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@destination", DbType.AnsiString, 50, strDestination, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// New messages always start with a NULL state; callers cannot choose the initial
			// state.
			cmd.AddNewParameter("@state", DbType.AnsiString, 255, VB6Helpers.Null, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@recordSource", DbType.AnsiString, 255, strRecordSource, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// dtmDoNotProcessBefore is converted to a nullable date before binding.
			cmd.AddNewParameter("@doNotProcessBefore", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmDoNotProcessBefore), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0590"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0206: Unexpected result while saving Message record; GUID not returned");
				}
				else
				{
					strRecordGUID = dr.GetGuidSafeAsString(0);
				}
				dr.Close();
				return true;
			}
			return false;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0207: Cannot save Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			return false;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
	}
	
	/// <summary>
	/// Insert variant through csp_InsertMessageNonDuplicate, with no source, destination or
	/// processing-delay parameters. The GUID handling is the same as CreateMsgRecord2: true when
	/// execution succeeds, even with no returned row, and strRecordGUID is set only when a row is
	/// read.
	/// </summary>
	public bool CreateMsgRecordNonDuplicate(ref string strRecordGUID, string strSiteID, string strMsgClass, string strMsgXValue, string strRecordSource)
	{
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_InsertMessageNonDuplicate");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgClass", DbType.AnsiString, 50, strMsgClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgXValue", DbType.String, -1, strMsgXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@state", DbType.AnsiString, 255, VB6Helpers.Null, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@recordSource", DbType.AnsiString, 255, strRecordSource, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0718"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0719: Unexpected result while saving Message record; no result returned");
				}
				else
				{
					strRecordGUID = dr.GetGuidSafeAsString(0);
				}
				dr.Close();
				// Setting dr to null after Close makes the finally skip disposing this reader.
				dr = null;
				return true;
			}
			return false;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0720: Cannot save Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			return false;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
	}
	
	/// <summary>
	/// Deletes one message by record GUID through csp_DeleteMessage. The string GUID is converted
	/// with ConvertStringToGuid before binding, and the site ID only picks the connection.
	/// </summary>
	public bool DeleteMsgRecord(string strSiteID, string strRecordGUID)
	{
		bool DeleteMsgRecordRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_DeleteMessage");
			cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			DeleteMsgRecordRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0591", "Delete Message record");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0208: Cannot delete Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			DeleteMsgRecordRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return DeleteMsgRecordRet;
	}
	
	/// <summary>
	/// Fetches one message by GUID through csp_GetMessageR3 on a read-only connection. It passes an
	/// empty expected type, so the loader accepts whatever message class the row has. It returns
	/// the first loaded record, or null when no row matched or an exception occurred.
	/// </summary>
	public IRealtimeMsg GetMessageRecord(string  strSiteID, string strGUID)
	{
		IRealtimeMsg GetMessageRecordRet = default;
		IRealtimeMsg objMsgRec = null;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		GetMessageRecordRet = null;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetMessageR3");
			cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strGUID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			if (!LoadMessageRecordsIntoCollection(strSiteID, cmd, "", ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0218: Cannot load Message record");
			}
			// The Count check comes first because indexing an empty collection would throw; index
			// 1 is the first item in this VB6-style collection.
			if (objCol.Count != 0)
			{
				objMsgRec = (IRealtimeMsg) objCol[1];
			}
			GetMessageRecordRet = objMsgRec;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0219: Cannot load Message record; "  + Err.Number.CStr() + ", " + Err.Description);
			GetMessageRecordRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetMessageRecordRet;
	}
	
	/// <summary>
	/// Asks the core for at most one new message and returns it, or null. If the procedure still
	/// returns more than one, DBIL-0428 is raised with the count and the first record is used
	/// anyway.
	/// </summary>
	[VB6Annotation(ParamDefaultValues = new object[] { null, null, "", "", "", "" })]
	public IRealtimeMsg GetNewMessageRecord(string strSiteID, string strMsgClass, string strExpectedMsgType = "", string strNewState = "",
			string strSource = "", string strDestination = "")
	{
		Collection6 objCol = new Collection6();
		IRealtimeMsg objRet = null;
		IRealtimeMsg GetNewMessageRecordRet = default;
		try
		{
			objCol = GetNewMessageRecordsCore(strSiteID, strMsgClass, strExpectedMsgType, strNewState, strSource, strDestination, 1);
			if ((objCol != null) && (objCol.Count != 0))
			{
				if (objCol.Count > 1)
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0428: Found " + objCol.Count.CStr() + " message records, but expected 1");
				}
				objRet = (IRealtimeMsg) objCol[1];
			}
			GetNewMessageRecordRet = objRet;
			mobjStatBuilder_GetNewMessageRecords.StopTiming(null);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0429: Cannot load Message records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetNewMessageRecords.StopTiming(null);
			GetNewMessageRecordRet = null;
		}
		return GetNewMessageRecordRet;
	}
	
	/// <summary>
	/// Thin wrapper that exposes GetNewMessageRecordsCore with optional filters. It returns the
	/// core's collection, which is null when the core or this wrapper caught an exception.
	/// </summary>
	[VB6Annotation(ParamDefaultValues = new object[] { null, null, "", "", "", "", 0 })]
	public Collection6 GetNewMessageRecords(string strSiteID, string strMsgClass, string strExpectedMsgType = "", string strNewState = "",
			string strSource = "", string strDestination = "", int lngMaxRecordsToReturn = 0)
	{
		Collection6 GetNewMessageRecordsRet = default;
		try
		{
			GetNewMessageRecordsRet = GetNewMessageRecordsCore(strSiteID, strMsgClass, strExpectedMsgType, strNewState, strSource, strDestination, lngMaxRecordsToReturn);
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0430: Cannot load Message records; "  + Err.Number.CStr() + ", " + Err.Description);
			GetNewMessageRecordsRet = null;
		}
		return GetNewMessageRecordsRet;
	}
	
	/// <summary>
	/// Builds the csp_GetNewMessagesAndSetStateR4 call with class, new state, source, destination
	/// and a row cap, then loads the rows with the expected-type filter. It is timed under the
	/// GetNewMessageRecords builder. A failed load raises DBIL-0210 but still returns the
	/// collection, and the method returns null only after an exception.
	/// </summary>
	private Collection6 GetNewMessageRecordsCore(string strSiteID, string strMsgClass, string strExpectedMsgType, string strNewState,
			string strSource, string strDestination, int lngMaxRecordsToReturn)
	{
		Collection6 GetNewMessageRecordsCoreRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		GetNewMessageRecordsCoreRet = null;
		try
		{
			mobjStatBuilder_GetNewMessageRecords.StartTiming(mobjMain);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetNewMessagesAndSetStateR4");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgClass", DbType.AnsiString, 50, strMsgClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@newState", DbType.AnsiString, 255, strNewState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@source", DbType.AnsiString, 50, strSource, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@destination", DbType.AnsiString, 50, strDestination, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			// The row cap is bound with the ReplaceZeroWithNull option, so the default of 0 is
			// meant as no cap, while GetNewMessageRecord passes 1.
			cmd.AddNewParameterInteger("@topCount", DbType.Int32, lngMaxRecordsToReturn, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);
			if (!LoadMessageRecordsIntoCollection(strSiteID, cmd, strExpectedMsgType, ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0210: Cannot load Message records");
			}

			mobjStatBuilder_GetNewMessageRecords.StopTiming(null);
			GetNewMessageRecordsCoreRet = objCol;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0211: Cannot load Message records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetNewMessageRecords.StopTiming(null);
			GetNewMessageRecordsCoreRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetNewMessageRecordsCoreRet;
	}
	
	/// <summary>
	/// Runs the message query on a trimmed-site connection and adds one IRealtimeMsg per accepted
	/// row, without keys, in reader order. Rows that the mapper rejects by message type come back
	/// as null and are skipped. A failing Add is reported and skipped without ending the loop.
	/// </summary>
	private bool LoadMessageRecordsIntoCollection(string strSiteID, DbCommand cmd, string strExpectedMsgType, ref Collection6 col)
	{
		DbConnection objCN = default;
		IDataReader dr = null;
		IRealtimeMsg objMsgRec = null;
		
		if(col == null) {
			col = new Collection6();
		}

		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0592"))
			{
				while (dr.Read())
				{
					objMsgRec = LoadMessageRecordObjectFromCurrentRecord(dr, strExpectedMsgType);
					if (objMsgRec != null)
					{
						try
						{
							col.Add(objMsgRec);
						}
						catch (Exception e)
						{
							e.SetError();
							mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0212: Cannot load Message record; "  + Err.Number.CStr() + ", " + Err.Description);
							Err.Clear();
						}
					}
				}
				dr.Close();
				return true;
			}
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return false;
	}
	
	/// <summary>
	/// Maps one message row and applies the optional type filter. With an empty expected type,
	/// every row becomes a RealtimeMsg. Otherwise a row is kept only if its class passes one of
	/// three text tests, and a row that fails all three raises DBIL-0213 and yields null. Columns:
	/// 0 GUID, 1 site, 2 class, 3 extended value, 4 source, 5 destination, 6 state, 7 extended
	/// response, 8 response, 9 record source, 10 creation time.
	/// </summary>
	private IRealtimeMsg LoadMessageRecordObjectFromCurrentRecord(IDataReader dr, string strExpectedMsgType)
	{
		IRealtimeMsg objRealtimeMsgRet = default;
		var objMsgRet = default(IRealtimeMsg);
		string strMsgClass;
		string strRecordGUID;
		
		strMsgClass = dr.GetStringSafe(2);
		strRecordGUID = dr.GetGuidSafeAsString(0);		
		if (Len(strExpectedMsgType) != 0)
		{
			// The class is accepted if it equals the expected text ignoring case, appears inside
			// it (for example class "Alarm" within expected "Alarm,Event"), or matches it as a
			// Like pattern (for example "CmdStart" against "Cmd*"). Only a class failing all three
			// tests is rejected.
			if ((StrComp(strExpectedMsgType, strMsgClass, Microsoft.VisualBasic.CompareMethod.Text) != 0) && (Instr(1, strExpectedMsgType, strMsgClass, Microsoft.VisualBasic.CompareMethod.Text) == 0) && (!Like(strMsgClass, strExpectedMsgType, false)))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0213: Cannot load Message record; message type '" + strMsgClass + "' is not an expected value (" + strExpectedMsgType + ") RecID=" + strRecordGUID);
				return null;
			}
			objMsgRet = GetNewInstanceOfSpecificMessageRecord(strMsgClass);
		}
		else
		{
			objMsgRet = new RealtimeMsg();
		}
		if (objMsgRet != null)
		{
			objMsgRet.RecordGUID = strRecordGUID;
			objMsgRet.SiteID = dr.GetStringSafe(1)?.Trim();
			objMsgRet.MsgClass = strMsgClass;
			objMsgRet.MsgXValue = dr.GetStringSafe(3);
			objMsgRet.Source = dr.GetStringSafe(4);
			objMsgRet.Destination = dr.GetStringSafe(5);
			objMsgRet.State = dr.GetStringSafe(6);
			objMsgRet.ResponseXValue = dr.GetStringSafe(7);
			objMsgRet.ResponseValue = dr.GetStringSafe(8);
			objMsgRet.RecordSource = dr.GetStringSafe(9);
			objMsgRet.RecordCreationTime = dr.GetDateTimeSafe(10).GetValueOrDefault();
		}

		objRealtimeMsgRet = objMsgRet;
		return objRealtimeMsgRet;
	}
	
	/// <summary>
	/// Returns a plain RealtimeMsg for any type string; the argument does not change the result.
	/// </summary>
	private IRealtimeMsg GetNewInstanceOfSpecificMessageRecord(string strExpectedMsgType)
	{
		return new RealtimeMsg();
	}
	
	/// <summary>
	/// Deletes the message rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout; returns false on failure after
	/// reporting it.
	/// </summary>
	public bool ClearMessages(string strSiteIDForConnectionStr, string strSiteIDForQuery)
	{
		bool ClearMessagesRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearMessagesRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearMessages");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearMessagesRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0593", "Delete Messages records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0419: Cannot delete Messages records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearMessagesRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearMessagesRet;
	}
	
	/// <summary>
	/// Deletes messages of one class older than dtmEarliestDateToKeep, optionally including rows
	/// whose state is NULL, and reports how many were removed through varCountOfRecordsDeleted. It
	/// returns true only when the result row with the count was read.
	/// </summary>
	[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, false, null })]
	public bool DeleteOldMessageRecords(string strSiteID, string strMsgClass, DateTime dtmEarliestDateToKeep, bool blnDeleteRecordsWithNullState, ref decimal varCountOfRecordsDeleted)
	{
		bool DeleteOldMessageRecordsRet = default;
		bool blnSucceeded = false;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		Boolean success;
		try
		{
			// -1 marks an unknown count. It stays -1 when execution fails or no row comes back, so
			// callers can tell "unknown" from "0 deleted".
			varCountOfRecordsDeleted = -1;
			mobjStatBuilder_DeleteOldMessageRecords.StartTiming(null);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_DeleteOldMessagesR3");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@msgClass", DbType.AnsiString, 50, strMsgClass, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@earliestDateToKeep", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmEarliestDateToKeep), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@deleteRecordsWithNullState", DbType.Boolean, blnDeleteRecordsWithNullState, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.CommandTimeout = 120;
			// NOTE: Use of OUT or INPUT/OUTPUT parameters can cause problems with the Microsoft OLEDB provider,
			// MSDAORA, so this method invokes a SQL Server stored procedure that
			// returns the desired return value as the first item on its resultset.
			success = UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0594");
			if (success)
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0266: Cannot determine number of records deleted");
				}
				else
				{
					// A NULL count becomes 0 through GetValueOrDefault, and reading this row is
					// what sets the success flag.
					varCountOfRecordsDeleted = dr.GetDecimalSafe(0).GetValueOrDefault();
					blnSucceeded = true;
				}
				dr.Close();
			}
			mobjStatBuilder_DeleteOldMessageRecords.StopTiming(mobjMain);
			DeleteOldMessageRecordsRet = blnSucceeded;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0267: Cannot delete old message records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_DeleteOldMessageRecords.StopTiming(mobjMain);
			DeleteOldMessageRecordsRet = false;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return DeleteOldMessageRecordsRet;
	}
	
	
	/// <summary>
	/// Reads the database server's current time through csp_GetClock. EmptyDate is returned when
	/// execution fails, when no row comes back, or after an exception. A NULL column yields
	/// default(DateTime).
	/// </summary>
	public DateTime GetClock(string strSiteID)
	{
		DateTime GetClockRet = default;
		DateTime curClock = VB6Helpers.EmptyDate;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = default;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetClock");
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0595"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0264: Cannot determine SQL Server clock");
				}
				else
				{
					curClock = dr.GetDateTimeSafe(0).GetValueOrDefault();
				}
				dr.Close();
			}
			GetClockRet = curClock;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0265: Cannot determine SQL Server clock; "  + Err.Number.CStr() + ", " + Err.Description);
			GetClockRet = VB6Helpers.EmptyDate;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetClockRet;
	}
	
	/// <summary>
	/// Cache for GetUserName; empty means not yet fetched.
	/// </summary>
	private string mstrUsernameCached = "";
	/// <summary>
	/// Fetches the database username once and then reuses it. The cache is kept only when the
	/// lookup returns a non-empty name, so a failed lookup is retried on the next call. It is a
	/// single value, not keyed by site, so after the first success every site ID gets that same
	/// name.
	/// </summary>
	public string GetUserName(string strSiteID)
	{
		if (Len(mstrUsernameCached) == 0)
		{
			mstrUsernameCached = GetUserNameNonCached(strSiteID);
		}
		return mstrUsernameCached;
	}
	
	/// <summary>
	/// Always queries csp_GetUserName and returns the first column of the first row. It returns ""
	/// when execution fails, no row is returned, or an exception is caught.
	/// </summary>
	public string GetUserNameNonCached(string strSiteID)
	{
		string GetUserNameNonCachedRet = default;
		string strUsername = "";
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = default;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetUserName");
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0596"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0226: Cannot determine username");
				}
				else
				{
					strUsername = dr.GetStringSafe(0);
				}
				dr.Close();
			}
			GetUserNameNonCachedRet = strUsername;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0227: Cannot determine username; "  + Err.Number.CStr() + ", " + Err.Description);
			GetUserNameNonCachedRet = "";
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetUserNameNonCachedRet;
	}
	
	/// <summary>
	/// Deletes the CurrentData rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout.
	/// </summary>
	public bool ClearCurrentData(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearCurrentDataRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearCurrentDataRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearCurrentData");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearCurrentDataRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0597", "Delete CurrentData records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0289: Cannot delete CurrentData records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearCurrentDataRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearCurrentDataRet;
	}
	
	
	/// <summary>
	/// Reads all current data for the site; the tag list, interval and date range are not sent for
	/// the CurrentData table, so empty values are passed.
	/// </summary>
	public Collection6 GetCurrentData(string strSiteID)
	{
		return GetCurrentDataOrHistoryDataBasicCore(CurrentHistoryTableEnum.CurrentDataTable, strSiteID, "", "", VB6Helpers.EmptyDate, VB6Helpers.EmptyDate);
	}
	
	/// <summary>
	/// Deletes the HistoryData rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout.
	/// </summary>
	public bool ClearHistoryData(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearHistoryDataRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearHistoryDataRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearHistoryData");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearHistoryDataRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0598", "Delete HistoryData records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0420: Cannot delete HistoryData records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearHistoryDataRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearHistoryDataRet;
	}
	
	/// <summary>
	/// Deletes history rows older than dtmEarliestDateToKeep through csp_DeleteOldHistoryDataR4.
	/// The first result row gives the deleted count (column 0) and a deadlock count (column 1).
	/// Both out values are reset at the start, so stale caller values never survive.
	/// </summary>
	[VB6Annotation(ParamDefaultValues = new object[] { null, null, null, 0 })]
	public bool DeleteOldHistoryData(string strSiteID, DateTime dtmEarliestDateToKeep, ref decimal varCountOfRecordsDeleted,
			ref int lngDeadlockCount)
	{
		bool DeleteOldHistoryDataRet = default;
		bool blnSucceeded = false;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		Boolean success;
		try
		{
			varCountOfRecordsDeleted = -1;
			lngDeadlockCount = 0;
			mobjStatBuilder_DeleteOldHistoryData.StartTiming(null);
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_DeleteOldHistoryDataR4");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@earliestDateToKeep", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmEarliestDateToKeep), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.CommandTimeout = 120;
			// NOTE: Use of OUT or INPUT/OUTPUT parameters can cause problems with the Microsoft OLEDB provider,
			// MSDAORA, so this method invokes a SQL Server stored procedure that
			// returns the desired return value as the first item on its resultset.
			success = UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0599");
			if (success)
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0323: Cannot determine number of records deleted");
				}
				else
				{
					varCountOfRecordsDeleted = dr.GetDecimalSafe(0).GetValueOrDefault();
					// For example, a row of (1500, 2) sets the count to 1500 and lngDeadlockCount
					// to 2. A NULL in either column becomes 0.
					lngDeadlockCount = dr.GetInt32Safe(1).GetValueOrDefault();
					blnSucceeded = true;
				}
				dr.Close();
			}
			mobjStatBuilder_DeleteOldHistoryData.StopTiming(mobjMain);
			DeleteOldHistoryDataRet = blnSucceeded;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0324: Cannot delete old realtime HistoryData records; "  + Err.Number.CStr() + ", " + Err.Description);
			// After an exception the count goes back to -1, while lngDeadlockCount keeps whatever
			// was set before the failure.
			varCountOfRecordsDeleted = -1;
			mobjStatBuilder_DeleteOldHistoryData.StopTiming(mobjMain);
			DeleteOldHistoryDataRet = false;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return DeleteOldHistoryDataRet;
	}
	
	/// <summary>
	/// Selects which table and procedure GetCurrentDataOrHistoryDataBasicCore uses.
	/// </summary>
	internal enum CurrentHistoryTableEnum
	{
		CurrentDataTable,
		HistoryDataTable
	}
	
	/// <summary>
	/// Reads history rows for the given tag list, interval type and date range through the shared
	/// current/history reader.
	/// </summary>
	public Collection6 GetHistoryData(string strSiteID, string strTagList, string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
	{
		return GetCurrentDataOrHistoryDataBasicCore(CurrentHistoryTableEnum.HistoryDataTable, strSiteID, strTagList, strIntervalType, dtmFirst, dtmLast);
	}
	
	/// <summary>
	/// Shared reader for both tables. The enum picks the procedure, the table name used in
	/// messages, and the builder to start. Rows are loaded into an unkeyed collection of
	/// RealtimeCurrentDataBasic. A failed load raises DBIL-0302 and still returns the collection;
	/// null comes back after an exception or for a table value the switch does not list.
	/// </summary>
	private Collection6 GetCurrentDataOrHistoryDataBasicCore(CurrentHistoryTableEnum lngTable, string strSiteID, string strTagList,
			string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
	{
		Collection6 GetCurrentDataOrHistoryDataBasicCoreRet = default;
		Collection6 col = null;
		DbConnection objCN = default;
		DbCommand cmd = default;
		Collection6 objCol = new Collection6();
		string strTableName = "";
		string strProcName = "";
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			// Preset so that an error before the switch, such as a failed connection fetch, still
			// names both tables in the message.
			strTableName = "CurrentData/HistoryData";
			switch (lngTable)
			{
				case CurrentHistoryTableEnum.CurrentDataTable:
					strProcName = "csp_GetCurrentData_Basic";
					strTableName = "CurrentData";
					mobjStatBuilder_GetCurrentDataBasic.StartTiming(mobjMain);
					break;
				case CurrentHistoryTableEnum.HistoryDataTable:
					strProcName = "csp_GetHistoryData_Basic";
					strTableName = "HistoryData";
					mobjStatBuilder_GetCurrentDataHistoryBasic.StartTiming(mobjMain);
					break;
				// Only reached with a value cast outside the two enum members; it returns null
				// without creating a command.
				default:
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0301: Cannot get " + strTableName + " records; invalid table specified");
					GetCurrentDataOrHistoryDataBasicCoreRet = col;
					return GetCurrentDataOrHistoryDataBasicCoreRet;
			}
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, strProcName);
			// CurrentData takes only the site ID, while HistoryData adds the tag list, interval
			// type and first and last dates.
			if (lngTable == CurrentHistoryTableEnum.CurrentDataTable)
			{
				cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			}
			else
			{
				cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				cmd.AddNewParameter("@tagIDs", DbType.String, -1, strTagList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			}
			if (! LoadCurrentDataBasicRecordsIntoCollection(strTableName, strSiteID, cmd, ref objCol))
			{
				mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0302: Cannot load " + strTableName + " records");
			}

			col = objCol;
			// Both builders are stopped here and in the catch; the one not started in this call
			// receives StopTiming as well.
			mobjStatBuilder_GetCurrentDataBasic.StopTiming(null);
			mobjStatBuilder_GetCurrentDataHistoryBasic.StopTiming(null);
			GetCurrentDataOrHistoryDataBasicCoreRet = col;
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0303: Cannot load " + strTableName + " records; "  + Err.Number.CStr() + ", " + Err.Description);
			mobjStatBuilder_GetCurrentDataBasic.StopTiming(null);
			mobjStatBuilder_GetCurrentDataHistoryBasic.StopTiming(null);
			GetCurrentDataOrHistoryDataBasicCoreRet = null;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return GetCurrentDataOrHistoryDataBasicCoreRet;
	}
	
	/// <summary>
	/// Same flow as the other loaders, but items are added without a key, so duplicate tag rows are
	/// all kept. The table name only labels per-row error messages.
	/// </summary>
	private bool LoadCurrentDataBasicRecordsIntoCollection(string strTableName, string strSiteID, DbCommand cmd, ref Collection6 col)
	{
		DbConnection objCN = null;
		IDataReader dr = null;
		RealtimeCurrentDataBasic objRCI = null;
		
		if(col == null) {
			col = new Collection6();
		}
		
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0600"))
			{
				while (dr.Read())
				{
					objRCI = new RealtimeCurrentDataBasic();
					LoadCurrentDataBasicObjectFromCurrentRecord(objRCI, dr);
					try
					{
						col.Add(objRCI);
					}
					catch (Exception e)
					{
						e.SetError();
						mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0304: Cannot load " + strTableName + " record; "  + Err.Number.CStr() + ", " + Err.Description);
						Err.Clear();
					}
				}
				dr.Close();
				return true;
			}
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return false;
	}
	
	/// <summary>
	/// Columns: 0 tag ID, 1 interval type, 2 time stamp, 3 numeric value, 4 MC, 5 extended value.
	/// NValue and MC are read untyped, so NULLs arrive as DBNull.Value, while a NULL tag ID or time
	/// stamp becomes the type default.
	/// </summary>
	private void LoadCurrentDataBasicObjectFromCurrentRecord(RealtimeCurrentDataBasic dp, IDataReader dr)
	{
		dp.TagID = dr.GetInt32Safe(0).GetValueOrDefault();
		dp.IntervalType = dr.GetStringSafe(1);
		dp.TStamp = dr.GetDateTimeSafe(2).GetValueOrDefault();
		dp.NValue = dr.GetValue(3);
		dp.MC = dr.GetValue(4);
		dp.XValue = dr.GetStringSafe(5);
	}
	
	/// <summary>
	/// Deletes the UIMCPCDef rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout.
	/// </summary>
	public bool ClearUIMCPCDef(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearUIMCPCDefRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearUIMCPCDefRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearUIMCPCDef");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearUIMCPCDefRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0601", "Delete UIMCPCDef records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0377: Cannot delete UIMCPCDef records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearUIMCPCDefRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearUIMCPCDefRet;
	}
	
	/// <summary>
	/// Sends a batch of UIMCPCDef rows as one XML string to csp_UpdateUIMCPCDefMultiple on a
	/// read-write connection. This update is not timed.
	/// </summary>
	public bool UpdateUIMCPCDefMultiple(string strSiteID, string strNewUIMCPCDefXml)
	{
		bool UpdateUIMCPCDefMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateUIMCPCDefMultipleRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateUIMCPCDefMultiple");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xNewUIMCPCDef", DbType.String, -1, strNewUIMCPCDefXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateUIMCPCDefMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0602", "Update UIMCPCDef records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0378: Cannot update UIMCPCDef records; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateUIMCPCDefMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateUIMCPCDefMultipleRet;
	}
	
	/// <summary>
	/// Deletes the UITagDef rows of strSiteIDForQuery through the database chosen by
	/// strSiteIDForConnectionStr, with the 120-second timeout.
	/// </summary>
	public bool ClearUITagDef(string strSiteIDForConnectionStr, string  strSiteIDForQuery)
	{
		bool ClearUITagDefRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		ClearUITagDefRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteIDForConnectionStr), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_ClearUITagDef");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteIDForQuery, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.CommandTimeout = 120;
			ClearUITagDefRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0603", "Delete UITagDef records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0379: Cannot delete UITagDef records; "  + Err.Number.CStr() + ", " + Err.Description);
			ClearUITagDefRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return ClearUITagDefRet;
	}
	
	/// <summary>
	/// Sends a batch of UITagDef rows as one XML string to csp_UpdateUITagDefMultiple on a
	/// read-write connection; not timed.
	/// </summary>
	public bool UpdateUITagDefMultiple(string strSiteID, string strNewUITagDefXml)
	{
		bool UpdateUITagDefMultipleRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		UpdateUITagDefMultipleRet = false;
		try
		{
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_UpdateUITagDefMultiple");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@xNewUITagDef", DbType.String, -1, strNewUITagDefXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			UpdateUITagDefMultipleRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0604", "Update UITagDef records");
		}
		catch (Exception e)
		{
			e.SetError();
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0380: Cannot update UITagDef records; "  + Err.Number.CStr() + ", " + Err.Description);
			UpdateUITagDefMultipleRet = false;
		}
		finally
		{
			cmd?.Dispose();
			objCN?.Dispose();
		}
		return UpdateUITagDefMultipleRet;
	}
	
	/// <summary>
	/// Calls csp_SyncSiteData_ResyncMaster for a date range with five on/off switches and loads the
	/// first result row into a ResyncResult. If execution fails or no row returns, the result
	/// object comes back without that load. It is null only after an exception.
	/// </summary>
	public ResyncResult ResyncMaster(string strSiteID, DateTime dtmStart, DateTime dtmEnd, bool blnDataPoints, bool blnDataPointsST, 
			bool blnQADaily, bool blnQATests, bool blnUserConfig)
	{
		ResyncResult ResyncMasterRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		ResyncResult objRet = null;
		int intDataPoints;
		int intDataPointsST;
		int intQADaily;
		int intQATests;
		int intUserConfig;

		try
		{
			objRet = new ResyncResult();

			intDataPoints = 0;
			intDataPointsST = 0;
			intQADaily = 0;
			intQATests = 0;
			intUserConfig = 0;

			// The procedure takes the switches as Int32, so each bool is turned into 1 or 0; for
			// example true, false, true, false, false becomes 1, 0, 1, 0, 0.
			if (blnDataPoints)
			{
				intDataPoints = 1;
			}
			if (blnDataPointsST)
			{
				intDataPointsST = 1;
			}
			if (blnQADaily)
			{
				intQADaily = 1;
			}
			if (blnQATests)
			{
				intQATests = 1;
			}
			if (blnUserConfig)
			{
				intUserConfig = 1;
			}

			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_SyncSiteData_ResyncMaster");
			cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@start", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmStart), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameter("@end", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmEnd), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			cmd.AddNewParameterInteger("@processDataPoints", DbType.Int32, intDataPoints, ParameterDirection.Input);
			cmd.AddNewParameterInteger("@processDataPointsST", DbType.Int32, intDataPointsST, ParameterDirection.Input);
			cmd.AddNewParameterInteger("@processQADaily", DbType.Int32, intQADaily, ParameterDirection.Input);
			cmd.AddNewParameterInteger("@processQATests", DbType.Int32, intQATests, ParameterDirection.Input);
			cmd.AddNewParameterInteger("@processUserConfig", DbType.Int32, intUserConfig, ParameterDirection.Input);
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0745"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0746: Cannot resync data");
				}
				else
				{
					objRet.LoadObjectFromCurrentRecord(dr);
				}
				dr.Close();
			}
			ResyncMasterRet = objRet;
		}
		catch (Exception excep)
		{
			excep.SetError();

			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0747: Cannot resync data; "  + Err.Number.CStr() + ", " + Err.Description);
			objRet = null;
			ResyncMasterRet = objRet;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}

		return ResyncMasterRet;
	}

	 
	/// <summary>
	/// Reads database information through csp_GetDBInfo into a DBInfo from the first row. Unlike
	/// ResyncMaster, the catch also returns the DBInfo object. Its state is whatever it reached
	/// before the exception, and it is null only if the exception came from its construction.
	/// </summary>
	public DBInfo GetDBInfo(string strSiteID)
	{
		DBInfo GetDBInfoRet = default;
		DbConnection objCN = default;
		DbCommand cmd = default;
		IDataReader dr = null;
		DBInfo objRet = null;

		try
		{
			objRet = new DBInfo();

			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_GetDBInfo");
			if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, objCN, out dr, "DBIL-0605"))
			{
				if (!dr.Read())
				{
					mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0390: Cannot get database info");
				}
				else
				{
					objRet.LoadObjectFromCurrentRecord(dr);
				}
				dr.Close();
			}
			GetDBInfoRet = objRet;
		}
		catch (Exception excep)
		{
			excep.SetError();

			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0391: Cannot get database info; "  + Err.Number.CStr() + ", " + Err.Description);
			GetDBInfoRet = objRet;
		}
		finally
		{
			dr?.Dispose();
			cmd?.Dispose();
			objCN?.Dispose();
		}

		return GetDBInfoRet;
	}
	
	/// <summary>
	/// Creation is limited to this assembly and subclasses; the new object still needs Setup before
	/// use.
	/// </summary>
	protected internal CedarDBRealtime()
	{
	}
	
	/// <summary>
	/// Runs Teardown through Dispose(bool) and tells the garbage collector not to finalize this
	/// object.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	/// <summary>
	/// Runs Teardown whatever the value of disposing.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		Class_Terminate_VB6();
	}
	
	/// <summary>
	/// Generic-list overload without the type, state, source and destination filters. The core
	/// catches its own database errors, so this handler reports with ex.Message under DBIL-0885 and
	/// returns null.
	/// </summary>
	public IList<IRealtimeMsg> GetNewMessageRecords(string strSiteID, string strMsgClass, int lngMaxRecordsToReturn) 
	{
		IList<IRealtimeMsg> GetNewMessageRecordsRet;
		
		try {
			GetNewMessageRecordsRet = GetNewMessageRecordsCore(strSiteID, strMsgClass, "", "", "", "", lngMaxRecordsToReturn).ConvertCollection6ToListOfT<IRealtimeMsg>();
		}
		catch(Exception ex) {
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0885: Cannot load Message records; " + ex.Message);
			GetNewMessageRecordsRet = null;
		}
		return GetNewMessageRecordsRet;
	}
	
	public bool GetCylinderCoordinatorAutoOutputEnabledState(string siteId)
	{
		DbConnection objCN = null;
		DbCommand cmd      = null;
		
		try {
			objCN = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
			cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objCN, "csp_APICommon_GetIsOkFromCurrentHealth");
			cmd.AddNewParameter("@siteId", DbType.AnsiString, clngSiteIDMaxLength, siteId, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@healthType", DbType.AnsiString, 50, "IOSx.AutoOutputsEnabled", ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
			cmd.AddNewParameter("@isOk", DbType.Boolean, false, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
			UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, objCN, "DBIL-0786", "IOS AutoOutputsEnabled State");
			// @isOk is the third parameter added, so it sits at index 2. NullToZero turns a DBNull
			// output into 0 before CBool, so a missing value reads as false.
			return CBool(NullToZero(cmd.Parameters[2].Value));
		} catch(Exception ex) {
			mobjMain.RaiseMsg(ErrorType.SystemError, "DBIL-0796: Cannot retrieve IOS AutoOutputsEnabled State; " + ex.Message);
			return false;
		} finally {
			if(cmd != null) {
				cmd.Dispose();
			}
			if(objCN != null) {
				objCN.Dispose();
			}
		}
	}

}
}
