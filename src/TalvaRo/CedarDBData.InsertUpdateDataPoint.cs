/*
 * Reads and writes data point rows through stored procedures, using a connection chosen by site
 * ID. One routine copies a reader row into a DataPointRecord by fixed column ordinals. The insert
 * and the occurrence-data update each build a parameterized stored-procedure command, run it
 * without a result set, and dispose the command and then the connection in a finally block. The
 * public update hands its work to a separate core routine. Failures are turned into an error
 * message raised through mobjMain and a false return, not an exception.
 */
using System;
using System.Data;
using System.Data.Common;
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
	public partial class CedarDBData : IDisposable, ICedarDB
    {

        /// <summary>
        /// Reads ordinals 0 through 6 and 8 through 10, so the query feeding this reader must
        /// return its columns in that order. Ordinal 7 is not read.
        /// </summary>
        private void LoadOccurrenceDataPointRecordObjectFromCurrentRecord(DataPointRecord dp, IDataReader dr)
        {
            dp.RecordGUID = dr.GetGuidSafeAsString(0);
            dp.SiteID = VB6Helpers.Trim(dr.GetStringSafe(1));
            // A null tag becomes 0 here, so callers cannot tell a null tag from tag 0.
            dp.TagID = dr.GetInt32Safe(2) ?? 0;
            dp.IntervalType = dr.GetStringSafe(3);
            // A null start date becomes DateTime.MinValue. The insert and update parameters turn
            // MinValue back into null, so the value round-trips.
            dp.StartDate = dr.GetDateTimeSafe(4) ?? DateTime.MinValue;
            // GetValue keeps the raw column object, so NValue and MC hold DBNull.Value rather than
            // null when the column is empty.
            dp.NValue = dr.GetValue(5);
            dp.MC = dr.GetValue(6);
            dp.XValue = dr.GetStringSafe(8);
            dp.OccDataXml = dr.GetStringSafe(9);
            // A null lock flag counts as unlocked.
            dp.SetIsLocked(dr.GetBooleanSafe(10) ?? false);
        }

        /// <summary>
        /// Returns true only when ExecuteCommandNoRecordset reports success. Any exception becomes
        /// false plus an error message, so callers must check the result because nothing is thrown.
        /// </summary>
        public bool InsertDataPoint(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, object varNValue, object varMC, string strXValue)
        {
            var retVal = false;
            DbConnection objConn = null;
            DbCommand objComm = null;
            try
            {
                // Timing starts before the connection is opened, so it includes connect time. Both
                // the success path and the catch path stop it.
                mobjStatBuilder_InsertDataPoint.StartTiming(mobjMain);
                // The connection string depends on the site ID, so each site can resolve to its
                // own database.
                objConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID));
                objComm = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConn, "csp_InsertDataPoint_VMCX");
                // With ReplaceEmptyStringWithNull, an empty site ID is sent as null rather than as
                // an empty string.
                objComm.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objComm.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                objComm.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Size 0 is passed for a DateTime parameter. ReplaceMinDateWithNull sends
                // DateTime.MinValue as null.
                objComm.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The untyped value is converted to a nullable decimal and sent with the column's
                // declared precision and scale.
                objComm.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
                // The untyped MC value is converted to a nullable int before binding.
                objComm.AddNewParameterInteger("@mc", DbType.Int32, UtilityFunctions.ConvertDynamicToNullableInt(varMC), ParameterDirection.Input);
                objComm.AddNewParameter("@xValueToAppend", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // The result comes from ExecuteCommandNoRecordset, which is given its own message
                // code and description. That differs from the DBIL-0154 code raised in the catch
                // block.
                retVal = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objComm, objConn, "DBIL-0555", "Insert DataPoint record");
                mobjStatBuilder_InsertDataPoint.StopTiming();
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0154: Cannot insert DataPoint record; " + VB6Helpers.Err.Number + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_InsertDataPoint.StopTiming();
				retVal = false;
            }
            finally
            {
                // The null checks cover failures before either object was created. The command is
                // disposed before the connection it runs on.
                if (objComm != null)
                {
                    objComm.Dispose();
                }
                if (objConn != null)
                {
                    objConn.Dispose();
                }
            }
            return retVal;
        }
        /// <summary>
        /// The attribute lists one default per parameter, in order. The last four match the
        /// optional parameters' defaults.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new Object[] { null, null, null, null, null, null, true, true, "", "" })]
        public bool UpdateDataPoint(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmStart, Object varNValue, Object varMC, bool blnUpdateNValue = true, bool blnUpdateMC = true, string strXValueToAppend = "", string strHistoryDesc = "")
        {
            try
            {
                // Delegates to the core routine with a leading selector of 1. Exceptions from that
                // call, including dynamic binding failures, become an error message and a false
                // return.
                return UpdateDataPointVMCXaCore(1, strSiteID, lngTagID, strIntervalType, dtmStart, varNValue, varMC, blnUpdateNValue, blnUpdateMC, strXValueToAppend, strHistoryDesc);
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0155: Cannot update DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
        }


        /// <summary>
        /// Unlike the insert, this routine records no timing. A single flag decides whether NValue
        /// and MC are written together. Occurrence data, a history description and a role string
        /// travel with the update.
        /// </summary>
        private bool UpdateDataPointVMCOCore(string strSiteID, int lngTagID, string strIntervalType, System.DateTime dtmStart, Object varNValue, Object varMC, bool blnUpdateNValueAndMC, string strOccData, string strHistoryDesc, string strDasRole)
        {
            DbConnection objConn = null;
            DbCommand objComm = null;
            try
            {
                bool retVal;
                objConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID));
                objComm = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConn, "csp_UpdateDataPoint_VMCO_R2");
                objComm.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objComm.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                objComm.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objComm.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                objComm.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
                objComm.AddNewParameterInteger("@mc", DbType.Int32, UtilityFunctions.ConvertDynamicToNullableInt(varMC), ParameterDirection.Input);
                // Empty occurrence data is sent as null.
                objComm.AddNewParameter("@occData", DbType.String, -1, strOccData, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objComm.AddNewParameter("@updateNValueAndMC", DbType.Boolean, blnUpdateNValueAndMC, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                objComm.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objComm.AddNewParameter("@dasRole", DbType.AnsiString, clngDBFieldLength_DataPoints_DasRole, strDasRole, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // Returning from inside the try still runs the finally block, so the command and
                // connection are disposed on success as well.
                retVal = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objComm, objConn, "DBIL-0742", "Update DataPoint record");
                return retVal;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0743: Cannot update DataPoint record; " + VB6Helpers.Err.Number + ", " + VB6Helpers.Err.Description);
                // As with insert, an exception ends as a raised error message and false, so
                // callers must check the return value.
                return false;
            }
            finally
            {
                if (objComm != null)
                {
                    objComm.Dispose();
                }
                if (objConn != null)
                {
                    objConn.Dispose();
                }
            }
        }

    }
}
