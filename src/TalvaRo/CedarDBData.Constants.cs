/*
 * Reads, saves and deletes constant records and looks up the database user name, each through a
 * stored procedure run on a connection that the connection wrapper opens for the given site ID. A
 * read goes from GetConstantRecords to the core method, which binds the filter parameters and
 * passes the command to a loader. The loader executes it, maps each row by column position into a
 * ConstantRecord and adds that record to a collection. The object form of save hands off to the
 * parameter form and copies the returned GUID back into the record. Errors are caught and reported
 * through mobjMain.RaiseMsg with DBIL codes, and each method that opens a connection disposes its
 * reader, command and connection in a finally block.
 */
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data.Common;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    public partial class CedarDBData : ICedarDB, IDisposable
    {
        #region CEDAR Consts

        /// <summary>
        /// The attribute's defaults line up with the five parameters: no site default, both dates
        /// null and both filter strings empty.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new Object[] { null, null, null, "", "" })]
        public Collection6 GetConstantRecords(string strSiteID, dynamic dtmFirst = null, dynamic dtmLast = null,
            string strConstClass = "", string strConstID = "")
        {
            // The dynamic date arguments are passed on as object, and the core method converts
            // them to nullable DateTime before binding.
            return this.GetConstantRecordsCore(strSiteID, dtmFirst, dtmLast, strConstClass, strConstID);
        }

        /// <summary>
        /// Returns the collection even when the loader reports failure, after raising DBIL-0193.
        /// Returns null only when an exception escapes, including one thrown inside the loader,
        /// which has no catch of its own.
        /// </summary>
        private Collection6 GetConstantRecordsCore(string strSiteID, object dtmFirst = null, object dtmLast = null,
            string strConstClass = "", string strConstID = "")
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            Collection6 GetConstantRecordsRet = default;
            var col = new Collection6();
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, this.GetConnectionString(strSiteID),
                    false);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetConstants");

                // AnsiString sizes here are clngSiteIDMaxLength for the site, 50 for the class and
                // 100 for the ID, the same sizes that SaveConstantRecord binds.
                cmd.AddNewParameter("@siteID", System.Data.DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                cmd.AddNewParameter("@constClass", System.Data.DbType.AnsiString, 50, strConstClass);
                cmd.AddNewParameter("@constID", System.Data.DbType.AnsiString, 100, strConstID);
                cmd.AddNewParameter("@firstDate", System.Data.DbType.DateTime, 0, 
                    UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst),
                    System.Data.ParameterDirection.Input,
                    ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", System.Data.DbType.DateTime, 0, 
                    UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast),
                    System.Data.ParameterDirection.Input,
                    ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                
                // The loader disposes cmd in its own finally, so the Dispose in the outer finally
                // below runs on the same command a second time.
                if (!this.LoadConstantRecordsIntoCollection(strSiteID, cmd, ref col))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0193: Cannot load Constant records");
                }
                GetConstantRecordsRet = col;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0194: Cannot load Constant records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                GetConstantRecordsRet = null;
            }
            finally
            {
                cmd?.Dispose();
                cn?.Dispose();
            }
            return GetConstantRecordsRet;
        }

        /// <summary>
        /// Executes cmd against a second connection opened here with the trimmed site ID and
        /// appends one ConstantRecord per row to col. Returns true only when the command produced a
        /// reader, and creates col when the caller passes null. Exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        private bool LoadConstantRecordsIntoCollection(string strSiteID, DbCommand cmd, ref Collection6 col)
        {
            DbConnection cn = null;
            System.Data.IDataReader rdr = null;
            ConstantRecord cr = null;
            if (null == col) col = new Collection6();
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, this.GetConnectionString(strSiteID?.Trim()),
                    false);

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out rdr, "DBIL-0566"))
                {
                    while (rdr.Read())
                    {
                        cr = new ConstantRecord();
                        this.LoadConstantRecordObjectFromCurrentRecord(cr, rdr);
                        // Each row gets a new ConstantRecord, so no two collection entries share
                        // an instance.
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, cr,
                            "DBIL-0195: Cannot load Constant record");
                    }
                    rdr.Close();
                    return true;
                }
            }
            finally
            {
                rdr?.Dispose();
                cmd?.Dispose();
                cn?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Reads by column position, so csp_GetConstants must keep the column order GUID, site,
        /// class, ID, start date, end date, numeric value, text value.
        /// </summary>
        private void LoadConstantRecordObjectFromCurrentRecord(ConstantRecord cr, System.Data.IDataReader dr)
        {
            cr.RecordGUID = dr.GetGuidSafeAsString(0);
            // Only SiteID is trimmed; ConstClass and ConstID keep any padding the database
            // returns.
            cr.SiteID = dr.GetStringSafe(1)?.Trim();
            cr.ConstClass = dr.GetStringSafe(2);
            cr.ConstID = dr.GetStringSafe(3);
            // A null date becomes default(DateTime), which is DateTime.MinValue, so a missing date
            // cannot be told apart from MinValue afterwards.
            cr.StartDate = dr.GetDateTimeSafe(4).GetValueOrDefault();
            cr.EndDate = dr.GetDateTimeSafe(5).GetValueOrDefault();
            // NValue keeps the reader's raw object without conversion, so a null column arrives as
            // DBNull.Value under standard IDataReader behaviour.
            cr.NValue = dr.GetValue(6);
            cr.XValue = dr.GetStringSafe(7);
        }

        /// <summary>
        /// Passes the record's fields to SaveConstantRecord and writes the GUID back into objRecord
        /// afterwards. This catch only sees errors outside that call, such as a null objRecord,
        /// because SaveConstantRecord catches its own.
        /// </summary>
        public bool SaveConstantRecord2(ConstantRecord objRecord)
        {
            try
            {
                string strRecordGUID = objRecord.RecordGUID;
                var ret = this.SaveConstantRecord(ref strRecordGUID, objRecord.SiteID, objRecord.ConstClass,
                    objRecord.ConstID, objRecord.StartDate, objRecord.EndDate, objRecord.NValue,
                    objRecord.XValue);
                objRecord.RecordGUID = strRecordGUID;
                return ret;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0196: Cannot save Constant record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
        }

        /// <summary>
        /// Sends every field to csp_UpdateConstant and, when a row comes back, replaces
        /// strRecordGUID with the GUID in its first column. Returns true whenever the command
        /// yields a reader, even if no row is returned; in that case DBIL-0197 is raised and the
        /// GUID is left as passed in.
        /// </summary>
        public bool SaveConstantRecord(ref string strRecordGUID,
            string strSiteID,
            string strConstClass,
            string strConstID,
            DateTime dtmStartDate,
            DateTime dtmEndDate,
            object varNValue,
            string strXValue)
        {
            bool SaveConstantRecordRet = false;
            DbConnection cn = null;
            DbCommand cmd = null;
            System.Data.IDataReader rdr = null;
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, this.GetConnectionString(strSiteID), true);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateConstant");

                cmd.AddNewParameter("@recordID", System.Data.DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID));
                cmd.AddNewParameter("@siteID", System.Data.DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                cmd.AddNewParameter("@constClass", System.Data.DbType.AnsiString, 50, strConstClass);
                cmd.AddNewParameter("@constID", System.Data.DbType.AnsiString, 100, strConstID);

                cmd.AddNewParameter("@startDate", System.Data.DbType.DateTime, 0,
                    UtilityFunctions.ConvertDynamicToNullableDateTime(dtmStartDate),
                    System.Data.ParameterDirection.Input,
                    ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@endDate", System.Data.DbType.DateTime, 0,
                    UtilityFunctions.ConvertDynamicToNullableDateTime(dtmEndDate),
                    System.Data.ParameterDirection.Input,
                    ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // The numeric value is bound with precision 19 and scale 7, which allows up to 12
                // digits before the decimal point and 7 after it.
                cmd.AddNewParameterDecimal("@nValue", System.Data.DbType.Decimal,
                    UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), 19, 7,
                    System.Data.ParameterDirection.Input);
                // XValue is bound as a Unicode string with size -1, unlike the fixed-size
                // AnsiString key fields above.
                cmd.AddNewParameter("@xValue", System.Data.DbType.String, -1, strXValue, System.Data.ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out rdr, "DBIL-0567"))
                {
                    if (!rdr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0197: Unexpected result while saving Constant record; GUID not returned");
                    }
                    else
                    {
                        strRecordGUID = rdr.GetGuidSafeAsString(0);
                    }
                    rdr.Close();
                    // Setting rdr to null after Close makes the finally block skip Dispose for the
                    // reader on this path.
                    rdr = null;
                    SaveConstantRecordRet = true;
                }

                // Returning from inside try still runs the finally block, so the reader, command
                // and connection are cleaned up before the caller gets the result.
                return SaveConstantRecordRet;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0198: Cannot save Constant record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                rdr?.Dispose();
                cmd?.Dispose();
                cn?.Dispose();
            }
        }

        public bool DeleteConstantRecord(string strSiteID, string strRecordGUID)
        {
            bool DeleteConstantRecordRet = false;
            DbConnection cn = null;
            DbCommand cmd = null;
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, this.GetConnectionString(strSiteID), true);
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_DeleteConstant");

                cmd.AddNewParameter("@recordID", System.Data.DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID),
                    System.Data.ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // The result is whatever ExecuteCommandNoRecordset reports; no affected-row count
                // is checked here.
                DeleteConstantRecordRet = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0568",
                    "Delete Constant record");
                return DeleteConstantRecordRet;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0199: Cannot delete Constant record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                cmd?.Dispose();
                cn?.Dispose();
            }
        }

        /// <summary>
        /// Caches the name in mstrUsernameCached on this instance, so the first non-empty name
        /// found is reused for every later site ID. An empty result is not kept, so the lookup
        /// repeats on each call until a name is found.
        /// </summary>
        public string GetUserName(string strSiteID)
        {
            if (VB6Helpers.Len(mstrUsernameCached) == 0)
            {
                mstrUsernameCached = GetUserNameNonCached(strSiteID);
            }
            return mstrUsernameCached;
        }

        /// <summary>
        /// Always queries csp_GetUserName with no parameters, so the site ID only selects the
        /// connection. Returns the first column of the first row, or an empty string when no row
        /// comes back, no reader is produced or an exception occurs.
        /// </summary>
        public string GetUserNameNonCached(string strSiteID)
        {
            string GetUserNameNonCachedRet = "";
            DbConnection cn = null;
            DbCommand cmd = null;
            System.Data.IDataReader rdr = null;

            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, this.GetConnectionString(strSiteID), false);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetUserName");

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out rdr, "DBIL-0569"))
                {
                    if (!rdr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0224: Cannot determine username");
                    }
                    else
                    {
                        GetUserNameNonCachedRet = rdr.GetStringSafe(0);
                    }
                    rdr.Close();
                }
                return GetUserNameNonCachedRet;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0225: Cannot determine username; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return "";
            }
            finally
            {
                rdr?.Dispose();
                cmd?.Dispose();
                cn?.Dispose();
            }
        }

        #endregion CEDAR Consts
    }
}
