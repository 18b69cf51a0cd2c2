/*
 * Tests drive CedarDBConfig, reached through a TestSite's Main, against the sample site's Config
 * database, covering loads, saves, deletes, lookup items and the lookup cache. Each test starts
 * from NewSite, which empties the site's ConfigData and UserConfigData rows, then seeds rows
 * either through CedarDBConfig's own save methods or through Sql and Put, which write to the
 * tables directly. Put stamps each row's ModDate from one static counter, so rows written later in
 * a run carry later dates. Assertions check the returned collections and the messages the site
 * raised, matched by their DBIL codes.
 */
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using CodeArchitects.VB6Library;
using ZaltaDex;

namespace TalvaRo.Tests;

// CedarDBConfig's jobs through Main, on the sample site's Config database.
public class ConfigTests
{
    private const string S = TestSite.SITE;
    private const ConfigTableEnum CT = ConfigTableEnum.ConfigTable;
    private const ConfigTableEnum UT = ConfigTableEnum.UserConfigTable;
    /// <summary>
    /// Shared by every test in the class and never reset. Put increments it before each insert, so
    /// the nth row written in a run gets ModDate 2020-01-01 plus n seconds; UserNameAndDatabaseInfo
    /// uses it to predict the newest ModDate.
    /// </summary>
    private static int mlngRowCount;

    // Main for the sample site, its config rows deleted.
    private static TestSite NewSite(out CedarDBConfig db)
    {
        TestSite site = new TestSite();
        db = site.Main.CedarDBConfig;
        // Both tables are emptied for the site before any seeding, so counts and single-record
        // assertions see only the rows this test writes.
        db.DeleteConfigRecords(S);
        db.DeleteUserConfigRecords(S);
        return site;
    }

    // Runs SQL on the Config database as another program would; rows read back as [row][column].
    private static List<object[]> Sql(TestSite site, string strSql, params object[] arrValues)
    {
        using DbConnection cn = UtilityDbFunctions.GetNewConnection(site.Main, site.Main.GetConnectionString_ConfigDB(S), true);
        using DbCommand cmd = cn.CreateCommand();
        cmd.CommandText = strSql;
        // Parameters are named @p0, @p1 and so on in argument order, and each is bound as a
        // string, including Put's numeric counter.
        for (int i = 0; i < arrValues.Length; i++) {cmd.AddNewParameter("@p" + i, DbType.String, -1, arrValues[i]);}
        using DbDataReader dr = cmd.ExecuteReader();
        List<object[]> colRows = new List<object[]>();
        // GetValues fills one array per row; a statement that returns no result set, such as an
        // INSERT or DROP, leaves the list empty, so the same helper serves both queries and
        // commands.
        while (dr.Read()) {object[] arrRow = new object[dr.FieldCount]; dr.GetValues(arrRow); colRows.Add(arrRow);}
        return colRows;
    }

    // A row written straight into ConfigData or UserConfigData, each one a second later than the last; its GUID.
    private static string Put(TestSite site, string strTable, string strClass, string strXValue)
    {
        string strGUID = Guid.NewGuid().ToString();
        // The counter is incremented before use, so the third Put of a run stores ModDate
        // 2020-01-01 00:00:03.
        Sql(site, "INSERT INTO " + strTable + " (RecordID, SiteID, ConfigClass, XValue, ModDate) VALUES (@p0, @p1, @p2, @p3, DATE_ADD('2020-01-01', INTERVAL @p4 SECOND))",
            strGUID, S, strClass, strXValue, ++mlngRowCount);
        return strGUID;
    }

    private static void PutAll(TestSite site, params (string strClass, string strXValue)[] arrRows)
    {
        // Rows go only into ConfigData, in the given order, so each later row also has a later
        // ModDate.
        foreach (var row in arrRows) {Put(site, "ConfigData", row.strClass, row.strXValue);}
    }

    private static T Record<T>(T objRecord, Main objMain, string strXValue) where T : ConfigXValueRecord
    {
        // The record is filled from the XValue first and only then given the sample site's ID; the
        // same object is returned for use inline.
        objRecord.SetupInstanceUsingXValue(objMain, strXValue);
        objRecord.SiteID = S;
        return objRecord;
    }

    [Fact]
    public void EachFixedClassLoadsItsRecords()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        string strGUID = Put(site, "ConfigData", "C5IODEVICE", "<DeviceID>2</DeviceID>");
        PutAll(site,
            ("C5IOBLOCK", "<BlockID>3</BlockID><DeviceID>2</DeviceID>"),
            ("C5IOCHANNEL", "<ChannelID>21</ChannelID><DeviceID>2</DeviceID>"),
            ("C6IODEVICE", "<DeviceID>6</DeviceID>"),
            ("C6IOCHANNEL", "<ChannelID>61</ChannelID>"),
            ("C5PARAMETERDEF", "<PID>1000000</PID><ParamType>0</ParamType><ParamName>Boiler 1</ParamName>"),
            ("C5PARAMETERDEF", "<PID>1000045</PID><ParamType>2</ParamType><ParamName>NOx</ParamName><Units>ppm</Units>"),
            ("C5UIVIEW", "<ViewID>7</ViewID>"),
            ("C5RPTDEF2", "<ReportID>10</ReportID>"),
            ("C5RPTDEF2CACHED", "<ReportID>2</ReportID>"),
            ("C5RPTDEF2CUSTOM", "<ReportID>8</ReportID>"),
            ("C5PROCESSANDMONITORCODES", "<CodeNumber>9</CodeNumber>"),
            ("C5OPCDEF", "<Tagname>T1</Tagname>"),
            ("C5ALBERTAER2", "<ApprovalID>12</ApprovalID><StationID>3</StationID><ReportVMVCode>4</ReportVMVCode><ReportSamplingCodes>AB</ReportSamplingCodes>"),
            ("C7mRECLAIM", "<FacilityID>F</FacilityID><DeviceID>D</DeviceID><RecordType>R</RecordType><EmissionPID>3000045</EmissionPID>"),
            ("C5EADReport", "<ProjectName>P</ProjectName><StationID>5</StationID><ParamNumber>2</ParamNumber><Resolution>60</Resolution>"),
            ("C5PADEPEDR", "<RecordType>R</RecordType><SourceText>S</SourceText>"));
        foreach (string strClass in new[] {"C5BREEZEECMPS", "C5AlbertaER2Ambient", "C5NJEEMPR", "C5UDAQER"}) {Put(site, "ConfigData", strClass, "<X>1</X>");}
        string strCachedGUID = Put(site, "UserConfigData", "CFGCACHE", "<A>1</A>");

        // Fixed-class collections are keyed by "K" plus the record's ID, so DeviceID 2 gives "K2",
        // and the loaded record's GUID is the RecordID that Put wrote.
        Assert.Equal(strGUID, ((ConfigIos2Device)db.GetIOS2DeviceRecords(S)["K2"]).RecordGUID);
        // Channel collections use "C" instead of "K", so ChannelID 21 gives "C21".
        Assert.True(db.GetIOS2BlockRecords(S).Contains("K3") && db.GetIOS2ChannelRecords(S).Contains("C21"));
        Assert.True(db.GetIOS6DeviceRecords(S).Contains("K6") && db.GetIOS6ChannelRecords(S).Contains("C61"));
        Assert.Equal(2, db.GetParameterDefRecords(S).Count);
        // Passing ParamType 2 leaves only the NOx definition of the two loaded above.
        Assert.Equal("NOx", Assert.Single(db.GetParameterDefRecords2(S, 2)).Value.ParamName);
        // The Units node is not known to the loader, but the record still loads; the warning
        // counts one such node.
        Assert.True(site.Raised("DBIL-0501: unknown node 'Units' was found 1 times"));
        Assert.Equal("Boiler 1", db.GetUnitName(S, 1));
        // Unit 2 has no definition row, so the default name "Unit 2" comes back instead of an
        // error.
        Assert.Equal("Unit 2", db.GetUnitName(S, 2));
        Assert.True(db.GetUIViewRecords(S).Contains("K7") && db.GetRptDef2CustomRecords(S).Contains("K8"));
        // The plain class holds only report 10; the cached class's report 2 joins only in the next
        // call.
        Assert.Equal(1, db.GetRptDef2Records(S, CT).Count);
        Collection6 colReports = db.GetRptDef2RecordsWithCacheRecords(S, CT);
        // The merged list is in ReportID order, 2 before 10, and the cached row keeps the ModDate
        // that Put gave it.
        Assert.Equal(new[] {2, 10}, colReports.ToList<ConfigRptDef2>().Select(r => r.ReportID));
        Assert.Equal(2020, ((ConfigRptDef2)colReports["K2"]).RecordModDate.Year);
        Assert.Equal(0, db.GetRptDef2HighestUsedItemDefId(S, CT));
        Assert.True(db.GetPcmcRecords(S).Contains("K9") && db.GetOpcDefRecords(S).Contains("KT1"));
        // Multi-field classes build their keys by joining several nodes, for example ApprovalID,
        // StationID, ReportVMVCode and ReportSamplingCodes joined with dots give "K12.3.4.AB".
        Assert.True(db.GetAlbertaER2Records(S).Contains("K12.3.4.AB") && db.GetRECLAIMConfigRecords(S).Contains("F,D,R,3-45"));
        Assert.True(db.GetEADReportRecords(S).Contains("KP_5_2_60") && db.GetPADEPRecords(S).Contains("KR_S"));
        Assert.Single(db.GetBreezeECMPSRecords(S));
        Assert.Single(db.GetAlbertaER2AmbientRecords(S));
        Assert.Single(db.GetNJEEMPRRecords(S));
        Assert.Single(db.GetUDAQERRecords(S));
        // The collection is read at index 1 for its first item.
        ConfigCachedXml objCached = (ConfigCachedXml)db.GetUserConfigCachedXmlRecords(S, "CFGCACHE")[1];
        Assert.Equal(("<A>1</A>", "CFGCACHE", strCachedGUID), (objCached.XValue, objCached.ConfigClass, objCached.RecordGUID));
        // Every message raised in this test must be the unknown-node warning above.
        Assert.DoesNotContain(site.Msgs, m => !m.Contains("DBIL-0501"));
    }

    [Fact]
    public void MergedChannelListPrefersIOS6AndSkipsOverriddenIOS2Devices()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        PutAll(site,
            ("C5IODEVICE", "<DeviceID>1</DeviceID>"),
            ("C5IODEVICE", "<DeviceID>2</DeviceID>"),
            ("C6IODEVICE", "<DeviceID>2</DeviceID>"),
            ("C6IOCHANNEL", "<ChannelID>61</ChannelID>"),
            ("C5IOBLOCK", "<BlockID>1</BlockID><DeviceID>1</DeviceID><ImplicitChannelID>11</ImplicitChannelID>"),
            ("C5IOBLOCK", "<BlockID>2</BlockID><DeviceID>1</DeviceID><ImplicitChannelID>0</ImplicitChannelID>"),
            ("C5IOBLOCK", "<BlockID>3</BlockID><DeviceID>2</DeviceID><ImplicitChannelID>12</ImplicitChannelID>"),
            ("C5IOCHANNEL", "<ChannelID>13</ChannelID><DeviceID>1</DeviceID>"),
            ("C5IOCHANNEL", "<ChannelID>61</ChannelID><DeviceID>1</DeviceID>"));

        Collection6 col = db.GetIOSXChannelInfo(S);

        // With IOS2 devices 1 and 2 and IOS6 device 2, the list holds IOS6 channel 61 first, then
        // block 1's implicit channel 11, then IOS2 channel 13. Block 3's channel 12 is left out
        // because its device 2 is also an IOS6 device, block 2's implicit ID 0 yields no channel,
        // and IOS2 channel 61 does not appear a second time.
        Assert.Equal(new[] {61, 11, 13}, col.ToList<ConfigIosXChannelInfo>().Select(c => c.ChannelID));
        Assert.True(site.Raised("DBIL-0457"));
    }

    [Fact]
    public void SavedRecordsAreFoundAgainAndDeleted()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        ConfigRptDef2 objReport = Record(new ConfigRptDef2(), site.Main, "<ReportID>4</ReportID><Title>A</Title>");
        Assert.True(db.SaveRptDef2Record(objReport, CT));
        ConfigRptDef2 objSameID = Record(new ConfigRptDef2(), site.Main, "<ReportID>4</ReportID><Title>B</Title>");
        // A second report with the same ReportID updates the first one's row instead of adding
        // one, so both objects end up with the same GUID.
        Assert.True(db.SaveRptDef2Record(objSameID, CT));
        Assert.Equal(objReport.RecordGUID, objSameID.RecordGUID);
        ConfigRptDef2 objLoaded = (ConfigRptDef2)db.GetRptDef2Records(S, CT)["K4"];
        // GetXml returns the XValue of the second save, and the class comes back without any
        // suffix.
        Assert.Equal(("<ReportID>4</ReportID><Title>B</Title>", "C5RPTDEF2"), (objLoaded.GetXml(), objLoaded.RecordConfigClass));
        Assert.True(db.DeleteRptDef2Record(objLoaded, CT));
        Assert.Equal(0, db.GetRptDef2Records(S, CT).Count);

        Assert.True(db.SaveAnalyzerConstantRecord(Record(new ConfigAnalyzerConstant(), site.Main, "<RecordID>5</RecordID>")));
        Assert.True(db.SaveAnalyzerConstantRecord(Record(new ConfigAnalyzerConstant(), site.Main, "<RecordID>6</RecordID>")));
        Assert.Equal(2, db.GetAnalyzerConstantRecords(S).Count);
        // The overload that takes an ID filters the records down to RecordID 6.
        Assert.True(db.GetAnalyzerConstantRecords(S, 6).Contains("K6"));

        ConfigAutoReport objAuto = Record(new ConfigAutoReport(), site.Main, "<Name>daily</Name>");
        Assert.True(db.SaveAutoReportRecord(objAuto));
        // Auto-report records are keyed by their RecordGUID, which the save filled in.
        Assert.True(db.GetAutoReportRecords(S).Contains(objAuto.RecordGUID));
        Assert.True(db.DeleteAutoReportRecord(objAuto));
        Assert.Equal(0, db.GetAutoReportRecords(S).Count);

        ConfigCachedXml objEntry = new ConfigCachedXml {SiteID = S, ConfigClass = "CFGENTRY", XValue = "<A>1</A>"};
        Assert.True(db.SaveUserConfigEntry(objEntry));
        // SaveUserConfigEntry assigns the GUID that reading the class back returns.
        Assert.Equal(objEntry.RecordGUID, ((ConfigCachedXml)db.GetUserConfigCachedXmlRecords(S, "CFGENTRY")[1]).RecordGUID);
        Assert.True(db.DeleteUserConfigEntry(objEntry));
        Assert.Equal(0, db.GetUserConfigCachedXmlRecords(S, "CFGENTRY").Count);

        Assert.True(db.SaveIO2DeviceConfigRecord(S, Record(new ConfigIos2Device(), site.Main, "<DeviceID>3</DeviceID>")));
        Assert.True(db.GetIOS2DeviceRecords(S).Contains("K3"));
        // The device is deleted by naming its class, the value 3 and the DeviceID node, not by its
        // GUID.
        Assert.True(db.DeleteConfigRecord(S, CT, "C5IODEVICE", "", true, "3", "DeviceID"));
        Assert.Equal(0, db.GetIOS2DeviceRecords(S).Count);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void ReasonsActionsAndCustomTextsLoadAndNeedASiteID()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        string strGUID = Put(site, "ConfigData", "C5REASON", "<Text>Maintenance</Text>");
        Put(site, "ConfigData", "C5ACTION", "<Text>Calibrate</Text>");
        Put(site, "ConfigData", "C5EVENTCUSTOMTEXT", "<Text>Custom</Text>");

        Collection6 col = db.GetReasonAndActionRecords(S);
        ConfigReasonAndAction objReason = (ConfigReasonAndAction)col[1];
        // C5REASON and C5ACTION rows share one collection, and the reason written first is at
        // index 1 with the GUID and XValue that Put stored.
        Assert.Equal((2, strGUID, S, "C5REASON", "<Text>Maintenance</Text>"), (col.Count, objReason.RecordGUID, objReason.SiteID, objReason.ConfigClass, objReason.XValue));
        Assert.Equal("<Text>Custom</Text>", ((ConfigEventCustomText)db.GetEventCustomTextRecords(S)[1]).XValue);

        Assert.Null(db.GetReasonAndActionRecords(""));
        // An empty site ID makes both readers return null instead of a collection, raising the two
        // codes checked next.
        Assert.Null(db.GetEventCustomTextRecords(""));
        Assert.True(site.Raised("DBIL-0228") && site.Raised("DBIL-0516"));
    }

    [Fact]
    public void LookupItemsAreReadSavedInBatchAndDeleted()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        const string C = "C5LOOKUPTEST";
        Assert.True(db.SaveLookupValue3(S, UT, C, "Color", "red", "", true, false));
        Assert.True(db.SaveLookupValue3(S, UT, C, "Color", "blue & grey", "", true, false));
        Assert.True(db.SaveLookupValue3(S, UT, C, "R&D <x>", "M", "size", true, false));
        Assert.True(db.SaveLookupValue3(S, UT, C, "R&D <x>", "L", "size", true, true));
        // Four saves over two item names leave two rows, and only the row last saved with the
        // final flag true has MustPropagateToOtherDas set, giving "2,1".
        Assert.Equal("2,1", Sql(site, "SELECT CONCAT(COUNT(*), ',', SUM(MustPropagateToOtherDas)) FROM UserConfigData WHERE SiteID = @p0", S)[0][0]);
        ConfigLookupItem objColor = db.GetLookupRecord(S, UT, C, "Color");
        // Values holding &, < and > are read back exactly as saved.
        Assert.Equal("blue & grey", objColor.ItemValue);
        Assert.NotEqual(DateTime.MinValue, objColor.ItemModDate);
        // A missing item comes back as a record holding the default value passed in.
        Assert.Equal("none", db.GetLookupRecord(S, UT, C, "Shape", "none").ItemValue);
        objColor.ItemValue = "green";
        Assert.True(db.SaveLookupRecord(UT, C, objColor));

        Collection6 col = db.GetLookupRecords(S, UT, C);
        ((ConfigLookupItem)col["R&D <x>"]).ItemValue = "<XL>";
        ((ConfigLookupItem)col["Color"]).SetMustPropagateToOtherDas();
        col.Add(new ConfigLookupItem {SiteID = S, ItemName = "Shape", ItemValue = "round"}, "Shape");
        // One call saves an edited value, a newly set propagation flag and an added item together.
        Assert.True(db.SaveUserConfigLookupItems(S, UT, C, col));
        Assert.Equal(new[] {"Color=green", "R&D <x>=<XL>", "Shape=round"}, db.GetLookupRecordsAsList(S, UT, C).Select(i => i.ItemName + "=" + i.ItemValue).Order());
        // Changing ItemValue in the batch keeps the description saved earlier.
        Assert.Equal("size", db.GetLookupRecord(S, UT, C, "R&D <x>").ItemDescription);
        Assert.Equal("green", Sql(site, "SELECT ExtractValue(XValue, '/ItemValue') FROM UserConfigData WHERE MustPropagateToOtherDas")[0][0]);

        // The delete returns the number of rows it removed.
        Assert.Equal(1, db.DeleteUserConfigLookupRecord(S, C, "Shape"));
        Assert.Equal(2, db.GetLookupRecords(S, UT, C).Count);
        Assert.True(db.SaveLookupValue3(S, CT, "C5LOOKUP", "Mode", "auto", "", true, false));
        Assert.Equal("auto", db.GetLookupRecord(S, CT, "C5LOOKUP", "Mode").ItemValue);
        Assert.Empty(site.Msgs);

        // A failed batch save keeps the propagation flags.
        ConfigLookupItem objBad = new ConfigLookupItem {SiteID = S, ItemName = "Bad", RecordGUID = new string('9', 40)};
        objBad.SetMustPropagateToOtherDas();
        col.Add(objBad, "Bad");
        Assert.False(db.SaveUserConfigLookupItems(S, UT, C, col));
        // After the failed save the item still has MustPropagateToOtherDas set.
        Assert.True(objBad.MustPropagateToOtherDas && site.Raised("DBIL-0625"));
    }

    [Fact]
    public void LookupRulesPrefixAndDuplicateNames()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        Assert.True(db.SaveLookupValue3(S, UT, "USERLIST", "A", "1", "", true, false));
        Assert.Equal("1", db.GetLookupRecord(S, UT, "USERLIST", "A").ItemValue);
        // A class name without the C5 prefix used elsewhere still saves and reads back, but raises
        // DBIL-0350 and DBIL-0353.
        Assert.True(site.Raised("DBIL-0350") && site.Raised("DBIL-0353"));
        // A batch save to that class is refused with DBIL-0351.
        Assert.False(db.SaveUserConfigLookupItems(S, UT, "USERLIST", db.GetLookupRecords(S, UT, "USERLIST")));
        Assert.True(site.Raised("DBIL-0351"));

        Put(site, "UserConfigData", "C5LOOKUPDUP", "<ItemName>D</ItemName><ItemValue>first</ItemValue>");
        Put(site, "UserConfigData", "C5LOOKUPDUP", "<ItemName>D</ItemName><ItemValue>second</ItemValue>");
        // Of two rows with the same ItemName, the one written first, which also has the earlier
        // ModDate, is kept.
        Assert.Equal("first", ((ConfigLookupItem)Assert.Single(db.GetLookupRecords(S, UT, "C5LOOKUPDUP"))).ItemValue);
        Assert.True(site.Raised("DBIL-0758: Found 1 duplicate 'C5LOOKUPDUP' records"));
    }

    [Fact]
    public void LookupCacheHoldsChangesUntilSavedAndSavesThemAtTeardown()
    {
        const string C = "C5LOOKUPCACHE";
        using (TestSite site = NewSite(out CedarDBConfig db))
        {
            ConfigLookupCache cache = db.LookupCache;
            db.SaveLookupValue3(S, UT, C, "A", "1", "", true, false);
            Assert.Equal("1", cache.GetLookupRecord(S, UT, C, "A").ItemValue);
            // Changes made through the cache reach only the cache until SaveChanges; the final
            // flag again marks the item for propagation.
            cache.SaveLookupValue3(S, UT, C, "A", "2", "", true, true);
            cache.SaveLookupValue3(S, UT, C, "B", "3", "", true, true);
            cache.SaveLookupValue3(S, UT, C, "C", "4", "", true, false);
            Assert.True(cache.IsDirty(S, UT, C));
            // The cache returns its unsaved 2 while the database still holds the 1 written before.
            Assert.Equal(("2", "1"), (cache.GetLookupRecord(S, UT, C, "A").ItemValue, db.GetLookupRecord(S, UT, C, "A").ItemValue));
            Assert.True(cache.SaveChanges(S, UT, C));
            Assert.False(cache.IsDirty(S, UT, C));
            Assert.Equal(("2", "3"), (db.GetLookupRecord(S, UT, C, "A").ItemValue, db.GetLookupRecord(S, UT, C, "B").ItemValue));
            // Only A and B were saved with the propagation flag, so C is missing from the list,
            // which is sorted by name.
            Assert.Equal("A,B", Sql(site, "SELECT GROUP_CONCAT(ExtractValue(XValue, '/ItemName') ORDER BY 1) FROM UserConfigData WHERE ConfigClass = @p0 AND MustPropagateToOtherDas", C)[0][0]);

            cache.SaveLookupValue3(S, UT, C, "A", "9", "", false, false);
            // With its first flag false, the change does not mark the cache dirty.
            Assert.False(cache.IsDirty(S, UT, C));

            db.DeleteUserConfigLookupRecord(S, C, "B");
            // Deletes made through CedarDBConfig do not reach the cache, which still holds A, B
            // and C until it is refreshed.
            Assert.Equal(3, cache.GetLookupRecords(S, UT, C).Count);
            cache.RefreshCache(S, UT, C);
            Assert.Equal(2, cache.GetLookupRecords(S, UT, C).Count);
            db.DeleteUserConfigLookupRecord(S, C, "C");
            cache.RefreshAllCaches();
            Assert.Equal(1, cache.GetLookupRecords(S, UT, C).Count);
            db.DeleteUserConfigLookupRecord(S, C, "A");
            cache.ClearCache(S, UT, C);
            // After ClearCache the deleted item is read anew and comes back with an empty value.
            Assert.Equal("", cache.GetLookupRecord(S, UT, C, "A").ItemValue);

            // This change is left unsaved when the site is disposed.
            cache.SaveLookupValue3(S, UT, C, "T", "5", "", true, false);
        }
        using TestSite site2 = new TestSite();
        // A fresh TestSite reads 5 from the database, so disposing the first site saved the
        // pending cache change.
        Assert.Equal("5", site2.Main.CedarDBConfig.GetLookupRecord(S, UT, C, "T").ItemValue);
    }

    [Fact]
    public void SiteWideDeletesCountTheRows()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        Put(site, "ConfigData", "C5UIVIEW", "<ViewID>1</ViewID>");
        Put(site, "ConfigData", "C5UIVIEW", "<ViewID>2</ViewID>");
        Put(site, "UserConfigData", "CFGCACHE", "<A>1</A>");

        // Each delete returns its row count as a decimal: two ConfigData rows, one UserConfigData
        // row, and then zero because the first call already removed them.
        Assert.Equal((2m, 1m, 0m), (db.DeleteConfigRecords(S), db.DeleteUserConfigRecords(S), db.DeleteConfigRecords(S)));
    }

    [Fact]
    public void UserNameAndDatabaseInfo()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        Put(site, "ConfigData", "C5UIVIEW", "<ViewID>1</ViewID>");

        Assert.Equal(("talvaro", "talvaro"), (db.GetUserName(S), db.GetUserNameNonCached(S)));
        Assert.Equal("TalvaRoConfig", db.GetDBInfo(S)["DatabaseName"]);
        CedarDBConfigInfo objInfo = db.GetCedarDBConfigInfo(S);
        // The newest ModDate is that of the row just Put, 2020-01-01 plus the counter's current
        // value in seconds.
        Assert.Equal((false, new DateTime(2020, 1, 1).AddSeconds(mlngRowCount)), (objInfo.AcctTableExists, objInfo.ConfigDataLatestModDate));
    }

    [Fact]
    public void LanguageSuffixSeparatesTheConfigClasses()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        string strFile = Path.Combine(Path.GetTempPath(), "talvaro-config-de.sites.xml");
        // A second Main is built from a copy of the default settings file with LanguageID set to
        // "DE".
        File.WriteAllText(strFile, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, Main.DEFAULT_SETTINGS_FILE)).Replace("LanguageID=\"\"", "LanguageID=\"DE\""));
        using Main objMainDE = new Main(strFile);
        CedarDBConfig dbDE = objMainDE.CedarDBConfig;
        Put(site, "ConfigData", "C5IODEVICE!DE", "<DeviceID>1</DeviceID>");
        Put(site, "ConfigData", "C5IODEVICE", "<DeviceID>2</DeviceID>");

        // The DE instance reads only classes with the "!DE" suffix, so only device 1 loads.
        Assert.True(Assert.Single(dbDE.GetIOS2DeviceRecords(S).ToList<ConfigIos2Device>()).DeviceID == 1);
        Assert.True(dbDE.SaveRptDef2Record(Record(new ConfigRptDef2(), objMainDE, "<ReportID>3</ReportID>"), CT));
        // A DE save is stored under the suffixed class, yet RecordConfigClass reports the class
        // without the suffix.
        Assert.Equal("C5RPTDEF2", ((ConfigRptDef2)dbDE.GetRptDef2Records(S, CT)["K3"]).RecordConfigClass);
        // The default-language instance does not see the report saved by the DE instance.
        Assert.Equal(0, db.GetRptDef2Records(S, CT).Count);
        Assert.Equal("C5RPTDEF2!DE", Sql(site, "SELECT ConfigClass FROM ConfigData WHERE ExtractValue(XValue, '/ReportID') = '3'")[0][0]);
    }

    [Fact]
    public void TwoRecordsWithOneIDKeepTheFirstAndReportIt()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        Put(site, "ConfigData", "C5UIVIEW", "<ViewID>5</ViewID><Name>a</Name>");
        Put(site, "ConfigData", "C5UIVIEW", "<ViewID>5</ViewID><Name>b</Name>");

        Assert.Equal(1, db.GetUIViewRecords(S).Count);
        // The first of two rows with the same ViewID is loaded, and the clash is reported.
        Assert.True(site.Raised("DBIL-0043: Cannot load C5UIVIEW record (ID=5); multiple records have the same ID"));
    }

    [Fact]
    public void SaveFailsWhenTheProcedureReturnsNoRow()
    {
        using TestSite site = NewSite(out CedarDBConfig db);
        // Column 2 of SHOW CREATE PROCEDURE holds the CREATE statement; removing the DEFINER
        // clause lets it be recreated under the connecting account.
        string strCreate = Regex.Replace((string)Sql(site, "SHOW CREATE PROCEDURE csp_UpdateConfigEntry")[0][2], @"DEFINER=\S+ ", "");
        Sql(site, "DROP PROCEDURE csp_UpdateConfigEntry");
        try
        {
            // The copy keeps the parameter list but has an empty body, so the procedure returns no
            // row and the save must report failure.
            Sql(site, strCreate.Substring(0, strCreate.IndexOf("BEGIN")) + "BEGIN END");
            Assert.False(db.SaveRptDef2Record(Record(new ConfigRptDef2(), site.Main, "<ReportID>1</ReportID>"), CT));
            Assert.True(site.Raised("DBIL-0295"));
        }
        finally
        {
            Sql(site, "DROP PROCEDURE csp_UpdateConfigEntry");
            // The original is restored even when an assertion fails; setting the session's
            // sql_mode to the global one first makes the restored procedure record that mode, as
            // MySQL stores each procedure's sql_mode at creation.
            Sql(site, "SET SESSION sql_mode = @@GLOBAL.sql_mode; " + strCreate);
        }
    }
}
