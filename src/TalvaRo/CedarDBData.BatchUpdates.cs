/*
 * Wraps stored procedures that change DataPoint records and read QA records. Each database method
 * gets a per-site connection from mobjConnectionWrapper, builds a stored-procedure command with
 * typed parameters, and runs it through UtilityDbFunctions. Output parameters or reader values are
 * then copied back into the caller's ref or out arguments. Failures are reported through
 * mobjMain.RaiseMsg with a DBIL-coded message and become a false or null return, so exceptions do
 * not reach callers. Every method creates and disposes its own connection and command within one
 * call, so nothing is shared between calls. The two QA lookups reduce a loaded collection to one
 * record and raise a message when more than one matched.
 */
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using System;
using System.Data;
using System.Data.Common;
using static ZaltaDex.DBConstants;


namespace TalvaRo
{
    public partial class CedarDBData : IDisposable, ICedarDB
    {

        // ============================================================================================
        //     Batch-Type Update Operations
        // ============================================================================================


        private bool UpdateDataPoints_BulkRecordsOneVMC(ref int lngCountOfRecordsUpdated, 
            string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, object varNValue, object varMC, 
            bool blnUpdateNValue = true, bool blnUpdateMC = true, string strHistoryDesc = "Edit")
        {
            // Declared outside the try so the finally block can dispose whatever was created
            // before a failure, whether that failure is an early return or an exception.
            DbConnection objConnection = default;
            DbCommand objCommand = default;
            IDataReader objReader = default;

            try
            {
                // Reset before any database work, so if setup or execution fails the caller sees 0
                // rather than a value left over from an earlier call.
                lngCountOfRecordsUpdated = 0;

                // Every update method in this file passes true as the third argument, while
                // GetQARecord passes false; what the flag selects is decided inside the connection
                // wrapper.
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_UpdateDataPoints_VMCXa");
                // With ReplaceEmptyStringWithNull, an empty site ID reaches the procedure as a
                // database NULL rather than as an empty string.
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objCommand.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // With ReplaceMinDateWithNull, a DateTime.MinValue bound is sent as NULL instead
                // of as a real date. The same applies to the last date on the next line.
                objCommand.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                objCommand.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The untyped varNValue is converted to a nullable decimal and declared with the
                // DataPoint NValue precision and scale constants, so the parameter has the same
                // decimal shape as the stored value.
                objCommand.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Input);
                // MC is converted the same way, to a nullable int, before it is bound.
                objCommand.AddNewParameterInteger("@mc", DbType.Int32, UtilityFunctions.ConvertDynamicToNullableInt(varMC), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                // These two flags tell the procedure which of the supplied values to apply. Both
                // default to true in the signature.
                objCommand.AddNewParameter("@updateNValue", DbType.Boolean, blnUpdateNValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                objCommand.AddNewParameter("@updateMC", DbType.Boolean, blnUpdateMC, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The history description defaults to "Edit". An empty string is sent as NULL.
                objCommand.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                
                // The helper receives "DBIL-0559" as its message code. On a false result the
                // method returns at once, with the count still 0 and the reader left for the
                // finally block.
                if (!UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objCommand, objConnection, out objReader, "DBIL-0559"))
                {
                    return false;
                }

                // The procedure is expected to return a row whose first column holds the number of
                // records updated.
                if (!objReader.Read())
                {
                    // A missing row is reported but the method still returns true. In that case
                    // the count is -1, which lets a caller tell "no count returned" apart from a
                    // real count of 0.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0166: Unexpected result while saving data point records; record count not returned");
                    // ReSharper disable once RedundantAssignment
                    lngCountOfRecordsUpdated = -1;
                }
                else
                {
                    // GetInt32Safe yields a nullable value, so a NULL in the count column becomes
                    // 0 through the ?? fallback.
                    lngCountOfRecordsUpdated = objReader.GetInt32Safe(0) ?? 0;
                }

                // The reader is closed and cleared on the success path, so the null check in
                // finally skips it. Early returns and exceptions still reach that check with the
                // reader set.
                objReader.Close();
                objReader = null;

                return true;
            }
            catch (Exception ex)
            {
                // SetError copies the exception into VB6Helpers.Err, which is what lets the
                // message below include Err.Number and Err.Description.
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0167: Cannot update DataPoint records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                // Objects are disposed in reverse order of creation: reader, then command, then
                // connection. Any that were never created are skipped.
                if (!(objReader == null))
                {
                    objReader.Dispose();
                }
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }
                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
        }


        /// <summary>This method is highly specialized, intended to be used only by TDLFile control applications.
        /// It calls a stored procedure that works cooperatively with a sister stored procedure to produce a DataPoint
        /// value and MC for a given day from stored parameter values that use varying intervals, by selecting values
        /// from a snykac where each contributing parameter tag reading is the most recent one within the daily interval
        /// window that is epsilon-datetimed before 08:00.</summary>
        /// <param name="strSiteID">The unique ID of the site for which data points are to be updated.</param>
        /// <param name="lngDailyTagID">ParameterTag data for the date(s) implied by intervals of this tag will be used to update DataPoint(s) of this tag.</param>
        /// <param name="strIntervalType">The interval string of the data points to be updated; HistInt_Day or possibly other types sharing the same
        /// epsilon datetime.  This method exclusively adjusts data sets that share a determinate first-of-day epsilon-datetime interval
        /// time-stamp specifically including HistInt_Day, HistInt_HalfDay, HistInt_FourHour, and HistInt_Hour.</param>
        /// <param name="enumQtrHrBckupBehav">Controls whether global readings considered, and, if so, how to consider them.</param>
        /// <param name="enumDayTrailingIntPrec">Controls how to consider readings made during [0000, 0759] time period on day of interest.</param>
        /// <param name="varNValue">The calculated DataPoint value is returned via this parameter.  Note that the DataPoint value will be updated with this.</param>
        /// <param name="varMC">The calculated DataPoint MC is returned via this parameter.  Note that the DataPoint MC will be updated with this.</param>
        public bool UpdateDayNValueAndMCFromAllParamsForDailyTagXa(string strSiteID, int lngDailyTagID, string strIntervalType, 
            ElriraEnum.QtrHrBckupBehavEnum enumQtrHrBckupBehav, ElriraEnum.DayTrailingIntRxPrecEnum enumDayTrailingIntPrec, out object varNValue, out object varMC)
        {
            // Holds the execution result instead of returning it at once, so the output values can
            // be read first.
            bool blnRetVal;
            DbConnection objConnection = null;
            DbCommand objCommand = null;

            try
            {
                // Opens the site connection the same way as the other update methods in this file.
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_UpdateDayNVMC_4AllParams_Xa");
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objCommand.AddNewParameterInteger("@dailyTagID", DbType.Int32, lngDailyTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Both enum arguments are bound as Int32, so the procedure receives their
                // underlying numeric values. Renumbering either enum changes what the procedure
                // sees.
                objCommand.AddNewParameter("@enumQtrHrBckupBehav", DbType.Int32, enumQtrHrBckupBehav, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameter("@enumDayTrailingIntPrec", DbType.Int32, enumDayTrailingIntPrec, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                // Output parameters start as null and are written by the procedure. The precision
                // and scale constants match the NValue input used in the bulk update.
                objCommand.AddNewParameterDecimal("@nValueOutput", DbType.Decimal, null, clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale, ParameterDirection.Output);
                objCommand.AddNewParameterInteger("@mcOutput", DbType.Int32, null, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                
                // The helper gets "DBIL-1206" and a description for its own error reporting. The
                // outputs below are copied whether or not it succeeded.
                blnRetVal = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objCommand, objConnection, "DBIL-1206", "Update daily DataPoint record from all parameters");
                
                // Indexes 5 and 6 depend on the order in which parameters were added: siteID is 0
                // and mcOutput is 6. Adding or reordering a parameter above breaks these reads.
                // Under ADO.NET, a database NULL arrives as DBNull.Value, not as null.
                varNValue = objCommand.Parameters[5].Value;
                varMC = objCommand.Parameters[6].Value;

                // Callers should check this result before trusting varNValue and varMC, because
                // those were copied even on failure.
                return blnRetVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-1207: Cannot get DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                // Out parameters must be assigned on every path, so the catch sets both to null
                // before returning false.
                varNValue = null;
                varMC = null;
                return false;
            }
            finally
            {
                // The command is disposed before the connection it runs on.
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }
                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
        }

        
        // ============================================================================================
        //     Non-Batch-Type Update Operations
        // ============================================================================================

        
        /// <summary>Used to update N-value and/or MC, or neither,
        /// as well as occurrence data on a data point.  Returns
        /// TRUE if the record exists (and probably was updated),
        /// returns FALSE if the record didnt exist or otherwise not updated
        /// because of some error.</summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, null, null, null, null, null, "", ""})]
        public bool UpdateOccurrenceData(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, 
            object varNValue, object varMC, bool blnUpdateNValueAndMC, string strOccData, string strHistoryDesc = "", string strDasRole = "")
        {
            try
            {
                // All database work happens in UpdateDataPointVMCOCore. This wrapper only turns an
                // escaping exception into a DBIL-0744 message and a false result. The empty-string
                // defaults for history description and DAS role are passed through unchanged.
                return UpdateDataPointVMCOCore(strSiteID, lngTagID, strIntervalType, dtmStart, varNValue, varMC, 
                    blnUpdateNValueAndMC, strOccData, strHistoryDesc, strDasRole);
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0744: Cannot update DataPoint record with occurrence data; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
        }


        /// <summary>
        /// Writes a new XValue onto one DataPoint, identified by site, tag, interval type and start
        /// time, through csp_UpdateDataPoint_X. Returns the helper's result, or false after raising
        /// DBIL-0656 if anything throws.
        /// </summary>
        public bool UpdateXValue(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, string strNewXValue)
        {
            DbConnection objConnection = null;
            DbCommand objCommand = null;

            try
            {
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_UpdateDataPoint_X");
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objCommand.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The start time must identify the record. DateTime.MinValue is sent as NULL, like
                // the date bounds elsewhere in the file.
                objCommand.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // A size of -1 is the ADO.NET convention for an unbounded string parameter, so an
                // X value of any length is passed whole. An empty value is sent as NULL.
                objCommand.AddNewParameter("@xValue", DbType.String, -1, strNewXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
               
                // The result is returned directly. The finally block still disposes the command
                // and connection after the return value is computed.
                return UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objCommand, objConnection, "DBIL-0655", "Update XValue data on DataPoint record");
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0656: Cannot update XValue data on DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                // Cleanup runs on the normal, failed and exception paths alike.
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }
                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
        }


        // ============================================================================================
        //     User Interface (DBIL) Methods
        // ============================================================================================


        // =================================================================================
        //  Batch Processing Methods
        // =================================================================================

        
        /// <summary>This is a highly specialized method, used by DBIL-based applications, that
        /// updates collections of records for data manipulated on an entire column at a time.</summary>
        /// <param name="lngNodeCount">The count of valid new data xml nodes.  Applications can
        /// pass this value to CallAPageMethodN2().  Note that CallAPageMethodN2() assumes that
        /// index computation is linear from (1) to (lngNodeCount).</param>
        /// <param name="lngUpdatedCount">The number of updated records.</param>
        /// <param name="lngInsertedCount">The number of inserted records.</param>
        /// <param name="lngDeletedCount">The number of deleted records.</param>
        /// <param name="lngLockedCount">The count of records that were locked prior to update.
        /// Locked records are never updated.  Data in new data which do not respect locking
        /// rules are counted here and not updated, inserted, or deleted.</param>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, 0, 0, 0, 0, 0 })]
        public bool UpdateDataPointMultiple(string strSiteID, string strNewDataXml, 
            ref int lngNodeCount, ref int lngUpdatedCount, ref int lngInsertedCount, ref int lngDeletedCount, ref int lngLockedCount)
        {
            // Declared outside the try so the finally block can dispose them after a partial
            // setup.
            DbConnection objConnection = default;
            DbCommand objCommand = default;

            try
            {
                // All five counts are zeroed first. If anything fails before the output parameters
                // are read, the caller sees zeros rather than stale values from a previous call.
                lngNodeCount = 0;
                lngUpdatedCount = 0;
                lngInsertedCount = 0;
                lngDeletedCount = 0;
                lngLockedCount = 0;
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_UpdateDataPointMultiple");
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The whole new-data XML document travels as one unbounded string, and the
                // procedure parses it. An empty document is sent as NULL.
                objCommand.AddNewParameter("@xNewData", DbType.String, -1, strNewDataXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The five count parameters are outputs seeded with 0. They occupy positions 2 to
                // 6, which the reads below depend on.
                objCommand.AddNewParameterInteger("@nodeCount", DbType.Int32, 0, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameterInteger("@updatedCount", DbType.Int32, 0, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameterInteger("@insertedCount", DbType.Int32, 0, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameterInteger("@deletedCount", DbType.Int32, 0, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameterInteger("@lockedCount", DbType.Int32, 0, ParameterDirection.Output, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
               
                // The result is kept rather than returned, so the counts are copied back even when
                // the helper reports failure.
                bool retVal = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objCommand, objConnection, "DBIL-0560", "Update DataPoint records");

                // These positional indexes match the order in which parameters were added: siteID
                // 0, xNewData 1, then nodeCount to lockedCount 2 to 6. Inserting a parameter
                // earlier shifts every read. CInt converts each output object to int.
                lngNodeCount = VB6Helpers.CInt(objCommand.Parameters[2].Value);
                lngUpdatedCount = VB6Helpers.CInt(objCommand.Parameters[3].Value);
                lngInsertedCount = VB6Helpers.CInt(objCommand.Parameters[4].Value);
                lngDeletedCount = VB6Helpers.CInt(objCommand.Parameters[5].Value);
                lngLockedCount = VB6Helpers.CInt(objCommand.Parameters[6].Value);

                // A true result does not mean every node was applied. Locked records are reported
                // through lngLockedCount, not through the return value.
                return retVal;
            }
            
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                // An exception raised while reading the outputs also lands here. Counts already
                // copied before that point stay in the ref arguments.
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0325: Cannot update DataPoint records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                // Disposes the command and then the connection, skipping any that were never
                // created.
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }

                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
        }


        /// <summary>This is a highly specialized method, used by DBIL-based applications, that
        /// marks records as locked or unlocked.</summary>
        public bool UpdateDataPointsRecordLockStatus(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, bool blnLock)
        {
            DbConnection objConnection = null;
            DbCommand objCommand = null;

            try
            {
                // Opens the site connection the same way as the other update methods.
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_UpdateDataPoints_LockStatus");
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                objCommand.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                objCommand.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The first and last dates bound the records whose lock flag is set. Either bound
                // given as DateTime.MinValue is sent as NULL.
                objCommand.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                objCommand.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // blnLock is sent as @isLocked: true marks the matched records locked and false
                // unlocks them.
                objCommand.AddNewParameter("@isLocked", DbType.Boolean, blnLock, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                
                // The helper receives "DBIL-0562" for its own error message, and its result is
                // returned as is.
                return UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, objCommand, objConnection, "DBIL-0562", "Update lock status on DataPoint record");
            }
            
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0169: Cannot update lock status on DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                // Cleanup runs on the normal, failed and exception paths alike.
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }
                
                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
        }


        // =================================================================================
        //  QA Record Methods
        // =================================================================================

        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, "" })]
        public IQARecord GetQARecord(string strSiteID, QATableEnum lngTable, string strRecordGUID, string strExpectedQATestType = "")
        {
            // Fetches one QA record by GUID from the table chosen by lngTable. Returns null when
            // nothing matches or on any failure. When several records match, it returns the first
            // one and raises DBIL-0172.
            DbConnection objConnection = null;
            DbCommand objCommand = null;
            // The collection is created here and passed by ref to LoadQARecordsIntoCollection,
            // which fills it from the command.
            Collection6 objCollection = new Collection6();
            var strStoredProcCall = "";

            try
            {
                // Only QADaily and QATests map to a stored procedure. Any other value raises
                // DBIL-0170 and returns null before a connection is opened.
                switch (lngTable)
                {
                    case QATableEnum.QADaily:
                        strStoredProcCall = "csp_GetQADaily1Guid";
                        break;
                    case QATableEnum.QATests:
                        strStoredProcCall = "csp_GetQATests1Guid";
                        break;
                    default:
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0170: Cannot get QA record; invalid table specified");
                        return null;
                }
                
                // Unlike the update methods, this read passes false as the wrapper's third
                // argument.
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                objCommand = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, strStoredProcCall);
                // The GUID arrives as a string and is converted before binding. The replacement
                // option given here is the empty-string one, even though the parameter is typed as
                // a Guid.
                objCommand.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
               
                // strExpectedQATestType is handed to the loader together with the command. Failure
                // to load raises DBIL-0171 and returns null.
                if (!LoadQARecordsIntoCollection(strSiteID, objCommand, strExpectedQATestType, ref objCollection))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0171: Cannot load QA record");
                    return null;
                }
                
                // No match is not reported as an error; the method simply returns null.
                if (objCollection.Count == 0)
                {
                    return null;
                }
                
                // Collection6 indexing starts at 1, as the Count == 1 case reading item [1] shows,
                // so [1] is the first record.
                if (objCollection.Count == 1)
                {
                    return (IQARecord)objCollection[1];
                }
                
                // A duplicate GUID match is reported, but the first record is still returned, so
                // callers get a record rather than null.
                if (objCollection.Count > 1)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0172: Found " + VB6Helpers.CStr(objCollection.Count) + " QA records, but only 1 was expected.");
                    return (IQARecord)objCollection[1];
                }
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0173: Cannot load QA record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                // The command and connection are disposed on every path, including the early
                // returns above.
                if (!(objCommand == null))
                {
                    objCommand.Dispose();
                }
                
                if (!(objConnection == null))
                {
                    objConnection.Dispose();
                }
            }
            
            // Count is never negative, so the three checks above cover every case and this line is
            // not reached in practice. C# still requires a return after the try.
            return default;
        }
        
        /// <summary>Retrieves the latest QA record matching the query criteria
        /// within the specified date range.</summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, null, "", 0, 0, "", "", "", ""})]
        public IQARecord GetQARecordLatest(string strSiteID, QATableEnum lngTable, DateTime dtmFirst, DateTime dtmLast, 
            string strTestType = "", int lngTagID = 0, int lngSourceTagID = 0, string strParameter = "", string strSpanScale = "", 
            string strResult = "", string strExpectedQATestType = "")
        {
            try
            {
                // Delegates the query to GetQARecordsCore with LatestRecord selection and
                // timestamp sorting fixed. Arguments left at their defaults (empty strings, tag
                // IDs of 0) are passed through to the core unchanged. A null result signals that
                // the core failed.
                Collection6 objCollection = GetQARecordsCore(strSiteID, lngTable, lngTagID, lngSourceTagID, strParameter, strSpanScale, strTestType, 
                    dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.LatestRecord, false, false, CECalSortEnum.CECalSort_TStamp);
                
                if (objCollection == null)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0174: Cannot load QA record");
                    return null;
                }
                
                // No record in the date range returns null without raising a message.
                if (objCollection.Count == 0)
                {
                    return null;
                }
                
                if (objCollection.Count == 1)
                {
                    // Item [1] is the first entry of the 1-based collection.
                    return (IQARecord)objCollection[1];
                }
                
                if (objCollection.Count > 1)
                {
                    // More than one result under LatestRecord selection is reported, and the first
                    // entry is still returned.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0175: Found " + VB6Helpers.CStr(objCollection.Count) + " QA records, but only 1 was expected.");
                    return (IQARecord)objCollection[1];
                }
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0176: Cannot load QA record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            
            // Never reached in practice, because the count checks above cover every non-negative
            // Count.
            return default;
        }

    }
}
