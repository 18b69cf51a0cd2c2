/*
 * Provides data-point reads for the Data database, keyed by site ID. Setup must run first: it
 * stores Main, creates a connection wrapper with a 60,000 ms setting and a constants cache, and
 * labels one statistic builder per core method. Teardown releases the cache and wrapper, then
 * clears Main. Connection strings come from Main for each site. GetDataPoints,
 * GetDataPointsHistory and GetDataPoint all funnel into GetDataPointsCore. GetDataPointByProcedure
 * picks a parameter builder by stored procedure name, reads the result rows and disposes
 * everything it opened; failures are reported through Main.RaiseMsg and yield null rather than an
 * exception.
 */
using System;
using System.Data;
using System.Data.Common;
using CodeArchitects.VB6Library;
using C7mMsgs;
using ZaltaDex;
using static CodeArchitects.VB6Library.VB6Helpers;
using static ZaltaDex.VBMigration;
using static ZaltaDex.UtilityDbFunctions;
using static ZaltaDex.UtilityFunctions;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{ // TalvaRo


    /// <summary>
    /// Class CedarDBData
    /// </summary>
    [VB6Object("TalvaRo.CedarDBData")]
    public partial class CedarDBData : IDisposable, ICedarDB
    {

        // This class provides the data-access (DAL) methods for the Data database.

        private Main mobjMain;
        /// <summary>
        /// Created in Setup and used by GetDataPointByProcedure to hand out read-only connections;
        /// Teardown tears it down and sets it to null.
        /// </summary>
        private ConnectionWrapper mobjConnectionWrapper;
        /// <summary>
        /// Set up with both Main and this instance, and torn down before the connection wrapper in
        /// Teardown.
        /// </summary>
        private ConstantsCache mobjConstantsCache;
        /// <summary>
        /// Each statistic builder is created once in Setup and gets a Description made of a message
        /// code and the method it measures; Teardown leaves them in place.
        /// </summary>
        private StatisticBuilder mobjStatBuilder_GetDataPointsCore;
        private StatisticBuilder mobjStatBuilder_GetDataPointsRowSetCore;
        private StatisticBuilder mobjStatBuilder_InsertDataPoint;
        private StatisticBuilder mobjStatBuilder_UpdateDataPointVMCXaCore;

        //=== Initialization and Termination Methods ==========================

        private void Class_Terminate_VB6()
        {
            // Teardown null-checks the cache and the wrapper, so running it again after an
            // explicit Teardown only clears mobjMain once more.
            Teardown();
        }
        #region interface ICedarDB

        /// <summary>
        /// These explicit interface members forward to the internal methods, so callers holding an
        /// ICedarDB reach the same code.
        /// </summary>
        void ICedarDB.Setup(Main objMain) => Setup(objMain);
        void ICedarDB.Teardown() => Teardown();
        string ICedarDB.GetConnectionString(string strSiteID) => GetConnectionString(strSiteID);

        DbConnection ICedarDB.GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
            => GetNewReadOnlyConnection(strSiteID, out strConnectionErrorMsg);

        DbConnection ICedarDB.GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
            => GetNewReadWriteConnection(strSiteID, out strConnectionErrorMsg);
        #endregion interface ICedarDB


        /// <summary>
        /// Every query path later dereferences mobjMain, for example through GetConnectionString,
        /// so this must run before any other call.
        /// </summary>
        internal void Setup(Main objMain)
        {
            mobjMain = objMain;

            // Create the Connection Wrapper.
            mobjConnectionWrapper = new ConnectionWrapper();
            // Per the inline note, 60_000 is 60 seconds expressed in milliseconds.
            mobjConnectionWrapper.Setup(60_000); // 60 seconds

            // Create the Constants Cache.
            mobjConstantsCache = new ConstantsCache();
            mobjConstantsCache.Setup(objMain, this);

            // Construct the local statistic builders.
            mobjStatBuilder_GetDataPointsCore = new StatisticBuilder();
            mobjStatBuilder_GetDataPointsCore.Description = "DBIL-0475:DataDB:GetDataPointsCore";

            mobjStatBuilder_GetDataPointsRowSetCore = new StatisticBuilder();
            mobjStatBuilder_GetDataPointsRowSetCore.Description = "DBIL-0508:DataDB:GetDataPointsRowSetCore";

            mobjStatBuilder_InsertDataPoint = new StatisticBuilder();
            mobjStatBuilder_InsertDataPoint.Description = "DBIL-0480:DataDB:InsertDataPoint";

            mobjStatBuilder_UpdateDataPointVMCXaCore = new StatisticBuilder();
            mobjStatBuilder_UpdateDataPointVMCXaCore.Description = "DBIL-0476:DataDB:UpdateDataPointVMCXaCore";
        }
        /// <summary>
        /// Order is cache, then connection wrapper, then Main; after this, GetConnectionString
        /// fails because mobjMain is null.
        /// </summary>
        internal void Teardown()
        {
            // Tear down the Constants Cache.
            if (mobjConstantsCache != null)
            {
                mobjConstantsCache.Teardown();
                mobjConstantsCache = null;
            }
            // Tear down the Connection Wrapper.
            if (mobjConnectionWrapper != null)
            {
                mobjConnectionWrapper.Teardown();
                mobjConnectionWrapper = null;
            }
            mobjMain = null;
        }

        //=== Properties =======================================================
        public Main Main => mobjMain;
        //=== Public Methods ===================================================

        public string GetConnectionString(string strSiteID)
        {
            // Throws NullReferenceException if Setup has not run or Teardown has already cleared
            // Main.
            return mobjMain.GetConnectionString_DataDB(strSiteID);
        }
        /// <summary>
        /// Differs from the read-write variant only in the flag passed to GetNewConnection (false
        /// here). Neither variant uses mobjConnectionWrapper, so the caller owns and must dispose
        /// the returned connection.
        /// </summary>
        internal DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
            => GetNewConnection(mobjMain, GetConnectionString(strSiteID), false, out strConnectionErrorMsg);

        internal DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
            => GetNewConnection(mobjMain, GetConnectionString(strSiteID), true, out strConnectionErrorMsg);
        /// <summary>
        /// Same query as GetDataPointsHistory with the history description left empty.
        /// </summary>
        public Collection6 GetDataPoints(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
        {
            // Just dispatch the call to our Core procedure, passing along the HistoryDesc of the empty string.
            return GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, "");
        }

        /// <summary>
        /// Identical to GetDataPoints except that the caller's history description reaches the core
        /// query.
        /// </summary>
        public Collection6 GetDataPointsHistory(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, string strHistoryDesc)
        {
            // Just dispatch the call to our Core procedure, passing along the HistoryDesc given.
            return GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, strHistoryDesc);
        }

        /// <summary>
        /// The eight entries line up with the eight parameters; null marks the three that have no
        /// default.
        /// </summary>
        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, true, true, OccurrenceExclusionFilter.ShowAll, false, null })]
        public Collection6 GetOccurrenceDataPoints(string strSiteID, DateTime dtmFirst, DateTime dtmLast, bool blnShowDown = true,
               bool blnShowExceed = true, OccurrenceExclusionFilter lngExcludeFilter = OccurrenceExclusionFilter.ShowAll, bool blnOrderByTagID = false, dynamic varUnitOrTagIDList = null)
        {
            // Passes every argument, including the defaults, to GetOccurrencesCore unchanged.
            return GetOccurrencesCore(strSiteID, dtmFirst, dtmLast, blnShowDown, blnShowExceed, lngExcludeFilter, blnOrderByTagID, varUnitOrTagIDList);
        }
        //=== Database Query Methods ===========================================

        public DataPointBasic GetDataPoint(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
        {
            // Attempt to find the given record, and return it as a DataPointBasic object (null if not found).
            DataPointBasic objDataPoint = null;
            Collection6 cllDataPoints = null;

            try
            {
                // Search for the given record.
                cllDataPoints = GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, "");

                // A null or empty result leaves objDataPoint null; otherwise the item at index 1
                // is taken and any further matches are ignored.
                if (cllDataPoints != null && cllDataPoints.Count != 0)
                {
                    objDataPoint = (DataPointBasic)cllDataPoints[1];
                }

                return objDataPoint;
            }
            catch (Exception exc)
            {
                // The exception is not rethrown. Main receives DBIL-0150 with the error number and
                // description, and the method returns objDataPoint, which is still null at that
                // point.
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0150: Cannot load DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return objDataPoint;
            }
        }

        /// <summary>
        /// Returns a DataPoint object from a data source usinga stored procedure and optional arguments.
        /// </summary>
        /// <param name="strStoredProcedure"></param>
        /// <param name="strSiteID"></param>
        /// <param name="lngTagID"></param>
        /// <param name="strIntervalType"></param>
        /// <param name="dtmTStamp"></param>
        /// <param name="varMoreArgs"></param>
        /// <returns></returns>
        public DataPointBasic GetDataPointByProcedure(string strStoredProcedure, string strSiteID, int lngTagID, string strIntervalType, DateTime dtmTStamp, params object[] varMoreArgs)
        {
            const string strMethodMIL = "DBIL-0659";

            DataPointBasic objDataPoint = null;
            DbCommand objCommand = null;
            DbConnection cn = null;
            IDataReader rs = null;
            bool blnVMCOnly;
            int i;
            try
            {
                // Set-up array of supplemental args.
                object[] varDummyArgs;
                // Copies the params array into a fresh one of the same length. With no extra
                // arguments UBound gives -1, so the copy has length 0; with two extra arguments
                // UBound is 1 and the copy holds 2.
                varDummyArgs = new object[UBound(varMoreArgs, 1) + 1];
                for (i = 0; i <= UBound(varMoreArgs, 1); i++)
                {
                    varDummyArgs[i] = varMoreArgs[i];
                }

                // The site ID is trimmed only for the connection string; the untrimmed value goes
                // to the command builders. The false flag requests a read-only connection, which
                // the finally block disposes.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                // Only these two procedure names are recognised. Any other name leaves objCommand
                // null and runs no parameter builder.
                switch (strStoredProcedure)
                {
                    case "csp_GetDataPoint_LookBackPercentileVMC":
                        objCommand = GetDataPointByProcedure_SetCommandParameters_LBPercentVMC(cn,
                           strStoredProcedure, strSiteID, lngTagID, strIntervalType, dtmTStamp, varDummyArgs);
                        break;
                    case "csp_GetDataPoint_FirstMCMatchVMC":
                        objCommand = GetDataPointByProcedure_SetCommandParameters_FirstMCVMC(cn,
                           strStoredProcedure, strSiteID, lngTagID, strIntervalType, dtmTStamp, varDummyArgs);
                        break;
                }

                // The flag tells LoadDataPointBasicObjectFromCurrentRecord which columns to read
                // for this procedure.
                blnVMCOnly = GetDataPointByProcedure_IsVMCOnly(strStoredProcedure);

                objDataPoint = null;
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objCommand, cn, out rs, strMethodMIL)) // don't need xa types here
                {
                    // Each row replaces the previous object, so the last row returned wins; no
                    // rows leaves the result null.
                    while (rs.Read())
                    {
                        // Create an empty DataPoint object.
                        objDataPoint = new DataPointBasic();

                        // Load the object from the current record.
                        LoadDataPointBasicObjectFromCurrentRecord(objDataPoint, rs, blnVMCOnly);
                    }

                    // Close recordset.
                    rs.Close();
                }

                return objDataPoint;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0660: Cannot load DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                objDataPoint = null;
                return objDataPoint;
            }
            finally
            {
                // Runs on success and on failure: the reader, then the command, then the
                // connection are disposed if they were created.
                if (rs != null) rs.Dispose();
                if (objCommand != null) objCommand.Dispose();
                if (cn != null) cn.Dispose();
            }
        }
        private DbCommand GetDataPointByProcedure_SetCommandParameters_LBPercentVMC(DbConnection cn,
            string strStoredProcedure, string strSiteID, int lngTagID, string strIntervalType, DateTime dtmTStamp, dynamic[] varMoreArgs)
        {
            int lngQAIntervalCount;
            int lngPercentile;
            DateTime dtmMinDateIn = EmptyDate;
            string strMCList = "";

            DbCommand objCommand = null;
            try
            {
                objCommand = GetNewCommandForStoredProcedure(mobjMain, cn, strStoredProcedure);

                // Get criteria from varMoreArgs.
                lngQAIntervalCount = CInt(varMoreArgs[0]);
                // With fewer than two extra arguments, indexing throws; the catch below turns that
                // into a null command.
                lngPercentile = CInt(varMoreArgs[1]);
                // UBound 2 means at least three arguments, so index 2 exists.
                if (UBound(varMoreArgs, 1) >= 2)
                {
                    dtmMinDateIn = NzDate_(varMoreArgs[2]);
                }
                if (UBound(varMoreArgs, 1) >= 3)
                {
                    strMCList = CStr(Nz_(varMoreArgs[3]));
                }

                // An empty site ID is sent as a database null, and the size is capped at
                // clngSiteIDMaxLength.
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                objCommand.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID, ParameterDirection.Input);

                objCommand.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                objCommand.AddNewParameterInteger("@qaIntervalCount", DbType.Int32, lngQAIntervalCount, ParameterDirection.Input);

                objCommand.AddNewParameterInteger("@percentile", DbType.Int32, lngPercentile, ParameterDirection.Input);

                // A timestamp equal to the minimum date is sent as null instead of a date value.
                objCommand.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmTStamp, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // When no third argument is given, dtmMinDateIn stays EmptyDate; it is converted
                // to a nullable DateTime and the min-date rule may then send null.
                objCommand.AddNewParameter("@earliestDate", DbType.DateTime, 0, ConvertDynamicToNullableDateTime(dtmMinDateIn), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // Size -1 with DbType.String leaves the Unicode list without a fixed length; an
                // empty list becomes null.
                objCommand.AddNewParameter("@mcList", DbType.String, -1, strMCList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                return objCommand;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                // Disposes the partly built command, reports DBIL-0661a through Main and returns
                // null, so the caller's objCommand ends up null.
                if (objCommand != null) objCommand.Dispose();
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0661a: Cannot load DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
        }
    }
} // TalvaRo
