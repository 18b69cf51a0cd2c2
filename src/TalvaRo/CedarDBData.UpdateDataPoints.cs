using System;
using System.Data;
using System.Data.Common;

using C7mMsgs;
using CodeArchitects.VB6Library;
using ZaltaDex;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        // Private subroutines ----------------------------------------------

        // Low-level (internal) function to update the DataPoint record at
        // a given sampling time, tag, and siteID.  Does not use transactions.
        //
        // This subroutine is given a start date and number of records to
        // update, and updates all[1] records between the starting sampling date and
        // last date to update, based on interval.  This eliminates one call
        // to this subroutine for each record [1] -- see exception below
        // regarding raw interval.
        //
        // This subroutine increments the edit count by one as necessary.  It
        // is normally used to update a single record (when bulk updates are not
        // supported by the callng function, and it can also implement bulk
        // record updates through multiple calls from the calling function.
        private bool UpdateDataPointVMCXaCore(long lngNumberOfRecordsToUpdate,
              string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart,
              dynamic varNValue, dynamic varMC, bool blnUpdateNValue, bool blnUpdateMC,
              string strXValueToAppend, string strHistoryDesc)
        {
            bool UpdateDataPointVMCXaCore = false;

            //- BEGIN VARIABLE INITIALIZATIONS -

            bool blnRetVal = false;

            DbConnection cnnObject = null;
            DbCommand commCommandForUpdate = null;

            int intIntervalMultiplier = 0;
            DateTime dtmEnd = VB6Helpers.EmptyDate;
            string strIntervalAppliedByVB6DateAdd = "";

            int lngRecordsUpdatedSoFar = 0;

            //- END VARIABLE INITIALIZATIONS -

            try
            {
                mobjStatBuilder_UpdateDataPointVMCXaCore.StartTiming(mobjMain);

                // The connection string is chosen per site, so each call opens and disposes its
                // own connection; nothing here is wrapped in a transaction, and updates already
                // executed stay in place if a later one fails.
                cnnObject = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                // Invokes sproc csp_UpdateDataPoint_VMCXa
                commCommandForUpdate = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cnnObject, "csp_UpdateDataPoint_VMCXa");

                commCommandForUpdate.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                commCommandForUpdate.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                commCommandForUpdate.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // ReplaceMinDateWithNull sends null when dtmStart holds the minimum date, so a
                // start date left unset reaches the procedure as null.
                commCommandForUpdate.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // A dynamic NValue is converted to a nullable decimal with precision 19 and scale
                // 7 to match the procedure parameter.
                commCommandForUpdate.AddNewParameterDecimal("@nValue", DbType.Decimal, (decimal?)UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
                commCommandForUpdate.AddNewParameterInteger("@mc", DbType.Int32, (int?)UtilityFunctions.ConvertDynamicToNullableInt(varMC), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                commCommandForUpdate.AddNewParameter("@updateNValue", DbType.Boolean, blnUpdateNValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                commCommandForUpdate.AddNewParameter("@updateMC", DbType.Boolean, blnUpdateMC, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                commCommandForUpdate.AddNewParameter("@xValueToAppend", DbType.String, -1, strXValueToAppend, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                commCommandForUpdate.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // This first call is here to record the history and increment the editcount field
                blnRetVal = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, commCommandForUpdate, cnnObject, "DBIL-0557", "Update DataPoint record");

                // bulk edit additional records for remaining UpdateCount
                if (lngNumberOfRecordsToUpdate > 1)
                {
                    // This is the additional UpdateCount minus one for future calls
                    lngRecordsUpdatedSoFar = 1;

                    // This variable moves and is used by the while statement to compare
                    // the remaining UpdateCount against the date + interval.  It is initialized
                    // to dtmStart above posing as the Start Date.
                    dtmEnd = dtmStart;

                    // The interval is parsed only when more than one record is asked for, so a
                    // single-record call with an unrecognized interval type still runs the first
                    // update and can return true.
                    if (!IntervalFunctions.ParseIntervalTypeForVB6DateAdd(strIntervalType, ref intIntervalMultiplier, ref strIntervalAppliedByVB6DateAdd))
                    {
                        // {C7.1} Handle interval types that shouldn't be allowed (can be added)
                        //
                        //        For now this is not allowed because the raw interval assumes the Startdate and EndDates are
                        //        already in a list of records modified
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0159: Cannot update DataPoint records; unrecognized interval type '" +
                              strIntervalType + "'");
                        // Returns false without running the interval loop, although the first
                        // record at dtmStart has already been updated; the finally block still
                        // disposes the command and connection.
                        return UpdateDataPointVMCXaCore;
                    }
                    else
                    {
                        // lngRecordsUpdatedSoFar starts at 1 because the call above already
                        // covered dtmStart, so the loop issues lngNumberOfRecordsToUpdate minus
                        // one further calls.
                        while (lngRecordsUpdatedSoFar < lngNumberOfRecordsToUpdate)
                        {
                            // Each pass steps one interval past the previous date, so record N is
                            // written at dtmStart plus N intervals. Example: a 15-minute interval
                            // with 4 records touches start, +15, +30 and +45 minutes.
                            dtmEnd = UtilityFunctions.DateAdd(strIntervalAppliedByVB6DateAdd, intIntervalMultiplier, dtmEnd);

                            // Index 3 is @startDate, the fourth parameter added above; reordering
                            // the AddNewParameter calls would move the date into a different
                            // parameter.
                            commCommandForUpdate.Parameters[3].Value = dtmEnd;
                            // A non-short-circuit AND, so every remaining interval is still
                            // executed after a failure and the result is true only if all calls
                            // succeeded.
                            blnRetVal = blnRetVal & UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, commCommandForUpdate, cnnObject, "DBIL-0558", "Update DataPoint record");
                            lngRecordsUpdatedSoFar = lngRecordsUpdatedSoFar + 1;
                        }
                        UpdateDataPointVMCXaCore = blnRetVal;
                    }
                }
                else
                {
                    UpdateDataPointVMCXaCore = blnRetVal;
                }

                mobjStatBuilder_UpdateDataPointVMCXaCore.StopTiming();
            }
            catch (Exception e)
            {
                // SetError loads the exception into VB6Helpers.Err so its Number and Description
                // can be read for the message below.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0160: Cannot update DataPoint record; " +
                      VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);

                // Timing is stopped here as well as at the end of the try block, because an
                // exception skips the normal StopTiming call.
                mobjStatBuilder_UpdateDataPointVMCXaCore.StopTiming();
                UpdateDataPointVMCXaCore = false;
            }
            finally
            {
                // The command is disposed before the connection it uses.
                if (commCommandForUpdate != null) commCommandForUpdate.Dispose();
                if (cnnObject != null) cnnObject.Dispose();
            }

            return UpdateDataPointVMCXaCore;
        }

        // MethodFlags:        PublicMember
        // MemberLevel:        MemberLevelPublic
        // MemberCategory:     MemberCategoryFunction


        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, null, null, null, null, true, true, "Edit" })]
        public bool UpdateDataPoints(string strSiteID, int lngTagID,
              string strIntervalType, DateTime dtmFirst, DateTime dtmLast,
              dynamic varNValue, dynamic varMC,
              bool blnUpdateNValue = true, bool blnUpdateMC = true,
              string strHistoryDesc = "Edit")
        {
            bool UpdateDataPoints = false;

            //- BEGIN VARIABLE INITIALIZATIONS -

            bool blnRetVal = false;

            int lngNumberOfRecordsUpdated = 0; // Returned from function
            long lngNumberOfRecordsExpected = 0;
            int intIntervalMultiplier = 0;
            string strIntervalAppliedByVB6DateAdd = "";

            //- END VARIABLE INITIALIZATIONS -

            try
            {
                // {J.5} Update DataPoint record.  UpdateCount field is See UpdateDataPointVMCXaCore.
                if (!UpdateDataPoints_BulkRecordsOneVMC(ref lngNumberOfRecordsUpdated, strSiteID,
                      lngTagID, strIntervalType, dtmFirst, dtmLast, varNValue, varMC,
                      blnUpdateNValue, blnUpdateMC, strHistoryDesc))
                {
                    // A failed bulk update returns false at once, with no per-interval retry.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0161: Cannot update DataPoint records");
                    UpdateDataPoints = blnRetVal;
                }
                else
                {
                    if (!IntervalFunctions.ParseIntervalTypeForVB6DateAdd(strIntervalType, ref intIntervalMultiplier, ref strIntervalAppliedByVB6DateAdd))
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0162: Cannot update DataPoint records; unrecognized interval type '" +
                              strIntervalType + "'");
                        UpdateDataPoints = blnRetVal;
                    }
                    else
                    {
                        // Expected count is whole intervals between the first and last dates plus
                        // one, counting both ends. Example: 60 minutes apart with a multiplier of
                        // 15 gives 60 / 15 + 1 = 5 records.
                        lngNumberOfRecordsExpected = (VB6Helpers.DateDiff(strIntervalAppliedByVB6DateAdd, dtmFirst, dtmLast) / intIntervalMultiplier) + 1;

                        // The count comes from the bulk routine; any mismatch, higher or lower,
                        // falls through to the per-interval re-update below.
                        if (lngNumberOfRecordsUpdated == lngNumberOfRecordsExpected)
                        {
                            // All records were successfully replaced
                            UpdateDataPoints = true;
                        }
                        else
                        {
                            // Not all records were replaced
                            if (lngNumberOfRecordsUpdated > lngNumberOfRecordsExpected)
                            {
                                // Only an overshoot raises a message; a shortfall is repaired
                                // silently by the re-update.
                                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0163: " +
                                      VB6Helpers.CStr(lngNumberOfRecordsUpdated) + " DataPoint records were updated, but expected " +
                                      VB6Helpers.CStr(lngNumberOfRecordsExpected) + " to be updated");
                            }

                            // The re-update starts at dtmFirst and walks all expected intervals
                            // one call at a time, passing an empty X value, so records the bulk
                            // update already changed are updated again.
                            if (!UpdateDataPointVMCXaCore(lngNumberOfRecordsExpected, strSiteID, lngTagID, strIntervalType, dtmFirst, varNValue, varMC, blnUpdateNValue, blnUpdateMC, "", strHistoryDesc))
                            {
                                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0164: Cannot update DataPoint records");
                                UpdateDataPoints = false;
                            }
                            else
                            {
                                UpdateDataPoints = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0165: Cannot update DataPoint records; " +
                      VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                UpdateDataPoints = false;
            }

            return UpdateDataPoints;
        }
    }
}
