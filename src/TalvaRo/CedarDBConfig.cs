using CodeArchitects.VB6Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MsgTypeEnum = C7mMsgs.MsgTypeEnum;
using CompareMethod = Microsoft.VisualBasic.CompareMethod;
using static ZaltaDex.DBConstants;

namespace TalvaRo
{
    /// <summary>
    /// Each public method takes the site ID and resolves that site's connection string on every
    /// call, so one instance can serve several sites. The connection, command and reader a method
    /// obtains are disposed in its own finally block. Apart from the cached username and the lookup
    /// cache, no query result is kept between calls.
    /// </summary>
    [VB6ObjectAttribute("TalvaRo.CedarDBConfig")]
    public class CedarDBConfig : ICedarDB, ICedarDBConfig, IDisposable
    {
        // ---------- Private declarations ----------

        Main mobjMain;

        /// <summary>
        /// Alternate ICedarDBConfig supplied through SetConfigDBMSAccess. While it is non-null, the
        /// IOS readers, the parameter-definition and UI-view readers, the RptDef2 methods
        /// (ConfigTable only) and GetLookupRecords (class exactly C5LOOKUP on ConfigTable) return
        /// its result and skip their own SQL. The remaining methods do not test it.
        /// </summary>
        private ICedarDBConfig mobjConfigDBMSAccess;
        /// <summary>
        /// Every data method except the ICedarDB connection getters takes its connection from this
        /// wrapper. It is created in Setup and nulled in Teardown, so data calls outside that
        /// window fail on a null reference.
        /// </summary>
        private ConnectionWrapper mobjConnectionWrapper;
        /// <summary>
        /// Lookup-item cache that is handed this instance in Setup. SaveUserConfigLookupItems
        /// always clears the class's entries before writing, and SaveConfigRecord clears them when
        /// asked to check the cache and the class starts with C5LOOKUP.
        /// </summary>
        private ConfigLookupCache mobjLookupCache;
        /// <summary>
        /// Timing counter around the SQL part of GetLookupRecords. StartTiming is called after the
        /// delegation check, so delegated calls are not timed. StopTiming runs on both the success
        /// and the error path, so every start is matched by a stop.
        /// </summary>
        private StatisticBuilder mobjStatBuilder_GetLookupRecords;
        /// <summary>
        /// Timing counter for the batched stored-procedure save in SaveUserConfigLookupItemsCore.
        /// There, blnStartedTiming guards against stopping it twice or stopping it without a start.
        /// </summary>
        private StatisticBuilder mobjStatBuilder_SaveUserConfigLookupItems;
        /// <summary>
        /// Timing counter for each SaveConfigRecord call. It is started before the GUID lookup, so
        /// it covers that lookup as well as the insert or update.
        /// </summary>
        private StatisticBuilder mobjStatBuilder_SaveConfigRecord;

        /// <summary>
        /// Result of the AddRecordToCollection helpers. FoundDuplicate is returned for any
        /// exception thrown by the add, not only for a key clash. GetLookupRecords counts these
        /// results to build its duplicate summary.
        /// </summary>
        internal enum AddRecordToCollectionResultEnum : int
        {
            Success = 1,
            FoundDuplicate = 2,
        }

        /// <summary>
        /// Instances come from inside the assembly or from subclasses, and they are unusable until
        /// Setup has given them a Main object.
        /// </summary>
        protected internal CedarDBConfig()
        {
        }

        // ---------- Class Events ----------

        private void Class_Terminate_VB6()
        {
            // Cleanup here
            Teardown();
        }

        /// <summary>
        /// Runs Teardown through Dispose(true). A second call only repeats Teardown's null checks
        /// and has no further effect.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted; explicit disposal and any subclass call both end in
        /// Teardown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Class_Terminate_VB6();
        }

        // ---------- Interface ICedarDB Implementations ----------

        void ICedarDB.Setup(Main objMain)
        {
            // The ICedarDB members are explicit forwards to the internal methods below, so callers
            // get the same behaviour through the interface as through this class.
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

        /// <summary>
        /// Unlike the data methods, which take connections from mobjConnectionWrapper, these return
        /// a new connection from UtilityDbFunctions.GetNewConnection and pass its error text back
        /// through the out parameter. The flag false asks for read-only and true for read-write.
        /// </summary>
        DbConnection ICedarDB.GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadOnlyConnection(strSiteID, out strConnectionErrorMsg);
        }

        DbConnection ICedarDB.GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return GetNewReadWriteConnection(strSiteID, out strConnectionErrorMsg);
        }

        // ---------- Private support functions ----------

        #region Private support methods

        internal void Setup(Main objMain)
        {
            // Main is stored first because the lookup cache's Setup is handed both Main and this
            // instance. Every later call also reads mobjMain for connection strings and messages.
            mobjMain = objMain;
            mobjConnectionWrapper = new ConnectionWrapper();
            // The wrapper is set up with the value 60000 before any connection is requested from
            // it.
            mobjConnectionWrapper.Setup(60000);
            mobjLookupCache = new ConfigLookupCache();
            mobjLookupCache.Setup(objMain, this);
            mobjStatBuilder_GetLookupRecords = new StatisticBuilder();
            // Each counter gets its own DBIL code in its description, so its statistics can be
            // told apart from the other two.
            mobjStatBuilder_GetLookupRecords.Description = "DBIL-0327:ConfigDB:GetLookupRecords";
            mobjStatBuilder_SaveUserConfigLookupItems = new StatisticBuilder();
            mobjStatBuilder_SaveUserConfigLookupItems.Description = "DBIL-0338:ConfigDB:SaveUserConfigLookupItems";
            mobjStatBuilder_SaveConfigRecord = new StatisticBuilder();
            mobjStatBuilder_SaveConfigRecord.Description = "DBIL-0328:ConfigDB:SaveConfigRecord";
        }

        /// <summary>
        /// Can be called at any time after construction. Passing null switches the delegating
        /// methods back to their own SQL.
        /// </summary>
        internal void SetConfigDBMSAccess(ICedarDBConfig objConfigDBMSAccess)
        {
            mobjConfigDBMSAccess = objConfigDBMSAccess;
        }

        /// <summary>
        /// Tears down the cache before the wrapper and drops Main last. The alternate
        /// ICedarDBConfig, the timing counters and the cached username are left as they are. Each
        /// field is checked for null, so a call before Setup or a repeated call only clears
        /// mobjMain again.
        /// </summary>
        internal void Teardown()
        {
            if (mobjLookupCache != null)
            {
                mobjLookupCache.Teardown();
                mobjLookupCache = null;
            }
            if (mobjConnectionWrapper != null)
            {
                mobjConnectionWrapper.Teardown();
                mobjConnectionWrapper = null;
            }
            mobjMain = null;
        }

        /// <summary>
        /// Null before Setup and after Teardown.
        /// </summary>
        public Main Main
        {
            get
            {
                return mobjMain;
            }
        }

        public ConfigLookupCache LookupCache
        {
            get
            {
                return mobjLookupCache;
            }
        }

        /// <summary>
        /// No caching here; each call asks Main for the site's ConfigDB connection string afresh.
        /// </summary>
        public string GetConnectionString(string strSiteID)
        {
            return mobjMain.GetConnectionString_ConfigDB(strSiteID);
        }

        /// <summary>
        /// Uses the same connection string as the data methods, opened with the read-only flag
        /// (false).
        /// </summary>
        internal DbConnection GetNewReadOnlyConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), false, out strConnectionErrorMsg);
        }

        /// <summary>
        /// Uses the read-write flag (true). This class keeps no reference to the returned
        /// connection.
        /// </summary>
        internal DbConnection GetNewReadWriteConnection(string strSiteID, out string strConnectionErrorMsg)
        {
            return ZaltaDex.UtilityDbFunctions.GetNewConnection(mobjMain, GetConnectionString(strSiteID), true, out strConnectionErrorMsg);
        }

        /// <summary>
        /// Builds a plain SELECT of one class with no ID filter and no ORDER BY, so row order is
        /// whatever the database returns. Only XValue and RecordID are selected.
        /// </summary>
        private DbCommand GetSelectCommand(string strSiteID, string strConfigClass, ConfigTableEnum lngTable)
        {
            return GetSelectCommandForRecordId(strSiteID, strConfigClass, "", lngTable, false, "", "", false, false);
        }

        /// <summary>
        /// Builds the same single-class SELECT, ordered by the given XML node. The node is cast to
        /// int when blnRecordIDIsInteger is true and to varchar(200) otherwise.
        /// </summary>
        private DbCommand GetSelectCommandWithOrderBy(string strSiteID, string strConfigClass, ConfigTableEnum lngTable, bool blnRecordIDIsInteger, string strXValueRecordIdNodeName)
        {
            return GetSelectCommandForRecordId(strSiteID, strConfigClass, "", lngTable, blnRecordIDIsInteger, "", strXValueRecordIdNodeName, true, false);
        }

        /// <summary>
        /// Allows two classes in one query and, when the last flag is true, adds ConfigClass and
        /// ModDate as columns 2 and 3. An empty second class falls back to a single-class filter.
        /// </summary>
        private DbCommand GetSelectCommandWithOrderBy2(string strSiteID, string strConfigClass1, string strConfigClass2, ConfigTableEnum lngTable, bool blnRecordIDIsInteger, string strXValueRecordIdNodeName, bool blnIncludeRecordConfigClassAndModDateFields)
        {
            return GetSelectCommandForRecordId(strSiteID, strConfigClass1, strConfigClass2, lngTable, blnRecordIDIsInteger, "", strXValueRecordIdNodeName, true, blnIncludeRecordConfigClassAndModDateFields);
        }

        /// <summary>
        /// Appends "!" and the site's language ID when Main returns a non-empty one. For example,
        /// class "C5UIVIEW" with language "EN" becomes "C5UIVIEW!EN", and with no language it stays
        /// "C5UIVIEW".
        /// </summary>
        private string GetConfigClassWithOptionalLanguageID(string strSiteID, string strConfigClass)
        {
            string strLanguageID = "";
            // Without Main (before Setup or after Teardown) the class is returned unchanged.
            if (mobjMain != null)
            {
                strLanguageID = mobjMain.GetLanguageID(strSiteID);
                if (VB6Helpers.Len(strLanguageID) != 0)
                    return strConfigClass + '!' + strLanguageID;
            }
            return strConfigClass;
        }

        /// <summary>
        /// Reverses the suffix. Instr gives the 1-based position of the first "!", or 0 if there is
        /// none. For "C5RPTDEF2!EN" it returns 10, and Left keeps the first 9 characters,
        /// "C5RPTDEF2".
        /// </summary>
        private string GetConfigClassWithoutOptionalLanguageID(string strConfigClass)
        {
            Int32 lngPos = 0;
            lngPos = VB6Helpers.Instr(strConfigClass, "!", CompareMethod.Binary);
            // A class without "!" gets position 0 here and is returned as given.
            if (lngPos >= 1)
                strConfigClass = VB6Helpers.Left(strConfigClass, lngPos - 1);
            return strConfigClass;
        }

        /// <summary>
        /// Adds a record under prefix plus key and reports whether the add worked. The first record
        /// added for a key stays and later ones are dropped; an error message is raised only when
        /// blnRaiseMsgForDuplicateRecord is true.
        /// </summary>
        private AddRecordToCollectionResultEnum AddRecordToCollection(Collection6 col, dynamic record, string strKeyPrefix, string strKey, string strLocation, string strConfigClass, bool blnRaiseMsgForDuplicateRecord)
        {
            AddRecordToCollectionResultEnum result;
            string strMsg = "";

            try
            {
                // The key is the prefix followed by the ID text; for example, prefix "K" and
                // DeviceID 7 give "K7". Later lookups must build the same string to find the
                // record.
                col.Add(record, strKeyPrefix + strKey);
                result = AddRecordToCollectionResultEnum.Success;
            }
            catch (Exception ex)
            {
                // SetError copies the exception into Err so the message can include Err.Number and
                // Err.Description. Err.Clear below resets it so the caller's later Err reads start
                // clean.
                VB6Helpers.SetError(ex);
                if (blnRaiseMsgForDuplicateRecord)
                {
                    strMsg = strLocation + ": Cannot load " + strConfigClass + " record (ID=" + strKey + "); multiple records have the same ID; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description;
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, strMsg);
                }
                result = AddRecordToCollectionResultEnum.FoundDuplicate;
                VB6Helpers.Err.Clear();
            }
            return result;
        }

        /// <summary>
        /// Variant without a result. Whenever the add throws, the caller's fully built message,
        /// which names the record GUID, is raised and the record is left out.
        /// </summary>
        private void AddRecordToCollection2(Collection6 col, dynamic record, string strKeyPrefix, string strKey, string strErrMsg)
        {
            try
            {
                col.Add(record, strKeyPrefix + strKey);
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, strErrMsg);
                VB6Helpers.Err.Clear();
            }
        }

        /// <summary>
        /// Dictionary version used for parameter definitions. Dictionary.Add throws on a key that
        /// is already present, so, as above, the first record wins. The exception's own message
        /// replaces the Err number and description.
        /// </summary>
        private AddRecordToCollectionResultEnum AddRecordToCollectionOfT<T>(IDictionary<string, T> col, T record, string strKeyPrefix, string strKey, string strLocation, string strConfigClass, bool blnRaiseMsgForDuplicateRecord)
        {
            try
            {
                col.Add(strKeyPrefix + strKey, record);
                return AddRecordToCollectionResultEnum.Success;
            }
            catch (Exception ex)
            {
                if (blnRaiseMsgForDuplicateRecord)
                {
                    string strMsg = strLocation + ": Cannot load " + strConfigClass + " record (ID=" + strKey + "); multiple records have the same ID; " + ex.Message;
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, strMsg);
                }
                return AddRecordToCollectionResultEnum.FoundDuplicate;
            }
        }

        #endregion

        // ---------- Public functions ----------

        #region Public methods

        public Collection6 GetIOS2DeviceRecords(string strSiteID)
        {
            // Reads C5IODEVICE rows from ConfigData and returns them keyed "K" plus DeviceID. The
            // result is null only when an exception is caught; if the command cannot be executed,
            // the collection comes back empty.
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigIos2Device objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                // With an alternate ICedarDBConfig set, its result is returned as is and no SQL
                // runs.
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetIOS2DeviceRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5IODEVICE");
                // Only the connection-string lookup uses the trimmed site ID; the untrimmed value
                // goes into the @siteID parameter and onto each record.
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                // Ordering by DeviceID cast to int makes rows arrive in numeric order, e.g. 1, 2,
                // 10 rather than 1, 10, 2.
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "DeviceID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0606"))
                {
                    // Column 0 is XValue and column 1 is RecordID, the layout
                    // GetSelectCommandForRecordId produces.
                    while (drData.Read())
                    {
                        objRecord = new ConfigIos2Device();
                        // Rows whose XValue does not parse are skipped without a message here.
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // Keyed "K" plus DeviceID, the same form GetIOS6DeviceRecords uses,
                            // which lets GetIOSXChannelInfo_LoadIODevices find an IOS2 device by
                            // an IOS6 device's ID. A repeated DeviceID raises DBIL-0035 and the
                            // first row is kept.
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.DeviceID), "DBIL-0035", "C5IODEVICE", true);
                        }
                    }
                    // Closed before the finally block disposes it; the finally still disposes it
                    // if the loop throws.
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                // SetError fills Err so its number and description can go into the message.
                // Callers see null here, unlike the empty collection from a failed execute.
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0036: Cannot load C5IODEVICE records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                // Reader, command and connection are disposed in reverse order of creation. Each
                // is null-checked because an exception can come before any of them is assigned.
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Same read path as the IOS2 devices, for C5IOBLOCK rows.
        /// </summary>
        public Collection6 GetIOS2BlockRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigIos2Block objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetIOS2BlockRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5IOBLOCK");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                // Ordered numerically by BlockID; GetIOSXChannelInfo walks the result in this
                // order.
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "BlockID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0607"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigIos2Block();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // Keyed "K" plus BlockID; a repeated BlockID raises DBIL-0037 and only
                            // the first row is kept.
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.BlockID), "DBIL-0037", "C5IOBLOCK", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0038: Cannot load C5IOBLOCK records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5IOCHANNEL records with the same read path, but keys them with prefix "C" rather
        /// than "K".
        /// </summary>
        public Collection6 GetIOS2ChannelRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigIos2Channel objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetIOS2ChannelRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5IOCHANNEL");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                // Ordered numerically by ChannelID.
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "ChannelID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0608"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigIos2Channel();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // The "C" plus ChannelID key is the same form GetIOSXChannelInfo gives
                            // its merged channel entries.
                            AddRecordToCollection(objNewCol, objRecord, "C", VB6Helpers.CStr(objRecord.ChannelID), "DBIL-0039", "C5IOCHANNEL", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0040: Cannot load C5IOCHANNEL records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C6IODEVICE records, ordered and keyed by DeviceID exactly like the IOS2 devices,
        /// so IDs can be compared across the two sets.
        /// </summary>
        public Collection6 GetIOS6DeviceRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigIos6Device objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetIOS6DeviceRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C6IODEVICE");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "DeviceID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0609"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigIos6Device();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;

                            // A repeated DeviceID raises DBIL-0447. The first row's device is the
                            // one used when overriding IOS2 devices.
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.DeviceID), "DBIL-0447", "C6IODEVICE", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0448: Cannot load C6IODEVICE records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C6IOCHANNEL records ordered by ChannelID and keyed "C" plus ChannelID.
        /// </summary>
        public Collection6 GetIOS6ChannelRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigIos6Channel objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetIOS6ChannelRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C6IOCHANNEL");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "ChannelID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0610"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigIos6Channel();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;

                            // A repeated ChannelID raises DBIL-0453 and drops the later row before
                            // GetIOSXChannelInfo sees it.
                            AddRecordToCollection(objNewCol, objRecord, "C", VB6Helpers.CStr(objRecord.ChannelID), "DBIL-0453", "C6IOCHANNEL", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0454: Cannot load C6IOCHANNEL records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        public Collection6 GetIOSXChannelInfo(string strSiteID)
        {
            // Builds one channel list for the site from three sources in priority order: IOS6
            // channels, then channel IDs implied by IOS2 blocks, then IOS2 channels. Entries are
            // keyed "C" plus ChannelID, so when two sources define the same ID the earlier one
            // stays and the later one raises the message of the loop it came from. IOS2 blocks and
            // channels are taken only if their device is still in the IOS2 device set after IOS6
            // devices have removed those with the same ID.
            Collection6 colIO2DeviceRecords = null;
            Collection6 colIO6DeviceRecords = null;
            Collection6 colNewChannelRecords = new Collection6();
            ConfigIos6Channel objIO6Channel = null;
            // Holds the last device ID looked up. The device lookup is repeated only when a row's
            // DeviceID differs from it, and the value carries over from the block loop into the
            // channel loop.
            Int32 lngIODeviceIDOld = 0;
            ConfigIos2Device objIO2Device = null;
            ConfigIos2Block objIO2Block = null;
            ConfigIos2Channel objIO2Channel = null;
            bool blnAllIOS2DevicesOverriddenByIOS6 = false;
            ConfigIosXChannelInfo objNewChannel = null;

            try
            {
                colNewChannelRecords = new Collection6();
                // Fills both device collections by ref. On return, IOS2 devices that share an ID
                // with an IOS6 device have already been removed.
                GetIOSXChannelInfo_LoadIODevices(strSiteID, ref colIO2DeviceRecords, ref colIO6DeviceRecords, ref blnAllIOS2DevicesOverriddenByIOS6);
                // IOS6 channels are loaded only when at least one IOS6 device exists; otherwise
                // GetIOS6ChannelRecords is never called.
                if (colIO6DeviceRecords.Count != 0)
                {
                    //'Load IOS6-Channel Defs
                    foreach (ConfigIos6Channel objIO6Channel2 in GetIOS6ChannelRecords(strSiteID))
                    {
                        // Each IOS6 channel becomes a ConfigIosXChannelInfo. As the first source,
                        // these entries win any later ID clash.
                        objNewChannel = new ConfigIosXChannelInfo();
                        objNewChannel.SetupFromIOS6Channel(objIO6Channel2);
                        AddRecordToCollection2(colNewChannelRecords, objNewChannel, "C", VB6Helpers.CStr(objNewChannel.ChannelID), "DBIL-0455: Cannot load channel info; multiple channels are defined for ID '" + VB6Helpers.CStr(objNewChannel.ChannelID) + "'; Record {" + objIO6Channel2.RecordGUID + "}");
                    }
                    objIO6Channel = null;
                }
                //'Load IOS2-Block Defs
                if (colIO2DeviceRecords.Count != 0)
                {
                    // Rows arrive ordered by BlockID, not by DeviceID. Consecutive rows with the
                    // same device reuse the last lookup, and a change of device triggers a new
                    // one.
                    foreach (ConfigIos2Block objIO2Block2 in GetIOS2BlockRecords(strSiteID))
                    {
                        //'Get reference to IO2Device that corresponds to the config record to make sure that the device has not been overridden by an IO6-device definition
                        if (objIO2Block2.DeviceID != lngIODeviceIDOld)
                        {
                            lngIODeviceIDOld = objIO2Block2.DeviceID;
                            try
                            {
                                objIO2Device = null;
                                // The collection indexer throws for a missing key; the catch below
                                // swallows it and objIO2Device stays null, so that block is
                                // skipped. Since lngIODeviceIDOld starts at 0 and objIO2Device at
                                // null, a first row with DeviceID 0 is never looked up and is
                                // skipped too.
                                objIO2Device = (ConfigIos2Device)colIO2DeviceRecords["K" + VB6Helpers.CStr(lngIODeviceIDOld)];
                            }
                            catch (Exception ex)
                            {
                                // Only records the error in Err; nothing is raised, and the row is
                                // simply left out.
                                VB6Helpers.SetError(ex);
                            }
                        }
                        //'Only load record if
                        //'- Reference to IOS2-Device
                        //'- Channel ID is defined
                        if (objIO2Device != null)
                        {
                            // A block whose ImplicitChannelID is 0 adds no entry.
                            if (objIO2Block2.ImplicitChannelID != 0)
                            {
                                objNewChannel = new ConfigIosXChannelInfo();
                                objNewChannel.SetupFromIOS2Block(objIO2Block2);
                                AddRecordToCollection2(colNewChannelRecords, objNewChannel, "C", VB6Helpers.CStr(objNewChannel.ChannelID), "DBIL-0456: Cannot load channel info; multiple channels are defined for ID '" + VB6Helpers.CStr(objNewChannel.ChannelID) + "'; Record {" + objIO2Block2.RecordGUID + "}");
                            }
                        }
                    }
                    objIO2Block = null;
                    //'Load IOS2-Channel Defs
                    foreach (ConfigIos2Channel objIO2Channel2 in GetIOS2ChannelRecords(strSiteID))
                    {
                        //'Get reference to IO2Device that corresponds to the config record to make sure that the device has not been overridden by an IO6-device definition
                        if (objIO2Channel2.DeviceID != lngIODeviceIDOld)
                        {
                            // The first channel row is compared against the last block's device
                            // ID. If it belongs to the same device, the device reference from the
                            // block loop is reused without a new lookup.
                            lngIODeviceIDOld = objIO2Channel2.DeviceID;
                            try
                            {
                                objIO2Device = null;
                                objIO2Device = (ConfigIos2Device)colIO2DeviceRecords["K" + VB6Helpers.CStr(lngIODeviceIDOld)];
                            }
                            catch (Exception ex)
                            {
                                VB6Helpers.SetError(ex);
                            }
                        }
                        //'Only load record if
                        //'- Reference to IOS2-Device
                        if (objIO2Device != null)
                        {
                            // This entry comes after the IOS6 channels and the IOS2 block
                            // channels, so it loses any clash with their channel IDs.
                            objNewChannel = new ConfigIosXChannelInfo();
                            objNewChannel.SetupFromIOS2Channel(objIO2Channel2);
                            AddRecordToCollection2(colNewChannelRecords, objNewChannel, "C", VB6Helpers.CStr(objNewChannel.ChannelID), "DBIL-0457: Cannot load channel info; multiple channels are defined for ID '" + VB6Helpers.CStr(objNewChannel.ChannelID) + "'; Record {" + objIO2Channel2.RecordGUID + "}");
                        }
                    }
                    objIO2Channel = null;
                }
                // Returned even if some entries were dropped as duplicates; those have already
                // been reported.
                return colNewChannelRecords;
            }
            catch (Exception ex)
            {
                // Any unexpected error ends here and the method returns null. This includes a null
                // IOS2 device collection left by a failed device load.
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0458: Cannot load I/O channel records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }

            return null;
        }

        /// <summary>
        /// Loads the IOS2 and IOS6 device sets into the ref parameters and removes from the IOS2
        /// set every device whose ID is also an IOS6 device ID. blnAllIOS2DevicesOverriddenByIOS6
        /// ends true only when there were IOS2 devices and none survive. Errors are reported as
        /// DBIL-0463 and leave the parameters as far as the load got.
        /// </summary>
        private void GetIOSXChannelInfo_LoadIODevices(string strSiteID, ref Collection6 colIO2DeviceRecords, ref Collection6 colIO6DeviceRecords, ref bool blnAllIOS2DevicesOverriddenByIOS6)
        {
            ConfigIos2Device objIO2Device = null;
            int lngTotalIO2Devices = 0;

            try
            {
                colIO2DeviceRecords = new Collection6();
                colIO6DeviceRecords = new Collection6();
                blnAllIOS2DevicesOverriddenByIOS6 = false;
                // Load IOS2-Device Defs
                colIO2DeviceRecords = GetIOS2DeviceRecords(strSiteID);
                // GetIOS2DeviceRecords returns null after its own error; .Count then throws and
                // the catch below reports it.
                if (colIO2DeviceRecords.Count == 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0459: no IOS2 devices are defined in the configuration");
                }
                // Counted before any removal, so the test below can tell "none defined" from "all
                // overridden".
                lngTotalIO2Devices = colIO2DeviceRecords.Count;
                // Load IOS6-Device Defs
                colIO6DeviceRecords = GetIOS6DeviceRecords(strSiteID);
                if (colIO6DeviceRecords.Count == 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0460: no IOS6 devices are defined in the configuration");
                }
                // Remove any IOS2-Devices that has been overridden by an IOS6-DeviceDef
                foreach (ConfigIos6Device configIos6DeviceConfigRecordsEach in colIO6DeviceRecords)
                {
                    objIO2Device = null;
                    try
                    {
                        // Looks up the IOS2 device under the same key string the IOS6 device would
                        // have; for example, IOS6 DeviceID 3 looks for "K3".
                        objIO2Device = (ConfigIos2Device)colIO2DeviceRecords["K" + VB6Helpers.CStr(configIos6DeviceConfigRecordsEach.DeviceID)];
                    }
                    catch (Exception ex)
                    {
                        VB6Helpers.SetError(ex);
                    }
                    // Clears the missing-key error left by the catch so it does not show in later
                    // Err reads.
                    VB6Helpers.Err.Clear();
                    if (objIO2Device != null)
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0461: IOS2 device '" + VB6Helpers.CStr(objIO2Device.DeviceID) + "' will be ignored because it is also defined as an IOS6 device");
                        // Removal uses the same key, so later lookups in GetIOSXChannelInfo miss
                        // this device and skip its blocks and channels.
                        colIO2DeviceRecords.Remove("K" + VB6Helpers.CStr(configIos6DeviceConfigRecordsEach.DeviceID));
                    }
                }
                // For example, 4 IOS2 devices that all share IDs with IOS6 devices leave Count 0
                // with a total of 4, so the flag is set. With 0 IOS2 devices defined, the flag
                // stays false.
                if ((colIO2DeviceRecords.Count == 0) && (lngTotalIO2Devices != 0))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.Diag1Msg, "DBIL-0462: all IOS2 devices have been ignored because they are also defined as IOS6 devices");
                    blnAllIOS2DevicesOverriddenByIOS6 = true;
                }
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0463: " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
        }

        /// <summary>
        /// Passes -1, which the type filter in GetParameterDefRecords2 treats as every type.
        /// </summary>
        public IDictionary<string, ConfigParamDef> GetParameterDefRecords(string strSiteID)
        {
            return GetParameterDefRecords2(strSiteID, -1);
        }

        /// <summary>
        /// Reads C5PARAMETERDEF rows ordered numerically by PID into a dictionary keyed "K" plus
        /// PID. It keeps only records of the requested type, unless the type is negative. Unknown
        /// XML nodes met while parsing are collected over all rows and reported once per node name
        /// after the reader is closed.
        /// </summary>
        public IDictionary<string, ConfigParamDef> GetParameterDefRecords2(string strSiteID, Int32 lngParameterType)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigParamDef objRecord = null;
            IDictionary<string, ConfigParamDef> objNewCol = new Dictionary<string, ConfigParamDef>();
            // Filled by SetupInstanceUsingXValue. Dictionary keys are unique, so a node name
            // repeated in many rows produces one message rather than one per row.
            VB6Dictionary dictMissingXmlNodes = new VB6Dictionary();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;
            object[] arrKeys = null;
            string strMissingXmlNodeName = "";
            string strParentNodeName = "";
            Int32 intCount = 0;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetParameterDefRecords2(strSiteID, lngParameterType);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5PARAMETERDEF");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "PID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0611"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigParamDef();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0), dictMissingXmlNodes))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // For example, lngParameterType 2 keeps only ParamType 2 records, and
                            // -1 keeps all. The filter runs after parsing, so rows of other types
                            // still feed dictMissingXmlNodes.
                            if (lngParameterType < 0 || objRecord.ParamType == lngParameterType)
                                AddRecordToCollectionOfT(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.PID), "DBIL-0041", "C5PARAMETERDEF", true);
                        }
                    }
                    drData.Close();

                    // Dump missing XML nodes
                    if (dictMissingXmlNodes.Count != 0)
                    {
                        // Keys() is cast to object[]; the IsArray and bounds checks guard the
                        // loop, which walks it from LBound to UBound.
                        arrKeys = (object[])dictMissingXmlNodes.Keys();
                        if (arrKeys != null && VB6Helpers.IsArray(arrKeys))
                        {
                            for (intCount = VB6Helpers.LBound(arrKeys); intCount <= VB6Helpers.UBound(arrKeys); intCount++)
                            {
                                strMissingXmlNodeName = VB6Helpers.CStr(arrKeys[intCount]);
                                // The dictionary value is printed as the count in the DBIL-0501
                                // message.
                                strParentNodeName = VB6Helpers.CStr(dictMissingXmlNodes[strMissingXmlNodeName]);
                                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0501: unknown node '" + strMissingXmlNodeName + "' was found " + strParentNodeName + " times while parsing C5PARAMETERDEF XML");
                            }
                        }
                    }

                }

                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0042: Cannot load C5PARAMETERDEF records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5UIVIEW records with the language suffix, ordered as integer ViewID and keyed "K"
        /// plus ViewID. It returns null on an exception and an empty collection on a failed
        /// execute, like the IOS readers.
        /// </summary>
        public Collection6 GetUIViewRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigUIView objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (mobjConfigDBMSAccess != null)
                {
                    return mobjConfigDBMSAccess.GetUIViewRecords(strSiteID);
                }

                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5UIVIEW");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "ViewID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0612"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigUIView();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.ViewID), "DBIL-0043", "C5UIVIEW", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0044: Cannot load C5UIVIEW records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// The alternate source is used only for ConfigTable. UserConfigTable reports always come
        /// from SQL here and read class C5RPTDEF2 alone.
        /// </summary>
        public Collection6 GetRptDef2Records(string strSiteID, ConfigTableEnum lngTable)
        {
            if (mobjConfigDBMSAccess != null && lngTable == ConfigTableEnum.ConfigTable)
                return mobjConfigDBMSAccess.GetRptDef2Records(strSiteID, lngTable);
            return GetRptDef2RecordsCore(strSiteID, lngTable, "C5RPTDEF2", "");
        }

        /// <summary>
        /// Same as above, but the query also takes C5RPTDEF2CACHED rows, so one collection holds
        /// both kinds. Each record's RecordConfigClass tells them apart.
        /// </summary>
        public Collection6 GetRptDef2RecordsWithCacheRecords(string strSiteID, ConfigTableEnum lngTable)
        {
            if (mobjConfigDBMSAccess != null && lngTable == ConfigTableEnum.ConfigTable)
                return mobjConfigDBMSAccess.GetRptDef2RecordsWithCacheRecords(strSiteID, lngTable);
            return GetRptDef2RecordsCore(strSiteID, lngTable, "C5RPTDEF2", "C5RPTDEF2CACHED");
        }

        /// <summary>
        /// Shared reader for both RptDef2 methods. For UserConfigTable the class names are used as
        /// given; for ConfigTable each gets the site's language suffix. Rows come back ordered by
        /// ReportID, with ConfigClass and ModDate as columns 2 and 3. They are keyed "K" plus
        /// ReportID across both classes, so a report ID present in both keeps only the first row
        /// read.
        /// </summary>
        private Collection6 GetRptDef2RecordsCore(string strSiteID, ConfigTableEnum lngTable, string strConfigClass1, string strConfigClass2)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigRptDef2 objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            string strSecondConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                if (lngTable == ConfigTableEnum.UserConfigTable)
                {
                    strConfigClass = strConfigClass1;
                    strSecondConfigClass = strConfigClass2;
                }
                else
                {
                    strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, strConfigClass1);
                    strSecondConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, strConfigClass2);
                }

                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                // Requests the extra columns so each record can carry its own class and
                // modification date.
                objSelectCommand = GetSelectCommandWithOrderBy2(strSiteID, strConfigClass, strSecondConfigClass, lngTable, true, "ReportID", true);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0613"))
                {
                    DateTime? dtModDate;
                    while (drData.Read())
                    {
                        objRecord = new ConfigRptDef2();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            // The suffix is stripped so RecordConfigClass holds the bare class.
                            // SaveRptDef2Record compares that value with "C5RPTDEF2" and
                            // "C5RPTDEF2CACHED" before adding the suffix back.
                            objRecord.RecordConfigClass = GetConfigClassWithoutOptionalLanguageID(drData.GetStringSafe(2));
                            dtModDate = drData.GetDateTimeSafe(3);
                            // A NULL ModDate becomes default(DateTime), i.e. DateTime.MinValue.
                            objRecord.RecordModDate = dtModDate.GetValueOrDefault();
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.ReportID), "DBIL-0045", "C5RPTDEF2", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0046: Cannot load C5RPTDEF2 records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Without the alternate source, or for UserConfigTable, the answer is always 0 and no SQL
        /// is run.
        /// </summary>
        public int GetRptDef2HighestUsedItemDefId(string strSiteID, ConfigTableEnum lngTable)
        {
            if (mobjConfigDBMSAccess != null && lngTable == ConfigTableEnum.ConfigTable)
                return mobjConfigDBMSAccess.GetRptDef2HighestUsedItemDefId(strSiteID, lngTable);
            return 0;
        }

        /// <summary>
        /// Saves a report definition keyed by its integer ReportID. For ConfigTable it uses the
        /// alternate source when one is set.
        /// </summary>
        public bool  SaveRptDef2Record(ConfigRptDef2 record, ConfigTableEnum lngTable)
        {
            bool blnSaved = false;
            string strRecordGUID = "";
            string strConfigClass = "";

            try
            {
                if (mobjConfigDBMSAccess != null && lngTable == ConfigTableEnum.ConfigTable)
                    return mobjConfigDBMSAccess.SaveRptDef2Record(record, lngTable);

                strRecordGUID = record.RecordGUID;
                strConfigClass = record.RecordConfigClass;
                // Records without a class are saved as "C5RPTDEF2".
                if (VB6Helpers.Len(strConfigClass) == 0)
                    strConfigClass = "C5RPTDEF2";
                // Only the two report classes get the language suffix, and only for ConfigTable;
                // any other class is saved as given. For example, "C5RPTDEF2CACHED" with language
                // "EN" becomes "C5RPTDEF2CACHED!EN".
                if (strConfigClass == "C5RPTDEF2" || strConfigClass == "C5RPTDEF2CACHED")
                {
                    if (lngTable == ConfigTableEnum.ConfigTable)
                        strConfigClass = GetConfigClassWithOptionalLanguageID(record.SiteID, strConfigClass);
                }
                // The integer ReportID lets SaveConfigRecord find an existing row's GUID by the
                // ReportID node when the record has none. Overwrite and propagation are on, and
                // the lookup cache is not touched.
                blnSaved = SaveConfigRecord(
                    record.SiteID,
                    lngTable,
                    strConfigClass,
                    ref strRecordGUID,
                    true,
                    VB6Helpers.CStr(record.ReportID),
                    "ReportID",
                    record.GetXml(),
                    true,
                    false,
                    true
                );
                // The GUID from SaveConfigRecord is copied back whatever the result, so a GUID
                // found or returned during the save stays on the record.
                record.RecordGUID = strRecordGUID;
                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0047: Cannot save C5RPTDEF2 record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return blnSaved;
            }
        }

        /// <summary>
        /// Reads reasons and actions through a stored procedure rather than the SELECT builder, so
        /// rows arrive in the layout LoadConfigObjectFromCurrentRecord expects.
        /// </summary>
        public Collection6 GetReasonAndActionRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            DbCommand objCommand = null;
            Collection6 objNewCol = new Collection6();
            try
            {
                // An empty site ID is rejected with DBIL-0228 before any connection is made, and
                // the method returns null.
                if (VB6Helpers.Len(strSiteID) == 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0228: Unable to get connection data without a SiteID");
                    return null;
                }
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                objCommand = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, objConnection, "csp_GetReasonsAndActions");
                objCommand.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                // If the procedure could not be run, DBIL-0229 is raised but the collection, then
                // empty, is still returned; an exception yields null instead.
                if (!LoadReasonActionRecordsIntoCollection(strSiteID, objConnection, objCommand, ref objNewCol))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0229: Cannot load Reason/Action records");
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0230: Cannot load Reason/Action records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (objCommand != null) objCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads every row of the command into col without keys, so repeated records are all kept.
        /// Returns false only when no reader was produced. Exceptions thrown while reading are not
        /// caught here and reach the caller's catch.
        /// </summary>
        private bool LoadReasonActionRecordsIntoCollection(string strSiteID, DbConnection cn, DbCommand cmd, ref Collection6 col)
        {
            IDataReader drData = null;
            ConfigReasonAndAction objRecord = null;

            // col is passed by ref so a null one can be replaced by a new collection that the
            // caller then sees.
            if (col == null) col = new Collection6();
            try
            {
                 if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, cn, out drData, "DBIL-0614"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigReasonAndAction();
                        // This layout has RecordID in column 0 and XValue in column 3, unlike the
                        // SELECT-based readers, where XValue is column 0.
                        LoadConfigObjectFromCurrentRecord(objRecord, drData);
                        try
                        {
                            // An add that throws is reported for that row only, and the loop
                            // carries on with the next record.
                            col.Add(objRecord);
                        }
                        catch (Exception ex)
                        {
                            VB6Helpers.SetError(ex);
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0231: Cannot load Reason/Action record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                            VB6Helpers.Err.Clear();
                        }
                    }
                    drData.Close();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (drData != null) drData.Dispose();
            }
         }

        /// <summary>
        /// Same structure as GetReasonAndActionRecords, but it calls csp_GetEventCustomTexts and
        /// uses codes DBIL-0516 to DBIL-0519.
        /// </summary>
        public Collection6 GetEventCustomTextRecords(string strSiteID)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            Collection6 col = new Collection6();

            try
            {
                if (VB6Helpers.Len(strSiteID) == 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0516: Unable to get connection data without a SiteID");
                    return null;
                }
                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);
                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_GetEventCustomTexts");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                // A false result raises DBIL-0517 but still returns the collection, which may be
                // empty or partly filled.
                if (!LoadCustomTextRecordsIntoCollection(strSiteID, conn, cmd, ref col))
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0517: Cannot load EventDBDataIO custom text records");
                }
                return col;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0518: Cannot load EventDBDataIO custom text records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Same as LoadReasonActionRecordsIntoCollection, but for ConfigEventCustomText. A throwing
        /// add is reported and that row is skipped.
        /// </summary>
        private bool LoadCustomTextRecordsIntoCollection(string strSiteID, DbConnection conn, DbCommand cmd, ref Collection6 col)
        {
            IDataReader drData = null;
            ConfigEventCustomText objRecord = null;

            if (col == null) col = new Collection6();
            try
            {
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out drData, "DBIL-0615"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigEventCustomText();
                        LoadConfigObjectFromCurrentRecord(objRecord, drData);
                        try
                        {
                            col.Add(objRecord);
                        }
                        catch (Exception ex)
                        {
                            VB6Helpers.SetError(ex);
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0519: Cannot load EventDBDataIO custom text record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                        }
                    }
                    drData.Close();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                if (drData != null) drData.Dispose();
            }
   
        }

        /// <summary>
        /// Fills the common IConfigRecord fields from a procedure row: GUID from column 0, trimmed
        /// site ID from column 1, class from column 2 and raw XML from column 3. The XML is not
        /// parsed here.
        /// </summary>
        private void LoadConfigObjectFromCurrentRecord(IConfigRecord iconfig, IDataReader dr)
        {
            iconfig.RecordGUID = dr.GetGuidSafeAsString(0);
            iconfig.SiteID = VB6Helpers.Trim(dr.GetStringSafe(1));
            iconfig.ConfigClass = dr.GetStringSafe(2);
            iconfig.XValue = dr.GetStringSafe(3);
        }

        /// <summary>
        /// Deletes one UserConfigData row by its GUID through csp_DeleteUserConfigEntry. Returns
        /// false for a null record, a failed execute or an exception.
        /// </summary>
        public bool DeleteUserConfigEntry(IConfigRecord iconfig)
        {
            DbConnection conn = null;
            DbCommand cmd = null;

            bool retVal = false;

            try
            {
                if (iconfig == null)
                    return retVal;

                // The trimmed site ID selects the connection string, and the connection is
                // read-write because this call changes data.
                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(VB6Helpers.Trim(iconfig.SiteID)), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_DeleteUserConfigEntry");

                // The record's GUID string is converted for the Guid parameter. No lookup by ID is
                // made here, so the record must already carry its GUID.
                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(iconfig.RecordGUID));

                // Returns the helper's success flag directly as the method's result.
                retVal = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, conn, "DBIL-0616", "Delete configuration record");
                return retVal;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0232: Cannot delete configuration record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Saves any IConfigRecord into UserConfigData using the record's own class and XValue.
        /// </summary>
        public bool SaveUserConfigEntry(IConfigRecord objConfigRecord)
        {
            bool blnSaved = false;
            string strRecordGUID;

            try
            {
                if (objConfigRecord == null)
                    return blnSaved;

                strRecordGUID = objConfigRecord.RecordGUID;

                // No record-ID node is given, so a record without a GUID is not matched to an
                // existing row by ID. Overwrite, the lookup-cache check and propagation are all
                // on.
                blnSaved = SaveConfigRecord(
                    objConfigRecord.SiteID,
                    ConfigTableEnum.UserConfigTable,
                    objConfigRecord.ConfigClass,
                    ref strRecordGUID,
                    false,
                    "",
                    "",
                    objConfigRecord.XValue,
                    true,
                    true,
                    true
                );

                // The GUID returned by the save is written back, so later saves of this object
                // pass it instead of an empty value.
                objConfigRecord.RecordGUID = strRecordGUID;

                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0236: Cannot save config record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return blnSaved;
            }
        }

        /// <summary>
        /// Deletes a report definition. ConfigTable deletes go to the alternate source when one is
        /// set.
        /// </summary>
        public bool DeleteRptDef2Record(ConfigRptDef2 @record, ConfigTableEnum lngTable)
        {
            bool blnRetVal = false;
            string strRecordGUID = "";

            try
            {
                if (mobjConfigDBMSAccess != null && lngTable == ConfigTableEnum.ConfigTable)
                    return mobjConfigDBMSAccess.DeleteRptDef2Record(@record, lngTable);

                strRecordGUID = @record.RecordGUID;
                // Passing the integer ReportID and its node name lets DeleteConfigRecord find the
                // GUID when the record has none.
                blnRetVal = DeleteConfigRecord(
                    @record.SiteID,
                    lngTable,
                    @record.RecordConfigClass,
                    strRecordGUID,
                    true,
                    VB6Helpers.CStr(@record.ReportID),
                    "ReportID"
                );

                return blnRetVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0048: Cannot save C5RPTDEF2 record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return blnRetVal;
            }
        }

        /// <summary>
        /// Reads C5RPTDEF2CUSTOM records with the language suffix, ordered as integer ReportID and
        /// keyed "K" plus ReportID. This reader never uses the alternate source.
        /// </summary>
        public Collection6 GetRptDef2CustomRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigRptDef2Custom objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5RPTDEF2CUSTOM");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable, true, "ReportID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0617"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigRptDef2Custom();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.ReportID), "DBIL-0049", "C5RPTDEF2CUSTOM", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0050: Cannot load C5RPTDEF2CUSTOM records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads process-and-monitor code records with the language suffix. They are read without
        /// ordering and keyed "K" plus CodeNumber.
        /// </summary>
        public Collection6 GetPcmcRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigPcmc objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strConfigClass = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5PROCESSANDMONITORCODES");
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, strConfigClass, ConfigTableEnum.ConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0618"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigPcmc();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // A repeated CodeNumber raises DBIL-0051 and only the first row is
                            // kept.
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.CodeNumber), "DBIL-0051", "C5PROCESSANDMONITORCODES", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0052: Cannot load C5PROCESSANDMONITORCODES records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5OPCDEF records without language suffix or ordering. The key is "K" plus the tag
        /// name, so two records with the same tag name clash and the second raises DBIL-0053.
        /// </summary>
        public Collection6 GetOpcDefRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigOpcDef objRecord = null;
            Collection6 objNewCol = new Collection6();
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5OPCDEF", ConfigTableEnum.ConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0619"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigOpcDef();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "K", objRecord.Tagname, "DBIL-0053", "C5OPCDEF", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0054: Cannot load C5OPCDEF records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5ALBERTAER2 records without language suffix or ordering.
        /// </summary>
        public Collection6 GetAlbertaER2Records(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigAlbertaER2Def objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strKeyName = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5ALBERTAER2", ConfigTableEnum.ConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0621"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigAlbertaER2Def();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // Builds a composite key of four fields joined with "."; for example,
                            // ApprovalID 5, StationID 12, ReportVMVCode 3 and sampling codes "AB"
                            // give "5.12.3.AB", stored as "K5.12.3.AB". Records that differ in any
                            // one field are kept apart.
                            strKeyName = VB6Helpers.CStr(objRecord.ApprovalID) + '.' + VB6Helpers.CStr(objRecord.StationID) + '.' + VB6Helpers.CStr(objRecord.ReportVMVCode) + '.' + objRecord.ReportSamplingCodes;
                            AddRecordToCollection(objNewCol, objRecord, "K", strKeyName, "DBIL-0530", "C5ALBERTAER2", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0531: Cannot load C5ALBERTAER2 records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C7mRECLAIM records without language suffix or ordering.
        /// </summary>
        public Collection6 GetRECLAIMConfigRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigRECLAIM objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strKeyName = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C7mRECLAIM", ConfigTableEnum.ConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0706"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigRECLAIM();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // The key is FacilityID, DeviceID, RecordType and the short PID text
                            // joined by commas, with no prefix. A repeat of all four raises
                            // DBIL-0707.
                            strKeyName = objRecord.FacilityID + "," + objRecord.DeviceID + "," + objRecord.RecordType + "," + ZaltaDex.PIDFunctions.PIDToShortStr(objRecord.EmissionPID);
                            AddRecordToCollection(objNewCol, objRecord, "", strKeyName, "DBIL-0707", "C7mRECLAIM", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0708: Cannot load C7mRECLAIM records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Analyzer constants live in UserConfigData. lngRecordID 0 reads all of them ordered by
        /// RecordID; any other value reads only the record whose RecordID node equals it.
        /// </summary>
        [VB6Annotation(ParamDefaultValues = new object[] { null, 0 })]
        public Collection6 GetAnalyzerConstantRecords(String strSiteID, Int32 lngRecordID = 0)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigAnalyzerConstant objRecord = null;
            Collection6 objNewCol = new Collection6();
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                if (lngRecordID != 0)
                {
                    // The filter compares the /RecordID node, cast to int, with the @recordId
                    // parameter. This branch adds no ORDER BY.
                    objSelectCommand = GetSelectCommandForRecordId(strSiteID, "C5ANALYZERCONSTANTS", "", ConfigTableEnum.UserConfigTable, true, VB6Helpers.CStr(lngRecordID), "/RecordID", false, false);
                }
                else
                {
                    // An empty record ID means no filter; ordering by the int RecordID node is
                    // requested instead.
                    objSelectCommand = GetSelectCommandForRecordId(strSiteID, "C5ANALYZERCONSTANTS", "", ConfigTableEnum.UserConfigTable, true, "", "/RecordID", true, false);
                }

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0622"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigAnalyzerConstant();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "K", VB6Helpers.CStr(objRecord.RecordID), "DBIL-0055", "C5ANALYZERCONSTANTS", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0056: Cannot load C5ANALYZERCONSTANTS records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Saves into UserConfigData under the fixed class C5ANALYZERCONSTANTS with no language
        /// suffix. The integer RecordID lets SaveConfigRecord find the existing row when the record
        /// has no GUID.
        /// </summary>
        public bool SaveAnalyzerConstantRecord(ConfigAnalyzerConstant record)
        {
            string strRecordGUID = "";
            bool blnSaved = false;

            try
            {
                strRecordGUID = record.RecordGUID;
                blnSaved = SaveConfigRecord(
                    record.SiteID,
                    ConfigTableEnum.UserConfigTable,
                    "C5ANALYZERCONSTANTS",
                    ref strRecordGUID,
                    true,
                    VB6Helpers.CStr(record.RecordID),
                    "RecordID",
                    record.GetXml(),
                    true,
                    false,
                    true
                );
                // The saved GUID is copied back onto the record before it is returned.
                record.RecordGUID = strRecordGUID;
                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0057: Cannot load C5ANALYZERCONSTANTS records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
            return blnSaved;
        }

        /// <summary>
        /// Reads C5AUTOREPORTS2 records from UserConfigData, unordered and keyed by their own
        /// RecordGUID with no prefix, so only a repeated GUID can clash.
        /// </summary>
        public Collection6 GetAutoReportRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigAutoReport objRecord = null;
            Collection6 objNewCol = new Collection6();
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5AUTOREPORTS2", ConfigTableEnum.UserConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0623"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigAutoReport();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            AddRecordToCollection(objNewCol, objRecord, "", objRecord.RecordGUID, "DBIL-0058", "C5AUTOREPORTS2", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0059: Cannot load C5AUTOREPORTS2 records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// No record ID is passed, so a record without a GUID is not matched to an existing row by
        /// content. Its XML is built with Main passed to GetXml.
        /// </summary>
        public bool SaveAutoReportRecord(ConfigAutoReport record)
        {
            string strRecordGUID = "";
            bool blnSaved = false;

            try
            {
                strRecordGUID = record.RecordGUID;
                blnSaved = SaveConfigRecord(
                    record.SiteID,
                    ConfigTableEnum.UserConfigTable,
                    "C5AUTOREPORTS2",
                    ref strRecordGUID,
                    false,
                    "",
                    "",
                     record.GetXml(mobjMain),
                    true,
                    false,
                    true
                );
                // The GUID from the save is copied back so later saves of this report pass it.
                record.RecordGUID = strRecordGUID;
                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0060: Cannot save C5AUTOREPORTS2 record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
            return blnSaved;
        }

        /// <summary>
        /// Deletes by GUID alone. With no record ID to search on, an empty GUID is not replaced by
        /// a lookup. Returns false after any exception.
        /// </summary>
        public bool DeleteAutoReportRecord(ConfigAutoReport record)
        {
            string strRecordGUID = "";
            bool blnSaved = false;

            try
            {
                strRecordGUID = record.RecordGUID;

                blnSaved = DeleteConfigRecord(
                    record.SiteID,
                    ConfigTableEnum.UserConfigTable,
                    "C5AUTOREPORTS2",
                    strRecordGUID,
                    false,
                    "",
                    ""
                );

                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0061: Cannot save C5AUTOREPORTS2 record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }

            return false;
        }

        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, "" })]
        public Collection6 GetLookupRecords(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName = "")
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader drData = null;
            ConfigLookupItem objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strStoredProc = "";

            int lngDuplicateRecordCount = 0;
            StringBuilder6 sbFirstDuplicates = "";

            try
            {
                //'If the following happens an error is thrown to force the developer to verify that the proper use of C5LOOKUP vs C5USERLOOKUP
                //'-- If reading records from C5LOOKUP, 
                //'--    and class is not C5LOOKUP
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary ) != 0)
                {
                    // The prefix check only raises DBIL-0350; the read still goes ahead with the
                    // given class.
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0350: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }

                // Boost performce for critical/special C5Lookup config
                if (mobjConfigDBMSAccess != null && (lngTable == ConfigTableEnum.ConfigTable) && VB6Helpers.StrComp(strConfigClass, "C5LOOKUP", CompareMethod.Text) == 0)
                {
                    // Only the exact class C5LOOKUP, compared without case, in ConfigTable goes to
                    // the alternate source. Longer classes such as "C5LOOKUPX" and all
                    // UserConfigTable reads use SQL.
                    return mobjConfigDBMSAccess.GetLookupRecords(strSiteID, lngTable, strConfigClass, strItemName);
                }

                //'Connect to DB and create command and execute it if connection is open and recordset returned
                strStoredProc = "csp_GetUserConfigLookup3";
                // UserConfigTable reads use csp_GetUserConfigLookup3; ConfigTable reads use
                // csp_GetConfigLookup.
                if (lngTable == ConfigTableEnum.ConfigTable)
                    strStoredProc = "csp_GetConfigLookup";

                // Timing starts only once the delegation check has passed.
                mobjStatBuilder_GetLookupRecords.StartTiming(mobjMain);

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, strStoredProc);

                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                cmd.AddNewParameter("@configClass", DbType.AnsiString, 50, strConfigClass);
                cmd.AddNewParameter("@itemName", DbType.AnsiString, 200, strItemName);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out drData, "DBIL-0624"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigLookupItem();
                        // Procedure rows carry GUID, name, value and description in columns 0 to
                        // 3, and, for UserConfigTable only, a modification date in column 4.
                        objRecord.RecordGUID = drData.GetGuidSafeAsString(0);
                        objRecord.SiteID = strSiteID;
                        objRecord.ItemName = drData.GetStringSafe(1);
                        objRecord.ItemValue = drData.GetStringSafe(2);
                        objRecord.ItemDescription = drData.GetStringSafe(3);
                        if (lngTable == ConfigTableEnum.UserConfigTable)
                        {
                            DateTime? dtModDate;
                            dtModDate = drData.GetDateTimeSafe(4);
                            // A NULL date becomes DateTime.MinValue.
                            objRecord.ItemModDate = dtModDate.GetValueOrDefault();
                        }
                        // Messages are suppressed here (last argument false) because duplicates
                        // are summarised after the loop.
                        if (AddRecordToCollection(objNewCol, objRecord, "", objRecord.ItemName, "DBIL-0337", strConfigClass, false) ==
                            AddRecordToCollectionResultEnum.FoundDuplicate)
                        {
                            lngDuplicateRecordCount = lngDuplicateRecordCount + 1;
                        
                            // Builds the summary. The first duplicate name starts the list, the
                            // 2nd to 24th are appended with commas, the 25th adds "..." and later
                            // ones only raise the count. With duplicates "a" and "b" the text is
                            // "a,b"; with 30 it is 24 names followed by "..." and the count says
                            // 30.
                            if (lngDuplicateRecordCount <= 25)
                            {
                                if( lngDuplicateRecordCount == 1)
                                    sbFirstDuplicates = objRecord.ItemName;
                                else if( lngDuplicateRecordCount < 25)
                                    sbFirstDuplicates = sbFirstDuplicates + "," + objRecord.ItemName;
                                else
                                    sbFirstDuplicates = sbFirstDuplicates + "...";
                            }

                        }
                        objRecord = null;
                    }
                    drData.Close();
                }


                // One message covers all duplicates, carrying the count, the class and the name
                // list.
                if (lngDuplicateRecordCount != 0)
                {
                    string strMsg;
                    strMsg = "DBIL-0758: Found " + VB6Helpers.CStr(lngDuplicateRecordCount) + " duplicate '" + strConfigClass + "' records. Manually run 'csp_DeleteUserConfigDataDuplicates' to remove duplicates.  " + sbFirstDuplicates;
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, strMsg);

                }

                // Stopped on the success path here; the catch stops it too.
                mobjStatBuilder_GetLookupRecords.StopTiming(null);
                return objNewCol;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0063: Cannot load " + strConfigClass + " records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_GetLookupRecords.StopTiming(null);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Runs the same query as GetLookupRecords and returns the result as a typed list; a null
        /// result from the query stays null.
        /// </summary>
        public IList<ConfigLookupItem> GetLookupRecordsAsList(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName = "")
        {
            Collection6 col = GetLookupRecords(strSiteID, lngTable, strConfigClass, strItemName);
            if (col == null)
                return null;
            return col.ToList<ConfigLookupItem>();
        }

        /// <summary>
        /// Returns the first lookup item for a name, or a new unsaved item holding strDefaultValue
        /// when none is found or the read failed. Null is returned only when an exception is
        /// caught.
        /// </summary>
        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, null, "" })]
        public ConfigLookupItem GetLookupRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName, string strDefaultValue = "")
        {
            ConfigLookupItem retVal = null;
            ConfigLookupItem objRecord = null;
            Collection6 colConfigLookupItem;

            try
            {
                //'If the following happens an error is thrown to force the developer to verify that the proper use of C5LOOKUP vs C5USERLOOKUP
                //'-- If reading records from C5LOOKUP, 
                //'--    and class is not C5LOOKUP
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0789: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }

                colConfigLookupItem = GetLookupRecords(strSiteID, lngTable, strConfigClass, strItemName);
                if (colConfigLookupItem != null && colConfigLookupItem.Count > 0)
                {
                    // Takes the item at index 1 as the result. More than one item raises DBIL-0064
                    // but still returns that item.
                    objRecord = (ConfigLookupItem)colConfigLookupItem[1];
                    if (colConfigLookupItem.Count > 1)
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0064: Found multiple '" + strConfigClass + "' records for '" + strItemName + "'");
                    }
                }
                // The fallback item has no GUID, so saving it through SaveLookupRecord first looks
                // for an existing row by ItemName.
                if (objRecord == null)
                {
                    objRecord = new ConfigLookupItem();
                    objRecord.SiteID = strSiteID;
                    objRecord.ItemName = strItemName;
                    objRecord.ItemValue = strDefaultValue;
                }

                return objRecord;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0065: Cannot load " + strConfigClass + " record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return retVal;
            }

        }

        /// <summary>
        /// Unlike the other C5LOOKUP checks, a wrong prefix here stops the save and returns false.
        /// The cache for the class is cleared before anything is written.
        /// </summary>
        public bool SaveUserConfigLookupItems(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, Collection6 col)
        {
            bool blnRetVal = false;

            try
            {
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary ) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0351: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                    return blnRetVal;
                }

                mobjLookupCache.ClearCache(strSiteID, lngTable, strConfigClass, true);
                return SaveUserConfigLookupItemsCore(strSiteID, lngTable, strConfigClass, col, true);

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0341: Cannot save config records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return blnRetVal;
            }
        }

        /// <summary>
        /// Saves a batch of lookup items. Items without a GUID are saved one at a time through
        /// SaveLookupRecordCore; items with a GUID are packed into one XML string of ConfigX
        /// elements and sent in a single procedure call. The result is the AND of every single save
        /// and the batch save, and an empty collection returns false.
        /// </summary>
        internal bool SaveUserConfigLookupItemsCore(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, Collection6 col, bool blnCheckLookupCache)
        {
            bool blnRetVal = false;
            ConfigLookupItem objItem = null;
            string strTempVal = "";
            StringBuilder6 sbXML = "";
            string[] arrXML = null;
            string strXML = "";
            Int32 lngElemCount = 0;
            bool blnHasMustPropagateRecords = false;
            bool blnBatchSaved = false;
            bool blnStartedTiming = false;
            string strStoredProc = "";
            DbConnection cn = null;
            DbCommand cmd = null;

            try
            {
                blnRetVal = true;
                // Here a wrong prefix only raises DBIL-0352 and the save continues; the public
                // SaveUserConfigLookupItems has already refused such classes.
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0352: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }
                if (col.Count == 0)
                {
                    return false;
                }
                else
                {
                    // One slot per item, in collection order. A slot whose item is saved singly
                    // keeps its initialized value.
                    arrXML = new string[col.Count - 1 + 1];
                    ZaltaDex.VBMigration.InitializeStringArray(arrXML);
                    blnHasMustPropagateRecords = false;
                    lngElemCount = 0;
                    foreach (ConfigLookupItem objItemTemp in col)
                    {
                        objItem = (ConfigLookupItem)objItemTemp;
                        if (VB6Helpers.Len(objItem.RecordGUID) == 0)
                        {
                            // The non-short-circuit & calls SaveLookupRecordCore for every such
                            // item even after an earlier failure, so one bad item does not stop
                            // the rest.
                            blnRetVal = blnRetVal & SaveLookupRecordCore(lngTable, strConfigClass, objItem, true, blnCheckLookupCache);
                        }
                        else
                        {
                            // Example element for an item with GUID g, class C5LOOKUP, propagation
                            // on and XML x: <ConfigX rid="g" cc="C5LOOKUP" mp="1" xvalue="x" />,
                            // where x is first passed through EscapeIllegalXMLChars.
                            sbXML = "<ConfigX ";
                            if (VB6Helpers.Len(objItem.RecordGUID) != 0)
                            {
                                sbXML = sbXML + "rid=\"" + objItem.RecordGUID + "\" ";
                            }
                            if (VB6Helpers.Len(strConfigClass) != 0)
                            {
                                sbXML = sbXML + "cc=\"" + strConfigClass + "\" ";
                            }
                            if (objItem.MustPropagateToOtherDas == true)
                            {
                                sbXML = sbXML + "mp=\"1\" ";
                                // Remembered so the flags are cleared only when some item asked
                                // for propagation and the batch saved.
                                blnHasMustPropagateRecords = true;
                            }
                            else
                            {
                                sbXML = sbXML + "mp=\"0\" ";
                            }
                            strTempVal = objItem.GetXml();
                            if (VB6Helpers.Len(strTempVal) != 0)
                            {
                                sbXML = sbXML + "xvalue=\"" + ZaltaDex.UtilityFunctions.EscapeIllegalXMLChars(strTempVal) + "\" ";
                            }
                            sbXML = sbXML + "/>";
                            arrXML[lngElemCount] = sbXML;
                        }
                        // The index advances for every item, including those saved singly, so
                        // slots stay aligned with the collection order.
                        lngElemCount++;
                    }
                    objItem = null;
                    // Joined with no separator, so the parameter holds the elements back to back.
                    // If the joined text has no length, no batch call is made and the single-save
                    // results are returned.
                    strXML = VB6Helpers.Join(arrXML, "");
                    if (VB6Helpers.Len(strXML) != 0)
                    {
                        //'Save the records
                        if (lngTable == ConfigTableEnum.ConfigTable)
                        {
                            // ConfigTable batches go to csp_UpdateConfigEntryMultiple; all others
                            // go to csp_UpdateUserConfigEntryMultiple.
                            strStoredProc = "csp_UpdateConfigEntryMultiple";
                        }
                        else
                        {
                            strStoredProc = "csp_UpdateUserConfigEntryMultiple";
                        }
                        mobjStatBuilder_SaveUserConfigLookupItems.StartTiming(mobjMain);
                        blnStartedTiming = true;

                        cn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), true);
                        // A null connection ends the save with DBIL-0339 and stops the timer
                        // first.
                        if (cn == null)
                        {
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0339: Cannot save '" + strConfigClass + "' records; Cannot open connection");
                            mobjStatBuilder_SaveUserConfigLookupItems.StopTiming(null);
                            return false;
                        }

                        cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, cn, strStoredProc);

                        cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                        // The whole batch travels in the single @xNewData parameter, sized -1 like
                        // @xValue in SaveConfigRecord.
                        cmd.AddNewParameter("@xNewData", DbType.String, -1, strXML);

                        blnBatchSaved = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, cn, "DBIL-0625", "Save C5LOOKUP records");
                        // The batch result is ANDed in, so an earlier single-item failure still
                        // makes the overall result false.
                        blnRetVal = blnRetVal & blnBatchSaved;

                        // If the save was succesfull the records have been accepted for propagation; remove the flag.
                        if (blnHasMustPropagateRecords && blnBatchSaved)
                        {
                            foreach (ConfigLookupItem objItemTemp in col)
                            {
                                objItem = (ConfigLookupItem)objItemTemp;
                                if (objItem.MustPropagateToOtherDas == true)
                                {
                                    // Flags are cleared only after a successful batch. A failed
                                    // batch leaves them set, so the next batch save of these items
                                    // writes mp="1" again.
                                    objItem.ClearMustPropagateToOtherDas();
                                }
                            }
                            objItem = null;
                        }

                        // blnStartedTiming is reset before stopping so the catch cannot stop the
                        // counter a second time.
                        if (blnStartedTiming)
                        {
                            blnStartedTiming = false;
                            mobjStatBuilder_SaveUserConfigLookupItems.StopTiming(null);
                        }
                        return blnRetVal;
                    }
                }
                return blnRetVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0340: Cannot save C5LOOKUP records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                // Stops the counter only if it was started, since an exception may come before the
                // batch step.
                if (blnStartedTiming)
                {
                    blnStartedTiming = false;
                    mobjStatBuilder_SaveUserConfigLookupItems.StopTiming(null);
                }
                return false;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }

        }

        /// <summary>
        /// Sets one lookup value by name. With an empty description the existing item is read
        /// first, so its GUID and description are kept; otherwise a fresh item is built and
        /// SaveConfigRecord finds any existing row by ItemName. blnOverwriteExistingValue is passed
        /// on to the save, and blnMustPropagateToOtherDas marks the item for propagation.
        /// </summary>
        public bool SaveLookupValue3(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName, string strItemValue, string strItemDescription, bool blnOverwriteExistingValue, bool blnMustPropagateToOtherDas)
        {
            bool blnRetVal = false;
            ConfigLookupItem objRecord = null;

            try
            {
                //'If the following happens an error is thrown to force the developer to verify that the proper use of C5LOOKUP vs C5USERLOOKUP
                //'-- If reading records from C5LOOKUP, 
                //'--    and class is not C5LOOKUP
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0353: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }

                if (VB6Helpers.Len(strItemDescription) == 0)
                {
                    // The unusual default value acts as a marker: if it comes back unchanged, no
                    // stored item exists for the name.
                    objRecord = GetLookupRecord(strSiteID, lngTable, strConfigClass, strItemName, "^%${51A01B0D-6FFE-DF11-AF3E-54554344520F}^%$");
                    if (objRecord.ItemValue == "^%${51A01B0D-6FFE-DF11-AF3E-54554344520F}^%$")
                    {
                        // The placeholder is dropped so that a new item is built below instead of
                        // saving the marker-filled one.
                        objRecord = null;   // New record
                    }
                    else
                    {   //'Keep old description if no new description was specified
                        if (VB6Helpers.Len(strItemDescription) != 0)
                        {
                            objRecord.ItemDescription = strItemDescription;
                        }
                    }
                }

                if (objRecord == null)
                {
                    objRecord = new ConfigLookupItem();
                    objRecord.SiteID = strSiteID;
                    objRecord.ItemName = strItemName;
                }
                // The new value is set on the object in every case; blnOverwriteExistingValue
                // reaches the procedure as @overwriteExistingValue.
                objRecord.ItemValue = strItemValue;
                if (VB6Helpers.Len(strItemDescription) != 0)
                    objRecord.ItemDescription = strItemDescription;
                if (blnMustPropagateToOtherDas)
                    objRecord.SetMustPropagateToOtherDas();
                return SaveLookupRecord(lngTable, strConfigClass, objRecord, blnOverwriteExistingValue);
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0066: Cannot save " + strConfigClass + " record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return blnRetVal;
            }
        }

        /// <summary>
        /// Public entry that always checks the lookup cache. By default it overwrites existing
        /// values.
        /// </summary>
        [VB6Annotation(ParamDefaultValues = new object[] { null, null, null, true })]
        public bool SaveLookupRecord(ConfigTableEnum lngTable, string strConfigClass, ConfigLookupItem record, bool blnOverwriteExistingValue = true)
        {
            return SaveLookupRecordCore(lngTable, strConfigClass, record, blnOverwriteExistingValue, true);
        }

        /// <summary>
        /// Saves one lookup item with ItemName as its string record ID, so a missing GUID is found
        /// by the ItemName node.
        /// </summary>
        private bool SaveLookupRecordCore(ConfigTableEnum lngTable, string strConfigClass, ConfigLookupItem record, bool blnOverwriteExistingValue, bool blnCheckLookupCache)
        {
            bool blnSaved = false;
            string strRecordGUID = "";

            try
            {
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0349: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }
                strRecordGUID = record.RecordGUID;
                blnSaved = SaveConfigRecord(
                    record.SiteID,
                    lngTable,
                    strConfigClass,
                    ref strRecordGUID,
                    false,
                    record.ItemName,
                    "ItemName",
                    record.GetXml(),
                    blnOverwriteExistingValue,
                    blnCheckLookupCache,
                    record.MustPropagateToOtherDas
                );
                // After the call, the saved GUID is copied back and the propagation flag is
                // cleared on the item.
                record.RecordGUID = strRecordGUID;
                record.ClearMustPropagateToOtherDas();
                return blnSaved;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0067: Cannot save C5LOOKUP records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
            }
            return blnSaved;
        }

        /// <summary>
        /// Saves an IOS2 device definition into ConfigData under the language-suffixed C5IODEVICE
        /// class, with overwrite on and no record-ID lookup, cache check or propagation.
        /// </summary>
        public bool SaveIO2DeviceConfigRecord(string strSiteID, ConfigIos2Device objDevice)
        {
            string strConfigClass = GetConfigClassWithOptionalLanguageID(strSiteID, "C5IODEVICE");
            string strRecordGuid = objDevice.RecordGUID;
            return SaveConfigRecord(strSiteID, ConfigTableEnum.ConfigTable, strConfigClass, ref strRecordGuid, false, "", "", objDevice.BuildXValue(mobjMain), true, false, false);
        }

        /// <summary>
        /// Inserts or updates one configuration row through a stored procedure and returns the
        /// row's GUID through strRecordGUID. Steps in order: clear the lookup cache if asked, start
        /// timing, find a missing GUID by record ID, open a read-write connection, pick the
        /// procedure by table, add parameters, run, and read the GUID back.
        /// </summary>
        private bool SaveConfigRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, ref string strRecordGUID, bool blnRecordIDIsInteger,
    string strRecordID, string strXValueRecordIdNodeName, string strXValue, bool blnOverwriteExistingValue, bool blnCheckLookupCache, bool blnMustPropagateToOtherDas)
        {
            bool blnRetVal = false;

            DbCommand cmd = null;
            DbConnection conn = null;
            IDataReader dr = null;
            string strStoredProc = "";

            try
            {
                blnRetVal = true;

                // Only C5LOOKUP classes touch the cache, and only when the caller asks;
                // SaveRptDef2Record, for instance, passes false.
                if (blnCheckLookupCache && VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) == 0)
                {
                    mobjLookupCache.ClearCache(strSiteID, lngTable, strConfigClass, true);
                }

                mobjStatBuilder_SaveConfigRecord.StartTiming(mobjMain);

                // When the caller has no GUID, an existing row with the same record-ID node value
                // is looked up so the save targets it. If none is found, the GUID stays empty.
                if (VB6Helpers.Len(strRecordGUID) == 0)
                {
                    strRecordGUID = FindGuidForExistingRecord(strSiteID, lngTable, strConfigClass, strRecordGUID, blnRecordIDIsInteger, strRecordID, strXValueRecordIdNodeName);
                }

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), true);
                // A null connection sets the result to false. The later steps check blnRetVal and
                // are skipped, and timing is still stopped below.
                if (conn == null)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0764: Cannot save " + strConfigClass + " record; Cannot open connection");
                    blnRetVal = false;
                }

                if (blnRetVal)
                {
                    // Any table other than the two handled here is refused with DBIL-0294.
                    switch (lngTable)
                    {
                        case ConfigTableEnum.ConfigTable:
                            {
                                strStoredProc = "csp_UpdateConfigEntry";
                                break;
                            }
                        case ConfigTableEnum.UserConfigTable:
                            {
                                strStoredProc = "csp_UpdateUserConfigEntryR2";
                                break;
                            }
                        default:
                            {
                                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0294: Cannot insert or update config record; invalid table specified");
                                blnRetVal = false;
                                break;
                            }
                    }
                }


                if (blnRetVal)
                {
                    cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, strStoredProc);

                    // Both tables get the same parameters, except @mustPropagateToOtherDas, which
                    // only the UserConfigData procedure receives.
                    cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID));
                    cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                    cmd.AddNewParameter("@configClass", DbType.AnsiString, 50, strConfigClass);
                    cmd.AddNewParameter("@xValue", DbType.String, -1, strXValue);
                    cmd.AddNewParameter("@overwriteExistingValue", DbType.Boolean, blnOverwriteExistingValue);

                    if (strStoredProc == "csp_UpdateUserConfigEntryR2")
                    {
                        cmd.AddNewParameter("@mustPropagateToOtherDas", DbType.Boolean, blnMustPropagateToOtherDas);
                    }

                    if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0626"))
                    {
                        // The procedure must return a row whose first column is the saved GUID; no
                        // row counts as failure and raises DBIL-0295.
                        if (dr.Read() == false)
                        {
                            mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0295: Unexpected result while saving config record; GUID not returned");
                            blnRetVal = false;
                        }
                        else
                        {
                            // Replaces the caller's GUID with the one the procedure returned,
                            // which matters when none was passed in.
                            strRecordGUID = dr.GetGuidSafeAsString(0);
                        }
                        dr.Close();
                        // Set to null so the finally block skips the already closed reader.
                        dr = null;
                    }
                    else
                    {
                        blnRetVal = false;
                    }
                }

                // Reached on every path without an exception, so each StartTiming above is matched
                // either here or in the catch.
                mobjStatBuilder_SaveConfigRecord.StopTiming(null);
                return blnRetVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0296: Cannot save " + strConfigClass + " record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                mobjStatBuilder_SaveConfigRecord.StopTiming(null);
                return false;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }

        }

        /// <summary>
        /// Deletes one row by GUID, using csp_DeleteConfigEntry for ConfigTable and
        /// csp_DeleteUserConfigEntry otherwise. When no GUID is given, it first finds one by record
        /// ID.
        /// </summary>
        public bool DeleteConfigRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strRecordGUID, bool blnRecordIDIsInteger,
            string strRecordID, string strXValueRecordIdNodeName)
        {
            bool blnRetVal = false;
            string strStoredProc = "";
            DbCommand cmd = null;
            DbConnection conn = null;
            try
            {
                if (lngTable == ConfigTableEnum.ConfigTable)
                {
                    strStoredProc = "csp_DeleteConfigEntry";
                }
                else
                {
                    strStoredProc = "csp_DeleteUserConfigEntry";
                }
                if (VB6Helpers.Len(strRecordGUID) == 0)
                {
                    strRecordGUID = FindGuidForExistingRecord(strSiteID, lngTable, strConfigClass, strRecordGUID, blnRecordIDIsInteger, strRecordID, strXValueRecordIdNodeName);
                }

                // A null connection returns false with DBIL-0765 before any command is built.
                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), true);
                if (conn == null)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0765: Cannot delete " + strConfigClass + " record; Cannot open connection");
                    return false;
                }

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, strStoredProc);

                cmd.AddNewParameter("@recordID", DbType.Guid, DBILInternalConstants.ConvertStringToGuid(strRecordGUID));

                blnRetVal = ZaltaDex.UtilityDbFunctions.ExecuteCommandNoRecordset(mobjMain, cmd, conn, "DBIL-0627", "Delete " + strConfigClass + " record");

                return blnRetVal;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0446: Cannot delete " + strConfigClass + " record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return false;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Looks up an existing row's GUID by the value of an ID node inside its XML. It queries
        /// only when the GUID is empty and both the node name and the record ID are given;
        /// otherwise the input GUID is returned unchanged. Any failure returns an empty string.
        /// </summary>
        private string FindGuidForExistingRecord(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strRecordGUID,
                bool blnRecordIDIsInteger, string strRecordID, string strXValueRecordIdNodeName)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                if (VB6Helpers.Len(strRecordGUID) == 0 && VB6Helpers.Len(strXValueRecordIdNodeName) != 0 && VB6Helpers.Len(strRecordID) != 0)
                {
                    conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), true);
                    if (conn == null)
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0766: Cannot find GUID for existing " + strConfigClass + " record; Cannot open connection");
                        return "";
                    }

                    // Filters by record ID with no ordering, so when several rows match, the first
                    // one the database returns wins.
                    cmd = GetSelectCommandForRecordId(strSiteID, strConfigClass, "", lngTable, blnRecordIDIsInteger, strRecordID, strXValueRecordIdNodeName, false, false);

                    if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0628"))
                    {
                        if (dr.Read() == true)
                        {
                            // Column 1 is RecordID in the SELECT layout.
                            strRecordGUID = dr.GetGuidSafeAsString(1);
                        }
                        dr.Close();
                        dr = null;
                    }
                }

                return strRecordGUID;

            }
            catch
            {
                // Just ignore problems - if GUID is empty after the operation a new guid will be assigned
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }

            return "";
        }

        private DbCommand GetSelectCommandForRecordId(string strSiteID, string strConfigClass1, string strConfigClass2, ConfigTableEnum lngTable,
                 bool blnRecordIDIsInteger, string strRecordID, string strXValueRecordIdNodeName, bool blnOrderByRecordID, bool blnIncludeRecordConfigClassAndModDateFields)
        {

            string strTableName = "ConfigData";
            // Any value other than UserConfigTable reads ConfigData.
            if (lngTable == ConfigTableEnum.UserConfigTable)
            {
                strTableName = "UserConfigData";
            }

            string strSQL = "SELECT [XValue], [RecordID] ";
            string strSQLOrder = "";
            // The command is created without a connection; the connection is passed separately
            // when the command is executed.
            DbCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;

            // Adds ConfigClass and ModDate as columns 2 and 3; XValue and RecordID stay at 0 and 1
            // in every case.
            if (blnIncludeRecordConfigClassAndModDateFields)
            {
                strSQL = strSQL + ", [ConfigClass] ";
                strSQL = strSQL + ", [ModDate] ";
            }

            strSQL = strSQL + "FROM [" + strTableName + "] WHERE ([SiteID]=@siteID ";
            cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);

            // One class is matched with "=" and two with IN; the parameter names differ between
            // the two forms.
            if (VB6Helpers.Len(strConfigClass2) == 0)
            {
                strSQL = strSQL + "AND [ConfigClass]=@configClass ";
                cmd.AddNewParameter("@configClass", DbType.AnsiString, 50, strConfigClass1);

            }
            else
            {
                strSQL = strSQL + "AND [ConfigClass] IN (@configClass1,@configClass2) ";
                cmd.AddNewParameter("@configClass1", DbType.AnsiString, 50, strConfigClass1);
                cmd.AddNewParameter("@configClass2", DbType.AnsiString, 50, strConfigClass2);
            }
            // Without a node name there is no ID filter and no ordering, whatever the other flags
            // say.
            if (!(VB6Helpers.Len(strXValueRecordIdNodeName).Equals(0)))
            {
                if (blnRecordIDIsInteger)
                {
                    if (!(VB6Helpers.Len(strRecordID).Equals(0)))
                    {
                        // The node's first occurrence is read as int. For example, node "ReportID"
                        // and record ID "12" add AND
                        // [XValue].value('(ReportID)[1]','int')=@recordId with @recordId = 12;
                        // CInt throws on non-numeric text.
                        strSQL = strSQL + "AND [XValue].value('(" + strXValueRecordIdNodeName + ")[1]','int')=@recordId ";
                        cmd.AddNewParameterInteger("@recordId", DbType.Int32, VB6Helpers.CInt(strRecordID));
                    }

                    if (blnOrderByRecordID)
                    {
                        strSQLOrder = "ORDER BY [XValue].value('(" + strXValueRecordIdNodeName + ")[1]','int')";
                    }
                }
                else
                {
                    if (!(VB6Helpers.Len(strRecordID).Equals(0)))
                    {
                        // String IDs are compared as varchar(200) against an ansi parameter of the
                        // same size, e.g. an ItemName such as "Limit".
                        strSQL = strSQL + "AND [XValue].value('(" + strXValueRecordIdNodeName + ")[1]','varchar(200)')=@recordId ";
                        cmd.AddNewParameter("@recordId", DbType.AnsiString, 200, strRecordID);
                    }

                    if (blnOrderByRecordID)
                    {
                        // Text ordering sorts "10" before "9", unlike the int form above.
                        strSQLOrder = "ORDER BY [XValue].value('(" + strXValueRecordIdNodeName + ")[1]','varchar(200)')";
                    }
                }
            }
            // Closes the WHERE bracket opened after SiteID, before any ORDER BY is appended.
            strSQL = strSQL + ") ";
            if (VB6Helpers.Len(strSQLOrder) != 0)
            {
                strSQL = strSQL + strSQLOrder;
            }
            strSQL = strSQL + ";";

            cmd.CommandText = strSQL;

            return cmd;

        }

        // ************************** General query and maintenance methods ****************************

        public string GetUnitName(string strSiteID, Int32 lngUnitNumber)
        {
            // Returns the ParamName of the unit's parameter definition, or "Unit " plus the number
            // when none is found, e.g. "Unit 3". The whole parameter-definition set is loaded on
            // every call.
            string retVal = "";
            IDictionary<string, ConfigParamDef> colParams = null;
            string strKey = "";
            ConfigParamDef objParamDefConfigRecord = null;

            try
            {
                retVal = "Unit " + VB6Helpers.CStr(lngUnitNumber);

                // The unit number is turned into a PID by AssembleUnitPID and prefixed with "K",
                // the same key form GetParameterDefRecords2 uses.
                strKey = "K" + VB6Helpers.CStr(ZaltaDex.PIDFunctions.AssembleUnitPID(lngUnitNumber));

                colParams = GetParameterDefRecords(strSiteID);
                try
                {
                    // A missing key makes the dictionary indexer throw KeyNotFoundException, and a
                    // null dictionary throws NullReferenceException. Both are caught below and the
                    // default name is kept.
                    objParamDefConfigRecord = colParams[strKey];

                    if (objParamDefConfigRecord != null)
                        retVal = objParamDefConfigRecord.ParamName;
                }
                catch (Exception ex)
                {
                    VB6Helpers.SetError(ex);
                }

                // Clears what SetError stored, so a missing unit leaves no error behind.
                VB6Helpers.Err.Clear();
                colParams = null;
                return retVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0201: Cannot get unit name; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return retVal;
            }
        }

        /// <summary>
        /// Caches the first non-empty username for the life of the instance; after that, the site
        /// ID is ignored. An empty result is not cached, so the database is asked again on the next
        /// call.
        /// </summary>
        public string GetUserName(string strSiteID)
        {
            if (VB6Helpers.Len(mstrUsernameCached) == 0)
            {
                mstrUsernameCached = GetUserNameNonCached(strSiteID); // non cached version that does not create dependency on the in memory data layer
            }
            return mstrUsernameCached;
        }

        /// <summary>
        /// Empty until the first non-empty lookup; Teardown does not reset it.
        /// </summary>
        private string mstrUsernameCached = "";

        /// <summary>
        /// Reads the current username with csp_GetUserName, which takes no parameters. Returns ""
        /// when no row comes back or an error occurs.
        /// </summary>
        public string GetUserNameNonCached(string strSiteID)
        {
            string retVal = "";

            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;

            try
            {
                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_GetUserName");


                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0629"))
                {
                    if (dr.Read() == false)
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0237: Cannot determine username");
                    }
                    else
                    {
                        retVal = dr.GetStringSafe(0);
                    }
                    dr.Close();
                }
                return retVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0238: Cannot determine username; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return "";
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Removes all ConfigData rows of the site with csp_DeleteConfigDataAll and returns the
        /// count from the first column of its result. -1 means the count is unknown because of a
        /// failed execute, a missing row or an exception.
        /// </summary>
        public decimal DeleteConfigRecords(string strSiteID)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            decimal retVal = 0;

            try
            {
                retVal = -1;

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_DeleteConfigDataAll");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                // CommandTimeout counts seconds, so this bulk delete may run for up to 120
                // seconds.
                cmd.CommandTimeout = 120;

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0630"))
                {
                    if (dr.Read() == false)
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0272: Cannot determine number of records deleted");
                    else
                        retVal = System.Convert.ToDecimal(dr.GetDecimalSafe(0));
                    dr.Close();
                }
                return retVal;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0273: Cannot delete ConfigData records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return -1;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }
        /// <summary>
        /// Same as DeleteConfigRecords for UserConfigData, through csp_DeleteUserConfigDataAllR2
        /// with propagation always requested.
        /// </summary>
        public decimal DeleteUserConfigRecords(string strSiteID)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            decimal retVal = 0;

            try
            {
                retVal = -1;

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_DeleteUserConfigDataAllR2");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                cmd.AddNewParameter("@mustPropagateToOtherDas", DbType.Boolean, true);
                cmd.CommandTimeout = 120;

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0631"))
                {
                    if (dr.Read() == false)
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0274: Cannot determine number of records deleted");
                    else
                        retVal = System.Convert.ToDecimal(dr.GetDecimalSafe(0));
                    dr.Close();
                }
                return retVal;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0275: Cannot delete UserConfigData records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return -1;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Deletes one lookup item by class and name from UserConfigData and returns the deleted
        /// count, or -1. A class without the C5LOOKUP prefix is reported, but the call still goes
        /// ahead.
        /// </summary>
        public decimal DeleteUserConfigLookupRecord(string strSiteID, string strConfigClass, string strItemName)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            decimal retVal = 0;

            try
            {
                retVal = -1;
                //'If the following happens an error is thrown to force the developer to verify that the proper use of C5LOOKUP vs C5USERLOOKUP
                //'-- If reading records from C5LOOKUP, 
                //'--    and class is not C5LOOKUP
                if (VB6Helpers.StrComp(VB6Helpers.Left(strConfigClass, VB6Helpers.Len("C5LOOKUP")), "C5LOOKUP", CompareMethod.Binary) != 0)
                {
                    mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0356: config class '" + strConfigClass + "' does not start with 'C5LOOKUP'");
                }

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), true);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_DeleteUserConfigLookupR3");
                cmd.AddNewParameter("@siteID", DbType.AnsiString, clngSiteIDMaxLength, strSiteID);
                cmd.AddNewParameter("@configClass", DbType.AnsiString, 50, strConfigClass);
                cmd.AddNewParameter("@itemName", DbType.AnsiString, 200, strItemName);
                cmd.AddNewParameter("@mustPropagateToOtherDas", DbType.Boolean, true);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0632"))
                {
                    if (dr.Read() == false)
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0357: Cannot determine number of records deleted");
                    else
                        retVal = System.Convert.ToDecimal(dr.GetDecimalSafe(0));
                    dr.Close();
                }
                return retVal;

            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0358: Cannot delete UserConfigData lookup record; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return -1;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Returns a DBInfo filled from csp_GetDBInfo. The object is created before the query, so
        /// on a missing row, a failed execute or an exception the caller gets an unfilled DBInfo
        /// rather than null.
        /// </summary>
        public DBInfo GetDBInfo(string strSiteID)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            DBInfo retVal = null;

            try
            {
                retVal = new DBInfo();

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_GetDBInfo");

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0633"))
                {
                    if (dr.Read() == false)
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0394: Cannot get database info");
                    else
                        retVal.LoadObjectFromCurrentRecord(dr);
                    dr.Close();
                }
                return retVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0395: Cannot get database info; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return retVal;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Reads the backup-utility verification row: column 0 is the flag for whether the account
        /// table exists and column 1 is the latest ConfigData modification date. Returns null on a
        /// missing row or an exception; a failed execute returns the unfilled object.
        /// </summary>
        public CedarDBConfigInfo GetCedarDBConfigInfo(string strSiteID)
        {
            DbConnection conn = null;
            DbCommand cmd = null;
            IDataReader dr = null;
            CedarDBConfigInfo retVal = null;

            try
            {
                retVal = new CedarDBConfigInfo();

                conn = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID), false);

                cmd = ZaltaDex.UtilityDbFunctions.GetNewCommandForStoredProcedure(mobjMain, conn, "csp_DatabaseBackupUtility_VerifyConfigDB");

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, cmd, conn, out dr, "DBIL-0801"))
                {
                    if (dr.Read() == false)
                    {
                        mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0802: Cannot get Cedar5Data DB info");
                        retVal = null;
                    }
                    else
                    {
                        // NULL values become false and DateTime.MinValue.
                        retVal.AcctTableExists = dr.GetBooleanSafe(0).GetValueOrDefault();
                        retVal.ConfigDataLatestModDate = dr.GetDateTimeSafe(1).GetValueOrDefault();
                    }
                    dr.Close();
                }
                return retVal;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0803: Cannot get Cedar5Config DB Info; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (dr != null) dr.Dispose();
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
        }

        /// <summary>
        /// Reads C5EADReport records without language suffix, ordered by StationID as text, so "10"
        /// sorts before "9".
        /// </summary>
        public Collection6 GetEADReportRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigEADReport objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strKeyName = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommandWithOrderBy(strSiteID, "C5EADReport", ConfigTableEnum.ConfigTable, false, "StationID");

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0634"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigEADReport();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            // Builds a key from project, station, parameter number and resolution
                            // joined by underscores; for example, project "North", station 4,
                            // parameter 12 and resolution 60 give "North_4_12_60", stored as
                            // "KNorth_4_12_60".
                            strKeyName = objRecord.ProjectName + "_" + VB6Helpers.CStr(objRecord.StationID) + "_" + VB6Helpers.CStr(objRecord.ParamNumber) + "_" + VB6Helpers.CStr(objRecord.Resolution);
                            AddRecordToCollection(objNewCol, objRecord, "K", strKeyName, "DBIL-0520", "C5EADReport", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0521: Cannot load C5EADReport records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5PADEPEDR records, unordered and keyed "K" plus RecordType, "_" and SourceText. A
        /// repeat raises DBIL-0710.
        /// </summary>
        public Collection6 GetPADEPRecords(string strSiteID)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigPADEPDef objRecord = null;
            Collection6 objNewCol = new Collection6();
            string strKeyName = "";
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5PADEPEDR", ConfigTableEnum.ConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0709"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigPADEPDef();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            strKeyName = objRecord.RecordType + "_" + objRecord.SourceText;
                            AddRecordToCollection(objNewCol, objRecord, "K", strKeyName, "DBIL-0710", "C5PADEPEDR", true);
                        }
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0711: Cannot load C5PADEPEDR records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads any UserConfigData class as raw XML without parsing it. Each row is added without
        /// a key, so repeated rows are all kept.
        /// </summary>
        public Collection6 GetUserConfigCachedXmlRecords(string strSiteID, string strConfigClass)
        {
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigCachedXml objRecord = null;
            Collection6 objNewCol = new Collection6();
            DbCommand objSelectCommand = null;

            try
            {
                // Build SQL 
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, strConfigClass, ConfigTableEnum.UserConfigTable);

                // Retrieve data
                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0767"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigCachedXml();
                        // XValue comes from column 0; the class is the one asked for.
                        objRecord.XValue = drData.GetStringSafe(0);
                        objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                        objRecord.SiteID = strSiteID;
                        // The requested class is stored as given; the row's own ConfigClass column
                        // is not selected.
                        objRecord.ConfigClass = strConfigClass;
                        objNewCol.Add(objRecord);
                    }
                    drData.Close();
                }
                return objNewCol;
            }
            catch (Exception ex)
            {
                VB6Helpers.SetError(ex);
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0768: Cannot load C5PADEPEDR records; " + VB6Helpers.CStr(VB6Helpers.Err.Number) + ", " + VB6Helpers.Err.Description);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Returns C5BREEZEECMPS records as a list in database order, with no key or duplicate
        /// check. Returns null on an exception.
        /// </summary>
        public IList<ConfigBreezeECMPSDef> GetBreezeECMPSRecords(string strSiteID)
        {
            List<ConfigBreezeECMPSDef> lstRecords = new List<ConfigBreezeECMPSDef>();
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigBreezeECMPSDef objRecord = null;
            DbCommand objSelectCommand = null;

            try
            {
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5BREEZEECMPS", ConfigTableEnum.ConfigTable);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0798"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigBreezeECMPSDef();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafeAsString(1);
                            objRecord.SiteID = strSiteID;
                            lstRecords.Add(objRecord);
                        }
                    }
                    drData.Close();
                }
                return lstRecords;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0804: Cannot load C5BREEZEECMPS records; " + ex.Message);
                return null;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Same list form for C5AlbertaER2Ambient, but an exception returns the records read so far
        /// instead of null.
        /// </summary>
        public IList<ConfigAlbertaER2AmbientDef> GetAlbertaER2AmbientRecords(string strSiteID)
        {
            List<ConfigAlbertaER2AmbientDef> lstRecords = new List<ConfigAlbertaER2AmbientDef>();
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigAlbertaER2AmbientDef objRecord = null;
            DbCommand objSelectCommand = null;

            try
            {
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5AlbertaER2Ambient", ConfigTableEnum.ConfigTable);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0751"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigAlbertaER2AmbientDef();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetStringSafe(1);
                            objRecord.SiteID = strSiteID;
                            lstRecords.Add(objRecord);
                        }
                    }
                    drData.Close();
                }
                return lstRecords;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0752: Cannot load C5AlbertaER2Ambient records; " + ex.Message);
                return lstRecords;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5NJEEMPR records as a list; the GUID is read with GetGuidSafe and converted with
        /// ToString. An exception returns the partial list.
        /// </summary>
        public IList<ConfigNJEEMPR> GetNJEEMPRRecords(string strSiteID)
        {
            List<ConfigNJEEMPR> lstRecords = new List<ConfigNJEEMPR>();
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigNJEEMPR objRecord = null;
            DbCommand objSelectCommand = null;

            try
            {
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5NJEEMPR", ConfigTableEnum.ConfigTable);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0757"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigNJEEMPR();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafe(1).ToString();
                            objRecord.SiteID = strSiteID;
                            lstRecords.Add(objRecord);
                        }
                    }
                    drData.Close();
                }
                return lstRecords;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0756: Cannot load C5NJEEMPR records; " + ex.Message);
                return lstRecords;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        /// <summary>
        /// Reads C5UDAQER records the same way as GetNJEEMPRRecords, returning the partial list
        /// after an exception.
        /// </summary>
        public IList<ConfigUDAQER> GetUDAQERRecords(string strSiteID)
        {
            List<ConfigUDAQER> lstRecords = new List<ConfigUDAQER>();
            DbConnection objConnection = null;
            IDataReader drData = null;
            ConfigUDAQER objRecord = null;
            DbCommand objSelectCommand = null;

            try
            {
                objConnection = mobjConnectionWrapper.GetConnection(mobjMain, GetConnectionString(strSiteID?.Trim()), false);
                objSelectCommand = GetSelectCommand(strSiteID, "C5UDAQER", ConfigTableEnum.ConfigTable);

                if (ZaltaDex.UtilityDbFunctions.ExecuteCommandAndReturnDataReader(mobjMain, objSelectCommand, objConnection, out drData, "DBIL-0780"))
                {
                    while (drData.Read())
                    {
                        objRecord = new ConfigUDAQER();
                        if (objRecord.SetupInstanceUsingXValue(mobjMain, drData.GetStringSafe(0)))
                        {
                            objRecord.RecordGUID = drData.GetGuidSafe(1).ToString();
                            objRecord.SiteID = strSiteID;
                            lstRecords.Add(objRecord);
                        }
                    }
                    drData.Close();
                }
                return lstRecords;
            }
            catch (Exception ex)
            {
                mobjMain.RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-0781: Cannot load C5UDAQER records; " + ex.Message);
                return lstRecords;
            }
            finally
            {
                if (drData != null) drData.Dispose();
                if (objSelectCommand != null) objSelectCommand.Dispose();
                if (objConnection != null) objConnection.Dispose();
            }
        }

        #endregion

    }
}
