// ------------------------------------------------------------------------------------------------
// DBIL for cross-platform .NET/Mono framework
//        formerly
// C7 Data Interface Library, shared (TalvaRo.DLL)
// part of Cedar Client 7.0 "(C7)"
//
// see mdlObjectPredeclarations.cs for more info
//
// PLEASE KEEP THIS FILE IN SYNCH WITH THE VB6 AND VB.Net VERSIONS!
// ------------------------------------------------------------------------------------------------

using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using Microsoft.VisualBasic;
using VBA = Microsoft.VisualBasic.Interaction;

using CodeArchitects.VB6Library;

using C7CedarRaw = TalvaRo;
using C7mMsgs;
using C7CedarInterfaces = TalvaRo;
using System.Data.SqlTypes;
using ZaltaDex;
using static ZaltaDex.DBConstants;
using static ZaltaDex.DBDataQAConstants;


namespace TalvaRo {
    #region --CedarDBData class
    #region Header
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        #endregion
        #region Public Methods

        //' this may seem like an odd function, but it is helpful in cases where we need to minimize
        //' how much of the database is queried to get QA records.
        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "", 0, 0, "", "", "", "" })]
        public Collection6 GetQARecordsLatest(string strSiteID, QATableEnum lngTable, DateTime dtmFirst, DateTime dtmLast, string strTestType = "", int lngTagID = default, int lngSourceTagID = default, string strParameter = "", string strSpanScale = "", string strResult = "", string strExpectedQATestType = "")
        {
            // Result holder for the Latest query. It stays null both on the exception path and
            // when the core query yields null.
            Collection6 returnValue;
            try
            {
                // Arguments go in the core method's positional order, which differs from this
                // method's own signature: tag IDs, parameter and span scale come before test type
                // and the dates. LatestRecord selects csp_GetQADailyLatest or csp_GetQATestsLatest
                // in the core. With that status the non-OK flag and sort order are never added to
                // the command, so the trailing false, false and timestamp sort do not change the
                // query.
                var colQARecords = GetQARecordsCore(strSiteID, lngTable, lngTagID, lngSourceTagID, strParameter, strSpanScale, strTestType, dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.LatestRecord, false, false, CECalSortEnum.CECalSort_TStamp);

                // The core returns null only for a table other than QADaily or QATests, or after
                // it caught an exception. It has already raised its own message in both cases, so
                // this adds a second message and then passes the null on.
                if (colQARecords == null)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0292: Cannot load QA records");
                }

                returnValue = colQARecords;
                return returnValue;
            }
            catch (Exception e)
            {
                // Records the exception in VB6Helpers.Err so the next line can format its number
                // and description into the message.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0293: Cannot load QA records; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
            }

            // Reached only after the catch, so callers see a failure as null plus a raised
            // message, never as a thrown exception.
            returnValue = null;
            return returnValue;
        }

        //'only return zero or one records
        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "", 0, 0, "", "", "", "" })]
        public IQARecord GetQARecordEarliest(string strSiteID, QATableEnum lngTable, DateTime dtmFirst, DateTime dtmLast, string strTestType = "", int lngTagID = default, int lngSourceTagID = default, string strParameter = "", string strSpanScale = "", string strResult = "", string strExpectedQATestType = "")
        {
            Collection6 colQARecords = null;

            try
            {
                // EarliestRecord selects csp_GetQADailyEarliest or csp_GetQATestsEarliest, the
                // same procedures GetQARecordsEarliest uses. Here the result is narrowed to a
                // single record.
                colQARecords = GetQARecordsCore(strSiteID, lngTable, lngTagID, lngSourceTagID, strParameter, strSpanScale, strTestType, dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.EarliestRecord, false, false, CECalSortEnum.CECalSort_TStamp);

                if (colQARecords == null)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0465: Cannot load QA record");
                    // A null from the core becomes a null record, so callers cannot tell a load
                    // failure from "no record" except by the raised message.
                    return null;
                }

                //' shouldn't have more than one

                if (colQARecords.Count == 0)
                {
                    // No row matched the filters; this is a normal empty result and raises no
                    // message.
                    return null;
                }

                if (colQARecords.Count == 1)
                {
                    // With a count of 1, index 1 is the only element, as the collection is indexed
                    // VB6 style.
                    return (IQARecord)colQARecords[1];
                }

                if (colQARecords.Count > 1)
                {
                    // More than one row is reported but not treated as fatal. The message gives
                    // the count, for example "Found 3 QA records, but only 1 was expected.", and
                    // the first record in load order is still returned.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0466: Found " + (VB6Helpers.CStr(colQARecords.Count) + " QA records, but only 1 was expected.")));
                    return (IQARecord)colQARecords[1];
                }

                return null;
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0467: Cannot load QA record; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
            }

            return null;
        }

        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "", 0, 0, "", "", "", "" })]
        public Collection6 GetQARecordsEarliest(string strSiteID, QATableEnum lngTable, DateTime dtmFirst, DateTime dtmLast, string strTestType = "", int lngTagID = default, int lngSourceTagID = default, string strParameter = "", string strSpanScale = "", string strResult = "", string strExpectedQATestType = "")
        {
            Collection6 returnValue;

            try
            {
                // Same query as GetQARecordEarliest, but every row the Earliest procedure produces
                // is returned with no count check.
                var colQARecords = GetQARecordsCore(strSiteID, lngTable, lngTagID, lngSourceTagID, strParameter, strSpanScale, strTestType, dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.EarliestRecord, false, false, CECalSortEnum.CECalSort_TStamp);

                if (colQARecords == null)
                {
                    // Reported, and then the null falls through to the caller unchanged.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0468: Cannot load QA records");
                }

                returnValue = colQARecords;
                return returnValue;
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0469: Cannot load QA records; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
            }

            returnValue = null;
            return returnValue;
        }

        //' function to return the count of records
        //' have to handing in a siteID and either date
        //' if there's a first date, but no last date we return the next 24 hours
        //' if there's a last date, but no first date we return the 24 hours before the last date.
        //' if there are both first and last date we return whats in between.
        public int GetQADailyCount(string strSiteID, DateTime dtmFirst, DateTime dtmLast)
        {
            // The record queries pick their procedure from table and time status, but the count
            // always uses this one procedure.
            const string cstrProcName = "csp_GetQADailyCount";

            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = default;
            int returnValue = 0;

            try
            {
                // The site ID selects the connection string, so the count comes from that site's
                // database.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, cstrProcName);

                // An empty site ID is sent as NULL rather than as an empty string.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Dates pass through ConvertDynamicToNullableDateTime with the min-date
                // replacement option. An unset DateTime (default, DateTime.MinValue) is thereby
                // meant to reach the procedure as NULL, which is how a caller leaves out the first
                // or last date.
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // If the execution helper reports failure, nothing is read and 0 is returned. The
                // helper receives the code DBIL-0727 for its own reporting.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0727"))
                {
                    // Only the first column of the first row is used; any further rows or columns
                    // are ignored.
                    if (dr.Read())
                    {
                        // A NULL count becomes 0. A 0 from this method can therefore mean no
                        // records, a NULL result or, through the catch, a failure.
                        returnValue = dr.GetInt32Safe(0) ?? 0;
                    }
                    dr.Close();
                }
                return returnValue;
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0728: Cannot load QA record count; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
                return 0;
            }
            finally
            {
                // Disposal runs in reverse order of creation and tolerates nulls, since any of the
                // three may be unset if an earlier step threw.
                dr?.Dispose();
                cmd?.Dispose();
                cn?.Dispose();
            }
        }

        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "", 0, 0, "", "", "", "", false, false, CECalSortEnum.CECalSort_TStamp })]
        public Collection6 GetQARecords(string strSiteID, QATableEnum lngTable, DateTime dtmFirst, DateTime dtmLast, string strTestTypes = "", int lngTagID = default, int lngSourceTagID = default, string strParameter = "", string strSpanScale = "", string strResult = "", string strExpectedQATestType = "", bool blnOnlyReturnNonOkRecords = false, bool blnOrderByPID = false, CECalSortEnum lngSortOrder = CECalSortEnum.CECalSort_TStamp)
        {
            // Strictly Optional = empty string or zero indicates this parameter should be ignored
            // blnOnlyReturnNonOkRecords - for QADaily, only get records where OkFlag is not 'Y'
            // blnOrderByPID          - for QATests, return all records for PID going backwards in time from the start of the range (dtmLast).

            return GetQARecordsCore(strSiteID, lngTable, lngTagID, lngSourceTagID, strParameter, strSpanScale, strTestTypes, dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.OtherTimeStatus, blnOnlyReturnNonOkRecords, blnOrderByPID, lngSortOrder);
        }

        /// <summary>
        /// Shared engine for GetQARecords and the Latest and Earliest reads: it chooses a
        /// procedure, binds the filters, then hands the command to LoadQARecordsIntoCollection. It
        /// returns null on an invalid table or an exception. Otherwise it returns a collection,
        /// which is empty if execution failed.
        /// </summary>
        private Collection6 GetQARecordsCore(string strSiteID, QATableEnum lngTable, int lngTagID, int lngSourceTagID, string strParameter, string strSpanScale, string strTestTypes, DateTime dtmFirst, DateTime dtmLast, string strResult, string strExpectedQATestType, TimeStatusEnum lngTimeStatus, bool blnOnlyReturnNonOkRecords, bool blnOrderByPID, CECalSortEnum lngSortOrder)
        {
            Collection6 returnValue = null;
            DbConnection cn = null;
            DbCommand cmd = null;

            // Created up front so that an execution failure or zero rows still yields an empty
            // collection. Null is kept for the invalid-table and exception paths.
            var colQARecords = new Collection6();

            string strProcName = "";

            try
            {
                // Procedure choice is a two-level lookup, first by table, then by time status. For
                // example, QATests with EarliestRecord gives csp_GetQATestsEarliest, and QADaily
                // with OtherTimeStatus gives csp_GetQADaily2.
                switch (lngTable)
                {
                    case var @case when @case == QATableEnum.QADaily:
                        {
                            switch (lngTimeStatus)
                            {
                                case TimeStatusEnum.LatestRecord:
                                    {
                                        strProcName = "csp_GetQADailyLatest";
                                        break;
                                    }

                                case TimeStatusEnum.EarliestRecord:
                                    {
                                        strProcName = "csp_GetQADailyEarliest";
                                        break;
                                    }

                                default:
                                    {
                                        strProcName = "csp_GetQADaily2";
                                        break;
                                    }
                            }

                            break;
                        }

                    case var case1 when case1 == QATableEnum.QATests:
                        {
                            switch (lngTimeStatus)
                            {
                                case TimeStatusEnum.LatestRecord:
                                    {
                                        strProcName = "csp_GetQATestsLatest";
                                        break;
                                    }

                                case TimeStatusEnum.EarliestRecord:
                                    {
                                        strProcName = "csp_GetQATestsEarliest";
                                        break;
                                    }

                                default:
                                    {
                                        strProcName = "csp_GetQATests";
                                        break;
                                    }
                            }

                            break;
                        }

                    default:
                        {
                            // This return comes before any connection or command exists, so the
                            // finally block has nothing to dispose.
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0177: Cannot get QA records; invalid table specified");
                            returnValue = null;
                            return returnValue;
                        }
                }

                // This connection is used to create the command. LoadQARecordsIntoCollection
                // obtains its own connection for the same site when it executes the command.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                // to match the C++ version, which ignores this for PIDs
                if (blnOrderByPID & lngSortOrder != CECalSortEnum.CECalSort_PID)
                {
                    // Example: GetQARecords with blnOrderByPID true and the default timestamp sort
                    // ends up sending the PID sort value as @orderBy. For QATests, or for the
                    // Latest and Earliest procedures, the changed value is never sent.
                    lngSortOrder = CECalSortEnum.CECalSort_PID;
                }

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strProcName);

                // Empty strings and zero IDs in these filters are replaced with NULL. Text filters
                // are sized by their field-length constants: clngSiteIDMaxLength, and the QA
                // parameter, span scale and result lengths.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);
                cmd.AddNewParameterInteger("@sourceTagID", DbType.Int32, lngSourceTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);
                cmd.AddNewParameter("@parameter", DbType.AnsiString, clngDBFieldLength_QA_Parameter, strParameter, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@spanScale", DbType.AnsiString, clngDBFieldLength_QA_SpanScale, strSpanScale, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // 2010-05-23 Updated to support Multi Test Types
                cmd.AddNewParameter("@testTypes", DbType.String, -1, strTestTypes, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Same date handling as in GetQADailyCount: an unset date goes as NULL, so either
                // end of the range can be left open.
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@result", DbType.AnsiString, clngDBFieldLength_QA_Result, strResult, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                //this is an optional parameter so we need to make sure what we are calling is 
                //able to accept this.
                //csp_getqadaily2 does... csp_getqatests does not
                if (lngTable == QATableEnum.QADaily && lngTimeStatus == TimeStatusEnum.OtherTimeStatus)
                {
                    // Sent with no zero replacement, so the numeric sort value always reaches the
                    // procedure, including any value of zero.
                    cmd.AddNewParameterInteger("@orderBy", DbType.Int32, VB6Helpers.CInt(lngSortOrder), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                    //other params for csp_getqadaily2
                    cmd.AddNewParameter("@onlyReturnNonOkRecords", DbType.Boolean, blnOnlyReturnNonOkRecords, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                }

                // LoadQARecordsIntoCollection both executes and disposes cmd. If it returns false,
                // the collection is still empty and is returned as such after this message, not as
                // null.
                if (!LoadQARecordsIntoCollection(strSiteID, cmd, strExpectedQATestType, ref colQARecords))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0178: Cannot load QA records");
                }

                returnValue = colQARecords;
                return returnValue;
            }
            catch (Exception e)
            {
                // Exceptions from any step, including those thrown out of
                // LoadQARecordsIntoCollection, are reported here and lead to the null return
                // below.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0179: Cannot load QA records; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
            }
            finally
            {
                // cmd may already be disposed by LoadQARecordsIntoCollection. Disposing it here
                // still covers the paths that threw before that call.
                cmd?.Dispose();
                cn?.Dispose();
            }

            //' if an error was encountered, return nothing
            returnValue = null;
            // Only the catch path reaches this line; the successful and invalid-table paths have
            // already returned.
            return returnValue;
        }

        //'get the QA tests that match all of the specified parameters
        //'this will get records where the tag ID is one of the members of TagList
        //  2008-03-12 this function never gets used or tested in VB or C++
        //' return as many records for each site as occurred between the dates (inclusive)
        public Collection6 GetQARecordsForTagList(string strSiteID, QATableEnum lngTable, object varTagList, object varSourceTagList, DateTime dtmFirst, DateTime dtmLast, string strExpectedQATestType, bool blnOnlyReturnNonOkRecords, bool blnOrderByPID)
        {
            Collection6 returnValue = null;
            DbConnection cn = null;
            DbCommand cmd = null;

            var colQARecords = new Collection6();

            string strTagIDs = "";
            string strSourceTagIDs = "";
            string strProcName = "";

            try
            {
                // Only QADaily has a tag-list procedure. Any other table, QATests included, is
                // rejected before a connection is opened.
                switch (lngTable)
                {
                    case var @case when @case == QATableEnum.QADaily:
                        {
                            strProcName = "csp_GetQADaily_TagLists";
                            break;
                        }

                    default:
                        {
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0180: Cannot get QA records; invalid table specified");
                            returnValue = null;
                            return returnValue;
                        }
                }

                // Both tag arrays become comma-separated strings. If a conversion yields an empty
                // string, the replacement option below sends it as NULL.
                strTagIDs = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(varTagList);
                strSourceTagIDs = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(varSourceTagList);

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strProcName);

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Size -1 keeps each list unbounded, since its length grows with the number of
                // tags.
                cmd.AddNewParameter("@tagIDs", DbType.String, -1, strTagIDs, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@sourceTagIDs", DbType.String, -1, strSourceTagIDs, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                //' had to do this as a switch because not every table has these parameters
                switch (lngTable)
                {
                    // The first switch has already returned for every table except QADaily, so
                    // this case always matches when reached.
                    case var case1 when case1 == QATableEnum.QADaily:
                        {
                            // blnOrderByPID is sent as @orderBySourceTagID. Unlike
                            // GetQARecordsCore, no @orderBy sort value is sent here.
                            cmd.AddNewParameter("@orderBySourceTagID", DbType.Boolean, blnOrderByPID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                            cmd.AddNewParameter("@onlyReturnNonOkRecords", DbType.Boolean, blnOnlyReturnNonOkRecords, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                            break;
                        }
                }

                // As in GetQARecordsCore, an execution failure is reported and an empty
                // collection, not null, is returned.
                if (!LoadQARecordsIntoCollection(strSiteID, cmd, strExpectedQATestType, ref colQARecords))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0181: Cannot load QA records");
                }

                returnValue = colQARecords;
                return returnValue;
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0182: Cannot load QA records; " + (VB6Helpers.CStr(VB6Helpers.Err.Number) + (", " + VB6Helpers.Err.Description))));
            }
            finally
            {
                cmd?.Dispose();
                cn?.Dispose();
            }

            //' if an error was encountered, return nothing
            returnValue = null;
            return returnValue;
        }

        public object LookForDuplicateCalsData(Collection6 colCals)
        {
            return VB6Helpers.EmptyDate;
        }


        #endregion

        #region Private Methods

        //' this function is setup specifically for the main functions that get collections of QA records
        //' because we've already handed in checks on all of the critical parameters, we can skip most verification
        private bool LoadQARecordsIntoCollection(string strSiteID, DbCommand cmd, string strExpectedQATestType, ref Collection6 col)
        {
            DbConnection cn = null;
            IDataReader dr = null;
            IQARecord qar = null;

            // col is passed by reference, so a null from the caller is replaced by a new
            // collection that the caller then sees.
            if (col == null)
            {
                col = new Collection6();
            }

            try
            {
                // The site ID is trimmed here before the connection-string lookup; callers pass it
                // untrimmed when they create the command.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                // If the command cannot be executed, the method returns false and leaves col
                // untouched; the caller decides how to report that.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0563"))
                {
                    // Rows are added in the order the procedure returns them, so any ordering
                    // requested through @orderBy carries into the collection.
                    while (dr.Read())
                    {
                        qar = LoadQARecordObjectFromCurrentRecord(dr, strExpectedQATestType);
                        // Null means the mapper rejected the row (missing or unexpected test type)
                        // or produced no object for its test type. Such rows are skipped, so the
                        // collection can hold fewer items than rows read.
                        if ((qar != null))
                        {
                            DBILInternalConstants.AddObjectToCollection(mobjMain, col, qar, "DBIL-0185: Cannot load QA record");
                        }
                    }
                    dr.Close();

                    // True even when no rows were read; zero rows is a valid, empty result.
                    return true;
                }

                // There is no catch here: exceptions go to the caller's catch, while the finally
                // still releases the reader, command and connection.
                return false;
            }
            finally
            {
                dr?.Dispose();
                // This disposes the command the caller created; the caller's own finally disposes
                // it again.
                cmd?.Dispose();
                cn?.Dispose();
            }
        }

        // 2010-02-05
        // This is where we create custom objects (for now)
        // Let the VB function create a normal file
        private IQARecord LoadQARecordObjectFromCurrentRecord(IDataReader dr, string strExpectedQATestType)
        {
            // Maps one row by fixed column positions: 0 GUID, 1 site ID, 2 tag ID, 3 source tag
            // ID, 4 parameter, 5 span scale, 6 test type, 7 start date, 8 end date, 9 result, 10
            // XValue. Every procedure read through here must return its columns in that order.
            IQARecord returnValue = null;
            // Test type and GUID are read first because the test type decides whether and which
            // object is built, and the GUID identifies the row in error messages.
            var strTestType = dr.GetStringSafe(6);
            var qarRecordGuid = dr.GetGuidSafeAsString(0);

            // A row whose test type is empty or NULL is rejected and no object is built for it.
            if (VB6Helpers.Len(strTestType) == 0)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0759: Cannot load QA record; test type is missing; RecID=" + qarRecordGuid));
                return null;
            }

            if (VB6Helpers.Len(strExpectedQATestType) != 0)
            {
                // The row passes if any of three checks succeeds: a text-compare exact match, the
                // test type found inside the expected string by text compare, or the test type
                // matching the expected string as a Like pattern. For example, with expected
                // "AAA,BBB" the type "BBB" passes by the substring check; with expected "B*" it
                // passes by the pattern check.
                if (VB6Helpers.StrComp(strExpectedQATestType, strTestType, CompareMethod.Text) != 0 && (VB6Helpers.Instr(1, strExpectedQATestType, strTestType, CompareMethod.Text) == 0) && !VB6Helpers.Like(strTestType, strExpectedQATestType, false))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, ("DBIL-0186: Cannot load QA record; test type '" + (strTestType + ("' is not an expected test type (" + (strExpectedQATestType + (") RecID=" + qarRecordGuid))))));
                    return null;
                }

                // The object is created for the row's actual test type, not for the expected
                // string. If this yields null, the row is dropped with no message from this
                // method.
                returnValue = DBILInternalConstants.GetNewInstanceOfSpecificQARecord(strTestType);
            }
            else
            {
                // return generic cQARecord
                returnValue = new QARecord();
            }

            if (returnValue != null)
            {
                returnValue.RecordGUID = qarRecordGuid;

                // Only the site ID is trimmed; parameter, span scale, result and XValue are stored
                // as returned.
                returnValue.SiteID = dr.GetStringSafe(1)?.Trim();
                // NULL IDs become 0 and NULL dates become default(DateTime), the same values the
                // query parameters turn into NULL.
                returnValue.TagID = dr.GetInt32Safe(2) ?? 0;
                returnValue.SourceTagID = dr.GetInt32Safe(3) ?? 0;
                returnValue.Parameter = dr.GetStringSafe(4);
                returnValue.SpanScale = dr.GetStringSafe(5);
                // The test type read earlier is reused, so the object carries the value that was
                // validated above.
                returnValue.TestType = strTestType;
                returnValue.QAStartDate = dr.GetDateTimeSafe(7) ?? default(DateTime);
                returnValue.QAEndDate = dr.GetDateTimeSafe(8) ?? default(DateTime);
                returnValue.Result = dr.GetStringSafe(9);
                returnValue.XValue = dr.GetStringSafe(10);
            }

            return returnValue;
        }
        #endregion
    }
    #endregion
}
