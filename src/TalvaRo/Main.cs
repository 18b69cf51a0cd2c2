using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using C7mMsgs;

namespace TalvaRo
{
    /// <summary>
    /// What a calling program creates. Main reads the sites' settings (the five connection strings
    /// and the language ID of each site ID), passes every message of the library on through
    /// MsgRaised, and creates, sets up and hands out one class per database.
    /// </summary>
    public class Main : IRaiseMsg, IDisposable
    {
        public const string DEFAULT_SETTINGS_FILE = "TalvaRo.sites.xml";

        private readonly Dictionary<string, XmlElement> mdictSites = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, ICedarDB> mdictDBs = new Dictionary<Type, ICedarDB>();

        public event Action<MsgTypeEnum, string> MsgRaised;

        public Main() : this(Path.Combine(AppContext.BaseDirectory, DEFAULT_SETTINGS_FILE))
        {
        }

        public Main(string strSettingsFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(strSettingsFile);
            foreach (XmlElement objSite in doc.DocumentElement.SelectNodes("Site"))
            {
                mdictSites[objSite.GetAttribute("ID")] = objSite;
            }
        }

        public void RaiseMsg(MsgTypeEnum lngMsgType, string strMsg)
        {
            MsgRaised?.Invoke(lngMsgType, strMsg);
        }

        public void RaiseMsg(ErrorType lngErrorType, string strMsg)
        {
            RaiseMsg(MsgTypeEnum.ErrorMsg, strMsg);
        }

        public string GetConnectionString_ConfigDB(string strSiteID) {return GetSiteSetting(strSiteID, "ConfigDB", true);}
        public string GetConnectionString_DataDB(string strSiteID) {return GetSiteSetting(strSiteID, "DataDB", true);}
        public string GetConnectionString_DataShortTermDB(string strSiteID) {return GetSiteSetting(strSiteID, "DataShortTermDB", true);}
        public string GetConnectionString_RealtimeDB(string strSiteID) {return GetSiteSetting(strSiteID, "RealtimeDB", true);}
        public string GetConnectionString_RealtimeDB(string strSiteID, bool blnAllowMsgs) {return GetSiteSetting(strSiteID, "RealtimeDB", blnAllowMsgs);}
        public string GetConnectionString_AlarmsDB(string strSiteID) {return GetSiteSetting(strSiteID, "AlarmsDB", true);}

        public string GetLanguageID(string strSiteID)
        {
            return mdictSites.TryGetValue(strSiteID ?? "", out XmlElement objSite) ? objSite.GetAttribute("LanguageID") : "";
        }

        /// <summary>
        /// "" for a site ID the settings do not name, which the connection helpers then report as a
        /// blank connection string.
        /// </summary>
        private string GetSiteSetting(string strSiteID, string strName, bool blnAllowMsgs)
        {
            if (mdictSites.TryGetValue(strSiteID ?? "", out XmlElement objSite))
            {
                return objSite.SelectSingleNode(strName)?.InnerText.Trim() ?? "";
            }
            if (blnAllowMsgs) {RaiseMsg(MsgTypeEnum.ErrorMsg, "DBIL-1301: No settings for site '" + strSiteID + "'");}
            return "";
        }

        // The database classes: each is created and set up on its first use, and torn down by Teardown.
        public CedarDBConfig CedarDBConfig {get {return GetDB(() => new CedarDBConfig());}}
        public CedarDBAlarms CedarDBAlarms {get {return GetDB(() => new CedarDBAlarms());}}
        public CedarDBData CedarDBData {get {return GetDB(() => new CedarDBData());}}
        public CedarDBDataShortTerm CedarDBDataShortTerm {get {return GetDB(() => new CedarDBDataShortTerm());}}
        public CedarDBRealtime CedarDBRealtime {get {return GetDB(() => new CedarDBRealtime());}}

        private T GetDB<T>(Func<T> fnCreate) where T : class, ICedarDB
        {
            if (!mdictDBs.TryGetValue(typeof(T), out ICedarDB objDB))
            {
                objDB = fnCreate();
                objDB.Setup(this);
                mdictDBs[typeof(T)] = objDB;
            }
            return (T)objDB;
        }

        public void Teardown()
        {
            foreach (ICedarDB objDB in mdictDBs.Values) {objDB.Teardown();}
            mdictDBs.Clear();
        }

        public void Dispose()
        {
            Teardown();
        }
    }
}
