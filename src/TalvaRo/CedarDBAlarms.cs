/*
 * Reads and writes alarm records in a per-site alarms database through stored procedures, and
 * turns result rows into Alarm objects held in VB6-style collections keyed by record GUID. Setup
 * must run first. It stores the Main object, whose GetConnectionString_AlarmsDB supplies each
 * site's connection string, and it creates the ConnectionWrapper that every database method takes
 * its connection from: read-only for queries, read-write for inserts, acks, inactivations and
 * deletes. Alarm queries pass through LoadAlarmRecordsIntoCollection, which runs the command and
 * maps each row by column position with LoadAlarmObjectFromCurrentRecord. Most failures are
 * reported through Main.RaiseMsg with a DBIL code and come back as null, false, -1 or an empty
 * value rather than as exceptions.
 */
using TalvaRo;
using CodeArchitects.VB6Library;
using C7mMsgs;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ZaltaDex;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualBasic;
using static TalvaRo.DBILInternalConstants;
using static TalvaRo.ZZIDbCommandExtensions;
using static TalvaRo.ZZIDbDataReaderExtensions;
using static CodeArchitects.VB6Library.VB6Helpers;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    /// <summary>
    /// Callers create instances only inside this assembly or a subclass, because the constructor is
    /// protected internal. Setup must then be called before any database member is used.
    /// </summary>
    [VB6ObjectAttribute("TalvaRo.CedarDBAlarms")]
    public class CedarDBAlarms: IDisposable, ICedarDB
    {
        
        /// <summary>
        /// Holds the Main object passed to Setup and cleared by Teardown. It is the source of
        /// connection strings and the sink for every RaiseMsg report, so nearly every member fails
        /// while it is null.
        /// </summary>
        private Main mobjMain;
        /// <summary>
        /// Created in Setup and released in Teardown. Every query and update asks it for a
        /// connection, passing false for read-only access and true for read-write access.
        /// </summary>
        private ConnectionWrapper mobjConnectionWrapper;
        /// <summary>
        /// Each Alarm built here, whether loaded from a row or newly created, has this copied into
        /// its AckHandlingMethod. Until the property is set it holds the enum's default value.
        /// </summary>
        private AckHandlingMethodEnum mlngDefaultAckHandlingMethod;
        
        #region VB6 class helpers
        /// <summary>
        /// Runs Teardown whenever the object is disposed. Teardown checks for null, so a second
        /// Dispose does no harm.
        /// </summary>
        private void Class_Terminate_VB6()
        {
            Teardown();
        }
        /// <summary>
        /// The ICedarDB members below are explicit implementations that forward to this class's own
        /// internal or public members, so code holding the interface gets the same behaviour as
        /// code holding the class.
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
        DbConnection ICedarDB.GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadOnlyConnection(strSiteID, out strConnectionErrorMsg);
        }
        DbConnection ICedarDB.GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadWriteConnection(strSiteID, out strConnectionErrorMsg);
        }
        #endregion
        
        /// <summary>
        /// Must run before any other member that touches the database. Calling it again replaces
        /// the wrapper without tearing down the old one.
        /// </summary>
        internal void Setup(Main objMain)
        {
                  mobjMain = objMain;
                  mobjConnectionWrapper = new ConnectionWrapper();
                  // The value 60000 is handed to the wrapper as its setup argument. The wrapper
                  // decides what it governs.
                  mobjConnectionWrapper.Setup(60000);
        }
        
        /// <summary>
        /// Leaves the object unusable for database work until Setup is called again. The null check
        /// makes repeated calls harmless.
        /// </summary>
        internal void Teardown()
        {
              if(!(mobjConnectionWrapper == null))
              {
                    mobjConnectionWrapper.Teardown();
                    mobjConnectionWrapper = null;
              }
              mobjMain = null;
        }
        
        /// <summary>
        /// Returns null before Setup and after Teardown.
        /// </summary>
        public Main Main
        {
              get
              {
                  return mobjMain;
              }
        }
        
        /// <summary>
        /// Runs outside any try block, so before Setup it throws instead of reporting through
        /// RaiseMsg.
        /// </summary>
        public string GetConnectionString(string strSiteID)
        {
            return mobjMain.GetConnectionString_AlarmsDB(strSiteID);
        }
        
        /// <summary>
        /// Returns a new connection built from the site's connection string. Unlike the methods
        /// below, it does not go through mobjConnectionWrapper. Any error text is returned in
        /// strConnectionErrorMsg.
        /// </summary>
        internal DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
              return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), false, out strConnectionErrorMsg);
        }
        
        /// <summary>
        /// Same as GetNewReadOnlyConnection, except that true requests a read-write connection.
        /// </summary>
        internal DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
              return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), true, out strConnectionErrorMsg);
        }
        
        /// <summary>
        /// Set this before loading or creating alarms. Only alarms built after a change receive the
        /// new value from here.
        /// </summary>
        public AckHandlingMethodEnum DefaultAckHandlingMethod
        {
              get
              {
                  return mlngDefaultAckHandlingMethod;
              }
              set
              {
                  mlngDefaultAckHandlingMethod = value;
              }
        }
        
        /// <summary>
        /// The attribute lists the same optional defaults as the signature, one entry per
        /// parameter, and null marks the three required ones. With the defaults, all categories are
        /// requested (the empty string is sent as NULL), serious and warning severities are
        /// included, info and log-only are not, and results are sorted by active date in ascending
        /// order.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] {null, null, null, "", true, true, false, false, AEAlarmSortEnum.AEAlarmSort_ActiveDate})]
        public CodeArchitects.VB6Library.Collection6 GetAlarms(string strSiteID, DateTime dtmStart, DateTime dtmEnd, string strAlarmCategories = "", bool blnSeriousSeverity = true, bool blnWarningSeverity = true, bool blnInfoSeverity = false, bool blnLogOnlySeverity = false, AEAlarmSortEnum lngSortOrder = AEAlarmSortEnum.AEAlarmSort_ActiveDate)
        {
            return GetAlarmsCore(strSiteID, dtmStart, dtmEnd, strAlarmCategories, blnSeriousSeverity, blnWarningSeverity, blnInfoSeverity, blnLogOnlySeverity, false, lngSortOrder);
        }
        
        /// <summary>
        /// Loads alarms newest first and keeps only those a live display needs. An alarm is kept if
        /// it is still active; or if it needs an ack that strUser has not given; or if it went
        /// inactive within the last lngIncludeAckedInactiveAlarmsInLastXMinutes minutes of dtmNow.
        /// Returns null if any step throws.
        /// </summary>
        public Collection6 GetAlarmsForRealTimeDisplay(string strSiteID, string strUser, DateTime dtmStart, DateTime dtmEnd, string strAlarmCategories, bool blnSeriousSeverity, bool blnWarningSeverity, bool blnInfoSeverity, bool blnLogOnlySeverity, int lngIncludeAckedInactiveAlarmsInLastXMinutes, DateTime dtmNow)
        {
              Collection6 functionReturnValue = null;
              Alarm objAlarm = null;
              Boolean blnInclude = false;
              Collection6 tcolAlarms = new Collection6();
              Collection6 tcolAlarms2 = new Collection6();
            
            try
            {
                // Uses the same filters as GetAlarms, but always sorts by active date in
                // descending order.
                tcolAlarms = GetAlarmsCore(strSiteID, dtmStart, dtmEnd, strAlarmCategories, blnSeriousSeverity, blnWarningSeverity, blnInfoSeverity, blnLogOnlySeverity, true, AEAlarmSortEnum.AEAlarmSort_ActiveDate);
                  
                foreach (Alarm objAlarm_item in tcolAlarms)
                {
                    objAlarm = objAlarm_item;
                    blnInclude = false;
                    
                    // The three tests run in order. An active alarm, or an ack-required alarm this
                    // user has not acknowledged, is kept however long ago it went inactive.
                    if (objAlarm.IsActive)
                    {
                        blnInclude = true;
                    }
                    else if (objAlarm.IsAckRequired && !objAlarm.IsAcknowledged(strUser))
                    {
                        blnInclude = true;
                    }
                    else if (lngIncludeAckedInactiveAlarmsInLastXMinutes > 0 && (Abs((int)(DateDiff("n", objAlarm.InactiveDate, dtmNow)))) <= lngIncludeAckedInactiveAlarmsInLastXMinutes)
                    {
                        blnInclude = true;
                    }
                    
                    if (blnInclude)
                    {
                        // Keyed by RecordGUID, the same key GetAlarmsCore used, so callers can
                        // look alarms up by GUID in either collection.
                        tcolAlarms2.Add(objAlarm, objAlarm.RecordGUID, null, null);
                    }
                }
                
                objAlarm = null;
                functionReturnValue = tcolAlarms2;
                    }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0123: Cannot load alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = null;
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Returns every alarm whose window falls within the 12 hours before dtmNow, with no
        /// category filter. Serious, warning and info severities are included, log-only is not, and
        /// results are newest first. For example, dtmNow 14:00 gives a window from 02:00 to 14:00.
        /// </summary>
        public Collection6 GetAlarmsForRealTimeWebDisplay(string strSiteID, DateTime dtmNow)
        {
              Collection6 functionReturnValue = null;
              DateTime dtmStart = EmptyDate;
            
            try
            {
                dtmStart = UtilityFunctions.DateAdd("h", -12m, dtmNow);
                functionReturnValue = GetAlarmsCore(strSiteID, dtmStart, dtmNow, "", true, true, true, false, true, AEAlarmSortEnum.AEAlarmSort_ActiveDate);
                    }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0124: Cannot load alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = null;
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Runs csp_GetEarliestActiveAlarm for the site and returns the first Alarm it yields.
        /// Returns null when no row comes back, when loading fails (after a DBIL-0297 report) or
        /// when an exception occurs.
        /// </summary>
        public Alarm GetEarliestActiveAlarm(string strSiteID)
        {
              Alarm functionReturnValue = default(Alarm);
              DbConnection dbconn = null;
              DbCommand cmd = null;
              Collection6 col = new Collection6();
            
            try
            {
                    //// (Note there must be an open connection while this 
                  ////' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetEarliestActiveAlarm");
                // An empty site ID is sent as a NULL parameter because of
                // ReplaceEmptyStringWithNull. What NULL selects is up to the stored procedure.
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                  
                // LoadAlarmRecordsIntoCollection also disposes cmd. The dispose in this method's
                // finally block runs on an already disposed command.
                if (! LoadAlarmRecordsIntoCollection(strSiteID, cmd, ref col))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0297: Cannot load Alarm record");
                }
                else if (col != null && col.Count != 0)
                {
                    // Collection6 is indexed from 1 in the VB6 manner, so index 1 is the first row
                    // the procedure returned.
                    functionReturnValue = (Alarm)col[1];
                    return functionReturnValue;
                }
                
                functionReturnValue = null;
                return functionReturnValue;
                    }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0298: Cannot load Alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = null;
            }
            finally
            {
            
                if(cmd  != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Single query path for alarm lists. It runs csp_GetAlarms2 with the date window, category
        /// list, severity switches, sort direction and sort key. After a load failure it still
        /// returns the collection, which may be empty or partly filled, with a DBIL-0299 report. It
        /// returns null only when an exception is thrown, including one that escapes
        /// LoadAlarmRecordsIntoCollection.
        /// </summary>
        private Collection6 GetAlarmsCore(string strSiteID, DateTime dtmStart, DateTime dtmEnd, string strAlarmCategories, bool blnIncludeSeriousSeverity, bool blnIncludeWarningSeverity, bool blnIncludeInfoSeverity, bool blnIncludeLogOnlySeverity, bool blnUseDescendingOrder, AEAlarmSortEnum lngSortOrder)
        {
              Collection6 functionReturnValue = null;
              DbConnection dbconn = null;
              DbCommand cmd = null;
              Collection6 col = new Collection6();
            
            try
            {
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetAlarms2");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The option name indicates that an unset date (DateTime.MinValue) is sent as
                // NULL. The procedure then treats that end of the window as open.
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmEnd, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The category list goes through unchanged as one string. Any splitting or
                // matching is left to the procedure.
                cmd.AddNewParameter("@alarmCategories", DbType.String, -1, strAlarmCategories, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@includeSeriousSeverity", DbType.Boolean, blnIncludeSeriousSeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@includeWarningSeverity", DbType.Boolean, blnIncludeWarningSeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@includeInfoSeverity", DbType.Boolean, blnIncludeInfoSeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@includeLogOnlySeverity", DbType.Boolean, blnIncludeLogOnlySeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@useDescendingOrder", DbType.Boolean, blnUseDescendingOrder, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                // The sort enum is sent as its integer value. Renumbering AEAlarmSortEnum
                // therefore changes which sort the procedure applies.
                cmd.AddNewParameterInteger("@OrderBy", DbType.Int32, (int?)CInt(lngSortOrder), ParameterDirection.Input, ZeroValueReplacementOption.None);
                  
                if (! LoadAlarmRecordsIntoCollection(strSiteID, cmd, ref col))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0299: Cannot load Alarm records");
                }
                  
                functionReturnValue = col;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0300: Cannot load Alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = null;
            }
            finally
            {
            
                if(cmd  != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Copies one row into an Alarm by column position, so every procedure whose rows pass
        /// through here must return its columns in this order: GUID, site, category, severity,
        /// message, active date, inactive date, ack data, XValue, group, source. It is shared by
        /// list loading and RefreshAlarm.
        /// </summary>
        private void LoadAlarmObjectFromCurrentRecord(Alarm objAlarm, IDataReader dr)
        {
              objAlarm.RecordGUID = dr.GetGuidSafeAsString(0);
              // Only SiteID is trimmed, so padding from a fixed-width column does not leak into
              // the site ID later used to pick a connection.
              objAlarm.SiteID = dr.GetStringSafe(1)?.Trim();
              objAlarm.Category = dr.GetStringSafe(2);
              // A NULL severity becomes 0 before the cast, so the alarm gets whatever
              // AlarmSeverityEnum member has the value 0.
              objAlarm.Severity = (AlarmSeverityEnum)(dr.GetInt32Safe(3) ?? 0);
              objAlarm.AlarmMsg = dr.GetStringSafe(4);
              // NULL dates become default(DateTime). Elsewhere, DateTime.MinValue is what the
              // ReplaceMinDateWithNull option is set to send back as NULL.
              objAlarm.ActiveDate = dr.GetDateTimeSafe(5) ?? default(DateTime);
              objAlarm.InactiveDate = dr.GetDateTimeSafe(6) ?? default(DateTime);
              objAlarm.XAckData = dr.GetStringSafe(7);
              objAlarm.XValue = dr.GetStringSafe(8);
              objAlarm.AlarmGroup = dr.GetStringSafe(9);
              objAlarm.AlarmSource = dr.GetStringSafe(10);
        }
        
        /// <summary>
        /// Runs a prepared command and appends one AlarmClass per row to col, creating col if the
        /// caller passed null. Returns true once every row has been read, and false when the
        /// command could not be executed. It has no catch block, so exceptions go to the caller's
        /// handler after the finally block disposes the reader, the command and its own connection.
        /// </summary>
        private bool LoadAlarmRecordsIntoCollection(string strSiteID, DbCommand cmd, ref Collection6 col)
        {
              bool functionReturnValue = false;
              DbConnection dbconn = null;
              IDataReader dr = null;
              AlarmClass objAlarm = null;
            
            try
            {
                if (col == null)
                {
                    col = new Collection6();
                }
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                  
                // Per its name, this helper both runs the command and hands back the reader in dr.
                // The code string is the DBIL tag it reports on failure.
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0538"))
                {
                    while (dr.Read())
                    {
                        // A fresh object per row. Reusing one instance would put the same object
                        // under every key.
                        objAlarm = new AlarmClass();
                  
                        objAlarm.AckHandlingMethod = DefaultAckHandlingMethod;
                        LoadAlarmObjectFromCurrentRecord(objAlarm, dr);
                  
                        try
                        {
                            // An exception from Add, such as one raised for a key already present,
                            // is reported with the record's GUID. That row is then skipped and
                            // reading continues, so one bad row does not stop the load.
                            col.Add(objAlarm, objAlarm.RecordGUID, null, null);
                        }
                        catch (Exception exc)
                        {
                            
                            SetError(exc);
                            mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0129: Cannot load Alarm record (ID=" + objAlarm.RecordGUID + "); " + CStr(Err.Number) + ", " + Err.Description);
                            Err.Clear();
                        }
                    }
                    
                    dr.Close();
                    functionReturnValue = true;
                    return functionReturnValue;
                }
                  
                functionReturnValue = false;
                return functionReturnValue;
                    }
            finally
            {
            
                if(dr != null) dr.Dispose();

                // Disposes the caller's command, so the caller must not reuse cmd after this call
                // returns.
                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
        }
        
        /// <summary>
        /// Builds an alarm from the arguments and inserts it with the new GUID requested. Returns
        /// the alarm with RecordGUID filled in, or null if the insert returned no row, reported
        /// failure or threw.
        /// </summary>
        public Alarm CreateNewAlarmRecord(string SiteID, string Category, AlarmSeverityEnum Severity, string AlarmMsg, DateTime ActiveDate, DateTime InactiveDate, string XValue, string AlarmGroup, string AlarmSource)
        {
            Alarm functionReturnValue = default(Alarm);
            Alarm objReturn = null;
              Alarm objAlarm = new AlarmClass();
            
            try
            {
                objAlarm.AckHandlingMethod = DefaultAckHandlingMethod;
                  
                objAlarm.SiteID = SiteID;
                objAlarm.Category = Category;
                objAlarm.Severity = Severity;
                objAlarm.AlarmMsg = AlarmMsg;
                objAlarm.ActiveDate = ActiveDate;
                objAlarm.InactiveDate = InactiveDate;
                objAlarm.XValue = XValue;
                objAlarm.AlarmGroup = AlarmGroup;
                objAlarm.AlarmSource = AlarmSource;
                  
                // true asks InsertAlarm to read back the GUID the procedure generated. Without it
                // the returned object would have no RecordGUID to key or acknowledge by.
                if (!InsertAlarm(objAlarm, true))
                {
                    objAlarm = null;
                }
                functionReturnValue = objAlarm;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0130: Cannot create alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                  
                // objReturn is never assigned, so this returns null.
                functionReturnValue = objReturn;
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Same insert as CreateNewAlarmRecord, but the new GUID is not read back and nothing is
        /// returned. Callers cannot learn whether the insert succeeded.
        /// </summary>
        public void CreateNewAlarmRecord2(string SiteID, string Category, AlarmSeverityEnum Severity, string AlarmMsg, DateTime ActiveDate, DateTime InactiveDate, string XValue, string AlarmGroup, string AlarmSource)
        {
              Alarm objAlarm = new AlarmClass();
            
            try
            {
                objAlarm.AckHandlingMethod = DefaultAckHandlingMethod;
                  
                objAlarm.SiteID = SiteID;
                objAlarm.Category = Category;
                objAlarm.Severity = Severity;
                objAlarm.AlarmMsg = AlarmMsg;
                objAlarm.ActiveDate = ActiveDate;
                objAlarm.InactiveDate = InactiveDate;
                objAlarm.XValue = XValue;
                objAlarm.AlarmGroup = AlarmGroup;
                objAlarm.AlarmSource = AlarmSource;
                  
                if (!InsertAlarm(objAlarm, false))
                {
                    objAlarm = null;
                }
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0131: Cannot create alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                  
            }
        }
        
        /// <summary>
        /// Same as CreateNewAlarmRecord, except XValue comes last in the argument list and is
        /// copied only when non-empty.
        /// </summary>
        public Alarm CreateNewAlarmRecordWithXValue(string SiteID, string Category, AlarmSeverityEnum Severity, string AlarmMsg, DateTime ActiveDate, DateTime InactiveDate, string AlarmGroup, string AlarmSource, string XValueXml)
        {
            Alarm functionReturnValue = default(Alarm);
            Alarm objReturn = null;
              Alarm objAlarm = new AlarmClass();
            
            try
            {
                objAlarm.AckHandlingMethod = DefaultAckHandlingMethod;
                objAlarm.SiteID = SiteID;
                objAlarm.Category = Category;
                objAlarm.Severity = Severity;
                objAlarm.AlarmMsg = AlarmMsg;
                objAlarm.ActiveDate = ActiveDate;
                objAlarm.InactiveDate = InactiveDate;
                  
                // Len of a null or empty string is 0, so in both cases XValue keeps whatever value
                // AlarmClass starts with.
                if (Len(XValueXml) != 0)
                {
                    objAlarm.XValue = XValueXml;
                }
                  
                objAlarm.AlarmGroup = AlarmGroup;
                objAlarm.AlarmSource = AlarmSource;
                  
                if (!InsertAlarm(objAlarm, true))
                {
                    objAlarm = null;
                }
                functionReturnValue = objAlarm;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0132: Cannot create alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                  
                functionReturnValue = objReturn;
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Attribute defaults match the signature: category "STATUS", severity LogOnly, and empty
        /// group and source.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] {null, null, null, "STATUS", AlarmSeverityEnum.LogOnly, "", ""})]
        public void WriteStrToAlarmLog(string SiteID, DateTime ActiveDate, string AlarmMsg, string Category = "STATUS", AlarmSeverityEnum Severity = AlarmSeverityEnum.LogOnly, string AlarmGroup = "", string AlarmSource = "")
        {
              Alarm objAlarm = new AlarmClass();
            
            try
            {
                // A blank AlarmSource only produces an informative message, quoting the first 60
                // characters of the message text. The record is still inserted.
                if (Len(AlarmSource) == 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.msgInformative, "DBIL-0133: AlarmSource is blank; Msg=" + UtilityFunctions.ExtractFirstFewCharsFromStringAndAddEllipsis(AlarmMsg, 60));
                }
                  
                objAlarm.AckHandlingMethod = DefaultAckHandlingMethod;
                objAlarm.SiteID = SiteID;
                objAlarm.Category = Category;
                objAlarm.Severity = Severity;
                objAlarm.AlarmMsg = AlarmMsg;
                objAlarm.ActiveDate = ActiveDate;
                objAlarm.InactiveDate = ActiveDate;
                objAlarm.XValue = "";
                objAlarm.AlarmGroup = AlarmGroup;
                objAlarm.AlarmSource = AlarmSource;
                  
                InsertAlarm(objAlarm, false);
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0134: Cannot create alarm record; " + CStr(Err.Number) + ", " + Err.Description);
            }
        }
        
        /// <summary>
        /// Inserts record through csp_InsertAlarm on a read-write connection chosen by
        /// record.SiteID. With blnReturnNewGuid true, it reads the first column of the first
        /// returned row into record.RecordGUID and returns true only if such a row exists.
        /// Otherwise it returns the non-query execution result. Exceptions are reported as
        /// DBIL-0135 and give false.
        /// </summary>
        internal bool InsertAlarm(Alarm record, bool blnReturnNewGuid)
        {
              bool functionReturnValue = false;
              bool blnReturn = false;
              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
            
            try
            {
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(record.SiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_InsertAlarm");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, record.SiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // The sizes given here (20, 255, 128) are the limits the parameter helper
                // receives. Longer values are handled by that helper or by the server, not by this
                // method.
                cmd.AddNewParameter("@category", DbType.AnsiString, 20, record.Category, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameterInteger("@severity", DbType.Int32, (int?)CInt(record.Severity), ParameterDirection.Input, ZeroValueReplacementOption.None);
                cmd.AddNewParameter("@alarmMsg", DbType.String, -1, record.AlarmMsg, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@activeDate", DbType.DateTime, 0, record.ActiveDate, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                // InactiveDate goes through ConvertDynamicToNullableDateTime before
                // ReplaceMinDateWithNull is applied, so an unset inactive date can reach the
                // procedure as NULL.
                cmd.AddNewParameter("@inactiveDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(record.InactiveDate), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@xValue", DbType.String, -1, record.XValue, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@alarmGroup", DbType.AnsiString, 20, record.AlarmGroup, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@alarmSource", DbType.AnsiString, 255, record.AlarmSource, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // createdBy is always passed as Null. This method never fills in the creating
                // user.
                cmd.AddNewParameter("@createdBy", DbType.AnsiString, 128, VB6Helpers.Null, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                  
                if (blnReturnNewGuid)
                {
                    if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0539"))
                    {
                        if (dr.Read())
                        {
                            record.RecordGUID = dr.GetGuidSafeAsString(0);
                            blnReturn = true;
                        }
                        // The reader is closed and cleared here so the finally block does not
                        // dispose it a second time. On the non-GUID path dr stays null.
                        dr.Close();
                        
                        dr = null;
                    }
                    
                }
                else
                {
                    blnReturn = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, dbconn, "DBIL-0540", "Insert alarm record");
                }
                  
                functionReturnValue = blnReturn;
                return functionReturnValue;
            }
            catch (Exception exc)
            {

                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0135: Cannot insert alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = false;
            }
            finally 
            {

                if (dr != null) dr.Dispose();

                if (cmd  != null) cmd.Dispose();

                if (dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Acknowledges one alarm by GUID for strUser through csp_AckAlarm. An empty GUID returns
        /// false without touching the database. Errors are reported as DBIL-0136 and return false,
        /// so callers in a loop keep going.
        /// </summary>
        internal bool AckAlarm(string strSiteID, string strAlarmRecordGUID, string strUser, string strOptionalUserComment)
        {
              bool functionReturnValue = false;
              bool blnReturn = false;
              DbConnection dbconn = null;
              DbCommand cmd = null;
            
            try
            {
                if (Len(strAlarmRecordGUID) == 0)
                {
                    functionReturnValue = blnReturn;
                    return functionReturnValue;
                }
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_AckAlarm");
                // ConvertStringToGuid turns the text GUID into the value sent as the @recordID
                // parameter.
                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAlarmRecordGUID), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@ackBy", DbType.AnsiString, 128, strUser, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                // ackDate is always sent as Null, so the stored procedure decides the
                // acknowledgement time.
                cmd.AddNewParameter("@ackDate", DbType.DateTime, 0, VB6Helpers.Null, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                cmd.AddNewParameter("@optionalUserComment", DbType.AnsiString, 2000, strOptionalUserComment, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                  
                functionReturnValue = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, dbconn, "DBIL-0541", "Ack alarm record (GUID=" + strAlarmRecordGUID + ")");
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0136: Cannot ack alarm record (GUID=" + strAlarmRecordGUID + "); " + CStr(Err.Number) + ", " + Err.Description);
                  
                functionReturnValue = false;
            }
            finally
            {
            
                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Acknowledges each GUID in a comma-separated list by calling AckAlarm once per non-empty
        /// item. Items are not trimmed, and AckAlarm's result is ignored, so a failed GUID does not
        /// stop the others. For example, "g1,,g2" splits into three items, and two ack calls are
        /// made.
        /// </summary>
        public void AckAlarms(string strSiteID, string strUser, string strAlarmIDs, string strOptionalUserComment)
        {
            int index = 0;
              dynamic vstrAlarmIDs = null;
              string strTemp = "";
            
            try
            {
                vstrAlarmIDs = Split(strAlarmIDs, ",");
                  
                  //array
                if (vstrAlarmIDs != null && IsArray(vstrAlarmIDs))
                {
                    // LBound and UBound follow the bounds of the Split result. If that result has
                    // an upper bound below its lower bound, as VB6 Split gives for an empty input
                    // string, the loop body never runs.
                    for (index = LBound(vstrAlarmIDs); index <= UBound(vstrAlarmIDs); index++)
                    {
                        strTemp = CStr(vstrAlarmIDs[index]);
                        if (Len(strTemp) != 0)
                        {
                            AckAlarm(strSiteID, strTemp, strUser, strOptionalUserComment);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0137: Cannot ack alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                  
            }
        }
        
        /// <summary>
        /// Acknowledges each Alarm in col through its own Acknowledge method, passing this object
        /// as its database layer. A null collection is a no-op. An exception from one alarm stops
        /// the loop, so later alarms stay unacknowledged and earlier ones stay acknowledged.
        /// </summary>
        public void AckAlarms2(string strUser, Collection6 col, string strOptionalUserComment)
        {
            
            try
            {
                if (col == null) return;
                  
                foreach (Alarm objAlarm in col)
                {
                    objAlarm.Acknowledge(strUser, this, strOptionalUserComment);
                }
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0138: Cannot ack alarms; " + CStr(Err.Number) + ", " + Err.Description);
                  
            }
        }
        
        /// <summary>
        /// Runs csp_InactivateAllAlarms for one site, with an optional message sent as NULL when
        /// empty. Returns the execution result, or false after a DBIL-0139 report.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] {null, "" })]
        public bool InactivateAllActiveAlarms(string strSiteID, string strDasMsg = "")
        {
              bool functionReturnValue = false;
              DbConnection dbconn = null;
              DbCommand cmd = null;
            
            try
            {
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_InactivateAllAlarms");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                
                // dasMsg is passed with the same 255 size in both inactivation methods.
                cmd.AddNewParameter("@dasMsg", DbType.AnsiString, 255, strDasMsg, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                
                
                functionReturnValue = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, dbconn, "DBIL-0543", "Inactivate alarm records");
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0139: Cannot inactivate alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                  
                functionReturnValue = false;
            }
            finally
            {
            
                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Inactivates one alarm identified by record.RecordGUID, on the connection chosen by
        /// record.SiteID. The Alarm object itself is not updated. Call RefreshAlarm to see the
        /// stored result.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] {null, ""})]
        public bool InactivateAlarm(Alarm record, string strDasMsg = "")
        {
              bool functionReturnValue = false;
              DbConnection dbconn = null;
              DbCommand cmd = null;
            
            try
            {
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(record.SiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_InactivateAlarm");
                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(record.RecordGUID), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                // inactiveDate is always sent as Null, so the procedure sets the time.
                cmd.AddNewParameter("@inactiveDate", DbType.DateTime, 0, VB6Helpers.Null, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                
                  
                cmd.AddNewParameter("@dasMsg", DbType.AnsiString, 255, strDasMsg, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                  
                functionReturnValue = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, dbconn, "DBIL-0544", "Inactivate alarm record");
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0140: Cannot inactivate alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                  
                functionReturnValue = false;
            }
            finally
            {
            
                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Records, through csp_MarkAlarmAsEmailed, that an alarm was emailed to strRecipients. An
        /// empty GUID returns false with no database call.
        /// </summary>
        public bool MarkAsEmailed(string strSiteID, string strAlarmRecordGUID, string strRecipients)
        {
              bool functionReturnValue = false;
              bool blnReturn = false;
              string strEscapedRecipients = "";
              DbConnection dbconn = null;
              DbCommand cmd = null;
            
            try
            {
                if (Len(strAlarmRecordGUID) == 0)
                {
                    functionReturnValue = blnReturn;
                    return functionReturnValue;
                }
                  
                // The recipient list is passed through EscapeIllegalXMLChars before it is bound as
                // @toList. What is stored is the escaped text.
                strEscapedRecipients = UtilityFunctions.EscapeIllegalXMLChars(strRecipients);
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_MarkAlarmAsEmailed");
                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strAlarmRecordGUID), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                cmd.AddNewParameter("@ackDate", DbType.DateTime, 0, VB6Helpers.Null, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                cmd.AddNewParameter("@toList", DbType.String, -1, strEscapedRecipients, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                  
                functionReturnValue = UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, dbconn, "DBIL-0545", "Mark alarm as emailed (GUID=" + strAlarmRecordGUID + ")");
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0239: Cannot mark alarm as emailed (GUID=" + strAlarmRecordGUID + "); " + CStr(Err.Number) + ", " + Err.Description);
                  
                functionReturnValue = false;
            }
            finally
            {
            
                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Reloads record in place from csp_GetAlarm1Guid, overwriting every field
        /// LoadAlarmObjectFromCurrentRecord sets, RecordGUID included. AckHandlingMethod is left
        /// alone. If no row returns, the record is unchanged and DBIL-0141 is reported. If several
        /// rows return, the first is kept and DBIL-0142 is reported. Nothing is returned, so
        /// callers cannot tell these cases apart.
        /// </summary>
        internal void RefreshAlarm(Alarm record)
        {
              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
            
            try
            {
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(record.SiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetAlarm1Guid");
                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(record.RecordGUID), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0546"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0141: Cannot refresh alarm record (GUID=" + record.RecordGUID + ")");
                    }
                    else
                    {
                        LoadAlarmObjectFromCurrentRecord(record, dr);
                        
                        // This second Read only checks that the GUID matched one row. It does not
                        // change the loaded values.
                        if (dr.Read())
                        {
                            mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0142: multiple alarm records returned for GUID '" + record.RecordGUID + "'");
                        }
                    }
                    dr.Close();
                }
                    
                  
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0143: Cannot refresh alarm record; " + CStr(Err.Number) + ", " + Err.Description);
                  
            }
            finally
            {
            
                if(dr != null) dr.Dispose();

                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
        }

        /// <summary>
        /// Asks csp_GetUnackedAlarmCount whether any unacknowledged alarm exists in the window, for
        /// serious and/or warning severity, and reads the answer from the first column as a
        /// boolean. A NULL value, a missing row, a failed command or an exception all give false,
        /// so false does not prove there are none.
        /// </summary>
        [VB6AnnotationAttribute(ParamDefaultValues = new object[] {null, null, null, true, true })]
        public bool DoUnackedAlarmsExist(string strSiteID, DateTime dtmStart, DateTime dtmEnd, bool blnIncludeSeriousSeverity = true, bool blnIncludeWarningSeverity = true)
        {
              bool functionReturnValue = false;
              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
            
            try
            {
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetUnackedAlarmCount");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, dtmStart, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, dtmEnd, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@includeSeriousSeverity", DbType.Boolean, blnIncludeSeriousSeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@includeWarningSeverity", DbType.Boolean, blnIncludeWarningSeverity, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0547"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0144: Cannot determine if unacked alarms exist");
                    }
                    else
                    {
                        // Returning here skips dr.Close(). The finally block still disposes the
                        // reader.
                        functionReturnValue = dr.GetBooleanSafe(0) ?? false;
                        return functionReturnValue;
                    }
                  
                    dr.Close();
                }
                  
                functionReturnValue = false;
                return functionReturnValue;
            }
            catch (Exception exc)
            {

                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0145: Cannot determine if unacked alarms exist; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = false;
            }
            finally
            {

                if (dr != null) dr.Dispose();

                if (cmd  != null) cmd.Dispose();

                if (dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Per-instance cache filled by GetUserName. Site ID is not part of the key.
        /// </summary>
        private string mstrUsernameCached = "";
        
        //need this b/c now getting called by two different objects
        public string GetUserName(string strSiteID)
        {
            if (Len(mstrUsernameCached) == 0)
            {
                mstrUsernameCached = GetUserNameNonCached(strSiteID);
            }
            
            return mstrUsernameCached;
        }
        
        /// <summary>
        /// Runs csp_GetUserName with no parameters and returns the first column of the first row.
        /// It returns an empty string when no row comes back, when the command fails or when an
        /// exception occurs.
        /// </summary>
        public string GetUserNameNonCached(string strSiteID)
        {
              string functionReturnValue = "";

              string strReturn = "";

              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
            
            try
            {
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetUserName");
                  
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0548"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0240: Cannot determine username");
                    }
                    else
                    {
                        strReturn = dr.GetStringSafe(0);
                    }
                    
                    dr.Close();
                }
                  
                functionReturnValue = strReturn;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0241: Cannot determine username; " + CStr(Err.Number) + ", " + Err.Description);
                
                functionReturnValue = "";
            }
            finally
            {
            
                if(dr != null) dr.Dispose();

                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Deletes the site's alarms between the two dates with csp_DeleteAlarmsRange and returns
        /// the count the procedure reports in its first column. -1 means the command failed,
        /// returned no row or threw. A NULL count reads as 0.
        /// </summary>
        public int DeleteAlarmRecords(string strSiteID, DateTime dtmFirstDate, DateTime dtmLastDate)
        {
              int functionReturnValue = 0;
              int lngReturn = 0;
              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
            
            try
            {
                // Starting at -1 makes a failed execute, where the reader branch is skipped,
                // report -1 rather than 0.
                lngReturn = -1;
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_DeleteAlarmsRange");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID, ParameterDirection.Input, ZeroValueReplacementOption.ReplaceEmptyStringWithNull);
                cmd.AddNewParameter("@firstDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmFirstDate), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                cmd.AddNewParameter("@lastDate", DbType.DateTime, 0, UtilityFunctions.ConvertDynamicToNullableDateTime(dtmLastDate), ParameterDirection.Input, ZeroValueReplacementOption.ReplaceMinDateWithNull);
                  
                // CommandTimeout is in seconds. This command gets 120 because range deletes can
                // run longer than other calls.
                cmd.CommandTimeout = 120;
                  
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0549"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0276: Cannot determine number of records deleted");
                        lngReturn = -1;
                    }
                    else
                    {
                        lngReturn = dr.GetInt32Safe(0) ?? 0;
                    }
                    
                    dr.Close();
                }
                  
                functionReturnValue = lngReturn;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0277: Cannot delete alarm records; " + CStr(Err.Number) + ", " + Err.Description);
                functionReturnValue = -1;
            }
            finally
            {
            
                if(dr != null) dr.Dispose();

                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Returns a DBInfo filled from the first row of csp_GetDBInfo. On no row, a failed command
        /// or an exception after it is built, the empty DBInfo is still returned rather than null,
        /// so callers cannot use null to detect failure.
        /// </summary>
        public DBInfo GetDBInfo(string strSiteID)
        {
              DBInfo functionReturnValue = default(DBInfo);
              DbConnection dbconn = null;
              DbCommand cmd = null;
              IDataReader dr = null;
              DBInfo objReturn = null;
            
            try
            {
                objReturn = new DBInfo();
                  
                  //' (Note there must be an open connection while this 
                  //' function executes.)
                dbconn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                  
                cmd = UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, dbconn, "csp_GetDBInfo");
                  
                if (UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, dbconn, out dr, "DBIL-0550"))
                {
                    if (!dr.Read())
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0386: Cannot get database info");
                    }
                    else
                    {
                        // DBInfo maps the row's columns itself. This method only positions the
                        // reader on the first row.
                        objReturn.LoadObjectFromCurrentRecord(dr);
                    }
                    
                    dr.Close();
                }
                  
                functionReturnValue = objReturn;
                return functionReturnValue;
            }
            catch (Exception exc)
            {
                
                SetError(exc);
                mobjMain.RaiseMsg(MsgTypeEnum.Critical_ErrorMsg, "DBIL-0387: Cannot get database info; " + CStr(Err.Number) + ", " + Err.Description);
                
                functionReturnValue = objReturn;
            }
            finally
            {
            
                if(dr != null) dr.Dispose();

                if(cmd != null) cmd.Dispose();

                if(dbconn != null) dbconn.Dispose();
            }
              return functionReturnValue;
        }
        
        /// <summary>
        /// Leaves both fields null. Setup supplies Main and the connection wrapper.
        /// </summary>
        protected internal CedarDBAlarms()
        {
        }

        #region IDisposble Support       

        // IDisposable
        protected virtual void Dispose(bool disposing)
        {

            // Tears down on both paths, whatever the value of disposing. No finalizer is declared
            // here, so Teardown runs only through an explicit Dispose.
            Class_Terminate_VB6();

        }

        public void Dispose()
        {
            Dispose(true);
            // With no finalizer declared here, SuppressFinalize has no effect on this class.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    
}
