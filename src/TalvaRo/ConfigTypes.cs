// The Config database's interfaces and table enum, with the members CedarDBConfig and ConfigLookupCache call.
using CodeArchitects.VB6Library;
using System;
using System.Collections.Generic;

namespace TalvaRo
{
    /// <summary>
    /// The table a config record lives in: ConfigData or UserConfigData. ConfigLookupCache keeps the
    /// number in its keys (VB6Helpers.CStr gives it) and casts it back.
    /// </summary>
    public enum ConfigTableEnum : int
    {
        ConfigTable = 1,
        UserConfigTable = 2,
    }

    /// <summary>
    /// The reads and saves a store of the configuration answers: CedarDBConfig itself, or the local store
    /// it hands them to when one is set.
    /// </summary>
    public interface ICedarDBConfig
    {
        Collection6 GetIOS2DeviceRecords(string strSiteID);
        Collection6 GetIOS2BlockRecords(string strSiteID);
        Collection6 GetIOS2ChannelRecords(string strSiteID);
        Collection6 GetIOS6DeviceRecords(string strSiteID);
        Collection6 GetIOS6ChannelRecords(string strSiteID);
        IDictionary<string, ConfigParamDef> GetParameterDefRecords2(string strSiteID, Int32 lngParameterType);
        Collection6 GetUIViewRecords(string strSiteID);
        Collection6 GetRptDef2Records(string strSiteID, ConfigTableEnum lngTable);
        Collection6 GetRptDef2RecordsWithCacheRecords(string strSiteID, ConfigTableEnum lngTable);
        int GetRptDef2HighestUsedItemDefId(string strSiteID, ConfigTableEnum lngTable);
        bool SaveRptDef2Record(ConfigRptDef2 record, ConfigTableEnum lngTable);
        bool DeleteRptDef2Record(ConfigRptDef2 record, ConfigTableEnum lngTable);
        Collection6 GetLookupRecords(string strSiteID, ConfigTableEnum lngTable, string strConfigClass, string strItemName);
    }

    /// <summary>
    /// A config record as the stored procedures give it: GUID, site, class and its XValue as text.
    /// </summary>
    public interface IConfigRecord
    {
        string RecordGUID { get; set; }
        string SiteID { get; set; }
        string ConfigClass { get; set; }
        string XValue { get; set; }
    }

    /// <summary>
    /// A program's preferences, which IProvideFilteredForceableCedarDB hands out; no member is called.
    /// </summary>
    public interface IProgramPreferences
    {
    }
}
