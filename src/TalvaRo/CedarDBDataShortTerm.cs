/*
 * Wraps a site's short-term data point database behind stored procedure calls. It reads, inserts,
 * updates, locks and deletes data point records, and reads and writes I/O audit groups and audit
 * data. Setup must run before any data method, since it stores the Main object and creates the
 * ConnectionWrapper and timing builders those methods use; Teardown, also reached through Dispose,
 * releases them. A typical method resolves the site's connection string through Main, builds a
 * stored procedure command, adds parameters in a fixed order, runs it through UtilityDbFunctions
 * and maps the rows onto result objects. The data methods report failures through Main.RaiseMsg
 * with a DBIL code and answer with null, false, zero, -1 or an empty value.
 */
using System;
using System.Data.Common;
using System.Data;
using System.Linq;
using CodeArchitects.VB6Library;
using Microsoft.VisualBasic;
using VB = Microsoft.VisualBasic.Conversion;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;

using ZaltaDex;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    /// <summary>
    /// do not make this class COM creatable (Public NonCreatable)
    /// </summary>
    /// <remarks></remarks>
    [VB6ObjectAttribute("TalvaRo.CedarDBDataShortTerm")]
    public class CedarDBDataShortTerm : IDisposable, ICedarDB
    {
        /// <summary>
        /// Holds the first non-empty name returned by GetUserNameNonCached for the life of this
        /// instance. It is not keyed by site, so once filled, GetUserName returns it whatever site
        /// ID is passed.
        /// </summary>
        private string mstrUsernameCached = "";

        /// <summary>
        /// Supplies connection strings and the RaiseMsg channel that every catch block uses. It is
        /// set by Setup and cleared by Teardown, so the data methods have to be called between
        /// those two calls.
        /// </summary>
        private Main mobjMain;
        /// <summary>
        /// Hands out the connections used by the data methods. The third argument to GetConnection
        /// is false in every read method and true in every write method of this class.
        /// </summary>
        private ConnectionWrapper mobjConnectionWrapper;
        /// <summary>
        /// Timing accumulators, one per heavy operation, each created in Setup with its own DBIL
        /// description. They are started before the connection is taken and stopped before the
        /// method returns on both the success and the catch path.
        /// </summary>
        private StatisticBuilder mobjStatBuilder_GetDataPointsCore;
        private StatisticBuilder mobjStatBuilder_GetDataPointsRowSetCore;
        private StatisticBuilder mobjStatBuilder_InsertDataPoint;
        private StatisticBuilder mobjStatBuilder_UpdateDataPointVMCXCore;

        /// <summary>
        /// Creation is limited to this assembly and to subclasses. A new instance has no Main and
        /// no connection wrapper until Setup is called.
        /// </summary>
        protected internal CedarDBDataShortTerm()
        {
        }

        /// <summary>
        /// do not make this function public
        /// </summary>
        /// <remarks></remarks>
        private void Class_Terminate_VB6()
        {
            // Reached from Dispose(bool). Teardown checks the wrapper for null, so running it
            // after an earlier Teardown only clears mobjMain again.
            Teardown();
        }

        /// <summary>
        /// The ICedarDB members forward to the internal methods of the same name, so code holding
        /// the interface and code holding the class get the same behavior.
        /// </summary>
        void ICedarDB.Setup(Main objMain)
        {
            Setup(objMain);
        }

        void ICedarDB.Teardown()
        {
            Teardown();
        }

        string ICedarDB.GetConnectionString(string strSiteID)
        {
            return GetConnectionString(strSiteID);
        }

        System.Data.Common.DbConnection ICedarDB.GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadOnlyConnection(strSiteID, out strConnectionErrorMsg);
        }

        System.Data.Common.DbConnection ICedarDB.GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadWriteConnection(strSiteID, out strConnectionErrorMsg);
        }

        /// <summary>
        /// Stores Main, creates the connection wrapper and sets it up, then creates the four timing
        /// builders with their descriptions. Every data method dereferences these fields, so this
        /// has to come first.
        /// </summary>
        internal void Setup(Main objMain)
        {
            mobjMain = objMain;
            mobjConnectionWrapper = new ConnectionWrapper();
            mobjConnectionWrapper.Setup(60000);

            mobjStatBuilder_GetDataPointsCore = new StatisticBuilder();
            mobjStatBuilder_GetDataPointsCore.Description = "DBIL-0477:DataShortTermDB:GetDataPointsCore";
            mobjStatBuilder_GetDataPointsRowSetCore = new StatisticBuilder();
            mobjStatBuilder_GetDataPointsRowSetCore.Description = "DBIL-0512:DataShortTermDB:GetDataPointsRowSetCore";
            mobjStatBuilder_InsertDataPoint = new StatisticBuilder();
            mobjStatBuilder_InsertDataPoint.Description = "DBIL-0478:DataShortTermDB:InsertDataPoint";
            mobjStatBuilder_UpdateDataPointVMCXCore = new StatisticBuilder();
            mobjStatBuilder_UpdateDataPointVMCXCore.Description = "DBIL-0479:DataShortTermDB:UpdateDataPointVMCXCore";
        }

        /// <summary>
        /// Tears down and drops the wrapper, then clears Main. The null check lets it run more than
        /// once, for example through ICedarDB.Teardown and later through Dispose.
        /// </summary>
        internal void Teardown()
        {
            if (mobjConnectionWrapper != null)
            {
                mobjConnectionWrapper.Teardown();
                mobjConnectionWrapper = null;
            }
            mobjMain = null;
        }

        public Main Main
        {
            get
            {
                return mobjMain;
            }
        }

        /// <summary>
        /// Gets the connection string to access CedarDBDataShortTerm for the given site
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public string GetConnectionString(string strSiteID)
        {
            // Every data method in this class resolves its connection string here on each call, so
            // the site-to-database mapping lives entirely in Main.
            return mobjMain.GetConnectionString_DataShortTermDB(strSiteID);
        }

        /// <summary>
        /// Creates a new connection to CedarDBDataShortTerm
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="strConnectionErrorMsg">(output) Reports if there is a problem that would prevent a connection</param>
        /// <returns></returns>
        /// <remarks></remarks>
        internal System.Data.Common.DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            // Differs from GetNewReadWriteConnection only in the false flag passed to
            // GetNewConnection. The returned connection is not stored by this class, so the caller
            // has to dispose it.
            return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), false, out strConnectionErrorMsg);
        }

        /// <summary>
        /// Creates a new connection to CedarDBDataShortTerm
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="strConnectionErrorMsg">(output) Reports if there is a problem that would prevent a connection</param>
        /// <returns></returns>
        /// <remarks></remarks>
        internal System.Data.Common.DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), true, out strConnectionErrorMsg);
        }

        /// <summary>
        /// Plain and history reads share GetDataPointsCore. The empty history description passed
        /// here selects the basic procedure.
        /// </summary>
        public CodeArchitects.VB6Library.Collection6 GetDataPoints(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
        {
            return GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, "");
        }

        /// <summary>
        /// Any non-empty history description makes the core switch to the history procedure and
        /// skip the XValue and IsLocked columns when loading.
        /// </summary>
        public CodeArchitects.VB6Library.Collection6 GetDataPointsHistory(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, string strHistoryDesc)
        {
            return GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, strHistoryDesc);
        }

        /// <summary>
        /// Runs the same query as GetDataPoints and keeps only the first point. It returns null
        /// both when the core returned null after an exception and when no rows matched.
        /// </summary>
        public DataPointBasic GetDataPoint(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast)
        {
            DataPointBasic functionReturnValue = null;
            Collection6 col = null;

            try
            {
                col = GetDataPointsCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, "");
                if (col != null)
                {
                    if (col.Count > 0)
                    {
                        // Collection6 is one-based like a VB collection, so the boxed position 1
                        // selects the first loaded point rather than a key.
                        functionReturnValue = (DataPointBasic)col[(object)1];
                    }
                }

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                // SetError is called before the message is built, so the Err number and
                // description in the text come from this exception.
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0242: Cannot load DataPointST record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Picks the stored procedure, adds its parameters, and lets
        /// LoadDataPointBasicRecordsIntoCollection execute it and fill the collection. It returns
        /// the collection, which is empty if no rows matched or if loading failed and DBIL-0243 was
        /// raised. Null is returned only when an exception reaches the catch, including exceptions
        /// thrown inside the loader.
        /// </summary>
        private Collection6 GetDataPointsCore(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, string strHistoryDesc)
        {
            string strSPName = "";
            DbConnection cn = null;
            DbCommand cmd = null;
            Collection6 functionReturnValue = new Collection6();
            bool blnHistory = false;

            try
            {
                strSPName = "csp_GetDataPointsST_Basic";
                // A non-empty description switches to the history procedure and adds @historyDesc
                // below. blnHistory is later passed to the loader as its VMC-only flag.
                if (VB6Helpers.Len(strHistoryDesc) > 0)
                {
                    blnHistory = true;
                    strSPName = "csp_GetDataPointsST_History";

                    // CompareString with false is a binary, case-sensitive comparison, so a value
                    // like "hdr" does not match the four known descriptions and draws the
                    // diagnostic. An unknown description only logs a Diag1 message; the query
                    // still runs with it.
                    if (!(Operators.CompareString(strHistoryDesc, "Original", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "OriginalNotClipped", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "HDR", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "HDROfflineMC", false) == 0)
                    )
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.Diag1Msg, "DBIL-0343: History description '" + strHistoryDesc + "' is not common; the query may return all Null data");
                    }
                }

                mobjStatBuilder_GetDataPointsCore.StartTiming(mobjMain);

                // This connection is only used to build the command. The loader asks the wrapper
                // for its own connection, with the trimmed site ID, before executing.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strSPName);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // @historyDesc is added last and only for history reads, so the basic procedure
                // never receives it.
                if (blnHistory)
                {
                    cmd.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                }

                // The loader disposes the command it is handed in its own finally, so cmd must not
                // be used after this call.
                if (!LoadDataPointBasicRecordsIntoCollection(strSiteID, cmd, blnHistory, ref functionReturnValue))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0243: Cannot load DataPointST records");
                }

                // Timing stops only after loading, so the measured time covers getting the
                // connection, executing and mapping every row.
                mobjStatBuilder_GetDataPointsCore.StopTiming();

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0244: Cannot load DataPointST records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_GetDataPointsCore.StopTiming();
                // Null rather than an empty collection tells callers that an exception occurred.
                // GetDataPoint treats both the same way and returns no point.
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }


        /// <summary>
        /// Row-set reads return raw rows in a DataPointRowSet instead of one object per row.
        /// blnLoadXValue picks the procedure that also returns XValue.
        /// </summary>
        public DataPointRowSet GetDataPointsRowSet(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, bool blnLoadXValue)
        {
            return GetDataPointsRowSetCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, blnLoadXValue, "");
        }

        /// <summary>
        /// History row sets always pass false for blnLoadXValue, and the core then replaces the
        /// procedure name with the history one anyway.
        /// </summary>
        public DataPointRowSet GetDataPointsHistoryRowSet(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, string strHistoryDesc)
        {
            return GetDataPointsRowSetCore(strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, false, strHistoryDesc);
        }

        /// <summary>
        /// Unlike GetDataPointsCore, this method executes the command itself and pulls every row at
        /// once with GetRows, passing the two-dimensional array and the XValue flag to
        /// DataPointRowSet.Setup. On a failed execute or a caught exception it returns the rowset
        /// as it stands, never null, so failure shows only through the raised message.
        /// </summary>
        private DataPointRowSet GetDataPointsRowSetCore(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, bool blnLoadXValue, string strHistoryDesc)
        {
            string strSPName = "";
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            DataPointRowSet functionReturnValue = new DataPointRowSet();

            bool blnHistory = false;
            try
            {
                // The XValue choice is made first and a history description then overwrites the
                // name, so a history read ignores blnLoadXValue.
                strSPName = "csp_GetDataPointsST_BasicVMC";
                if (blnLoadXValue)
                {
                    strSPName = "csp_GetDataPointsST_BasicVMCX";
                }

                if (VB6Helpers.Len(strHistoryDesc) > 0)
                {
                    blnHistory = true;
                    strSPName = "csp_GetDataPointsST_History";

                    if (!(Operators.CompareString(strHistoryDesc, "Original", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "OriginalNotClipped", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "HDR", false) == 0)
                    && !(Operators.CompareString(strHistoryDesc, "HDROfflineMC", false) == 0)
                    )
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.Diag1Msg, "DBIL-0513: History description '" + strHistoryDesc + "' is not common; the query may return all Null data");
                    }
                }

                mobjStatBuilder_GetDataPointsRowSetCore.StartTiming(mobjMain);

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strSPName);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                if (blnHistory)
                {
                    cmd.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                }

                // On a false return the rowset's Setup is never called and DBIL-0514 is raised;
                // the unset rowset is still returned below.
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0635"))
                {
                    object[,] objRows = dr.GetRows();
                    if (objRows == null)
                    {
                        // if there are no records, then GetRows returns null (rather than a 0-length array) so pass null to functionReturnValue.Setup 
                        functionReturnValue.Setup(null, blnLoadXValue);
                    }
                    else
                    {
                        functionReturnValue.Setup(objRows, blnLoadXValue);
                    }

                    // close the DataReader
                    dr.Close();
                }
                else
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0514: Cannot load DataPointsST rows");
                }

                // Do not close the connection
                cmd.Connection = null;

                mobjStatBuilder_GetDataPointsRowSetCore.StopTiming();

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0515: Cannot load DataPointsST rows; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_GetDataPointsRowSetCore.StopTiming();
                return functionReturnValue;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }



        /// <summary>
        /// Queries CedarDB and loads the results into the collection
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="cmd">Command w/ string of sql statement</param>
        /// <param name="blnLoadVMCOnly"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool LoadDataPointBasicRecordsIntoCollection(string strSiteID, DbCommand cmd, bool blnLoadVMCOnly, ref CodeArchitects.VB6Library.Collection6 col)
        {
            // connection to SQL Server
            DbConnection cn = null;

            // result set from SQL Server
            IDataReader dr = null;

            // create collection
            if (col == null)
            {
                // The null check runs before the try, so the caller gets a collection back through
                // ref even if the query later fails.
                col = new CodeArchitects.VB6Library.Collection6();
            }

            // Executes the caller's command on a connection of its own and appends one
            // DataPointBasic per row. There is no catch, so exceptions reach the caller's handler,
            // while the finally disposes the reader, the command it was given and its connection.
            // It returns false only when the helper reports that execution failed; a result with
            // zero rows still returns true.
            try
            {
                // get connection
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0636"))
                {
                    // create a new listitem for each record in the datareader
                    while (dr.Read())
                    {
                        // Each row needs a new object; reusing one instance would put the same
                        // object in the collection for every row.
                        var dp = new DataPointBasic();

                        // read all columns of current record
                        LoadDataPointBasicObjectFromCurrentRecord(dp, dr, blnLoadVMCOnly);

                        // add new listStore object to collection
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, dp, "DBIL-0245: Cannot load DataPointST record");
                    }

                    // close the DataReader
                    dr.Close();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Maps columns by position, so the procedure's column order is what this code depends on;
        /// a reordered result set would land values in the wrong properties without any error. A
        /// null tstamp becomes DateTime.MinValue.
        /// </summary>
        private void LoadDataPointBasicObjectFromCurrentRecord(DataPointBasic dp, IDataReader dr, bool blnLoadVMCOnly)
        {
            // columns of result from stored procedure
            // 0 tstamp, 1 nValue, 2 mc, 3 xValue, 4 isLocked
            dp.StartDate = dr.GetDateTimeSafe(0) ?? DateTime.MinValue;
            // GetValue returns DBNull.Value for a database null, so NValue and MC can hold
            // DBNull.Value instead of null.
            dp.NValue = dr.GetValue(1);
            dp.MC = dr.GetValue(2);

            // when blnLoadVMCOnly var is true xValue and islocked are not loaded for performance reasons
            if (blnLoadVMCOnly == false)
            {
                // This branch runs when blnLoadVMCOnly is false, which from GetDataPointsCore
                // means a basic, non-history read. OccDataXml is reset to empty for every point
                // loaded here, and a null isLocked counts as unlocked.
                dp.XValue = dr.GetStringSafe(3);
                dp.OccDataXml = "";
                dp.SetIsLocked(dr.GetBooleanSafe(4) ?? false);
            }
        }
        /// <summary>
        /// Inserts a record to DataPointST
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="lngTagID">Identifies the tag related to the data point</param>
        /// <param name="strIntervalType">Code indicating the interval type of the data point</param>
        /// <param name="dtmStart">Time stamp of the data point</param>
        /// <param name="varNValue">Numeric value</param>
        /// <param name="varMC">Point's maintenance code</param>
        /// <param name="strXValue">XML data to store in XValue colum</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool InsertDataPoint(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, object varNValue, object varMC, string strXValue)
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            try
            {
                // Inserts one point through the insert procedure on a read-write connection.
                // NValue and MC arrive as untyped objects and are converted to a nullable decimal
                // and a nullable int first; the decimal parameter takes its precision and scale
                // from DBConstants. The return value is the helper's success flag, or false after
                // an exception.
                mobjStatBuilder_InsertDataPoint.StartTiming(mobjMain);

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_InsertDataPointST_VMCX");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale);
                cmd.AddNewParameterInteger("@mc", DbType.Int32, (int?)UtilityFunctions.ConvertDynamicToNullableInt(varMC));
                cmd.AddNewParameter("@xValueToAppend", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0637", "Insert DataPointST record");

                mobjStatBuilder_InsertDataPoint.StopTiming();

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0246: Cannot insert DataPointST record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_InsertDataPoint.StopTiming();
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Updates the primary columns of the DataPointST table.  Use this when the IsLocked column won't be overwritten.
        /// </summary>
        /// <param name="strSiteID"></param>
        /// <param name="lngTagID"></param>
        /// <param name="strIntervalType"></param>
        /// <param name="dtmStart"></param>
        /// <param name="varNValue"></param>
        /// <param name="varMC"></param>
        /// <param name="blnUpdateNValue"></param>
        /// <param name="blnUpdateMC"></param>
        /// <param name="strXValueToAppend"></param>
        /// <param name="strHistoryDesc">If empty, original data gets updated in place and histories are not affected. Common values: "": Update the default values, "Original": update original values marked as clipped, "OriginalNotClipped": update original values marked as in limits, "HDR" update values history w/ HDR history desc, "HDROfflineMC" update values history w/ HDROfflineMC history desc.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, null, null, null, true, true, "", "" })]
        public bool UpdateDataPoint(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, object varNValue, object varMC, bool blnUpdateNValue = true, bool blnUpdateMC = true, string strXValueToAppend = "", string strHistoryDesc = "")
        {
            try
            {
                // A count of 1 makes the core run the procedure once for dtmStart, so the interval
                // type is never parsed on this path.
                return UpdateDataPointVMCXCore(1, strSiteID, lngTagID, strIntervalType, dtmStart, varNValue, varMC, blnUpdateNValue, blnUpdateMC, strXValueToAppend, strHistoryDesc);
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0247: Cannot update DataPointST record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
        }

        /// <summary>
        /// Updates the DataPointST table, primary columns only.
        /// Use this when the IsLocked column won't be overwritten.
        /// </summary>
        /// <param name="lngNumberOfRecordsToUpdate"></param>
        /// <param name="strSiteID"></param>
        /// <param name="lngTagID"></param>
        /// <param name="strIntervalType"></param>
        /// <param name="dtmStart"></param>
        /// <param name="varNValue"></param>
        /// <param name="varMC"></param>
        /// <param name="blnUpdateNValue"></param>
        /// <param name="blnUpdateMC"></param>
        /// <param name="strXValueToAppend"></param>
        /// <param name="strHistoryDesc">If empty, original data gets updated in place and histories are not affected. Common values: "": Update the default values, "Original": update original values marked as clipped, "OriginalNotClipped": update original values marked as in limits, "HDR" update values history w/ HDR history desc, "HDROfflineMC" update values history w/ HDROfflineMC history desc.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool UpdateDataPointVMCXCore(long lngNumberOfRecordsToUpdate, string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, object varNValue, object varMC, bool blnUpdateNValue, bool blnUpdateMC, string strXValueToAppend, string strHistoryDesc)
        {
            bool blnReturn = false;
            bool blnSuccess = false;
            DbConnection cn = null;
            DbCommand cmd = null;
            int intPeriodsBetweenIntervals = 0;
            DateTime dtmStartToUpdate = VB6Helpers.EmptyDate;
            string strIntervalGranularity = "";
            int i = 0;

            // Runs the update procedure once for dtmStart. When lngNumberOfRecordsToUpdate is
            // above 1, it runs the same command again for each following interval, rewriting only
            // the start date parameter. For example, a count of 3 executes at dtmStart, one
            // interval later and two intervals later: three calls on one command and one
            // connection, both disposed once in the finally.
            try
            {
                mobjStatBuilder_UpdateDataPointVMCXCore.StartTiming(mobjMain);

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateDataPointST_VMCXa");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale);
                cmd.AddNewParameterInteger("@mc", DbType.Int32, (int?)UtilityFunctions.ConvertDynamicToNullableInt(varMC));
                cmd.AddNewParameter("@updateNValue", DbType.Boolean, blnUpdateNValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@updateMC", DbType.Boolean, blnUpdateMC, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@xValueToAppend", DbType.String, -1, strXValueToAppend, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // blnReturn carries the combined result from here on, so a failure on this first
                // call is not cleared by later successes.
                blnReturn = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0638", "Update DataPointST record");

                // We are ready to update the next recordset
                // if lngNumberOfRecordsToUpdate is > 1 it means that we have to update multiple succesive instants of data
                if (lngNumberOfRecordsToUpdate > 1L)
                {
                    // initialize to the starting time
                    i = 1; // first instant was updated with queue stored procedure
                    dtmStartToUpdate = dtmStart;

                    // Get the interval specification to be used in DateAdd so the next increace can be made to dtmStartToUpdate
                    if (!ZaltaDex.IntervalFunctions.ParseIntervalTypeForVB6DateAdd(strIntervalType, ref intPeriodsBetweenIntervals, ref strIntervalGranularity))
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0249: Cannot update DataPointST records; unrecognized interval type '" + strIntervalType + "'");
                        return blnSuccess;
                    }

                    // loop through the other instants we need to update
                    while (i < lngNumberOfRecordsToUpdate)
                    {
                        // calculate the starting time based on the index
                        dtmStartToUpdate = UtilityFunctions.DateAdd(strIntervalGranularity, intPeriodsBetweenIntervals, dtmStartToUpdate);

                        // update the starting date in the comand
                        cmd.Parameters[3].Value = dtmStartToUpdate;

                        // execute the command to update the instant
                        blnReturn = blnReturn & ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0639", "Update DataPointST record");

                        // increment the index
                        i = i + 1;
                    }
                }

                blnSuccess = blnReturn;
                mobjStatBuilder_UpdateDataPointVMCXCore.StopTiming();

                return blnSuccess;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0250: Cannot update DataPointST record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_UpdateDataPointVMCXCore.StopTiming();
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strSiteID"></param>
        /// <param name="lngTagID"></param>
        /// <param name="strIntervalType"></param>
        /// <param name="dtmFirst"></param>
        /// <param name="dtmLast"></param>
        /// <param name="varNValue"></param>
        /// <param name="varMC"></param>
        /// <param name="blnUpdateNValue"></param>
        /// <param name="blnUpdateMC"></param>
        /// <param name="strHistoryDesc">If empty, original data gets updated in place and histories are not affected. Common values: "": Update the default values, "Original": update original values marked as clipped, "OriginalNotClipped": update original values marked as in limits, "HDR" update values history w/ HDR history desc, "HDROfflineMC" update values history w/ HDROfflineMC history desc.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, null, null, null, null, null, true, true, "Edit" })]
        public bool UpdateDataPoints(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, object varNValue, object varMC, bool blnUpdateNValue = true, bool blnUpdateMC = true, string strHistoryDesc = "Edit")
        {
            int lngCountOfRecordsUpdated = 0;
            long lngExpectedRecordCount = 0L;
            int intPeriodDuration = 0;
            string strDateAddIntervalSpec = "";


            try
            {
                // Range update in two stages: the bulk procedure updates the existing records in
                // the range and reports how many it touched. If that count differs from the number
                // of intervals between dtmFirst and dtmLast, UpdateDataPointVMCXCore updates the
                // range again one interval at a time. A bulk call that runs but returns no count
                // row yields -1 and falls through to that per-interval pass.
                if (!UpdateDataPoints_BulkRecordsOneVMC(ref lngCountOfRecordsUpdated, strSiteID, lngTagID, strIntervalType, dtmFirst, dtmLast, varNValue, varMC, blnUpdateNValue, blnUpdateMC, strHistoryDesc))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0251: Cannot update DataPointST records");
                    return false;
                }

                // The parsed period and granularity are used both for the expected count below and
                // again inside the core when it steps through the range.
                if (!ZaltaDex.IntervalFunctions.ParseIntervalTypeForVB6DateAdd(strIntervalType, ref intPeriodDuration, ref strDateAddIntervalSpec))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0252: Cannot update DataPointST records; unrecognized interval type '" + strIntervalType + "'");
                    return false;
                }

                // Divides DateDiff in the parsed unit by the period length and adds one because
                // both ends are included. Example: DateDiff 60 with period 15 gives 60 / 15 + 1 =
                // 5 records; the division is integral, so DateDiff 70 also gives 70 / 15 + 1 = 5.
                // A parsed period of 0 would throw DivideByZeroException, which the catch reports
                // as DBIL-0255.
                lngExpectedRecordCount = VB6Helpers.DateDiff(strDateAddIntervalSpec, dtmFirst, dtmLast) / intPeriodDuration + 1L;
                // Equal counts mean the bulk update already covered every interval, so the
                // per-interval pass is skipped.
                if (lngCountOfRecordsUpdated == lngExpectedRecordCount)
                {
                    return true;
                }
                else if (lngCountOfRecordsUpdated > lngExpectedRecordCount)
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0253: " + VB6Helpers.CStr(lngCountOfRecordsUpdated) + " DataPointST records were updated, but expected " + VB6Helpers.CStr(lngExpectedRecordCount) + " to be updated");
                }

                // Updates every expected interval from dtmFirst onward, including records the bulk
                // call already changed, with the same values and history description. Nothing is
                // appended to XValue because an empty string is passed.
                if (!UpdateDataPointVMCXCore(lngExpectedRecordCount, strSiteID, lngTagID, strIntervalType, dtmFirst, varNValue, varMC, blnUpdateNValue, blnUpdateMC, "", strHistoryDesc))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0254: Cannot update DataPointST records");
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0255: Cannot update DataPointST records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }

            return false;
        }

        /// <summary>
        /// Updates multiple records in DataPointST with the same properties
        /// </summary>
        /// <param name="lngCountOfRecordsUpdated">(output) Reports number of records updated on success</param>
        /// <param name="strSiteID"></param>
        /// <param name="lngTagID"></param>
        /// <param name="strIntervalType"></param>
        /// <param name="dtmFirst"></param>
        /// <param name="dtmLast"></param>
        /// <param name="varNValue"></param>
        /// <param name="varMC"></param>
        /// <param name="blnUpdateNValue"></param>
        /// <param name="blnUpdateMC"></param>
        /// <param name="strHistoryDesc">If empty, original data gets updated in place and histories are not affected. Common values: "": Update the default values, "Original": update original values marked as clipped, "OriginalNotClipped": update original values marked as in limits, "HDR" update values history w/ HDR history desc, "HDROfflineMC" update values history w/ HDROfflineMC history desc.</param>
        /// <returns></returns>
        /// <remarks></remarks>
        private bool UpdateDataPoints_BulkRecordsOneVMC(ref int lngCountOfRecordsUpdated, string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, object varNValue, object varMC, bool blnUpdateNValue = true, bool blnUpdateMC = true, string strHistoryDesc = "Edit")
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            try
            {
                // The count is reset first, so a failure before the count row is read leaves 0
                // rather than the caller's earlier value.
                lngCountOfRecordsUpdated = 0;

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateDataPointsST_VMCXa");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale);
                cmd.AddNewParameterInteger("@mc", DbType.Int32, (int?)UtilityFunctions.ConvertDynamicToNullableInt(varMC));
                cmd.AddNewParameter("@updateNValue", DbType.Boolean, blnUpdateNValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@updateMC", DbType.Boolean, blnUpdateMC, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@historyDesc", DbType.AnsiString, clngDBFieldLength_DataPoints_HistoryDescAttribute, strHistoryDesc, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                // The range procedure answers with one row whose first column is the number of
                // records it updated. The method returns true whenever the command executed, even
                // without that row, and false when execution failed or an exception was caught.
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0640"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0256: Unexpected result while saving data point records; record count not returned");
                        lngCountOfRecordsUpdated = -1;
                    }
                    else
                    {
                        // A null count reads as 0, which UpdateDataPoints then treats as a short
                        // count and follows with the per-interval pass.
                        lngCountOfRecordsUpdated = dr.GetInt32Safe(0) ?? 0;
                    }
                    dr.Close();
                    // Clearing dr after Close keeps the finally from disposing the same reader a
                    // second time.
                    dr = null;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0257: Cannot update DataPointST records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="strNewDataXml">XML formatted string of data being saved</param>
        /// <param name="lngUpdatedCount">(output) Indicates number of records that were updated</param>
        /// <param name="lngInsertedCount">(output) Indicates number of records that were inserted</param>
        /// <param name="lngDeletedCount">(output) Indicates number of records that were deleted</param>
        /// <param name="lngLockedCount">(output) Indicates number of records that were NOT updated due to database locking</param>
        /// <returns>True on success, False on failure</returns>
        /// <remarks></remarks>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] { null, null, 0, 0, 0, 0, 0 })]
        public bool UpdateDataPointMultiple(string strSiteID, string strNewDataXml, ref int lngNodeCount, ref int lngUpdatedCount, ref int lngInsertedCount, ref int lngDeletedCount, ref int lngLockedCount)
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            try
            {
                // All five counts are zeroed before anything else, so they read 0 if the call
                // fails before the output parameters are read.
                lngNodeCount = 0;
                lngUpdatedCount = 0;
                lngInsertedCount = 0;
                lngDeletedCount = 0;
                lngLockedCount = 0;

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                // Sends a whole XML batch in one procedure call and gets back five output counts:
                // nodes, updates, inserts, deletes and records that were locked. The counts are
                // read whenever execution returns without an exception, whether or not the helper
                // reports success.
                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateDataPointSTMultiple");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@xNewData", DbType.String, -1, strNewDataXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@nodeCount", DbType.Int32, 0, ParameterDirection.Output);
                cmd.AddNewParameterInteger("@updatedCount", DbType.Int32, 0, ParameterDirection.Output);
                cmd.AddNewParameterInteger("@insertedCount", DbType.Int32, 0, ParameterDirection.Output);
                cmd.AddNewParameterInteger("@deletedCount", DbType.Int32, 0, ParameterDirection.Output);
                cmd.AddNewParameterInteger("@lockedCount", DbType.Int32, 0, ParameterDirection.Output);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0641", "Update DataPointST records");

                // Indices 2 to 6 are the five output parameters in the order they were added after
                // @siteID and @xNewData. Changing that order would mix up which count lands in
                // which ref argument.
                lngNodeCount = VB6Helpers.CInt(cmd.Parameters[2].Value);
                lngUpdatedCount = VB6Helpers.CInt(cmd.Parameters[3].Value);
                lngInsertedCount = VB6Helpers.CInt(cmd.Parameters[4].Value);
                lngDeletedCount = VB6Helpers.CInt(cmd.Parameters[5].Value);
                lngLockedCount = VB6Helpers.CInt(cmd.Parameters[6].Value);

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0326: Cannot update DataPointST records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }


        /// <summary>
        /// Updates the xValue column for a single data point
        /// 
        /// This function was created so that we can do batch inlines
        /// when the data point's nValue isn't going to change are the the batch
        /// inline is intended to restore previous XValue data without writing new
        /// OCCData.
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <returns>True on success</returns>
        public bool UpdateXValue(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmStart, string strNewXValue)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            try
            {
                // Sends a new XValue for the one record identified by site, tag, interval type and
                // start date. Unlike the update procedures above, no NValue or MC parameter is
                // sent. It returns false on a failed execute or an exception.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateDataPointST_X");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@startDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@xValue", DbType.String, -1, strNewXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0657", "Update XValue data on DataPoint record");

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0658: Cannot update XValue data on DataPoint record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Updates all records in DataPointST for the specified time range locking or unlocking those records.
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="lngTagID">Identifies the tag related to the data point</param>
        /// <param name="strIntervalType">Interval type (always 2E)</param>
        /// <param name="dtmFirst">Time stamp of first point to lock/unlock</param>
        /// <param name="dtmLast">Time stamp of last point to lock/unlock</param>
        /// <param name="blnLock">If true all points will get locked otherwise will all be unlocked</param>
        public bool UpdateDataPointsRecordLockStatus(string strSiteID, int lngTagID, string strIntervalType, DateTime dtmFirst, DateTime dtmLast, bool blnLock)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            try
            {
                // Sets the lock flag for every record of the tag in the range with one procedure
                // call on a read-write connection. The returned flag is the helper's success flag,
                // not a count of the records changed.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_UpdateDataPointsST_LockStatus");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@tagID", DbType.Int32, lngTagID);
                cmd.AddNewParameter("@intervalType", DbType.AnsiString, clngDBFieldLength_DataPoints_IntervalType, strIntervalType, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@isLocked", DbType.Boolean, blnLock, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0642", "Update lock status on DataPointST record");

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0258: Cannot update lock status on DataPointST record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Gets the username of the current IIS user
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <returns>User name or Vbnull string</returns>
        /// <remarks></remarks>
        public string GetUserName(string strSiteID)
        {
            // use cached version, because query is slow on blue or green database
            if (VB6Helpers.Len(mstrUsernameCached) == 0)
            {
                // An empty cached name, including one left after a failed lookup, sends the query
                // again on the next call.
                mstrUsernameCached = GetUserNameNonCached(strSiteID);
            }
            return mstrUsernameCached;
        }

        /// <summary>
        /// Gets the username of the current IIS user
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <returns>User name or Vbnull string</returns>
        /// <remarks></remarks>
        public string GetUserNameNonCached(string strSiteID)
        {
            string strReturn = "";
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                // Runs the parameterless user-name procedure and reads column 0 of its single row.
                // Empty is returned when no row comes back (DBIL-0259), when the helper reports an
                // execution failure (no message raised here), and after an exception (DBIL-0260).
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetUserName");

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0643"))
                {
                    // There is only 1 row in the result.
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0259: Cannot determine username");
                    }
                    else
                    {
                        strReturn = dr.GetStringSafe(0);
                    }
                    dr.Close();
                }
                return strReturn;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0260: Cannot determine username; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return "";
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Deletes DataPointST records for dates between the first and last inclusive.
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="dtmFirstDate">The first date to delete records</param>
        /// <param name="dtmLastDate">The last date to delete records</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal DeleteDataPointsSTRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)
        {
            var functionReturnValue = default(decimal);
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                // -1 is set before any database work, so a failed execute and a missing count row
                // both return -1. A null count returns 0, and the count is read as a decimal from
                // column 0.
                functionReturnValue = -1;

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_DeleteDataPointsSTRangeR2");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // Raises this command's wait limit to 120 seconds; the ADO.NET CommandTimeout
                // value is in seconds.
                cmd.CommandTimeout = 120;
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0644"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0268: Cannot determine number of records deleted");
                    }
                    else
                    {
                        functionReturnValue = dr.GetDecimalSafe(0) ?? 0;
                    }
                    dr.Close();
                }
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0269: Cannot delete data points records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return -1;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        public string GetDaysWithModifiedData2(string strSiteID, DateTime dtmDateOfEarliestModToLookFor, DateTime dtmDateOfEarliestRecordTStampToReturn)
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            DateTime dtmTStamp = VB6Helpers.EmptyDate;
            StringBuilder6 strReturn = (StringBuilder6)"";

            try
            {
                // Builds a comma-separated list of days formatted yyyy-MM-dd, one entry per
                // returned row whose date in column 1 passes the filter, in the order the
                // procedure returns the rows. Only dtmDateOfEarliestModToLookFor is sent to the
                // procedure; dtmDateOfEarliestRecordTStampToReturn is applied here, row by row.
                // Repeated days are not removed.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetDaysWithModifiedDataST");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@earliestDateToLookFor", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmDateOfEarliestModToLookFor), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0645"))
                {
                    while (dr.Read())
                    {
                        // A null date becomes DateTime.MinValue. That value fails the threshold
                        // comparison for any later threshold and is also tested by IsZeroDate
                        // below.
                        dtmTStamp = dr.GetDateTimeSafe(1) ?? DateTime.MinValue;
                        var currentDtmTStamp = dtmTStamp;
                        var currentBlnIsZeroDate = ZaltaDex.UtilityFunctions.IsZeroDate(currentDtmTStamp);
                        // A row is kept only if its date is on or after the second date argument
                        // and is not a zero date.
                        var blnValidDate = currentDtmTStamp >= dtmDateOfEarliestRecordTStampToReturn && !currentBlnIsZeroDate;
                        if (blnValidDate)
                        {
                            // The comma goes in before every entry except the first, so two
                            // qualifying rows give "day1,day2" with no leading or trailing comma.
                            if (VB6Helpers.Len(strReturn) > 0)
                            {
                                strReturn += ",";
                            }
                            strReturn += VB6Helpers.Format(dtmTStamp, "yyyy-MM-dd");
                        }
                    }
                    dr.Close();
                }

                return strReturn;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0483: Cannot get list of modified days; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return "";
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }


        //----------------------------------------

        // The following functions support auditing of Cedar I/O changes.

        public CodeArchitects.VB6Library.Collection6 GetIOAuditGroups(string strSiteID)
        {
            // Lists the site's audit groups through the same core as GetIOAuditGroup, with no
            // group ID given.
            return GetIOAuditGroupsCore(strSiteID, "");
        }

        public IOAuditGroup GetIOAuditGroup(string strSiteID, string strAuditGroupID)
        {
            IOAuditGroup functionReturnValue = null;
            Collection6 col = null;

            try
            {
                col = GetIOAuditGroupsCore(strSiteID, strAuditGroupID);

                if (col != null)
                {
                    // Exactly one match is required: zero groups and several groups both give
                    // null, so an ID that matches many groups is treated as not found.
                    if (col.Count == 1)
                    {
                        // Return the lone auditgroup
                        functionReturnValue = (IOAuditGroup)col[(object)1];
                    }
                }
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0308: Cannot load IOAuditGroup record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
        }

        /// <summary>
        /// Follows the GetDataPointsCore pattern. It returns a collection, which may be empty, or
        /// null after an exception, and the loader takes over and disposes cmd.
        /// </summary>
        private Collection6 GetIOAuditGroupsCore(string strSiteID, string strAuditGroupID)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            Collection6 functionReturnValue = new Collection6();

            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetIOAuditGroupsST");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The audit group ID is sent as a Guid converted from its string form by
                // ConvertStringToGuid.
                cmd.AddNewParameter("@auditGroupID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAuditGroupID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);


                if (!LoadIOAuditGroupRecordsIntoCollection(strSiteID, cmd, ref functionReturnValue))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0309: Cannot load IOAuditGroup records");
                }

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0310: Cannot load IOAuditGroup records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Uses the same execution pattern as LoadDataPointBasicRecordsIntoCollection: its own
        /// connection from the trimmed site ID, one IOAuditGroup per row, no catch, and disposal of
        /// the command it is handed.
        /// </summary>
        private bool LoadIOAuditGroupRecordsIntoCollection(string strSiteID, DbCommand cmd, ref CodeArchitects.VB6Library.Collection6 col)
        {
            // connection to SQL Server
            DbConnection cn = null;

            // result set from SQL Server
            IDataReader dr = null;

            // create collection
            if (col == null)
            {
                col = new CodeArchitects.VB6Library.Collection6();
            }

            try
            {
                // get connection
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0646"))
                {
                    // create a new listitem for each record in the datareader
                    while (dr.Read())
                    {
                        var ag = new IOAuditGroup();

                        // read all columns of current record
                        LoadIOAuditGroupObjectFromCurrentRecord(ag, dr);

                        // add new listStore object to collection
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, ag, "DBIL-0311: Cannot load IOAuditGroup record");
                    }

                    // close the DataReader
                    dr.Close();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        private void LoadIOAuditGroupObjectFromCurrentRecord(IOAuditGroup ag, IDataReader dr)
        {

            // columns of result from stored procedure
            //    SiteID
            //    AuditGroupGUID
            //    FirstTStamp
            //    LastTStamp
            //    XValue


            ag.SiteID = dr.GetStringSafe(0);
            // The group GUID column is read back as a string. Missing first or last timestamps
            // become DateTime.MinValue rather than null.
            ag.AuditGroupGUID = dr.GetGuidSafeAsString(1);
            ag.FirstTStamp = dr.GetDateTimeSafe(2) ?? DateTime.MinValue;
            ag.LastTStamp = dr.GetDateTimeSafe(3) ?? DateTime.MinValue;
            ag.XValue = dr.GetStringSafe(4);

        }


        /// <summary>
        /// strIOIDList is sent whole as a single string parameter; this class does not split or
        /// check it.
        /// </summary>
        public CodeArchitects.VB6Library.Collection6 GetIOAuditDataPoints(string strAuditGroupID, string strSiteID, string strIOIDList, DateTime dtmFirst, DateTime dtmLast)
        {
            return GetIOAuditDataPointsCore(strAuditGroupID, strSiteID, strIOIDList, dtmFirst, dtmLast);
        }

        private CodeArchitects.VB6Library.Collection6 GetIOAuditDataPointsCore(string strAuditGroupID, string strSiteID, string strIOIDList, DateTime dtmFirst, DateTime dtmLast)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            Collection6 functionReturnValue = new Collection6();
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetIOAuditDataST");
                cmd.AddNewParameter("@auditGroupID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAuditGroupID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@ioIDs", DbType.AnsiString, -1, strIOIDList, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirst), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLast), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                if (!LoadIOAuditDataPointRecordsIntoCollection(strSiteID, cmd, ref functionReturnValue))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0312: Cannot load IOAuditDataPoint records");
                }

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0313: Cannot load IOAuditDataPoint records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// Same pattern as the other loaders, except that each row creates the concrete
        /// IOAuditDataPointClass and holds it through the IOAuditDataPoint interface.
        /// </summary>
        private bool LoadIOAuditDataPointRecordsIntoCollection(string strSiteID, DbCommand cmd, ref CodeArchitects.VB6Library.Collection6 col)
        {
            // connection to SQL Server
            DbConnection cn = null;

            // result set from SQL Server
            IDataReader dr = null;

            // create collection
            if (col == null)
            {
                col = new CodeArchitects.VB6Library.Collection6();
            }

            try
            {
                // get connection
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0647"))
                {
                    // create a new listitem for each record in the datareader
                    while (dr.Read())
                    {
                        IOAuditDataPoint dp = new IOAuditDataPointClass();

                        // read all columns of current record
                        LoadIOAuditDataPointObjectFromCurrentRecord(dp, dr);

                        // add new listStore object to collection
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, dp, "DBIL-0314: Cannot load IOAuditDataPoint record");
                    }

                    // close the DataReader
                    dr.Close();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        private void LoadIOAuditDataPointObjectFromCurrentRecord(IOAuditDataPoint dp, IDataReader dr)
        {
            // columns of result from stored procedure
            // - AuditGroupGUID
            // - siteID
            // - TStamp
            // - IOID
            // - NValue
            // - XValue

            dp.AuditGroupGUID = dr.GetGuidSafeAsString(0);
            dp.SiteID = dr.GetStringSafe(1);
            dp.TStamp = dr.GetDateTimeSafe(2) ?? DateTime.MinValue;
            dp.IOID = dr.GetStringSafe(3);
            // GetValue keeps DBNull.Value for a null NValue, the same way DataPointBasic.NValue is
            // loaded.
            dp.NValue = dr.GetValue(4);
            dp.XValue = dr.GetStringSafe(5);
        }


        // IODelete Functions

        /// <summary>
        /// Deletes all IOAuditData for the specified AuditGroupID. Returns number of
        /// records deleted, or 0 on failure.
        /// </summary>
        /// <param name="strAuditGroupID"></param>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <returns></returns>
        /// <remarks></remarks>
        public int DeleteIOAuditDataSTRecords(string strAuditGroupID, string strSiteID)
        {
            int functionReturnValue = 0;
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                // Here 0 means both failure and nothing deleted, unlike the range deletes, which
                // use -1 for failure. The count is read as an Int32 from column 0.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_DeleteIOAuditDataSTR2");
                cmd.AddNewParameter("@auditGroupID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAuditGroupID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.CommandTimeout = 120;
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0648"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0315: Cannot determine number of records deleted");
                    }
                    else
                    {
                        functionReturnValue = dr.GetInt32Safe(0) ?? 0;
                    }
                    dr.Close();
                }
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0316: Cannot delete IOAuditData records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return 0;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        public decimal DeleteIOAuditDataSTRecords2(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            object numRecordsDeleted = null;
            try
            {
                // The count is held in an object: either a boxed int -1 set here, or the decimal
                // read from column 0 (0 when null). Convert.ToDecimal turns either into the
                // decimal return, so a failed execute leaves the boxed -1 and returns -1m.
                numRecordsDeleted = -1;

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_DeleteIOAuditDataSTRangeR2");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.CommandTimeout = 120;
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0649"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0317: Cannot determine number of records deleted");
                    }
                    else
                    {
                        numRecordsDeleted = dr.GetDecimalSafe(0) ?? 0;
                    }
                    dr.Close();
                }

                return Convert.ToDecimal(numRecordsDeleted);
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0318: Cannot delete IOAuditData records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return -1;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }


        /// <summary>
        /// Creates a new record in the IOAuditGroupST table. Returns the new record's
        /// GUID.
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="dtmTStamp"></param>
        /// <param name="strXValue"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public string InsertNewIOAuditGroup(string strSiteID, DateTime dtmTStamp, string strXValue)
        {
            string functionReturnValue = "";
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                // The new group's GUID comes back as the first column of a single row and is read
                // with GetStringSafe. An empty string marks each failure path: missing row, failed
                // execute and exception.
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_InsertNewIOAuditGroupST");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@tstamp", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmTStamp), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0650"))
                {
                    // There is only 1 row in the result, containing the new Guid
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0319: Cannot get GUID for new audit group");
                    }
                    else
                    {
                        functionReturnValue = dr.GetStringSafe(0);
                    }
                    dr.Close();
                }
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0320: Cannot insert new IOAuditGroup; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return "";
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strAuditGroupID"></param>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="strIOID"></param>
        /// <param name="dtmTStamp"></param>
        /// <param name="varNValue"></param>
        /// <param name="strXValue"></param>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool InsertIOAuditDataPoint(string strAuditGroupID, string strSiteID, string strIOID, DateTime dtmTStamp, object varNValue, string strXValue)

        {
            DbConnection cn = null;
            DbCommand cmd = null;
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_InsertIOAuditDataST");
                cmd.AddNewParameter("@auditGroupID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAuditGroupID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // @ioID is declared with a literal size of 50, unlike the other string fields,
                // whose sizes come from DBConstants.
                cmd.AddNewParameter("@ioID", DbType.AnsiString, 50, strIOID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@tstamp", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmTStamp), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameterDecimal("@nValue", DbType.Decimal, UtilityFunctions.ConvertDynamicToNullableDecimal(varNValue), clngDBField_DataPoint_NValue_DecimalPrecision, clngDBField_DataPoint_NValue_DecimalScale);
                cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0651", "Insert new IOAuditData record");

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0321: Cannot insert new IOAuditData record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        public bool InsertIOAuditDataPoint2(IOAuditDataPoint objIOAuditDataPoint)
        {
            bool blnReturnValue = false;
            // A null argument returns false without touching the database. Otherwise its
            // properties are unpacked into InsertIOAuditDataPoint, which raises any error messages
            // itself.
            if (objIOAuditDataPoint != null)
            {
                blnReturnValue = InsertIOAuditDataPoint(objIOAuditDataPoint.AuditGroupGUID, objIOAuditDataPoint.SiteID, objIOAuditDataPoint.IOID, objIOAuditDataPoint.TStamp, objIOAuditDataPoint.NValue, objIOAuditDataPoint.XValue);
            }
            return blnReturnValue;
        }

        public bool InsertIOAuditDataPointMultiple(string strAuditGroupID, string strSiteID, string strNewIOXml, DateTime dtmTStamp)
        {
            DbConnection cn = null;
            DbCommand cmd = null;
            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                // Sends many audit values for one group and one timestamp as a single XML string.
                // Success is the helper's flag; no per-row counts come back.
                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_InsertIOAuditDataMultipleSTR2");
                cmd.AddNewParameter("@auditGroupID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAuditGroupID), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@xIOData", DbType.String, -1, strNewIOXml, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@tstamp", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmTStamp), ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                bool functionReturnValue = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0652", "Insert new IOAuditData records");

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0322: Cannot insert new IOAuditData records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }



        /// <summary>
        /// Gets the number of points for the given time frame broken down by tag.
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="dtmFirst">First date inclusive</param>
        /// <param name="dtmLast">Last date inclusive</param>
        /// <returns>
        /// Returns a collection of DataPointRecordCount objects, one for each interval type and tag combo in the time frame
        /// </returns>
        /// <remarks></remarks>
        public CodeArchitects.VB6Library.Collection6 GetRecordCount_DataPointsST_ByTag(string strSiteID, DateTime dtmFirst, DateTime dtmLast)
        {
            DbConnection cn = null;
            DbCommand cmd = null;

            Collection6 functionReturnValue = new Collection6();

            try
            {
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetDataPointsSTCountByTag");

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmFirst, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmLast, ParameterDirection.Input, ZZIDbCommandExtensions.ZeroValueReplacementOption.ReplaceMinDateWithNull);

                // One DataPointRecordCount is built per returned row, with the same
                // empty-collection and null conventions as the other read cores.
                if (!LoadDataPointRecordCountsIntoCollection(strSiteID, cmd, ref functionReturnValue))
                {
                    mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0360: Cannot load DataPointST record counts");
                }

                return functionReturnValue;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0361: Cannot load DataPointST record counts; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        private bool LoadDataPointRecordCountsIntoCollection(string strSiteID, DbCommand cmd, ref CodeArchitects.VB6Library.Collection6 col)
        {
            // connection to SQL Server
            DbConnection cn = null;

            // result set from SQL Server
            IDataReader dr = null;
            DataPointRecordCount dp = null;

            // create collection
            if (col == null)
            {
                col = new CodeArchitects.VB6Library.Collection6();
            }

            try
            {
                // get connection
                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0653"))
                {
                    // create a new listitem for each record in the datareader
                    while (dr.Read())
                    {
                        // A new instance is created for each row; only the variable is shared
                        // across iterations, so each collection entry is a distinct object.
                        dp = new DataPointRecordCount();

                        // read all columns of current record
                        LoadDataPointRecordCountObjectFromCurrentRecord(dp, dr);

                        // add new listStore object to collection
                        DBILInternalConstants.AddObjectToCollection(mobjMain, col, dp, "DBIL-0362: Cannot load record count");
                    }

                    // close the DataReader
                    dr.Close();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        private void LoadDataPointRecordCountObjectFromCurrentRecord(DataPointRecordCount dp, IDataReader dr)
        {
            // columns of result from stored procedure
            // - siteID
            // - TagID
            // - IntervalType
            // - RecordCount

            dp.SiteID = dr.GetStringSafe(0);
            // A null TagID or RecordCount reads as 0. RecordCount is read as a decimal, like the
            // counts returned by the range deletes.
            dp.TagID = dr.GetInt32Safe(1) ?? 0;
            dp.IntervalType = dr.GetStringSafe(2);
            dp.RecordCount = dr.GetDecimalSafe(3) ?? 0;
        }

        /// <summary>
        /// Gets the number of IOAuditData records for the given time frame broken down by
        /// IOID
        /// </summary>
        /// <param name="strSiteID">SSDB identifier of the site to access</param>
        /// <param name="dtmFirst">First date inclusive</param>
        /// <param name="dtmLast">Last date inclusive</param>
        /// <returns>
        /// Returns a collection of DataPointRecordCount objects, one for each IOID in the time frame
        /// </returns>
        /// <remarks></remarks>
        public CodeArchitects.VB6Library.Collection6 GetRecordCount_DataPointsSTAudit_ByTag(string strSiteID, DateTime dtmFirst, DateTime dtmLast)
        {
            try
            {
                return null;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0363: Cannot load record counts; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
        }

        public DBInfo GetDBInfo(string strSiteID)

        {
            DbConnection cn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            DBInfo dbInfo = null;

            try
            {
                // The DBInfo is created before any database work, so every return path, including
                // the catch, hands back an object. When no row is read it stays as constructed,
                // and when a row is read DBInfo maps it itself through
                // LoadObjectFromCurrentRecord.
                dbInfo = new DBInfo();

                cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, "csp_GetDBInfo");

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out dr, "DBIL-0654"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0392: Cannot get database info");
                    }
                    else
                    {
                        dbInfo.LoadObjectFromCurrentRecord(dr);
                    }
                    dr.Close();
                }

                return dbInfo;
            }
            catch (Exception exc)
            {
                VB6Helpers.SetError(exc);
                mobjMain.RaiseMsg(C7mMsgs.MsgTypeEnum.ErrorMsg, "DBIL-0393: Cannot get database info; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return dbInfo;
            }
            finally
            {
                if (dr != null)
                    dr.Dispose();
                if (cmd != null)
                    cmd.Dispose();
                if (cn != null)
                    cn.Dispose();
            }
        }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// The disposing flag is ignored: this always calls Class_Terminate_VB6, which runs
        /// Teardown.
        /// </summary>
        protected virtual void Dispose(bool disposing) { Class_Terminate_VB6(); }
    }
}
