/*
 * Reads combined QA daily records through stored procedures into a Collection6, inserts or updates
 * and deletes QA records in one of two tables chosen by QATableEnum, and turns constant records
 * into typed objects. Both public getters bind their parameters onto a stored-procedure command
 * and pass it to LoadQADailyCombinedCalRecordsIntoCollection, which executes it, maps each row
 * through LoadQADailyCombinedRecordObjectFromCurrentRecord and disposes the command. SaveQARecord2
 * unpacks an IQARecord into SaveQARecord and copies the returned GUID back onto the record.
 * Failures are reported through mobjMain.RaiseMsg with a DBIL code rather than thrown, so callers
 * must check the returned null or false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using CodeArchitects.VB6Library;
using C7mMsgs;
using ZaltaDex;
using static ZaltaDex.UtilityFunctions;
using static ZaltaDex.UtilityDbFunctions;
using System.Data.Common;
using static ZaltaDex.DBConstants;
using static ZaltaDex.DBDataQAConstants;

namespace TalvaRo
{
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        /// <summary>
        /// Returns the records produced by csp_GetQADailyCombinedTop for one tag and test type. The
        /// result is null only when an exception is caught. A false result from the loader raises
        /// DBIL-0723 but still returns the collection, which is then empty because the loader reads
        /// no rows in that case.
        /// </summary>
        public Collection6 GetQADailyCombinedTopCalRecords(string strSiteID, int lngTagID,
                        string strTestType, DateTime dtmLast, int lngTopCount)
        {
            DbConnection? cn = null;
            DbCommand? cmd = null;
            Collection6 col = new();

            try
            {
                // The command is created on this connection. The loader opens a second connection
                // for the trimmed site ID and passes that one to
                // ExecuteCommandAndReturnDataReader.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetQADailyCombinedTop");
                // The replacement option on each parameter controls which value is sent as NULL.
                // Here an empty site ID is sent as NULL.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);
                cmd.AddNewParameter("@testType", DbType.AnsiString, clngDBFieldLength_QA_TestType, strTestType,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // dtmLast is bound to @qaStartDate. A default DateTime (DateTime.MinValue) is sent
                // as NULL, not as a date.
                cmd.AddNewParameter("@qaStartDate", DbType.DateTime, 0,
                                UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // With ZeroValueReplacementOption.None, a top count of 0 is sent as 0 and not as
                // NULL.
                cmd.AddNewParameterInteger("@topCount", DbType.Int32, lngTopCount,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);

                // The loader takes col by ref and may replace it. The collection returned below is
                // therefore whatever instance the loader left in col.
                if (!LoadQADailyCombinedCalRecordsIntoCollection(strSiteID, cmd, ref col))
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0723: Cannot load QADailyCombinedTop records");
                return col;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0724: Cannot load QADailyCombinedTop records; " +
                            VB6Helpers.Err.Number + ", " + VB6Helpers.Err.Description);
                // Callers must test for null, because the DBIL-0724 message is the only other sign
                // of failure.
                return null;

            }
            finally
            {
                // The loader has already disposed cmd. These calls release the caller's references
                // whether the method returned normally or from the catch block.
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
        }

        /// <summary>
        /// Returns csp_GetQADailyCombined_TagLists rows for two sets of tag IDs between two dates.
        /// The error handling follows GetQADailyCombinedTopCalRecords: an empty collection comes
        /// back after a loader failure, and null comes back after an exception.
        /// </summary>
        public Collection6 GetQADailyCombinedForTagList(string strSiteID, dynamic varTagList,
                        dynamic varSourceTagList, DateTime dtmFirst, DateTime dtmLast)
        {
            DbConnection? cn = null;
            DbCommand? cmd = null;
            Collection6 col = new();

            string strTagList = "";
            string strSourceTagList = "";

            try
            {
                // The dynamic arrays become comma-delimited strings before any connection is
                // opened. A conversion exception therefore lands in the catch block with nothing
                // yet to dispose.
                strTagList = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(varTagList);
                strSourceTagList = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(varSourceTagList);

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetQADailyCombined_TagLists");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // A size of -1 declares an unbounded string parameter, so long ID lists are not
                // truncated. An empty list is sent as NULL.
                cmd.AddNewParameter("@tagIDs", DbType.String, -1, strTagList,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@sourceTagIDs", DbType.String, -1, strSourceTagList,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Either date left at its default value is sent as NULL instead of
                // DateTime.MinValue.
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0,
                                UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0,
                                UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                if (!LoadQADailyCombinedCalRecordsIntoCollection(strSiteID, cmd, ref col))
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0740: Cannot load QADailyCombinedForTagList records");
                return col;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0741: Cannot load QADailyCombinedForTagList records; " +
                            VB6Helpers.Err.Number + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
        }




        /// <summary>
        /// Executes a prepared command and appends one QADailyCombined per row to col. The method
        /// has no catch, so exceptions reach the public caller's handler. It owns cmd once called:
        /// the finally block disposes cmd, so a caller cannot reuse it.
        /// </summary>
        private bool LoadQADailyCombinedCalRecordsIntoCollection(string strSiteID, DbCommand cmd,
                        ref Collection6 col)
        {
            DbConnection? cn = null;
            IDataReader? dr = null;
            QADailyCombined? rec = null;

            // A null collection is replaced with a new one. Because col is passed by ref, the
            // caller receives that new instance.
            if (col == null) col = new();

            try
            {
                // The null-conditional Trim passes a null site ID through as null, while a padded
                // one such as " S1 " is looked up as "S1".
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                // When execution fails, the helper reports the error with the code DBIL-0725. The
                // method then returns false without touching col, leaving it empty.
                if (ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0725"))
                {
                    while (dr.Read())
                    {
                        rec = LoadQADailyCombinedRecordObjectFromCurrentRecord(dr);
                        // Each object is added with the code DBIL-0726, which the helper reports
                        // if the add fails.
                        if (rec != null)
                            DBILInternalConstants.AddObjectToCollection(mobjMain, col, rec,
                                            "DBIL-0726: Cannot load QADailyCombined record");
                    }
                    // The reader is closed before returning true. The finally block then disposes
                    // the reader, the command and the loader's own connection in that order.
                    dr.Close();
                    return true;
                }
                return false;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
        }

        /// <summary>
        /// Builds one record from the current row. The column ordinals are not in constructor
        /// order: ordinal 13 is read between 7 and 8, and ordinal 14 between 10 and 11. A NULL
        /// integer becomes 0, a NULL date becomes DateTime.MinValue, and a NULL boolean becomes
        /// false. Only column 0 is trimmed.
        /// </summary>
        private QADailyCombined LoadQADailyCombinedRecordObjectFromCurrentRecord(IDataReader dr)
        {
            return new QADailyCombined(dr.GetStringSafe(0)?.Trim(), dr.GetInt32Safe(1) ?? 0, dr.GetStringSafe(2)
                                    , dr.GetStringSafe(3), dr.GetStringSafe(4)
                                    , dr.GetDateTimeSafe(5) ?? new DateTime(), dr.GetGuidSafeAsString(6)
                                    , dr.GetStringSafe(7), dr.GetInt32Safe(13) ?? 0, dr.GetStringSafe(8)
                                    , dr.GetGuidSafeAsString(9), dr.GetStringSafe(10), dr.GetInt32Safe(14) ?? 0
                                    , dr.GetStringSafe(11), dr.GetBooleanSafe(12) ?? false
                                    );
        }

        /// <summary>
        /// Saves an IQARecord by forwarding its fields. The GUID is copied into a local because
        /// SaveQARecord needs it by ref.
        /// </summary>
        public bool SaveQARecord2(IQARecord objRecord, QATableEnum lngTable)
        {
            try
            {
                string strTemp = objRecord.RecordGUID;
                bool blnResult = this.SaveQARecord(ref strTemp, objRecord.SiteID, lngTable, objRecord.TagID,
                                        objRecord.SourceTagID, objRecord.Parameter, objRecord.SpanScale,
                                        objRecord.TestType, objRecord.QAStartDate, objRecord.QAEndDate,
                                        objRecord.Result, objRecord.XValue);
                // The GUID is written back even when the save failed. SaveQARecord changes it only
                // after reading a returned row, so otherwise the record keeps its original GUID.
                objRecord.RecordGUID = strTemp;
                return blnResult;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0187: Cannot save QA record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", "
                            + VB6Helpers.Err.Description);
                return false;
            }
        }

        /// <summary>
        /// Inserts or updates one QA row and returns the stored GUID through strRecordGUID. It
        /// returns false on an invalid table, a failed execution or an exception.
        /// </summary>
        public bool SaveQARecord(ref string strRecordGUID, string strSiteID, QATableEnum lngTable,
                        int lngTagID, int lngSourceTagID, string strParameter, string strSpanScale,
                        string strTestType, DateTime dtmQAStartDate, DateTime? dtmQAEndDate,
                        string strResult, string strXValue)
        {
            bool blnOk = false;
            DbConnection? cn = null;
            DbCommand? cmd = null;
            IDataReader? dr = null;
            string strSqlStatementName = "";

            try
            {
                // The table value selects the stored procedure. An unknown value raises DBIL-0188
                // and returns false before any connection is opened, so the finally block has
                // nothing to dispose.
                switch (lngTable)
                {
                    case QATableEnum.QADaily:
                        strSqlStatementName = "csp_UpdateQADaily";
                        break;
                    case QATableEnum.QATests:
                        strSqlStatementName = "csp_UpdateQATest";
                        break;
                    default:
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0188: Cannot insert or update QA record; invalid table specified");
                        return blnOk;
                }

                // This call passes true as the connection flag, where the read methods above pass
                // false. The delete method also passes true.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = GetNewCommandForStoredProcedure(mobjMain, cn, strSqlStatementName);
                // The GUID string is converted to a Guid value for the @recordID parameter.
                cmd.AddNewParameter("@recordID", DbType.Guid,
                                DBILInternalConstants.ConvertStringToGuid(strRecordGUID),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The tag ID uses no replacement, so 0 is sent as 0. The source tag ID below is
                // sent as NULL when it is 0.
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.None);
                cmd.AddNewParameterInteger("@sourceTagID", DbType.Int32, lngSourceTagID,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceZeroWithNull);
                cmd.AddNewParameter("@parameter", DbType.AnsiString, clngDBFieldLength_QA_Parameter, strParameter,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@spanScale", DbType.AnsiString, clngDBFieldLength_QA_SpanScale, strSpanScale,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@testType", DbType.AnsiString, clngDBFieldLength_QA_TestType, strTestType,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@qaStartDate", DbType.DateTime, 0,
                                UtilityFunctions.ConvertDynamicToNullableDateTime(dtmQAStartDate),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The end date is nullable. A null value or DateTime.MinValue both reach the
                // procedure as NULL.
                cmd.AddNewParameter("@qaEndDate", DbType.DateTime, 0,
                                UtilityFunctions.ConvertDynamicToNullableDateTime(dtmQAEndDate),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@result", DbType.AnsiString, clngDBFieldLength_QA_Result, strResult,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // XValue is an unbounded Unicode parameter, while the other text fields are sized
                // ANSI strings.
                cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue,
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                if (ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0564"))
                {
                    // The procedure is expected to return the GUID in the first column. If it
                    // returns no row, DBIL-0189 is raised, blnOk still becomes true and
                    // strRecordGUID keeps its input value.
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0189: Unexpected result while saving QA record; GUID not returned");
                    }
                    else
                    {
                        strRecordGUID = dr.GetGuidSafeAsString(0);
                    }

                    dr.Close();
                    // Clearing dr after Close keeps the finally block from disposing the reader a
                    // second time.
                    dr = null;
                    blnOk = true;
                }

                return blnOk;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0190: Cannot save QA record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
        }

        /// <summary>
        /// Deletes one QA row by GUID from the table selected by lngTable. Unknown table values
        /// raise DBIL-0191 and return false before connecting.
        /// </summary>
        public bool DeleteQARecord(string strSiteID, string strRecordGUID, QATableEnum lngTable)
        {
            bool blnOk = false;
            DbConnection? cn = null;
            DbCommand? cmd = null;
            string strSqlStatementName = "";

            try
            {
                switch (lngTable)
                {
                    case QATableEnum.QADaily:
                        strSqlStatementName = "csp_DeleteQADaily";
                        break;
                    case QATableEnum.QATests:
                        strSqlStatementName = "csp_DeleteQATest";
                        break;
                    default:
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0191: Cannot delete QA record; invalid table specified");
                        return blnOk;
                }

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = GetNewCommandForStoredProcedure(mobjMain, cn, strSqlStatementName);
                cmd.AddNewParameter("@recordID", DbType.Guid,
                                DBILInternalConstants.ConvertStringToGuid(strRecordGUID),
                                ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // Returns the helper's result directly. The helper reports its own failures with
                // DBIL-0565, and the finally block still disposes the command and the connection.
                return ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0565", "Delete QA record");
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0192: Cannot delete QA record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
        }


        /// <summary>
        /// Wraps GetConstantRecords and converts its records into typed objects. Only the class
        /// "C5HGTRAP" is supported, and each non-null record becomes a ConstantHgTrap loaded from
        /// that record. A null record list returns an empty collection without a message, any other
        /// class returns an empty collection after DBIL-0484, and an exception returns null.
        /// </summary>
        [VB6Annotation(ParamDefaultValues = [null, null, null, null, ""])]
        public Collection6? GetConstantClasses(string strSiteID, string strConstClass, dynamic? dtmFirst = null,
                    dynamic? dtmLast = null, string strConstID = "")
        {
            Collection6? col = null;
            ConstantRecord? rec = null;
            Collection6 col2 = new Collection6();
            ConstantHgTrap? obj = null;
            try
            {
                // The arguments are passed in a different order from this method's own signature:
                // the two dates come before the class and the ID.
                col = GetConstantRecords(strSiteID, dtmFirst, dtmLast, strConstClass, strConstID);
                if (col != null)
                {
                    if (strConstClass == "C5HGTRAP")
                    {
                        foreach (ConstantRecord itemLoopVariable in col)
                        {
                            rec = itemLoopVariable;
                            if (rec != null)
                            {
                                obj = new ConstantHgTrap();
                                obj.LoadFromConstantRecord(rec, mobjMain);
                                col2.Add(obj);
                            }
                        }
                        rec = null;
                    }
                    else
                    {
                        // Records of an unsupported class are not copied. The empty col2 is still
                        // returned below, so callers cannot tell "no records" apart from "unknown
                        // class" except by the message.
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0484:  Unknown class specified for constants table.");
                    }
                }
                return col2;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0485:  Cannot load Constant classes; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
        }
    }
}
