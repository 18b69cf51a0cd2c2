/*
 * Writes cylinder coordinator results, QA usage flags and cylinder errors to a site's database
 * through stored procedures, turns one data reader row into a cylinder record, and loads QA
 * records into lists. Each save method gets a connection for the site, builds a stored procedure
 * command, adds input parameters, runs it with no result set and returns the executor's boolean.
 * On an exception it raises an error message with its own code and returns false, and it disposes
 * the command and then the connection in finally. The QA list methods call shared loaders and copy
 * or filter the result into a new list. They return null when the loader gives null or when an
 * exception is caught and reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace TalvaRo
{
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        /// <summary>
        /// Sends the site id and three XML sets (in use, new in use, disposed to spare) to one
        /// procedure in a single call, so all three are written by the same command.
        /// </summary>
        public bool SaveCylinderCoordinatorXmlResults(string siteId, SqlXml xmlInUse, SqlXml xmlNewInUse, SqlXml xmlDispToSpare)
        {
            // The locals start as null so that finally can dispose only what was actually created;
            // if GetConnection throws, oCmd is still null.
            DbConnection oConn = null;
            DbCommand oCmd = null;
            bool retval = default;
            try
            {
                // The site id picks the connection string here and is also passed below as the
                // @siteID parameter.
                oConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                oCmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConn, "csp_Cylinder_SaveCylinderCoordinatorResults");

                oCmd.AddNewParameter("@siteID", DbType.String, siteId, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The XML parameters use the overload with an extra size argument of 0 before the
                // value, while @siteID uses the shorter one.
                oCmd.AddNewParameter("@inUse", DbType.Xml, 0, xmlInUse, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@newInUse", DbType.Xml, 0, xmlNewInUse, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@dispToSpare", DbType.Xml, 0, xmlDispToSpare, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // The executor gets code DBIL-0774 and a description; an exception that reaches
                // this method is reported under DBIL-0775 instead.
                retval = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(
                    mobjMain, oCmd, oConn,
                    "DBIL-0774", "Save Cylinder Coordinator Results to DB");
                return retval;
            }
            catch (Exception ex)
            {
                // The exception is reported and not rethrown, so a caller sees only the false
                // return value.
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0775: Cannot save Cylinder Coordinator Results to DB; " + ex.Message);
                retval = false;
                return retval;
            }
            finally
            {
                // The command is disposed before its connection, and both use ?. because an early
                // failure can leave either one null.
                oCmd?.Dispose();
                oConn?.Dispose();
            }
        }

        /// <summary>
        /// Same steps as the XML save, but it calls a different procedure and sends the three sets
        /// as DbType.String text with no size argument. Errors use codes DBIL-0809 and DBIL-0810.
        /// </summary>
        public bool SaveCylinderCoordinatorJsonResults(string siteId, string jsonInUse, string jsonNewInUse, string jsonDispToSpare)
        {
            DbConnection oConn = null;
            DbCommand oCmd = null;
            bool retval = default;
            try
            {
                oConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                oCmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConn, "csp_Cylinder_SaveCylinderCoordinatorJsonResults");

                oCmd.AddNewParameter("@siteID", DbType.String, siteId, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@inUse", DbType.String, jsonInUse, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@newInUse", DbType.String, jsonNewInUse, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@dispToSpare", DbType.String, jsonDispToSpare, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                retval = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(
                    mobjMain, oCmd, oConn,
                    "DBIL-0809", "Save Cylinder Coordinator Results to DB");

                return retval;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0810: Cannot save Cylinder Coordinator Results to DB; " + ex.Message);
                retval = false;
                return retval;
            }
            finally
            {
                oCmd?.Dispose();
                oConn?.Dispose();
            }
        }

        /// <summary>
        /// Saves one XML set of in-use cylinder updates for the site in one procedure call, with
        /// codes DBIL-0776 and DBIL-0777.
        /// </summary>
        public bool SaveCylinderUpdateInUseCylinderResults(string siteId, SqlXml updateInUse)
        {
            DbConnection oConn = null;
            DbCommand oCmd = null;
            bool retval = default;
            try
            {
                oConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                oCmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConn, "csp_Cylinder_SaveCylinderCoordinatorUpdateResults");

                oCmd.AddNewParameter("@siteID", DbType.String, siteId, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                oCmd.AddNewParameter("@updateInUse", DbType.Xml,  0, updateInUse, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                retval = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(
                    mobjMain, oCmd, oConn,
                    "DBIL-0776", "Save Cylinder Coordinator Update Results to DB");
                return retval;
            }
            catch (Exception ex)
            {
            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0777: Cannot save Cylinder Coordinator Update Results to DB; " + ex.Message);
            retval = false;
            return retval;
            }
            finally
            {
                oCmd?.Dispose();
                oConn?.Dispose();
            }
        }

        /// <summary>
        /// The site id only chooses the connection string here; unlike the coordinator saves, it is
        /// not sent as a parameter, so the procedure gets only the XML set.
        /// </summary>
        public bool SaveCylinderUsedByQAResults(string siteId, SqlXml xmlUsedByQA)
        {
            DbConnection oConn = null;
            DbCommand oCmd = null;
            bool retval = default;
            try
            {
                oConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                // Codes DBIL-0778 and DBIL-0779 belong to this procedure call.
                oCmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConn, "csp_Cylinder_SaveCylinderUsedByQAResults");

                oCmd.AddNewParameter("@usedByQA", DbType.Xml,  0, xmlUsedByQA, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                retval = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(
                    mobjMain, oCmd, oConn,
                    "DBIL-0778", "Save Cylinder Used By QA Results to DB");
                return retval;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0779: Cannot save Cylinder Used By QA Results to DB; " + ex.Message);
                retval = false;
                return retval;
            }
            finally
            {
                oCmd?.Dispose();
                oConn?.Dispose();
            }
        }

        /// <summary>
        /// Like the QA save, the site id only selects the database, and the XML error set is the
        /// only parameter.
        /// </summary>
        public bool SaveCylinderErrorResults(string siteId, SqlXml xmlCylErrors)
        {
            DbConnection oConn = null;
            DbCommand oCmd = null;
            bool retval = default;
            try
            {
                oConn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                oCmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConn, "csp_Cylinder_SaveCylinderErrorInfo");

                oCmd.AddNewParameter("@errorInfo", DbType.Xml, 0, xmlCylErrors, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                retval = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(
                    mobjMain, oCmd, oConn,
                    "DBIL-0794", "Save Cylinder Error Messages to DB");
                return retval;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0795: Cannot save Cylinder Errors to DB; " + ex.Message);
                retval = false;
                return retval;
            }
            finally
            {
                oCmd?.Dispose();
                oConn?.Dispose();
            }
        }

        #region Retrieve Cylinder Records from DB


        /// <summary>
        /// Builds a cylinder record from the reader's current row by column position: 0 record id,
        /// 1 site, 2 cylinder id, 3 expiry date, 4 vendor id, 5 gas type code, 6 component gases, 7
        /// used for QA, 8 created by HMI edit, 9 state. The caller must already have moved the
        /// reader onto a row. When the factory gives null, no column is read and null is returned.
        /// </summary>
        private IDBCylinder LoadDBCylinderRecordObjectFromCurrentRecord(IDataReader dr, IDBCylinderFactory cf)
        {
            IDBCylinder ucy = cf.CreateNew();
            if (ucy != null)
            {
                DateTime? dtExpDate;
                string strExpDate;

                var strSiteId = "";
                // Each text column is read twice, once to test and once to keep. For example, "
                // AB1 " becomes "AB1", while null or "   " leaves the default "".
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(1)?.Trim()))
                    strSiteId = dr.GetStringSafe(1)?.Trim();

                var strCylId = "";
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(2)?.Trim()))
                    strCylId = dr.GetStringSafe(2)?.Trim();

                // A null date becomes "", and any other date becomes text in yyyy-MM-dd form, so
                // its time part is dropped.
                dtExpDate = dr.GetDateTimeSafe(3);
                if (!dtExpDate.HasValue)
                    strExpDate = "";
                else
                    strExpDate = dtExpDate?.ToString("yyyy-MM-dd");

                var strCylVID = "";
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(4)?.Trim()))
                    strCylVID = dr.GetStringSafe(4)?.Trim();

                var strEgt = "";
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(5)?.Trim()))
                    strEgt = dr.GetStringSafe(5)?.Trim();

                var strCylCompG = "";
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(6)?.Trim()))
                {
                    strCylCompG = dr.GetStringSafe(6)?.Trim();
                    // The encoded "&quot;" sequence is turned back into a literal double quote.
                    // The text is changed only when the column is not blank.
                    strCylCompG = strCylCompG.Replace("&quot;", "\"");
                }

                // Column 9 is read here, while columns 7 and 8 are read as booleans further down.
                var strState = "";
                if (!string.IsNullOrWhiteSpace(dr.GetStringSafe(9)?.Trim()))
                    strState = dr.GetStringSafe(9)?.Trim();

                // The record id is taken from column 0 as a Guid in string form, with no trim or
                // blank check, unlike the text columns.
                ucy.RecordId = dr.GetGuidSafeAsString(0);
                ucy.SiteId = strSiteId;
                ucy.CylId = strCylId;
                ucy.CylExpDate = strExpDate;
                ucy.CylVendorId = strCylVID;
                ucy.CylEpaGasTypeCode = strEgt;
                ucy.CylComponentGases = strCylCompG;
                // Comparing with true makes every non-true result count as false, including null
                // if the helper returns a nullable value.
                ucy.UsedForQA = dr.GetBooleanSafe(7) == true;
                ucy.CreatedByHmiEdit = dr.GetBooleanSafe(8) == true;
                ucy.CylState = strState;
            }
            return ucy;
        }
        #endregion

        /// <summary>
        /// Turns both int arrays into comma-delimited strings, passes them to the string-based
        /// loader for the date range, and copies each returned record into a new list.
        /// </summary>
        public IList<QADailyCombined> GetQADailyCombinedForTagList2(string strSiteID, int[] tagList, int[] sourceTagList, DateTime dtmFirst, DateTime dtmLast)
        {
            try
            {
                var strTagList = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(tagList);
                var strSourceTagList = UtilityFunctions.ConvertNumericArrayToCommaDelimitedList(sourceTagList);

                // An exception during the array conversion or the load is caught below and
                // reported as DBIL-0800.
                var recordSetCs = GetQADailyCombinedForTagList(strSiteID, strTagList, strSourceTagList, dtmFirst, dtmLast);

                // retVal stays null when the loader returns null, so callers can tell a missing
                // record set apart from an empty list.
                List<QADailyCombined> retVal = null;

                if (recordSetCs != null)
                {
                    retVal = new List<QADailyCombined>();
                    foreach (QADailyCombined rec in recordSetCs)
                    {
                        retVal.Add(rec);
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg,
                    "DBIL-0800: Cannot load QADailyCombinedForTagList records; " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads QA records for one source tag. Null dates are sent to the core loader as
        /// DateTime.MinValue. When useSpecificQARecordClasses is true, the test type string is also
        /// passed as the expected test type argument; otherwise that argument is "".
        /// </summary>
        public IList<IQARecord> GetQARecords2(string strSiteID, QATableEnum lngTable,
            DateTime? dtmFirst, DateTime? dtmLast, string strTestTypes = "", int lngSourceTagID = 0,
            bool useSpecificQARecordClasses = false, bool blnOnlyReturnNonOkRecords = false, CECalSortEnum lngSortOrder = CECalSortEnum.CECalSort_TStamp)
        {

            try
            {
                // The tag id is fixed at 0, and the parameter, span scale and result filters are
                // empty strings. lngSourceTagID goes to the loader, so filtering by source tag
                // happens there, not in this method.
                var qaRecords = GetQARecordsCore(strSiteID, lngTable, 0, lngSourceTagID, "", "", strTestTypes, dtmFirst.GetValueOrDefault(), dtmLast.GetValueOrDefault(), "", useSpecificQARecordClasses ? strTestTypes : "", TimeStatusEnum.OtherTimeStatus, blnOnlyReturnNonOkRecords, false, lngSortOrder);

                List<IQARecord> retVal = null;
                if (qaRecords != null)
                {
                    retVal = new List<IQARecord>();

                    foreach (IQARecord rec in qaRecords)
                    {
                        // Unlike the array overload, this loop adds null elements as they are.
                        retVal.Add(rec);
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0801: Cannot load QA records; " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads QA records the same way, but with source tag 0 sent to the core loader, and then
        /// filters in memory against sourceTagList.
        /// </summary>
        public IList<IQARecord> GetQARecords2(string strSiteID, QATableEnum lngTable,
            DateTime? dtmFirst, DateTime? dtmLast, string strTestTypes = "",
            int[] sourceTagList = null,
            bool useSpecificQARecordClasses = false, bool blnOnlyReturnNonOkRecords = false, CECalSortEnum lngSortOrder = CECalSortEnum.CECalSort_TStamp)
        {

            try
            {
                // The arguments match the single-tag overload except the source tag, which is
                // always 0 here, so the loader's result is narrowed only by the loop below.
                var qaRecords = GetQARecordsCore(strSiteID, lngTable, 0, 0, "", "", strTestTypes, dtmFirst.GetValueOrDefault(), dtmLast.GetValueOrDefault(), "", useSpecificQARecordClasses ? strTestTypes : "", TimeStatusEnum.OtherTimeStatus, blnOnlyReturnNonOkRecords, false, lngSortOrder);

                List<IQARecord> retVal = null;
                if (qaRecords != null)
                {
                    retVal = new List<IQARecord>();

                    foreach (IQARecord rec in qaRecords)
                    {
                        // Null records are skipped. With a sourceTagList, a record is kept only if
                        // its SourceTagID appears in it, so an empty array always gives an empty list.
                        if (rec != null && (sourceTagList == null || sourceTagList.Contains(rec.SourceTagID)))
                            retVal.Add(rec);
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg,
                    "DBIL-0802: Cannot load QA records; " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads QA records with tag, parameter, span scale, result, expected test type and PID
        /// ordering passed straight to the core loader. It then filters by source tag in memory and
        /// wraps each kept record in a new QALinearityRecord. Unlike GetQARecords2, the dates are
        /// required and are not nullable.
        /// </summary>
        public IList<QALinearityRecord> GetCgaLinearityRecords(string strSiteID, QATableEnum lngTable,
            DateTime dtmFirst, DateTime dtmLast, string strTestTypes = "", int lngTagID = 0, int[] sourceTagList = null,
            string strParameter = "", string strSpanScale = "", string strResult = "", string strExpectedQATestType = "", bool blnOnlyReturnNonOkRecords = false, bool blnOrderByPID = false, CECalSortEnum lngSortOrder = CECalSortEnum.CECalSort_TStamp)
        {
            try
            {
                // The source tag argument is 0, so sourceTagList is applied in the loop below
                // rather than by the loader.
                var qaRecords = GetQARecordsCore(strSiteID, lngTable, lngTagID, 0, strParameter, strSpanScale, strTestTypes, dtmFirst, dtmLast, strResult, strExpectedQATestType, TimeStatusEnum.OtherTimeStatus,
                    blnOnlyReturnNonOkRecords, blnOrderByPID, lngSortOrder);

                List<QALinearityRecord> retVal = null;
                if (qaRecords != null)
                {
                    retVal = new List<QALinearityRecord>();

                    // Each element is taken as IQARecord, the type LoadFromQARecord is given, since
                    // with an expected test type it is a QACalRecord or QALinearityRecord.
                    foreach (IQARecord rec in qaRecords)
                    {
                        // Null records are skipped. With a sourceTagList, only records whose
                        // SourceTagID is in the array are kept.
                        if (rec != null && (sourceTagList == null || sourceTagList.Contains(rec.SourceTagID)))
                        {
                            // A new QALinearityRecord is created for each kept record and filled
                            // from it, so the list holds these copies and never the loader's own
                            // objects.
                            var qalr = new QALinearityRecord();
                            qalr.LoadFromQARecord(rec);

                            retVal.Add(qalr);
                        }
                    }
                }
                return retVal;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by LoadFromQARecord, ends the whole load,
                // which is reported as DBIL-0803 and returns null rather than a partial list.
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0803: Cannot load QA records; " + ex.Message);
                return null;
            }
        }
    }
}
