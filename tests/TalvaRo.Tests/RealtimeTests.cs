/*
 * Exercises CedarDBRealtime, the site's realtime database object: current data and history, health
 * items, current IO, UI records and definitions, messages, the clock, user and database info, and
 * resync. Each test clears the tables it uses for S, writes single rows and XML batches, then
 * reads them back as 1-based collections keyed by ID or as 0-based row sets. Tests then assert
 * that site.Msgs is empty or holds an expected code. Responses re-reads a message's state and
 * responses from the database, and CountRows counts a table's rows for S.
 */
using System.Data;
using System.Data.Common;
using CodeArchitects.VB6Library;
using ZaltaDex;

namespace TalvaRo.Tests;

public class RealtimeTests
{
    private const string S = TestSite.SITE;
    /// <summary>
    /// All timestamps are T0 plus minutes, hours or days, so expected values equal what was
    /// written.
    /// </summary>
    private static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 0, 0);

    [Fact]
    public void CurrentDataIsWrittenReadAndClearedAndOnlyAskedForValuesReachHistory()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        // Starts with empty current and history tables so the counts below see only this test's
        // rows.
        Assert.True(db.ClearCurrentData(S, S) && db.ClearHistoryData(S, S));
        // The last argument true, with a history stamp, is what sends this value to history; the
        // next write passes false.
        Assert.True(db.UpdateCurrentData(S, 8101, "MIN", T0, 1.5m, 2, "F", "<TextValue>on</TextValue>", T0.AddMinutes(1), true));
        Assert.True(db.UpdateCurrentData(S, 8101, "MIN", T0.AddMinutes(1), 2.5m, 3, "", "", VB6Helpers.EmptyDate, false));
        // xv is escaped twice: the attribute decodes to a TextValue holding "a &amp; b", whose
        // text is "a & b".
        Assert.True(db.UpdateCurrentDataMultiple(S, "<DP tag=\"8102\" it=\"MIN\" ts=\"2024-03-01 10:02:00\" nv=\"7.25\" mc=\"1\" fl=\"\" xv=\"&lt;TextValue&gt;a &amp;amp; b&lt;/TextValue&gt;\"/>", T0));

        var colCurrent = db.GetCurrentData(S);
        // 8101's second write replaced its first, so there are two rows, one per tag.
        Assert.Equal(2, colCurrent.Count);
        var dp = (RealtimeCurrentDataBasic)colCurrent[1];
        Assert.Equal((8101, "MIN", T0.AddMinutes(1), 2.5m, 3), (dp.TagID, dp.IntervalType, dp.TStamp, (decimal)dp.NValue, Convert.ToInt32(dp.MC)));
        var dp2 = (RealtimeCurrentDataBasic)colCurrent[2];
        // The text accessors are called with null for Main here.
        Assert.Equal("a & b", dp2.get_TextValue(null));
        dp2.set_TextValue(null, "off");
        Assert.Equal("off", dp2.get_TextValue(null));
        dp2.XValue = "<Data><TextValue>old</TextValue></Data>";
        dp2.set_TextValue(null, "new");
        Assert.Equal("<Data><TextValue>new</TextValue></Data>", dp2.XValue);

        // The tags are given as one comma-separated string; only the write asked for history is
        // there, with its text "on".
        var colHistory = db.GetHistoryData(S, "8101, 8102", "MIN", T0, T0.AddHours(1));
        Assert.Single(colHistory);
        Assert.Equal("on", ((RealtimeCurrentDataBasic)colHistory[1]).get_TextValue(null));

        decimal decCount = 0;
        // Set to 5 so the assertion shows the call resets it; decCount comes back as 1, the one
        // history row stamped before T0 plus a second.
        int lngDeadlocks = 5;
        Assert.True(db.DeleteOldHistoryData(S, T0.AddSeconds(1), ref decCount, ref lngDeadlocks));
        Assert.Equal((1m, 0), (decCount, lngDeadlocks));
        Assert.True(db.ClearCurrentData(S, S));
        Assert.Equal(0, db.GetCurrentData(S).Count);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void CurrentHealthReadsTheHealthNodesCurrentHealthFunctionsBuilds()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        // The Stale item's last argument 1 and the 1.1 s sleep below make it read not OK although
        // it was written Healthy.
        string strXml = CurrentHealthFunctions.CreateCurrentHealthUpdateXmlNode("IOSx.AutoOutputsEnabled", true, HealthStatusEnum.Healthy, "", 60)
            + CurrentHealthFunctions.CreateCurrentHealthUpdateXmlNode("RtTest.Pump", false, HealthStatusEnum.Unknown, "a<b & c", 0)
            + CurrentHealthFunctions.CreateCurrentHealthUpdateXmlNode("RtTest.Stale", false, HealthStatusEnum.Healthy, "", 1);
        Assert.True(db.UpdateCurrentHealthMultiple(S, strXml));
        Thread.Sleep(1100);

        var colHealth = db.GetCurrentHealthBasic(S);
        Assert.False(((RealtimeCurrentHealthBasic)colHealth["RtTest.Stale"]).IsOk);
        var objPump = (RealtimeCurrentHealthBasic)colHealth["RtTest.Pump"];
        // Unknown status reads as not OK, and the value with < and & comes back unchanged.
        Assert.Equal((false, "a<b & c"), (objPump.IsOk, objPump.ItemValue));
        Assert.True(((RealtimeCurrentHealthBasic)colHealth["IOSx.AutoOutputsEnabled"]).IsOk);
        // The auto-output state follows the IOSx.AutoOutputsEnabled health item.
        Assert.True(db.GetCylinderCoordinatorAutoOutputEnabledState(S));

        // Rewriting that item as UnHealthy turns the state to false.
        Assert.True(db.UpdateCurrentHealthMultiple(S, CurrentHealthFunctions.CreateCurrentHealthUpdateXmlNode("IOSx.AutoOutputsEnabled", true, HealthStatusEnum.UnHealthy, "", 60)));
        Assert.False(db.GetCylinderCoordinatorAutoOutputEnabledState(S));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void CurrentIOIsWrittenAndReadAsRecordsAndRowSets()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearCurrentIO(S, S));
        Assert.True(db.UpdateCurrentIO(S, "IO1", false, T0, 1.25m, "<a/>"));
        // IO3 is an HDR row at 10:05; IO2 is a normal row at 09:00, before T0.
        Assert.True(db.UpdateCurrentIOMultiple(S, "<IO id=\"IO3\" hdr=\"1\" ts=\"2024-03-01 10:05:00\" nv=\"7\"/><IO id=\"IO2\" ts=\"2024-03-01 09:00:00\" nv=\"8\"/>"));

        // With false only the normal rows IO1 and IO2 come back; the row set with true below holds
        // all three.
        var col = db.GetCurrentIORecords(S, false);
        Assert.Equal(2, col.Count);
        var io = (RealtimeCurrentIO)col["IO1"];
        // A normal row has no RecordGUID here, while the row set gives "" for the same row.
        Assert.Equal((S, T0, 1.25m, "<a/>", (string)null), (io.SiteID, io.TStamp, (decimal)io.NValue, io.XValue, io.RecordGUID));
        // With T0 given, IO2 at 09:00 is left out.
        Assert.Equal(new[] {"IO1"}, db.GetCurrentIORecords2(S, false, T0).Cast<RealtimeCurrentIO>().Select(r => r.IOID));

        CurrentIORowSet rs = db.GetCurrentIORowSet(S, true);
        Assert.Equal(3, rs.RowCount);
        Assert.Equal(("IO1", T0, 1.25m, "<a/>", ""), (rs.GetIOID(0), rs.GetTStamp(0), (decimal)rs.GetNValue(0), rs.GetXValue(0), rs.GetRecordGUID(0)));
        // IO1 at 10:00 and IO3 at 10:05 pass the T0 limit; IO2 does not.
        Assert.Equal(2, db.GetCurrentIORowSet2(S, true, T0).RowCount);

        // An HDR update of an IO with a normal row makes that row HDR.
        Assert.True(db.UpdateCurrentIO(S, "IO2", true, T0, 9m, ""));
        // IO2 has left the normal list, so IO1 alone remains.
        Assert.Equal(new[] {"IO1"}, db.GetCurrentIORecords(S, false).Cast<RealtimeCurrentIO>().Select(r => r.IOID));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void CurrentIOByIDListGivesRecordIDsAndOneRowAnIOID()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearCurrentIO(S, S));
        // The second IO1 node is HDR; nodes without ts are still stored.
        Assert.True(db.UpdateCurrentIOMultiple(S, "<IO id=\"IO1\" hdr=\"0\" ts=\"2024-03-01 10:00:00\" nv=\"1\"/><IO id=\"IO1\" hdr=\"1\" nv=\"2\"/><IO id=\"IO2\" nv=\"3\"/><IO id=\"IO3\" nv=\"4\"/>"));

        // IO1's HDR update replaces its normal row.
        var col = db.GetCurrentIORecords3(S, VB6Helpers.EmptyDate, "IO1, IO3", true);
        Assert.Equal(new[] {"IO1", "IO3"}, col.Cast<RealtimeCurrentIO>().Select(r => r.IOID));
        // IO1 reports the HDR value 2, not the normal 1.
        Assert.Equal(2m, ((RealtimeCurrentIO)col["IO1"]).NValue);
        // IO1 is no longer in the normal list, but IO3 is.
        Assert.Equal(new[] {"IO2", "IO3"}, db.GetCurrentIORecords(S, false).Cast<RealtimeCurrentIO>().Select(r => r.IOID));
        Assert.True(Guid.TryParse(((RealtimeCurrentIO)col["IO3"]).RecordGUID, out _));

        CurrentIORowSet rs = db.GetCurrentIORowSet3(S, VB6Helpers.EmptyDate, "IO2", true);
        Assert.Equal(1, rs.RowCount);
        Assert.True(Guid.TryParse(rs.GetRecordGUID(0), out _));
        // An unknown ID gives an empty row set.
        Assert.Equal(0, db.GetCurrentIORowSet3(S, VB6Helpers.EmptyDate, "NOSUCHIO", false).RowCount);
    }

    [Fact]
    public void CurrentUIAndUIDefinitionsAreWrittenReadAndCleared()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearCurrentUI(S, S));
        Assert.True(db.UpdateCurrentUI(S, "Panel", "P1", "Pump", "<x/>"));
        Assert.True(db.UpdateCurrentUIMultiple(S, "<UI cls=\"Trend\" id=\"P1\" name=\"T\"/><UI cls=\"Panel\" id=\"P2\" name=\"Fan\" xv=\"&lt;y/&gt;\"/>"));

        // Only the Panel class is read: P1 and P2, not the Trend row.
        var col = db.GetCurrentUIRecords1(S, "Panel");
        Assert.Equal(2, col.Count);
        var ui = (RealtimeCurrentUI)col["P1"];
        Assert.Equal((S, "Panel", "Pump", "<x/>"), (ui.SiteID, ui.UIClass, ui.ItemName, ui.XValue));
        Assert.True(Guid.TryParse(ui.RecordGUID, out _));
        // IDs not found are skipped; only P2 comes back, with its unescaped XValue.
        var colListed = db.GetCurrentUIRecords2(S, "Panel", "NOSUCHITEM1, NOSUCHITEM2, NOSUCHITEM3, P2");
        Assert.Equal("<y/>", ((RealtimeCurrentUI)Assert.Single(colListed.Cast<object>())).XValue);

        Assert.True(db.ClearUIMCPCDef(S, S) && db.UpdateUIMCPCDefMultiple(S, "<MCPC id=\"M1\" name=\"Mixer\" xv=\"&lt;m/&gt;\"/>"));
        Assert.True(db.ClearUITagDef(S, S) && db.UpdateUITagDefMultiple(S, "<Tag tag=\"8101\" xv=\"&lt;t/&gt;\"/><Tag tag=\"8102\"/>"));
        // CountRows returns strings, so counts compare as "1" and "2".
        Assert.Equal(("1", "2"), (CountRows(site, "UIMCPCDef"), CountRows(site, "UITagDef")));
        Assert.True(db.ClearUITagDef(S, S));
        Assert.Equal("0", CountRows(site, "UITagDef"));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void TheSameUIItemIDInTwoClassesIsReportedOnce()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearCurrentUI(S, S));
        Assert.True(db.UpdateCurrentUIMultiple(S, "<UI cls=\"Panel\" id=\"P1\" name=\"Pump\"/><UI cls=\"Trend\" id=\"P1\" name=\"T\"/>"));

        // With no class given, both P1 rows match, but the collection is keyed by ID: the Panel
        // row is kept and DBIL-0370 is raised.
        var col = db.GetCurrentUIRecords1(S, "");
        Assert.Equal("Panel", ((RealtimeCurrentUI)Assert.Single(col.Cast<object>())).UIClass);
        Assert.True(site.Raised("DBIL-0370"));
    }

    [Fact]
    public void MessagesAreCreatedTakenOnceUpdatedAndDeleted()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearMessages(S, S));
        string g1 = "", g2 = "", g3 = "";
        Assert.True(db.CreateMsgRecord(ref g1, S, "CmdStart", "<m/>", "src", "dst", "rtTest"));
        Assert.True(db.CreateMsgRecordNonDuplicate(ref g2, S, "Ping", "<p/>", "rtTest"));
        Assert.True(db.CreateMsgRecordNonDuplicate(ref g3, S, "Ping", "<p/>", "rtTest"));
        // A second identical non-duplicate message gives back the first one's GUID instead of a
        // new record.
        Assert.Equal(g2, g3);

        var msg = (RealtimeMsg)db.GetMessageRecord(S, g1);
        // A new message has a null State.
        Assert.Equal((S, "CmdStart", "<m/>", "src", "dst", (string)null, "rtTest"), (msg.SiteID, msg.MsgClass, msg.MsgXValue, msg.Source, msg.Destination, msg.State, msg.RecordSource));
        // Taking g1 sets its State to "Taken", so the next call finds no new CmdStart.
        Assert.Equal(g1, db.GetNewMessageRecord(S, "CmdStart", "", "Taken").RecordGUID);
        Assert.Null(db.GetNewMessageRecord(S, "CmdStart"));
        // g1 is taken, so g2 is the only new message left.
        Assert.Equal(g2, Assert.Single(db.GetNewMessageRecords(S, "", 0)).RecordGUID);

        msg.State = "A"; msg.ResponseXValue = "<r1/>"; msg.ResponseValue = "v1";
        // UpdateState writes only the state; the responses stay null.
        Assert.True(msg.UpdateState(db));
        Assert.Equal(("A", null, null), Responses(db, g1));
        Assert.True(msg.UpdateResponseXValue(db) && msg.UpdateResponseValue(db));
        Assert.Equal(("A", "<r1/>", "v1"), Responses(db, g1));
        msg.State = "B"; msg.ResponseXValue = "<r2/>"; msg.ResponseValue = "v2";
        Assert.True(msg.UpdateStateAndResponseXValue(db));
        // This call writes state and response XValue but leaves the response value at v1.
        Assert.Equal(("B", "<r2/>", "v1"), Responses(db, g1));
        msg.State = "C";
        Assert.True(msg.UpdateStateAndResponseValue(db));
        // This one writes state and response value; the XValue stays <r2/>.
        Assert.Equal(("C", "<r2/>", "v2"), Responses(db, g1));

        // GUIDs go in as one comma-separated string.
        Assert.True(db.UpdateMsgsState(S, g1 + ", " + g2, "Done"));
        Assert.Equal("Done", db.GetMessageRecord(S, g2).State);
        Assert.True(msg.Delete(db));
        Assert.Null(db.GetMessageRecord(S, g1));
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void OldMessagesArePurgedWithTheirCountKeepingNewOnesWhenAsked()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearMessages(S, S));
        string g1 = "", g2 = "";
        Assert.True(db.CreateMsgRecord(ref g1, S, "Old", "", "", "", ""));
        Assert.True(db.CreateMsgRecord(ref g2, S, "Old", "", "", "", ""));
        // Only g1 is marked Done; g2 keeps its null State.
        Assert.True(db.UpdateMsgState(S, g1, "Done", "", true, false));

        decimal decCount = 0;
        // The cutoff comes from the database clock, so every message is older than it.
        DateTime dtmTomorrow = db.GetClock(S).AddDays(1);
        // With false, only g1 is removed and counted; g2, still new, is kept.
        Assert.True(db.DeleteOldMessageRecords(S, "Old", dtmTomorrow, false, ref decCount));
        Assert.Equal(1m, decCount);
        Assert.NotNull(db.GetMessageRecord(S, g2));
        // With true and no class, g2 is removed too; decCount is set to 1, not added to the
        // earlier 1.
        Assert.True(db.DeleteOldMessageRecords(S, "", dtmTomorrow, true, ref decCount));
        Assert.Equal(1m, decCount);
        Assert.Null(db.GetMessageRecord(S, g2));
    }

    [Fact]
    public void NewMessagesAreFilteredByTheExpectedTypeAndHeldUntilTheirDate()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearMessages(S, S));
        string g1 = "", g2 = "", g3 = "", g4 = "";
        Assert.True(db.CreateMsgRecord(ref g1, S, "CmdStart", "", "", "", ""));
        Assert.True(db.CreateMsgRecord(ref g2, S, "Cmd", "", "", "", ""));
        Assert.True(db.CreateMsgRecord(ref g3, S, "Other", "", "", "", ""));
        // g4 carries a date an hour ahead of the database clock.
        Assert.True(db.CreateMsgRecord2(ref g4, S, "Later", "", "", "", "", db.GetClock(S).AddHours(1)));

        // Accepted: a class matching the expected text as a Like pattern or found inside it; the rest is
        // reported, yet taken.
        var col = db.GetNewMessageRecords(S, "", "Cmd*", "Busy");
        Assert.Equal(new[] {g1, g2}, col.Cast<IRealtimeMsg>().Select(m => m.RecordGUID));
        // Taken messages get the State passed in, "Busy".
        Assert.Equal("Busy", ((IRealtimeMsg)col[2]).State);
        Assert.True(site.Raised("DBIL-0213: Cannot load Message record; message type 'Other'"));
        // The rejected "Other" message was still marked Busy.
        Assert.Equal("Busy", db.GetMessageRecord(S, g3).State);
        // No new messages remain: g4's date has not come yet.
        Assert.Equal(0, db.GetNewMessageRecords(S, "").Count);
        // g4 was never taken, so its State is still null.
        Assert.Null(db.GetMessageRecord(S, g4).State);
    }

    [Fact]
    public void AnEmptyGUIDFindsUpdatesAndDeletesNothing()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.True(db.ClearMessages(S, S));
        string g1 = "";
        Assert.True(db.CreateMsgRecord(ref g1, S, "Keep", "", "", "", ""));

        Assert.Null(db.GetMessageRecord(S, ""));
        // A text that is not a GUID still returns true but changes nothing.
        Assert.True(db.UpdateMsgState(S, "not a guid", "X", "", true, false));
        Assert.True(db.DeleteMsgRecord(S, Guid.Empty.ToString()));
        // Neither call above touched g1.
        Assert.Null(db.GetMessageRecord(S, g1).State);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void ClockUserDBInfoAndResyncComeFromTheRealtimeDatabase()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        // The database clock is within a minute of local time.
        Assert.InRange(db.GetClock(S), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        Assert.Equal("talvaro", db.GetUserNameNonCached(S));
        Assert.Equal("talvaro", db.GetUserName(S));
        Assert.Equal("TalvaRoRealtime", db.GetDBInfo(S)["DatabaseName"]);

        ResyncResult r = db.ResyncMaster(S, T0, T0.AddDays(1), true, false, true, false, false);
        // The result value 5 and the latest allowed date are checked; the description must name
        // DataPoints,QADaily.
        Assert.Equal((5, T0.AddDays(1)), (r.ResultValue, r.LatestDateWhereSyncAllowed));
        Assert.Contains("DataPoints,QADaily", r.ResultDesc);
        Assert.Empty(site.Msgs);
    }

    [Fact]
    public void AnUnknownSiteReportsAndGivesTheEmptyResults()
    {
        using var site = new TestSite();
        CedarDBRealtime db = site.Main.CedarDBRealtime;
        Assert.False(db.UpdateCurrentIO("NOSUCH", "IO1", false, T0, 1, ""));
        // An unknown site gives the empty date.
        Assert.Equal(VB6Helpers.EmptyDate, db.GetClock("NOSUCH"));
        Assert.Equal(0, db.GetCurrentIORecords("NOSUCH", true).Count);
        // ZZ-0229 and DBIL-0215 must both have been raised.
        Assert.True(site.Raised("ZZ-0229") && site.Raised("DBIL-0215"));
    }

    private static (string, string, string) Responses(CedarDBRealtime db, string strGUID)
    {
        // Reads the message back from the database so the asserts see stored values, not the
        // in-memory msg.
        IRealtimeMsg m = db.GetMessageRecord(S, strGUID);
        return (m.State, m.ResponseXValue, m.ResponseValue);
    }

    private static string CountRows(TestSite site, string strTable)
    {
        using DbConnection cn = UtilityDbFunctions.GetNewConnection(site.Main, site.Main.GetConnectionString_RealtimeDB(S), false);
        using DbCommand cmd = cn.CreateCommand();
        // The table name comes only from the fixed names the tests pass; the site goes in as a
        // parameter.
        cmd.CommandText = "SELECT COUNT(*) FROM " + strTable + " WHERE SiteID = @siteID";
        cmd.AddNewParameter("@siteID", DbType.AnsiString, 10, S);
        // Converted to a string so callers compare against "0", "1" and "2".
        return Convert.ToString(cmd.ExecuteScalar());
    }
}
