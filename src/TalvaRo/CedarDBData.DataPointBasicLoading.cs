using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using CodeArchitects.VB6Library;
using C7mMsgs;
using ZaltaDex;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    // **********************************************************************
    // Class: CedarDBData
    //
    // Purpose: Implements the Cedar API using ADO.NET provider specific
    //          connections and DML.  Produces and manages the .NET VMCObject
    //          data model.
    // **********************************************************************
    public partial class CedarDBData : IDisposable, ICedarDB
    {
        // ************************************************
        // GetOccurrencesCore
        //
        // Purpose: Executes csp_GetDataPoints_Occurrences, which 
        //          retrieves all data for a DataPointBasic object, including Occurrence
        //          data XML.  DataPointBasic objects are returned in a collection.
        //          Client can get detail data by expanding the Occurrence data 
        //          XML into Occurrence objects.
        // ************************************************
        internal Collection6 GetOccurrencesCore(string strSiteID, DateTime dtmFirst, DateTime dtmLast, bool blnShowDown = true, bool blnShowExceed = true, OccurrenceExclusionFilter lngExcludeFilter = OccurrenceExclusionFilter.ShowAll, bool blnOrderByTagID = false, dynamic varUnitOrTagIDList = null)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            // Created up front so the normal path returns a collection even when loading fails;
            // only the guard and the catch return null.
            Collection6 colOccurrences = new Collection6();

            try
            {
                // Guard
                if (VB6Helpers.Len(strSiteID) == 0)
                {
                    // A missing site ID is reported as a usage message and returns null without
                    // opening a connection.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0220: Unable to get connection data without a SiteID");
                    return null;
                }

                // Connect
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID));

                // Create Command
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetDataPoints_Occurrences");
                // An empty site ID is sent as NULL; the guard above already rejects empty values,
                // so this only matters if that check changes.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // DateTime.MinValue is sent as NULL, so an unset date reaches the procedure as
                // NULL.
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The replacement option on the Boolean flags names min dates, so a false flag is
                // still sent as false.
                cmd.AddNewParameter("@showDowntime", DbType.Boolean, blnShowDown, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@showExcursion", DbType.Boolean, blnShowExceed, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@orderBySourceTagID", DbType.Boolean, blnOrderByTagID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // Load Df objects
                if (!LoadOccurrenceDataPointRecordsIntoCollection(strSiteID, cmd, lngExcludeFilter, varUnitOrTagIDList, ref colOccurrences))
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0221: Cannot load DataPoint records");

                // Returned even when the loader reported failure, so callers can receive an empty
                // collection rather than null.
                return colOccurrences;
            }
            catch (Exception err)
            {
                VB6Helpers.SetError(err);
                // The error number and description come from the VB6 Err state that SetError
                // filled from the caught exception.
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0222:  Cannot load DataPoint records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                // Both objects are disposed here even if the loader already disposed the command.
                if (cmd != null)
                    cmd.Dispose();

                if (cn != null)
                    cn.Dispose();
            }
        }

        // ************************************************
        // LoadDataPointBasicRecordsIntoCollection
        //
        // Purpose: Adds each DataPoint object found using cmd to col.  For large recordsets this
        //          function should not be used as it will create a very large collection object.
        // Parameters: col is passed ByRef and modified, unless this function returns False.
        //             blnLoadVMOnly - Load only the VMC and leave the other values null
        // ************************************************
        private bool LoadDataPointBasicRecordsIntoCollection(string strSiteID, DbCommand cmd, bool blnLoadVMCOnly, ref Collection6 col)
        {
            DbConnection cn = null;
            IDataReader dr = null;
            DataPointBasic df = null;

            // A null collection is replaced so callers can pass null and still get the results
            // back through the ref parameter.
            if (col == null)
                col = new Collection6();

            try
            {
                // Opens its own connection for the reader; the site ID is trimmed here, unlike in
                // GetOccurrencesCore.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()));

                // When this returns false, no rows are read and the method returns false while
                // still disposing the command and connection.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0553"))
                {
                    while (dr.Read())
                    {
                        // Create new DataPoint object
                        df = new DataPointBasic();

                        // Load it from the current record
                        LoadDataPointBasicObjectFromCurrentRecord(df, dr, blnLoadVMCOnly);

                        // Add to collection
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, df, "DBIL-0153: Cannot load DataPoint record");
                    };

                    // Closed before the finally disposes the connection, so the reader never
                    // outlives it.
                    dr.Close();

                    return true;
                }
            }
            finally
            {
                // This method disposes the command it was given, so callers must not reuse it
                // afterwards.
                if (cmd != null)
                    cmd.Dispose();

                if (cn != null)
                    cn.Dispose();
            }

            // Reached only when the command could not be executed; exceptions are not caught here
            // and pass to the caller.
            return false;
        }

        // ************************************************
        // LoadDataPointBasicObjectFromCurrentRecord
        //
        // Purpose: Fills all field objects in df object with data from current row in dr
        // Assumes: dr is on current read record; who knows what will happen otherwise
        // ************************************************
        private void LoadDataPointBasicObjectFromCurrentRecord(DataPointBasic dp, IDataReader dr, bool blnLoadVMCOnly)
        {
            // A NULL start date becomes DateTime.MinValue instead of throwing.
            dp.StartDate = dr.GetDateTimeSafe(0).GetValueOrDefault();
            // Raw column values are stored, so DBNull can reach NValue and MC.
            dp.NValue = dr.GetValue(1);
            dp.MC = dr.GetValue(2);

            if (blnLoadVMCOnly == false)
            {
                // Columns 3 to 6 are read only for a full load; with blnLoadVMCOnly they keep
                // their defaults.
                dp.XValue = dr.GetStringSafe(3);
                dp.OccDataXml = dr.GetStringSafe(4);
                dp.SetIsLocked(dr.GetBooleanSafe(5).GetValueOrDefault());

                // The status column is optional: a result with only six columns leaves the status
                // unset instead of failing on index 6.
                if (dr.FieldCount >= 7)
                    dp.SetOccStatus(dr.GetInt32Safe(6).GetValueOrDefault());
            }
        }
    }
}
