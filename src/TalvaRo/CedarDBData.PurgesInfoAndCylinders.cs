/*
 * Runs a set of stored procedures against one site's database: range deletes for four kinds of
 * records, a list of days with modified data, two database info queries, and cylinder record
 * loading, orphan handling and checksum. Most public methods take the same path: get a connection
 * for the site's connection string from mobjConnectionWrapper, build a stored-procedure command,
 * add typed parameters, run it through UtilityDbFunctions, read the first row or every row, then
 * dispose the reader, command and connection in a finally block. Most failures are reported
 * through mobjMain.RaiseMsg with a DBIL code and turned into a return value such as -1, 0, an
 * empty string, null or an empty object, instead of being thrown. The two cylinder list methods
 * differ only in the @state value they pass, and both hand their command to
 * LoadDBCylinderRecordsIntoCollection to run it and fill the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using C7mMsgs;
using ZaltaDex;
using CodeArchitects.VB6Library;
using static CodeArchitects.VB6Library.VB6Helpers;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        #region constructors

        /// <summary>
        /// Only this assembly and derived types can create an instance, and the constructor sets no
        /// state of its own.
        /// </summary>
        protected internal CedarDBData()
        {
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// Calls Dispose(true) and then suppresses finalization, so a finalizer cannot repeat the
        /// termination work after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the VB6-style terminate routine whether disposing is true or false. Derived classes
        /// can override this method to add their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Class_Terminate_VB6();
        }

        #endregion
        #region private members

        private string mstrUsernameCached = "";
        #endregion
        #region public methods

        /// <summary>
        /// Deletes the site's constants records in the given date range through
        /// csp_DeleteConstantsRangeR2 and returns the count that the procedure reports in column 0
        /// of its first row. A null count gives 0. The method returns -1 when the executor reports
        /// failure, when no row comes back (after raising DBIL-0278), or when any exception occurs
        /// (after raising DBIL-0279).
        /// </summary>
        public decimal DeleteConstantsRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)

        {
            decimal hold;
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            decimal DeleteConstantsRecords = default;

            try
            {
                // Starts at -1 so that any path that never reads a count returns the failure
                // value.
                hold = decimal.MinusOne;

                // Passes true as the third argument, as the other deletes and the checksum method
                // do; the read-only queries in this class pass false.
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_DeleteConstantsRangeR2");
                // The site ID is limited to clngSiteIDMaxLength and uses the
                // ReplaceEmptyStringWithNull option for an empty value.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,ParameterDirection.Input,     ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Both range dates go through ConvertDynamicToNullableDateTime with size 0, since
                // a size does not apply to a fixed-width DateTime parameter.
                // ReplaceMinDateWithNull is the option chosen for the zero value.
                cmd.AddNewParameter("@firstDate", DbType.DateTime,      0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate),ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate",  DbType.DateTime,      0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate) ,ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // Gives the delete 120 seconds before the command times out, instead of the
                // provider's default.
                cmd.CommandTimeout = 120;

                // If the executor returns false, it has already dealt with the failure under code
                // DBIL-0570. The reader is then never read, and hold stays at -1.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0570"))
                {
                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0278: Cannot determine number of records deleted");
                    }
                    else
                    {
                        // A null count becomes 0, so a null from the procedure reads as "nothing
                        // deleted" and not as a failure.
                        hold = rds.GetDecimalSafe(0) ?? default(decimal);
                    }
                    // Closes the reader once its single row is read. The finally block still
                    // disposes it.
                    rds.Close();
                }

                DeleteConstantsRecords = hold;
            }
            catch (Exception e)
            {
                // SetError loads e into the VB6 Err object first, so Err.Number and
                // Err.Description in the message below describe this exception.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0279: Cannot delete constants records; " + CStr(Err.Number) + ", " + Err.Description);
                DeleteConstantsRecords = decimal.MinusOne;
            }
            finally
            {
                // Disposes the reader, then the command, then the connection, which is the reverse
                // of creation. Each is null-checked because an exception can occur before any of
                // them is assigned.
                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return DeleteConstantsRecords;
        }

        /// <summary>
        /// Same flow as DeleteConstantsRecords, against csp_DeleteDataPointsRangeR2 with codes
        /// DBIL-0571, 0280 and 0281. Returns the reported count, 0 for a null count, or -1 on any
        /// failure or when no row comes back.
        /// </summary>
        public decimal DeleteDataPointsRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)

        {
            decimal hold;
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            decimal DeleteDataPointsRecords = default;

            try
            {
                hold = decimal.MinusOne;

                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_DeleteDataPointsRangeR2");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,     ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime,      0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate),ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate",  DbType.DateTime,      0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate) ,ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // Same 120-second limit as the other range deletes.
                cmd.CommandTimeout = 120;

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0571"))
                {
                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0280: Cannot determine number of records deleted");
                    }
                    else
                    {
                        // A null count becomes 0. When there is no row, hold keeps its starting
                        // value of -1.
                        hold = rds.GetDecimalSafe(0) ?? default(decimal);

                    }
                    rds.Close();
                }
                DeleteDataPointsRecords = hold;
            }
            catch (Exception e)
            {
                // Err must be set from e before the message reads Err.Number and Err.Description.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0281: Cannot delete data points records; " + CStr(Err.Number) + ", " + Err.Description);
                DeleteDataPointsRecords = decimal.MinusOne;
            }
            finally
            {
                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return DeleteDataPointsRecords;
        }

        /// <summary>
        /// Same flow as DeleteConstantsRecords, against csp_DeleteQADailyRangeR2 with codes
        /// DBIL-0572, 0282 and 0283. Returns the count, 0 for a null count, or -1 on failure.
        /// </summary>
        public decimal DeleteQADailyRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)

        {
            decimal hold;
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            decimal DeleteQADailyRecords = default;

            try
            {
                hold = decimal.MinusOne;

                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_DeleteQADailyRangeR2");
                cmd.AddNewParameter("@siteID",    DbType.AnsiString,    clngSiteIDMaxLength, strSiteID      ,ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				cmd.AddNewParameter("@firstDate", DbType.DateTime,     	 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate),ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				cmd.AddNewParameter("@lastDate",  DbType.DateTime,     	 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate  ),ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				
				cmd.CommandTimeout = 120;

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0572"))
                {
                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0282: Cannot determine number of records deleted");
                    }
                    else
                    {
                        // A null count becomes 0. Only a missing row or a failed run leaves -1.
                        hold = rds.GetDecimalSafe(0) ?? default(decimal);

                    }
                    rds.Close();
                }
                DeleteQADailyRecords = hold;
            }
            catch (Exception e)
            {
				// Err is loaded from e before it is read into the message below.
				VB6Helpers.SetError(e);
				mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0283: Cannot delete QA daily records; " + CStr(Err.Number) + ", " + Err.Description);
                DeleteQADailyRecords = decimal.MinusOne;
            }
            finally
            {
                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return DeleteQADailyRecords;
        }

        /// <summary>
        /// Same flow as DeleteConstantsRecords, against csp_DeleteQATestsRangeR2 with codes
        /// DBIL-0573, 0284 and 0285. Returns the count, 0 for a null count, or -1 on failure.
        /// </summary>
        public decimal DeleteQATestRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)

        {
            decimal hold;
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            decimal DeleteQATestRecords = default;

            try
            {
                hold = decimal.MinusOne;

                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_DeleteQATestsRangeR2");
                cmd.AddNewParameter("@siteID",    DbType.AnsiString,    clngSiteIDMaxLength, strSiteID        ,ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
				cmd.AddNewParameter("@firstDate", DbType.DateTime,     	 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate),ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				cmd.AddNewParameter("@lastDate",  DbType.DateTime,     	 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate),ParameterDirection.Input,  ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
				
				cmd.CommandTimeout = 120;

				if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0573"))
                {
                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0284: Cannot determine number of records deleted");
                    }
                    else
                    {
                        // A null count becomes 0. When there is no row, hold keeps -1.
                        hold = rds.GetDecimalSafe(0) ?? default(decimal);

                    }
                    rds.Close();
                }
				DeleteQATestRecords = hold;
            }
            catch (Exception e)
            {
                // SetError comes first so the message reports this exception's number and
                // description.
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0285: Cannot delete QA test records; " + CStr(Err.Number) + ", " + Err.Description);
                DeleteQATestRecords = decimal.MinusOne;
            }
            finally
            {
                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return DeleteQATestRecords;
        }

        public string GetDaysWithModifiedData2(string strSiteID, DateTime dtmDateOfEarliestModToLookFor, DateTime dtmDateOfEarliestRecordTStampToReturn)

        {
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            DateTime dtmTimestampOfRecord;
            StringBuilder6 strListDate = (StringBuilder6)"";
            string GetDaysWithModifiedData2 = default;

            try
            {
                // Passes false as the third argument, as the other read-only queries do.
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                //### Create Command Object
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_GetDaysWithModifiedData");

                //### Create 1st param for S_P
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID,ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // Only the first date becomes a parameter. Its ReplaceMinDateWithNull option
                // governs how an unset date is sent.
                cmd.AddNewParameter("@earliestDateToLookFor", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmDateOfEarliestModToLookFor),
                                                        ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // Reads every row. A failed run leaves the list empty, so the method returns an
                // empty string, the same result as no matching rows.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0574"))
                {
                    // As long as there are records; get each record
                    while (rds.Read())
                    {
                        //### Determining Modified Dates
                        dtmTimestampOfRecord = rds.GetDateTimeSafe(1) ?? default(DateTime);
                        // A null column 1 becomes default(DateTime) before this test. The
                        // IsZeroDate check keeps zero dates out even when they satisfy the range
                        // comparison.
                        if (dtmTimestampOfRecord >= dtmDateOfEarliestRecordTStampToReturn && !UtilityFunctions.IsZeroDate(dtmTimestampOfRecord))
                        {
                            // Adds a separator only once the list has content, so there is never a
                            // leading comma. Two qualifying rows give two dates joined by one
                            // comma. Rows are appended in reader order, and a repeated day appears
                            // once per row.
                            if (Len(strListDate) != 0)
                            {
                                strListDate += ",";
                            }
                            strListDate += Format(dtmTimestampOfRecord, "yyyy-MM-dd");
                        }
                    }
                    rds.Close();
                }
                //### Setting Return Value
                GetDaysWithModifiedData2 = (string)strListDate;
            }
            catch (Exception e)
            {
                VB6Helpers.SetError(e);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0791: Cannot get list of modified days; " + CStr(Err.Number) + ", " + Err.Description);
                // An exception also yields an empty string, after DBIL-0791 is raised, so callers
                // cannot tell an error from no data by the return value alone.
                GetDaysWithModifiedData2 = "";
            }
            finally
            {
                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return GetDaysWithModifiedData2;
        }

        /// <summary>
        /// Runs csp_GetDBInfo with no parameters; strSiteID only selects the connection. The method
        /// loads the first row into a new DBInfo. Unlike GetCedarDBDataInfo, a missing row or an
        /// exception still returns this freshly created DBInfo, not null.
        /// </summary>
        public DBInfo GetDBInfo(string strSiteID)

        {
            DbConnection oConnection = default;

            DbCommand cmd = default;
            IDataReader rds = default;
            var DBInfo = new DBInfo();
            DBInfo GetDBInfo = default;

            try
            {
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_GetDBInfo");

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0575"))
                {
                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0388: Cannot get database info");
                    }
                    else
                    {
                        // LoadObjectFromCurrentRecord reads the reader's current row, so it must
                        // follow a successful Read.
                        DBInfo.LoadObjectFromCurrentRecord(rds);
                    }
                    rds.Close();
                }
                GetDBInfo = DBInfo;
            }
            catch (Exception e)
            {
				VB6Helpers.SetError(e);
				mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0389: Cannot get database info; " + CStr(Err.Number) + ", " + Err.Description);
                // Returns the same object as the success path, populated only if the exception
                // came after loading.
                GetDBInfo = DBInfo;
            }
            finally
            {

                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return GetDBInfo;
        }

        /// <summary>
        /// Read-only access to mobjConstantsCache, with no loading or checking here.
        /// </summary>
        public ConstantsCache ConstantsCache { get { return this.mobjConstantsCache; } }

        /// <summary>
        /// Runs csp_DatabaseBackupUtility_VerifyDataDB and maps its first row: columns 0 and 1 to
        /// the two table-exists flags, and columns 2 and 3 to the two latest modification dates.
        /// Returns null when no row comes back or on an exception. If the executor reports failure,
        /// it returns the new object with default values.
        /// </summary>
        public CedarDBDataInfo GetCedarDBDataInfo(string strSiteID)

        {
            DbConnection oConnection = default;
            DbCommand cmd = default;
            IDataReader rds = default;
            var CedarDBDataInfo = new CedarDBDataInfo();
            CedarDBDataInfo GetCedarDBDataInfo = default;

            try
            {
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_DatabaseBackupUtility_VerifyDataDB");

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0799"))
                {

                    if (!rds.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0800: Cannot get Cedar5Data DB info");
                        // Setting this local to null makes the method return null for an empty
                        // result instead of an object with defaults.
                        CedarDBDataInfo = null;
                    }
                    else
                    {
						// Null columns become false and default(DateTime), so a null flag reads
						// the same as a missing table.
						CedarDBDataInfo.CylindersTableExists = rds.GetBooleanSafe(0) ?? default(bool);
                        CedarDBDataInfo.CylinderCertImageTableExists = rds.GetBooleanSafe(1) ?? default(bool);
						CedarDBDataInfo.CylindersTableLatestModDate = rds.GetDateTimeSafe(2) ?? default(DateTime);
						CedarDBDataInfo.CylinderCertImageTableLatestModDate =  rds.GetDateTimeSafe(3) ?? default(DateTime);
					}
                    rds.Close();
                }
                GetCedarDBDataInfo = CedarDBDataInfo;
            }
            catch (Exception e)
            {
				VB6Helpers.SetError(e);
				mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0798: Cannot get Cedar5Data DB Info; " + CStr(Err.Number) + ", " + Err.Description);
                // After an exception, the method returns null.
                GetCedarDBDataInfo = null;
            }
            finally
            {

                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
            return GetCedarDBDataInfo;
        }

        #endregion
        #region public DBCYlinder Methods

        /// <summary>
        /// Retrieves the SQL records and turns them into a list of DBCylinder objects
        /// </summary>
        public List<IDBCylinder> GetDBCylinderRecords(string strSiteId,IDBCylinderFactory factory)
        {
            DbConnection oConnection = default;
            DbCommand cmd = default;
            // The list starts empty and is passed by ref, so the loader fills this same list.
            var cyl = new List<IDBCylinder>();
            try
            {
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteId), false);

                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_Cylinder_GetCylRecords");

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteId,ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Asks the procedure for rows in the CYLCOORDINATOR state, with the parameter size
                // set to 20.
                cmd.AddNewParameter("@state",  DbType.AnsiString, 20, "CYLCOORDINATOR",ParameterDirection.Input,ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // The loader gets its own connection for the site and runs cmd with it. A false
                // result raises DBIL-0771, but the list is still returned, possibly empty or
                // partly filled.
                if (!LoadDBCylinderRecordsIntoCollection(strSiteId, cmd, ref cyl,factory))
                {
                    this.mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0771: Cannot load DB Cylinder records");
                }
                return cyl;
            }
            catch (Exception e)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0772: Cannot load DB Cylinder records; " + e.Message);
                // An exception returns null, which differs from the empty list returned when the
                // loader reports failure.
                return null;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Retrieves the SQL records and turns them into a list of DBCylinder objects
        /// </summary>
        public List<IDBCylinder> GetDBUpdatedCylinderRecords(string strSiteId, IDBCylinderFactory factory)
        {
            DbConnection connection = default;
            DbCommand cmd = default;
            // Same pattern as GetDBCylinderRecords; only the @state value and the message codes
            // differ.
            var cyl = new List<IDBCylinder>();
            try
            {
                connection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteId), false);
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, connection, "csp_Cylinder_GetCylRecords");

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteId,ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Asks for rows in the UPDATED state instead of CYLCOORDINATOR.
                cmd.AddNewParameter("@state", DbType.AnsiString,20, "UPDATED",ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                if (!LoadDBCylinderRecordsIntoCollection(strSiteId, cmd, ref cyl,factory))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0792: Cannot load DB Cylinder records");
                }

                return cyl;

            }
            catch (Exception e)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0793: Cannot load DB Cylinder records; " + e.Message);
                // An exception gives null, while a reported load failure still returns the list
                // after DBIL-0792.
                return null;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// This function wraps the SQL procedure 'csp_Cylinder_ManageCertImageOrphanedRecords',
        /// which, if necessary (ie if there are orphaned CylinderCertImages records -- as determined by the SQL procedure),
        /// will update all Cylinders records such that the CertImageFilePath is set to the correct 
        /// value: either null or the concatenation of the file server and the default file location
        /// path. The S_P will return orphained cyl. cert. image count = -1 if the IsOrphanManagementRequired = Yes, 
        /// but the SQL update step failed 
        /// </summary>
        /// <returns>
        /// Returns the number of orphaned CylinderCertImage records found or -1
        /// if not determination could be made
        /// </returns> 
        public int ManageOrphanedCylinderCertImageRecords(string strSiteId)
        {
            // Stays at -1 when the executor reports failure, so that case returns -1 like an
            // exception.
            int lngReturnValue = -1;

            DbConnection oConnection = default;
            IDataReader rds = default;
            DbCommand cmd = default;

            try
            {
                // Trims the site ID before building the connection string. The null-conditional
                // operator passes a null ID through as null instead of throwing.
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteId?.Trim()), false);

                // Create Command Object
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_Cylinder_ManageCertImageOrphanedRecords");

                // Runs S_P
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0818"))
                {
                    // Get results from S_P; just number of records updated
                    rds.Read();
                    // Takes column 0 of the first row as an Int32. An exception here, such as one
                    // from a null or non-integer value, falls to the catch and returns -1.
                    lngReturnValue = rds.GetInt32(0);
                    rds.Close();
                }
				return lngReturnValue;

            }
            catch
            {
				// Unlike the other methods, this catch raises no message; -1 is the only sign of
				// failure.
				return -1;
			}
            finally
            {

                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs cmd on a connection obtained for the trimmed site ID and adds one IDBCylinder per
        /// row, built by LoadDBCylinderRecordObjectFromCurrentRecord with the given factory. Rows
        /// for which that method returns null are skipped. Returns true after every row is read and
        /// false when the executor reports failure. It has no catch, so exceptions reach the
        /// caller's catch. It disposes cmd in its finally block, so the command cannot be run again
        /// after this call.
        /// </summary>
        private bool LoadDBCylinderRecordsIntoCollection(string strSiteId, DbCommand cmd, ref List<IDBCylinder> cyl,IDBCylinderFactory factory)
        {
            // Replaces a null list with a new one, and the ref parameter hands it back to the
            // caller.
            if(cyl == null)
            {
                cyl = new List<IDBCylinder>();
            }

            DbConnection oConnection = default;
            IDataReader rds = default;
            IDBCylinder current = default;
            try
            {
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteId?.Trim()), false);

                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, oConnection, out rds, "DBIL-0773"))
                {
                    while (rds.Read())
                    {
                        // Builds one object from the reader's current row, so this call must stay
                        // inside the Read loop.
                        current = LoadDBCylinderRecordObjectFromCurrentRecord(rds, factory);
                        if (current != null)
                        {
                            cyl.Add(current);
                        }
                    }
                    rds.Close();
                    // Returns true even when no rows came back, so a true result with an empty
                    // list means the procedure returned nothing for this state.
                    return true;
                }
                // A false result comes from the executor's report under DBIL-0773, and nothing was
                // added to the list.
                return false;

            }

            finally
            {

                if (rds != null)
                {
                    rds.Dispose();
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }
        }

		/// <returns>chucksum</returns>
		public int GetDBCylinderCheckSum(string siteId)
        {
            // Runs csp_Cylinder_Checksum for the site and returns the value of its @checksum
            // output parameter. An exception raises DBIL-0770 and returns 0, which the return
            // value alone does not distinguish from a checksum of 0.
            DbConnection oConnection = default;
            DbCommand cmd = default;
            try
            {
                oConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(siteId), true);
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, oConnection, "csp_Cylinder_Checksum");

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, siteId, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // Declares @checksum as an Int32 output parameter with an initial value of 0. It
                // is the second parameter added, which the read below depends on.
                ZZIDbCommandExtensions.AddNewParameterInteger(cmd, "@checksum", DbType.Int32, new int?(0), ParameterDirection.Output);

                // No reader is used; the result comes back only through the output parameter after
                // execution.
                UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, oConnection, "DBIL-0769", "Get DBCylinders checksum");

                // Index 1 is @checksum because it was added after @siteID. Adding or reordering
                // parameters would change which value is read. The value passes through NullToZero
                // before CInt converts it to an int.
                return CInt(UtilityFunctions.NullToZero(cmd.Parameters[1].Value));
            }
            catch (Exception e)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0770: Cannot retrieve DBCylinder checksum; " + e.Message);
                return 0;
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (oConnection != null)
                {
                    oConnection.Dispose();
                }
            }

        }

        #endregion
    }
}
